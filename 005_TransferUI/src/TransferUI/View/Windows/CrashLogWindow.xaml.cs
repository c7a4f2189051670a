/*
 * Code-behind for the crash-log window. It handles closing and dragging, swaps the border's drop
 * shadow as the window gains or loses focus, loads the root folder off the UI thread once the
 * window is shown, and on closing clears the shared open flag and closes the view model's
 * connection.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// CrashLogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CrashLogWindow : Window
    {
        public CrashLogWindow()
        {
            InitializeComponent();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MoveSettingWin_Click(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The active window gets the shadow created with true, and the inactive window gets
            // the one created with false.
            this.MainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.MainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CrashLogViewModel crashLogVM = this.DataContext as CrashLogViewModel;
            if (crashLogVM != null)
            {
                // Both steps run only when the DataContext is a CrashLogViewModel; otherwise the
                // shared open flag stays set.
                DeviceManageViewModel.IsCrashLogOpened = false;
                crashLogVM.CloseCrashLogConnection();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CrashLogViewModel crashLogVM = this.DataContext as CrashLogViewModel;
            // InitRootFolder runs on a new thread so that loading does not block the UI, and the
            // window never waits for it to finish.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                crashLogVM.InitRootFolder();
            });
            thread.Start();
        }
    }
}
