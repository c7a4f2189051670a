/*
 * Code-behind for a notice window with a download link. Clicking the link text opens a setup
 * download chosen by the registered product type. On load, the culture decides which of two text
 * blocks shows the localized message. The window also sets its title, can be dragged and closed,
 * and switches its border shadow with focus.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using ToolsHelper.RegisterInfo;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// Interaction logic for iTunesVersionSupportWindow.xaml
    /// </summary>
    public partial class iTunesVersionSupportWindow : Window
    {
        public iTunesVersionSupportWindow()
        {
            InitializeComponent();
            var title = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = title;
            this.Title = title;
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Product types 0, 2 and 1 each open a different installer download; any other type
            // opens nothing.
            int productType = SoftwareInfo.GetProductType();
            if (productType == 0)
            {
                ToolsHelperView.OpenWebPage("http://www.softvendor.example/product/anytrans-setup.exe");
            }
            else if (productType == 2)
            {
                ToolsHelperView.OpenWebPage("http://www.softvendor.example/product/podtrans-pro-setup.exe");
            }
            else if (productType == 1)
            {
                ToolsHelperView.OpenWebPage("http://www.softvendor.example/product/phonetrans-pro-setup.exe");
            }
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true) as Effect;
        }

        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false) as Effect;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // For Japanese the resource text is shown unformatted in its own block; other cultures
            // format it with the program name as {0} in the standard block.
            if (LanguageResManager.Culture == "ja-JP")
            {
                LinkText.Visibility = Visibility.Collapsed;
                LinkJpText.Visibility = Visibility.Visible;
                LinkJpText.Text = LanguageResManager.GetResourceValue("ConfirmWindow_id_1");
            }
            else
            {
                LinkText.Visibility = Visibility.Visible;
                LinkJpText.Visibility = Visibility.Collapsed;
                string stringValue = SoftwareInfo.ProgramAppName;
                string template = LanguageResManager.GetResourceValue("ConfirmWindow_id_1");
                LinkText.Text = string.Format(template, stringValue);
            }
        }

    }
}
