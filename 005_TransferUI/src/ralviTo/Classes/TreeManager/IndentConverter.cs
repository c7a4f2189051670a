/*
 * Turns a TreeViewItem into a left margin so each tree row is indented by its depth. The margin is
 * Length multiplied by the Depth of the PropertyNodeItem in the item's Header. A null value, or a
 * header that is not a PropertyNodeItem, gives a zero margin.
 */
using System;
using System.Windows;
using ralviTo.Classes.TreeManager;
using SymeVex.TreeModel;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ralviTo.Classes.TreeManager
{
    public class IndentConverter : IValueConverter
    {
        public double Length
        {
            get;
            set;
        }

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                TreeViewItem tvi = value as TreeViewItem;
                object item = tvi.Header;
                PropertyNodeItem node = item as PropertyNodeItem;
                if (node == null)
                {
                    return new Thickness(0); ;
                }
                // With Length 19 and Depth 2 the item gets a left margin of 38 and no top, right
                // or bottom margin.
                return new Thickness(this.Length * node.Depth, 0, 0, 0);
            }
            else
            {
                return new Thickness(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The indent is only computed for display, so converting a margin back to an item is
            // not supported.
            throw new NotSupportedException();
        }

        #endregion
    }
}
