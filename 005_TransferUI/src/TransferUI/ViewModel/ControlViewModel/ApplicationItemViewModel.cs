using CalrivioPodLib.Applications;
using System;
using System.Collections.Generic;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.Utilities;
using System.Windows.Media.Imaging;
using TransferUI.Converts;
using System.Windows.Media.Effects;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class ApplicationItemViewModel : ListItemViewModelBase
    {
        /// <summary>
        /// Every pass-through property reads and writes this entry, so changes made through the
        /// view model go to the entry it was built with.
        /// </summary>
        private ApplicationEntry _applicationEntry;
        private string _minimumOSVersion;
        private byte[] _iconByte;
        private BitmapSource _appIcon;

        public ApplicationEntry ApplicationEntity
        {
            get { return _applicationEntry; }
            set { _applicationEntry = value; }
        }

        /// <summary>
        /// Starting as empty strings rather than null, so bound text shows blank until a size is
        /// assigned.
        /// </summary>
        private string _appSize = "";
        private string _documentSize = "";

        public ApplicationItemViewModel(ApplicationEntry applicationEntry)
        {
            _applicationEntry = applicationEntry;
        }


        /// <summary>
        /// 应用程序名称
        /// </summary>
        public string AppName
        {
            get { return _applicationEntry.AppName; }
            set
            {
                // The entry is written first and the notification follows, so listeners that read
                // AppName back get the new value.
                _applicationEntry.AppName = value;
                OnPropertyChanged("AppName");
            }
        }

        /// <summary>
        /// 应用程序编号
        /// </summary>
        public string AppStoreID
        {
            get { return _applicationEntry.AppStoreID; }
            set
            {
                _applicationEntry.AppStoreID = value;
                OnPropertyChanged("AppStoreID");
            }
        }

        /// <summary>
        /// 应用程序大小
        /// </summary>
        public string AppSize
        {
            get { return _appSize; }
            set
            {
                _appSize = value;
                OnPropertyChanged("AppSize");
            }
        }

        /// <summary>
        /// 文档存储大小
        /// </summary>
        public string DocumentSize
        {
            get { return _documentSize; }
            set
            {
                _documentSize = value;
                OnPropertyChanged("DocumentSize");
            }
        }
        
        /// <summary>
        /// 运行应用程序所要求的IOS系统最低版本
        /// </summary>
        public string MinimumOSVersion
        {
            get { return _minimumOSVersion; }
            set
            {
                _minimumOSVersion = value;
                OnPropertyChanged("MinimumOSVersion");
            }
        }
        /// <summary>
        /// 图标byte的二进制数组
        /// </summary>
        public byte[] IconByte
        {
            // Raw icon bytes are kept apart from AppIcon. Setting them does not update the
            // displayed image or notify bindings.
            get { return _iconByte; }
            set { _iconByte = value; }
        }

        /// <summary>
        /// 应用程序图标
        /// </summary>
        public BitmapSource AppIcon
        {
            get { return _appIcon; }
            set
            {
                // A reference comparison: assigning the same bitmap object again raises no change
                // notification, but a different object with equal pixels still does.
                if (value == _appIcon)
                    return;
                
                _appIcon = value;
                OnPropertyChanged("AppIcon");
            }
        }

        /// <summary>
        /// 应用程序Key
        /// </summary>
        public string AppKey
        {
            get { return _applicationEntry.AppKey; }
            // The value is stored on the entry, then AppKey change is announced.
            set { _applicationEntry.AppKey = value; OnPropertyChanged("AppKey"); }
        }

        /// <summary>
        /// 应用程序组Key列表
        /// </summary>
        public List<object> AppGroupKey { get; set; }

        /// <summary>
        /// 应用程序版本
        /// </summary>
        public string Version
        {
            get { return _applicationEntry.Version; }
            set { _applicationEntry.Version = value; OnPropertyChanged("Version"); }
        }

        /// <summary>
        /// The purchase date is passed through as the entry's string, with no parsing or formatting
        /// here.
        /// </summary>
        public string PurchaseDate
        {
            get { return _applicationEntry.PurchaseDate; }
            set { _applicationEntry.PurchaseDate = value; OnPropertyChanged("PurchaseDate"); }
        }

        public string Copyright
        {
            get { return _applicationEntry.Copyright; }
            set { _applicationEntry.Copyright = value; OnPropertyChanged("Copyright"); }
        }
    }
}
