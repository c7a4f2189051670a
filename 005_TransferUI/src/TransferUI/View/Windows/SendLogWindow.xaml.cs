/*
 * Code-behind for a log-sending window: it sets its title from the shared helper, lets the user
 * drag and close it, and switches its border shadow as it gains or loses focus. Once loaded, it
 * hands itself to its SendLogWinViewModel so the view model can act on the window. It also keeps a
 * device name passed in by the caller.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// Interaction logic for SendLogWindow.xaml
    /// </summary>
    public partial class SendLogWindow : Window
    {
        public SendLogWindow(string deviceName)
        {
            InitializeComponent();
            var title = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = title;
            this.Title = title;
            this._deviceName = deviceName;
        }

        private void MoveSettingWin_Click(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this localized default is always
        /// replaced by the deviceName argument.
        /// </summary>
        private string _deviceName = LanguageResManager.GetResourceValue("MainView_id_3");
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
            var sendLogWinViewModel = this.DataContext as SendLogWinViewModel;
            if (sendLogWinViewModel != null)
            {
                // The view model receives the window reference only after Loaded fires, and only
                // when the data context is a SendLogWinViewModel.
                sendLogWinViewModel.sendLogWindow = this;
            }
        }
    }
}
