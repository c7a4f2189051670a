// Stand-in for the WPF Toolkit DataGridTemplateColumn: WPF 4's own template column.
namespace Microsoft.Windows.Controls
{
    public class DataGridTemplateColumn : System.Windows.Controls.DataGridTemplateColumn
    {
    }
}
