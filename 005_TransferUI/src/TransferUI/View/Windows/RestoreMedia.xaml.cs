using System.Windows;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// 还原媒体资料库：选择设备，再选择要还原的资料库备份。DataContext为RestoreMediaViewModel。
    /// </summary>
    public partial class RestoreMedia : Window
    {
        public RestoreMedia()
        {
            InitializeComponent();
            this.Title = ToolsHelperView.GetWindowTitle();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RestoreMediaViewModel vm = this.DataContext as RestoreMediaViewModel;
            if (vm != null)
            {
                vm.restoreMediaWindow = this;
                vm.InitDeviceItems();
            }
        }
    }
}
