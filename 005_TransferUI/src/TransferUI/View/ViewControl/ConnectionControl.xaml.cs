/*
 * Drives a connection screen user control: when loaded, it picks a background image and which
 * notice panel shows from the registered product type, and fills the tip text of two buttons with
 * the product name. Notice buttons are told apart by their Tag and open a buy, guide or review
 * page; a hyperlink and a second button also open the guide page. Each link first asks the
 * affiliate manager for a replacement address when the build is an affiliate one. It falls back to
 * a localized URL template filled with domain and product names. Resizing keeps the bottom border
 * and the control height in step with the new size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using TransferUI.Utilities;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    ///     Interaction logic for ConnectionControl.xaml
    /// </summary>
    public partial class ConnectionControl {
        #region Constructors and Destructors

        public ConnectionControl() {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the new width onto the bottom border so it spans the whole control, and the new
        /// height onto the control's own Height.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            double tmpWidth, tmpHeight;
            tmpWidth = e.NewSize.Width;
            tmpHeight = e.NewSize.Height;
            this.BottomBorder.Width = tmpWidth;
            this.Height = tmpHeight;
        }

        private void NoticeButton_Click(object sender, RoutedEventArgs e) {
            var btn = sender as Button;
            if (btn != null) {
                // Tag "2" opens the buy page, "1" the guide page and "3" the review page; any
                // other tag matches no case and nothing opens.
                switch (btn.Tag.ToString()) {
                    case "2":
                        var version = LanguageResManager.GetResourceValue("Product_Version");
                        var url = "";
                        if (AffiliateManage.IsAffiliate) {
                            url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Buy);
                            if (!String.IsNullOrEmpty(url)) {
                                // The affiliate buy address may hold a {0} placeholder for the
                                // product version; a malformed format string throws, which is
                                // caught and empties url so the default buy template below is used
                                // instead.
                                try {
                                    url = String.Format(url, version);
                                }
                                catch {
                                    url = "";
                                }
                            }
                        }
                        if (String.IsNullOrEmpty(url)) {
                            var productName = ToolsHelperView.GetURLProductName();
                            var domain = ToolsHelperView.GetURLDomainName();
                            // The template's placeholders are filled in argument order: domain as
                            // {0}, product name as {1}, version as {2}.
                            url = String.Format(LanguageResManager.GetResourceValue("Buy_Url"), domain , productName, version);
                        }
                        ToolsHelperView.OpenWebPage(url);
                        break;
                    case "1":
                        var newUrl = "";
                        if (AffiliateManage.IsAffiliate) {
                            newUrl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.GuideU);
                        }
                        // The default guide address is built only when a URL product name exists;
                        // otherwise newUrl stays empty and that empty string is what gets passed
                        // to OpenWebPage.
                        if (String.IsNullOrEmpty(newUrl)) {
                            var productUrlName = ToolsHelperView.GetURLProductName();
                            if (!String.IsNullOrEmpty(productUrlName)) {
                                var domain = ToolsHelperView.GetURLDomainName();
                                newUrl = String.Format(LanguageResManager.GetResourceValue("Guid_Url"),domain, productUrlName);
                            }
                        }
                        ToolsHelperView.OpenWebPage(newUrl);
                        break;
                    case "3":
                        var reviewUrl = "";
                        if (AffiliateManage.IsAffiliate) {
                            reviewUrl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Reviews);
                        }
                        if (String.IsNullOrEmpty(reviewUrl)) {
                            var domain = ToolsHelperView.GetURLDomainName();
                            // The review template takes only the domain, as {0}.
                            reviewUrl = String.Format(LanguageResManager.GetResourceValue("Review_Url"), domain);
                        }
                        ToolsHelperView.OpenWebPage(reviewUrl);
                        break;
                }
                
            }
        }


        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {

            // Button content depends on registration info, so it is set at load time;
            // SetFirstButtonContent is public and can be called again to refresh it.
            SetFirstButtonContent();
        }

        public void SetFirstButtonContent() {
            bool isFreeProgram = ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram();
            var prtype = ToolsHelper.RegisterInfo.SoftwareInfo.GetProductType();
            string imageUrl = "";
            // Type 0 shows the first image and the notice panel with a one-pixel top border. Types
            // 1 and 2 hide the notice panel, remove the border and show the alternate panel; type
            // 1 uses the first image and type 2 the second. Any other type leaves the image and
            // panels as the XAML sets them.
            switch (prtype) {
                case 0:
                    imageUrl = LanguageResManager.GetResourceValue("connection_image_1");
                    // The image resource values are read as relative URIs.
                    this.connectBgImg.Source = new BitmapImage(new Uri(imageUrl, UriKind.Relative));
                    this.noticePanel.Visibility = Visibility.Visible;
                    this.BottomBorder.BorderThickness = new Thickness(0, 1, 0, 0);
                    break;
                case 1:
                case 2:
                    if (prtype == 1)
                    {
                        imageUrl = LanguageResManager.GetResourceValue("connection_image_1");
                        this.connectBgImg.Source = new BitmapImage(new Uri(imageUrl, UriKind.Relative));
                    }
                    else
                    {
                        imageUrl = LanguageResManager.GetResourceValue("connection_image_2");
                    }
                    this.connectBgImg.Source = new BitmapImage(new Uri(imageUrl, UriKind.Relative));
                    this.BottomBorder.BorderThickness = new Thickness(0);
                    this.noticePanel.Visibility = Visibility.Hidden;
                    this.useAnytrans.Visibility = Visibility.Visible;
                    break;
            }



            // Both buttons get the same tip title and content, each template formatted with the
            // product name as {0}.
            var productName = ToolsHelperView.GetProductName();
            var firstContent = String.Format(LanguageResManager.GetResourceValue("Connection_id_2"), productName);
            var secondContent = String.Format(LanguageResManager.GetResourceValue("Connection_id_3"), productName);
            this.useBtn.TipTitle = firstContent;
            this.useBtn.TipContent = secondContent;

            this.useBtn2.TipTitle = firstContent;
            this.useBtn2.TipContent = secondContent;
        }

        /// <summary>
        /// Uses the same affiliate-first, template-fallback guide lookup as tag "1" in
        /// NoticeButton_Click, including passing an empty address when neither source yields one.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string url = "";
            if (AffiliateManage.IsAffiliate)
            {
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.GuideU);
            }
            if (String.IsNullOrEmpty(url))
            {
                var productUrlName = ToolsHelperView.GetURLProductName();
                if (!String.IsNullOrEmpty(productUrlName))
                {
                    var domain = ToolsHelperView.GetURLDomainName();
                    url = String.Format(LanguageResManager.GetResourceValue("Guid_Url"),domain, productUrlName);
                }
            }
            ToolsHelperView.OpenWebPage(url);
        }

        /// <summary>
        /// Unlike Hyperlink_Click, this skips the affiliate address and opens nothing at all when
        /// the URL product name is empty.
        /// </summary>
        private void useBtn2_Click(object sender, RoutedEventArgs e)
        {
            var productUrlName = ToolsHelperView.GetURLProductName();
            if (!String.IsNullOrEmpty(productUrlName))
            {
                var domain = ToolsHelperView.GetURLDomainName();
                var url = String.Format(LanguageResManager.GetResourceValue("Guid_Url"),domain, productUrlName);
                ToolsHelperView.OpenWebPage(url);
            }
        }
    }
}
