/*
 * Code-behind for the update-notice dialog. Each constructor styles the update button before the
 * dialog appears, and the second one also records which update case applies. When the window
 * loads, it sets the icon, close button and like-button images, then fills every text block from
 * resource messages. The messages are chosen by _updateType, so the type must be set before the
 * dialog is shown. Mouse handlers drag the window, send the stored social or update URL to
 * StatisticsTool.OpenExplorer, and close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using ralviTo.Classes.Entry;
using ralviTo.Classes;
using ralviTo.Classes.ResManager;
using ralviTo.Control;
using ToolsHelper.AppLoadImg;
using ToolsHelper.RegisterInfo;
using ToolsHelper;


namespace ralviTo.Share
{
    public partial class UpdateProduct
    {
        #region Private Variate

        /// <summary>
        /// Selects the iTunes or product message set in GetResourceMessage; it is set only by the
        /// second constructor.
        /// </summary>
        private UpdateProductType _updateType;

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves _updateType at the enum's zero value, so the messages follow whichever
        /// UpdateProductType member has that value.
        /// </summary>
        public UpdateProduct()
        {
            InitializeComponent();
            SetButtonStyle();
        }

        public UpdateProduct(UpdateProductType UpdateType)
        {
            InitializeComponent();
            SetButtonStyle();
            this._updateType = UpdateType;
        }

        #endregion

        #region Event

        //load the window
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //set window'icon
            StartImg news = StartImg.getInstence();
            // Resolves the logo path through the shared StartImg instance; the Uri accepts either
            // a relative or an absolute result.
            string ImgUri = news.GetLoadImg(LoadImg.Logo_ico);
            Uri iconUri = new Uri(ImgUri, UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            //Set Close Button
            StatisticsTool.SetWindowClose(this.ImgClose);

            // Runs after the XAML has been loaded, so ImgLike exists when its four state images
            // are assigned.
            SetButtonImage();
            GetResourceMessage();

        }

        //set the button image
        private void SetButtonImage()
        {
            //like the product on Facebook
            this.ImgLike.ShowDown = "../Resource/ShareImg/Thanks/thanks_facebook_active.png";
            // Release and hover share the same image, so the button looks hovered again after a
            // click until the pointer leaves.
            this.ImgLike.ShowUp = "../Resource/ShareImg/Thanks/thanks_facebook_hover.png";
            this.ImgLike.ShowMove = "../Resource/ShareImg/Thanks/thanks_facebook_hover.png";
            this.ImgLike.ShowLeave = "../Resource/ShareImg/Thanks/thanks_facebook.png";
        }


        //set the button style
        private void SetButtonStyle()
        {
            //update button
            BorderStyle style = new BorderStyle(true);
            // All four brushes run top to bottom from (0.5,0) to (0.5,1), and each uses two stops.
            // Pressed and leave use the same two colours in reverse order, while hover and release
            // are identical.
            style.BorderDown = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(43, 93, 181),
                                                               System.Windows.Media.Color.FromRgb(83, 180, 245),
                                                               new System.Windows.Point(0.5, 0),
                                                               new System.Windows.Point(0.5, 1));
            style.BorderMove = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(151, 209, 248),
                                                               System.Windows.Media.Color.FromRgb(62, 131, 213),
                                                               new System.Windows.Point(0.5, 0),
                                                               new System.Windows.Point(0.5, 1));
            style.BorderUp = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(151, 209, 248),
                                                               System.Windows.Media.Color.FromRgb(62, 131, 213),
                                                               new System.Windows.Point(0.5, 0),
                                                               new System.Windows.Point(0.5, 1));
            style.BorderLeave = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(83, 180, 245),
                                                               System.Windows.Media.Color.FromRgb(43, 93, 181),
                                                               new System.Windows.Point(0.5, 0),
                                                               new System.Windows.Point(0.5, 1));
            style.BorderBrushStyle = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(47, 103, 189));
            // IsDefaultStyle is switched off after the custom style is assigned, presumably so
            // that UpdateBtn draws these brushes.
            this.UpdateBtn._borderStyle = style;
            this.UpdateBtn.IsDefaultStyle = false;
        }

        /// <summary>
        /// Get resource message
        /// </summary>
        private void GetResourceMessage()
        {
            // Message1 through Message8 fill the title and txtMegStr1 to txtMegStr7 in order, so
            // the order of the messages sets what the user reads.
            SoftwareInfo info = SoftwareInfo.getInstence();
            ResourceHelper resHelper = ResourceHelper.getInstence();

            string Message1 = resHelper.GetMessage("SUI_TIP002");
            string Message2 = "";
            string Message3 = "";
            string Message4 = "";
            string Message5 = "";
            string Message6 = "";
            string Message7 = "";

            // This line is the same in both update cases. Only the four tips chosen below depend
            // on _updateType.
            Message6 = resHelper.GetMessage("SUI_iTunes_TIP005");

            if (_updateType == UpdateProductType.iTunes)
            {
                Message2 = resHelper.GetMessage("SUI_iTunes_TIP001");
                Message3 = resHelper.GetMessage("SUI_iTunes_TIP002");
                Message4 = resHelper.GetMessage("SUI_iTunes_TIP003");
                Message5 = resHelper.GetMessage("SUI_iTunes_TIP004");
            }
            else
            {
                Message2 = resHelper.GetMessage("SUI_Product_TIP001");
                Message3 = resHelper.GetMessage("SUI_Product_TIP002");
                Message4 = resHelper.GetMessage("SUI_Product_TIP003");
                Message5 = resHelper.GetMessage("SUI_Product_TIP004");
            }

            Message7 = resHelper.GetMessage("STTIP004");
            string Message8 = resHelper.GetMessage("STTIP005");

            // Only the title, the first tip and Message6 receive ProductName. A template without
            // {0} ignores the argument, and a malformed brace pattern makes String.Format throw.
            this.txtMegStr1.Text = String.Format(Message2, info.ProductName);
            this.txtMegStr2.Text = Message3;
            this.txtMegStr3.Text = Message4;
            this.txtMegStr4.Text = Message5;
            this.txtMegStr5.Text = String.Format(Message6, info.ProductName);
            this.txtMegStr6.Text = Message7;
            this.txtMegStr7.Text = Message8;
            this.txtTitle.Text = String.Format(Message1,info.ProductName);
        }

        //Drag The Window
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // DragMove works only while the left button is held, which is why it is attached to
            // the title panel's button-down event.
            DragMove();
        }

        //like the product
        private void ImgLike_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProductURLEntity entity = ProductURLEntity.getInstence();
            // Facebook is read from the shared entity without calling InitUrl, so the handler uses
            // whatever that instance already holds. A null or empty link does nothing.
            if (!string.IsNullOrEmpty(entity.Facebook))
            {
                StatisticsTool.OpenExplorer(null, entity.Facebook);
            }
        }

        //update the product
        private void UpdateBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ProductURLEntity entity = ProductURLEntity.getInstence();
            SoftwareInfo info = SoftwareInfo.getInstence();
            // The URL table is rebuilt on every click for the current AppName before it is read.
            entity.InitUrl(info.ProgramBaseInfo.AppName);

            if (entity.ProductUrl != null)
            {
                Dictionary<string, string> product_Url = entity.ProductUrl;
                // The Dictionary indexer needs the Check_Update key to be present. Only a null or
                // empty value for that key is skipped.
                string url = product_Url[URLNameEnum.Check_Update.ToString()];
                if (!string.IsNullOrEmpty(url))
                {
                    StatisticsTool.OpenExplorer(null, url);
                }
            }
        }

        //close the window
        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closing the dialog from the title bar's close button ends it.
        /// </summary>
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        #endregion

    }
}
