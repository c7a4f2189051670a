/*
 * Presents the apps installed on one connected device and runs every app operation the page
 * offers: listing, refreshing, searching, deleting, installing from files, exporting to the PC or
 * to iTunes as .ipa files, and moving apps to a second device. Construction parses the device's
 * app list at once into item view models, and LoadAppDetailData later fills in icons, sizes and
 * versions. Each export compresses an app on the device, copies the archive from
 * /ApplicationArchives to a local .ipa and then removes the device copy, reporting progress
 * through the SingleTransfer singleton. Long operations run on worker threads, and every change to
 * the bound collection or to WPF objects is marshalled through the application Dispatcher. Backup
 * and restore between devices are chained through DeviceBackUp events and the isBackupDevcie flag.
 */
using CalrivioLib.Parsers.Application;
using CalrivioPodLib;
using CalrivioPodLib.Applications;
using CalrivioPodLib.ConfigerPlists;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Backup;
using CalrivioPodLib.Transfer.ResultData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.ViewModel.iTunesViewModel;
using TransferUI.ViewModel.WindowViewModel;
using RegisterInfo = ToolsHelper.RegisterInfo;
using CommoniTunes = TransferUI.Utilities.CommoniTunes;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// Derives from DataBaseViewModel and relies on its members menuItemModel, ItemName, IsHasData,
    /// IsDragExport, DragExportFolderPath, SearchString and StatisticalDatas. The overrides in this
    /// class let the shared export-all and search code drive the app page in the same way as other
    /// categories.
    /// </summary>
    public class ApplicationViewModel : DataBaseViewModel
    {
        #region public member
        /// <summary>
        /// The instance of the model class
        /// </summary>
        public AppManager appManager;
        /// <summary>
        /// The source device for every operation. Only InitAppData, GetAppFilter and
        /// ApplicationBetweenDevice check it for null; the other methods dereference it directly.
        /// </summary>
        public IPod _ipod;
        /// <summary>
        /// Delegate of the switch method of TabContol control 
        /// </summary>
        public delegate void BackToManagementHandle();
        /// <summary>
        /// Raised only by BackToDeviceManageViewMethod, and only when it has at least one
        /// subscriber.
        /// </summary>
        public event BackToManagementHandle BackToManagementEvent;

        /// <summary>
        /// The handler receives true only when the command parameter was the exact string "true";
        /// any other parameter is passed as false.
        /// </summary>
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        #endregion

        #region private member
        /// <summary>
        /// Holds the source device's serial number once InitAppData has run. GetAppConfigInfo uses
        /// it to look the device up again in CIPodManager.
        /// </summary>
        private string _identify = "";
        private System.Timers.Timer timer = new System.Timers.Timer();
        private int loadingCount = 1;
        /// <summary>
        /// Set to false by the constructor and to true by a refresh. LoadAppDetailData passes it to
        /// LoadDeviceApps, so only a refresh asks for the name-loading variant.
        /// </summary>
        private bool _isLoadName;
        #endregion


        #region The sycn property for ItemEntity - AppModel class
        /// <summary>
        /// These three archive types and the three flags below are overwritten from the device's
        /// AppConfigPlist by GetAppConfigInfo. When reading that plist throws, they fall back to
        /// Full and true.
        /// </summary>
        public IPhoneConnector.ArchiveTypeEnum ExportToiTunesType;
        public IPhoneConnector.ArchiveTypeEnum ExportToPCType;
        public IPhoneConnector.ArchiveTypeEnum ExportToDeviceType;
        public bool IsLoadDate;
        /// <summary>
        /// Defaults to true until GetAppConfigInfo replaces it with the device's configured value.
        /// </summary>
        public bool IsImportJustData = true;
        /// <summary>
        /// true then will upgrade apps when device have a app which is more new or it is reverse 
        /// </summary>
        public bool IsUpgrade = true;
        /// <summary>
        /// Defaults to false, but the exception fallback in GetAppConfigInfo sets it to true. Its
        /// value after construction therefore depends on whether the config plist could be read.
        /// </summary>
        public bool IsDowngrade;

        /// <summary>
        /// One loading window shared by refresh, delete and search. Each of those overwrites the
        /// field before calling ShowDialog, and the worker thread started from the window's
        /// LoadDataEvent closes it through the Dispatcher.
        /// </summary>
        private LoadingWindow _loadWin;
        #endregion

        #region ToDevice Propertys
        /// <summary>
        /// Manager the transfer apps,devicebackup object
        /// </summary>
        private DeviceBackUp deviceBackup;
        /// <summary>
        /// Wether this called is RestoreDevice,false is RestoreDevice,true is backuptodevice
        /// </summary>
        private bool isBackupDevcie;
        /// <summary>
        /// Set by ChooseTargetDevice to the device picked in the dialog. ApplicationBetweenDevice
        /// returns when it is null, and db_ProgressCompleteEvent reads its serial hash to locate
        /// the target's local backup folder.
        /// </summary>
        private IPod targetiPod;
        /// <summary>
        /// used to verify if apps are exist
        /// </summary>
        private List<string> verifyKeys = new List<string>();

        /// <summary>
        /// Rebuilt on each ApplicationBetweenDevice call. It holds the selected apps whose AppKey
        /// also appears in the target's app list, while tarDeviceNotExistApps holds the rest. Only
        /// this list is handed to the transfer window.
        /// </summary>
        private List<ApplicationItemViewModel> verifyItems;

        /// <summary>
        /// the apps where is  not in target device,these apps need to be installed first 
        /// </summary> 
        private List<ApplicationItemViewModel> tarDeviceNotExistApps;
        /// <summary>
        /// A snapshot of the target device's ApplicationCollection taken by ChooseTargetDevice.
        /// While it is null, ApplicationBetweenDevice puts no app in either list.
        /// </summary>
        private List<ApplicationItemViewModel> appTargetVMItems;
        #endregion

        #region Import && Export 
        private bool _isSearch;
        public bool IsSearch
        {
            get { return _isSearch; }
            set { _isSearch = value; }
        }

        /// <summary>
        /// Written by every export loop just before an app is compressed, so
        /// ApplicationTransSingleValueEvent can put the current app's name into its progress text.
        /// </summary>
        private string _currName = "";
        public string CurrName
        {
            get { return _currName; }
            set { _currName = value; }
        }

        /// <summary>
        /// The Configuration of the application trasfered charactistics.
        /// </summary>
        private ApplicationManager applicationManager = new ApplicationManager();
        /// <summary>
        /// Mark weather is Drop to import files
        /// </summary>
        private bool _isDropImport;
        /// <summary>
        /// When true, InstallApplication takes its files from DropFilePathes instead of opening a
        /// file dialog. It is reset to false after the import window closes or when no file was
        /// given.
        /// </summary>
        public bool IsDropImport
        {
            get { return _isDropImport; }
            set { _isDropImport = value; }
        }

        /// <summary>
        /// Paths supplied by a drag-and-drop import. InstallApplication clears them after a drop
        /// import completes.
        /// </summary>
        private string[] _dropFilePathes;
        public string[] DropFilePathes
        {
            get { return _dropFilePathes; }
            set { _dropFilePathes = value; }
        }
        /// <summary>
        /// Read once at construction and formatted into the localized notice shown for devices on
        /// iOS 8.3 or later.
        /// </summary>
        private string productName = ToolsHelperView.GetProductName();

        /// <summary>
        /// The full, unfiltered app list from the device, which starts as an empty list rather than
        /// null. Search filters this list into ApplicationCollection, so after a search the two can
        /// differ in size. StatisticalAppData and CheckIsSearch depend on that difference.
        /// </summary>
        private List<ApplicationEntry> _appEntryList = new List<ApplicationEntry>();
        public List<ApplicationEntry> AppEntryList
        {
            get { return _appEntryList; }
            set { _appEntryList = value; }
        }

        #endregion

        #region Data Load
        /// <summary>
        /// Reset to false when a refresh begins and set to true after LoadAppDetailData has merged
        /// the detailed entries.
        /// </summary>
        private bool isLoadData;

        #endregion

        #region progress percent
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        private double _progressWidth;
        public double ProgressWidth
        {
            get { return _progressWidth; }
            set
            {
                _progressWidth = value;
                this.OnPropertyChanged("ProgressWidth");
            }
        }
        #endregion

        #region Binding
        /// <summary>
        /// Set by BackupDevice to the freshly created local backup folder and later handed to
        /// applicationManager in db_ProgressCompleteEvent.
        /// </summary>
        private string backupDevicePath = "";
        private uint _refreshTimer = 2000;
        public uint RefreshTimer
        {
            get { return _refreshTimer; }
            set { _refreshTimer = value; }
        }
        /// <summary>
        /// Bound to the app grid. Every add, remove and clear made from a worker thread goes
        /// through Dispatcher.Invoke, because an ObservableCollection bound to WPF controls must be
        /// changed on the UI thread.
        /// </summary>
        private ObservableCollection<ApplicationItemViewModel> _applicationCollection = new ObservableCollection<ApplicationItemViewModel>();
        /// <summary>
        /// Gets and sets the ApplicationCollection of the FileGridView Control.
        /// </summary>
        public ObservableCollection<ApplicationItemViewModel> ApplicationCollection
        {
            get
            {
                return _applicationCollection; 
            }
            set
            {
                // Assigning the same instance again raises no notification; only a different
                // collection reaches OnPropertyChanged.
                if (_applicationCollection == value)
                {
                    return;
                }
                _applicationCollection = value;
                OnPropertyChanged("ApplicationCollection");
            }
        }

        private string _columnsName;
        public string ColumnsName
        {
            get { return _columnsName; }
            set
            {
                _columnsName = value;
                this.OnPropertyChanged("ColumnsName");
            }
        }

        private string _columnsTwoName;
        public string ColumnsTwoName
        {
            get { return _columnsTwoName; }
            set
            {
                _columnsTwoName = value;
                this.OnPropertyChanged("ColumnsTwoName");
            }
        }        

        private string _statu;
        public string Status
        {
            get { return _statu; }
            set
            {
                _statu = value;
                this.OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Set, together with Status, by ApplicationManager_AppProgressMessageEvent.
        /// </summary>
        private int _percentComplete;
        public int PercentComplete
        {
            get { return _percentComplete; }
            set
            {
                _percentComplete = value;
                this.OnPropertyChanged("PercentComplete");
            }
        }

        /// <summary>
        /// Starts true. It is cleared while an export or import runs so that no new drop begins,
        /// and each exit path of those operations sets it back to true.
        /// </summary>
        private bool _isAllowDrop=true;
        public bool IsAllowDrop
        {
            get { return _isAllowDrop; }
            set
            {
                _isAllowDrop = value;
                this.OnPropertyChanged("IsAllowDrop");
            }
        }

        ICommand _backToDeviceManageViewCommand;
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                // A new RelayCommand is built on every read and no CanExecute delegate is given.
                // The setter's backing field is not consulted by the getter.
                return new RelayCommand(param => this.BackToDeviceManageViewMethod(), null);
            }
            set
            {
                _backToDeviceManageViewCommand = value;
            }
        }

        ICommand _leafContentMenuItemsVisiableCommand;
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                // The command parameter is cast to string, so a non-string parameter throws
                // InvalidCastException before LeafContentMenuItemSwitchMethod runs.
                return new RelayCommand(param => this.LeafContentMenuItemSwitchMethod((string)param), null);
            }
            set
            {
                _leafContentMenuItemsVisiableCommand = value;
            }
        }

        ICommand _backupAppCommand;
        public ICommand BackUpAppCommand
        {
            get
            {
                // CanExecute is tied to HasSelectedItem, so the export-to-PC button is enabled
                // only while at least one row is selected.
                return new RelayCommand(param => this.ExportSelectedItemsToPC(),
                    (param => this.HasSelectedItem()));
            }
            set
            {
                _backupAppCommand = value;
                OnPropertyChanged("BackUpAppCommand");
            }
        }

        ICommand _appToiTunesCommand;
        public ICommand AppToiTunesCommand
        {
            get
            {
                return new RelayCommand(param => this.AppicationToiTunes(), param => this.HasSelectedItem());
            }
            set
            {
                _appToiTunesCommand = value;
            }
        }

        ICommand _refreshAppCommand;
        public ICommand RefreshAppCommand
        {
            get
            {
                return new RelayCommand(param => this.RefreshApplication(),null);
            }
            set
            {
                _refreshAppCommand = value;
            }
        }

        ICommand _installAppCommand;
        public ICommand InstallAppCommand
        {
            get
            {
                return new RelayCommand(param => this.InstallApplication(),null);
            }
            set
            {
                _installAppCommand = value;
            }
        }

        ICommand _deleteAppCommand;
        public ICommand DeleteAppCommand
        {
            get
            {
                return new RelayCommand(param => this.DeleteApplication(), (param => this.HasSelectedItem()));
            }
            set
            {
                _deleteAppCommand = value;
            }
        }

        ICommand _appBetweenDevcieCommand;
        public ICommand AppBetweenDeviceCommand
        {
            get
            {
                // Enabled only when CanExportBetweenDevice finds a selected app and more than one
                // connected device.
                return new RelayCommand(param => this.ApplicationBetweenDevice(), param => this.CanExportBetweenDevice());
            }

            set
            {
                _appBetweenDevcieCommand = value;
            }
        }


        /// <summary>
        /// Verify whether we can transfer all seleted videos to other device.        
        /// </summary>
        /// <returns></returns>
        private bool CanExportBetweenDevice()
        {
            // Scans for a selected item first and stops at the first hit. The device manager is
            // queried only when one is found. With two selected apps and three devices it returns
            // true; with no selection it returns false without touching CIPodManager.
            bool canFlag = false;
            foreach (ApplicationItemViewModel album in this.ApplicationCollection)
            {
                if (album.IsSelected)
                {
                    canFlag = true;
                    break;
                }
            }

            //a file is selected and at least two devices are connected
            if (canFlag)
            {
                CIPodManager _pManager = CIPodManager.getInstence();
                List<IPod> ipods = _pManager.GetAllCIPod();
                // A null list and a single-device list both count as "cannot transfer", since a
                // second device is needed as the target.
                if (ipods != null && ipods.Count > 1)
                {
                    return true;//show
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Determine whether it is selected
        /// </summary>
        /// <returns></returns>
        public bool HasSelectedItem()
        {
            // A linear scan that returns at the first selected row. The row's IsSelected flag is
            // the only selection state the commands consult.
            foreach (ApplicationItemViewModel appModel in this.ApplicationCollection)
            {
                if (appModel.IsSelected)
                    return true;
            }
            return false;
        }

        #region constructor method
        /// <summary>
        /// Initial ApplicationViewModel class
        /// </summary>
        /// <param name="ipod"></param>
        public ApplicationViewModel(IPod ipod,MenuItemModel menuItem)
        {
            if (this.ApplicationCollection == null)
            {
                this.ApplicationCollection = new ObservableCollection<ApplicationItemViewModel>();
            }
            // Set the MenuItemModel
            this.menuItemModel = menuItem;
            // menuItem is dereferenced here, so a null menu item throws before any app data loads.
            // InitAppData(false) then parses the app list synchronously inside the constructor, so
            // construction blocks until the device replies.
            this.ItemName = menuItem.MenuItemName;
            _ipod = ipod;
            InitAppData(false);
        }

        /// <summary>
        /// Initial the object and  parase the data
        /// </summary>
        private void InitAppData(bool isLoadName)
        {
            // Runs once from the constructor with false and again on each refresh with true. With
            // a device, it reads the app config before parsing the list, so the export types are
            // set by the time the user can act. Without a device, AppEntryList keeps its previous
            // value, which is the initial empty list on first use, and LoadAppData renders that.
            _isLoadName = isLoadName;
            if (_ipod != null)
            {
                // The serial number is cached in _identify before the config lookup, which
                // resolves the device through CIPodManager by this key.
                _identify = _ipod.DeviceInfo.SerialNumber;
                appManager = _ipod.AppObject;                              
                GetAppConfigInfo(_identify);
                this.AppEntryList = appManager.ParseAppList();                
            }
            // CountNumber is set here from the freshly parsed list. StatisticalAppData sets it
            // again from the same list at the end of LoadAppData.
            if (AppEntryList != null)
            {
                this.menuItemModel.CountNumber = AppEntryList.Count;
            }
            // load all data to apppage
            LoadAppData(this.AppEntryList);
            // Re-enables the menu button once loading has finished. StatisticalAppData sets the
            // same flag again when AppEntryList is not null.
            this.menuItemModel.IsBtnEnabled = true;
        }
        #endregion

        /// <summary>
        /// Load viewmodel data action,It maybe is time-consuming operationg
        /// </summary>
        public override void LoadViewModelData()
        {
            return;
        }

        /// <summary>
        /// Load Application data to collection and update the datagrid
        /// </summary>
        /// <param name="AppDatas">A list of datas</param>
        private void LoadAppData(List<ApplicationEntry> AppDatas)
        {
            // Returns without touching the list when there is no current WPF Application, because
            // every collection change below needs its Dispatcher.
            if (System.Windows.Application.Current == null)
                return;
            // Invoke is synchronous, so the old rows are cleared before any new row is added from
            // this thread. Search relies on this when it reloads with a filtered list.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.ApplicationCollection.Count > 0)
                {
                    this.ApplicationCollection.Clear();
                }
            }));

            // "No data" is shown for both a null list and an empty list; only a non-empty list
            // hides it.
            if (AppDatas != null)
            {
                if (AppDatas.Count == 0)
                {
                    this.IsHasData = Visibility.Visible;
                }
                else
                {
                    this.IsHasData = Visibility.Collapsed;
                }
            }
            else
            { 
                this.IsHasData = Visibility.Visible;
            }


            if (AppDatas != null && AppDatas.Count() > 0)
            {                
                // Placeholder text made of the localized Common_id_1 string followed by "...". It
                // is shown for sizes that the first, quick parse did not yet provide.
                string statusInfoMsg = LanguageResManager.GetResourceValue("Common_id_1")+"...";
              
                foreach (var item in AppDatas)
                {                    
                    ApplicationItemViewModel appItem = new ApplicationItemViewModel(item);
                    appItem.AppKey = item.AppKey;
                    appItem.AppName = item.AppName;
                    // A size of zero or less means it is not yet known, so the placeholder is
                    // shown. LoadAppDetailData later overwrites both size texts with formatted
                    // values.
                    if (item.AppSize > 0)
                    {
                        appItem.AppSize = ToolsHelperView.GetFileSizeString(item.AppSize, 2, true);
                    }
                    else
                    {
                        appItem.AppSize = statusInfoMsg;
                    }

                    if (item.DocumentSize > 0)
                    {
                        appItem.DocumentSize = ToolsHelperView.GetFileSizeString(item.DocumentSize, 2, true);
                    }
                    else 
                    {
                        appItem.DocumentSize = statusInfoMsg;
                    }
                    appItem.Version = item.Version;
                    appItem.MinimumOSVersion = item.MinimumOSVersion;
                    // The icon bitmap is built on the UI thread because a BitmapSource belongs to
                    // the thread that creates it. The row is added in the same Invoke, so a row
                    // never appears before its icon has been set.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // When icon bytes exist but GetIconBitMapSource returns null, AppIcon is
                        // left unset rather than given the default image. The bundled default pack
                        // image is used only when there are no bytes at all.
                        if (item.AppIcon != null)
                        {
                            BitmapSource iconSource = ImageHelper.GetIconBitMapSource(item.AppIcon);
                            if (iconSource != null)
                            {
                                appItem.AppIcon = iconSource;
                            }
                        }
                        else
                        {
                            appItem.AppIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/App/app_default.png"));
                        }

                        this.ApplicationCollection.Add(appItem);
                    }));
                }
            }

            // Selects the first row so that the commands guarded by HasSelectedItem become enabled
            // right after loading.
            if (ApplicationCollection.Count > 0)
            {
                ApplicationCollection.First().IsSelected = true;
            }            
            // Recomputes the totals from the rows just added, keeping the page's item count and
            // size in step with the list.
            StatisticalAppData();
        }

        /// <summary>
        /// The second, slower loading phase. It opens the SpringBoard service once and fetches
        /// icons only for rows that have none, then closes it. It then reloads the detailed app
        /// list and copies sizes and versions onto the existing rows by AppKey. It runs on the
        /// caller's thread and uses the Dispatcher only to build bitmaps. With an empty collection
        /// it skips everything except the statistics.
        /// </summary>
        public void LoadAppDetailData()
        {
            if (this.ApplicationCollection != null && this.ApplicationCollection.Count() > 0)
            {
                // AppInfoTools is created lazily and stored on the device object, so later calls
                // and other view models on the same device reuse it.
                if (_ipod.AppTools == null)
                {
                    _ipod.AppTools = new CalrivioLib.Parsers.Application.AppInfoTools(_ipod);
                }
                if (_ipod.AppTools.OpenAppSpringBoard())
                {
                    foreach (var item in this.ApplicationCollection)
                    {
                        if (item.IconByte == null)
                        {
                            // IconByte is assigned before conversion, so a row whose bytes were
                            // fetched is skipped on later calls even if conversion returned null.
                            // A null result from GetAppIconData leaves the row eligible for
                            // another try.
                            item.IconByte = _ipod.AppTools.GetAppIconData(item.AppKey);
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                BitmapSource iconSource = ImageHelper.GetIconBitMapSource(item.IconByte);
                                if (iconSource != null)
                                {
                                    // The bytes are also stored on the wrapped ApplicationEntry,
                                    // so a row later rebuilt from that entry by LoadAppData gets
                                    // its icon without another device query.
                                    item.ApplicationEntity.AppIcon = item.IconByte;
                                    item.AppIcon = iconSource;
                                }                                
                            }));
                        }
                    }
                    // CloseAppSpringBoard is reached only when OpenAppSpringBoard returned true,
                    // pairing each open with one close.
                    _ipod.AppTools.CloseAppSpringBoard();
                }
                // Replaces AppEntryList with the detailed list. Search and the statistics then
                // work from this list, not from the first parse. A null result leaves AppEntryList
                // null, and StatisticalAppData only logs in that case.
                AppEntryList = appManager.LoadDeviceApps(_isLoadName);
                if (AppEntryList != null)
                {
                    foreach (ApplicationItemViewModel item in this.ApplicationCollection)
                    {
                        // Matching is by AppKey. A row with no detailed entry keeps its
                        // placeholder sizes, and a detailed entry with no row is ignored.
                        ApplicationEntry appEntry = AppEntryList.Find(a=>a.AppKey == item.AppKey);
                        if (appEntry != null)
                        {
                            item.AppSize = ToolsHelperView.GetFileSizeString(appEntry.AppSize,2, true);
                            item.DocumentSize = ToolsHelperView.GetFileSizeString(appEntry.DocumentSize, 2, true);
                            item.Version = appEntry.Version;
                            item.MinimumOSVersion = appEntry.MinimumOSVersion;
                        }                      
                    }
                    // Set only when a detailed list came back, whether or not any row matched.
                    isLoadData = true;
                }
            }
            StatisticalAppData();
        }


        /// <summary>
        /// Gets the selected application items list.
        /// </summary>
        /// <returns></returns>
        public List<ApplicationItemViewModel> GetSelectedAppItems()
        {
            // Keeps the grid's order. It never returns null and yields an empty list when nothing
            // is selected, so callers such as the free-limit truncation see rows in displayed
            // order.
            List<ApplicationItemViewModel> selectedAppItems = new List<ApplicationItemViewModel>();
            foreach (ApplicationItemViewModel appItem in this.ApplicationCollection)
            {
                if (appItem.IsSelected)
                    selectedAppItems.Add(appItem);
            }
            return selectedAppItems;
        }

        /// <summary>
        /// Gets the application root path and etc.
        /// </summary>
        /// <param name="AppKey"></param>
        /// <returns></returns>
        private IPhoneConnector.AppRootPath GetApplicationRootInfo(string AppKey)
        {
            return _ipod.AppObject.GetAppRootInfo(AppKey);
        }

        #region 2Device Core Method
        /// <summary>
        /// create a new manifest.mbdx file
        /// </summary>
        public void BackupDevice()
        {
            // The first half of a device-to-device app move. The source device's backup is written
            // locally, and when DeviceBackUp reports completion, db_ProgressCompleteEvent merges
            // it into the target's backup and restores the target. Everything runs inside a
            // UI-thread Invoke.
            if (_ipod != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // WriteLocal creates the source device's local backup. A fresh DeviceBackUp
                    // replaces any earlier one, so RegisterEvent must follow for this instance.
                    deviceBackup = new DeviceBackUp(_ipod.DeviceInfo.SerialNumberForHashing, PipeType.WriteLocal);
                    RegisterEvent();
                    string localBackupFilePath = BackupLibrary.BackupAndRestoreTool.CreateInfoPlistOutPutPath(_ipod.DeviceInfo.SerialNumberForHashing);
                    // An existing folder at the same path is renamed first, so the new backup
                    // never writes into an older one.
                    if (Directory.Exists(localBackupFilePath))
                    {
                        BackupLibrary.BackupAndRestoreTool.RenameOldBackupFolder(localBackupFilePath);
                    }
                    this.backupDevicePath = localBackupFilePath;
                    // These are set before PrepareBackUp starts, because db_ProgressCompleteEvent
                    // reads isBackupDevcie to decide between "merge and restore" and "clean up".
                    this.isBackupDevcie = true;
                    deviceBackup.PrepareBackUp();
                }));
            }
        }

        /// <summary>
        /// Call this method to restore apps todevice when application exported is complete 
        /// so i can call the restore method and pass a ipod object.
        /// </summary>
        private void RestoreDevice(IPod  targetipod)
        {
            // The second half of the move. It reads the local backup back onto the target with the
            // verifyKeys list. isBackupDevcie is cleared first, so the next completion deletes the
            // temporary app folder instead of restoring again. Any exception is only logged, and
            // the chain ends there with nothing cleaned up.
            try
            {          
                this.isBackupDevcie = false;

                LogMessager.WriteInfo("----restore----:Merge Backup device :" + targetipod.DeviceInfo.DeviceName);

                deviceBackup = new DeviceBackUp(targetipod.DeviceInfo.SerialNumberForHashing, PipeType.ReadLocal, true, verifyKeys);
                RegisterEvent();
                deviceBackup.PrepareBackUp();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----error----:AppToDevice restore device unknow error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Register Event
        /// </summary>
        private void RegisterEvent()
        {
            // Subscribes the three handlers to whichever DeviceBackUp is current. The completion
            // and error handlers remove the same three, so each backup instance is subscribed
            // exactly once.
            deviceBackup.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
            deviceBackup.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
            deviceBackup.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
        }

        void db_ProgressValueEvent(int progressval)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
             
            }));
        }

        /// <summary>
        /// On error, the three handlers are detached on the UI thread so this instance reports
        /// nothing further. Removal with a new delegate works because delegates with the same
        /// target and method compare equal. The sleep runs inside the Invoke, so the UI thread is
        /// held for about half a second before GC.Collect. No restore or cleanup follows an error.
        /// </summary>
        void db_ProgressErrorEvent(string messID, params object[] parms)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (deviceBackup != null)
                {
                    deviceBackup.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
                    deviceBackup.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
                    deviceBackup.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
                }
                System.Threading.Thread.Sleep(500);
                GC.Collect();
            }));
        }

        /// <summary>
        /// Ends either phase. Handlers are detached on the UI thread, then this thread waits half a
        /// second. A finished backup sets isBackupDevcie to true, and then applicationManager
        /// copies the manifest into the target's backup path, rewrites the MBDB file from
        /// appTempPath and starts RestoreDevice. That restore registers fresh handlers, and its
        /// completion arrives with isBackupDevcie false and deletes appTempPath. So the full chain
        /// is BackupDevice, completion, RestoreDevice, completion, cleanup.
        /// </summary>
        void db_ProgressCompleteEvent()
        {

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (deviceBackup != null)
                {
                    deviceBackup.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
                    deviceBackup.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
                    deviceBackup.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
                }
            }));

            System.Threading.Thread.Sleep(500);

            if (isBackupDevcie)
            {
                // applicationManager must know the source device, the target's backup folder and
                // serial hash, and the source backup path before CopyManifestFileToDestPath and
                // UpdateTargetBackupItemMBDBFile run, because both work from these fields.
                applicationManager._ipod = this._ipod;
                applicationManager.targetBackupPath = BackupLibrary.BackupAndRestoreTool.CreateInfoPlistOutPutPath(targetiPod.DeviceInfo.SerialNumberForHashing);
                applicationManager.targetSeriaHash = targetiPod.DeviceInfo.SerialNumberForHashing;
                applicationManager.backupDevicePath = backupDevicePath;
                applicationManager.CopyManifestFileToDestPath();
                applicationManager.UpdateTargetBackupItemMBDBFile(applicationManager.appTempPath);

                //appenddata to manifest.mbdx file  then resotre the device 
                if (targetiPod != null)
                {
                    RestoreDevice(targetiPod);
                }
            }
            else
            {
                
                // Only the restore phase reaches this branch. It removes the temporary app files
                // that the merge step used.
                ToolsHelperView.DeleteFolderFiles(applicationManager.appTempPath);                
            }
        }
        #endregion

        #region exprot to pc
        /// <summary>
        /// Start To Change Archeive File To IPA File
        /// </summary>
        private void StartTransfer()
        {
            // Exports the selected apps to the PC from archives that already exist locally under
            // applicationManager.appTempPath as <AppKey>.zip, instead of compressing them on the
            // device. The selection is captured on the calling thread before the worker starts, so
            // later selection changes do not affect the run.
            List<ApplicationItemViewModel> selectedAppVMItems = GetSelectedAppItems();
            Thread compressAppThread = new Thread(new ThreadStart(() =>
            {
                SingleTransfer transfer = SingleTransfer.GetInstance();

                // Unregistered copies that are not the free program are capped. With 5 apps
                // selected and FreeItems of 3, only the first 3 in grid order are exported and
                // IsExceedLimit is raised for the result screen.
                if (!RegisterInfo.SoftwareInfo.IsRegister && !RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    ProgramValidTools validTool = ProgramValidTools.getInstance();
                    if (selectedAppVMItems.Count > validTool.FreeItems)
                    {
                        transfer.IsExceedLimit = true;
                        selectedAppVMItems = selectedAppVMItems.GetRange(0, validTool.FreeItems);
                    }
                }

                // PrepareData gets the count after any truncation, so the total shown matches what
                // will actually be processed.
                transfer.PrepareData(selectedAppVMItems.Count());
                transfer.PrepareDataComplted();
                transfer.OnCurrentState(LanguageResManager.GetResourceValue("application_id_0"), this.menuItemModel.ItemCategory);
                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_0"));
                SettingModel settingModel = SettingModel.GetInstance();
                // The SIMBA archive is used when the setting asks for app-only export; otherwise
                // the Full archive is used, and the file name gains a "-full" suffix further down.
                IPhoneConnector.ArchiveTypeEnum archiveType = settingModel.IsExportAppOnlyToPC ? IPhoneConnector.ArchiveTypeEnum.SIMBA : IPhoneConnector.ArchiveTypeEnum.Full;
                string exportFolderPath = null;
                // A drag export writes to the folder the files were dropped on; otherwise the
                // transfer service supplies the category's export folder.
                if (IsDragExport)
                {
                    if (!string.IsNullOrEmpty(DragExportFolderPath))
                    {
                        exportFolderPath = DragExportFolderPath;
                    }
                }
                else
                {
                    exportFolderPath = transfer.GetExportPath(this.menuItemModel.ItemCategory);
                }

                DriveInfo drive = new DriveInfo(Path.GetPathRoot(exportFolderPath));
                // The target drive must have strictly more free space than the selected apps'
                // summed AppSize. Otherwise nothing is copied and a localized message is shown,
                // but the transfer is still completed below.
                if (drive.AvailableFreeSpace > selectedAppVMItems.Sum(p => p.ApplicationEntity.AppSize))
                {
                    LogMessager.WriteInfo("Export directory:" + exportFolderPath);
                    LogMessager.WriteInfo("--------------Export " + this.menuItemModel.MenuItemName + ", " + selectedAppVMItems.Count() + " Items-------------------------");
                    foreach (var app in selectedAppVMItems)
                    { 
                        CurrName = app.AppName;
                        transfer.OnprogressMessage(CurrName);

                        if (transfer.IsBreak)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                        }
                        else
                        {
                            transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                            string compressedFilePath = Path.Combine(applicationManager.appTempPath, app.AppKey + ".zip");
                            if (File.Exists(compressedFilePath))
                            {
                                // The file name is built as name-version, with "-full" for full
                                // archives. For example, an app "Notes" at version "2.1" exported
                                // full becomes "Notes-2.1-full". CorrectFileName then adjusts it
                                // for the file system, and GetGenarateFilePath adds the ".ipa"
                                // extension in the export folder.
                                string destFileName = app.AppName + "-" + app.Version;
                                if (archiveType == IPhoneConnector.ArchiveTypeEnum.Full)
                                {
                                    destFileName = destFileName + "-full";
                                }

                                destFileName = DirectoryNameValidater.CorrectFileName(destFileName);

                                string destFilePath = transfer.GetGenarateFilePath(exportFolderPath,destFileName, ".ipa");
                                try
                                {
                                    // Cancellation is checked again just before the copy, since it
                                    // can arrive while the earlier steps run. An app cancelled at
                                    // this point is recorded as skipped.
                                    if (transfer.IsBreak)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                                    }
                                    else
                                    {
                                        transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName);
                                        this.applicationManager.CopyFileFromDevice(compressedFilePath, destFilePath);
                                        transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                                    }
                                }
                                catch (IOException ioEx)
                                {
                                    LogMessager.WriteInfo("transfer app error :" + ioEx.ToString());
                                }
                            }
                            else
                            {
                                ResultDataManager.getInstence().AddFailedToCollection(compressedFilePath, "MSG_TranResult_Failed_Not_Existed");
                                LogMessager.WriteInfo("compress app fail:" + app.AppKey);
                            }
                        }

                        transfer.OneItemCompleted(app.AppName);
                        // Ends the loop once the counter reaches the total, which also skips the
                        // trailing log and step message for the last app.
                        if (transfer.CurrentItems == transfer.TotalItems)
                        {
                            break;
                        }
                        LogMessager.WriteInfo("Step:export selected app to pc finished");
                        transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                    }

                    string desktopPath;
                    if (IsDragExport)
                    {
                        desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                        // When the drop target is the desktop, compared ignoring case, the desktop
                        // is refreshed so the new .ipa files appear.
                        if (DragExportFolderPath.ToLower() == desktopPath.ToLower())
                        {
                            ToolsHelperView.RefreshDeskTop();
                        }
                    }
                }
                else
                { 
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                }

                transfer.TransferCompleted(IsDragExport);

                LogMessager.WriteInfo("--------------Export " + this.menuItemModel.MenuItemName + " Completed!-------------------------");
                // IsAllowDrop is set through the Dispatcher because this runs on the worker
                // thread. The drag fields are then reset so the next export falls back to the
                // default folder.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsAllowDrop = true;
                }));
                IsDragExport = false;
                DragExportFolderPath = string.Empty;
            }));
            compressAppThread.Start();
        }


        /// <summary>
        /// Entry point for exporting the selection to the PC. For iOS 8.3 or later it first shows
        /// the localized notice. It then disables drops, asks ProgramValidTools to validate,
        /// prepares the transfer window and starts DoTransfer before ShowTransferWindow.
        /// IsAllowDrop is restored on each path that stops before the worker is started.
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            // The device's version string is parsed with System.Version and compared to 8.3. For
            // example, "9.3.5" compares as greater than or equal.
            Version iosVersion = new Version(_ipod.DeviceInfo.Version);
            Version ios83 = new Version("8.3");
            string message = string.Format(LanguageResManager.GetResourceValue("application_id_7"), this.productName);
            bool isWarning = false;
            if (this.HasSelectedItem())
            {
                if (iosVersion >= ios83 && isWarning != false)
                {
                    #region for those devides whose firmware version is equal or higher than ios 8.3
                    if (string.IsNullOrEmpty(this.backupDevicePath))
                    {
                        this.backupDevicePath = BackupLibrary.BackupAndRestoreTool.CreateInfoPlistOutPutPath(_ipod.DeviceInfo.SerialNumberForHashing);
                    }
                    applicationManager._ipod = this._ipod;
                    applicationManager.targetSeriaHash = _ipod.DeviceInfo.SerialNumberForHashing;
                    applicationManager.backupDevicePath = this.backupDevicePath;
                    applicationManager.CopyManifestFileToDestPath();
                    List<ApplicationItemViewModel> selectedAppVMItems = GetSelectedAppItems();
                    if (selectedAppVMItems != null)
                    {
                        foreach (ApplicationItemViewModel appViewModel in selectedAppVMItems)
                        {
                            // Each selected app's document domain is keyed as "AppDomain-"
                            // followed by its AppKey, and the documents are copied into a folder
                            // named after that key under appTempPath.
                            string hashKey = "AppDomain-" + appViewModel.AppKey;
                            applicationManager.appDirectoryPath  = Path.Combine(applicationManager.appTempPath, appViewModel.AppKey);
                            applicationManager.CopyBackupAppDocument(hashKey);
                        }
                    }
                    applicationManager.UpdateTargetBackupItemMBDBFile(applicationManager.appTempPath);
                    #endregion
                    ProgramValidTools validTool = ProgramValidTools.getInstance();
                    bool isValid = validTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                    if (isValid)
                    {
                        SingleTransfer transfer = SingleTransfer.GetInstance();
                        transfer.TransferType = TransferUI.Utilities.OperatingType.toPC;
                        if (transfer.PrepareTransferWindow(IsDragExport))
                        {
                           StartTransfer();
                           transfer.ShowTransferWindow();
                        }
                    }
                }
                else
                {
                    // For iOS 8.3 or later an OK-only notice is shown first. Its result is not
                    // read, so the export continues after it closes.
                    if (iosVersion >= ios83)
                    {
                        ToolsHelperView.OpenConfirmWindow(message, ButtonType.Ok);
                    }

                    this.IsAllowDrop = false;
                    ProgramValidTools validTool = ProgramValidTools.getInstance();
                    bool isValid = validTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                    if (isValid)
                    {
                        SingleTransfer transfer = SingleTransfer.GetInstance();
                        transfer.TransferType = TransferUI.Utilities.OperatingType.toPC;
                        if (transfer.PrepareTransferWindow(IsDragExport))
                        {
                            // DoTransfer captures the selection and starts its worker thread
                            // before ShowTransferWindow is called.
                            DoTransfer();
                            transfer.ShowTransferWindow();
                        }
                        else
                        {
                            // When the transfer window could not be prepared, nothing started, so
                            // drops are allowed again right away.
                            this.IsAllowDrop = true;
                        }
                    }
                    else
                    {
                        this.IsAllowDrop = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The main export-to-PC worker. For each selected app it compresses the app on the device
        /// with the progress handler attached, looks for /ApplicationArchives/&lt;AppKey&gt;.zip on
        /// the device, copies it to a local .ipa and finally deletes the device archive. The
        /// free-item cap, file naming, cancellation checks and the free-space rule are the same as
        /// in StartTransfer.
        /// </summary>
        private void DoTransfer()
        {
            List<ApplicationItemViewModel> selectedAppVMItems = GetSelectedAppItems();
            Thread compressAppThread = new Thread(new ThreadStart(() =>
            {
                SingleTransfer transfer = SingleTransfer.GetInstance();

                if (!RegisterInfo.SoftwareInfo.IsRegister && !RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    ProgramValidTools validTool = ProgramValidTools.getInstance();
                    if (selectedAppVMItems.Count > validTool.FreeItems)
                    {
                        transfer.IsExceedLimit = true;
                        selectedAppVMItems = selectedAppVMItems.GetRange(0, validTool.FreeItems);
                    }
                }

                transfer.PrepareData(selectedAppVMItems.Count());
                transfer.PrepareDataComplted();
                transfer.OnCurrentState(LanguageResManager.GetResourceValue("application_id_0"), this.menuItemModel.ItemCategory);
                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_0"));
                SettingModel settingModel = SettingModel.GetInstance();
                IPhoneConnector.ArchiveTypeEnum archiveType = settingModel.IsExportAppOnlyToPC ? IPhoneConnector.ArchiveTypeEnum.SIMBA : IPhoneConnector.ArchiveTypeEnum.Full;
                string exportFolderPath = null;
                if (IsDragExport)
                {
                    if (!string.IsNullOrEmpty(DragExportFolderPath))
                    {
                        exportFolderPath = DragExportFolderPath;
                    }
                }
                else
                {
                    exportFolderPath = transfer.GetExportPath(this.menuItemModel.ItemCategory);
                }

                DriveInfo drive = new DriveInfo(Path.GetPathRoot(exportFolderPath));
                if (drive.AvailableFreeSpace > selectedAppVMItems.Sum(p => p.ApplicationEntity.AppSize))
                {
                    LogMessager.WriteInfo("Export directory:" + exportFolderPath);
                    LogMessager.WriteInfo("--------------Export " + this.menuItemModel.MenuItemName + ", " + selectedAppVMItems.Count() + " Items-------------------------");
                    foreach (var app in selectedAppVMItems)
                    {
                        CurrName = app.AppName;
                        transfer.OnprogressMessage(CurrName);
                        if (transfer.IsBreak)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                        }
                        else
                        {
                            // The handler is attached only around this one compression. Progress
                            // events raised during CompressSingleApp therefore carry the current
                            // CurrName, and nothing stays subscribed between apps.
                            appManager.TransSingleValueEvent += new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);
                            appManager.CompressSingleApp(app.ApplicationEntity, archiveType);
                            appManager.TransSingleValueEvent -= new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);


                            transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                            // The archive path is on the device's file system, not the PC's. Its
                            // existence is what decides whether compression succeeded.
                            string compressedFilePath = "/ApplicationArchives/" + app.AppKey + ".zip";
                            if (_ipod.FileSystem.FileExists(compressedFilePath))
                            {
                                string destFileName = app.AppName + "-" + app.Version;
                                if (archiveType == IPhoneConnector.ArchiveTypeEnum.Full)
                                {
                                    destFileName = destFileName + "-full";
                                }

                                destFileName = DirectoryNameValidater.CorrectFileName(destFileName);

                                string destFilePath = transfer.GetGenarateFilePath(exportFolderPath, destFileName, ".ipa");
                                try
                                {
                                        if (transfer.IsBreak)
                                        {
                                            ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                                        }
                                        else
                                        {
                                            transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName);
                                            _ipod.FileSystem.CopyFileFromDevice(compressedFilePath, destFilePath);

                                            transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                                        }
                                   
                                }
                                catch (IOException ioEx)
                                {
                                    LogMessager.WriteInfo("transfer app error :" + ioEx.ToString());
                                }
                                finally 
                                {
                                  // The device archive is removed even after a cancel or an
                                  // IOException, so a run leaves no archive behind. Exceptions
                                  // other than IOException still propagate out of the worker
                                  // thread after this cleanup.
                                  if (_ipod.FileSystem.FileExists(compressedFilePath))
                                  {
                                      appManager.RemoveAppArchive(app.AppKey);
                                  }
                                }
                            }
                            else
                            {
                                // A missing archive is recorded as failed with the device path and
                                // the resource key for the "not existed" result, and the loop
                                // moves on to the next app.
                                ResultDataManager.getInstence().AddFailedToCollection(compressedFilePath, "MSG_TranResult_Failed_Not_Existed");
                                LogMessager.WriteInfo("compress app fail:" + app.AppKey);
                            }
                        }

                        transfer.OneItemCompleted(app.AppName);
                        if (transfer.CurrentItems == transfer.TotalItems)
                        {
                            break;
                        }
                        LogMessager.WriteInfo("Step:export selected app to pc finished");
                        transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                    }

                    string desktopPath;
                    if (IsDragExport)
                    {
                        desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
                        if (DragExportFolderPath.ToLower() == desktopPath.ToLower())
                        {
                            ToolsHelperView.RefreshDeskTop();
                        }
                    }
                }
                else
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                }
                transfer.TransferCompleted(IsDragExport);

                LogMessager.WriteInfo("--------------Export " + this.menuItemModel.MenuItemName + " Completed!-------------------------");
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsAllowDrop = true;
                }));
                IsDragExport = false;
                DragExportFolderPath = string.Empty;
            }));
            compressAppThread.Start();
        }

        /// <summary>
        /// Formats compression progress as the localized MSG_App_Compress text, then the app name
        /// in quotes, then the value and a percent sign in parentheses. For example, CurrName
        /// "Maps" and 40 produce the text followed by ' "Maps" (40%)'. It runs on whichever thread
        /// AppManager raises the event from.
        /// </summary>
        void ApplicationTransSingleValueEvent(long transValue)
        {
            SingleTransfer transfer = SingleTransfer.GetInstance();
            string hintmsg = LanguageResManager.GetResourceValue("MSG_App_Compress");
            transfer.OnprogressMessage(hintmsg + " \"" + CurrName + "\" (" + transValue + "%)");
        }
        #endregion

        #region Export to iTunes
        /// <summary>
        /// Transfer data to iTunes
        /// </summary>
        private void AppicationToiTunes()
        {
            // Unlike the PC export, the 8.3 notice here is shown before the selection check, so it
            // appears even when nothing is selected. PrepareTransferWindow is called with false,
            // since iTunes exports are never drag exports.
            Version iosVersion = new Version(_ipod.DeviceInfo.Version);
            Version ios83 = new Version("8.3");
            string message = string.Format(LanguageResManager.GetResourceValue("application_id_7"), this.productName);
            if (iosVersion >= ios83)
            {
                ToolsHelperView.OpenConfirmWindow(message, ButtonType.Ok);
            }

            if (this.HasSelectedItem())
            {
                ProgramValidTools validTool = ProgramValidTools.getInstance();
                bool isValid = validTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                if (isValid)
                {
                    SingleTransfer transfer = SingleTransfer.GetInstance();
                    transfer.TransferType = TransferUI.Utilities.OperatingType.toiTunes;
                    if (transfer.PrepareTransferWindow(false))
                    {                        
                        ExportToItunes();                        
                        transfer.ShowTransferWindow();
                    }
                }
            }
        }

        /// <summary>
        /// Start To Change Archeive File To IPA File
        /// </summary>
        private void ExportToItunes()
        {
            // Exports the selected apps into iTunes' "Mobile Applications" folder and adds each
            // .ipa to the iTunes library. Apps that iTunes already holds under the same AppKey are
            // recorded as skipped without compressing them. The work runs on its own thread and
            // ends with TransferCompleted(true).
            List<ApplicationItemViewModel> selectedAppVMItems = GetSelectedAppItems();
            Thread compressAppThread = new Thread(new ThreadStart(() =>
            {
                SingleTransfer transfer = SingleTransfer.GetInstance();
                IsAllowDrop = false;
                // This cap checks only registration. Unlike the PC exports, it has no free-program
                // exemption.
                if (!RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTool = ProgramValidTools.getInstance();
                    if (selectedAppVMItems.Count > validTool.FreeItems)
                    {
                        transfer.IsExceedLimit = true;
                        selectedAppVMItems = selectedAppVMItems.GetRange(0, validTool.FreeItems);
                    }
                }

                transfer.PrepareData(selectedAppVMItems.Count());
                transfer.PrepareDataComplted();
                transfer.OnCurrentState(LanguageResManager.GetResourceValue("application_id_0"), MenuItemCategory.Apps);
                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_0"));
                SettingModel settingModel = SettingModel.GetInstance();
                IPhoneConnector.ArchiveTypeEnum archiveType = settingModel.IsExportAppOnlyToPC ? IPhoneConnector.ArchiveTypeEnum.SIMBA : IPhoneConnector.ArchiveTypeEnum.Full;
                
                // The folder is created if missing, so the free-space check and the copies always
                // have a valid target.
                string exportFolderPath = Path.Combine(ToolsHelperView.ExportDefaultiTunesPath(), "Mobile Applications");
                if (!Directory.Exists(exportFolderPath))
                {                    
                    Directory.CreateDirectory(exportFolderPath);
                }
                var iTunesTrackCOM = new iTunesAnalyze.iTunesLibCom.TrackCOM();
                // The copy loop runs only if iTunes could be minimized. When it could not, no app
                // is exported, but drops are still re-enabled and the transfer is completed below.
                if (iTunesTrackCOM.SetiTunesWindowMinmized())
                {
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(exportFolderPath));
                    if (drive.AvailableFreeSpace > selectedAppVMItems.Sum(p => p.ApplicationEntity.AppSize))
                    {
                        LogMessager.WriteInfo("Step:exprot selected app to itunes");
                        foreach (var app in selectedAppVMItems)
                        {
                            CurrName = app.AppName;
                            transfer.OnprogressMessage(CurrName);
                            if (transfer.IsBreak)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                            }
                            else
                            {
                                CommoniTunes commoniTunes = CommoniTunes.getInstence();
                                // The library lookup uses the app's AppKey with the
                                // MobileApplication data class, so an app already in the library
                                // is not compressed or copied.
                                if (!commoniTunes.IsiTunesLibraryAppExist(app.AppKey, IPhoneConnector.ServerDataClasses.dataclass.MobileApplication))
                                {
                                    appManager.TransSingleValueEvent += new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);
                                    appManager.CompressSingleApp(app.ApplicationEntity, archiveType);
                                    appManager.TransSingleValueEvent -= new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);

                                    transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                                    string compressedFilePath = "/ApplicationArchives/" + app.AppKey + ".zip";
                                    if (_ipod.FileSystem.FileExists(compressedFilePath))
                                    {
                                        string destFileName = app.AppName + "-" + app.Version;
                                        if (archiveType == IPhoneConnector.ArchiveTypeEnum.Full)
                                        {
                                            destFileName = destFileName + "-full";
                                        }

                                        destFileName = DirectoryNameValidater.CorrectFileName(destFileName);

                                        string destFilePath = transfer.GetGenarateFilePath(exportFolderPath, destFileName, ".ipa");
                                        try
                                        {
                                            if (transfer.IsBreak)
                                            {
                                                ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                                            }
                                            else
                                            {
                                                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName);
                                                _ipod.FileSystem.CopyFileFromDevice(compressedFilePath, destFilePath);

                                                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName + LanguageResManager.GetResourceValue("application_id_2"));

                                                // The file is added to the iTunes library only on
                                                // the copy path that did not throw. After an
                                                // IOException, the catch logs the error and the
                                                // finally block still removes the device archive.
                                                iTunesTrackCOM.AddFileToiTunesLib(destFilePath);
                                            }
                                        }
                                        catch (IOException ioEx)
                                        {
                                            LogMessager.WriteInfo("transfer app error :" + ioEx.ToString());
                                        }
                                        finally
                                        {
                                              if (_ipod.FileSystem.FileExists(compressedFilePath))
                                              {
                                                  appManager.RemoveAppArchive(app.AppKey);
                                              }
                                        }
                                    }
                                    else
                                    {
                                        ResultDataManager.getInstence().AddFailedToCollection(compressedFilePath, "MSG_TranResult_Failed_Not_Existed");
                                        LogMessager.WriteInfo("compress app fail:" + app.AppKey);
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo("this app already exist:" + app.AppName + ":" + app.AppKey);
                                    ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                                }
                            }

                            transfer.OneItemCompleted(app.AppName);
                            transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                        }
                        LogMessager.WriteInfo("Step:export selected app to itunes finished");
                    }
                    else
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                    }
                }
                // Runs whether or not iTunes was reachable. TransferCompleted(true) always
                // follows, whatever happened to the individual apps.
                IsAllowDrop = true;
                transfer.TransferCompleted(true);
            }));
            compressAppThread.Start();
        }
        #endregion

        #region 刷新
        /// <summary>
        /// Shows a modal loading window. Its LoadDataEvent starts OnLoadDataEvent, and ShowDialog
        /// returns only when that worker closes the window, so a caller such as InstallApplication
        /// waits for the whole refresh. It always returns true.
        /// </summary>
        private object RefreshApplication()
        {
            this._loadWin = new LoadingWindow(TipsType.Refresh);
            // The window is tagged with the device serial number, as the delete and search windows
            // are.
            this._loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
            _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += OnLoadDataEvent;
            _loadWin.ShowDialog();
            return true;
        }

        /// <summary>
        /// Reloads the page on a named background thread. It clears isLoadData, re-parses through
        /// InitAppData(true), which rebuilds the rows, and then runs LoadAppDetailData for icons
        /// and sizes. Closing is done on the UI thread, which unsubscribes, closes and nulls
        /// _loadWin so that a later handler does not close it twice.
        /// </summary>
        private void OnLoadDataEvent()
        {
            new Thread(new ThreadStart(() =>
            {
                isLoadData = false;
                this.InitAppData(true);
                this.LoadAppDetailData();
                if (this._loadWin != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this._loadWin.LoadDataEvent -= OnLoadDataEvent;
                        this._loadWin.Close();
                        this._loadWin = null;
                    }));
                }
            }))
                {
                    Name = "Refresh_App_Thread"
                }.Start();         
        }
        #endregion

        #region 安装应用 & Addd APPs
        public void InstallApplication()
        {
            Version iosVersion = new Version(_ipod.DeviceInfo.Version);
            Version ios83 = new Version("8.3");
            string message = string.Format(LanguageResManager.GetResourceValue("application_id_7"), this.productName);
            if (iosVersion >= ios83)
            {
                ToolsHelperView.OpenConfirmWindow(message, ButtonType.Ok);
            }


            // The app file filter is requested with video support set to false. An empty filter
            // aborts the install before any dialog opens.
            string filter = ToolsHelperView.GetMediaFilter(MenuItemCategory.Apps,false);
           
            if (string.IsNullOrEmpty(filter))
            {
                LogMessager.WriteInfo("Get Apps Filter Error.");
                return;
            }

            string[] appPath = null;
            // A drop import uses the dropped paths, while a normal import opens a multi-select
            // file dialog.
            if (this.IsDropImport)
            {
                if (this.DropFilePathes != null)
                {
                    appPath = this.DropFilePathes;
                }
            }
            else 
            {
                appPath = ToolsHelperView.FileChooseDialog(filter, true);
            }

            // Cancelling the dialog or dropping nothing restores drop handling and clears the drop
            // flag, so the next drop starts from a clean state.
            if (appPath == null || appPath.Count() == 0)
            {
                IsAllowDrop = true;
                this.IsDropImport = false;
                LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            IsAllowDrop = false;
            ProgramValidTools validTool = ProgramValidTools.getInstance();
            // The import runs only after ProgramValidTools accepts. Otherwise the method falls
            // through to re-enable drops.
            bool isValid = validTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
            if (isValid)
            {
                // ImportViewModel receives the chosen paths, the Apps category and this device,
                // and the modal TransferWindow runs the import until the user closes it.
                ImportViewModel importWindowVM = new ImportViewModel(appPath,MenuItemCategory.Apps,_ipod);
                TransferWindow window = new TransferWindow();
                MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                if (mainVM != null)
                {
                    if (mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                    {
                        // The window is tagged with the serial of the main window's current
                        // device, which is read from the main view model rather than from _ipod.
                        window.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                    }
                }
                window.DataContext = importWindowVM;
                var main = MainViewManager.getInstence().MainWindowObject;
                if (main != null)
                    window.Owner = main;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();

                // The drop state is cleared only after the modal window has closed, so the import
                // had the dropped paths for its whole run.
                if (this.IsDropImport)
                {
                    this.IsDropImport = false;
                    this.DropFilePathes = null;
                }

                TransferHelper.OpenResultWindow(false);
                // When the import reports that data changed, the app list is refreshed;
                // RefreshApplication blocks here until that refresh finishes.
                if (importWindowVM.IsRefreshData)
                {
                    RefreshApplication();
                }
            }
            IsAllowDrop = true;
            appPath = null;
            GC.Collect();
        }

        public string GetAppFilter()
        {
            // Returns an empty filter when there is no device or the device reports no iOS
            // version. Otherwise the filter depends on whether the device supports video.
            if (_ipod == null)
                return string.Empty;

            string iosVersion = _ipod.DeviceInfo.Version;
            bool isSupportVideo = _ipod.DeviceInfo.IsSupportVideo;

            string filter = string.Empty;
            if (!string.IsNullOrEmpty(iosVersion))
            {
                filter = ToolsHelperView.GetMediaFilter(MenuItemCategory.Apps, isSupportVideo);
            }

            return filter;
        }
        #endregion

        /// <summary>
        /// Copies a progress report into Status and PercentComplete, each of which raises its own
        /// PropertyChanged.
        /// </summary>
        private void ApplicationManager_AppProgressMessageEvent(int percentComplete, string status)
        {
            Status = status;
            PercentComplete = percentComplete;
        }

        #region Delet Apps action

        /// <summary>
        /// Chooses the singular or plural confirmation by the number of selected apps. A Yes opens
        /// the delete loading window, whose LoadDataEvent starts OnDeleteApplication. With nothing
        /// selected, a "no item selected" message is shown instead.
        /// </summary>
        private void DeleteApplication()
        {
            string mes = "";
            List<ApplicationItemViewModel> apps = GetSelectedAppItems();
            if (apps != null && apps.Count > 0)
            {
                if (apps.Count == 1)
                    mes = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                else
                    mes = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                if (ToolsHelperView.OpenConfirmWindow(mes, ButtonType.YesNO))
                {
                    this._loadWin = new LoadingWindow(TipsType.Delete);
                    this._loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                    _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
                    _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The deletion itself starts only when the loading window raises
                    // LoadDataEvent, and ShowDialog blocks until the worker closes the window.
                    this._loadWin.LoadDataEvent += OnDeleteApplication;
                    this._loadWin.ShowDialog();
                }
            }
            else
            {
                mes = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(mes);
            }



        }

        void OnDeleteApplication()
        {
            Thread deleteAppThread = new Thread(new ThreadStart(() =>
            {
                // The selection is read again on the worker thread, at the time the window
                // signals, rather than being passed in from DeleteApplication.
                List<ApplicationItemViewModel> apps = GetSelectedAppItems();
                if (apps != null && apps.Count > 0)
                {
                    foreach (var appItem in apps)
                    {
                        // Each app is removed from the device and then from the grid on the UI
                        // thread, one app at a time. Rows for apps deleted before an exception
                        // stay removed.
                        this._ipod.AppObject.RemoveApplication(appItem.AppKey, appItem.AppName, false);
                       Application.Current.Dispatcher.Invoke(new Action(() =>
                       {
                           this.ApplicationCollection.Remove(appItem);
                       }));
                    }
                }
                // "No data" is shown once the last row is gone.
                if (this.ApplicationCollection.Count == 0)
                {
                    this.IsHasData = Visibility.Visible;
                }
                else
                {
                    this.IsHasData = Visibility.Collapsed;
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this._loadWin != null)
                    {
                        this._loadWin.Close();
                    }
                }));
            }));

            deleteAppThread.Start();

        }
        #endregion

        #region Transfer Between Device
        /// <summary>
        /// Transfer apps between device 
        /// </summary>
        private void ApplicationBetweenDevice()
        {
            // Moves the selected apps to another device. After a target is chosen, if either
            // device runs iOS 8.4 or later, the selection is split by whether the target already
            // has each app. Only apps the target already has are handed to
            // OpenAbove9ToDeviceWindow. When both devices are older, this whole view model goes to
            // the ordinary to-device window.
            if (_ipod == null)
            {
                return;
            }
            Version oldOSVersion = new Version(_ipod.DeviceInfo.Version);
            Version ios84 = new Version("8.4");
            string message = string.Format(LanguageResManager.GetResourceValue("application_id_7"), this.productName);
            bool isWarning = true;
            ChooseTargetDevice();
            if (targetiPod == null)
            {
                return;
            }
            // Either side alone at 8.4 or later is enough. For example, a source on 8.1 and a
            // target on 9.0 take this branch.
            if (oldOSVersion >= ios84 || (new Version(targetiPod.DeviceInfo.Version) >= ios84))
            {
                if (isWarning != false)
                {
                    #region
                    // Both lists are created on first use and emptied on later calls, so each
                    // transfer starts from an empty split.
                    if (verifyItems == null)
                    {
                        verifyItems = new List<ApplicationItemViewModel>();
                    }
                    if (tarDeviceNotExistApps == null)
                    {
                        tarDeviceNotExistApps = new List<ApplicationItemViewModel>();
                    }
                    if (verifyItems != null && verifyItems.Count > 0)
                    {
                        verifyItems.Clear();
                    }

                    if (tarDeviceNotExistApps != null && tarDeviceNotExistApps.Count > 0)
                    {
                        tarDeviceNotExistApps.Clear();
                    }

                    List<ApplicationItemViewModel> sourceAppItems = GetSelectedAppItems();
                    if (sourceAppItems != null && sourceAppItems.Count > 0)
                    {
                        if (appTargetVMItems != null)
                        {
                            // For example, if A, B and C are selected and the target lists A and
                            // C, then A and C go to verifyItems and B goes to
                            // tarDeviceNotExistApps.
                            foreach (var item in sourceAppItems)
                            {
                                var tempItem = appTargetVMItems.Find(targetVM => targetVM.AppKey == item.AppKey);
                                if (tempItem != null)
                                {
                                    verifyItems.Add(item);
                                }
                                else
                                {
                                    tarDeviceNotExistApps.Add(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                        return;
                    }

                    bool canContinue = true;

                    // With apps missing on the target, OpenNeedInstallAppInfo shows which ones to
                    // install and returns false, so nothing is transferred on that call, even apps
                    // the target already has.
                    canContinue = OpenNeedInstallAppInfo();

                    // The transfer window opens only when the user chose to continue and at least
                    // one selected app already exists on the target.
                    if (canContinue && verifyItems.Count > 0)
                    {
                        LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 1--------------");
                        TransferHelper.OpenAbove9ToDeviceWindow(this, _ipod, targetiPod, verifyItems);
                        LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 2--------------");

                    }

                    #endregion
                }
            }
            else
            {
                LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 1--------------");
                // On the older path the whole view model is passed, so the to-device window works
                // from this page's own selection.
                TransferHelper.OpenToDeviceWindow(this, _ipod);
                LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 2--------------");
            }
        }
        /// <summary>
        /// Show a Window displaying the apps where is not exist in target device 
        /// So ask user if continue to transfer apps between device 
        /// </summary>
        /// <returns>ture is continue otherwise cancel</returns>
        private bool OpenNeedInstallAppInfo()
        {
            // Runs its dialogs on the UI thread. It first asks Continue or Cancel, with the
            // singular text for zero or one app and the plural text for more. If the user
            // continues while apps are missing on the target, it lists them in an OK-only window
            // and returns false.
            bool result = true;
           System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
           {
               string message = "";
               if (verifyItems.Count > 1)
               {
                   message = string.Format(LanguageResManager.GetResourceValue("Above9ToDeviceCopyTipsDou"), this._ipod.DeviceInfo.DeviceName, targetiPod.DeviceInfo.DeviceName);
               }
               else
               {
                   message = string.Format(LanguageResManager.GetResourceValue("Above9ToDeviceCopyTipsSin"), this._ipod.DeviceInfo.DeviceName, targetiPod.DeviceInfo.DeviceName);
               }
               result = ToolsHelperView.OpenConfirmWindow(message, ButtonType.ContinueCancel);
               // Missing apps are listed only after the user chose Continue; a Cancel returns
               // false straight away.
               if (result && tarDeviceNotExistApps.Count > 0)
               {
                   if (tarDeviceNotExistApps.Count > 1)
                   {
                       message = string.Format(LanguageResManager.GetResourceValue("Above9AppToDeviceTipsDou"), this._ipod.DeviceInfo.DeviceName, targetiPod.DeviceInfo.DeviceName);
                   }
                   else
                   {
                       message = string.Format(LanguageResManager.GetResourceValue("Above9AppToDeviceTipsSin"), this._ipod.DeviceInfo.DeviceName, targetiPod.DeviceInfo.DeviceName);
                   }

                   AppNeedInstallCategory window = new AppNeedInstallCategory();
                   AppNeedInstallCategoryViewModel windVM = new AppNeedInstallCategoryViewModel(tarDeviceNotExistApps);
                   windVM.OkVisual = Visibility.Visible;
                   windVM.ContinueVisual = Visibility.Collapsed;
                   windVM.CancelVisual = Visibility.Collapsed;
                   window.DataContext = windVM;
                   windVM.Title = message;
                   window.Owner = MainViewManager.getInstence().MainWindowObject;
                   window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                   window.ShowDialog();
                   // After the list window is shown, the result is always false, so the user must
                   // install those apps and start the transfer again.
                   result = false;
               }
             
           
           }));
            return result;
        }


        /// <summary>
        /// Choose the device which will be going to transfer to it .
        /// </summary>
        private void ChooseTargetDevice()
        {
            // Result codes: 0 means a target was obtained, -2 means loading failed and a message
            // is shown, and -1 means the dialog was closed without confirming, which shows
            // nothing. When the selection panel cannot be initialised, no dialog opens and the
            // view model's targetPod alone decides between 0 and -2.
            int returnResult = -1;
            ToDeviceCategoryViewModel winVM = new ToDeviceCategoryViewModel(this._ipod);
            Boolean isInitSucceed = winVM.InitSelectDevicesPanel();
            if (isInitSucceed)
            {
                ToDeviceCategory window = new ToDeviceCategory();
                var mainVM = MainViewManager.getInstence().MainWindowVM;
                if (mainVM != null)
                {
                    if (mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                    {
                        window.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                    }
                }
                window.DataContext = winVM;
                window.Owner = MainViewManager.getInstence().MainWindowObject;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
                // A confirmed dialog with no device chosen counts as a load failure, not as a
                // cancel.
                if (window.DialogResult == true && winVM.targetPod != null)
                {
                    returnResult = 0;
                }
                else if (window.DialogResult == true)
                {
                    returnResult = -2;
                }
            }
            else
            {
                if (winVM.targetPod != null)
                {
                    returnResult = 0;
                }
                else
                {
                    returnResult=-2;            
                }
            }

            // targetiPod takes the dialog's device whatever the result code is.
            // ApplicationBetweenDevice stops only when it is null.
            targetiPod = winVM.targetPod;
            if (returnResult == 0)
            {
              MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
              if (mainVM != null)
              { 
                 var deviceManageVM = mainVM.GetDeviceManageViewModel(targetiPod);
                 if (deviceManageVM != null) 
                 {
                    // The target's app page is found through the main window, the target's device
                    // management view model and the cached page whose serial matches the target. A
                    // failure at any step leaves appTargetVMItems as it was.
                    CachePageModel tempPage = deviceManageVM.CachePageList.Find(c => c.SerialNo == targetiPod.DeviceInfo.SerialNumber);
                    if (tempPage != null)
                    {
                        var appVM = tempPage.GetPageViewModel(MenuItemCategory.Apps.ToString());
                        if (appVM != null && appVM is ApplicationViewModel)
                        {
                             var appViewModel = appVM as ApplicationViewModel;
                             // When the target's page has no rows yet, its details are loaded
                             // synchronously, so the snapshot below reflects the target's current
                             // apps.
                             if (appViewModel.ApplicationCollection == null || appViewModel.ApplicationCollection.Count == 0)
                            {
                                  appViewModel.LoadAppDetailData();                                                                                   
                            }
                             // A List copy of the target's rows, so the key lookups in
                             // ApplicationBetweenDevice do not iterate the target's live
                             // collection.
                             this.appTargetVMItems = appViewModel.ApplicationCollection.ToList();
                         }
                     }
                  }
               }
            }
            else if(returnResult==-2)
            {
                // This message is a fixed English string, unlike the localized messages used
                // elsewhere in the class.
                string message = "Load devices is failed. please reconnect your device and continue.";
                ToolsHelperView.OpenMessageWindow(message);
                LogMessager.WriteInfo(message);
            }
        }

        #endregion

        /// <summary>
        /// Get the transfer type.
        /// </summary>
        
        private void GetAppConfigInfo(string _serialnumber)
        {
            // The device is looked up again by serial, into a local that hides the _ipod field.
            // When no device matches, every export type and flag keeps its current value.
            IPod _ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
            if (_ipod != null)
            {
                try
                {
                    AppConfigPlist appConfigPlist = new AppConfigPlist(_ipod);
                    this.ExportToiTunesType = appConfigPlist.AppExportToiTunesType;
                    this.ExportToPCType = appConfigPlist.AppExportToPCType;
                    this.ExportToDeviceType = appConfigPlist.AppExportToDeviceType;
                    this.IsImportJustData = appConfigPlist.IsAppImportJustData;
                    this.IsUpgrade = appConfigPlist.IsAppUpgrade;
                    this.IsDowngrade = appConfigPlist.IsAppDowngrade;
                }
                catch (Exception ex)
                {
                    // Any exception while reading the config plist is logged as a warning, and
                    // then all three export types become Full and all three flags become true.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Warning);
                    this.ExportToiTunesType = IPhoneConnector.ArchiveTypeEnum.Full;
                    this.ExportToPCType = IPhoneConnector.ArchiveTypeEnum.Full;
                    this.ExportToDeviceType = IPhoneConnector.ArchiveTypeEnum.Full;
                    this.IsImportJustData = true;
                    this.IsUpgrade = true;
                    this.IsDowngrade = true;
                }
            }
        }

        /// <summary>
        /// switch tabcontrol 
        /// </summary>
        private void BackToDeviceManageViewMethod()
        {
            // Raises the event only when it has subscribers, so an unsubscribed view model does
            // nothing here.
            if (this.BackToManagementEvent != null)
            {
                this.BackToManagementEvent();
            }
        }

        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (this.LeafContentSwitchMenuVisibilityEvent != null)
            {
                // Only the exact lowercase string "true" selects true; "True", null or anything
                // else sends false.
                if (para == "true")
                {
                    this.LeafContentSwitchMenuVisibilityEvent(true);
                }
                else {
                    this.LeafContentSwitchMenuVisibilityEvent(false);
                }
            }
        }

        /// <summary>
        /// Create a viewmodel of AppDocBrowse
        /// </summary>
        /// <param name="appItem"></param>
        /// <returns></returns>
        public AppDocBrowseViewModel CreateAppDocBrowseViewModel(ApplicationItemViewModel  appItem)
        {
            // The document browser opened from the app list is set to app-explore mode with file
            // drops turned off.
            AppDocBrowseViewModel appBrowseViewModel = new AppDocBrowseViewModel(_ipod, appItem);
            appBrowseViewModel.FileSystemViewModel.IsAllowFileDrop = false;
            appBrowseViewModel.FileSystemViewModel.IsAppExplore = true;
            return appBrowseViewModel;
        }

        /// <summary>
        /// The totals passed to StatisticalDatas come from the visible rows, but the menu count
        /// comes from the full AppEntryList. For example, with 40 apps and a search showing 3, the
        /// totals cover the 3 shown rows while CountNumber stays 40. A null AppEntryList only
        /// writes a log entry.
        /// </summary>
        private  void StatisticalAppData()
        {
            int totalItems = 0;
            long totalSize = 0;
            if (this.AppEntryList != null)
            {
                if (this.AppEntryList.Count > 0)
                {
                    totalItems = this.ApplicationCollection.Count;
                    // The sum uses each row's raw ApplicationEntry.AppSize, not the formatted size
                    // text.
                    totalSize = this.ApplicationCollection.Sum(a => a.ApplicationEntity.AppSize);
                }
                else
                {
                    totalItems = 0;
                    totalSize = 0;
                }

                StatisticalDatas(totalItems, totalSize);
                this.menuItemModel.CountNumber = this.AppEntryList.Count;
                this.menuItemModel.IsBtnEnabled = true;
            }
            else
            {
                LogMessager.WriteInfo("----Error----:Null refrence happened here line 1403");
            }                
        }

        /// <summary>
        /// Reports the menu count, which StatisticalAppData keeps equal to the full AppEntryList
        /// count, not to the number of visible rows.
        /// </summary>
        public override int  GetExportCount()
        {
            return menuItemModel.CountNumber;
        }

        /// <summary>
        /// Exports every row of ApplicationCollection to the PC on the calling thread, using the
        /// same per-app steps as DoTransfer. It does not start a thread, apply the free-item cap,
        /// or call PrepareData or TransferCompleted. If the shared transfer is already cancelled,
        /// every row is recorded as skipped and nothing runs.
        /// </summary>
        public override void ExportAllToPc()
        {
            if (this.ApplicationCollection != null && this.ApplicationCollection.Count > 0)
            {
                SingleTransfer transfer = SingleTransfer.GetInstance();
                if (transfer.IsBreak)
                {
                    foreach (var app in this.ApplicationCollection)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                    }
                    return ;
                }
                SettingModel settingModel = SettingModel.GetInstance();
                IPhoneConnector.ArchiveTypeEnum archiveType = settingModel.IsExportAppOnlyToPC ? IPhoneConnector.ArchiveTypeEnum.SIMBA : IPhoneConnector.ArchiveTypeEnum.Full;
                transfer.OnCurrentState(LanguageResManager.GetResourceValue("application_id_0"), MenuItemCategory.Apps);
                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_0"));
                // The folder always comes from the transfer service; drag-export settings are not
                // consulted here.
                string exportFolderPath = transfer.GetExportPath(this.menuItemModel.ItemCategory);
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(exportFolderPath));
                // The space check covers all visible rows, so a search-filtered grid exports and
                // checks only the apps it shows.
                if (drive.AvailableFreeSpace > this.ApplicationCollection.ToList().Sum(p => p.ApplicationEntity.AppSize))
                {
                    LogMessager.WriteInfo("Export directory:" + exportFolderPath);
                    LogMessager.WriteInfo("Step:export all app to pc");
                    foreach (var app in this.ApplicationCollection)
                    {                      
                        CurrName = app.AppName;
                        transfer.OnprogressMessage(CurrName);
                        if (transfer.IsBreak)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                        }
                        else
                        {
                            appManager.TransSingleValueEvent += new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);
                            appManager.CompressSingleApp(app.ApplicationEntity, archiveType);
                            appManager.TransSingleValueEvent -= new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);

                            transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                            string compressedFilePath = "/ApplicationArchives/" + app.AppKey + ".zip";
                            if (_ipod.FileSystem.FileExists(compressedFilePath))
                            {
                                string destFileName = app.AppName + "-" + app.Version;
                                if (archiveType == IPhoneConnector.ArchiveTypeEnum.Full)
                                {
                                    destFileName = destFileName + "-full";
                                }

                                destFileName = DirectoryNameValidater.CorrectFileName(destFileName);

                                string destFilePath = transfer.GetGenarateFilePath(exportFolderPath, destFileName, ".ipa");
                                try
                                {
                                    if (transfer.IsBreak)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                                    }
                                    else
                                    {
                                        transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName);
                                        _ipod.FileSystem.CopyFileFromDevice(compressedFilePath, destFilePath);

                                        transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                                    }
                                }
                                catch (IOException ioEx)
                                {
                                    LogMessager.WriteInfo("transfer app error :" + ioEx.ToString());
                                }
                                finally
                                {
                                  if (_ipod.FileSystem.FileExists(compressedFilePath))
                                  {
                                      appManager.RemoveAppArchive(app.AppKey);
                                  }
                                }
                            }
                            else
                            {
                                ResultDataManager.getInstence().AddFailedToCollection(compressedFilePath, "MSG_TranResult_Failed_Not_Existed");
                                LogMessager.WriteInfo("compress app fail:" + app.AppKey);
                            }
                        }

                        transfer.OneItemCompleted(app.AppName);
                        if (transfer.CurrentItems == transfer.TotalItems)
                        {
                            break;
                        }
                        transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                    }
                    LogMessager.WriteInfo("Step:export all app to pc finished");
                }
                else
                { 
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                }
            }
        }

        /// <summary>
        /// Exports every visible row to iTunes on the calling thread. It marks IsAddedDataToiTunes
        /// before the loop, skips apps already in the library, and does not overwrite an existing
        /// .ipa. The .ipa is added to the library only when the copy left a file behind.
        /// </summary>
        public override void ExportAllToItunes()
        {
            if (this.ApplicationCollection != null && this.ApplicationCollection.Count > 0)
            {
                SingleTransfer transfer = SingleTransfer.GetInstance();
                if (transfer.IsBreak)
                {
                    foreach (var app in this.ApplicationCollection)
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                    }
                    return;
                }

                SettingModel settingModel = SettingModel.GetInstance();
                IPhoneConnector.ArchiveTypeEnum archiveType = settingModel.IsExportAppOnlyToPC ? IPhoneConnector.ArchiveTypeEnum.SIMBA : IPhoneConnector.ArchiveTypeEnum.Full;
                transfer.OnCurrentState(LanguageResManager.GetResourceValue("application_id_0"), MenuItemCategory.Apps);
                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_0"));
                string exportFolderPath = Path.Combine(ToolsHelperView.ExportDefaultiTunesPath(), "Mobile Applications");
                if (!Directory.Exists(exportFolderPath))
                {
                    Directory.CreateDirectory(exportFolderPath);
                }
                var iTunesTrackCOM = new iTunesAnalyze.iTunesLibCom.TrackCOM();
                if (iTunesTrackCOM.SetiTunesWindowMinmized())
                {
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(exportFolderPath));
                    if (drive.AvailableFreeSpace > this.ApplicationCollection.ToList().Sum(p => p.ApplicationEntity.AppSize))
                    {
                        // The flag is raised before any copy, so it is set even when every app
                        // ends up skipped.
                        iTunesLibraryViewModel.IsAddedDataToiTunes = true;
                        LogMessager.WriteInfo("Step:export all app to itunes");
                        foreach (var app in this.ApplicationCollection)
                        {
                            CurrName = app.AppName;
                            transfer.OnprogressMessage(CurrName);
                            if (transfer.IsBreak)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                            }
                            else
                            {
                                CommoniTunes commoniTunes = CommoniTunes.getInstence();
                                if (!commoniTunes.IsiTunesLibraryAppExist(app.AppKey, IPhoneConnector.ServerDataClasses.dataclass.MobileApplication))
                                {
                                    appManager.TransSingleValueEvent += new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);
                                    appManager.CompressSingleApp(app.ApplicationEntity, archiveType);
                                    appManager.TransSingleValueEvent -= new AppManager.TransSingleValueHanlder(ApplicationTransSingleValueEvent);

                                    transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                                    string compressedFilePath = "/ApplicationArchives/" + app.AppKey + ".zip";
                                    if (_ipod.FileSystem.FileExists(compressedFilePath))
                                    {
                                        string destFileName = app.AppName + "-" + app.Version;
                                        if (archiveType == IPhoneConnector.ArchiveTypeEnum.Full)
                                        {
                                            destFileName = destFileName + "-full";
                                        }

                                        destFileName = DirectoryNameValidater.CorrectFileName(destFileName);

                                        string destFilePath = transfer.GetGenarateFilePath(exportFolderPath, destFileName, ".ipa");
                                        try
                                        {
                                            // When the generated path already exists, the copy and
                                            // the library add are both skipped, but the device
                                            // archive is still removed in the finally block.
                                            if (!File.Exists(destFilePath))
                                            {
                                                if (transfer.IsBreak)
                                                {
                                                    ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                                                }
                                                else
                                                {
                                                    transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName);
                                                    _ipod.FileSystem.CopyFileFromDevice(compressedFilePath, destFilePath);
                                                    // The library add depends on the file actually
                                                    // existing after the copy; otherwise only an error
                                                    // line is logged.
                                                    if (File.Exists(destFilePath))
                                                    {
                                                        iTunesTrackCOM.AddFileToiTunesLib(destFilePath);
                                                    }
                                                    else
                                                    {
                                                        LogMessager.WriteInfo("-----error-----:export app to itunes error");
                                                    }
                                                    transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("application_id_3") + app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                                                }
                                            }
                                        }
                                        catch (IOException ioEx)
                                        {
                                            LogMessager.WriteInfo("transfer app error :" + ioEx.ToString());
                                        }
                                        finally
                                        {
                                            if (_ipod.FileSystem.FileExists(compressedFilePath))
                                            {
                                                appManager.RemoveAppArchive(app.AppKey);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ResultDataManager.getInstence().AddFailedToCollection(compressedFilePath, "MSG_TranResult_Failed_Not_Existed");
                                        LogMessager.WriteInfo("compress app fail:" + app.AppKey);
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo("itunes already exist this app:" + app.AppName);
                                    ResultDataManager.getInstence().AddSkipToCollection(app.AppName);
                                }
                            }

                            transfer.OneItemCompleted(app.AppName);
                            if (transfer.CurrentItems == transfer.TotalItems)
                            {
                                break;
                            }
                            transfer.OnStepChangedMessage(app.AppName + LanguageResManager.GetResourceValue("application_id_2"));
                        }
                        LogMessager.WriteInfo("Step:export all apps to itunes finished");
                    }
                    else
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                    }
                }
            }
        }


        #region Search method
        /// <summary>
        /// Search content with keywords.
        /// </summary>
        /// <param name="searchString"></param>
        public override  void SearchData(string searchString)
        {
            // Stores the search text and shows the loading window only when CheckIsSearch says the
            // visible rows must change. The window's LoadDataEvent then starts
            // OnSerarchApplication.
            SearchString = searchString;
            if (CheckIsSearch())
            {
                _loadWin = new LoadingWindow(TipsType.Delete);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                var msg = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadWin.SetLoadingTips(msg);
                _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
                _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this._loadWin.LoadDataEvent += OnSerarchApplication;
                this._loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// With empty search text, a reload is needed only when the visible rows differ in number
        /// from AppEntryList. For example, showing 3 of 40 apps after the box is cleared means 3
        /// differs from 40, which returns true. With search text, a search runs whenever
        /// AppEntryList has at least one entry.
        /// </summary>
        private bool CheckIsSearch()
        {
            bool rtn = false;      

            int count = ApplicationCollection.Count;
            if (string.IsNullOrEmpty(SearchString))
            {
                if (AppEntryList.Count != count)
                {
                    rtn = true;
                }
                else
                {
                    rtn = false;
                }
            }
            else
            {
                if (AppEntryList == null || AppEntryList.Count == 0)
                {
                    rtn = false;
                }
                else
                {
                    rtn = true;
                }
            }

            return rtn;
        }

        private void OnSerarchApplication()
        {
            Thread searchAppThread = new Thread(new ThreadStart(() =>
            {
                // The grid is cleared on the UI thread first, so if the search matches nothing the
                // grid simply stays empty.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ApplicationCollection.Clear();
                }));        
                List<ApplicationEntry> appEntryTemps = null;
                // Empty text reloads the full list, and LoadAppData rebuilds every row from the
                // stored entries.
                if (string.IsNullOrEmpty(SearchString))
                {
                    LoadAppData(AppEntryList);
                }
                else
                {
                    // Matching is a substring test on lower-cased names. For example, "map"
                    // matches "Maps" and "Google Maps" but not "Mail".
                    appEntryTemps = AppEntryList.FindAll(t => t.AppName.ToLower().Contains(SearchString.ToLower()));
                    if (appEntryTemps != null && appEntryTemps.Count() > 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ApplicationCollection.Clear();
                        })); 
                        LoadAppData(appEntryTemps);
                    }
                }  
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The totals and the loading window's close run together on the UI thread
                    // after the rows have been rebuilt, so the statistics describe the filtered
                    // rows.
                    StatisticalAppData();
                    if (_loadWin != null)
                    {
                        _loadWin.Close();
                    }
                }));

            }));

            searchAppThread.Start();
        }

        /// <summary>
        /// Returns the ApplicationEntry of every visible row whose AppKey is not in targetApps, or
        /// all visible entries when targetApps is null or empty. For example, rows A, B and C with
        /// targetApps holding B give A and C. It returns null rather than an empty list when there
        /// are no rows.
        /// </summary>
        public List<ApplicationEntry> CollectAppDatas(ObservableCollection<ApplicationItemViewModel> targetApps)
        {
            if (ApplicationCollection == null || ApplicationCollection.Count == 0)
            {
                return null;
            }
            List<ApplicationEntry> infos = new List<ApplicationEntry>();
            IEnumerable<ApplicationItemViewModel> tempVMs;
            if (targetApps == null || targetApps.Count == 0)
            {
                foreach (var vm in ApplicationCollection)
                {
                    infos.Add(vm.ApplicationEntity);
                }
            }
            else
            {
                foreach (var vm in ApplicationCollection)
                {
                    // Each row is compared against the whole targetApps collection, so the cost
                    // grows with the product of the two counts.
                    tempVMs = targetApps.Where(t => t.AppKey == vm.AppKey);
                    if (tempVMs == null || tempVMs.Count() == 0)
                    {
                        infos.Add(vm.ApplicationEntity);
                    }
                }
            }

            return infos;
        }
        #endregion
    }
}
