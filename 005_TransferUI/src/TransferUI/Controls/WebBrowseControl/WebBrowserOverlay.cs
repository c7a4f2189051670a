using System.Windows;
using System.Windows.Controls;

namespace TransferUI.Controls.WebBrowseControl
{
    /// <summary>
    /// Shows a web browser over a placeholder element of a borderless window: the browser sits in a
    /// small window of its own, owned by the placeholder's window, at the given screen position.
    /// </summary>
    public class WebBrowserOverlay
    {
        private Window _overlayWindow;

        public WebBrowser WebBrowser { get; private set; }

        public WebBrowserOverlay(FrameworkElement placementTarget, double left, double top)
        {
            WebBrowser = new WebBrowser();
            _overlayWindow = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Left = left,
                Top = top,
                Content = WebBrowser,
                Owner = Window.GetWindow(placementTarget)
            };
            _overlayWindow.Show();
        }

        public void Show()
        {
            _overlayWindow.Show();
        }

        public void Hide()
        {
            _overlayWindow.Hide();
        }
    }
}
