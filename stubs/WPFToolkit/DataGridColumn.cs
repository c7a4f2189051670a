// Stand-in for the WPF Toolkit DataGridColumn as the Sorting event hands it on: the sorted WPF 4
// column, whose sort direction and sort member it reads and writes.
using System.ComponentModel;

namespace Microsoft.Windows.Controls
{
    public class DataGridColumn
    {
        private readonly System.Windows.Controls.DataGridColumn _column;

        public DataGridColumn(System.Windows.Controls.DataGridColumn column)
        {
            _column = column;
        }

        public ListSortDirection? SortDirection
        {
            get { return _column.SortDirection; }
            set { _column.SortDirection = value; }
        }

        public string SortMemberPath
        {
            get { return _column.SortMemberPath; }
            set { _column.SortMemberPath = value; }
        }
    }
}
