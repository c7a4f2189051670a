// Stand-in for the WPF Toolkit DataGrid: WPF 4's own DataGrid, whose rows are this library's
// DataGridRow and whose Sorting event hands on this library's DataGridSortingEventArgs.
namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        /// <summary>
        /// Raised before a column is sorted; a handler that sets Handled stops the default sort.
        /// </summary>
        public new event DataGridSortingEventHandler Sorting;

        protected override void OnSorting(System.Windows.Controls.DataGridSortingEventArgs eventArgs)
        {
            DataGridSortingEventHandler handler = Sorting;
            if (handler != null)
            {
                DataGridSortingEventArgs args = new DataGridSortingEventArgs(new DataGridColumn(eventArgs.Column));
                handler(this, args);
                eventArgs.Handled = args.Handled;
            }
            if (!eventArgs.Handled)
            {
                base.OnSorting(eventArgs);
            }
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRow();
        }
    }
}
