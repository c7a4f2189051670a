/*
 * Prepares browsing of one app's document folder on a connected device. The constructor copies the
 * app's icon and name, creates a SystemControl view and a SystemViewModel keyed by the app's
 * AppKey, then opens an app connection. Only when that connection succeeds does it load the
 * document file system, but the control's DataContext is set either way. CloseCurrentAppConnection
 * is the counterpart that ends the connection.
 */
using CalrivioPodLib;
using System.Windows.Media.Imaging;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class AppDocBrowseViewModel : ViewModelBase
    {
        /// <summary>
        /// iPod实例
        /// </summary>
        private IPod _ipod;

        private View.ViewControl.SystemControl _fileSystemControl;
        public View.ViewControl.SystemControl FileSystemControl
        {
            get { return _fileSystemControl; }
            set
            {
                _fileSystemControl = value;
                this.OnPropertyChanged("FileSystemControl");
            }
        }

        private SystemViewModel _fileSystemViewModel;
        public SystemViewModel FileSystemViewModel
        {
            get { return _fileSystemViewModel; }
            set
            {
                _fileSystemViewModel = value;
                this.OnPropertyChanged("FileSystemViewModel");
            }
        }

        /// <summary>
        /// 应用图标
        /// </summary>
        private BitmapSource _appIcon;
        public BitmapSource AppIcon
        {
            get { return _appIcon; }
            set
            {
                _appIcon = value;
                this.OnPropertyChanged("AppIcon");
            }
        }

        /// <summary>
        /// 应用名
        /// </summary>
        private string _appName;
        public string AppName
        {
            get { return _appName; }
            set
            {
                _appName = value;
                this.OnPropertyChanged("AppName");
            }
        }
        /// <summary>
        /// 当前被点击的应用实体项
        /// </summary>
        private ApplicationItemViewModel _currentAppItem;

        public ApplicationItemViewModel CurrentAppItem
        {
            get { return _currentAppItem; }
            set
            {
                // The setter raises no change notification, unlike the other properties.
                _currentAppItem = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AppDocBrowseViewModel(IPod ipod, ApplicationItemViewModel appItem)
        {
            _ipod = ipod;
            _currentAppItem = appItem;
            // Fields are assigned directly, without notifications; no handler can be subscribed
            // while the constructor is still running.
            _appIcon = appItem.AppIcon;
            _appName = appItem.AppName;
            _fileSystemControl = new View.ViewControl.SystemControl();
            _fileSystemViewModel = new SystemViewModel(ipod, false, appItem.AppKey, appItem.AppName);

            // When OpenAppConnection returns false, the document load is skipped, yet the control
            // is still bound to the view model below.
            bool connectFlag = ipod.AppObject.OpenAppConnection(appItem.AppKey);

            if (connectFlag == true)
            {
                _fileSystemViewModel.LoadAppDocFileSystem(appItem.AppKey);
            }
            _fileSystemControl.DataContext = this._fileSystemViewModel;
        }

        /// <summary>
        /// 关闭当前应用连接。
        /// </summary>
        public void CloseCurrentAppConnection()
        {
            // Closes through iPhoneObject and does nothing when that object is null.
            if (_ipod.iPhoneObject != null)
            {
                _ipod.iPhoneObject.CloseAppConnection();
            }
        }

    }
}
