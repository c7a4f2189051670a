/*
 * Shows an about/update window with the application title, a product icon and a product-name image
 * taken from language resources, the latter sized by product type. A link opens its target as a
 * web page, and the border's drop shadow is rebuilt when the window gains or loses focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ToolsHelper.RegisterInfo;
using TransferUI.Utilities;
namespace TransferUI.View.Windows
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {

        public UpdateWindow()
        {
            InitializeComponent();
            string title = ToolsHelperView.GetWindowTitle();
            window_Title.Text = title;
            this.Title = title;

            LoadProductData();

        }

        /// <summary>
        /// Both image paths come from language resources and are loaded as relative URIs. Product
        /// types other than the three listed keep the name image's size from the XAML.
        /// </summary>
        private void LoadProductData()
        {
            string img1 = LanguageResManager.GetResourceValue("about_image_1");
            string img2 = LanguageResManager.GetResourceValue("about_image_2");

            productIcon.Source = new BitmapImage(new Uri(img1, UriKind.Relative));

            int type = SoftwareInfo.GetProductType();
            if (type==(int)ProductType.iPodManager)
            {
                productFont.Width = 138;
                productFont.Height = 34;
            }
            else if (type == (int)ProductType.PhoneTransData)
            {
                productFont.Width = 182;
                productFont.Height =28;
            }
            else if (type == (int)ProductType.PodTrans)
            {
                productFont.Width = 144;
                productFont.Height = 28;
            }
            productFont.Source = new BitmapImage(new Uri(img2, UriKind.Relative));
        }

        private void MoveSettingWin_Click(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is down, so this handler belongs on
            // a left-button press.
            DragMove();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The shadow is rebuilt with the active flag on activation and without it on
            // deactivation.
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UpdateLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // A null URI is passed on as an empty string.
            ToolsHelperView.OpenWebPage(e.Uri != null ? e.Uri.ToString() : "");
        }

    }
}
