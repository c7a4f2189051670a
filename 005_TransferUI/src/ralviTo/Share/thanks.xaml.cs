/*
 * Fills a thank-you window with localized text and sends clicks on its parts to web pages. On
 * load, Window_Loaded sets the window icon, gives the like button its four state images and reads
 * six resource messages, four of them formatted with the product name. Clicks on the second
 * message or on the image go through OpenProductHome, which rebuilds the product URL map for the
 * app name and opens its home entry. The like, register and share handlers open the stored
 * Facebook URL. The title strip starts a drag, and several handlers close the window.
 */
using ralviTo.Classes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

#region Using Directives
using ralviTo.Classes;
using ralviTo.Control;
using ralviTo.Classes.Entry;
using ToolsHelper.RegisterInfo;
using ralviTo.Classes.ResManager;
#endregion

namespace ralviTo.Share
{
    /// <summary>
    /// Thanks window with product messages and links to the product home and share pages
    /// </summary>
    public partial class Thanks : Window
    {
        #region Window Load

        #region Constructor
        
        /// <summary>
        /// InitializeComponent creates the named elements from the markup, and every handler below
        /// reads them, so they must not be used before this call.
        /// </summary>
        public Thanks()
        {
            InitializeComponent();
        }

        #endregion

        #region Button Close
        
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Window Loaded
        
        /// <summary>
        /// The icon path is the shared StartImg instance's littleImg entry, and RelativeOrAbsolute
        /// accepts either a full or a relative path. Button images and texts are set next, and
        /// ImgClose is then handed to StatisticsTool.SetWindowClose.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ToolsHelper.AppLoadImg.StartImg appLoadImg = ToolsHelper.AppLoadImg.StartImg.getInstence();
            string filePath = appLoadImg.GetLoadImg(ToolsHelper.AppLoadImg.LoadImg.littleImg);
            Uri tempUri = new Uri(filePath, UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(tempUri);

            this.SetButtonImage();
            this.GetResourceMessage();

            StatisticsTool.SetWindowClose(ImgClose);
        }

        #endregion

        #region Set Button Image
        
        /// <summary>
        /// The pressed state uses the active image, release and hover share the hover image, and
        /// leaving the button shows the plain image.
        /// </summary>
        private void SetButtonImage()
        {
            #region Like Button
            
            ImgLike.ShowDown = "../Resource/ShareImg/Thanks/thanks_facebook_active.png";
            ImgLike.ShowUp = "../Resource/ShareImg/Thanks/thanks_facebook_hover.png";
            ImgLike.ShowMove = "../Resource/ShareImg/Thanks/thanks_facebook_hover.png";
            ImgLike.ShowLeave = "../Resource/ShareImg/Thanks/thanks_facebook.png";

            #endregion
        }

        #endregion

        #region Get Resource Message
        
        /// <summary>
        /// STTIP001 to STTIP003 and STTIP006 are composite formats whose {0} receives the product
        /// name. For example, the format "Thanks for choosing {0}" with product name "P" shows
        /// "Thanks for choosing P". Only one argument is passed, so a format using {1} or higher
        /// would throw FormatException. STTIP004 and STTIP005 are shown as stored. STTIP006 sets
        /// both the in-window title and Window.Title.
        /// </summary>
        private void GetResourceMessage()
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            ResourceHelper resHelper = ResourceHelper.getInstence();
            string msg1 = resHelper.GetMessage("STTIP001");
            string msg2 = resHelper.GetMessage("STTIP002");
            string msg3 = resHelper.GetMessage("STTIP003");
            string msg4 = resHelper.GetMessage("STTIP004");
            string msg5 = resHelper.GetMessage("STTIP005");
            string msg6 = resHelper.GetMessage("STTIP006");
            this.txtMegStr1.Text = String.Format(msg1, softwareInfo.ProductName);  
            this.txtMegStr2.Text = String.Format(msg2, softwareInfo.ProductName);
            this.txtMegStr3.Text = String.Format(msg3, softwareInfo.ProductName);
            this.txtMegStr4.Text = msg4;
            this.txtMegStr5.Text = msg5;
            this.txtTitle.Text = String.Format(msg6, softwareInfo.ProductName);
            this.Title = String.Format(msg6, softwareInfo.ProductName);
        }

        #endregion

        #endregion

        #region Window Move

        /// <summary>
        /// Closes the window on a left-button release, the same as the close handlers.
        /// </summary>
        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Close Window

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Event

        #region Register
        
        /// <summary>
        /// Opens the stored Facebook URL and passes null as the owner window.
        /// </summary>
        private void ImgRegister_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProductURLEntity urlEntity = ProductURLEntity.getInstence();
            StatisticsTool.OpenExplorer(null, urlEntity.Facebook);
        }

        #endregion

        #region Share
        
        /// <summary>
        /// Uses the same Facebook URL as the register handler.
        /// </summary>
        private void ImgShare_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProductURLEntity urlEntity = ProductURLEntity.getInstence();
            StatisticsTool.OpenExplorer(null, urlEntity.Facebook);
        }

        #endregion

        #region Window Drag
        
        /// <summary>
        /// DragMove moves the window while the button is held. WPF throws InvalidOperationException
        /// unless the left button is down, and running from this MouseLeftButtonDown handler meets
        /// that condition.
        /// </summary>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #endregion

        #region Open Product Home
        
        /// <summary>
        /// The second message is the text formatted with the product name, and clicking it opens
        /// the product home page.
        /// </summary>
        private void txtMegStr2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenProductHome();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenProductHome();
        }

        /// <summary>
        /// Used by both the text click and the image click. InitUrl runs with the app name on every
        /// click before the map is read. If the map is null or the Product_Home value is empty,
        /// nothing opens. If the key is missing, the indexer throws KeyNotFoundException. The key
        /// is the enum member's name, so renaming Product_Home changes the string that is looked
        /// up.
        /// </summary>
        private void OpenProductHome()
        {
            ProductURLEntity productUrl = ProductURLEntity.getInstence();
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            productUrl.InitUrl(softwareInfo.ProgramBaseInfo.AppName);
            if (productUrl.ProductUrl != null)
            {
                Dictionary<string, string> dicProductUrl= productUrl.ProductUrl;
                string productHome= dicProductUrl[URLNameEnum.Product_Home.ToString()];
                if (!string.IsNullOrEmpty(productHome))
                {
                    StatisticsTool.OpenExplorer(null, productHome);
                }
            }
        }

        #endregion

        #region Like
        
        /// <summary>
        /// Opens the Facebook URL only when it is non-empty, and it reads the instance without
        /// calling InitUrl first.
        /// </summary>
        private void ImgLike_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProductURLEntity urlEntity = ProductURLEntity.getInstence();
            if (!string.IsNullOrEmpty(urlEntity.Facebook))
            {
                StatisticsTool.OpenExplorer(null, urlEntity.Facebook);
            }
        }
        #endregion


        #endregion


    }
}
