// Stand-in for the WPF Toolkit DataGridRow: WPF 4's own row, made by this library's DataGrid.
namespace Microsoft.Windows.Controls
{
    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
    }
}
