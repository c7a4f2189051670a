/*
 * Visual tree helpers for drag and drop.
 */
using System.Windows;
using System.Windows.Media;

namespace ralviTo.Classes
{
    public static class Utils
    {
        /// <summary>
        /// The nearest ancestor of the given type, the element itself included; null when there is
        /// none.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject current = child;
            while (current != null)
            {
                T found = current as T;
                if (found != null)
                {
                    return found;
                }
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
