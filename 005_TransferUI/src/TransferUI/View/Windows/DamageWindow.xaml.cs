/*
 * A borderless dialog whose IsSendLog property tells the caller which button closed it: the
 * contact button sets it to true, while the close button and the other button set it to false. The
 * title comes from a shared helper, the window can be dragged by the mouse, and its border shadow
 * changes when the window gains or loses focus.
 */
using System;
using System.Windows;
using TransferUI.Utilities;

namespace TransferUI.View.Windows {
    /// <summary>
    /// Interaction logic for DamageWindow.xaml
    /// </summary>
    public partial class DamageWindow : Window {
        /// <summary>
        /// Read by the caller after the window closes; it is true only when BtnContact_Click closed
        /// the window.
        /// </summary>
        public bool IsSendLog {
            get;
            set;
        }
        public DamageWindow() {
            this.InitializeComponent();
            this.SetWindowTitle();
        }

        private void SetWindowTitle() {
            String title = ToolsHelperView.GetWindowTitle();

            this.window_Title.Text = title;
            this.Title = title;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            this.IsSendLog = false;
            this.Close();
        }

        private void Window_DragMove(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            this.IsSendLog = false;
            this.Close();
        }

        /// <summary>
        /// Swaps the border shadow for its active look; Window_Deactivated restores the inactive
        /// one.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e) {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e) {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        /// <summary>
        /// The only path that sets IsSendLog to true before closing.
        /// </summary>
        private void BtnContact_Click(object sender, RoutedEventArgs e) {
            this.IsSendLog = true;
            this.Close();
        }
    }
}
