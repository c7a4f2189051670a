/*
 * Builds a borderless About window. The constructor stores the resource and product-info
 * singletons and the owner window. The Loaded handler then fills in the icon, product picture,
 * version, title and link texts. Clicks on the e-mail and homepage texts are handed to
 * StatisticsTool along with the owner. Closing clears the owning MainWindow's AboutIsActive flag
 * so that window knows the dialog is gone.
 */
using ralviTo.Classes;
using ralviTo.Classes.Entry;
using ralviTo.Classes.ResManager;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using ToolsHelper.RegisterInfo;
using ToolsHelper.AppLoadImg;

namespace ralviTo.Share
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About : Window
    {
        private ResourceHelper reshelper = null;
        private SoftwareInfo software = null;
        private Window _parentWindow = null;
        public About(Window ParentWindow)
        {
            InitializeComponent();
            reshelper = ResourceHelper.getInstence();
            software = SoftwareInfo.getInstence();
            _parentWindow = ParentWindow;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartImg startImages = StartImg.getInstence();
            string iconImage = startImages.GetLoadImg(LoadImg.Small);
            // RelativeOrAbsolute lets the returned path be either a full pack URI or a relative
            // one without the Uri constructor rejecting it.
            Uri stIcon = new Uri(iconImage, UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(stIcon);
            LoadImgAndText();
            GetResourceMessage();
            StatisticsTool.SetWindowClose(ImgClose);
        }
        #region 初始加载
        private void LoadImgAndText()
        {
            //根据产品类型获取当前产品对应的About图片
            string softName = software.ProductName;
            ResourceHelper resHelper = ResourceHelper.getInstence();
            ImageBrush imgbrush = null;
            // The SATIP001 format gets the app version as {0} and the release time as {1}. When
            // that message is missing or empty, the version line stays blank, since TxtVersion has
            // no text in XAML.
            string versionFormat = resHelper.GetMessage("SATIP001");
            if (!string.IsNullOrEmpty(versionFormat))
                TxtVersion.Text = string.Format(versionFormat, software.ProgramBaseInfo.AppVersion, software.ReleaseTime);
            // The product name picks one packaged picture, and two names share the same image. A
            // name with no case leaves imgbrush null, so the canvas ends up with no background.
            switch (softName)
            {
                case "AnyTrans":
                case "AnyTrans GOTD":
                    imgbrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resource/ShareImg/About/AnyTrans.png")));
                    break;
                case "PhoneBrowse":
                    imgbrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resource/ShareImg/About/PhoneBrowse.png")));
                    break;
                case "PhoneTrans":
                    imgbrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resource/ShareImg/About/PhoneTrans.png")));
                    break;
                case "PhoneTrans Pro":
                    imgbrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resource/ShareImg/About/PhoneTrans_pro.png")));
                    break;
                case "PodTrans":
                    imgbrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resource/ShareImg/About/PodTrans.png")));
                    break;
                case "PodTrans Pro":
                    imgbrush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resource/ShareImg/About/PodTrans_pro.png")));
                    break;
            }
            CanvasProductImg.Background = imgbrush;
        }
        private void GetResourceMessage()
        {
            string strMSG = reshelper.GetMessage("SATIP002");
            string strMail = reshelper.GetMessage("SATIP003");
            string strHttp = reshelper.GetMessage("SATIP004");
            string strTitle = reshelper.GetMessage("SATIP005");
            // The SATIP005 text is a format whose {0} receives the product name.
            txtTitle.Text = string.Format(strTitle, software.ProductName);
            txtMeg2.Text = strMSG;
            txtEmail.Text = strMail;
            // Only the link text is trimmed; the message and e-mail texts are shown exactly as
            // stored.
            txtHttp.Text = strHttp.Trim();
        }
        private void txtHttp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string urlHome = ProductURLEntity.getInstence().Home;
            // An empty or missing homepage URL makes the click do nothing.
            if (!string.IsNullOrEmpty(urlHome))
            {
                StatisticsTool.OpenExplorer(_parentWindow, urlHome);
            }
        }
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Close raises Closing, so Window_Closing still resets the owner's flag.
            Close();
        }
        /// <summary>
        /// With WindowStyle None there is no system title bar, so this handler on the header strip
        /// is what lets the user move the window. DragMove needs the left button held, which the
        /// MouseLeftButtonDown event guarantees.
        /// </summary>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void txtEmail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StatisticsTool.OpenEmailBox(_parentWindow);
        }
        #endregion
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only a MainWindow owner has the AboutIsActive flag; any other owner, or none, is
            // left untouched, and the close is never cancelled.
            if (_parentWindow != null && _parentWindow is MainWindow)
            {
                MainWindow mainwindow = _parentWindow as MainWindow;
                mainwindow.AboutIsActive = false;
            }
        }
    }
}
