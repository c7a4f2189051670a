/*
 * Fills a notice window with localized messages, gives the LicenseCode button custom gradient
 * brushes, and opens a buy link taken from the product's URL table. Window_Loaded sets the icon
 * from the shared image loader, applies the button style and message text, then passes ImgClose to
 * StatisticsTool. The product name and URLs come from the SoftwareInfo and ProductURLEntity
 * singletons.
 */
using ralviTo.Classes;
using ralviTo.Classes.Entry;
using ralviTo.Classes.ResManager;
using System;
using System.Windows;
using System.Windows.Input;

namespace ralviTo.Share
{
    /// <summary>
    /// Interaction logic for InformationDuplicate.xaml
    /// </summary>
    public partial class InformationDuplicate : Window
    {
        public InformationDuplicate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds one BorderStyle with a brush for each mouse state. Down and Leave use the same
        /// two colours in opposite order, and Move and Up share one gradient. All of them run
        /// vertically, from (0.5,0) to (0.5,1).
        /// </summary>
        private void SetButtonStyle()
        {
            Control.BorderStyle bs = new Control.BorderStyle(true);
            bs.BorderDown = new System.Windows.Media.LinearGradientBrush(
                    System.Windows.Media.Color.FromRgb(43, 93, 181),
                    System.Windows.Media.Color.FromRgb(83, 180, 245),
                    new System.Windows.Point(0.5, 0),
                    new System.Windows.Point(0.5, 1));
            bs.BorderMove = new System.Windows.Media.LinearGradientBrush(
                    System.Windows.Media.Color.FromRgb(151, 209, 248),
                    System.Windows.Media.Color.FromRgb(62, 131, 213),
                    new System.Windows.Point(0.5, 0),
                    new System.Windows.Point(0.5, 1));
            bs.BorderUp = new System.Windows.Media.LinearGradientBrush(
                    System.Windows.Media.Color.FromRgb(151, 209, 248),
                    System.Windows.Media.Color.FromRgb(62, 131, 213),
                    new System.Windows.Point(0.5, 0),
                    new System.Windows.Point(0.5, 1));
            bs.BorderLeave = new System.Windows.Media.LinearGradientBrush(
                    System.Windows.Media.Color.FromRgb(83, 180, 245),
                    System.Windows.Media.Color.FromRgb(43, 93, 181),
                    new System.Windows.Point(0.5, 0),
                    new System.Windows.Point(0.5, 1));
            bs.BorderBrushStyle = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(47, 103, 189));
            LicenseCode._borderStyle = bs;
            LicenseCode.IsDefaultStyle = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            ToolsHelper.AppLoadImg.StartImg aal = ToolsHelper.AppLoadImg.StartImg.getInstence ();
            string bitImg = aal.GetLoadImg(ToolsHelper.AppLoadImg.LoadImg.ProgramIcon);
            // RelativeOrAbsolute accepts either a relative path or a full URI from the loader.
            Uri chicoUri = new Uri(bitImg, UriKind.RelativeOrAbsolute);
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(chicoUri);

            SetButtonStyle();
            GetResourceMessage();
            ralviTo.Classes.StatisticsTool.SetWindowClose(ImgClose);
        }

        /// <summary>
        /// txtMesTxt1 shows its message unchanged. The second message and the title go through
        /// string.Format with the product name as {0}, so a message without a placeholder drops the
        /// name, and one with a higher index throws FormatException.
        /// </summary>
        private void GetResourceMessage()
        {
            ToolsHelper.RegisterInfo.SoftwareInfo si = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            ResourceHelper helper = ResourceHelper.getInstence();
            string str7 = helper.GetMessage("SMTIP007");
            txtMesTxt1.Text = str7;

            string str8 = helper.GetMessage("SMTIP004");
            txtMesTxt4.Text = string.Format(str8, si.ProductName);

            string str9 = helper.GetMessage("SMTIP006");
            this.Title = string.Format(str9, si.ProductName);
        }

        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ToolsHelper.RegisterInfo.SoftwareInfo si = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            ProductURLEntity pue = ProductURLEntity.getInstence();
            // InitUrl runs on every click with the app name, before the table is read.
            pue.InitUrl(si.ProgramBaseInfo.AppName);
            // With no Buy entry the click does nothing, and the indexer is never reached, so no
            // KeyNotFoundException is thrown.
            if (pue.ProductUrl.ContainsKey(URLNameEnum.Buy.ToString()))
            {
                ralviTo.Classes.StatisticsTool.OpenExplorer(null, pue.ProductUrl[URLNameEnum.Buy.ToString()]);
            }
        }

        /// <summary>
        /// Dismissing for later and the close image both just close the window; nothing is saved.
        /// </summary>
        private void RegisterLater_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this MouseLeftButtonDown handler
            // ensures. With WindowStyle None, this panel is the only drag handle.
            this.DragMove();
        }

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
