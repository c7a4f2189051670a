using System.Windows;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// 备份设备时的进度窗口，DataContext为BackupProgressViewModel
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
            this.Title = TransferUI.Utilities.ToolsHelperView.GetWindowTitle();
        }
    }
}
