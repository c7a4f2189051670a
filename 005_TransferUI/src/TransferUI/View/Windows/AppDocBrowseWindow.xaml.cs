/*
 * Code-behind for the app document browse window. It sets the title text, drags the window on
 * mouse down and swaps the border's drop shadow when the window gains or loses focus. The close
 * button closes the view model's current app connection before closing. Closing by any path resets
 * the shared IsAppDocBrowserOpened flag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using TransferUI.ViewModel;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// AppDocBrowseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppDocBrowseWindow : Window
    {
        public AppDocBrowseWindow()
        {
            InitializeComponent();

            SetWindowTitle();
        }

        void SetWindowTitle()
        {
            string title = ToolsHelperView.GetWindowTitle();
            window_Title.Text = title;
            this.Title = title;
        }

        private void MoveSettingWin_Click(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            AppDocBrowseViewModel viewModel = this.DataContext as AppDocBrowseViewModel;
            // DataContext must hold an AppDocBrowseViewModel here; otherwise viewModel is null and
            // this call throws before Close.
            viewModel.CloseCurrentAppConnection();

            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        /// <summary>
        /// Runs on every close, not only the close button, so the static flag is always cleared.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DeviceManageViewModel.IsAppDocBrowserOpened = false;
        }
    }
}
