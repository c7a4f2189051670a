/*
 * Shows a text message in a dialog whose title comes from ToolsHelperView.GetWindowTitle and fills
 * both window_Title and the window's own Title. The window is dragged by its title element and
 * closed by its button, and its border's drop shadow switches between active and inactive forms as
 * focus changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
            this.SetWindowTitle();
        }


        public MessageWindow( string message)
        {
            InitializeComponent();
            this.SetWindowTitle();

            this.SetMessageToView(message);

        }
        private void SetWindowTitle()
        {
            string titleName = TransferUI.Utilities.ToolsHelperView.GetWindowTitle();

            this.window_Title.Text = titleName;
            this.Title = titleName;

        }

        public void SetMessageToView(string message)
        {
            this.txtMsg.Text = message;
        }

        public delegate void ReLoadDataHandler(MessageWindow window);
        public event ReLoadDataHandler ReLoadDataEvent;
        /// <summary>
        /// Handlers added to ReLoadDataEvent before loading are called when Loaded fires, receiving
        /// this window so they can fill in its content.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ReLoadDataEvent != null)
            {
                this.ReLoadDataEvent(this);
            }
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be down, which this handler guarantees.
            this.DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = Utilities.ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = Utilities.ToolsHelperView.CreateDropShadowEffect(false);
        }

    }
}
