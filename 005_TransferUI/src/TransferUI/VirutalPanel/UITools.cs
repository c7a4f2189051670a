using System.Windows;
using System.Windows.Media;

namespace TransferUI.VirutalPanel
{
    /// <summary>
    /// Helpers of the list views over the virtual panels.
    /// </summary>
    public static class UITools
    {
        /// <summary>
        /// The first element of type T under obj in the visual tree (depth first), or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }
                T grandChild = FindVisualChild<T>(child);
                if (grandChild != null)
                {
                    return grandChild;
                }
            }
            return null;
        }
    }
}
