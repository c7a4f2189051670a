/*
 * View state for one device tab drawn as a radio button. Setting IsChecked drives the tab's look:
 * it swaps the icon through SetSelectTabIcon, sets the text colour, and, when checked, picks a
 * background based on IsConnView. The icon path comes from a localized resource keyed by
 * TabitemImageId, with "_on" appended for the selected state. TabitemImageId and IsConnView
 * therefore need to be set before IsChecked for the icon and background to come out right. Some
 * properties (IsRefresh, IsConnView, SerialNo, DeviceLetter, ResourceName) raise no change
 * notification.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using TransferUI.ViewModel;
using TransferUI.Utilities;

namespace TransferUI.Model
{
    /// <summary>
    /// 连接连接标签实体
    /// </summary>
    public class TabRadioBtnViewModel : ViewModelBase
    {
        private string _serialNo = "";
        /// <summary>
        /// IsRefresh only stores a flag; setting it has no side effects and raises no notification.
        /// </summary>
        private bool _isRefresh;
        public bool IsRefresh
        {
            get { return _isRefresh; }
            set { _isRefresh = value; }
        }

        private bool _isConnView;
        /// <summary>
        /// Read only inside the IsChecked setter, so changing it later does not restyle the tab
        /// until IsChecked is set again.
        /// </summary>
        public bool IsConnView
        {
            get { return _isConnView; }
            set { _isConnView = value; }
        }

        /// <summary>
        /// 设备的唯一号码
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            // Starts as an empty string and raises no notification when replaced.
            set { _serialNo = value; }
        }

        /// <summary>
        /// 设备的枚举器
        /// </summary>
        private string _deviceLetter = "";
        public string DeviceLetter
        {
            get { return _deviceLetter; }
            // Starts as an empty string and raises no notification when replaced.
            set { _deviceLetter = value; }
        }

        private string _tabItemImageId;

        /// <summary>
        /// RadioButton图标属性
        /// </summary>
        public string TabitemImageId
        {
            get { return _tabItemImageId; }
            set
            {
                _tabItemImageId = value;
                OnPropertyChanged("TabitemImageId");
            }
        }

        /// <summary>
        /// Starts enabled.
        /// </summary>
        private bool _isEnabled = true;
        /// <summary>
        /// RadioButton是否可用
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        private bool isChecked;
        /// <summary>
        /// RadioButton是否可选
        /// </summary>
        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                // Checked: "_on" icon, Black text, and a white background in the connection view
                // or the light background otherwise. Unchecked: plain icon and White text.
                if (this.isChecked)
                {
                    this.SetSelectTabIcon(true);
                    this.FontForeGround = "Black";
                    if (this.IsConnView)
                    {
                        this.RadioCheckBackground = "#ffffff";
                    }
                    else
                    {
                        this.RadioCheckBackground = "#f2f8fa";
                    }
                }
                else
                {
                    this.SetSelectTabIcon(false);
                    // RadioCheckBackground is not reset here, so it keeps the last checked colour.
                    this.FontForeGround = "White";
                }

                this.OnPropertyChanged("IsChecked");
            }
        }

        private string _fontForeGround = "white";
        /// <summary>
        /// 字体颜色
        /// </summary>
        public string FontForeGround
        {
            get { return _fontForeGround; }
            set
            {
                _fontForeGround = value;
                OnPropertyChanged("FontForeGround");
            }
        }

        private string _radioBackground = "#A070CDF6";
        /// <summary>
        /// 背景色
        /// </summary>
        public string RadioBackground
        {
            get { return _radioBackground; }
            set
            {
                _radioBackground = value;
                OnPropertyChanged("RadioBackground");
            }
        }

        private string _radioCheckBackground = "#f2f8fa";
        /// <summary>
        /// 选中背景色
        /// </summary>
        public string RadioCheckBackground
        {
            get { return _radioCheckBackground; }
            set
            {
                _radioCheckBackground = value;
                OnPropertyChanged("RadioCheckBackground");
            }
        }

        /// <summary>
        /// Default relative path of the loading animation; it is shown only when
        /// IsGifLoadingVisiable is set to Visible.
        /// </summary>
        private string _gifImagePath = "/Resources/Image/MainWindow/TabItems/tab_loading1.gif";
        /// <summary>
        /// Loading.gif图片存放路径
        /// </summary>
        public string GifImagePath
        {
            get { return _gifImagePath; }
            set
            {
                _gifImagePath = value;
                OnPropertyChanged("GifImagePath");
            }
        }

        /// <summary>
        /// Loading indicator starts hidden.
        /// </summary>
        private Visibility _isGifLoadingVisiable = Visibility.Collapsed;
        /// <summary>
        /// 设备加载
        /// </summary>
        public Visibility IsGifLoadingVisiable
        {
            get { return _isGifLoadingVisiable; }
            set
            {
                _isGifLoadingVisiable = value;
                OnPropertyChanged("IsGifLoadingVisiable");
            }
        }

        /// <summary>
        /// Unset, it holds Visibility's default value, Visible.
        /// </summary>
        private Visibility _isHideDeviceImage;
        public Visibility IsHideDeviceImage
        {
            get { return _isHideDeviceImage; }
            set
            {
                _isHideDeviceImage = value;
                OnPropertyChanged("IsHideDeviceImage");
            }
        }

        private string _tabName;
        /// <summary>
        /// 连接标签名字
        /// </summary>
        public string TabName
        {
            get { return _tabName; }
            set
            {
                _tabName = value;
                OnPropertyChanged("TabName");
            }
        }
        /// <summary>
        /// 连接标签名字(多语言)
        /// </summary>
        private string _resourceName;
        public string ResourceName
        {
            get { return _resourceName; }
            // Raises no notification when replaced.
            set { _resourceName = value; }
        }

        /// <summary>
        /// Normally filled by SetSelectTabIcon rather than set directly.
        /// </summary>
        private BitmapSource _tabIconSource;
        public BitmapSource TabIconSource
        {
            get { return _tabIconSource; }
            set
            {
                _tabIconSource = value;
                OnPropertyChanged("TabIconSource");
            }
        }

        /// <summary>
        /// 连接标签图片
        /// </summary>
        public string TabIconPath { get; set; }

        /// <summary>
        /// 设置标签图标
        /// </summary>
        /// <param name="isSelect">是否选中</param>
        public void SetSelectTabIcon(bool isSelect)
        {
            //验证输入项
            if (string.IsNullOrEmpty(this.TabitemImageId))
            {
                // With no image id, the current icon is kept.
                return;
            }

            string imagePath = null;
            if (isSelect)
            {
                // Example: id "tab_x" looks up the resource key "tab_x_on".
                imagePath = LanguageResManager.GetResourceValue(this.TabitemImageId + "_on");
            }
            else
            {
                imagePath = LanguageResManager.GetResourceValue(this.TabitemImageId);
            }

            // A missing resource leaves the previous icon. A found path is loaded as a relative
            // URI.
            if (!string.IsNullOrEmpty(imagePath))
            {
                //加载切换
                TabIconSource = new BitmapImage(new Uri(imagePath, UriKind.Relative));
            }
        }

    }

}
