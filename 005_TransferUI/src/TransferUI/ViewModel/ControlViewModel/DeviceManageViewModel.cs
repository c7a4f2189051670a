/*
 * Acts as the view model for one connected device. The constructor builds the menu for the device
 * and splits it into menu rows, then fills in capacity, name, battery and picture, and starts a
 * background loader. The loader fills per-device cached page view models and adds one bar segment
 * per category to DiskSpaceUsageList. SwitchViewControl later reuses or lazily creates those
 * cached pages when a menu item is chosen, and the back event returns to the device overview.
 * Export commands collect the chosen category names and run each cached page's export on a worker
 * thread through the shared SingleTransfer progress object. Clone and merge first store the chosen
 * items and target device from a picker dialog, and later calls read them back, so the order of
 * calls matters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Parsers.Photo;
using CalrivioPodLib.Util;
using IPhoneConnector;
using ToolsHelper.SysLog;
using TransferUI.DataAccess;
using TransferUI.Model;
using TransferUI.PageManage;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.ViewControl;
using TransferUI.View.Windows;
using TransferUI.ViewModel.iTunesViewModel;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// Each instance is bound to the IPod given to its constructor. It owns the menu built for that
    /// device, the cache of its content pages and the capacity bar data. Property changes are
    /// announced through ViewModelBase.OnPropertyChanged. Much of its state is written from
    /// background threads and read by the UI.
    /// </summary>
    public class DeviceManageViewModel:ViewModelBase
    {
        #region Variable
        /// <summary>
        /// Total width the capacity bar is scaled to. Every segment width is its share of Capacity,
        /// rounded to two decimals and multiplied by this value. For example, a category using
        /// 25.4% of the disk gets 0.25 * 760 = 190.
        /// </summary>
        private const double _borderWidth = 760;
        Dictionary<string, int> _numberDict = new Dictionary<string, int>();
        /// <summary>
        /// Static, so the flag is shared by every device view model rather than kept per device.
        /// DragExportSelectedItems reads it to decide whether a drop goes to the open app document
        /// browser window instead of the current page.
        /// </summary>
        private static bool _isAppDocBrowserOpened = false;
        /// <summary>
        /// Static and shared across devices. SwitchViewControl sets it when it shows the crash log
        /// window. DragExportSelectedItems then also sends a drop to that window's file list.
        /// </summary>
        private static bool _isCrashLogOpened = false;

        /// <summary>
        /// Holds the category names picked in the export dialog. They are compared with the cache
        /// page keys, which are MenuItemCategory.ToString() values. The export worker thread reads
        /// this field directly, so replacing or clearing it before the thread has finished changes
        /// what gets exported.
        /// </summary>
        List<string> userSelectedMenuCategory = new List<string>();
        /// <summary>
        /// Holds the items chosen in the clone picker. CloneDeviceToAnother stores them, and
        /// CloneMediaToDevice later turns them into the list actually synced.
        /// </summary>
        List<MenuItemModel> _cloneUserSelectedMenuItems = new List<MenuItemModel>();
        /// <summary>
        /// Holds the items chosen in the merge picker. MergeToAnother stores them, and
        /// MergeMediaToDevice reads them back when the merge sync starts.
        /// </summary>
        List<MenuItemModel> _mergeUserSelectedMenuItems = new List<MenuItemModel>();
        /// <summary>
        /// Starts true. LoadDeviceBaseInfo turns it off for the free program so the rename control
        /// is disabled.
        /// </summary>
        bool _isDeviceRename = true;
        PhotoManager _photoManager;

        /// <summary>
        /// Open Window need check device is existed?
        /// </summary>
        public static bool IsAppDocBrowserOpened
        {
            get { return DeviceManageViewModel._isAppDocBrowserOpened; }
            set { DeviceManageViewModel._isAppDocBrowserOpened = value; }
        }
        /// <summary>
        /// Open Window need check device is existed?
        /// </summary>
        public static bool IsCrashLogOpened
        {
            get { return DeviceManageViewModel._isCrashLogOpened; }
            set { DeviceManageViewModel._isCrashLogOpened = value; }
        }

        /// <summary>
        /// The device this view model manages. Nearly every method reads iPod.DeviceInfo, and only
        /// some of them check for null first. It must be set before anything that computes capacity
        /// or builds pages runs.
        /// </summary>
        public IPod iPod;
        private MainWindowViewModel _mainVM;
        /// <summary>
        /// Set from outside this class. When it is present, finished loading and transfers call its
        /// LoadAreaAnimation. When it is absent, the loader only sets OpacityArea to 1.
        /// </summary>
        public DeviceManageView deviceView;

        #region Common UI Binding Property
        public bool IsLoadedData = false;
        /// <summary>
        /// Left margin of the settings area. LoadDeviceBaseInfo collapses it to zero together with
        /// the settings button in the free program.
        /// </summary>
        private Thickness _settingThickness = new Thickness(15, 0, 0, 0);
        /// <summary>
        /// Nominal disk size in whole GB, as rounded up by GetDeviceDisk. It is only set for iOS
        /// devices, and Used is derived from it.
        /// </summary>
        private double _diskTotal;
        private string _diskCapacity = "0";
        private string _deviceName = "";
        private bool _isCloneProcessError = false;
        /// <summary>
        /// The device picked as target in the clone or merge picker. CheckIsContinueOperationCM and
        /// OpenNeedInstallAppInfo read its version and name, so the picker must have run before
        /// either of them is called.
        /// </summary>
        private IPod _targetIpod;
        /// <summary>
        /// Created by CloneDeviceToAnother for the running clone. CloneMediaToDevice and
        /// CloneDeviceRestartMessage call into it, so they rely on a clone having been started
        /// first.
        /// </summary>
        private CloneViewModel _cloneViewModel;
        /// <summary>
        /// Created by MergeToAnother for the running merge. MergeMediaToDevice calls MergeSyncData
        /// on it, so a merge must have been started first.
        /// </summary>
        private MergeViewModel _mergeViewModel;
        /// <summary>
        /// True only while the clone progress window is open. It is set just before the dialog is
        /// shown and cleared when the dialog returns.
        /// </summary>
        private bool _isCloneData = false;
        /// <summary>
        /// The picker view model of the current clone or merge. It is created inside a dispatcher
        /// delegate and read again after that delegate returns, for SelectMenuItems and
        /// SelectedDeviceItemVM.
        /// </summary>
        private ToDeviceCategoryViewModel toDeviceCategoryVM;
        private ToDeviceViewModel _cloneToDeviceVM;

        /// <summary>
        /// Bound to whether the device name can be edited. It is false in the free program.
        /// </summary>
        public bool IsDeviceRename
        {
            get { return _isDeviceRename; }
            set
            {
                _isDeviceRename = value;
                base.OnPropertyChanged("IsDeviceRename");
            }
        }
        private Visibility _settingVisible;
        public Visibility SettingVisible
        {
            get { return _settingVisible; }
            set { _settingVisible = value; base.OnPropertyChanged("SettingVisible"); }
        }

        /// <summary>
        /// Margin of the settings area. It is set to zero with the settings button hidden for the
        /// free program.
        /// </summary>
        public Thickness SettingThickness
        {
            get { return _settingThickness; }
            set { _settingThickness = value; base.OnPropertyChanged("SettingThickness"); }
        }

        private Thickness _shortcutBtnThickness = new Thickness(0, 0, 0, 28);
        private Visibility _shortcutButton;
        public Visibility ShortcutButton
        {
            get { return _shortcutButton; }
            set { _shortcutButton = value; base.OnPropertyChanged("ShortcutButton"); }
        }

        /// <summary>
        /// Bottom margin of the shortcut button. It drops to zero when the shortcut button is
        /// collapsed in the free program.
        /// </summary>
        public Thickness ShortcutBtnThickness
        {
            get { return _shortcutBtnThickness; }
            set { _shortcutBtnThickness = value; base.OnPropertyChanged("ShortcutBtnThickness"); }
        }

        private Visibility _batteryVisible;
        /// <summary>
        /// The battery indicator is shown only for iOS devices, as chosen in LoadDeviceCapacity.
        /// </summary>
        public Visibility BatteryVisible
        {
            get { return _batteryVisible; }
            set { _batteryVisible = value; base.OnPropertyChanged("BatteryVisible"); }
        }

        private ViewModelBase _currentVM;
        /// <summary>
        /// The page shown in the leaf content area. A null value means the device overview is
        /// shown.
        /// </summary>
        public ViewModelBase CurrentVM
        {
            get { return _currentVM; }
            set 
            {
                // The new value is stored before ControlSearchVisibility runs, because that method
                // reads CurrentVM to choose the search box state. Setting null leaves the search
                // state untouched, since ControlSearchVisibility does nothing for a null page. The
                // back handler collapses search itself.
                _currentVM = value;

                ControlSearchVisibility();
                base.OnPropertyChanged("CurrentVM"); 
            }
        }

        /// <summary>
        /// Set to the same page as CurrentVM in SwitchViewControl, but it raises no change
        /// notification. The back event does not clear it, so after going back it still points to
        /// the last opened page. DragExportSelectedItems exports from it.
        /// </summary>
        private DataBaseViewModel _currentDataControlVM;
        /// <summary>
        /// This property is use to distinguish CurrentVM property.
        /// </summary>
        public DataBaseViewModel CurrentDataControlVM
        {
            get { return _currentDataControlVM; }
            set { _currentDataControlVM = value; }
        }

        private bool _isLoadingFinished = false;
        /// <summary>
        /// Becomes true when loading ends. The LoadingFinishedEvent handler sets it, or the non-iOS
        /// branch of the loader does. RefreshCommandMethod sets it back to false while reloading.
        /// </summary>
        public bool IsLoadingFinished
        {
            get { return _isLoadingFinished; }
            set { _isLoadingFinished = value; base.OnPropertyChanged("IsLoadingFinished"); }
        }

        private bool _isEnabledToDevice = false;
        /// <summary>
        /// True only when CheckToDeviceButtonStatus finds at least two connected devices whose
        /// menus are fully enabled. ToDeviceMethod refuses to run while it is false, and
        /// SetChildPageToDeviceStatus copies it into every cached page.
        /// </summary>
        public bool IsEnabledToDevice
        {
            get { return _isEnabledToDevice; }
            set { _isEnabledToDevice = value; base.OnPropertyChanged("IsEnabledToDevice"); }
        }

        private BitmapImage _deviceImage;
        /// <summary>
        /// The setter raises no notification. The image is assigned once by LoadDeviceImage from
        /// the constructor, before the view binds to this property.
        /// </summary>
        public BitmapImage DeviceImage
        {
            get { return _deviceImage; }
            set { _deviceImage = value; }
        }

        /// <summary>
        /// Display text for the disk size. iOS devices show the nominal GB figure from
        /// GetDeviceDisk. Other devices show Capacity formatted by GetFileSizeString.
        /// </summary>
        public string DiskCapacity
        {
            get { return _diskCapacity; }
            set { _diskCapacity = value; base.OnPropertyChanged("DiskCapacity"); }
        }

        private long _capacity;
        /// <summary>
        /// Total disk bytes reported by the device. ChooseCapacityRectWidth and ComputeOtherSize
        /// divide by it to get bar widths. When it is zero, that double division gives infinity or
        /// NaN instead of throwing.
        /// </summary>
        public long Capacity
        {
            get { return this._capacity; }
            set { _capacity = value; base.OnPropertyChanged("Capacity"); }
        }

        private long _systemCapacity;
        /// <summary>
        /// Total size of the system partition on iOS devices, shown as the iOS segment of the bar.
        /// It stays zero for other devices.
        /// </summary>
        public long SystemCapacity
        {
            get { return _systemCapacity; }
            set { _systemCapacity = value; base.OnPropertyChanged("SystemCapacity"); }
        }

        private long _used;
        /// <summary>
        /// Used bytes. For iOS it is the nominal GB size converted to bytes minus Free. For other
        /// devices it is Capacity minus Free.
        /// </summary>
        public long Used
        {
            get { return _used; }
            set { _used = value; base.OnPropertyChanged("Used"); }
        }

        private long _free;
        /// <summary>
        /// Free bytes, taken from DeviceInfo.TotalDataAvailable.
        /// </summary>
        public long Free
        {
            get { return _free; }
            set { _free = value; base.OnPropertyChanged("Free"); }
        }

        private long _othersCapacity;
        /// <summary>
        /// Space not explained by any category. ComputeOtherSize derives it from Used minus the
        /// category segments, and on iOS also minus the used system space. It is clamped at zero.
        /// </summary>
        public long OthersCapacity
        {
            get { return _othersCapacity; }
            set { _othersCapacity = value; base.OnPropertyChanged("OthersCapacity"); }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; base.OnPropertyChanged("DeviceName"); }
        }

        private string _battery;
        /// <summary>
        /// Battery text, built from CurrentCapacity with a percent sign appended. For example, 80
        /// becomes "80%".
        /// </summary>
        public string Battery
        {
            get { return _battery; }
            set { _battery = value; base.OnPropertyChanged("Battery"); }
        }


        private double _batteryWidth;
        /// <summary>
        /// Width of the battery fill, from 0 up to 34. It is derived from CurrentCapacity in
        /// LoadDeviceBatteryInfo.
        /// </summary>
        public double BatteryWidth
        {
            get { return _batteryWidth; }
            set { _batteryWidth = value; base.OnPropertyChanged("BatteryWidth"); }
        }

        private Visibility _capacityPanel = Visibility.Hidden;
        /// <summary>
        /// Starts hidden. The non-iOS branch of the loader makes it visible once loading is done.
        /// </summary>
        public Visibility CapacityPanel
        {
            get { return _capacityPanel; }
            set { _capacityPanel = value; base.OnPropertyChanged("CapacityPanel"); }
        }

        private Visibility _capacityImage;
        /// <summary>
        /// Collapsed by the loader as soon as the capacity segments are complete.
        /// </summary>
        public Visibility CapacityImage
        {
            get { return _capacityImage; }
            set { _capacityImage = value; base.OnPropertyChanged("CapacityImage"); }
        }

        private int _opacityArea;
        /// <summary>
        /// Set to 1 when loading finishes and there is no deviceView to animate.
        /// </summary>
        public int OpacityArea
        {
            get { return _opacityArea; }
            set { _opacityArea = value; base.OnPropertyChanged("OpacityArea"); }
        }
        #endregion

        #region Collect Menu

        List<MenuItemModel> _allMenuItemsList = new List<MenuItemModel>();
        /// <summary>
        /// The master menu for the device, as built by DeviceCommandManager. The row, folder and
        /// drop-down collections hold the same MenuItemModel objects. Changes to IsBtnEnabled,
        /// CountNumber or MenuItemName made here therefore also show in those collections. Category
        /// lookups throughout this class search this list.
        /// </summary>
        public List<MenuItemModel> AllMenuItemsList
        {
            get { return _allMenuItemsList; }
            set { _allMenuItemsList = value; }
        }

        private Visibility _childSreach = Visibility.Collapsed;
        /// <summary>
        /// Search box visibility for the current page. ControlSearchVisibility copies it to the
        /// main window's SearchVisible.
        /// </summary>
        public Visibility ChildSreach
        {
            get { return _childSreach; }
            set { _childSreach = value; base.OnPropertyChanged("ChildSreach"); }
        }

        private Visibility _deviceDetailed = Visibility.Collapsed;
        /// <summary>
        /// Visible only for iOS devices, as set in LoadDeviceCapacity.
        /// </summary>
        public Visibility DeviceDetailed
        {
            get { return _deviceDetailed; }
            set
            {
                _deviceDetailed = value; base.OnPropertyChanged("DeviceDetailed");
            }
        }

        private Thickness _detailedThickness = new Thickness(0);
        public Thickness DetailedThickness
        {
            get { return _detailedThickness; }
            set
            {
                _detailedThickness = value; base.OnPropertyChanged("DetailedThickness");
            }
        }

        private ObservableCollection<MenuItemModel> _deviceMenuItemsSecondLineList = new ObservableCollection<MenuItemModel>();
        /// <summary>
        /// Menu entries that did not fit in the first row. They are only filled by
        /// DistributeMenuItems when the device has more than nine item-type entries.
        /// </summary>
        public ObservableCollection<MenuItemModel> DeviceMenuItemsSecondLineList
        {
            get { return _deviceMenuItemsSecondLineList; }
            set
            {
                _deviceMenuItemsSecondLineList = value;
                base.OnPropertyChanged("DeviceMenuItemsSecondLineList");
            }
        }

        private ObservableCollection<MenuItemModel> _deviceMenuItemsFirstLineList = new ObservableCollection<MenuItemModel>();
        /// <summary>
        /// First menu row. DistributeMenuItems fills it, and when there are nine or fewer item-type
        /// entries it holds all of them.
        /// </summary>
        public ObservableCollection<MenuItemModel> DeviceMenuItemsFirstLineList
        {
            get { return _deviceMenuItemsFirstLineList; }
            set
            {
                _deviceMenuItemsFirstLineList = value;
                base.OnPropertyChanged("DeviceMenuItemsFirstLineList");
            }
        }

        private ObservableCollection<MenuItemModel> _allMenuItemsWithOutFolder = new ObservableCollection<MenuItemModel>();
        public ObservableCollection<MenuItemModel> AllMenuItemsWithOutFolder
        {
            get { return _allMenuItemsWithOutFolder; }
            set { _allMenuItemsWithOutFolder = value; base.OnPropertyChanged("AllMenuItemsWithOutFolder"); }
        }


        private ObservableCollection<MenuItemModel> _folderMenuItemsList = new ObservableCollection<MenuItemModel>();
        /// <summary>
        /// The children of one folder menu entry, rebuilt by GetFolderItemsList each time a folder
        /// is opened.
        /// </summary>
        public ObservableCollection<MenuItemModel> FolderMenuItemsList
        {
            get { return _folderMenuItemsList; }
            set { _folderMenuItemsList = value; base.OnPropertyChanged("FolderMenuItemsList"); }
        }

        private ObservableCollection<DiskSpaceIndecatorViewModel> _diskSpaceUsageList = new ObservableCollection<DiskSpaceIndecatorViewModel>();
        /// <summary>
        /// Segments of the capacity bar. They are added on the UI thread in load order: the
        /// category segments, then others, then iOS, then free.
        /// </summary>
        public ObservableCollection<DiskSpaceIndecatorViewModel> DiskSpaceUsageList
        {
            get { return _diskSpaceUsageList; }
            set { _diskSpaceUsageList = value; base.OnPropertyChanged("DiskSpaceUsageList"); }
        }

        private ObservableCollection<MenuItemModel> _dropDownMenuBoardItems = new ObservableCollection<MenuItemModel>();
        /// <summary>
        /// The item-type menu entries other than Reboot, ShutDown and CrashLogs. They are set once
        /// by DistributeMenuItems.
        /// </summary>
        public ObservableCollection<MenuItemModel> DropDownMenuBoardItems
        {
            get { return _dropDownMenuBoardItems; }
            set { _dropDownMenuBoardItems = value; base.OnPropertyChanged("DropDownMenuBoardItems"); }
        }

        /// <summary>
        /// One CachePageModel per device serial number. Each holds page view models keyed by
        /// MenuItemCategory.ToString(). The loader fills it ahead of time, and SwitchViewControl
        /// adds pages lazily.
        /// </summary>
        public List<CachePageModel> CachePageList = new List<CachePageModel>();
        #endregion

        #region Device Manage View Visibility
        private Visibility _deviceManageViewVisiable;
        /// <summary>
        /// Shows the device overview. It is toggled opposite to LeafContentViewVisiable by
        /// SwitchViewControl and by the back handler.
        /// </summary>
        public Visibility DeviceManageViewVisiable
        {
            get { return _deviceManageViewVisiable; }
            set { _deviceManageViewVisiable = value; base.OnPropertyChanged("DeviceManageViewVisiable"); }
        }

        private Visibility _leafContentViewVisiable = Visibility.Collapsed;
        /// <summary>
        /// Shows the content page area. It becomes Visible only when SwitchViewControl shows a
        /// page.
        /// </summary>
        public Visibility LeafContentViewVisiable
        {
            get { return _leafContentViewVisiable; }
            set { _leafContentViewVisiable = value; base.OnPropertyChanged("LeafContentViewVisiable"); }
        }

        private Visibility _contentMenuItemsVisiable = Visibility.Collapsed;
        /// <summary>
        /// Drop-down menu inside a content page. Pages toggle or close it through
        /// LeafContentView_LeafContentSwitchMenuVisibilityEvent.
        /// </summary>
        public Visibility ContentMenuItemsVisiable
        {
            get { return _contentMenuItemsVisiable; }
            set { _contentMenuItemsVisiable = value; base.OnPropertyChanged("ContentMenuItemsVisiable"); }
        }

        private Visibility _disableVisiable = Visibility.Collapsed;
        /// <summary>
        /// Visible only for non-iOS devices, where the clone and merge buttons are replaced by a
        /// disabled state.
        /// </summary>
        public Visibility DisableVisible
        {
            get { return _disableVisiable; }
            set { _disableVisiable = value; base.OnPropertyChanged("DisableVisible"); }
        }
        private Visibility _availableVisiable = Visibility.Collapsed;
        /// <summary>
        /// Visible only for iOS devices, the ones offered clone and merge.
        /// </summary>
        public Visibility AvailableVisible
        {
            get { return _availableVisiable; }
            set { _availableVisiable = value; base.OnPropertyChanged("AvailableVisible"); }
        }

        private double _buttonFullWidth = 38;
        /// <summary>
        /// Button width: 38 when the clone and merge buttons are shown for iOS, and 200 when they
        /// are not.
        /// </summary>
        public double ButtonFullWidth
        {
            get { return _buttonFullWidth; }
            set { _buttonFullWidth = value; base.OnPropertyChanged("ButtonFullWidth"); }
        }
        #endregion

        #region Device Button Commands
        private bool _isImportEnable;
        /// <summary>
        /// Enables importing. It is cleared during refresh and for iOS devices without a media
        /// library, and set again when loading finishes.
        /// </summary>
        public bool IsImportEnable
        {
            get { return _isImportEnable; }
            set { _isImportEnable = value; base.OnPropertyChanged("IsImportEnable"); }
        }

        private bool _isAddToDeviceEnable;
        public bool IsAddToDeviceEnable
        {
            get { return _isAddToDeviceEnable; }
            set { _isAddToDeviceEnable = value; base.OnPropertyChanged("IsAddToDeviceEnable"); }
        }

        private bool _isRefreshEnable;
        public bool IsRefreshEnable
        {
            get { return _isRefreshEnable; }
            set { _isRefreshEnable = value; base.OnPropertyChanged("IsRefreshEnable"); }
        }
        private ICommand _refreshCommand;
        /// <summary>
        /// Each command getter builds a new RelayCommand on every read. The command simply forwards
        /// to its method.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand((param) => this.RefreshCommandMethod());
            }
            set
            {
                _refreshCommand = value;
                base.OnPropertyChanged("DelCommand");
            }
        }

        private ICommand _deviceDatasCommand;
        public ICommand DeviceDatasCommand
        {
            get
            {
                return new RelayCommand((param) => this.DeviceDatasCommandMethod());
            }
            set
            {
                _deviceDatasCommand = value;
                base.OnPropertyChanged("DeviceDatasCommand");
            }
        }

        private ICommand _exportAllToPcCommand;
        public ICommand ExportAllToPcCommand
        {
            get
            {
                return new RelayCommand((param) => this.ExportAllToPcMethod());
            }
            set
            {
                _exportAllToPcCommand = value;
            }
        }

        private ICommand _exportAllToItunesCommand;
        public ICommand ExportAllToItunesCommand
        {
            get
            {
                return new RelayCommand((param) => this.ExportAllToItunesMethod());
            }
            set
            {
                _exportAllToItunesCommand = value;
            }
        }

        private ICommand _quitCommnad;
        public ICommand QuitCommnad
        {
            get
            {
                return new RelayCommand((param) => this.QuitCommandMethod());
            }
            set
            {
                _quitCommnad = value;
                base.OnPropertyChanged("QuitCommnad");
            }
        }

        private ICommand _addToDeviceCommand;
        public ICommand AddToDeviceCommand
        {
            get
            {
                return new RelayCommand((param) => this.AddToDeviceMethod());
            }
            set
            {
                _addToDeviceCommand = value;
                base.OnPropertyChanged("AddToDeviceCommand");
            }
        }

        private ICommand _toDeviceCommand;
        public ICommand ToDeviceCommand
        {
            get
            {
                // Can run only when at least one menu item has a non-zero CountNumber, as checked
                // by CanExecuteCommand.
                return new RelayCommand((param) => this.ToDeviceMethod(), (para) => this.CanExecuteCommand(para));
            }
            set
            {
                _toDeviceCommand = value;
                base.OnPropertyChanged("ToDeviceCommand");
            }
        }
        #endregion

        #region Device Clone and Merge Methods

        /// <summary>
        /// Reads the major version from the part of the version string before the first dot. It
        /// returns true for iOS devices above 5; for example "7.1.2" gives 7 and true.
        /// Convert.ToInt32 throws FormatException if that part is not a number.
        /// </summary>
        public bool CanCurrentDeviceClone()
        {
            if (iPod != null)
            {
                int versionNo = Convert.ToInt32(iPod.DeviceInfo.Version.Split('.')[0]);
                if (iPod.DeviceInfo.IsIosDevice && versionNo > 5)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when more than one device is connected and any device with a serial number
        /// different from this one is an iOS device whose major version is above 5. It
        /// returns false when there is no current device or no manager.
        /// </summary>
        public bool CanOtherDeviceClone()
        {
            CIPodManager _iPodManager = CIPodManager.getInstence();
            if (_iPodManager != null)
            {
                List<IPod> _ipodList = _iPodManager.GetAllCIPod();
                if (_ipodList != null && _ipodList.Count > 1)
                {
                    if (iPod != null)
                    {
                        foreach (var ipod1 in _ipodList)
                        {
                            var others = _ipodList.FindAll(p => p.DeviceInfo.SerialNumber != iPod.DeviceInfo.SerialNumber);
                            if (others != null && others.Count > 0)
                            {
                                foreach (var ipod2 in others)
                                {
                                    string ver = ipod2.DeviceInfo.Version;
                                    int versionNo = Convert.ToInt32(ver.Split('.')[0]);
                                    if (ipod2.DeviceInfo.IsIosDevice && versionNo > 5)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns zero when the device manager or its device list is null.
        /// </summary>
        public int ConnectedDeviceCount()
        {
            CIPodManager _iPodManager = CIPodManager.getInstence();
            if (_iPodManager != null)
            {
                List<IPod> _ipodList = _iPodManager.GetAllCIPod();
                if (_ipodList != null)
                {
                    return _ipodList.Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Private event raised by the loader thread after the media and photo work. Its handler
        /// runs on that background thread and sets the loading and button flags.
        /// </summary>
        private event EventHandler LoadingFinishedEvent;

        /// <summary>
        /// Raised from the iOS information thread, once the Apps page is cached, while
        /// MainViewManager.IsClonning is true. It passes this device's serial number.
        /// </summary>
        public event CloneLoadingDataFinishedHandler CloneLoadingDataFinishedEvent;
        public delegate void CloneLoadingDataFinishedHandler(string targetIpodSerialNumber);

        /// <summary>
        /// Raised like the clone event, but only while MainViewManager.IsMerging is true.
        /// </summary>
        public event MergeLoadingDataFinishedHandler MergeLoadingDataFinishedEvent;
        public delegate void MergeLoadingDataFinishedHandler(string targetIpodSerialNumber);

        public delegate void CloneConnectionNoticeHandler(string SerialNumber);
        public event CloneConnectionNoticeHandler CloneConnectionNoticeEvent;
        public delegate void StartCloneDeviceHandler(string sourceDeviceSerialNumber, string targetDeviceSerialNumber);
        /// <summary>
        /// Raised by CloneDeviceToAnother just before the clone progress window opens, with the
        /// source and target serial numbers.
        /// </summary>
        public event StartCloneDeviceHandler StartCloneDeviceEvent;

        public delegate void StartMergeDeviceHandler(string sourceDeviceSerialNumber, string targetDeviceSerialNumber);
        /// <summary>
        /// Raised by MergeToAnother just before the merge progress window opens, with the source
        /// and target serial numbers.
        /// </summary>
        public event StartMergeDeviceHandler StartMergeDeviceEvent;

        public delegate void CloneOccuredErrorHandler();

        public event CloneOccuredErrorHandler CloneOccuredErrorEvent;

        public delegate void CloneDeviceToAnotherFinishedHanlder();

        public event CloneDeviceToAnotherFinishedHanlder CloneDevcieToAnotherFinishedEvent;

        /// <summary>
        /// Marks loading as finished and enables the add and import buttons. Because the event is
        /// raised from the loader thread, these property changes are raised on that thread.
        /// </summary>
        void DeviceManageViewModel_LoadingFinishedEvent(object sender, EventArgs e)
        {
            IsLoadingFinished = true;
            IsAddToDeviceEnable = true;
            IsImportEnable = true;
        }
        #endregion
        #endregion
        #region funtion
        /// <summary>
        /// Apps on the source device whose AppKey also exists on the target.
        /// CheckIsContinueOperationCM clears and refills the same list object rather than replacing
        /// it. The clone and merge view models are handed this list reference.
        /// </summary>
        public List<ApplicationItemViewModel> verifyItems = new List<ApplicationItemViewModel>();
        /// <summary>
        /// Apps on the source device with no matching AppKey on the target. OpenNeedInstallAppInfo
        /// lists them in a second confirmation dialog.
        /// </summary>
        List<ApplicationItemViewModel> tarDeviceNotExistApps = new List<ApplicationItemViewModel>();
        /// <summary>
        /// CloneDeviceToAnother stops right after the picker when this is false.
        /// </summary>
        bool canTransfer = true;
        object informationLock = new object();
        /// <summary>
        /// The viewmodel controls equipment management and the hierarchy.
        /// </summary>
        public DeviceManageViewModel(MainWindowViewModel mainVM, IPod ipod)
        {
            // The device and main window view model are stored first, because every later step
            // reads iPod.
            iPod = ipod;
            _mainVM = mainVM;
            // The menu must exist before the following steps. CloneMergeAvailable and
            // DistributeMenuItems use it, and so does the loader thread started from
            // LoadDeviceBaseInfo, which looks items up by category.
            GenerateAllMenuItems();
            CloneMergeAvailable();
            // Capacity is set here, before LoadDeviceBaseInfo starts the loader, because every bar
            // width divides by it.
            LoadDeviceCapacity();
            LoadDeviceBaseInfo();
            LoadDeviceImage();
            // Rows are split after LoadDeviceBaseInfo has started the loader, but they only move
            // item references and do not wait for loading.
            DistributeMenuItems();

            //Binding to event
            LoadingFinishedEvent += new EventHandler(DeviceManageViewModel_LoadingFinishedEvent);
        }

        /// <summary>
        /// Re-reads every menu name and capacity segment name from the language resources after a
        /// language change. Disk segments have the colon removed, as when they were created. All
        /// segments are then removed and re-added in the same order so the bound list redraws with
        /// the new names. A segment whose resource lookup returns empty keeps its old name.
        /// </summary>
        public void UpdateDeviceMenuLang()
        {
            UpdateMenuItemsName(this.AllMenuItemsList);
            UpdateMenuItemsName(this.DeviceMenuItemsSecondLineList);
            UpdateMenuItemsName(this.DeviceMenuItemsFirstLineList);
            UpdateMenuItemsName(this.AllMenuItemsWithOutFolder);
            UpdateMenuItemsName(this.FolderMenuItemsList);

            List<DiskSpaceIndecatorViewModel> diskSpaceCollection =new List<DiskSpaceIndecatorViewModel>();
            foreach (var data in DiskSpaceUsageList)
            {
                string resource = LanguageResManager.GetResourceValue(data.ResourceName);
                if (!String.IsNullOrEmpty(resource))
                {
                    data.UsageCategoryName = resource.Replace(":","");
                }
                diskSpaceCollection.Add(data);
            }
            DiskSpaceUsageList.Clear();
            foreach (var data in diskSpaceCollection)
            {
                DiskSpaceUsageList.Add(data);
            }
        }

        /// <summary>
        /// Update device data statistical.
        /// </summary>
        public void UpdateDeviceStatisticalDatas()
        {
            if (this.CachePageList != null)
            {
                foreach (CachePageModel cachePage in this.CachePageList)
                {
                    if (cachePage.PageVMDict != null && cachePage.PageVMDict.Count > 0)
                    {
                        foreach (var _pageVM in cachePage.PageVMDict)
                        {
                            if (_pageVM.Value != null)
                            {
                                _pageVM.Value.UpdateStatisticalDatas();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each item's MenuItemName with the current resource text for its ResourceName.
        /// Null or empty collections are left alone.
        /// </summary>
        private void UpdateMenuItemsName(IEnumerable<MenuItemModel> MenuItems)
        {
            if (MenuItems != null && MenuItems.Count() > 0)
            {
                foreach (var item in MenuItems)
                {
                    item.MenuItemName = LanguageResManager.GetResourceValue(item.ResourceName);
                }
            }
        }

        /// <summary>
        /// Copies IsEnabledToDevice into every cached page so their to-device buttons match. The
        /// keys are copied to a list before indexing. Any exception is only logged, so a failure
        /// leaves the remaining pages as they were.
        /// </summary>
        public void SetChildPageToDeviceStatus()
        {
            try
            {
                foreach (CachePageModel cachePage in this.CachePageList)
                {
                    var itemNames = cachePage.PageVMDict.Keys.ToList();
                    for (int i = 0; i < itemNames.Count; i++)
                    {
                        cachePage.PageVMDict[itemNames[i]].ToDeviceEnabled = this.IsEnabledToDevice;
                    }
                }
            }
            catch (Exception ee)
            {
                LogMessager.WriteInfo("Update Page Status Exception:"+ee.Message);
            }
        }
        /// <summary>
        /// Get group devices serial number.
        /// </summary>
        /// <returns></returns>
        public string GetDeviceSerialNumber()
        {
            // Returns an empty string when no device is attached.
            if (this.iPod == null)
                return "";
            return this.iPod.DeviceInfo.SerialNumber;
        }

        /// <summary>
        /// switch windows visibility
        /// </summary>
        private void ControlSearchVisibility()
        {
            var mainVM = MainViewManager.getInstence().MainWindowVM;
            if (mainVM != null && CurrentVM != null)
            {
                
                if (CurrentVM is DeviceManageViewModel)
                {
                    ChildSreach = Visibility.Collapsed;
                }
                else if (CurrentVM is Backup.BackupViewModel)
                {
                    var iCloudVM = CurrentVM as Backup.BackupViewModel;
                    if (iCloudVM != null && iCloudVM.isiCloud)
                    {
                        if(iCloudVM.LoginPageVisibility==Visibility.Visible)
                            ChildSreach = Visibility.Collapsed;
                        else
                            ChildSreach = CurrentVM.IsSearchVisiable;
                    }
                    else
                        ChildSreach = CurrentVM.IsSearchVisiable;
                }
                else
                {
                    ChildSreach = CurrentVM.IsSearchVisiable;
                }
                mainVM.SearchVisible = ChildSreach;
            }

        }

        /// <summary>
        /// Reboot device.
        /// </summary>
        public void RebootDevice()
        {
            if (this.iPod != null&&this.iPod.iPhoneObject!=null)
            {
                IPhone device = this.iPod.iPhoneObject;
                device.InitRestartDeviceSpringBoard(true);
                device.CloseRestartDeviceconnect();
            }
        }

        /// <summary>
        /// ShutDown device.
        /// </summary>
        public void ShutDownDevice()
        {
            if (this.iPod != null && this.iPod.iPhoneObject != null)
            {
                IPhone device = this.iPod.iPhoneObject;
                device.InitRestartDeviceSpringBoard(false);
                device.CloseRestartDeviceconnect();
            }
        }

        #region commands
        /// <summary>
        ///  Device data collection
        /// </summary>
        private void GenerateAllMenuItems()
        {
            if (_allMenuItemsList.Count > 0)
                _allMenuItemsList.Clear();
            var manager = new DeviceCommandManager();
            _allMenuItemsList = manager.CreateMenuItems(iPod);
        }

        /// <summary>
        /// iOS devices get the clone and merge buttons at width 38. Other devices get the disabled
        /// placeholder at width 200.
        /// </summary>
        private void CloneMergeAvailable()
        {
            if (iPod.DeviceInfo.IsIosDevice)
            {
                DisableVisible = Visibility.Collapsed;
                AvailableVisible = Visibility.Visible;
                ButtonFullWidth = 38;
            }
            else
            {
                DisableVisible = Visibility.Visible;
                AvailableVisible = Visibility.Collapsed;
                ButtonFullWidth = 200;
            }
        }

        /// <summary>
        /// Splits the menu into rows. With nine or fewer item-type entries, the first row is
        /// exactly those entries. With more, the first row starts with every folder entry, and
        /// wantCount = 9 minus the number of folders. Then, in list order, each entry that is
        /// item-type and has ParentItemCategory Other goes to the first row while wantCount stays
        /// above zero, and to the second row after that. For example, with 12 items and 3 folders,
        /// wantCount is 6, so six such entries join the first row and the rest go to the second.
        /// </summary>
        private void DistributeMenuItems()
        {
            if (_allMenuItemsList != null && _allMenuItemsList.Count > 0)
            {
                List<MenuItemModel> MenuItems = _allMenuItemsList.FindAll(p => p.ItemType == MenuItemType.item);
                if (MenuItems != null)
                {
                    if (MenuItems.Count > 9)
                    {
                        List<MenuItemModel> developList = new List<MenuItemModel>();
                        developList = _allMenuItemsList.FindAll(p => p.ItemType == MenuItemType.folder);

                        if (developList.Count > 0)
                        {
                            foreach (MenuItemModel item in developList)
                            {
                                _deviceMenuItemsFirstLineList.Add(item);
                            }
                        }

                        int developCount = developList.Count;

                        int wantCount = 9 - developCount;

                        List<MenuItemModel> items = _allMenuItemsList.FindAll(p => p.ItemType==MenuItemType.item|| p.ParentItemCategory == MenuItemCategory.Other);
                        if (items != null && items.Count > 0 && items.Count<9)
                        {
                            wantCount = items.Count - developCount;
                        }
                        if (_allMenuItemsList.Count > 0)
                        {
                            for (int i = 0; i < _allMenuItemsList.Count; i++)
                            {
                                    if (_allMenuItemsList[i].ItemType == MenuItemType.item &&
                                        _allMenuItemsList[i].ParentItemCategory == MenuItemCategory.Other)
                                    {
                                        if (wantCount > 0)
                                        {
                                            _deviceMenuItemsFirstLineList.Add(_allMenuItemsList[i]);
                                            wantCount--;
                                        }
                                        else
                                        {
                                            _deviceMenuItemsSecondLineList.Add(_allMenuItemsList[i]);
                                        }
                                    }
                            }
                        }
                    }
                    else
                    {
                        // Assigned to the backing field without notification. This runs from the
                        // constructor, before the view reads the property.
                        _deviceMenuItemsFirstLineList = new ObservableCollection<MenuItemModel>(MenuItems);
                    }
                }

                if (MenuItems != null && MenuItems.Count > 0)
                {
                    // The drop-down list leaves out Reboot, ShutDown and CrashLogs, the entries
                    // that act on the device rather than open a page.
                    _dropDownMenuBoardItems = new ObservableCollection<MenuItemModel>(MenuItems.FindAll(p => p.ItemCategory != MenuItemCategory.Reboot && p.ItemCategory != MenuItemCategory.ShutDown && p.ItemCategory != MenuItemCategory.CrashLogs));
                }
            }
        }

        /// <summary>
        /// Enables the button of the first menu item with the given category, if there is one. The
        /// loader calls it with -1 for the parent entries Audio, Videos and Photos once their
        /// children are handled.
        /// </summary>
        private void UpdateMenuState(int Count, MenuItemCategory menuType)
        {
            MenuItemModel singleItem = _allMenuItemsList.Find(m => m.ItemCategory == menuType);
            if (singleItem != null)
            {
                singleItem.IsBtnEnabled = true;
            }
        }

        /// <summary>
        /// Initialize device menu items view model.
        /// </summary>
        /// <param name="cachePage"></param>
        /// <param name="ipod"></param>
        /// <param name="menuType"></param>
        /// <returns></returns>
        private bool UpdateMenuState(CachePageModel cachePage, IPod ipod, MenuItemCategory menuType)
        {
            MenuItemModel singleItem = _allMenuItemsList.Find(m => m.ItemCategory == menuType);
            if (singleItem != null)
            {
                switch (menuType)
                {
                    case MenuItemCategory.Podcasts:
                    case MenuItemCategory.iTunesU:
                    case MenuItemCategory.Music:
                    case MenuItemCategory.RingTones:
                    case MenuItemCategory.AudioBooks:
                    case MenuItemCategory.Movies:
                    case MenuItemCategory.HomeVideo:
                    case MenuItemCategory.TVShows:
                    case MenuItemCategory.MusicVideos:

                        MediaViewModel mediaVM = new MediaViewModel(ipod, singleItem);
                        // Sets the page's to-device and to-iTunes button visibility from the
                        // program edition and whether iTunes is loaded.
                        SetToiTunesDeviceBtnStatus(mediaVM);

                        mediaVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        mediaVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        // Tracks are loaded now, on the loader thread, so the first visit to the
                        // page does not have to load them.
                        mediaVM.InitMediaData(menuType);
                        // IsHasData is set Visible when the list is empty and Collapsed when it
                        // has tracks. The other page types below use the same pattern.
                        if (mediaVM.MediaTrackList.Count == 0)
                        {
                            mediaVM.IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            mediaVM.IsHasData = Visibility.Collapsed;
                        }
                        cachePage.SetPageViewModel(menuType.ToString(), mediaVM);
                        break;

                    case MenuItemCategory.Playlists:

                        PlaylistViewModel playListVM = new PlaylistViewModel(ipod, singleItem);
                        SetToiTunesDeviceBtnStatus(playListVM);
                        playListVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        playListVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        cachePage.SetPageViewModel(menuType.ToString(), playListVM);
                        break;

                    case MenuItemCategory.VoiceMemos:
                        break;

                    case MenuItemCategory.VoiceMail:

                        break;

                    case MenuItemCategory.SlowMovie:

                        break;

                }
                singleItem.IsBtnEnabled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the current folder list first, so the bound view empties immediately. It then
        /// puts in a new collection with every menu item whose parent is the given folder, each
        /// renamed from the current language. When the folder has no children, the cleared old
        /// collection stays.
        /// </summary>
        public void GetFolderItemsList(MenuItemCategory folderCategory)
        {
            if (this.FolderMenuItemsList != null)
            {
                this.FolderMenuItemsList.Clear();
            }
            var items = _allMenuItemsList.FindAll(p => p.ParentItemCategory == folderCategory);
            if (items != null && items.Count > 0)
            {
                FolderMenuItemsList = new ObservableCollection<MenuItemModel>();
                foreach (var item in items)
                {
                    item.MenuItemName = LanguageResManager.GetResourceValue(item.ResourceName);
                    FolderMenuItemsList.Add(item);
                }
            }
        }

        /// <summary>
        /// Opens the device details window modally over the main window. The window's Tag carries
        /// the device serial number.
        /// </summary>
        private void DeviceDatasCommandMethod()
        {
            DeviceDetailedViewModel vm = new DeviceDetailedViewModel(this.iPod);
            DeviceDetailed window = new DeviceDetailed();
            window.Tag = iPod.DeviceInfo.SerialNumber;
            window.DataContext = vm;
            MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                window.Owner = mainWindow;
            }
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        /// <summary>
        /// Reloads everything about the device. On the calling thread it clears the capacity
        /// segments and resets the buttons. Then a worker thread disables the action buttons,
        /// refreshes device info and music, and recomputes capacity and base info.
        /// LoadDeviceBaseInfo starts the loader thread again, and that thread re-enables Refresh
        /// when it finishes.
        /// </summary>
        public void RefreshCommandMethod()
        {
            this.CleanData();
            this.ResetMenuButtonState();

            this.IsRefreshEnable = false;
            Thread _refresh_DData = new Thread(() =>
            {
                this.IsLoadingFinished = false;
                this.IsEnabledToDevice = false;
                this.IsImportEnable = false;
                this.IsAddToDeviceEnable = false;
                this.iPod.RefreshDeviceInfo();
                this.iPod.RefreshMusic();
                this.LoadDeviceCapacity();
                if (this.iPod != null)
                {
                    this.iPod.RefreshDeviceInfo();
                }
                this.LoadDeviceBaseInfo();
            });
            _refresh_DData.Name = "refresh_DData";
            _refresh_DData.Start();
        }

        /// <summary>
        /// Before a reload, enables only the menu entries that do not depend on loaded data:
        /// message, system, iCloud, backups, file system, Safari history, storage, tools, reboot,
        /// shutdown, crash logs and the iTunes option. Every other entry is disabled. All counts
        /// are reset to zero, and the loader enables the rest again as their data arrives.
        /// </summary>
        private void ResetMenuButtonState()
        {
            if (this.AllMenuItemsList.Count > 0)
            {
                for (int i = 0; i < this.AllMenuItemsList.Count; i++)
                {
                    if (this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.Message ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.System ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.iCloud ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.Backups ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.FileSystemFolder ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.SafariHistory ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.UserStorage ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.Tools||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.Reboot ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.ShutDown ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.CrashLogs ||
                        this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.iTunesOpenAutomaticlly)
                    {
                        this.AllMenuItemsList[i].IsBtnEnabled = true;
                    }
                    else
                    {
                        this.AllMenuItemsList[i].IsBtnEnabled = false;
                    }
                    if (this.AllMenuItemsList[i].ItemCategory == MenuItemCategory.Tools)
                    {
                        this.AllMenuItemsList[i].IsBtnEnabled = true;
                    }
                    this.AllMenuItemsList[i].CountNumber = 0;
                }
            }
        }


        /// <summary>
        /// Asks for confirmation, then has the main window view model drop this device's connection
        /// by serial number.
        /// </summary>
        private void QuitCommandMethod()
        {
            string msg = LanguageResManager.GetResourceValue("DeviceView_id_24");
            if (ToolsHelperView.OpenConfirmWindow(msg, ButtonType.YesNO))
            {
                var instance = MainViewManager.getInstence();
                MainWindowViewModel mainViewModel = instance.MainWindowVM;
                if (mainViewModel != null)
                {
                    mainViewModel.RemoveConnected(this.iPod.DeviceInfo.SerialNumber);
                }
            }
        }

        /// <summary>
        /// Adds files from the PC to the device. If the device media is flagged as damaged, it
        /// shows the damage window instead and can send the log from the main window. Otherwise it
        /// shows a file chooser whose filter depends on video support and checks the registration
        /// window. It then runs a modal import window, shows the result window and asks the device
        /// view to refresh its area.
        /// </summary>
        private void AddToDeviceMethod()
        {
            if (this.iPod == null)
            {
                return;
            }

            if (iPod.MediaDamage)
            {
                MainViewManager vm = MainViewManager.getInstence();
                DamageWindow damageWindow = new DamageWindow();
                if (vm.MainWindowObject != null)
                {
                    damageWindow.Owner = vm.MainWindowObject;
                }
                damageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                damageWindow.ShowDialog();
                if (damageWindow.IsSendLog)
                {
                    if (vm.MainWindowObject != null)
                        vm.MainWindowObject.SendLogToiMobie();
                }
            }
            else
            {
                string[] fileList = null;
                bool IsSupportVideo = iPod.DeviceInfo.IsSupportVideo;
                string filter = ToolsHelperView.getAddContentFilter(IsSupportVideo);
                fileList = ToolsHelperView.FileChooseDialog(filter, true);
                //choose path
                //transfering view
                if (fileList != null && fileList.Count() != 0)
                {
                    ProgramValidTools p = ProgramValidTools.getInstance();
                    // The registration window decides whether the transfer may go ahead.
                    bool canTransfer = p.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                    if (canTransfer)
                    {

                        LogMessager.WriteInfo("---------------------Content to Device-----------------");
                        // Selected files are imported as AllMedia, so the import view model
                        // decides each file's category.
                        ImportViewModel vm = new ImportViewModel(fileList, MenuItemCategory.AllMedia, iPod);
                        TransferWindow transferWindow = new TransferWindow();
                        var mainWindowVM = MainViewManager.getInstence().MainWindowVM;
                        // The window's Tag carries the serial number of the main window's current
                        // device, when one is known.
                        if (mainWindowVM != null && mainWindowVM.CurrDeviceVM != null && mainWindowVM.CurrDeviceVM.iPod != null)
                            transferWindow.Tag = mainWindowVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        transferWindow.DataContext = vm;
                        MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                        if (mainWindow != null)
                        {
                            transferWindow.Owner = mainWindow;
                        }

                        transferWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // ShowDialog blocks until the import window closes, so the result window
                        // and the refresh only follow a finished import.
                        transferWindow.ShowDialog();

                        TransferHelper.OpenResultWindow(false);
                        if (deviceView != null)
                        {
                            deviceView._isRefresh = true;
                            deviceView.LoadAreaAnimation();
                        }
                    }
                    else
                    {
                        fileList = null;
                        GC.Collect();
                    }

                }
            }
        }

        /// <summary>
        /// Sends content from this device to another connected device. It needs a device and
        /// IsEnabledToDevice to be true, and otherwise shows a notice. All menu items are marked
        /// selected before the to-device window opens with the full menu.
        /// </summary>
        private void ToDeviceMethod()
        {
            if (this.iPod == null)
            {
                return;
            }

            if (!this.IsEnabledToDevice)
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("NoticeMessage_id_1"));
                return;
            }
            LogMessager.WriteInfo("-------Device Manage To Device 1.-------");

            CleanMenuItemsStatus();

            TransferHelper.OpenAllToDeviceWindow(this.AllMenuItemsList, this.iPod);

            LogMessager.WriteInfo("-------Device Manage To Device 2.-------");
        }
        #endregion
        /// <summary>
        /// clear attribute
        /// </summary>
        private void CleanData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (DiskSpaceUsageList.Count > 0)
                    DiskSpaceUsageList.Clear();
            }));

            if (_numberDict.Count > 0)
            {
                _numberDict.Clear();
            }
        }
        /// <summary>
        /// Can Execute toDevice method.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecuteCommand(object obj)
        {
            var chooseItemsList = AllMenuItemsList.FindAll(p => p.CountNumber > 0);
            if (chooseItemsList != null && chooseItemsList.Count() > 0)
            {
                return true;
            }
            return false;
        }

        private bool CanExecuteExportAll(object para)
        {
            if (IsLoadingFinished)
                return true;
            return false;
        }
        /// <summary>
        /// export all data to pc
        /// </summary>
        private void ExportAllToPcMethod()
        {
            LogMessager.WriteInfo("Export-----------------------Content to pc Started ");
            SelectExportCategoryViewModel vm = null;

            var tempMenuItems = TransferHelper.FilterDeviceMenus(this.AllMenuItemsList, this.iPod);

            if (tempMenuItems != null && tempMenuItems.Count > 0)
            {
                this.CleanMenuItemsStatus();
                vm = new SelectExportCategoryViewModel(tempMenuItems, OperatingType.toPC);
                SelectExportCategoryWindow selectExportWin = new SelectExportCategoryWindow();

                selectExportWin.Tag = this.iPod.DeviceInfo.SerialNumber;
                selectExportWin.DataContext = vm;

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    selectExportWin.Owner = MainViewManager.getInstence().MainWindowObject;
                    selectExportWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    selectExportWin.ShowDialog();

                }));
                // The selection is read after the dialog closes. A DialogResult of false throws it
                // away, so a cancel exports nothing.
                this.userSelectedMenuCategory = vm.GetSelectedItems();
                if (selectExportWin.DialogResult == false)
                    this.userSelectedMenuCategory.Clear();
            }

            if (userSelectedMenuCategory != null && userSelectedMenuCategory.Count > 0)
            {
                ProgramValidTools p = ProgramValidTools.getInstance();

                bool canTransfer = p.OpenRegisterWindow(TimingEnum.PrepareT, false, false);

                if (canTransfer)
                {
                    string items = "";
                    foreach (var s in userSelectedMenuCategory)
                    {
                        items = items + s + ",";
                    }
                    // The chosen category names are joined with commas only for the log line.
                    LogMessager.WriteInfo("Content to PC, Datas:" + items);

                    SingleTransfer transferProgram = SingleTransfer.GetInstance();
                    transferProgram.TransferType = OperatingType.toPC;
                    // The worker is started before ShowTransferWindow is called, and it reports
                    // progress through the same SingleTransfer instance.
                    if (transferProgram.PrepareTransferWindow(false))
                    {
                        this.ExecuteExportAllToPc(false);
                        transferProgram.ShowTransferWindow();
                    }
                }
                LogMessager.WriteInfo("Export-----------------------Content to pc ended ");
            }
        }

        /// <summary>
        /// export device data to pc
        /// </summary>
        /// <param name="isToItunes"></param>

        private void ExecuteExportAllToPc(bool isToItunes)
        {
            LogMessager.WriteInfo("Export-----------------------Execute Content to pc:" + isToItunes.ToString());
            string sNumber = this.iPod.DeviceInfo.SerialNumber;
            // The cache page is looked up on the calling thread before the worker starts. If none
            // exists, FindCachePage creates an empty one, and then nothing is exported.
            var cachePage = FindCachePage(sNumber);
            var exportThread = new Thread(() =>
            {
                var transferProgram = SingleTransfer.GetInstance();

                if (userSelectedMenuCategory != null && userSelectedMenuCategory.Count > 0)
                {
                    int totalCount = 0;
                    var pageVMDict = cachePage.PageVMDict;
                    foreach (var itemName in pageVMDict.Keys)
                    {
                        if (userSelectedMenuCategory.Contains(itemName))
                        {
                            totalCount = totalCount + pageVMDict[itemName].GetExportCount();
                        }
                    }
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        var programValid = ProgramValidTools.getInstance();
                        if (totalCount > programValid.FreeItems)
                        {
                            totalCount = programValid.FreeItems;
                            programValid.IsExceedLimit = true;
                        }
                    }

                    // The transfer is told the item count before any page exports, so progress is
                    // measured against the capped total.
                    transferProgram.PrepareData(totalCount);

                    transferProgram.PrepareDataComplted();

                    transferProgram.OnCurrentState(LanguageResManager.GetResourceValue("Common_id_18"), MenuItemCategory.AllMedia);
                    iTunesLibraryViewModel.IsAddedDataToiTunes = true;
                    foreach (var itemName in pageVMDict.Keys)
                    {
                        if (userSelectedMenuCategory.Contains(itemName))
                        {
                            if (isToItunes)
                            {
                                pageVMDict[itemName].ExportAllToItunes();
                                if (transferProgram.CurrentItems == transferProgram.TotalItems)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                pageVMDict[itemName].ExportAllToPc();
                                if (transferProgram.CurrentItems == transferProgram.TotalItems)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    transferProgram.TransferCompleted(isToItunes);
                }
            });
            exportThread.Start();
        }

        /// <summary>
        /// Exports chosen categories to the iTunes library. It stops with a notice when iTunes is
        /// not loaded. Only media, book, photo-video, playlist and app categories with a non-zero
        /// count are offered, after filtering for this device. An empty result shows a
        /// nothing-selected message. Registration is checked only for unregistered copies, and then
        /// the same worker as the PC export runs with isToItunes set.
        /// </summary>
        private void ExportAllToItunesMethod()
        {
            bool isToiTunesEnabled = MainViewManager.getInstence().IsLoadediTunes;
            LogMessager.WriteInfo("isToiTunesEnabled:" + isToiTunesEnabled);
            if (isToiTunesEnabled==false)
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("NoticeMessage_id_3"));
                return;
            }
            SelectExportCategoryViewModel vm = null;

            var tempMenuItems = this.AllMenuItemsList.FindAll(p => p.CountNumber > 0);

            var exportList = tempMenuItems.FindAll(p => p.ItemCategory == MenuItemCategory.Music ||
                                                            p.ItemCategory == MenuItemCategory.Movies ||
                                                            p.ItemCategory == MenuItemCategory.TVShows ||
                                                            p.ItemCategory == MenuItemCategory.iBooks ||
                                                            p.ItemCategory == MenuItemCategory.RingTones ||
                                                            p.ItemCategory == MenuItemCategory.Podcasts ||
                                                            p.ItemCategory == MenuItemCategory.iTunesU ||
                                                            p.ItemCategory == MenuItemCategory.Playlists ||
                                                            p.ItemCategory == MenuItemCategory.HomeVideo ||
                                                            p.ItemCategory == MenuItemCategory.MusicVideos ||
                                                            p.ItemCategory == MenuItemCategory.PhotoVideo ||
                                                            p.ItemCategory == MenuItemCategory.PhotoTimeLapse ||
                                                            p.ItemCategory == MenuItemCategory.SlowMovie ||
                                                            p.ItemCategory == MenuItemCategory.Apps);

            if (exportList != null && exportList.Count > 0)
            {
                this.CleanMenuItemsStatus();

                var tempExportMenu = TransferHelper.FilterDeviceMenus(exportList, this.iPod);
                LogMessager.WriteInfo("All can export to iTunes MenuItems count:" + tempExportMenu.Count());
                // Filtering can leave nothing, for example when none of the counted categories
                // applies to this device. The method then stops after the message.
                if (tempExportMenu.Count == 0)
                {
                    string msg = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                    ToolsHelperView.OpenConfirmWindow(msg, ButtonType.Ok);
                    return;
                }

                vm = new SelectExportCategoryViewModel(tempExportMenu, OperatingType.toiTunes);
                SelectExportCategoryWindow selectExportWin = new SelectExportCategoryWindow();

                selectExportWin.Tag = this.iPod.DeviceInfo.SerialNumber;
                selectExportWin.DataContext = vm;

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    selectExportWin.Owner = MainViewManager.getInstence().MainWindowObject;
                    selectExportWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    selectExportWin.ShowDialog();

                }));
                // The old list is cleared before the dialog's selection replaces it, and a cancel
                // clears the new one.
                this.userSelectedMenuCategory.Clear();
                this.userSelectedMenuCategory = vm.GetSelectedItems();
                if (selectExportWin.DialogResult == false)
                    this.userSelectedMenuCategory.Clear();
            }
            LogMessager.WriteInfo("User select can export to iTunes MenuItems count:" + this.userSelectedMenuCategory.Count());
            if (userSelectedMenuCategory != null && userSelectedMenuCategory.Count > 0)
            {
                bool canTransfer = true;

                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    var p = ProgramValidTools.getInstance();
                    canTransfer = p.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                LogMessager.WriteInfo("Content to iTunes CanTransfer:" + canTransfer.ToString());
                if (canTransfer)
                {
                    string items = "";
                    foreach (var s in userSelectedMenuCategory)
                    {
                        items = items + s + ",";
                    }
                    LogMessager.WriteInfo("Content to iTunes, Datas:" + items);
                    SingleTransfer transferProgram = SingleTransfer.GetInstance();
                    transferProgram.TransferType = OperatingType.toiTunes;
                    if (transferProgram.PrepareTransferWindow(false))
                    {
                        this.ExecuteExportAllToItunes();
                        transferProgram.ShowTransferWindow();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the PC export path with isToItunes set, so each page's ExportAllToItunes runs
        /// instead of ExportAllToPc.
        /// </summary>
        private void ExecuteExportAllToItunes()
        {
            this.ExecuteExportAllToPc(true);
        }

        /// <summary>
        /// Sets IsSelected to true on every menu item not yet selected. The next dialog therefore
        /// starts with every category selected.
        /// </summary>
        private void CleanMenuItemsStatus()
        {
            var tempMenuItems = this.AllMenuItemsList.FindAll(m => m.IsSelected == false).ToList();
            if (tempMenuItems != null && tempMenuItems.Count() > 0)
            {
                foreach (var item in tempMenuItems)
                {
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// drag export data to dropapth.
        /// </summary>
        /// <param name="dropPath"></param>
        public void DragExportSelectedItems(string dropPath)
        {
            if (!string.IsNullOrEmpty(dropPath))
            {
                if (CurrentDataControlVM != null)
                {
                    if (IsAppDocBrowserOpened)
                    {
                        // Owned windows are only walked on the UI thread, so the lookup and export
                        // run inside Dispatcher.Invoke.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                            if (mainWindow != null)
                            {
                                foreach (Window sonWindow in mainWindow.OwnedWindows)
                                {
                                    if (sonWindow is AppDocBrowseWindow)
                                    {
                                        AppDocBrowseWindow appDocBrowseWindow = sonWindow as AppDocBrowseWindow;
                                        if (appDocBrowseWindow != null)
                                        {
                                            AppDocBrowseViewModel appDocBrowsingVM = appDocBrowseWindow.DataContext as AppDocBrowseViewModel;
                                            appDocBrowsingVM.FileSystemViewModel.IsDragExport = true;
                                            appDocBrowsingVM.FileSystemViewModel.DragExportFolderPath = dropPath;
                                            if (appDocBrowsingVM != null)
                                            {
                                                appDocBrowsingVM.FileSystemViewModel.ExportSelectedItemsToPC();
                                            }
                                        }
                                    }
                                }
                            }
                        }));
                    }
                    else
                    {
                        CurrentDataControlVM.IsDragExport = true;
                        CurrentDataControlVM.DragExportFolderPath = dropPath;
                        CurrentDataControlVM.ExportSelectedItemsToPC();
                    }

                }

                if (IsCrashLogOpened)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                        if (mainWindow != null)
                        {
                            foreach (Window sonWindow in mainWindow.OwnedWindows)
                            {
                                if (sonWindow is CrashLogWindow)
                                {
                                    CrashLogWindow appDocBrowseWindow = sonWindow as CrashLogWindow;
                                    if (appDocBrowseWindow != null)
                                    {
                                        CrashLogViewModel appDocBrowsingVM = appDocBrowseWindow.DataContext as CrashLogViewModel;
                                        appDocBrowsingVM.FileSystemViewModel.IsDragExport = true;
                                        appDocBrowsingVM.FileSystemViewModel.DragExportFolderPath = dropPath;
                                        if (appDocBrowsingVM != null)
                                        {
                                            appDocBrowsingVM.FileSystemViewModel.ExportSelectedItemsToPC();
                                        }
                                    }
                                }
                            }
                        }
                    }));
                }
            }
        }

        #endregion

        /// <summary>
        /// Clones this device's content onto another connected device. The picker runs on the UI
        /// thread and records the target. After registration and, when apps are chosen, the app
        /// check, the chosen items are stored and the clone flags are raised. A CloneViewModel is
        /// then shown in a modal progress window. When that window closes, the flags are reset and
        /// the main view model detaches its clone and merge event handlers from this instance.
        /// </summary>
        public void CloneDeviceToAnother()
        {
            if (this.iPod == null)
            {
                return;
            }
            //Get Target Devices
            ToDeviceCategory toDeviceWin = null;
            ProgramValidTools programValid = ProgramValidTools.getInstance();

            #region Show CloneWindow
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainViewManager v = MainViewManager.getInstence();
                // File system, system, storage, backups and iCloud entries are never offered for
                // cloning.
                var tempMenuItems = AllMenuItemsList.FindAll(p => p.ItemCategory != MenuItemCategory.FileSystemFolder
                    && p.ItemCategory != MenuItemCategory.System
                    && p.ItemCategory != MenuItemCategory.UserStorage
                    && p.ItemCategory != MenuItemCategory.Backups
                    && p.ItemCategory != MenuItemCategory.iCloud);

                // An entry is offered if it has content, and messages, notes, contacts, calendar
                // and bookmarks are always offered.
                var cloneDatasource = tempMenuItems.FindAll(p => p.CountNumber > 0 ||
                                                        p.ItemCategory == MenuItemCategory.Message ||
                                                        p.ItemCategory == MenuItemCategory.Notes ||
                                                        p.ItemCategory == MenuItemCategory.Contacts ||
                                                        p.ItemCategory == MenuItemCategory.Calendar ||
                                                        p.ItemCategory == MenuItemCategory.Bookmarks);

                if (cloneDatasource == null)
                {
                    LogMessager.WriteInfo("Clone empty menuitems list");
                    return;
                }
                else
                    CleanMenuItemsStatus();
                // True selects clone mode in the picker, while MergeToAnother passes false.
                toDeviceCategoryVM = new ToDeviceCategoryViewModel(iPod, true, cloneDatasource);
                toDeviceCategoryVM.CloneTips = LanguageResManager.GetResourceValue("ToDeviceCategory_id_2");
                toDeviceCategoryVM.InitSelectDevicesPanel();
                toDeviceWin = new ToDeviceCategory();
                if (v != null)
                {
                    MainWindow mainWindow = v.MainWindowObject;
                    if (mainWindow != null)
                    {
                        toDeviceWin.Owner = mainWindow;
                        toDeviceWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    }
                }
                toDeviceCategoryVM.BackVisible = Visibility.Collapsed;
                toDeviceCategoryVM.StartVisiable = Visibility.Collapsed;
                toDeviceCategoryVM.CloneTipsVisiable = Visibility.Visible;
                toDeviceWin.DataContext = toDeviceCategoryVM;
                toDeviceWin.ShowDialog();

                // A return inside this delegate only leaves the dispatcher call. The method then
                // goes on to read the picker's DialogResult.
                var targetDeviceItemVM = toDeviceCategoryVM.SelectedDeviceItemVM;
                if (targetDeviceItemVM == null)
                {
                    LogMessager.WriteInfo("Clone selectedDeviceItem is null");
                    return;
                }

                var otherDevices = CIPodManager.getInstence().GetOthersCIPod(iPod.DeviceInfo.SerialNumber);

                var tarIpod = otherDevices.Find(p => p.DeviceInfo.SerialNumber == targetDeviceItemVM.SerialNo);
                // The target is saved now because CheckIsContinueOperationCM, which may run next,
                // compares apps with this device.
                this._targetIpod = tarIpod;
            }));
            #endregion
            if (!this.canTransfer)
            {
                return;
            }
            // GetValueOrDefault treats a picker closed without a result the same as a cancel.
            if (toDeviceWin.DialogResult.GetValueOrDefault())
            {
                // Clone passes true as the second flag to OpenRegisterWindow, and merge passes
                // true as the third.
                if (programValid.OpenRegisterWindow(TimingEnum.PrepareT, true, false))
                {
                    
                    var cloneData = toDeviceCategoryVM.SelectMenuItems;
                    // The app comparison dialog appears only when Apps is among the chosen items.
                    // Declining it ends the clone before any flag is set.
                    var AppData = cloneData.Find(app => app.ItemCategory == MenuItemCategory.Apps);
                    bool isContinueOperation = true;
                    if (AppData != null)
                    {
                        isContinueOperation = this.CheckIsContinueOperationCM();
                    }
                    if (!isContinueOperation)
                    {
                        return;
                    }
                    if (cloneData != null && cloneData.Count > 0)
                    {
                        #region clone
                        var targetDeviceItemVM = toDeviceCategoryVM.SelectedDeviceItemVM;
                        if (targetDeviceItemVM != null)
                        {
                            string sourceSerialNumber = iPod.DeviceInfo.SerialNumber;
                            var otherDevices = CIPodManager.getInstence().GetOthersCIPod(sourceSerialNumber);

                            if (otherDevices != null && otherDevices.Count > 0)
                            {
                                MainViewManager v = MainViewManager.getInstence();
                                MainWindowViewModel mainViewModel = v.MainWindowVM;
                                this._isCloneData = true;
                                // The target is looked up again by serial among the other
                                // connected devices, so _targetIpod matches the picker's final
                                // choice.
                                this._targetIpod = otherDevices.Find(p => p.DeviceInfo.SerialNumber == targetDeviceItemVM.SerialNo);

                                if (StartCloneDeviceEvent != null)
                                {
                                    StartCloneDeviceEvent(sourceSerialNumber, _targetIpod.DeviceInfo.SerialNumber);
                                }

                                // Stored for CloneMediaToDevice, which builds the real sync list
                                // later.
                                this._cloneUserSelectedMenuItems = cloneData;
                                // The loader thread reads IsClonning to decide whether to raise
                                // CloneLoadingDataFinishedEvent once a device has reloaded.
                                v.IsClonning = true;

                                string items = "";
                                foreach (var s in cloneData)
                                {
                                    items = items + s.MenuItemName + ",";
                                }
                                LogMessager.WriteInfo("Clone to Deivce, Datas:" + items);
                                this._cloneViewModel = new CloneViewModel(targetDeviceItemVM, cloneData, this.iPod, this._targetIpod);
                                // The clone view model gets the same list object that
                                // CheckIsContinueOperationCM filled.
                                this._cloneViewModel.verifyItems = verifyItems;
                                CloneWindow cloneWindow = new CloneWindow();
                                cloneWindow.DataContext = this._cloneViewModel;
                                MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                                if (mainWindow != null)
                                {
                                    cloneWindow.Owner = mainWindow;
                                }

                                cloneWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                                // Progress starts before ShowDialog, because ShowDialog does not
                                // return until the clone window closes.
                                this._cloneViewModel.StartProgress();    
                                cloneWindow.ShowDialog();
                                v.IsClonning = false;
                                this._isCloneData = false;

                                // Once the window closes, the main view model detaches its clone
                                // and merge handlers from this instance.
                                if (mainViewModel != null)
                                    mainViewModel.RemoveCloneMergeEvent(this);
                            }
                            else
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Clone_id_24"), ButtonType.Ok);
                            }
                        }
                        else
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Clone_id_24"), ButtonType.Ok);
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Starts syncing the stored clone selection. Any running iTunes processes are killed
        /// first, and a failure there is only logged. Contacts, calendar, call history, notes,
        /// messages, voicemail and bookmarks are removed. Apps are removed when either device is at
        /// 8.4 or later. Music becomes a Playlists item, and CameraRoll becomes MyAlbums plus
        /// PhotoLibrary items. Example: Contacts, Music, CameraRoll and Apps with a 9.0 target
        /// leave Playlists, MyAlbums and PhotoLibrary, so isBackupData is true.
        /// </summary>
        public void CloneMediaToDevice(IPod sourceIpod, IPod targetIpod)
        {
            //close iTunes
            try
            {
                Process[] processArray = Process.GetProcessesByName("iTunes");
                if (processArray != null && processArray.Count() > 0)
                {
                    foreach (var p in processArray)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }

            var transferProgram = SingleTransfer.GetInstance();

            List<MenuItemModel> backupData = null;
            List<MenuItemModel> cloneData = new List<MenuItemModel>();
            if (this._cloneUserSelectedMenuItems != null && this._cloneUserSelectedMenuItems.Count > 0)
            {
                backupData = this._cloneUserSelectedMenuItems.FindAll(p =>
                    p.ItemCategory != MenuItemCategory.Contacts &&
                    p.ItemCategory != MenuItemCategory.Calendar &&
                    p.ItemCategory != MenuItemCategory.CallHistory &&
                    p.ItemCategory != MenuItemCategory.Notes &&
                    p.ItemCategory != MenuItemCategory.Message &&
                    p.ItemCategory != MenuItemCategory.VoiceMail &&
                    p.ItemCategory != MenuItemCategory.Bookmarks);

                var appMenuItem = backupData.Find(app => app.ItemCategory == MenuItemCategory.Apps);
                if (appMenuItem != null)
                {
                    // System.Version needs at least a major and a minor part, so a version string
                    // without a dot throws here.
                    if (new Version(sourceIpod.DeviceInfo.Version) >= new Version("8.4") || new Version(targetIpod.DeviceInfo.Version) >= new Version("8.4"))
                    {
                        backupData = backupData.FindAll(p => !(p.ItemCategory == MenuItemCategory.Apps));
                    }
                }
                foreach (var item in backupData)
                {
                    if (item.ItemCategory == MenuItemCategory.Music)
                    {
                        // The Playlists item takes the Music item's serial number and gets an
                        // empty name.
                        MenuItemModel plsItem = new MenuItemModel();
                        plsItem.SerialNo = item.SerialNo;
                        plsItem.MenuItemName = "";
                        plsItem.ItemCategory = MenuItemCategory.Playlists;
                        cloneData.Add(plsItem);
                    }
                    else if (item.ItemCategory == MenuItemCategory.CameraRoll)
                    {
                        MenuItemModel albumItem = new MenuItemModel();
                        albumItem.SerialNo = item.SerialNo;
                        albumItem.MenuItemName = LanguageResManager.GetResourceValue("MenuItem_id_26");
                        albumItem.ItemCategory = MenuItemCategory.MyAlbums;
                        cloneData.Add(albumItem);

                        MenuItemModel photoLibraryItem = new MenuItemModel();
                        photoLibraryItem.SerialNo = item.SerialNo;
                        photoLibraryItem.MenuItemName = LanguageResManager.GetResourceValue("MenuItem_id_12");
                        photoLibraryItem.ItemCategory = MenuItemCategory.PhotoLibrary;
                        cloneData.Add(photoLibraryItem);
                    }
                    else
                        cloneData.Add(item);
                }
            }
            // With no stored selection, or everything filtered out, cloneData is empty and
            // isBackupData stays false, but CloneSyncData is still called.
            bool isBackupData = false;
            if (cloneData.Count > 0)
                isBackupData = true;
            // This needs _cloneViewModel, which only CloneDeviceToAnother creates.
            this._cloneViewModel.CloneSyncData(cloneData, sourceIpod, targetIpod, isBackupData);
        }

        /// <summary>
        /// Forwards the device restart notice to the running clone, if one exists.
        /// </summary>
        public void CloneDeviceRestartMessage()
        {
            if (_cloneViewModel != null)
            {
                _cloneViewModel.FindRestartDevice();
            }
        }


        /// <summary>
        /// Merges this device's content into another connected device. The flow is the same as
        /// CloneDeviceToAnother, with four differences. The picker is opened in merge mode. The app
        /// check comes before the registration window. IsMerging is raised instead of IsClonning. A
        /// MergeViewModel runs in the progress window.
        /// </summary>
        public void MergeToAnother()
        {
            LogMessager.WriteInfo("click merge to another.");
            if (this.iPod == null)
            {
                LogMessager.WriteInfo("MergeToAnother method current device is null.");
                return;
            }
            //Get Target Devices
            ToDeviceCategory toDeviceWin = null;
            ProgramValidTools programValid = ProgramValidTools.getInstance();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainViewManager v = MainViewManager.getInstence();
                var tempMenuItems = AllMenuItemsList.FindAll(p => p.ItemCategory != MenuItemCategory.FileSystemFolder &&
                                                                    p.ItemCategory != MenuItemCategory.System &&
                                                                    p.ItemCategory != MenuItemCategory.UserStorage &&
                                                                    p.ItemCategory != MenuItemCategory.Backups &&
                                                                    p.ItemCategory != MenuItemCategory.iCloud);

                var cloneDatasource = tempMenuItems.FindAll(p => p.CountNumber > 0 ||
                                                        p.ItemCategory == MenuItemCategory.Message ||
                                                        p.ItemCategory == MenuItemCategory.Notes ||
                                                        p.ItemCategory == MenuItemCategory.Contacts ||
                                                        p.ItemCategory == MenuItemCategory.Calendar ||
                                                        p.ItemCategory == MenuItemCategory.Bookmarks);
                    
                if (cloneDatasource == null)
                {
                    LogMessager.WriteInfo("Merge empty menuitems list");
                    return;
                }
                else
                    CleanMenuItemsStatus();
                toDeviceCategoryVM = new ToDeviceCategoryViewModel(iPod, false, cloneDatasource);
                toDeviceCategoryVM.CloneTips = LanguageResManager.GetResourceValue("ToDeviceCategory_id_2");
                toDeviceCategoryVM.InitSelectDevicesPanel();
                toDeviceWin = new ToDeviceCategory();
                if (v != null)
                {
                    MainWindow mainWindow = v.MainWindowObject;
                    if (mainWindow != null)
                    {
                        toDeviceWin.Owner = mainWindow;
                        toDeviceWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    }
                }
                toDeviceCategoryVM.BackVisible = Visibility.Collapsed;
                toDeviceCategoryVM.StartVisiable = Visibility.Collapsed;
                toDeviceCategoryVM.CloneTipsVisiable = Visibility.Visible;
                toDeviceWin.DataContext = toDeviceCategoryVM;
                toDeviceWin.ShowDialog();

                // As in the clone flow, returning here only leaves the dispatcher delegate.
                var targetDeviceItemVM = toDeviceCategoryVM.SelectedDeviceItemVM;
                if (targetDeviceItemVM == null)
                {
                    LogMessager.WriteInfo("Merge selectedDeviceItem is null");
                    return;
                }

                var otherDevices = CIPodManager.getInstence().GetOthersCIPod(iPod.DeviceInfo.SerialNumber);

                var tarIpod = otherDevices.Find(p => p.DeviceInfo.SerialNumber == targetDeviceItemVM.SerialNo);
                this._targetIpod = tarIpod;
            }));

            // A closed or cancelled picker ends the merge here.
            if (toDeviceWin.DialogResult.GetValueOrDefault())
            {
                var cloneData = toDeviceCategoryVM.SelectMenuItems;
                var AppData = cloneData.Find(app => app.ItemCategory == MenuItemCategory.Apps);
                bool isContinueOperation = true;
                if (AppData != null)
                {
                    isContinueOperation = this.CheckIsContinueOperationCM();
                }
                if (!isContinueOperation)
                {
                    return;
                }
                if (programValid.OpenRegisterWindow(TimingEnum.PrepareT, false, true))
                {
                    if (cloneData != null && cloneData.Count > 0)
                    {
                        #region clone
                        var targetDeviceItemVM = toDeviceCategoryVM.SelectedDeviceItemVM;
                        if (targetDeviceItemVM != null)
                        {
                            string sourceSerialNumber = iPod.DeviceInfo.SerialNumber;
                            var otherDevices = CIPodManager.getInstence().GetOthersCIPod(sourceSerialNumber);

                            if (otherDevices != null && otherDevices.Count > 0)
                            {
                                MainViewManager v = MainViewManager.getInstence();
                                MainWindowViewModel mainViewModel = v.MainWindowVM;
                                this._targetIpod = otherDevices.Find(p => p.DeviceInfo.SerialNumber == targetDeviceItemVM.SerialNo);


                                if (StartMergeDeviceEvent != null)
                                {
                                    StartMergeDeviceEvent(sourceSerialNumber, _targetIpod.DeviceInfo.SerialNumber);
                                }

                                // Stored for MergeMediaToDevice, which builds the real sync list
                                // later.
                                this._mergeUserSelectedMenuItems = cloneData;

                                // The loader thread reads IsMerging to raise
                                // MergeLoadingDataFinishedEvent once a device has reloaded.
                                v.IsMerging = true;

                                string items = "";
                                foreach (var s in cloneData)
                                {
                                    items = items + s.MenuItemName + ",";
                                }
                                LogMessager.WriteInfo("Merge to Deivce, Datas:" + items);
                                this._mergeViewModel = new MergeViewModel(targetDeviceItemVM, cloneData, this.iPod, this._targetIpod);
                                this._mergeViewModel.verifyItems = verifyItems;
                                CloneWindow cloneWindow = new CloneWindow();
                                cloneWindow.DataContext = this._mergeViewModel;
                                MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                                if (mainWindow != null)
                                {
                                    cloneWindow.Owner = mainWindow;
                                }
                                cloneWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                // Progress starts before ShowDialog, because ShowDialog blocks
                                // until the merge window closes.
                                this._mergeViewModel.StartProgress();
                                cloneWindow.ShowDialog();
                                v.IsMerging = false;

                                if (mainViewModel != null)
                                    mainViewModel.RemoveCloneMergeEvent(this);
                            }
                            else
                            {
                                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Clone_id_24"), ButtonType.Ok);
                            }
                        }
                        else
                        {
                            ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Clone_id_24"), ButtonType.Ok);
                        }
                        #endregion
                    }
                }
            }

        }

        /// <summary>
        /// Builds the merge sync list with the same rules as CloneMediaToDevice. It kills iTunes,
        /// removes personal data categories, removes Apps from 8.4 on, expands Music into Playlists
        /// and CameraRoll into MyAlbums plus PhotoLibrary, and passes the result to MergeSyncData.
        /// </summary>
        public void MergeMediaToDevice(IPod sourceIpod, IPod targetIpod)
        {
            //close iTunes
            try
            {
                Process[] processArray = Process.GetProcessesByName("iTunes");
                if (processArray != null && processArray.Count() > 0)
                {
                    foreach (var p in processArray)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }

            var transferProgram = SingleTransfer.GetInstance();

            List<MenuItemModel> backupData = null;
            List<MenuItemModel> cloneData = new List<MenuItemModel>();
            // Uses the selection stored by MergeToAnother. Without one, the list stays empty and
            // isBackupData is false.
            if (this._mergeUserSelectedMenuItems != null && this._mergeUserSelectedMenuItems.Count > 0)
            {
                backupData = this._mergeUserSelectedMenuItems.FindAll(p =>
                    p.ItemCategory != MenuItemCategory.Contacts &&
                    p.ItemCategory != MenuItemCategory.Calendar &&
                    p.ItemCategory != MenuItemCategory.CallHistory &&
                    p.ItemCategory != MenuItemCategory.Notes &&
                    p.ItemCategory != MenuItemCategory.Message &&
                    p.ItemCategory != MenuItemCategory.VoiceMail &&
                    p.ItemCategory != MenuItemCategory.Bookmarks);

                var appMenuItem = backupData.Find(app => app.ItemCategory == MenuItemCategory.Apps);
                if (appMenuItem != null)
                {
                    if (new Version(sourceIpod.DeviceInfo.Version) >= new Version("8.4") || new Version(targetIpod.DeviceInfo.Version) >= new Version("8.4"))
                    {
                        backupData = backupData.FindAll(p => !(p.ItemCategory == MenuItemCategory.Apps));
                    }
                }
                foreach (var item in backupData)
                {
                    if (item.ItemCategory == MenuItemCategory.Music)
                    {
                        MenuItemModel plsItem = new MenuItemModel();
                        plsItem.SerialNo = item.SerialNo;
                        plsItem.MenuItemName = "";
                        plsItem.ItemCategory = MenuItemCategory.Playlists;
                        cloneData.Add(plsItem);
                    }
                    else if (item.ItemCategory == MenuItemCategory.CameraRoll)
                    {
                        MenuItemModel albumItem = new MenuItemModel();
                        albumItem.SerialNo = item.SerialNo;
                        albumItem.MenuItemName = LanguageResManager.GetResourceValue("MenuItem_id_26");
                        albumItem.ItemCategory = MenuItemCategory.MyAlbums;
                        cloneData.Add(albumItem);

                        MenuItemModel photoLibraryItem = new MenuItemModel();
                        photoLibraryItem.SerialNo = item.SerialNo;
                        photoLibraryItem.MenuItemName = LanguageResManager.GetResourceValue("MenuItem_id_12");
                        photoLibraryItem.ItemCategory = MenuItemCategory.PhotoLibrary;
                        cloneData.Add(photoLibraryItem);
                    }
                    else
                        cloneData.Add(item);
                }

            }
            bool isBackupData = false;
            if (cloneData.Count > 0)
                isBackupData = true;
            // This needs _mergeViewModel, which only MergeToAnother creates.
            this._mergeViewModel.MergeSyncData(cloneData, sourceIpod, targetIpod, isBackupData);
        }

        /// <summary>
        /// When either the source or the target runs 8.4 or later, it rebuilds the two app lists by
        /// matching AppKey. For example, source apps A, B and C against target apps A and C give
        /// verifyItems A and C, and tarDeviceNotExistApps B. The lists are cleared in place, so
        /// references handed out earlier still see the new contents. The confirmation dialogs are
        /// then shown, and the user's answer is returned.
        /// </summary>
        private bool CheckIsContinueOperationCM()
        {
            bool isContinueOperation = false;
            if (new Version(iPod.DeviceInfo.Version) >= new Version("8.4") || new Version(_targetIpod.DeviceInfo.Version) >= new Version("8.4"))
            {
                if (this.verifyItems != null && this.verifyItems.Count > 0)
                {
                    this.verifyItems.Clear();
                }
                if (this.tarDeviceNotExistApps != null && this.tarDeviceNotExistApps.Count > 0)
                {
                    this.tarDeviceNotExistApps.Clear();
                }
                // Both app lists come from each device's cached Apps page, which GetAppInfos loads
                // on demand.
                var appInfoSourceDevice = GetAppInfos(this.iPod);
                var appInfoTargetDevice = GetAppInfos(this._targetIpod);
                if (appInfoSourceDevice != null)
                {
                    foreach (var appItem in appInfoSourceDevice)
                    {
                        var appVM = appInfoTargetDevice != null ? appInfoTargetDevice.Find(targetVM => targetVM.AppKey == appItem.AppKey) : null;
                        if (appVM != null)
                        {
                            this.verifyItems.Add(appItem);
                        }
                        else
                        {
                            this.tarDeviceNotExistApps.Add(appItem);
                        }
                    }
                }
            }
            isContinueOperation = OpenNeedInstallAppInfo();

            return isContinueOperation;
        }

        /// <summary>
        /// Finds the app list of a device through the main window's view model for that device. It
        /// then takes that view model's cache page for the device serial and the page cached under
        /// Apps. If the page has no applications yet, its details are loaded first. It returns null
        /// when any of these steps finds nothing.
        /// </summary>
        private List<ApplicationItemViewModel> GetAppInfos(IPod ipod)
        {
            List<ApplicationItemViewModel> appVMs = null;
            var mainVM = MainViewManager.getInstence().MainWindowVM;
            if (mainVM != null)
            {
                var deviceManageVM = mainVM.GetDeviceManageViewModel(ipod);
                if (deviceManageVM != null)
                {
                    var appCachePage = deviceManageVM.CachePageList.Find(c => c.SerialNo == ipod.DeviceInfo.SerialNumber);
                    if (appCachePage != null)
                    {
                        var vm = appCachePage.GetPageViewModel(MenuItemCategory.Apps.ToString());
                        if (vm != null && vm is ApplicationViewModel)
                        {
                            var appVM = vm as ApplicationViewModel;
                            if (appVM.ApplicationCollection == null || appVM.ApplicationCollection.Count == 0)
                            {
                                appVM.LoadAppDetailData();
                            }
                            appVMs = appVM.ApplicationCollection.ToList();
                        }
                    }
                }
            }
            return appVMs;
        }

        /// <summary>
        /// Shows the app confirmation on the UI thread and returns whether to go on. The first
        /// dialog uses plural text when more than one app matches, and singular text otherwise. If
        /// the user continues and some apps are missing on the target, a second window lists them
        /// with continue and cancel buttons. That window's DialogResult becomes the answer.
        /// </summary>
        private bool OpenNeedInstallAppInfo()
        {

            bool continueOperation = true;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string msgApp="";
                if (this.verifyItems.Count > 1)
                {
                    msgApp = String.Format(LanguageResManager.GetResourceValue("Above9ToDeviceCopyTipsDou"), iPod.DeviceInfo.DeviceName, this._targetIpod.DeviceInfo.DeviceName);
                }
                else
                {
                    msgApp = String.Format(LanguageResManager.GetResourceValue("Above9ToDeviceCopyTipsSin"), iPod.DeviceInfo.DeviceName, this._targetIpod.DeviceInfo.DeviceName);
                }
                    continueOperation = ToolsHelperView.OpenConfirmWindow(msgApp, ButtonType.ContinueCancel);
                if (continueOperation&&this.tarDeviceNotExistApps.Count>0)
                {
                    if (this.tarDeviceNotExistApps.Count > 1)
                    {
                        msgApp = String.Format(LanguageResManager.GetResourceValue("Above9AppMergeTipsDou"), this.iPod.DeviceInfo.DeviceName, this._targetIpod.DeviceInfo.DeviceName);
                    }
                    else
                    {
                        msgApp = String.Format(LanguageResManager.GetResourceValue("Above9AppMergeTipsSin"), this.iPod.DeviceInfo.DeviceName, this._targetIpod.DeviceInfo.DeviceName);
                    }
                    AppNeedInstallCategory needInstallAppWin = new AppNeedInstallCategory();
                    AppNeedInstallCategoryViewModel appInstallVM = new AppNeedInstallCategoryViewModel (this.tarDeviceNotExistApps);
                    appInstallVM.OkVisual = Visibility.Collapsed;
                    appInstallVM.ContinueVisual = Visibility.Visible;
                    appInstallVM.CancelVisual = Visibility.Visible;

                    needInstallAppWin.DataContext = appInstallVM;
                    appInstallVM.Title = msgApp;
                    needInstallAppWin.Owner = MainViewManager.getInstence().MainWindowObject;
                    needInstallAppWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    needInstallAppWin.ShowDialog();
                        
                    continueOperation = needInstallAppWin.DialogResult.Value;
                }
            }));

            return continueOperation;
        }

        #region device information
        /// <summary>
        /// Choose the device picture by the device family.
        /// </summary>
        private void LoadDeviceImage()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string family = iPod.DeviceInfo.Family.ToString();
                family = family.ToLower();
                if (family.Contains("ipad"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/ipad.png", UriKind.Relative));
                }
                else if (family.Contains("iphone"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/iphone.png", UriKind.Relative));
                }
                else if (family.Contains("ipod_touch"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/ipod.png", UriKind.Relative));
                }
                else if (family.Contains("ipod_classic"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/ipod_classic.png", UriKind.Relative));
                }
                else if (family.Contains("ipod_nano"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/ipod_nano.png", UriKind.Relative));
                }
                else if (family.Contains("ipod_shuffle"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/ipod_shuffle.png", UriKind.Relative));
                }
                else if (family.Contains("ipod_mini"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/iPod-mini.png", UriKind.Relative));
                }
                else if (family.Contains("ipod_gen"))
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/ipod_gen5.png", UriKind.Relative));
                }
                else
                {
                    DeviceImage = new BitmapImage(new Uri("/Resources/Image/DeviceManageView/DeviceImages/iphone.png", UriKind.Relative));
                }
            }));
        }

        /// <summary>
        /// Fills the capacity figures from the device info. Example for iOS: Capacity
        /// 30,000,000,000 bytes / 1024^3 is about 27.94, which Convert.ToInt32 rounds to 28, and
        /// GetDeviceDisk raises that to 32. Used is then 32 * 1024^3 bytes minus Free. Other
        /// devices show the formatted Capacity, and Used is Capacity minus Free.
        /// </summary>
        private void LoadDeviceCapacity()
        {
            if (iPod.DeviceInfo.IsIosDevice)
            {
                DeviceDetailed = Visibility.Visible;
                DetailedThickness = new Thickness(15, 0, 0, 0);
                SystemCapacity = iPod.DeviceInfo.TotalSystemCapacity;
                BatteryVisible = Visibility.Visible;
            }
            else
            {
                DeviceDetailed = Visibility.Collapsed;
                DetailedThickness = new Thickness(0);
                BatteryVisible = Visibility.Collapsed;
            }
            Capacity = iPod.DeviceInfo.TotalDiskCapacity;
            Free = iPod.DeviceInfo.TotalDataAvailable;
            if (iPod.DeviceInfo.IsIosDevice)
            {
                _diskTotal = GetDeviceDisk();
                DiskCapacity = _diskTotal + " " + LanguageResManager.GetResourceValue("MSG_Size_GB");
                Used = (long)(_diskTotal * 1073741824d) - Free;
            }
            else
            {
                DiskCapacity = ToolsHelperView.GetFileSizeString(Capacity, 0, true);
                Used = Capacity - Free;
            }
        }

        /// <summary>
        /// Sets the name and battery, then calls ComputeDeviceCapacityData, which starts the
        /// background loader and returns at once. The free program also hides the settings and
        /// shortcut buttons and turns off renaming.
        /// </summary>
        private void LoadDeviceBaseInfo()
        {
            DeviceName = iPod.DeviceInfo.DeviceName;
            LoadDeviceBatteryInfo();
            ComputeDeviceCapacityData();
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                SettingThickness = new Thickness(0);
                SettingVisible = Visibility.Collapsed;
                ShortcutButton = Visibility.Collapsed;
                ShortcutBtnThickness = new Thickness(0);
                IsDeviceRename = false;
            }
        }

        /// <summary>
        /// Runs on the loader thread. If the iTunesCDB file is missing, it sets the shared
        /// IsCDBDamage flag and skips the backup. Otherwise it waits for the music database, then
        /// backs up its files. Any exception is logged and loading continues.
        /// </summary>
        private void LoadDeviceCDBData(IPod ipod)
        {
            if (!VerifyMediaDBIsExist(ipod))
            {
                MainViewManager.getInstence().IsCDBDamage = true;
                return;
            }
            try
            {
                ipod.WaitForMusicDBReady();
                DBFileBackUp dbBackUp = DBFileBackUp.getInstence();
                dbBackUp.BackupDBFile(ipod);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Load Device DataBase Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns whether the iTunesCDB file exists on the device's file system, and logs the
        /// result.
        /// </summary>
        private bool VerifyMediaDBIsExist(IPod ipod)
        {
            bool isExist = false;
            if (ipod.FileSystem.FileExists("/iTunes_Control/iTunes/iTunesCDB"))
            {
                isExist = true;
            }
            LogMessager.WriteInfo(string.Format("Check iTunesCDB isExist:{0}", isExist));
            return isExist;
        }

        /// <summary>
        /// Round the disk capacity up to the nominal size in GB.
        /// </summary>
        private int GetDeviceDisk()
        {
            int diskSize = Convert.ToInt32(Capacity / 1073741824d);
            if (diskSize > 0 && diskSize <= 8)
            {
                diskSize = 8;
            }
            else if (diskSize > 8 && diskSize <= 16)
            {
                diskSize = 16;
            }
            else if (diskSize > 16 && diskSize <= 32)
            {
                diskSize = 32;
            }
            else if (diskSize > 32 && diskSize <= 64)
            {
                diskSize = 64;
            }
            else if (diskSize > 64 && diskSize <= 128)
            {
                diskSize = 128;
            }
            else if (diskSize > 128)
            {
                int nominalSize = 256;
                while (nominalSize < diskSize)
                {
                    nominalSize *= 2;
                }
                diskSize = nominalSize;
            }
            return diskSize;
        }

        /// <summary>
        /// Reads only the first character of the version as the major number. "4.3" gives true and
        /// "6.1" gives false. A non-digit first character makes the major number 0, so the result
        /// is true. Null or empty input gives false.
        /// </summary>
        private bool CheckBelowIos5(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }
            int mainVersion = 0;
            try
            {
                mainVersion = Convert.ToInt32(version[0].ToString());
            }
            catch
            {
                mainVersion = 0;
            }
            if (mainVersion < 5)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after every category segment exists, because it adds up their sizes. Others is Used
        /// minus those sizes, and on iOS also minus the used system space, with anything below zero
        /// set to zero. The Others and iOS segments are then appended. If the segment widths plus
        /// the free share exceed 760, every segment wider than 20 loses an equal part of the
        /// excess. Finally the Free segment is added with width zero.
        /// </summary>
        private void ComputeOtherSize()
        {
            // When no segment exists yet, OthersCapacity keeps whatever value it had before.
            if (DiskSpaceUsageList.Count > 0)
            {
                long usedSize = DiskSpaceUsageList.Sum(d => d.PhysicalSize);
                if (!iPod.DeviceInfo.IsIosDevice)
                {
                    OthersCapacity = Used - usedSize;
                }
                else
                {
                    OthersCapacity = Used - usedSize - (iPod.DeviceInfo.TotalSystemCapacity - iPod.DeviceInfo.TotalSystemAvailable);
                }
                if (OthersCapacity < 0)
                {
                    OthersCapacity = 0;
                }
            }

            DiskSpaceIndecatorViewModel diskSpaceVM = new DiskSpaceIndecatorViewModel();
            diskSpaceVM.UsageCategoryName = LanguageResManager.GetResourceValue("DeviceView_id_11");
            diskSpaceVM.VerifyName = "others";
            diskSpaceVM.ResourceName = "DeviceView_id_11";
            diskSpaceVM.ItemCount = 0;
            diskSpaceVM.PhysicalSize = OthersCapacity;
            ChooseCapacityRectWidth(diskSpaceVM);
            ChooseCapacityColorRect(diskSpaceVM);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DiskSpaceUsageList.Add(diskSpaceVM);
            }));

            DiskSpaceIndecatorViewModel diskSpaceiOSVM = new DiskSpaceIndecatorViewModel();
            diskSpaceiOSVM.UsageCategoryName = LanguageResManager.GetResourceValue("DeviceView_id_29").Replace(":", "");
            diskSpaceiOSVM.VerifyName = "iOS";
            diskSpaceiOSVM.ResourceName = "DeviceView_id_29";
            diskSpaceiOSVM.ItemCount = 0;
            diskSpaceiOSVM.IndecatorWidth = 0;
            diskSpaceiOSVM.PhysicalSize = SystemCapacity;
            diskSpaceiOSVM.RectVisible = Visibility.Visible;
            ChooseCapacityRectWidth(diskSpaceiOSVM);
            ChooseCapacityColorRect(diskSpaceiOSVM);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DiskSpaceUsageList.Add(diskSpaceiOSVM);
            }));

            double totalWidth = DiskSpaceUsageList.Sum(s => s.IndecatorWidth);
            double freeRate = (double)iPod.DeviceInfo.TotalDataAvailable / Capacity;
            // Worked example: segments totalling 700 plus a free share of 0.12 * 760 = 91.2 give
            // 791.2. The excess of 31.2 spread over four wide segments takes 7.8 from each.
            double freeWidth = Math.Round(freeRate, 2) * _borderWidth;
            totalWidth += freeWidth;
            if (totalWidth > _borderWidth)
            {
                var FindSpaceItems = DiskSpaceUsageList.Where(d => d.IndecatorWidth > 20);
                if (FindSpaceItems != null && FindSpaceItems.Count() > 0)
                {
                    double width = (totalWidth - _borderWidth) / FindSpaceItems.Count();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var spaceItem in FindSpaceItems)
                        {
                            spaceItem.IndecatorWidth = spaceItem.IndecatorWidth - width;
                        }
                    }));
                }
            }

            DiskSpaceIndecatorViewModel diskSpaceFreeVM = new DiskSpaceIndecatorViewModel();
            diskSpaceFreeVM.UsageCategoryName = LanguageResManager.GetResourceValue("DeviceView_id_3").Replace(":", "");
            diskSpaceFreeVM.VerifyName = "Free";
            diskSpaceFreeVM.ResourceName = "DeviceView_id_3";
            diskSpaceFreeVM.ItemCount = 0;
            diskSpaceFreeVM.IndecatorWidth = 0;
            diskSpaceFreeVM.PhysicalSize = iPod.DeviceInfo.TotalDataAvailable;
            diskSpaceFreeVM.RectVisible = Visibility.Visible;
            ChooseCapacityColorRect(diskSpaceFreeVM);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DiskSpaceUsageList.Add(diskSpaceFreeVM);
            }));
        }

        /// <summary>
        /// Scales the charge percentage to a 34-unit bar and caps it at 34. For example, 50 gives
        /// 50 / 100 * 34 = 17.
        /// </summary>
        private void LoadDeviceBatteryInfo()
        {
            double width = iPod.DeviceInfo.CurrentCapacity / 100d * 34d;
            if (width > 34)
            {
                width = 34;
            }
            BatteryWidth = width;
            Battery = iPod.DeviceInfo.CurrentCapacity + "%";
        }

        /// <summary>
        /// Sets a segment's width from its share of Capacity, rounded to two decimals and
        /// multiplied by 760. When rounding gives zero but the segment has bytes, a six-decimal
        /// share plus 3 is used instead. For example, a share of 0.003 gives 0.003 * 760 + 3 =
        /// 5.28, so small categories stay visible. A zero-byte segment is hidden.
        /// </summary>
        private void ChooseCapacityRectWidth(DiskSpaceIndecatorViewModel diskSpaceVM)
        {
            double rate = (double)diskSpaceVM.PhysicalSize / Capacity;
            double width = Math.Round(rate, 2) * _borderWidth;
            diskSpaceVM.RectVisible = Visibility.Visible;
            if (width > 0 && width < 3)
            {
                diskSpaceVM.IndecatorWidth = 3;
            }
            else if (width == 0 && diskSpaceVM.PhysicalSize > 0)
            {
                width = Math.Round(rate, 6) * _borderWidth + 3;
                diskSpaceVM.IndecatorWidth = width;
            }
            else if (width == 0)
            {
                diskSpaceVM.RectVisible = Visibility.Collapsed;
            }
            else
            {
                diskSpaceVM.IndecatorWidth = width;
            }
        }

        /// <summary>
        /// Maps the lowercased VerifyName to a fixed hex color. Callers pass names such as
        /// "Podcasts", "Ringtone" or "Book", which match only after lowercasing. A name with no
        /// case here leaves IndecatorColor as it was.
        /// </summary>
        private void ChooseCapacityColorRect(DiskSpaceIndecatorViewModel deviceCapacity)
        {
            string verifyName = deviceCapacity.VerifyName.ToLower();
            switch (verifyName)
            {
                case "application":
                    deviceCapacity.IndecatorColor = "#c27ed9";
                    break;
                case "book":
                    deviceCapacity.IndecatorColor = "#80c8dc";
                    break;
                case "userdata":
                    deviceCapacity.IndecatorColor = "#2a9179";
                    break;
                case "audio":
                    deviceCapacity.IndecatorColor = "#ed918f";
                    break;
                case "ringtone":
                    deviceCapacity.IndecatorColor = "#e6d576";
                    break;
                case "voicememo":
                    deviceCapacity.IndecatorColor = "#35beb3";
                    break;
                case "video":
                    deviceCapacity.IndecatorColor = "#7fa9d9";
                    break;
                case "photo":
                    deviceCapacity.IndecatorColor = "#80dc86";
                    break;
                case "podcasts":
                    deviceCapacity.IndecatorColor = "#de77a0";
                    break;
                case "itunesu":
                    deviceCapacity.IndecatorColor = "#9b99e3";
                    break;
                case "others":
                    deviceCapacity.IndecatorColor = "#f2af4f";
                    break;
                case "ios":
                    deviceCapacity.IndecatorColor = "#96ade2";
                    break;
                case "free":
                    deviceCapacity.IndecatorColor = "#dadada";
                    break;
            }
        }

        /// <summary>
        /// Load the device data and compute the disk space usage.
        /// </summary>
        private void ComputeDeviceCapacityData()
        {
            if (this.iPod == null)
            {
                return;
            }
            string categoryName = "";
            string serialNumber = this.iPod.DeviceInfo.SerialNumber;
            MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
            CachePageModel cachePage = FindCachePage(serialNumber);
            // Previous pages for this device are dropped, so a refresh rebuilds every page from
            // fresh data.
            cachePage.CleanCachePageDict();
            LogMessager.WriteInfo("Init Track Repository");
            TrackRepository trackRepository = new TrackRepository();
            LogMessager.WriteInfo("Start Load Device Data Info:");
            Thread loadMediaThread = new Thread(() =>
            {
                LogMessager.WriteInfo("Load Device CDB");
                LoadDeviceCDBData(iPod);
                LogMessager.WriteInfo("*Load Media Data*");
                trackRepository.InitDeviceMediaData(iPod);
                List<Track> sourceTracks = trackRepository.SourceTracks;

                // Audio counts audio, audio-video and audiobook tracks, and only those whose file
                // exists on the device. The other track filters below also require the file to
                // exist.
                var audioTracks = sourceTracks.Where(me => (me.MediaType == MediaType.AudioVideo || me.MediaType == MediaType.Audio || me.MediaType == MediaType.Audiobook) && me.FileIsExist);
                categoryName = LanguageResManager.GetResourceValue("DeviceView_id_4");
                CreateDiskSpaceInfo("audio", categoryName, "DeviceView_id_4", audioTracks);
                UpdateMenuState(cachePage, iPod, MenuItemCategory.Music);
                UpdateMenuState(cachePage, iPod, MenuItemCategory.AudioBooks);

                var podcastTracks = sourceTracks.Where(me => (me.MediaType == MediaType.Podcast || me.MediaType == MediaType.VideoPodcast) && me.FileIsExist);
                UpdateMenuState(cachePage, iPod, MenuItemCategory.Podcasts);
                categoryName = LanguageResManager.GetResourceValue("DeviceView_id_30");
                CreateDiskSpaceInfo("Podcasts", categoryName, "DeviceView_id_30", podcastTracks);

                // iTunes U tracks are matched by raw numeric MediaType values rather than named
                // members.
                var iTunesUTracks = sourceTracks.Where(me => ((int)me.MediaType == 2097153 || (int)me.MediaType == 2097152 || (int)me.MediaType == 2097154) && me.FileIsExist);
                UpdateMenuState(cachePage, iPod, MenuItemCategory.iTunesU);
                categoryName = LanguageResManager.GetResourceValue("DeviceView_id_31");
                CreateDiskSpaceInfo("iTunesU", categoryName, "DeviceView_id_31", iTunesUTracks);

                UpdateMenuState(cachePage, iPod, MenuItemCategory.Playlists);
                // The Audio parent entry is enabled only after its child pages are ready.
                UpdateMenuState(-1, MenuItemCategory.Audio);

                if (iPod.DeviceInfo.IsSupportVideo)
                {
                    // Video tracks include MediaType.Video and one more raw numeric type.
                    var videoTracks = sourceTracks.Where(me => (me.MediaType == MediaType.Video || (int)me.MediaType == 1024) && me.FileIsExist);
                    categoryName = LanguageResManager.GetResourceValue("DeviceView_id_5");
                    CreateDiskSpaceInfo("video", categoryName, "DeviceView_id_5", videoTracks);
                    UpdateMenuState(cachePage, iPod, MenuItemCategory.Movies);
                    UpdateMenuState(cachePage, iPod, MenuItemCategory.TVShows);
                    UpdateMenuState(cachePage, iPod, MenuItemCategory.MusicVideos);
                    UpdateMenuState(cachePage, iPod, MenuItemCategory.HomeVideo);
                    UpdateMenuState(-1, MenuItemCategory.Videos);
                }

                if (iPod.DeviceInfo.IsIosDevice)
                {
                    // Ringtones are matched by a raw numeric MediaType value and are only counted
                    // on iOS devices.
                    var ringtoneTracks = sourceTracks.Where(me => (int)me.MediaType == 16384 && me.FileIsExist);
                    categoryName = LanguageResManager.GetResourceValue("DeviceView_id_9");
                    CreateDiskSpaceInfo("Ringtone", categoryName, "DeviceView_id_9", ringtoneTracks);
                    UpdateMenuState(cachePage, iPod, MenuItemCategory.RingTones);

                    LogMessager.WriteInfo("*Load VoiceMemo Data*");
                    ComputeRecordingsInfo();
                    LogMessager.WriteInfo("*Load Photo Data*");
                    ComputePhotoInfo();
                    LogMessager.WriteInfo("*Load Books Data*");
                    MenuItemModel bookItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.iBooks);
                    if (bookItem != null)
                    {
                        IBookViewModel bookVM = new IBookViewModel(iPod, bookItem);
                        SetToiTunesDeviceBtnStatus(bookVM);
                        bookVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        bookVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        cachePage.SetPageViewModel(MenuItemCategory.iBooks.ToString(), bookVM);
                        bookItem.IsBtnEnabled = true;
                        categoryName = LanguageResManager.GetResourceValue("DeviceView_id_7");
                        // The Book segment takes its size and count from the iBooks menu item
                        // rather than from tracks.
                        CreateDiskSpaceInfo("Book", categoryName, "DeviceView_id_7", bookItem.FileSize, bookItem.CountNumber);
                    }
                    MenuItemModel appItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.Apps);
                    if (appItem != null)
                    {
                        categoryName = LanguageResManager.GetResourceValue("DeviceView_id_8");
                        // App space comes from DeviceInfo.MobileApplicationUsage. The item count
                        // is zero, because apps are listed later by the information thread.
                        CreateDiskSpaceInfo("Application", categoryName, "DeviceView_id_8", iPod.DeviceInfo.MobileApplicationUsage, 0);
                    }
                }

                LogMessager.WriteInfo("*Compute Other Size Data*");
                // Must follow every category segment, because it adds up their sizes to derive the
                // Others space.
                ComputeOtherSize();
                // The animation and image change touch UI objects, so they are sent to the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (deviceView != null)
                    {
                        deviceView.LoadAreaAnimation();
                    }
                    else
                    {
                        OpacityArea = 1;
                    }
                    CapacityImage = Visibility.Collapsed;
                }));
                // Play counts and the sync file are saved only when the media database is not
                // flagged as damaged.
                if (!iPod.MediaDamage)
                {
                    iPod.SavePlayCountsAndSyncFile();
                }
                if (mainVM != null)
                {
                    mainVM.finished = 0;
                }
                // Raised on this loader thread. On iOS it fires before the information thread has
                // built the app and personal data pages.
                if (LoadingFinishedEvent != null)
                {
                    LoadingFinishedEvent(this, new EventArgs());
                }
                // Non-iOS devices have no second stage, so loading is marked complete and the
                // refresh button is enabled here.
                if (!iPod.DeviceInfo.IsIosDevice)
                {
                    if (mainVM != null)
                    {
                        mainVM.finished = 0;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CapacityPanel = Visibility.Visible;
                        CapacityImage = Visibility.Collapsed;
                        IsRefreshEnable = true;
                    }));
                    IsLoadingFinished = true;
                    IsImportEnable = true;
                    IsAddToDeviceEnable = true;
                }
                if (iPod.DeviceInfo.IsIosDevice)
                {
                    Thread informationThread = new Thread(() =>
                    {
                        // Waits one second before loading apps and personal data.
                        Thread.Sleep(1000);
                        LogMessager.WriteInfo("*Load Application Data*");
                        MenuItemModel appsItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.Apps);
                        if (appsItem != null)
                        {
                            ApplicationViewModel appVM = new ApplicationViewModel(iPod, appsItem);
                            if (appVM.ApplicationCollection.Count == 0)
                            {
                                appVM.IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                appVM.IsHasData = Visibility.Collapsed;
                            }
                            SetToiTunesDeviceBtnStatus(appVM);
                            appVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                            appVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                            cachePage.SetPageViewModel(MenuItemCategory.Apps.ToString(), appVM);
                        }
                        MainViewManager viewManager = MainViewManager.getInstence();
                        // A device reloading during a clone or merge reports its serial number, so
                        // the running operation knows that device's data is ready.
                        if (viewManager.IsClonning && CloneLoadingDataFinishedEvent != null)
                        {
                            CloneLoadingDataFinishedEvent(iPod.DeviceInfo.SerialNumber);
                        }
                        if (viewManager.IsMerging && MergeLoadingDataFinishedEvent != null)
                        {
                            MergeLoadingDataFinishedEvent(iPod.DeviceInfo.SerialNumber);
                        }

                        LogMessager.WriteInfo("*Load Bookmarks Data*");
                        MenuItemModel bookmarkItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.Bookmarks);
                        if (bookmarkItem != null)
                        {
                            BookmarkViewModel bookmarkVM = new BookmarkViewModel(iPod, bookmarkItem);
                            bookmarkVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                            bookmarkVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                            cachePage.SetPageViewModel(MenuItemCategory.Bookmarks.ToString(), bookmarkVM);
                            MenuItemModel safariItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.Safari);
                            // The Safari entry is enabled together with the bookmarks page.
                            safariItem.IsBtnEnabled = true;
                        }

                        LogMessager.WriteInfo("*Load Notes Data*");
                        MenuItemModel noteItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.Notes);
                        if (noteItem != null)
                        {
                            NoteViewModel noteVM = new NoteViewModel(iPod, noteItem);
                            if (noteVM.NoteItems.Count == 0)
                            {
                                noteVM.IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                noteVM.IsHasData = Visibility.Collapsed;
                            }
                            noteVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                            noteVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                            cachePage.SetPageViewModel(MenuItemCategory.Notes.ToString(), noteVM);
                        }

                        LogMessager.WriteInfo("*Load Calendar Data*");
                        MenuItemModel calendarItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.Calendar);
                        if (calendarItem != null)
                        {
                            CalendarViewModel calendarVM = new CalendarViewModel(iPod, calendarItem);
                            if (calendarVM.DataItems.Count == 0)
                            {
                                calendarVM.IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                calendarVM.IsHasData = Visibility.Collapsed;
                            }
                            calendarVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                            calendarVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                            cachePage.SetPageViewModel(MenuItemCategory.Calendar.ToString(), calendarVM);
                            calendarItem.IsBtnEnabled = true;
                        }

                        LogMessager.WriteInfo("*Load VoiceMail Data*");
                        MenuItemModel voiceMailItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.VoiceMail);
                        if (voiceMailItem != null)
                        {
                            VoicemailViewModel voiceMailVM = new VoicemailViewModel(iPod, voiceMailItem);
                            voiceMailVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                            voiceMailVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                            cachePage.SetPageViewModel(MenuItemCategory.VoiceMail.ToString(), voiceMailVM);
                            voiceMailItem.IsBtnEnabled = true;
                        }

                        LogMessager.WriteInfo("*Load Contacts Data*");
                        MenuItemModel contactItem = _allMenuItemsList.Find(m => m.ItemCategory == MenuItemCategory.Contacts);
                        if (contactItem != null)
                        {
                            ContactViewModel contactVM = new ContactViewModel(iPod, contactItem);
                            // A null contact list counts as having data, so the empty placeholder
                            // is not shown.
                            if (contactVM.Contacts != null && contactVM.Contacts.Count == 0)
                            {
                                contactVM.IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                contactVM.IsHasData = Visibility.Collapsed;
                            }
                            contactVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                            contactVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                            cachePage.SetPageViewModel(MenuItemCategory.Contacts.ToString(), contactVM);
                        }

                        // Runs after all pages are built, because it treats a device as ready only
                        // when none of its menu buttons are disabled.
                        CheckToDeviceButtonStatus();
                        if (!string.IsNullOrEmpty(iPod.DeviceInfo.SerialNumber))
                        {
                            LogMessager.WriteInfo("Check Media library exist status.");
                            // Import and add stay disabled when the media library extraction found
                            // no library for this serial number.
                            if (!ExtractDeviceDBFiles.IsDeviceMediaLibraryExist[iPod.DeviceInfo.SerialNumber])
                            {
                                IsImportEnable = false;
                                IsAddToDeviceEnable = false;
                            }
                            else
                            {
                                IsImportEnable = true;
                                IsAddToDeviceEnable = true;
                            }
                        }
                        // Refresh is enabled again only after this last stage, so a refresh cannot
                        // start while pages are still being built.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IsRefreshEnable = true;
                        }));
                    });
                    informationThread.Name = "informationThread";
                    informationThread.Start();
                }
            });
            loadMediaThread.Name = "LoadMediaThread";
            loadMediaThread.Start();
        }

        /// <summary>
        /// Sets a page's transfer button visibility. The free program hides both the to-device and
        /// the to-iTunes buttons. Otherwise to-iTunes is hidden when iTunes is not loaded and left
        /// as it was when it is, and to-device is shown.
        /// </summary>
        private void SetToiTunesDeviceBtnStatus(DataBaseViewModel dataBaseVm)
        {
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                dataBaseVm.ToDeviceVisiable = Visibility.Collapsed;
                dataBaseVm.IsToItunesVisiable = Visibility.Collapsed;
                return;
            }
            bool isLoadediTunes = MainViewManager.getInstence().IsLoadediTunes;
            if (!isLoadediTunes)
            {
                dataBaseVm.IsToItunesVisiable = Visibility.Collapsed;
            }
            dataBaseVm.ToDeviceVisiable = Visibility.Visible;
        }

        /// <summary>
        /// Enables sending to another device once enough devices are ready, meaning none of their
        /// menu buttons is disabled. With one other device, both are enabled if that device is
        /// ready. With several, the ready ones are counted plus this one, and two or more enable
        /// all of them. For example, three others with one ready give 2. The main window's button
        /// is then updated, and an exception there is only logged.
        /// </summary>
        private void CheckToDeviceButtonStatus()
        {
            string serialNumber = "";
            if (this.iPod != null)
            {
                serialNumber = this.iPod.DeviceInfo.SerialNumber;
            }
            List<IPod> otherDevices = null;
            if (!string.IsNullOrEmpty(serialNumber))
            {
                otherDevices = CIPodManager.getInstence().GetOthersCIPod(serialNumber);
                if (otherDevices == null || otherDevices.Count == 0)
                {
                    LogMessager.WriteInfo("Only to find a device connection.");
                }
                else
                {
                    LogMessager.WriteInfo(string.Format("Connection {0} devices", otherDevices.Count + 1));
                    MainViewManager viewManager = MainViewManager.getInstence();
                    if (otherDevices.Count == 1)
                    {
                        DeviceManageViewModel otherDeviceVM = viewManager.GetDeviceViewModel(otherDevices[0]);
                        if (otherDeviceVM != null)
                        {
                            int disabledCount = otherDeviceVM.AllMenuItemsList.Count(a => !a.IsBtnEnabled);
                            if (disabledCount == 0)
                            {
                                otherDeviceVM.IsEnabledToDevice = true;
                                IsEnabledToDevice = true;
                            }
                        }
                    }
                    else if (otherDevices.Count > 1)
                    {
                        List<DeviceManageViewModel> readyDeviceVMs = new List<DeviceManageViewModel>();
                        foreach (var device in otherDevices)
                        {
                            DeviceManageViewModel deviceVM = viewManager.GetDeviceViewModel(device);
                            if (deviceVM != null)
                            {
                                int disabledCount = deviceVM.AllMenuItemsList.Count(a => !a.IsBtnEnabled);
                                if (disabledCount == 0)
                                {
                                    readyDeviceVMs.Add(deviceVM);
                                }
                            }
                        }
                        int readyCount = readyDeviceVMs.Count + 1;
                        if (readyCount >= 2)
                        {
                            IsEnabledToDevice = true;
                            foreach (var deviceVM in readyDeviceVMs)
                            {
                                deviceVM.IsEnabledToDevice = true;
                            }
                        }
                        readyDeviceVMs.Clear();
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("Curr Connection Device Is Error.");
            }
            MainViewManager manager = MainViewManager.getInstence();
            try
            {
                manager.MainWindowVM.SetToDevictButtonStatus();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Set to device Button Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Adds a segment for a set of tracks, with their count and the sum of their byte sizes.
        /// The track set is a deferred query, so each Count or Sum call filters the tracks again.
        /// Null or empty sets give a zero segment, which ChooseCapacityRectWidth hides.
        /// </summary>
        private void CreateDiskSpaceInfo(string verifyName, string categoryName, string resourceName, IEnumerable<Track> TrackList)
        {
            DiskSpaceIndecatorViewModel trackCapacity = new DiskSpaceIndecatorViewModel();
            trackCapacity.VerifyName = verifyName;
            trackCapacity.ResourceName = resourceName;
            trackCapacity.UsageCategoryName = categoryName;
            if (TrackList != null && TrackList.Count() > 0)
            {
                trackCapacity.ItemCount = TrackList.Count();
                trackCapacity.PhysicalSize = TrackList.Sum(p => p.FileSize.ByteCount);
            }
            else
            {
                trackCapacity.ItemCount = 0;
                trackCapacity.PhysicalSize = 0;
            }
            ChooseCapacityRectWidth(trackCapacity);
            ChooseCapacityColorRect(trackCapacity);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DiskSpaceUsageList.Add(trackCapacity);
            }));
        }

        /// <summary>
        /// Adds a segment from a known size and count. Books, apps, photos and voice memos use it
        /// because their sizes come from menu items or device info rather than tracks.
        /// </summary>
        private void CreateDiskSpaceInfo(string verifyName, string categoryName, string resourceName, long physicalSize, int itemCount)
        {
            DiskSpaceIndecatorViewModel trackCapacity = new DiskSpaceIndecatorViewModel();
            trackCapacity.VerifyName = verifyName;
            trackCapacity.UsageCategoryName = categoryName;
            trackCapacity.ResourceName = resourceName;
            trackCapacity.ItemCount = itemCount;
            trackCapacity.PhysicalSize = physicalSize;
            ChooseCapacityRectWidth(trackCapacity);
            ChooseCapacityColorRect(trackCapacity);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DiskSpaceUsageList.Add(trackCapacity);
            }));
        }

        /// <summary>
        /// Builds every photo page and the photo segment. All pages share one PhotoManager. The
        /// size and count of camera roll, photo stream, photo library and photo video are added
        /// together for the Photo segment. Shared and own album counts come from the PhotoManager.
        /// The Bursts entry is removed from the menu when it has no items. Time-lapse, panorama and
        /// slow-motion pages are cached but not added to the totals.
        /// </summary>
        private void ComputePhotoInfo()
        {
            long photoSize = 0;
            int photoCount = 0;
            string serialNumber = iPod.DeviceInfo.SerialNumber;
            CachePageModel cachePage = FindCachePage(serialNumber);
            PhotoManager photoManager = new PhotoManager();
            LogMessager.WriteInfo("-------------------Start Compute PhotoInfo----------------------------");

            MenuItemModel cameraRollItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.CameraRoll);
            if (cameraRollItem != null)
            {
                PhotoViewModel cameraRollVM = new PhotoViewModel(iPod, photoManager, cameraRollItem);
                if (cameraRollVM.PhotosInAlbum.Count == 0)
                {
                    cameraRollVM.IsHasData = Visibility.Visible;
                }
                else
                {
                    cameraRollVM.IsHasData = Visibility.Collapsed;
                }
                cameraRollVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                cameraRollVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.CameraRoll.ToString(), cameraRollVM);
                photoSize += cameraRollItem.FileSize;
                photoCount += cameraRollItem.CountNumber;
            }

            MenuItemModel photoStreamItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.PhotoStream);
            if (photoStreamItem != null)
            {
                PhotoViewModel photoStreamVM = new PhotoViewModel(iPod, photoManager, photoStreamItem);
                if (photoStreamVM.PhotosInAlbum.Count == 0)
                {
                    photoStreamVM.IsHasData = Visibility.Visible;
                }
                else
                {
                    photoStreamVM.IsHasData = Visibility.Collapsed;
                }
                photoStreamVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                photoStreamVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.PhotoStream.ToString(), photoStreamVM);
                photoSize += photoStreamItem.FileSize;
                photoCount += photoStreamItem.CountNumber;
            }

            MenuItemModel photoLibraryItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.PhotoLibrary);
            if (photoLibraryItem != null)
            {
                PhotoViewModel photoLibraryVM = new PhotoViewModel(iPod, photoManager, photoLibraryItem);
                if (photoLibraryVM.PhotosInAlbum.Count == 0)
                {
                    photoLibraryVM.IsHasData = Visibility.Visible;
                }
                else
                {
                    photoLibraryVM.IsHasData = Visibility.Collapsed;
                }
                photoLibraryVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                photoLibraryVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.PhotoLibrary.ToString(), photoLibraryVM);
                photoSize += photoLibraryItem.FileSize;
                photoCount += photoLibraryItem.CountNumber;
            }

            MenuItemModel photoVideoItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.PhotoVideo);
            if (photoVideoItem != null)
            {
                PhotoViewModel photoVideoVM = new PhotoViewModel(iPod, photoManager, photoVideoItem);
                if (photoVideoVM.PhotosInAlbum.Count == 0)
                {
                    photoVideoVM.IsHasData = Visibility.Visible;
                }
                else
                {
                    photoVideoVM.IsHasData = Visibility.Collapsed;
                }
                photoVideoVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                photoVideoVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.PhotoVideo.ToString(), photoVideoVM);
                photoSize += photoVideoItem.FileSize;
                photoCount += photoVideoItem.CountNumber;
            }

            MenuItemModel photoShareItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.PhotoShare);
            if (photoShareItem != null)
            {
                // The shared album count is copied to the menu item before its page is created.
                photoShareItem.CountNumber = photoManager.ShareAlbumCount;
                PhotoAlbumViewModel photoShareVM = new PhotoAlbumViewModel(iPod, photoManager, photoShareItem, AlbumTypeEnum.PhotoShare);
                photoShareVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                photoShareVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.PhotoShare.ToString(), photoShareVM);
                photoShareItem.IsBtnEnabled = true;
            }

            MenuItemModel myAlbumsItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.MyAlbums);
            if (myAlbumsItem != null)
            {
                myAlbumsItem.CountNumber = photoManager.MyAlbumCount;
                PhotoAlbumViewModel myAlbumsVM = new PhotoAlbumViewModel(iPod, photoManager, myAlbumsItem, AlbumTypeEnum.MyAlbum);
                myAlbumsVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                myAlbumsVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.MyAlbums.ToString(), myAlbumsVM);
                myAlbumsItem.IsBtnEnabled = true;
            }

            MenuItemModel burstsItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.PhotoBursts);
            if (burstsItem != null)
            {
                PhotoAlbumViewModel burstsVM = new PhotoAlbumViewModel(iPod, photoManager, burstsItem, AlbumTypeEnum.Bursts);
                burstsVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                burstsVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.PhotoBursts.ToString(), burstsVM);
                // Removing Bursts from the master list also removes it from later category
                // lookups, but not from row collections that were already filled.
                if (burstsItem.CountNumber < 1)
                {
                    _allMenuItemsList.Remove(burstsItem);
                }
            }

            MenuItemModel timeLapseItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.PhotoTimeLapse);
            if (timeLapseItem != null)
            {
                PhotoViewModel timeLapseVM = new PhotoViewModel(iPod, photoManager, timeLapseItem);
                // These photo pages test photosList instead of PhotosInAlbum to decide whether to
                // show the empty placeholder.
                if (timeLapseVM.photosList.Count == 0)
                {
                    timeLapseVM.IsHasData = Visibility.Visible;
                }
                else
                {
                    timeLapseVM.IsHasData = Visibility.Collapsed;
                }
                timeLapseVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                timeLapseVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.PhotoTimeLapse.ToString(), timeLapseVM);
            }

            MenuItemModel panoramasItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.Panoramas);
            if (panoramasItem != null)
            {
                PhotoViewModel panoramasVM = new PhotoViewModel(iPod, photoManager, panoramasItem);
                if (panoramasVM.photosList.Count == 0)
                {
                    panoramasVM.IsHasData = Visibility.Visible;
                }
                else
                {
                    panoramasVM.IsHasData = Visibility.Collapsed;
                }
                panoramasVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                panoramasVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.Panoramas.ToString(), panoramasVM);
            }

            MenuItemModel slowMovieItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.SlowMovie);
            if (slowMovieItem != null)
            {
                PhotoViewModel slowMovieVM = new PhotoViewModel(iPod, photoManager, slowMovieItem);
                if (slowMovieVM.photosList.Count == 0)
                {
                    slowMovieVM.IsHasData = Visibility.Visible;
                }
                else
                {
                    slowMovieVM.IsHasData = Visibility.Collapsed;
                }
                slowMovieVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                slowMovieVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.SlowMovie.ToString(), slowMovieVM);
            }

            // The Photos parent entry is enabled once all photo pages are cached.
            UpdateMenuState(-1, MenuItemCategory.Photos);
            string categoryName = LanguageResManager.GetResourceValue("DeviceView_id_6");
            CreateDiskSpaceInfo("Photo", categoryName, "DeviceView_id_6", photoSize, photoCount);
        }

        /// <summary>
        /// Caches the voice memo page under the cache page for the menu item's serial number and
        /// adds its segment from the item's size and count. A device without the entry still gets a
        /// zero VoiceMemo segment.
        /// </summary>
        private void ComputeRecordingsInfo()
        {
            string categoryName = LanguageResManager.GetResourceValue("DeviceView_id_10");
            MenuItemModel voiceMemoItem = _allMenuItemsList.Find(a => a.ItemCategory == MenuItemCategory.VoiceMemos);
            if (voiceMemoItem != null)
            {
                CachePageModel cachePage = FindCachePage(voiceMemoItem.SerialNo);
                VoiceMemosViewModel voiceMemosVM = new VoiceMemosViewModel(iPod, voiceMemoItem);
                SetToiTunesDeviceBtnStatus(voiceMemosVM);
                voiceMemosVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                voiceMemosVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                cachePage.SetPageViewModel(MenuItemCategory.VoiceMemos.ToString(), voiceMemosVM);
                voiceMemoItem.IsBtnEnabled = true;
                CreateDiskSpaceInfo("VoiceMemo", categoryName, "DeviceView_id_10", voiceMemoItem.FileSize, voiceMemoItem.CountNumber);
            }
            else
            {
                CreateDiskSpaceInfo("VoiceMemo", categoryName, "DeviceView_id_10", 0, 0);
            }
        }

        /// <summary>
        /// Walks a device directory recursively and adds file sizes and counts into the ref
        /// arguments, so the totals build up across calls. Folders whose names start with a dot are
        /// skipped. An empty or null listing adds nothing.
        /// </summary>
        private void GetDeviceFiles(string filePath, ref long fileSize, ref int fileCount)
        {
            IPhone device = iPod.iPhoneObject;
            List<IPhoneFileInfo> items = device.GetItemsInDirectory(filePath, DirectoryItems.All);
            if (items != null && items.Count > 0)
            {
                var files = items.FindAll(p => p.Type != FileType.Folder);
                if (files != null && files.Count > 0)
                {
                    fileSize = fileSize + files.Select(item => item.Size).Sum();
                    fileCount = fileCount + files.Count;
                }
                var folders = items.FindAll(p => p.Type == FileType.Folder);
                if (folders != null && folders.Count > 0)
                {
                    foreach (var folder in folders)
                    {
                        if (!folder.Name.StartsWith("."))
                        {
                            GetDeviceFiles(folder.Path, ref fileSize, ref fileCount);
                        }
                    }
                }
            }
        }
        #endregion

        #region page switch
        /// <summary>
        /// Returns to the device overview and asks the view to reload its area animation.
        /// </summary>
        public void BackDeviceViewRefreshContent()
        {
            LeafContentView_BackToManagementEvent();
            if (deviceView != null)
            {
                deviceView._isRefresh = true;
                deviceView.LoadAreaAnimation();
            }
        }

        /// <summary>
        /// Show the content page of the selected menu item.
        /// </summary>
        /// <param name="menuItem"></param>
        public void SwitchViewControl(MenuItemModel menuItem)
        {
            DataBaseViewModel pageVM = null;
            CachePageModel cachePage = FindCachePage(menuItem.SerialNo);
            if (cachePage == null)
            {
                cachePage = new CachePageModel();
                cachePage.SerialNo = menuItem.SerialNo;
                if (CachePageList == null || CachePageList.Count == 0)
                {
                    cachePage.PageNum = 0;
                }
                else
                {
                    cachePage.PageNum = cachePage.PageNum + 1;
                }
                CachePageList.Add(cachePage);
            }
            // Items without a serial number, or whose device is no longer connected, open nothing.
            if (string.IsNullOrEmpty(menuItem.SerialNo))
            {
                return;
            }
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(menuItem.SerialNo);
            if (ipod == null)
            {
                return;
            }
            MenuItemCategory category = menuItem.ItemCategory;
            pageVM = cachePage.GetPageViewModel(category.ToString());
            bool isShowPage = true;
            if (pageVM == null)
            {
                switch (category)
                {
                    // Pages created here subscribe to the back and menu toggle events, the same
                    // way the pages built by the loader do.
                    case MenuItemCategory.Apps:
                        ApplicationViewModel appVM = new ApplicationViewModel(ipod, menuItem);
                        appVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        appVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = appVM;
                        break;
                    case MenuItemCategory.iBooks:
                        IBookViewModel bookVM = new IBookViewModel(ipod, menuItem);
                        bookVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        bookVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = bookVM;
                        break;
                    case MenuItemCategory.Playlists:
                        PlaylistViewModel playlistVM = new PlaylistViewModel(ipod, menuItem);
                        playlistVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        playlistVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = playlistVM;
                        break;
                    case MenuItemCategory.Bookmarks:
                        BookmarkViewModel bookmarkVM = new BookmarkViewModel(ipod, menuItem);
                        bookmarkVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        bookmarkVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = bookmarkVM;
                        break;
                    case MenuItemCategory.Notes:
                        NoteViewModel noteVM = new NoteViewModel(ipod, menuItem);
                        noteVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        noteVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = noteVM;
                        break;
                    case MenuItemCategory.Contacts:
                        ContactViewModel contactVM = new ContactViewModel(ipod, menuItem);
                        contactVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        contactVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = contactVM;
                        break;
                    case MenuItemCategory.Calendar:
                        CalendarViewModel calendarVM = new CalendarViewModel(ipod, menuItem);
                        calendarVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        calendarVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = calendarVM;
                        break;
                    case MenuItemCategory.Podcasts:
                    case MenuItemCategory.iTunesU:
                    case MenuItemCategory.Music:
                    case MenuItemCategory.RingTones:
                    case MenuItemCategory.AudioBooks:
                    case MenuItemCategory.Movies:
                    case MenuItemCategory.TVShows:
                    case MenuItemCategory.MusicVideos:
                        MediaViewModel mediaVM = new MediaViewModel(ipod, menuItem);
                        mediaVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        mediaVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        // Media pages load their tracks before being shown, because
                        // LoadViewModelData is called on them afterwards.
                        mediaVM.InitMediaData(category);
                        pageVM = mediaVM;
                        break;
                    case MenuItemCategory.VoiceMemos:
                        VoiceMemosViewModel voiceMemosVM = new VoiceMemosViewModel(ipod, menuItem);
                        voiceMemosVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        voiceMemosVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = voiceMemosVM;
                        break;
                    case MenuItemCategory.Backups:
                        Backup.BackupViewModel backupVM = new Backup.BackupViewModel(ipod, menuItem);
                        backupVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        backupVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = backupVM;
                        break;
                    case MenuItemCategory.iCloud:
                        Backup.BackupViewModel iCloudVM = new Backup.BackupViewModel(ipod, menuItem, true);
                        iCloudVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        iCloudVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = iCloudVM;
                        break;
                    case MenuItemCategory.Message:
                        MessageViewModel messageVM = new MessageViewModel(ipod, menuItem);
                        messageVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        messageVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = messageVM;
                        break;
                    case MenuItemCategory.VoiceMail:
                        VoicemailViewModel voiceMailVM = new VoicemailViewModel(ipod, menuItem);
                        voiceMailVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        voiceMailVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = voiceMailVM;
                        break;
                    case MenuItemCategory.SafariHistory:
                        SafariHistoryViewModel safariHistoryVM = new SafariHistoryViewModel(ipod, menuItem);
                        safariHistoryVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        safariHistoryVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = safariHistoryVM;
                        break;
                    case MenuItemCategory.System:
                        SystemViewModel systemVM = new SystemViewModel(ipod, menuItem, false);
                        systemVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        systemVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = systemVM;
                        break;
                    case MenuItemCategory.JailbreakSystem:
                        SystemViewModel jailbreakSystemVM = new SystemViewModel(ipod, menuItem, true);
                        jailbreakSystemVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        jailbreakSystemVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = jailbreakSystemVM;
                        break;
                    case MenuItemCategory.UserStorage:
                        SystemViewModel userStorageVM = new SystemViewModel(ipod, menuItem);
                        userStorageVM.BackToManagementEvent += LeafContentView_BackToManagementEvent;
                        userStorageVM.LeafContentSwitchMenuVisibilityEvent += LeafContentView_LeafContentSwitchMenuVisibilityEvent;
                        pageVM = userStorageVM;
                        break;
                    // Action entries never reach SetPageViewModel, so they are never cached and
                    // run again each time they are chosen.
                    case MenuItemCategory.Reboot:
                        bool isReboot = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Tools_Msg_id_1"), ButtonType.YesNO);
                        if (isReboot)
                        {
                            RebootDevice();
                        }
                        isShowPage = false;
                        break;
                    case MenuItemCategory.ShutDown:
                        bool isShutDown = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Tools_Msg_id_2"), ButtonType.YesNO);
                        if (isShutDown)
                        {
                            ShutDownDevice();
                        }
                        isShowPage = false;
                        break;
                    case MenuItemCategory.CrashLogs:
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                CrashLogWindow crashLogWindow = new CrashLogWindow();
                                CrashLogViewModel crashLogVM = new CrashLogViewModel(ipod, menuItem);
                                crashLogWindow.Tag = ipod.DeviceInfo.SerialNumber;
                                crashLogWindow.DataContext = crashLogVM;
                                MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                                if (mainWindow != null)
                                {
                                    crashLogWindow.Owner = mainWindow;
                                }
                                crashLogWindow.ShowInTaskbar = false;
                                // Set before the window is shown so drag export can find the crash
                                // log window.
                                IsCrashLogOpened = true;
                                crashLogWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                // Shown modeless with Show, so the main window stays usable while
                                // crash logs are open.
                                crashLogWindow.Show();
                            }));
                        }
                        isShowPage = false;
                        break;
                    case MenuItemCategory.iTunesOpenAutomaticlly:
                        isShowPage = false;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // A reused page takes its name from the current language, in case it changed since
                // the page was cached.
                string itemName = LanguageResManager.GetResourceValue(menuItem.ResourceName);
                pageVM.ItemName = itemName;
                pageVM.IsUnfoldMenuBtn = false;
            }

            if (pageVM != null && pageVM.switchButton != null)
            {
                // The page's switch button is reset to unchecked each time the page is opened.
                pageVM.switchButton.IsChecked = false;
            }
            if (isShowPage)
            {
                if (menuItem.IcloudVisibiliy == Visibility.Visible)
                {
                    ToolsHelperView.OpeniCloudWindow();
                    return;
                }
                // The page is cached before LoadViewModelData runs and before it becomes
                // CurrentVM. Setting CurrentVM last updates the search box for the new page.
                if (pageVM != null)
                {
                    DeviceManageViewVisiable = Visibility.Collapsed;
                    LeafContentViewVisiable = Visibility.Visible;
                    cachePage.SetPageViewModel(category.ToString(), pageVM);
                    pageVM.LoadViewModelData();
                    CurrentVM = pageVM;
                    CurrentDataControlVM = pageVM;
                }
            }
        }

        /// <summary>
        /// A true argument toggles the page menu open or closed. A false argument only closes it
        /// when it is open.
        /// </summary>
        private void LeafContentView_LeafContentSwitchMenuVisibilityEvent(bool isCommand)
        {
            if (isCommand)
            {
                if (ContentMenuItemsVisiable == Visibility.Collapsed)
                {
                    ContentMenuItemsVisiable = Visibility.Visible;
                }
                else
                {
                    ContentMenuItemsVisiable = Visibility.Collapsed;
                }
            }
            else if (ContentMenuItemsVisiable == Visibility.Visible)
            {
                ContentMenuItemsVisiable = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hides the search box on the main window and gives it focus. It then shows the overview
        /// in place of the page and clears CurrentVM. CurrentDataControlVM is left pointing at the
        /// last page.
        /// </summary>
        public void LeafContentView_BackToManagementEvent()
        {
            var mainVM = MainViewManager.getInstence().MainWindowVM;
            if (mainVM != null)
            {
                ChildSreach = Visibility.Collapsed;
                mainVM.SearchVisible = ChildSreach;
                mainVM.IsFocus = true;
            }
            DeviceManageViewVisiable = Visibility.Visible;
            LeafContentViewVisiable = Visibility.Collapsed;
            CurrentVM = null;
            GC.Collect();
        }

        /// <summary>
        /// Returns the cache page for a serial number and creates and adds one when none exists. An
        /// empty or null serial number never creates one, so the result can be null. The first
        /// entry gets PageNum 0.
        /// </summary>
        private CachePageModel FindCachePage(string serialNo)
        {
            CachePageModel cachePage = CachePageList.Find(c => c.SerialNo == serialNo);
            if (cachePage == null && !string.IsNullOrEmpty(serialNo))
            {
                cachePage = new CachePageModel();
                cachePage.SerialNo = serialNo;
                if (CachePageList == null || CachePageList.Count == 0)
                {
                    cachePage.PageNum = 0;
                }
                else
                {
                    cachePage.PageNum = cachePage.PageNum + 1;
                }
                CachePageList.Add(cachePage);
            }
            return cachePage;
        }

        /// <summary>
        /// Empties the page dictionary of that serial number's cache entry but keeps the entry
        /// itself in CachePageList.
        /// </summary>
        public void RemoveCachePage(string serialNo)
        {
            if (string.IsNullOrEmpty(serialNo))
            {
                return;
            }
            CachePageModel cachePage = CachePageList.Find(c => c.SerialNo == serialNo);
            if (cachePage != null)
            {
                cachePage.CleanCachePageDict();
            }
        }

        /// <summary>
        /// Builds a settings view model for iOS or non-iOS. The ringtone option is made visible
        /// only when the device supports ringtones.
        /// </summary>
        public SettingViewModel GetSettingViewModel()
        {
            SettingViewModel settingVM = new SettingViewModel(iPod.DeviceInfo.IsIosDevice);
            if (iPod.DeviceInfo.IsSupportRingtone)
            {
                settingVM.IsSupportRingtone = Visibility.Visible;
            }
            return settingVM;
        }
        #endregion
    }
}
