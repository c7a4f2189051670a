/*
 * Fills an unregistered-copy dialog when it loads: it sets the window icon, restyles the licence
 * button, then reads message templates from a resource helper and formats them with the product
 * name and per-device counts. The counts come from the licence limits in a shared software-info
 * singleton minus what the device-registration singleton has recorded for the connected player's
 * serial number. The player is passed to the second constructor and read only in the load handler.
 * Mouse handlers open the buy page, close the window, or drag it by its title strip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using ralviTo.Classes.ResManager;
using ralviTo.Classes;
using ToolsHelper.RegisterInfo;
using ralviTo.Control;
using ralviTo.Classes.Entry;
using ToolsHelper;
using ToolsHelper.AppLoadImg;
using CalrivioPodLib.CPod;

namespace ralviTo.Share
{
    /// <summary>
    /// Information.xaml 的交互逻辑
    /// </summary>
    public partial class Information : Window
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, and then the load handler fills
        /// only the first message line, leaving the title, device name and counts empty.
        /// </summary>
        private CIPod iPod = null;
        public Information()
        {
            InitializeComponent();
        }
        public Information(CIPod _iPod)
        {
            iPod = _iPod;
            InitializeComponent();
        }

        /// <summary>
        /// Restyles only the licence button, and RegisterLater keeps its default look; BorderMove
        /// and BorderUp share one gradient, and BorderLeave reverses the stops of BorderDown.
        /// </summary>
        void SetButtonStyle()
        {
            BorderStyle style = new BorderStyle(true);
            style.BorderDown = new LinearGradientBrush(Color.FromRgb(43, 93, 181), Color.FromRgb(83, 180, 245), new Point(0.5, 0), new Point(0.5, 1));//背景颜色
            style.BorderMove = new LinearGradientBrush(Color.FromRgb(151, 209, 248), Color.FromRgb(62, 131, 213), new Point(0.5, 0), new Point(0.5, 1));//背景颜色
            style.BorderUp = new LinearGradientBrush(Color.FromRgb(151, 209, 248), Color.FromRgb(62, 131, 213), new Point(0.5, 0), new Point(0.5, 1));//背景颜色
            style.BorderLeave = new LinearGradientBrush(Color.FromRgb(83, 180, 245), Color.FromRgb(43, 93, 181), new Point(0.5, 0), new Point(0.5, 1));//背景颜色
            style.BorderBrushStyle = new SolidColorBrush(Color.FromRgb(47, 103, 189));
            this.LicenseCode._borderStyle = style;//背景颜色+边框颜色
            this.LicenseCode.IsDefaultStyle = false;//是否默认样式
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartImg startLoad = StartImg.getInstence();              //启动时加载图片
            string uriString = startLoad.GetLoadImg(LoadImg.AppIco);
            Uri uri = new Uri(uriString, UriKind.RelativeOrAbsolute);
            // The icon path from the image loader may be relative or absolute, hence
            // UriKind.RelativeOrAbsolute.
            this.Icon = BitmapFrame.Create(uri);

            this.SetButtonStyle();
            
            this.GetResourceMessage();                    //获取资源中的信息
            StatisticsTool.SetWindowClose(ImgClose);
        }

        private void GetResourceMessage()
        {
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            ResourceHelper resHelp = ResourceHelper.getInstence();
            string txt1 = resHelp.GetMessage("SMTIP001");
            string txt2 = resHelp.GetMessage("SMTIP002");
            string txt3 = resHelp.GetMessage("SMTIP003");
            string txt4 = resHelp.GetMessage("SMTIP004");
            string txt5 = resHelp.GetMessage("SMTIP006");

            DeviceRegInfo devRegInfo = DeviceRegInfo.getInstence();
            txtMesTxt1.Text = string.Format(txt1, softInfo.ProductName);
            if (iPod != null)
            {
                // Remaining exports are the product limit minus the count recorded for this
                // serial, floored at zero: a limit of 20 with 25 recorded gives -5, shown as 0.
                // Imports below follow the same rule.
                int exportTimes = softInfo.ExportNum - devRegInfo.GetDeviceRegInfoByKey(iPod.DeviceInfo.SerialNumber, true).ExportNum;
                if (exportTimes < 0)
                {
                    exportTimes = 0;
                }
                int importTimes = softInfo.ImportNum - devRegInfo.GetDeviceRegInfoByKey(iPod.DeviceInfo.SerialNumber, true).ImportNum;
                if (importTimes < 0)
                {
                    importTimes = 0;
                }
                // This line shows the overall import limit, not the remaining count computed
                // above.
                txtMesTxt2.Text = string.Format(txt2, softInfo.ImportNum, softInfo.ProductName);
                txtMesTxt3.Content = string.Format(txt3, exportTimes, importTimes);
                txtMesTxt6.Content = iPod.DeviceInfo.DeviceName;
                txtMesTxt4.Text = string.Format(txt4, softInfo.ProductName);
                txtTitle.Text = string.Format(txt5, softInfo.ProductName);
                this.Title = string.Format(txt5, softInfo.ProductName);
                GC.Collect();
            }
        }

        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SoftwareInfo info = SoftwareInfo.getInstence();
            ProductURLEntity entity = ProductURLEntity.getInstence();
            entity.InitUrl(info.ProgramBaseInfo.AppName);
            // If the URL map has no Buy entry for this app name, the click does nothing.
            if (entity.ProductUrl.ContainsKey(URLNameEnum.Buy.ToString()))
            {
                StatisticsTool.OpenExplorer(null, entity.ProductUrl[URLNameEnum.Buy.ToString()]);
            }

        }

        private void RegisterLater_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which the MouseLeftButtonDown event
            // guarantees.
            this.DragMove();
        }

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


    }
}
