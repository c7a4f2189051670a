/*
 * Confirmation dialog whose buttons, labels and icon are chosen by a ButtonType. Its constructors
 * set the title, then configure the buttons and message, and may add a clickable link. Result is
 * true only when the yes button or the Return key closes it, with buttons shown. Close, the no
 * button and any other way of closing leave it false. The window shadow changes with whether the
 * window is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
	/// <summary>
    /// ConfirmWindow.xaml のインタラクション ロジック
	/// </summary>
    public partial class ConfirmWindow : Window
	{
        /// <summary>
        /// Starts false, so a dialog closed without a positive choice reads as false.
        /// </summary>
        private bool _result = false;
        public bool Result
        {
            get
            {
                return _result;
            }
        }
        /// <summary>
        /// Both stay empty unless the four-argument constructor is used, so clicking the link block
        /// then does nothing.
        /// </summary>
        private String _linkText = "";
        private String _linkUrl = "";

        /// <summary>
        /// Leaves the buttons and text as defined in the XAML; only the title is set.
        /// </summary>
        public ConfirmWindow()
        {
            this.InitializeComponent();
            this.SetWindowTitle();
        }

        public ConfirmWindow(ButtonType type, string tips)
		{
			this.InitializeComponent();
            this.SetWindowTitle();

            InitializeWindow(type, tips);
        }

        public ConfirmWindow(ButtonType type, string tips, string linkText, string linkUrl)
		{
			this.InitializeComponent();
            this.SetWindowTitle();

            InitializeWindow(type, tips, linkText, linkUrl);
        }

        /// <summary>
        /// Puts the same title in the custom title text block and in Window.Title.
        /// </summary>
        private void SetWindowTitle()
        {
            string windowTitle = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = windowTitle;
            this.Title = windowTitle;
        }

        /// <summary>
        /// Stores the link before the shared setup and then shows the link text block; the
        /// two-argument overload never touches that block.
        /// </summary>
        private void InitializeWindow(ButtonType type, string tips, string linkText, string linkUrl)
        {
            _linkText = linkText;
            _linkUrl = linkUrl;
            InitializeWindow(type, tips);
            solveLinkTextBlock.Text = _linkText;
            solveLinkTextBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Resets the margin and icon first, so each case starts from the same state. Two-button
        /// types switch to the second icon. An unknown type collapses all buttons and zeroes the
        /// margin, which also disables the Return shortcut.
        /// </summary>
        private void InitializeWindow(ButtonType type, string tips)
        {
            buttonStack.Margin = new Thickness(0.0, 26.0, 0.0, 0.0);
            iconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/tips.png"));
            switch (type)
            {
                case ButtonType.Close:
                    // This label is a fixed string, unlike the other cases, which read it from
                    // LanguageResManager.
                    this.yesButton.Content = "閉じる";
                    this.buttonStack.Visibility = Visibility.Visible;
                    this.yesButton.Visibility = Visibility.Visible;
                    this.noButton.Visibility = Visibility.Collapsed;
                    break;
                case ButtonType.Yes:
                    this.yesButton.Content = LanguageResManager.GetResourceValue("Button_Yes");
                    this.buttonStack.Visibility = Visibility.Visible;
                    this.yesButton.Visibility = Visibility.Visible;
                    this.noButton.Visibility = Visibility.Collapsed;
                    break;
                case ButtonType.YesNO:
                    iconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/tips2.png"));
                    this.yesButton.Content = LanguageResManager.GetResourceValue("Button_Yes");
                    this.noButton.Content = LanguageResManager.GetResourceValue("Button_No");
                    this.buttonStack.Visibility = Visibility.Visible;
                    this.yesButton.Visibility = Visibility.Visible;
                    this.noButton.Visibility = Visibility.Visible;
                    break;
                case ButtonType.Ok:
                    this.yesButton.Content = LanguageResManager.GetResourceValue("Button_Ok").ToString();
                    this.buttonStack.Visibility = Visibility.Visible;
                    this.yesButton.Visibility = Visibility.Visible;
                    this.noButton.Visibility = Visibility.Collapsed;
                    break;
                case ButtonType.OkCancel:
                    iconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/tips2.png"));
                    this.yesButton.Content = LanguageResManager.GetResourceValue("Button_Ok");
                    this.noButton.Content = LanguageResManager.GetResourceValue("Button_Cancel");
                    this.buttonStack.Visibility = Visibility.Visible;
                    this.yesButton.Visibility = Visibility.Visible;
                    this.noButton.Visibility = Visibility.Visible;
                    break;
                case ButtonType.RetryCancel:
                    iconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/tips2.png"));
                    this.yesButton.Content = LanguageResManager.GetResourceValue("Button_Retry");
                    this.noButton.Content = LanguageResManager.GetResourceValue("Button_Cancel");
                    this.buttonStack.Visibility = Visibility.Visible;
                    this.yesButton.Visibility = Visibility.Visible;
                    this.noButton.Visibility = Visibility.Visible;
                    break;
                case ButtonType.ContinueCancel:
                    iconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/tips2.png"));
                    this.yesButton.Content = LanguageResManager.GetResourceValue("Button_Continue");
                    this.noButton.Content = LanguageResManager.GetResourceValue("Button_Cancel");
                    this.buttonStack.Visibility = Visibility.Visible;
                    this.yesButton.Visibility = Visibility.Visible;
                    this.noButton.Visibility = Visibility.Visible;
                    break;
                default:
                    this.buttonStack.Visibility = Visibility.Collapsed;
                    this.yesButton.Visibility = Visibility.Collapsed;
                    this.noButton.Visibility = Visibility.Collapsed;
                    buttonStack.Margin = new Thickness(0);
                    break;
            }
            // A null or empty message keeps whatever text the XAML gives contentBlock.
            if (!string.IsNullOrEmpty(tips))
            {
                this.contentBlock.Text = tips;
            }
        }

		/// <summary>
		/// Moves the window while the left mouse button is held on the element wired to this
		/// handler.
		/// </summary>
		private void Window_DragMove(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

        private void yesButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _result = true;
            Close();
        }

        private void noButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _result = false;
            Close();
        }

        /// <summary>
        /// The close control answers the dialog as a no.
        /// </summary>
        private void Window_Close(object sender, System.Windows.RoutedEventArgs e)
        {
            _result = false;
            Close();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The shadow is created with true while the window is active and with false when it is
        /// not.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        /// <summary>
        /// Return counts as the yes button only while the button row is visible, even when a no
        /// button is shown. Handled keeps the key from going any further.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if(buttonStack.Visibility == Visibility.Visible)
            {
                if(e.Key == System.Windows.Input.Key.Return)
                {
                    _result = true;
                    Close();
                    e.Handled = true;
                }
            }   
        }

        /// <summary>
        /// Opens the stored link only when a URL was supplied.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(_linkUrl))
            {
                ToolsHelperView.OpenWebPage(_linkUrl);
            }
        }
    }
}
