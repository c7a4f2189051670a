// Stand-in for the WPF Toolkit DataGridTextColumn: WPF 4's own text column.
namespace Microsoft.Windows.Controls
{
    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }
}
