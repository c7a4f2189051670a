#region

using System.Windows;
using System.Windows.Input;

using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;

#endregion

namespace TransferUI.View.Windows {
    /// <summary>
    ///     Interaction logic for ToDeviceCategory.xaml
    /// </summary>
    public partial class ToDeviceCategory {
        public ToDeviceCategory() {
            this.InitializeComponent();
            var title = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = title;
            this.Title = title;
        }

        #region Event Handlers

        private void Window_DragMove(object sender, MouseButtonEventArgs e) {
            this.DragMove();
        }

        private void Window_Close(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            //ctrl + A keydown
            if (e.Key != Key.A || (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) {
                return;
            }

            var vm = DataContext as ToDeviceCategoryViewModel;
            if (vm != null && vm.AllExportMenuItems != null && vm.AllExportMenuItems.Count > 0) {
                foreach (var item in vm.AllExportMenuItems) {
                    item.IsSelected = true;
                }
            }
        }

        #endregion

        private void StartTrans_Click(object sender, RoutedEventArgs e) {
            var vm = DataContext as ToDeviceCategoryViewModel;
            if (vm == null || !vm.StartToDeviceMethod()) {
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void Window_Activated(object sender, System.EventArgs e) {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true) as System.Windows.Media.Effects.Effect;
        }

        private void Window_Deactivated(object sender, System.EventArgs e) {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false) as System.Windows.Media.Effects.Effect;
        }
    }
}
