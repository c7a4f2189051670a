/*
 * Shows a support window that opens the online guide and starts e-mail feedback. The window can be
 * created with a parent, which is kept for two uses. It is passed as the owner when the guide
 * opens, and when it is the MainWindow, that window's SupportIsActive flag is reset during
 * closing. Loading sets the icon, the e-mail button's state images and four localized texts, and
 * then registers the close button with StatisticsTool. The guide URL is read from the product URL
 * map after the map is rebuilt for the app name.
 */
using ralviTo.Classes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ralviTo.Control;
using ralviTo.Share;
using ToolsHelper;

#region Using Directives
using ralviTo.Classes;
using ralviTo.Classes.Entry;
using ToolsHelper.RegisterInfo;
using ralviTo.Classes.ResManager;
#endregion

namespace ralviTo.Share
{
    /// <summary>
    /// Support window with the online guide and sending feedback by email
    /// </summary>
    public partial class Support : Window
    {
        #region New Window Param

        /// <summary>
        /// Holds the window that opened this one, and stays null with the parameterless
        /// constructor. In that case the guide opens with no owner and closing changes nothing
        /// elsewhere.
        /// </summary>
        private Window _parentWindow;

        #endregion

        #region Window Load

        #region Constructor
        
        public Support()
        {
            InitializeComponent();
        }

        public Support(Window ParentWindow)
        {
            // The parent is stored before InitializeComponent, so it is already set when the load
            // and closing handlers run.
            this._parentWindow = ParentWindow;
            InitializeComponent();
        }

        #endregion

        #region Set Button Image
        
        private void SetButtonImage()
        {
            #region Email Button
            
            // The pressed state uses the click image, release and hover share the hover image, and
            // leaving the button shows the plain image.
            this.SendEmail.ShowDown = "../Resource/ShareImg/navscreen/support_email_click.png";
            this.SendEmail.ShowUp = "../Resource/ShareImg/navscreen/support_email_hover.png";
            this.SendEmail.ShowMove = "../Resource/ShareImg/navscreen/support_email_hover.png";
            this.SendEmail.ShowLeave = "../Resource/ShareImg/navscreen/support_email.png";

            #endregion
        }


        #endregion

        #region Window Loaded
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Follows the same start-up order as the thank-you window: the icon from the littleImg
            // path, then the button images, then the texts, and last the close-button
            // registration.
            ToolsHelper.AppLoadImg.StartImg appLoadImg = ToolsHelper.AppLoadImg.StartImg.getInstence();
            string filePath = appLoadImg.GetLoadImg(ToolsHelper.AppLoadImg.LoadImg.littleImg);
            Uri tempUri = new Uri(filePath, UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(tempUri);

            this.SetButtonImage();
            this.GetResourceMessage();

            StatisticsTool.SetWindowClose(ImgClose);
        }

        #endregion

        #region Get Resource Message
        
        private void GetResourceMessage()
        {
            // None of these texts is formatted. SSTIP001 to SSTIP003 fill the body lines as
            // stored, and SSTIP004 becomes the in-window title only, so Window.Title is not
            // changed here.
            ResourceHelper resHelper = ResourceHelper.getInstence();
            string msg1 = resHelper.GetMessage("SSTIP001");
            string msg2 = resHelper.GetMessage("SSTIP002");
            string msg3 = resHelper.GetMessage("SSTIP003");
            string msg4 = resHelper.GetMessage("SSTIP004");
            this.TxtMesStr1.Text = msg1;
            this.TxtMesStr2.Text = msg2;
            this.TxtMesStr3.Text = msg3;
            this.txtTitle.Text = msg4;
        }

        #endregion

        #endregion

        #region Operation

        #region Open Guide Site
        /// <summary>
        /// Opens the online guide site
        /// </summary>
        private void ImgGuide_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // InitUrl runs on every click. If the map is null or the Guide value is empty, nothing
            // opens, and a missing Guide key makes the indexer throw KeyNotFoundException. The
            // stored parent, not this window, is passed as the owner.
            ProductURLEntity productUrl = ProductURLEntity.getInstence();
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            productUrl.InitUrl(softwareInfo.ProgramBaseInfo.AppName);
            if (productUrl.ProductUrl != null)
            {
                Dictionary<string, string> dicProductUrl= productUrl.ProductUrl;
                string guideUrl= dicProductUrl[URLNameEnum.Guide.ToString()];
                if (!string.IsNullOrEmpty(guideUrl))
                {
                    StatisticsTool.OpenExplorer(_parentWindow, guideUrl);
                }
            }
           
        }

        #endregion

        #region Send Email
        
        private void SendEmail_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes this window, not the stored parent, to OpenEmailBox.
            StatisticsTool.OpenEmailBox(this);
        }

        #endregion

        #endregion

        #region Window Move
        
        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closes the window on a left-button release.
            this.Close();
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, and this MouseLeftButtonDown handler
            // meets that condition.
            this.DragMove();
        }

        #endregion

        #region Close Window

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Window Close Event
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every Close call above raises Closing, so the flag is cleared whichever way the
            // window closes. The is test is false for null as well, so only a MainWindow parent is
            // changed.
            if (this._parentWindow != null && this._parentWindow is MainWindow)
            {
                MainWindow mainWin = this._parentWindow as MainWindow;
                mainWin.SupportIsActive = false;
            }

        }
        #endregion

    }
}
