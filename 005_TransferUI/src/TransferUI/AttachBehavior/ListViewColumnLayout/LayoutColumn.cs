/*
 * Base for list-view column layout helpers. Its one helper reads a width stored as a local value
 * of an attached property on a grid column.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TransferUI.AttachBehavior.ListViewColumnLayout
{
    public abstract class LayoutColumn
    {
        #region Protected methods

        /// <summary>
        /// Retrieves the original width from the specified column
        /// </summary>
        /// <param name="column">Column</param>
        /// <param name="dp">Attached property</param>
        /// <returns>Original width or null if the property wasn't set for given column</returns>
        protected static double? GetColumnWidth(GridViewColumn column, DependencyProperty dp)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            object storedWidth = column.ReadLocalValue(dp);

            // Only a locally set double counts. An unset property reads as
            // DependencyProperty.UnsetValue, which is not a double, so null is returned.
            if (storedWidth != null && storedWidth.GetType() == typeof(double))
                return (double)storedWidth;

            return null;
        }

        #endregion
    }
}
