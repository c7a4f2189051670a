/*
 * Code-behind for the borderless result window, which lists transfer results and, in the free
 * edition, shows a small web page over the likeBrowsers placeholder. On load, the window gives
 * itself to its ResultViewModel. For the free edition it also builds a WebBrowserOverlay,
 * positioned from this window, its owner and the placeholder's offset. ControlWebPageVisibility
 * later shows or hides that overlay. Closing disposes the browser and forces a garbage collection.
 * The title bar drags the window, its button closes it, and the drop shadow changes with
 * activation.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.Controls.WebBrowseControl;
using ToolsHelper;
using ToolsHelper.SysLog;
using RegisterInfo = ToolsHelper.RegisterInfo;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// ResultWinodw.xaml 的交互逻辑
    /// </summary>
    public partial class ResultWinodw : Window
    {
        private WebBrowser wb;
        private WebBrowserOverlay wbo;

        /// <summary>
        /// Slide animations between -540 and 0 over 0.2 s; they hold no values until
        /// CreateAnimation fills them.
        /// </summary>
        DoubleAnimation _showResultDetailAnimation = new DoubleAnimation();
        DoubleAnimation _showResultAnimation = new DoubleAnimation();

        public ResultWinodw()
        {
            this.InitializeComponent();

            // The same text goes to the custom title bar and to Window.Title, so the caption and
            // the taskbar entry match.
            string title = ToolsHelperView.GetWindowTitle();
            window_Title.Text = title;
            this.Title = title;
        }

        private void CreateAnimation()
        {
            _showResultDetailAnimation.From = -540;
            _showResultDetailAnimation.To = 0;
            _showResultDetailAnimation.Duration = TimeSpan.FromSeconds(0.2);

            _showResultAnimation.From = 0;
            _showResultAnimation.To = -540;
            _showResultAnimation.Duration = TimeSpan.FromSeconds(0.2);
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, which holds inside this handler.
            this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("turnoff_Url");
            ToolsHelperView.OpenWebPage(url);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResultViewModel resultModel = this.DataContext as ResultViewModel;
            if (resultModel != null)
            {
                // Gives the view model a reference to this window, for example so it can call
                // ControlWebPageVisibility.
                resultModel.resultWin = this;
            }
            if (RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                LoadShareHtml();
            }
            else
            {
                // Only LoadShareHtml creates wb, so in the paid edition this branch runs only if a
                // browser is somehow already present.
                if (wb != null)
                {
                    wbo = null;
                    wb.Dispose();
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Load Share Html
        /// </summary>
        private void LoadShareHtml()
        {
            try
            {
                Point controlPotion = SetLoctionXY();
                // Adds the window position, the placeholder's offset inside it and the owner's
                // position: Top 100, offset Y 300 and Owner.Top 50 give 450. If Owner is null,
                // this throws, and the catch below only logs it.
                double browserY = Top + controlPotion.Y + Owner.Top;
                double browserX = Left + controlPotion.X + Owner.Left;
                wbo = new WebBrowserOverlay(likeBrowsers, browserX, browserY);

                wb = wbo.WebBrowser;
                // The embedded page gets a fixed 400 by 50 size whatever the placeholder's size.
                wb.Width = 400;
                wb.Height = 50;

                string productName = ToolsHelperView.GetURLProductName();
                // Like_Url is a format string whose {0} receives the product name.
                string url = string.Format(LanguageResManager.GetResourceValue("Like_Url"), productName);
                wb.Navigate(new Uri(url));
            }
            catch (Exception ex)
            {
                // Any failure here leaves the window without the web page; nothing beyond this log
                // line is reported.
                LogMessager.WriteInfo("Load Share Page Exception: " + ex.Message);
            }
        }

        private Point SetLoctionXY()
        {
            // Position of the placeholder's top-left corner relative to this window, in
            // device-independent units.
            return likeBrowsers.TranslatePoint(new Point(0, 0), this);
        }

        public void ControlWebPageVisibility(Visibility visibility)
        {
            // Hidden is handled exactly like Collapsed, and before the browser exists every case
            // does nothing.
            switch (visibility)
            {
                case Visibility.Visible:
                    if (wb != null)
                    {
                        wb.Visibility = Visibility.Visible;
                        wbo.Show();
                    }
                    break;
                case Visibility.Hidden:
                    if (wb != null)
                    {
                        wb.Visibility = Visibility.Collapsed;
                        wbo.Hide();
                    }
                    break;
                case Visibility.Collapsed:
                    if (wb != null)
                    {
                        wb.Visibility = Visibility.Collapsed;
                        wbo.Hide();
                    }
                    break;
                default:
                    break;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (wb != null)
            {
                // Disposing the browser and clearing both fields means a later
                // ControlWebPageVisibility call does nothing.
                wb.Dispose();
                wb = null;
                wbo = null;
            }
            GC.Collect();
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            viewBorder.Height = e.NewSize.Height;
            // Both borders share this handler. The list gets the view height minus the toolbar and
            // a 12-unit margin: 400 - 40 - 12 = 348. A result of zero or less leaves the old list
            // height.
            double height = viewBorder.Height - toolPanel.ActualHeight - 12;

            if (height > 0)
            {
                detailList.Height = height;
            }
        }
    }
}
