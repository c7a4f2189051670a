// Stand-in for the WPF Toolkit sorting event data: the column being sorted and whether a handler
// took over the sort.
namespace Microsoft.Windows.Controls
{
    public delegate void DataGridSortingEventHandler(object sender, DataGridSortingEventArgs e);

    public class DataGridSortingEventArgs : System.EventArgs
    {
        public DataGridSortingEventArgs(DataGridColumn column)
        {
            Column = column;
        }

        public DataGridColumn Column { get; private set; }

        public bool Handled { get; set; }
    }
}
