/*
 * Fills the About window with its title, home and support links, product images and version text,
 * and handles clicks on those links. In affiliate builds, AffiliateManage supplies the home,
 * support and contact addresses; any empty value falls back to a language resource. Clicking the
 * home link rebuilds the same URL the constructor displayed. Clicking the support link calls the
 * native SendMail export, but goes to GetOpenEmailWindow instead when an affiliate support address
 * exists or the call throws. GetOpenEmailWindow launches a mailto or support URL and opens a
 * contact page if that launch fails.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using TransferUI.Utilities;
using ToolsHelper.SysLog;


namespace TransferUI.View.Windows
{
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Native mail export taking recipient, subject, body text and attachment. The click
        /// handler ignores the returned bool, so only a thrown exception, such as the DLL failing
        /// to load, leads to the fallback path.
        /// </summary>
        [DllImport("SendMail.dll", EntryPoint = "SendMail", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SendMail(string address, string subject, string head, string attach);

        public AboutWindow()
        {
            // Must run first, because the named elements such as window_Title and txtHomeUrl are
            // null until the XAML is loaded.
            InitializeComponent();
            string windowTitle = ToolsHelperView.GetWindowTitle();
            window_Title.Text = windowTitle;
            this.Title = windowTitle;

            string supportStr = "";
            string url = "";
            //Affiliate 替换链接 地址配置
            if (AffiliateManage.IsAffiliate)
            {
                // Affiliate values win when non-empty. Each empty one falls back on its own below,
                // so an affiliate may override only the support text and keep the default home
                // URL.
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.AboutHomeU);
                supportStr = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
            }

            //Home地址
            if (string.IsNullOrEmpty(url))
            {
                url = InitHomeUrl();
            }
            //Suppiort串
            if (string.IsNullOrEmpty(supportStr))
            {
                supportStr = LanguageResManager.GetResourceValue("AboutWindow_id_5");
            }

            txtSupport.Text = supportStr;

            txtHomeUrl.Text = url;

            InitAboutImage();

            InitVersion();
        }


        /// <summary>
        /// 获取国家域名
        /// </summary>
        private string InitHomeUrl()
        {
            string country = "";
            string url = LanguageResManager.GetResourceValue("About_Home_Url");
            string curCulture = LanguageResManager.Culture;
            // The comparison is exact and covers only three cultures. Any other culture, for
            // example en-US or even fr-CA, falls through to com.
            if (curCulture == "fr-FR")
            {
                country = "fr";
            }
            else if (curCulture == "ja-JP")
            {
                country = "jp";
            }
            else if (curCulture == "de-DE")
            {
                country = "de";
            }
            else
            {
                country = "com";
            }
            // The resource text is a format string whose {0} receives the code, so culture de-DE
            // fills in de.
            return string.Format(url, country);
        }

        /// <summary>
        /// 初始化版本信息
        /// </summary>
        private void InitVersion()
        {
            string version = LanguageResManager.GetResourceValue("Product_Version");
            string rel = LanguageResManager.GetResourceValue("Product_ReleaseDate");
            txtVersion.Text = version;
            txtRelease.Text = rel;
        }

        /// <summary>
        /// 初始化产品图片
        /// </summary>
        private void InitAboutImage()
        {
            string img1 = LanguageResManager.GetResourceValue("about_image_1");
            string img2 = LanguageResManager.GetResourceValue("about_image_2");

            // Both image paths are looked up per language and read as relative URIs.
            this.ProductIcon.Source = new BitmapImage(new Uri(img1, UriKind.Relative));
            this.ProductIcon.Width = 74d;
            this.ProductIcon.Height = 80d;
            this.FontIcon.Source = new BitmapImage(new Uri(img2, UriKind.Relative));
            int productType = ToolsHelper.RegisterInfo.SoftwareInfo.GetProductType();
            // The product icon always gets 74 by 80. A product type outside 0 to 2 leaves
            // FontIcon's width and height unchanged.
            switch (productType)
            {
                case 0://transfer
                    this.FontIcon.Width = 178d;
                    this.FontIcon.Height = 42d;                            
                    break;
                case 1://audio
                    this.FontIcon.Width = 192d;
                    this.FontIcon.Height = 34d;
                    break;
                case 2://phototrans
                    this.FontIcon.Width = 174d;
                    this.FontIcon.Height = 40d;
                    break;
            }
        }

        /// <summary>
        /// 代替XAML中的border,为它添加阴影.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            // The effect is rebuilt on every activation change, and Window_Deactivated passes
            // false, so the border's shadow follows whether the window is active.
            mainBorder.Effect = (Effect)ToolsHelperView.CreateDropShadowEffect(true);
        }

        /// <summary>
        /// 代替XAML中的border,为它添加阴影.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = (Effect)ToolsHelperView.CreateDropShadowEffect(false);
        }

        /// <summary>
        /// 容许用户拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveSettingWin_Click(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 点击超链
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HyperLink_RequestNavigate(object sender, MouseButtonEventArgs e)
        {

            // The TextBlock's Tag chooses the action: "1" opens the home page, "0" starts a
            // support mail, and any other or empty tag does nothing. The handler expects its
            // sender to be a TextBlock.
            TextBlock block = sender as TextBlock;
            string num = block.Tag as string;
            if (!string.IsNullOrEmpty(num))
            {
                if (num == "1")
                {
                    string url = "";
                    //Affiliate 替换链接 地址配置
                    if (AffiliateManage.IsAffiliate)
                    {
                        // This is the same lookup order as the constructor, so the page opened
                        // matches the address shown in txtHomeUrl.
                        url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.AboutHomeU);
                    }
                    //Home地址
                    if (string.IsNullOrEmpty(url))
                    {
                        url = InitHomeUrl();
                    }
                    if (!string.IsNullOrEmpty(url))
                    {
                        ToolsHelperView.OpenWebPage(url);
                    }
                }
                else if (num == "0")
                {
                    string productName = ToolsHelperView.GetProductName();
                    string productVersion = LanguageResManager.GetResourceValue("Product_Version");
                    // The subject is built by plain concatenation. For example, product "P" with
                    // version "2.1" gives "Psupport[2.1]".
                    string mailHead = productName + "support" + "[" + productVersion + "]";
                    try
                    {
                        string email = "";
                        //Affiliate 替换链接 地址配置
                        if (AffiliateManage.IsAffiliate)
                        {
                            // A configured affiliate support address skips the native mail call
                            // entirely. GetOpenEmailWindow then turns it into a mailto link.
                            email = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
                            if (!string.IsNullOrEmpty(email))
                                {
                                    GetOpenEmailWindow();
                                    return;//打开email链接
                                }
                         }
                        if (string.IsNullOrEmpty(email))
                        {
                            // Without an affiliate address, the recipient comes from the
                            // sendlog_url resource.
                            email = LanguageResManager.GetResourceValue("sendlog_url");
                        }
                        SendMail(email, mailHead, LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Success_body"), "\r\n");
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the try, including a failure to load or find the native
                        // export, falls back to launching the mail client or support page. The
                        // error is logged only after that attempt.
                        GetOpenEmailWindow();
                        LogMessager.WriteInfo("send mail error:" + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 打开email 窗口
        /// </summary>
        private static void GetOpenEmailWindow()
        {
            // Every branch inside the try ends in one Process.Start. If that throws, for example
            // when no program handles the target, the catch opens the contact-us page instead.
            try
            {
                string productName = ToolsHelperView.GetProductName();
                string productVersion = LanguageResManager.GetResourceValue("Product_Version");
                string productAndVersion = productName + "[" + productVersion + "]";
                string supRes = "";

                //Affiliate 替换链接 地址配置
                if (AffiliateManage.IsAffiliate)
                {
                    supRes = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
                    // A bare address gets the mailto: prefix so Process.Start hands it to the mail
                    // client. A value that already carries the prefix is left as is.
                    if (!string.IsNullOrEmpty(supRes) && !supRes.StartsWith("mailto:"))
                    {
                        supRes = "mailto:"+supRes;
                    }
                }

                if (string.IsNullOrEmpty(supRes))//没配置
                {
                    // Support_Url is a format string whose {0} receives product and version, for
                    // example "P[2.1]".
                    supRes = string.Format(LanguageResManager.GetResourceValue("Support_Url"), productAndVersion);
                }
                Process.Start(supRes);
            }
            catch (Exception)
            {
                string contactUsUrl = "";
                //Affiliate 替换链接 地址配置
                if (AffiliateManage.IsAffiliate)
                {
                    // The contact page uses the same affiliate-then-resource order. If both are
                    // empty, nothing is opened.
                    contactUsUrl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.ContactU);
                }
                if (string.IsNullOrEmpty(contactUsUrl))//没配置
                {
                    contactUsUrl = LanguageResManager.GetResourceValue("ContactUs_url");
                }
                if (!string.IsNullOrEmpty(contactUsUrl))
                {
                    ToolsHelperView.OpenWebPage(contactUsUrl);
                }
            }
        }
    }
}
