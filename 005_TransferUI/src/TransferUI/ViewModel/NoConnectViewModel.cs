/*
 * Fills the screen shown while no device is connected, using language resources and the
 * SoftwareInfo singleton. The constructor sets the border and help visibility by app name, loads
 * the images, tips and download address, and then builds the welcome text and the default
 * connection message. updateConnectPrompt later replaces the message by connection state, and for
 * wifi/USB switches it replaces the image too. The two commands open the stored download address
 * or the connect-help address through the shell, and do nothing when that address is empty.
 */
using System;
using System.Windows;
using ToolsHelper.RegisterInfo;
using System.Windows.Input;
using TransferUI.Utilities;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// 未连接设备提示ViewModel，用于MediaView绑定
    /// </summary>
    public class NoConnectViewModel : ViewModelBase
    {
        private string _imagePath;
        private string _importTips;
        private string _importImagePath;
        private string _firstButtonImage;
        private string _thirdTips;
        private string _thirdButtonImage;
        private string _toDevicesTips;
        private string _toDevicesImagePath = "";
        private string _deviceIconImage="";
        private string _welcomeTips;
        private string _recommendMessage = "";
        private string _connectMessage;
        private Visibility _tipsBorderVisibility;
        /// <summary>
        /// Collapsed until DeviceImage chooses from the app name.
        /// </summary>
        private Visibility _helpConnectVisibility = Visibility.Collapsed;
        /// <summary>
        /// The getters below never read these fields: each get returns a new RelayCommand bound to
        /// a private method, so a value passed to a setter is only stored and announced.
        /// </summary>
        private ICommand _downloadCommand;
        private ICommand _connectHelpCommand;
        /// <summary>
        /// Loaded once in DeviceImage from the Rec_Product_Download_Url resource; DownLoadSoftware
        /// opens it only when it is not empty.
        /// </summary>
        private string downloadurl = "";
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        public string ImportTips
        {
            get
            {
                return _importTips;
            }
            set
            {
                _importTips = value;
                OnPropertyChanged("ImportTips");
            }
        }
        public string ImportImagePath
        {
            get { return _importImagePath; }
            set
            {
                _importImagePath = value;
                OnPropertyChanged("ImportImagePath");
            }
        }

        public string FirstButtonImage
        {
            get { return _firstButtonImage; }
            set
            {
                _firstButtonImage = value;
                OnPropertyChanged("FirstButtonImage");
            }
        }

        public string ThirdTips
        {
            get { return _thirdTips; }
            set
            {
                _thirdTips = value;
                OnPropertyChanged("ThirdTips");
            }
        }

        public string ThirdButtonImage
        {
            get { return _thirdButtonImage; }
            set
            {
                _thirdButtonImage = value;
                OnPropertyChanged("ThirdButtonImage");
            }
        }
        public string ToDevicesTips
        {
            get { return _toDevicesTips; }
            set
            {
                _toDevicesTips = value;
                OnPropertyChanged("ToDevicesTips");
            }
        }
        public string ToDevicesImagePath
        {
            get { return _toDevicesImagePath; }
            set
            {
                _toDevicesImagePath = value;
                OnPropertyChanged("ToDevicesImagePath");
            }
        }
        public string WelcomeTips
        {
            get { return _welcomeTips; }
            set
            {
                _welcomeTips = value;
                OnPropertyChanged("WelcomeTips");
            }
        }
        public string ConnectMessage
        {
            get
            {
                return this._connectMessage;
            }
            set
            {
                _connectMessage = value;
                OnPropertyChanged("ConnectMessage");
            }
        }
        public string DeviceIconImage
        {
            get { return _deviceIconImage; }
            set
            {
                _deviceIconImage = value;
                OnPropertyChanged("DeviceIconImage");
            }
        }
        public string RecommendMessage
        {
            get { return _recommendMessage; }
            set
            {
                _recommendMessage = value;
                OnPropertyChanged("RecommendMessage");
            }
        }
        public Visibility TipsBorderVisibility
        {
            get
            {
                return this._tipsBorderVisibility;
            }
            set
            {
                _tipsBorderVisibility = value;
                OnPropertyChanged("TipsBorderVisibility");
            }
        }

        public Visibility HelpConnectVisibility
        {
            get
            {
                return this._helpConnectVisibility;
            }
            set
            {
                _helpConnectVisibility = value;
                OnPropertyChanged("HelpConnectVisibility");
            }
        }

        public ICommand DownloadCommand
        {
            get
            {
                return new RelayCommand(param =>
                    {
                        DownLoadSoftware();
                    });
            }
            set
            {
                this._downloadCommand = value;
                OnPropertyChanged("DownloadCommand");
            }
        }

        public ICommand ConnectHelpCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    GetHelpForConnect();
                });
            }
            set
            {
                this._connectHelpCommand = value;
                OnPropertyChanged("ConnectHelpCommand");
            }
        }
        #region 构造函数
        /// <summary>
        /// Flags, images and the download address are set first, then the welcome and connection
        /// texts; both steps read the SoftwareInfo singleton.
        /// </summary>
        public NoConnectViewModel()
        {
            DeviceImage();
            SetConnectPromptInfo();//设置连接提示
        }
        #endregion
        #region 其他方法

        private void DeviceImage()
        {
             SoftwareInfo infoSoft = SoftwareInfo.getInstence();
            // The tips border is hidden only for the Podktransfer app name; the connect-help link
            // is shown for Podktransfer or SuperContactManager.
            if (infoSoft.ProgramBaseInfo.AppName == AppNameEnum.Podktransfer)
            {
                this.TipsBorderVisibility = Visibility.Collapsed;
            }
            else
            {
                this.TipsBorderVisibility = Visibility.Visible;
            }
            if (infoSoft.ProgramBaseInfo.AppName == AppNameEnum.Podktransfer ||
                infoSoft.ProgramBaseInfo.AppName == AppNameEnum.SuperContactManager)
            {
                this.HelpConnectVisibility = Visibility.Visible;
            }
            else
            {
                this.HelpConnectVisibility = Visibility.Collapsed;
            }

            downloadurl = LanguageResManager.GetResourceValue("Rec_Product_Download_Url");
            this.ToDevicesTips = LanguageResManager.GetResourceValue("NoConnect_ToDeivceTips");
            this.ToDevicesImagePath = LanguageResManager.GetResourceValue("NoConnect_ToDeviceImage");
            this.DeviceIconImage = LanguageResManager.GetResourceValue("NoConnect_RecIcon");
            this.RecommendMessage = LanguageResManager.GetResourceValue("NoConnect_AdvertTips");
            this.ImportImagePath = LanguageResManager.GetResourceValue("NoConnect_ImportImage");
            this.FirstButtonImage = LanguageResManager.GetResourceValue("NoConnect_FirstButtonImage");
            this.ThirdButtonImage = LanguageResManager.GetResourceValue("NoConnect_ThirdButtonImage");
            this.ThirdTips = LanguageResManager.GetResourceValue("NoConnect_ConnTips_ThirdTips");
        }

        /// <summary>
        /// 设置连接提示信息
        /// </summary>
        private void SetConnectPromptInfo()
        {
            SoftwareInfo infoSoft = SoftwareInfo.getInstence();
            string welcomeTemp = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Welcome");
            string Name = "";
            // When IsProSplitFree is set, every "Pro" in the product name becomes "Free"; for
            // example, "Tool Pro" becomes "Tool Free". The result fills the welcome template's
            // first placeholder.
            if (infoSoft.IsProSplitFree)
            {
                Name = infoSoft.ProductName.Replace("Pro", "Free");
            }
            else 
            {
                Name = infoSoft.ProductName;
            }
            this.WelcomeTips = string.Format(welcomeTemp, Name);
            // SetConnectTips also sets ImagePath, and the next line sets it again to the same
            // resource.
            this.ConnectMessage = SetConnectTips();
            this.ImagePath = LanguageResManager.GetResourceValue("NoConnect_DeviceImage");
            this.ImportTips = LanguageResManager.GetResourceValue("NoConnect_ImportTips");
        }
        /// <summary>
        /// Returns the default connection tip and restores the default device image, so the
        /// reconnect state undoes an image replaced by a wifi/USB switch.
        /// </summary>
        private string SetConnectTips()
        {

            this.ImagePath = LanguageResManager.GetResourceValue("NoConnect_DeviceImage");
            return LanguageResManager.GetResourceValue("NoConnect_ConnTips");
        }
        /// <summary>
        /// 更新连接提示
        /// </summary>
        /// <param name="connectType">连接类型</param>
        public void updateConnectPrompt(DeviceConnectType connectType)
        {
            string MsgTips = "";
            // Each state maps to one resource key. Only the two switch states change the image and
            // only reconnect restores it; any other unlisted state gets the default tip and keeps
            // the current image.
            if (DeviceConnectType.connecting == connectType)
            {
                MsgTips = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Connecting");
            }
            else if (DeviceConnectType.reconnect == connectType)
            {
                MsgTips = SetConnectTips();
            }
            else if (DeviceConnectType.preparedate == connectType)
            {
                MsgTips = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Preparedate");
            }
            else if (DeviceConnectType.loadingview == connectType)
            {
                MsgTips = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Loadingview");
            }
            else if (DeviceConnectType.wifiSwitchUsb == connectType)
            {
                this.ImagePath = LanguageResManager.GetResourceValue("NoConnect_Image_wifi_usb_img");
                MsgTips = LanguageResManager.GetResourceValue("NoConnect_ConnTips_WifiToUsb");
            }
            else if (DeviceConnectType.usbSwitchWifi == connectType)
            {
                this.ImagePath = LanguageResManager.GetResourceValue("NoConnect_Image_usb_wifi_img");
                MsgTips = LanguageResManager.GetResourceValue("NoConnect_ConnTips_UsbToWifi");
            }
            else
            {
                MsgTips =  LanguageResManager.GetResourceValue("NoConnect_ConnTips");
            }
            // The message is assigned once after the branch, so the view gets a single change
            // notification per call.
            this.ConnectMessage = MsgTips;
        }
        private void DownLoadSoftware()
        {
            if (!string.IsNullOrEmpty(downloadurl))
            {
                ToolsHelperView.OpenWebPage(downloadurl);
            }
        }
        private void GetHelpForConnect()
        {
            // The help address is read from resources at click time instead of being stored like
            // the download address.
            string helpConnectUrl = LanguageResManager.GetResourceValue("Pod_Connect_Help_Url");
            if (!string.IsNullOrEmpty(helpConnectUrl))
            {
                ToolsHelperView.OpenWebPage(helpConnectUrl);
            }
        }
        #endregion
    }
}
