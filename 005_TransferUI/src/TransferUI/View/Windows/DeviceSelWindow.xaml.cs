/*
 * Device selection dialog: OK sets Result to true, while Cancel and the close button set it to
 * false, and each of them closes the window. On load it asks a DeviceSelViewModel data context, if
 * there is one, to load device information. The title text comes from a shared helper, and window
 * activation switches the border's drop shadow.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Windows.Media.Effects;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// DeviceSelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceSelWindow : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so closing the window any other way reads as a cancel.
        /// </summary>
        private bool _result;

        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public DeviceSelWindow()
        {
            InitializeComponent();
            // The same text fills both the custom title bar and the system window title.
            string windowTitle = ToolsHelperView.GetWindowTitle();
            window_Title.Text = windowTitle;
            this.Title = windowTitle;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null for any other data context, and loading is then skipped.
            DeviceSelViewModel devSelVM = this.DataContext as DeviceSelViewModel;
            if (devSelVM != null)
            {
                devSelVM.LoadDeviceInfo();
            }
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button is held, so the custom title area
            // can drag the window.
            this.DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Result = false;
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The shadow differs between the active and inactive states; Window_Deactivated
            // restores the inactive form.
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
    }
}
