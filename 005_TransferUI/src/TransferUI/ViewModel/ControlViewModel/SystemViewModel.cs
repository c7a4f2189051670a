/*
 * Backs a WPF file-browser view over a connected device's file system, in one of four modes picked
 * by the constructor: the ordinary or jailbreak file system, a user storage folder, crash logs
 * reached through a native handle, or an application's documents. Navigation goes through
 * GetChildren, which opens a modal loading window; that window's LoadDataEvent starts a worker
 * thread that lists the folder and pushes rows into DataItems through the dispatcher, while
 * backward and forward lists record visited folders. Export, import, device-to-device copy, delete
 * and rename run on worker threads and report through the SingleTransfer singleton or a loading
 * window. The copy paths share the TotalSize and CurrentSize fields for progress, and mode flags
 * set once in the constructor steer each operation to the crash-log calls or to fileSystem.
 */
using CalrivioPodLib;
using CalrivioPodLib.Entity;
using CalrivioPodLib.Transfer.ResultData;
using IPhoneConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Threading;
using TransferUI.Converts.IconConvert;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.ViewModel.WindowViewModel;
using MessageBox = System.Windows.MessageBox;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// Overrides the DataBaseViewModel hooks for loading and exporting; the export-all,
    /// export-count and search overrides do nothing here.
    /// </summary>
    public class SystemViewModel : DataBaseViewModel
    {
        /// <summary>
        /// Native handle passed to the crash-log calls on _iphone (listing, entry info and file
        /// copy). While crash logs are being listed, a value of IntPtr.Zero stops the loop before
        /// the next entry's info is fetched.
        /// </summary>
        private IntPtr _crashLogPtr = IntPtr.Zero;
        /// <summary>
        /// Icon cache shared by every path that builds rows. File icons are keyed by
        /// Path.GetExtension, which keeps the leading dot (".txt"), and all folders share the
        /// single key "folder", so the two kinds of key cannot collide. Each icon is extracted
        /// once, for the first item that needs it, and reused for every later item with the same
        /// key.
        /// </summary>
        private Dictionary<string, System.Windows.Media.ImageSource> allFileIcons = new Dictionary<string, System.Windows.Media.ImageSource>();
        #region Data_Property
        /// <summary>
        /// Raised by BackToDeviceManageViewMethod with no arguments, and only when a handler is
        /// attached.
        /// </summary>
        public delegate void BackToManagementHandl();
        /// <summary>
        /// Raised by LeafContentMenuItemSwitchMethod; isCommand is true only when the command
        /// parameter was the exact string "true".
        /// </summary>
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        private ObservableCollection<FolderItemViewModel> _dataItems = new ObservableCollection<FolderItemViewModel>();
        private IPod _iPod = null;
        /// <summary>
        /// Folder whose contents DataItems shows. Import, rename and folder creation build their
        /// device paths under its FilePath, and navigation pushes it onto a history list before
        /// another folder is loaded.
        /// </summary>
        private FolderItemViewModel currentExpandedFolder = null;
        /// <summary>
        /// Raised while a crash-log listing window is open, so a second crash-log GetChildren call
        /// is ignored until that window closes; the ordinary GetChildren overload does not check
        /// it.
        /// </summary>
        public bool LoadData = false;
        /// <summary>
        /// Modal loading window shared by listing, delete and rename. Each worker sets it back to
        /// null after closing it; the ordinary listing reuses a window still held here instead of
        /// creating a new one.
        /// </summary>
        private LoadingWindow _loadingWindow = null;
        /// <summary>
        /// File system chosen by the constructor, jailbreak or ordinary; listing, size, delete,
        /// rename, folder creation and export calls go through it.
        /// </summary>
        private CalrivioPodLib.IPodDevice.FileSystems.DeviceFileSystem fileSystem = null;
        /// <summary>
        /// Provider obtained from fileSystem.GetProvider(); used for existence checks, raw file
        /// streams and the crash-log calls.
        /// </summary>
        private IPhone _iphone = null;     //IPhone
        /// <summary>
        /// Selects JailbreakFileSystem over FileSystem, and with it the drive letter used as the
        /// root in InitRootFolder and InitCrashLogRootFolder.
        /// </summary>
        private bool isjailbreak = false;
        /// <summary>
        /// 判断是否为应用文档文件系统
        /// </summary>
        private bool _isAppDocFileSystem = false;
        private string _appKey = null;
        /// <summary>
        /// Used as a subfolder name under the Apps export path when app documents are exported.
        /// </summary>
        private string _appName = null;
        /// <summary>
        /// Set only by the two-argument constructor; InitRootFolder then roots browsing at
        /// _userSotragePath instead of the drive letter.
        /// </summary>
        private bool _isUserStorageSystem = false;
        private string _userSotragePath = null;
        /// <summary>
        /// Routes Refresh, OpenFolder, Backward, Forward and export through the crash-log handle
        /// instead of fileSystem.
        /// </summary>
        private bool _isCrashLog = false;
        /// <summary>
        /// 是否从应用中浏览系统文件系统
        /// </summary>
        private bool _isAppExplore = false;
        /// <summary>
        /// When set, Import takes its paths from DropFilePathes instead of opening a dialog; both
        /// are reset right after the import worker starts.
        /// </summary>
        private bool _isDropImport = false;
        private string[] _dropFilePathes;
        /// <summary>
        /// Read when an export is abandoned before its worker starts: drops stay blocked (false) in
        /// app-explore mode and are allowed otherwise. A finished export sets IsAllowFileDrop back
        /// to true regardless.
        /// </summary>
        public bool IsAppExplore
        {
            get
            {
                return _isAppExplore;
            }
            set
            {
                _isAppExplore = value;
            }
        }

        public bool IsDropImport
        {
            get
            {
                return this._isDropImport;
            }

            set
            {
                this._isDropImport = value;
            }
        }

        public string[] DropFilePathes
        {
            get
            {
                return this._dropFilePathes;
            }

            set
            {
                this._dropFilePathes = value;
            }
        }

        /// <summary>
        /// 是否允许文件拖拽
        /// </summary>
        private bool _isAllowFileDrop = true;
        /// <summary>
        /// ExportSelectedItemsToPC sets this to false while an export is being prepared or running,
        /// and the export worker sets it back to true when it finishes.
        /// </summary>
        public bool IsAllowFileDrop
        {
            set
            {
                _isAllowFileDrop = value;
                OnPropertyChanged("IsAllowFileDrop");
            }
            get
            {
                return _isAllowFileDrop;
            }
        }
        /// <summary>
        /// SwitchMenu是否可见
        /// </summary>
        private Visibility _isSwitchMenuVisiable;
        public Visibility IsSwitchMenuVisiable
        {
            set
            {
                _isSwitchMenuVisiable = value;
                OnPropertyChanged("IsSwitchMenuVisiable");
            }
            get
            {
                return _isSwitchMenuVisiable;
            }
        }
        /// <summary>
        /// 是否可见
        /// </summary>
        private Visibility _isAddBtnVisiable;
        /// <summary>
        /// The constructors write the visibility backing fields directly, before the view binds to
        /// the object; later changes go through these setters and raise notifications.
        /// </summary>
        public Visibility IsAddBtnVisiable
        {
            set
            {
                _isAddBtnVisiable = value;
                OnPropertyChanged("IsAddBtnVisiable");
            }
            get
            {
                return _isAddBtnVisiable;
            }
        }
        /// <summary>
        /// Rename是否可见
        /// </summary>
        private Visibility _isRenameVisiable;
        public Visibility IsRenameVisiable
        {
            set
            {
                _isRenameVisiable = value;
                OnPropertyChanged("IsRenameVisiable");
            }
            get
            {
                return _isRenameVisiable;
            }
        }
        /// <summary>
        /// Create是否可见
        /// </summary>
        private Visibility _isCreateVisiable;
        public Visibility IsCreateVisiable
        {
            set
            {
                _isCreateVisiable = value;
                OnPropertyChanged("IsCreateVisiable");
            }
            get
            {
                return _isCreateVisiable;
            }
        }
        /// <summary>
        /// Delete:是否可见
        /// </summary>
        private Visibility _isDeleteVisiable;
        public Visibility IsDeleteVisiable
        {
            set
            {
                _isDeleteVisiable = value;
                OnPropertyChanged("IsDeleteVisiable");
            }
            get
            {
                return _isDeleteVisiable;
            }
        }
        /// <summary>
        /// NewFolder:是否可见
        /// </summary>
        private Visibility _isNewFolderVisiable;
        public Visibility IsNewFolderVisiable
        {
            set
            {
                _isNewFolderVisiable = value;
                OnPropertyChanged("IsNewFolderVisiable");
            }
            get
            {
                return _isNewFolderVisiable;
            }
        }

        /// <summary>
        /// Current folder
        /// </summary>
        public ObservableCollection<FolderItemViewModel> DataItems
        {
            get { return _dataItems; }
            // Replacing the collection raises DataItems so the view rebinds. The crash-log loader
            // replaces the collection wholesale, while the other paths add and remove rows in
            // place.
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// General file-system mode with every edit button visible. Jailbreak picks
        /// JailbreakFileSystem over FileSystem, and _iphone is taken from the provider of whichever
        /// file system was chosen.
        /// </summary>
        public SystemViewModel(IPod pod, MenuItemModel menuItem, bool Jailbreak)
        {
            // Search is hidden in every mode; SearchData is empty in this view model.
            IsSearchVisiable = Visibility.Collapsed;
            _iPod = pod;
            _isAppDocFileSystem = false;
            _isAddBtnVisiable = Visibility.Visible;
            _isRenameVisiable = Visibility.Visible;
            _isCreateVisiable = Visibility.Visible;
            _isDeleteVisiable = Visibility.Visible;
            _isNewFolderVisiable = Visibility.Visible;
            if (menuItem != null)
            {
                menuItemModel = menuItem;
                ItemName = menuItem.MenuItemName;
            }
            if (Jailbreak)
            {
                isjailbreak = true;
                fileSystem = _iPod.JailbreakFileSystem;
            }
            else
            {
                isjailbreak = false;
                fileSystem = _iPod.FileSystem;
            }
            // The direct cast throws InvalidCastException if the provider is not an IPhone.
            _iphone = (IPhone)fileSystem.GetProvider();
        }

        /// <summary>
        /// User storage mode: always uses the ordinary file system and roots browsing at a
        /// general_storage folder on its drive, creating that folder on the device when nothing
        /// exists at the path yet.
        /// </summary>
        public SystemViewModel(IPod pod, MenuItemModel menuItem)
        {
            IsSearchVisiable = Visibility.Collapsed;
            _iPod = pod;
            _isAppDocFileSystem = false;
            _isAddBtnVisiable = Visibility.Visible;
            _isCreateVisiable = Visibility.Visible;
            _isRenameVisiable = Visibility.Visible;
            _isDeleteVisiable = Visibility.Visible;
            _isNewFolderVisiable = Visibility.Visible;
            if (menuItem != null)
            {
                menuItemModel = menuItem;
                ItemName = menuItem.MenuItemName;
            }
            fileSystem = _iPod.FileSystem;
            string storageFolder = "general_storage";
            // The folder name is appended directly to DriveLetter, with no separator inserted
            // between them.
            _userSotragePath = _iPod.FileSystem.DriveLetter + storageFolder;
            _iphone = (IPhone)fileSystem.GetProvider();
            // Creation is attempted only when the cast produced a provider and the path does not
            // already exist.
            if (_iphone != null && !_iphone.ItemExists(_userSotragePath))
            {
                _iphone.CreateDirectory(_userSotragePath);
            }
            // Makes InitRootFolder use _userSotragePath as the root instead of the drive letter.
            _isUserStorageSystem = true;
        }

        /// <summary>
        /// Crash-log mode, which is read-only: add, rename, create, new-folder, delete, switch-menu
        /// and to-device controls are all collapsed. _isAppDocFileSystem is set too, so export
        /// takes the app-document branch, and that branch picks the CrashLogs export path because
        /// _isCrashLog is also set.
        /// </summary>
        public SystemViewModel(IPod pod, MenuItemModel menuItem, bool isJailBreak, bool isCrashLog, IntPtr crashLogPtr)
        {
            IsSearchVisiable = Visibility.Collapsed;
            _iPod = pod;
            _isCrashLog = isCrashLog;
            // A zero handle leaves _crashLogPtr at its IntPtr.Zero default.
            if (crashLogPtr != IntPtr.Zero)
            {
                _crashLogPtr = crashLogPtr;
            }
            if (menuItem != null)
            {
                menuItemModel = menuItem;
                ItemName = menuItem.MenuItemName;
            }
            _isAddBtnVisiable = Visibility.Collapsed;
            _isRenameVisiable = Visibility.Collapsed;
            _isCreateVisiable = Visibility.Collapsed;
            _isNewFolderVisiable = Visibility.Collapsed;
            _isDeleteVisiable = Visibility.Collapsed;
            _isSwitchMenuVisiable = Visibility.Collapsed;
            _isAppDocFileSystem = true;
            // Written to the backing field, so no IsToDeviceVisible change notification is raised
            // here.
            _isToDeviceVisble = Visibility.Collapsed;
            if (isJailBreak)
            {
                isjailbreak = true;
                fileSystem = _iPod.JailbreakFileSystem;
            }
            else
            {
                isjailbreak = false;
                fileSystem = _iPod.FileSystem;
            }
            _iphone = (IPhone)fileSystem.GetProvider();
        }

        /// <summary>
        /// App-document mode, always with the switch menu and to-device button hidden and exports
        /// going to the Apps path under _appName.
        /// </summary>
        public SystemViewModel(IPod pod, bool Jailbreak, string appkey, string appName)
        {
            IsSearchVisiable = Visibility.Collapsed;
            _iPod = pod;
            string majorVersion = _iPod.DeviceInfo.Version.Split('.')[0];
            int version = 0;
            int.TryParse(majorVersion, out version);
            // Only the major version counts: "7.1.2" splits to "7", which is above 5, so only add
            // and delete stay visible. For "5.1", or for text TryParse cannot read (it leaves 0),
            // the branch is skipped and the fields keep their default Visibility.Visible, the
            // first member of the enum.
            if (version > 5)
            {
                _isAddBtnVisiable = Visibility.Visible;
                _isRenameVisiable = Visibility.Collapsed;
                _isCreateVisiable = Visibility.Collapsed;
                _isNewFolderVisiable = Visibility.Collapsed;
                _isDeleteVisiable = Visibility.Visible;
            }
            _isSwitchMenuVisiable = Visibility.Collapsed;
            _isAppDocFileSystem = true;
            IsToDeviceVisible = Visibility.Collapsed;
            _appKey = appkey;
            _appName = appName;
            if (Jailbreak)
            {
                isjailbreak = true;
                fileSystem = _iPod.JailbreakFileSystem;
            }
            else
            {
                isjailbreak = false;
                fileSystem = _iPod.FileSystem;
            }
            _iphone = (IPhone)fileSystem.GetProvider();
        }

        #endregion

        #region Command

        #region Refresh Command

        /// <summary>
        /// Path of the folder shown. In crash-log mode it is also what LoadCrashLogFileItems reads,
        /// with an empty string meaning the crash-log root.
        /// </summary>
        private string _currentPath = "";
        public string CurrentPath
        {
            get
            {
                return _currentPath;
            }
            set
            {
                _currentPath = value;
                OnPropertyChanged("CurrentPath");
            }
        }
        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            // A new RelayCommand is built on every read of the property.
            get { return new RelayCommand(param => { Refresh(); }); }
            set { _refreshCommand = value; }
        }

        /// <summary>
        /// Reloads the folder already shown without touching history: by path through the handle in
        /// crash-log mode, otherwise by re-listing currentExpandedFolder.
        /// </summary>
        private void Refresh()
        {
            if (_isCrashLog)
            {
                GetChildren(_crashLogPtr, CurrentPath);
            }
            else
            {
                GetChildren(currentExpandedFolder);
            }
        }

        #endregion

        #region LoadAppDocFileSystem Method

        /// <summary>
        /// 获取应用文档文件系统
        /// </summary>
        /// <param name="appkey">标记应用的key</param>
        public void LoadAppDocFileSystem(string appkey)
        {
            // InitRootFolder runs on its own thread because its dispatcher calls block on the
            // modal loading window; the caller returns at once.
            Thread LoadThread = new Thread(new ThreadStart(() =>
            {

                InitRootFolder(_iPod, appkey);
            }));
            LoadThread.Start();
        }

        /// <summary>
        /// 初始化底级文件夹
        /// </summary>
        private void InitRootFolder(IPod pod, string appkey)
        {
            // The view and both history lists are reset on the UI thread before the null check, so
            // even with no device the list is emptied and both navigation buttons are disabled.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataItems.Clear();
                forwardHistory.Clear();
                ForwardButtonEnable = false;
                backwardHistory.Clear();
                BackwardButtonEnable = false;
            }));
            if (pod == null)
            {
                return;
            }
            // Root is the drive letter of the file system matching the jailbreak flag, replaced by
            // the storage folder in user-storage mode.
            string rootPath = isjailbreak ? pod.JailbreakFileSystem.DriveLetter : pod.FileSystem.DriveLetter;
            if (_isUserStorageSystem)
            {
                rootPath = _userSotragePath;
            }
            // This synthetic root item becomes currentExpandedFolder inside GetChildren, so it is
            // the entry pushed onto backward history when the user opens a child folder.
            FolderItemViewModel folder = new FolderItemViewModel()
            {
                FilePath = rootPath,
                IsTopFolder = true,
                IsJailbreak = isjailbreak,
                IsFolder = true,
            };
            // Returns only after the loading window closes, because GetChildren shows the window
            // modally inside a synchronous Dispatcher.Invoke.
            GetChildren(folder);
        }
        #endregion

        #region Init CrashLog

        /// <summary>
        /// 初始化底级文件夹
        /// </summary>
        public void InitCrashLogRootFolder(IntPtr crashLogPtr)
        {
            // Same reset as InitRootFolder; the caller's thread waits until the UI thread has
            // cleared the list and both histories.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataItems.Clear();
                forwardHistory.Clear();
                ForwardButtonEnable = false;
                backwardHistory.Clear();
                BackwardButtonEnable = false;
            }));
            if (_iPod == null)
            {
                return;
            }
            string rootPath = isjailbreak ? _iPod.JailbreakFileSystem.DriveLetter : _iPod.FileSystem.DriveLetter;
            FolderItemViewModel folder = new FolderItemViewModel();
            folder.FilePath = rootPath;
            folder.IsTopFolder = true;
            folder.IsJailbreak = isjailbreak;
            folder.IsFolder = true;
            // The crash-log root is listed by passing an empty path, which LoadCrashLogFileItems
            // turns into a ReadDeviceCrashLog call instead of ReadChildDirectory.
            GetChildren(crashLogPtr, string.Empty);
        }

        /// <summary>
        /// Crash-log listing. Nothing happens without a provider or while LoadData shows a listing
        /// window is already open. currentExpandedFolder becomes a bare item holding only the path,
        /// and that bare item is what crash-log history records.
        /// </summary>
        private void GetChildren(IntPtr crashLogPtr, string parentPath)
        {
            if (_iphone != null && !LoadData)
            {
                currentExpandedFolder = new FolderItemViewModel();
                currentExpandedFolder.FilePath = parentPath;
                CurrentPath = parentPath;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // LoadData is raised and lowered within the same dispatcher call, and
                        // ShowDialog blocks between the two, so the flag covers the whole time the
                        // window is open.
                        LoadData = true;
                        //显示加载数据窗口
                        _loadingWindow = new LoadingWindow(true);
                        MainWindow main = MainViewManager.getInstence().MainWindowObject as MainWindow;
                        if (main != null)
                        {
                            _loadingWindow.Owner = main;
                        }
                        _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
                        DataItems.Clear();
                        // The listing is started through the window's LoadDataEvent;
                        // LoadCrashLogFileItems closes the window from its worker when done, which
                        // ends ShowDialog.
                        _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(LoadCrashLogFileItems);
                        _loadingWindow.ShowDialog();
                        LoadData = false;
                    }));
                }
            }
        }

        /// <summary>
        /// Lists the crash-log folder named by CurrentPath on a worker thread: an empty path reads
        /// the crash-log root, anything else its child directory. Each entry's info is fetched on
        /// the worker, while its row is built on the UI thread; entries that are neither file nor
        /// folder are dropped.
        /// </summary>
        private void LoadCrashLogFileItems()
        {
            List<string> viewModels = new List<string>();
            List<FolderItemViewModel> allItems = new List<FolderItemViewModel>();
            Thread thread = new Thread(new ThreadStart(() =>
            {

                //获取data
                if (!string.IsNullOrEmpty(CurrentPath))
                {
                    viewModels = _iphone.ReadChildDirectory(_crashLogPtr, CurrentPath);
                }
                else
                {
                    viewModels = _iphone.ReadDeviceCrashLog(_crashLogPtr);
                }
                if (viewModels != null && viewModels.Count > 0)
                {
                    foreach (string item in viewModels)
                    {
                        // Checked before each entry, so clearing the handle elsewhere cuts the
                        // listing short after the current entry.
                        if (_crashLogPtr == IntPtr.Zero)
                        {
                            break;
                        }
                        IPhoneFileInfo FileInfo = _iphone.GetCrashLogFileInfo(_crashLogPtr, item);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            FolderItemViewModel model = new FolderItemViewModel();
                            if (FileInfo.Type == IPhoneConnector.FileType.File)
                            {
                                model.IsFolder = false;
                                string extension = Path.GetExtension(item);
                                if (!allFileIcons.ContainsKey(extension))
                                {
                                    var fileIcon = IconExtractor.GetIcon(item, false, false);
                                    allFileIcons.Add(extension, fileIcon);
                                }
                                model.FolderItemIcon = allFileIcons[extension];
                            }
                            else if (FileInfo.Type == IPhoneConnector.FileType.Folder)
                            {
                                model.IsFolder = true;
                                if (!allFileIcons.ContainsKey("folder"))
                                {
                                    var folderIcon = IconExtractor.GetIcon(item, false, true);
                                    allFileIcons.Add("folder", folderIcon);
                                }
                                model.FolderItemIcon = allFileIcons["folder"];
                            }
                            else
                            {
                                // Returning from the dispatcher lambda skips only this entry; the
                                // outer loop moves on to the next one.
                                return;
                            }
                            model.Title = FileInfo.Name;
                            // LastEdited is turned into text and its last nine digits dropped,
                            // which is integer division by 1,000,000,000: "1500000000123456789"
                            // becomes 1500000000. That value is converted as a count since 1970
                            // with the device's UTC offset. The text must be longer than nine
                            // characters for the cut to leave a number to parse.
                            long lastEditTime = long.Parse(FileInfo.LastEdited.ToString().Substring(0,
                                                                   FileInfo.LastEdited.ToString().Length - 9));
                            DateTime modifyTime = ToolsHelperView.GetDateTimeFromTimeStamp1970(
                                lastEditTime, _iPod.DeviceInfo.TimeZoneOffsetFromUTC);
                            model.ModifyDate = modifyTime.ToString("yyyy-MM-dd HH:mm");
                            // Formatted here from the raw byte count, whereas the ordinary listing
                            // takes FileSize from the entity as it stands.
                            model.ItemSize = ToolsHelperView.GetFileSizeString(FileInfo.Size, 2, true);
                            model.FilePath = item;
                            model.IsJailbreak = _iPod.IsJailbreaked;
                            // Parent is a new item that holds only CurrentPath, not
                            // currentExpandedFolder itself.
                            FolderItemViewModel viewModel = new FolderItemViewModel();
                            viewModel.FilePath = CurrentPath;
                            model.Parent = viewModel;
                            allItems.Add(model);
                        }));

                        if (allItems.Count > 0)
                        {
                            // The collection is rebuilt after each entry from all rows gathered so
                            // far. OrderBy(!IsFolder) puts false before true, so folders come
                            // first, and because OrderBy is stable each group keeps the order the
                            // device returned.
                            DataItems = new ObservableCollection<FolderItemViewModel>(allItems.OrderBy(p => !p.IsFolder));
                        }
                    }
                }

                // Closing the window ends ShowDialog inside GetChildren, which then resets
                // LoadData to false and lets that dispatcher call return.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    //关闭加载数据窗口
                    if (_loadingWindow != null)
                    {
                        _loadingWindow.LoadDataEvent -= _loadingWindow_LoadDataEvent;
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }
                }));
            }));
            thread.Start();
        }
        #endregion

        #region GetChildren
        /// <summary>
        /// 打开文件夹
        /// </summary>
        /// <param name="folder">需打开的文件夹</param>
        public void OpenFolder(FolderItemViewModel folder)
        {
            // Only folders open. Opening starts a new branch of history: forward history is
            // discarded and the folder being left is pushed onto backward history before the new
            // one loads.
            if (folder != null && folder.IsFolder)
            {
                forwardHistory.Clear();
                ForwardButtonEnable = false;
                backwardHistory.Add(currentExpandedFolder);
                BackwardButtonEnable = true;
                if (_isCrashLog)
                {
                    GetChildren(_crashLogPtr, folder.FilePath);
                }
                else
                {
                    GetChildren(folder);
                }
            }
        }

        /// <summary>
        /// 获取FolderItemViewModel肢体内的子级Folder
        /// </summary>
        /// <param name="parent">需获取子级Folder的父级Folder</param>
        private void GetChildren(FolderItemViewModel parent)
        {
            // The folder and path are set before listing because _loadingWindow_LoadDataEvent
            // reads currentExpandedFolder instead of taking the folder as an argument.
            if (parent != null)
            {
                currentExpandedFolder = parent;
                CurrentPath = parent.FilePath;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        //显示加载数据窗口
                        if (_loadingWindow == null)
                        {
                            // A window still held from an earlier load is reused; each worker sets
                            // the field to null after closing its window, so normally a new one is
                            // created here.
                            _loadingWindow = new LoadingWindow(true);
                        }
                        // Rows are cleared before the window opens, so the list fills from empty
                        // as the worker adds rows.
                        DataItems.Clear();
                        MainViewManager manager = MainViewManager.getInstence();
                        _loadingWindow.Owner = manager.MainWindowObject as MainWindow;
                        _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
                        _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(_loadingWindow_LoadDataEvent);
                        _loadingWindow.ShowDialog();
                    }));
                }
            }
        }

        /// <summary>
        /// Fills DataItems for currentExpandedFolder on a worker thread: all subfolders first, then
        /// all files, each row added through a synchronous dispatcher call so rows appear one at a
        /// time. A null list from either query (the wrappers return null on any exception) adds no
        /// rows of that kind, and the window is still closed at the end.
        /// </summary>
        private void _loadingWindow_LoadDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
                {

                    //获取data
                    List<CalrivioPodLib.Entity.FileInfoEntity> folders = GetAllFolders(currentExpandedFolder.FilePath, currentExpandedFolder.IsJailbreak);
                    if (folders != null && folders.Count > 0)
                    {
                        foreach (var item in folders)
                        {
                            // Stops adding rows once the device reference has been cleared.
                            if (_iPod == null)
                            {
                                break;
                            }
                            // Same nine-digit trimming as the crash-log path, done here on the
                            // worker so only the date conversion and row creation run on the UI
                            // thread.
                            long dateLong = long.Parse(item.LastEditedTime.Substring(0,
                                                                   item.LastEditedTime.Length - 9));
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DateTime modifyTime = ToolsHelperView.GetDateTimeFromTimeStamp1970(
                                    dateLong, _iPod.DeviceInfo.TimeZoneOffsetFromUTC);
                                FolderItemViewModel model = new FolderItemViewModel();
                                model.Title = item.FileName;
                                model.ModifyDate = modifyTime.ToString("yyyy-MM-dd HH:mm");
                                // FileSize is taken as display text straight from the entity.
                                model.ItemSize = item.FileSize;
                                model.IsJailbreak = currentExpandedFolder.IsJailbreak;
                                // Each row keeps the folder it was listed from as Parent and
                                // inherits that folder's jailbreak flag.
                                model.Parent = currentExpandedFolder;
                                model.FilePath = item.FilePath;
                                model.IsFolder = true;
                                if (!allFileIcons.ContainsKey("folder"))
                                {
                                    var folderIcon = IconExtractor.GetIcon(item.FilePath, false, true);
                                    allFileIcons.Add("folder", folderIcon);

                                }
                                model.FolderItemIcon = allFileIcons["folder"];
                                DataItems.Add(model);
                            }));
                        }
                    }

                    List<CalrivioPodLib.Entity.FileInfoEntity> files = GetAllFiles(currentExpandedFolder.FilePath,
                                                                              currentExpandedFolder.IsJailbreak);
                    if (files != null && files.Count > 0)
                    {
                        foreach (var item in files)
                        {
                            if (_iPod == null)
                            {
                                break;
                            }
                            long dateLong = long.Parse(item.LastEditedTime.Substring(0,
                                                                  item.LastEditedTime.Length - 9));
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DateTime modifyTime = ToolsHelperView.GetDateTimeFromTimeStamp1970(
                                    dateLong, _iPod.DeviceInfo.TimeZoneOffsetFromUTC);
                                FolderItemViewModel model = new FolderItemViewModel();
                                model.Title = item.FileName;
                                model.ModifyDate = modifyTime.ToString("yyyy-MM-dd HH:mm");
                                model.ItemSize = item.FileSize;
                                model.IsJailbreak = currentExpandedFolder.IsJailbreak;
                                model.Parent = currentExpandedFolder;
                                model.FilePath = item.FilePath;
                                model.IsFolder = false;
                                // The @ prefix makes no difference here; @extension and extension
                                // name the same local variable.
                                string @extension = Path.GetExtension(item.FilePath);
                                if (!allFileIcons.ContainsKey(@extension))
                                {

                                    var  fileIcon = IconExtractor.GetIcon(item.FilePath, false, false);
                                    allFileIcons.Add(@extension, fileIcon);

                                }
                               model.FolderItemIcon = allFileIcons[extension];              
                                DataItems.Add(model);
                            }));
                        }
                    }

                    // Closing the window ends the modal ShowDialog, so the dispatcher call in
                    // GetChildren returns and its caller continues.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            //关闭加载数据窗口
                            if (_loadingWindow != null)
                            {
                                _loadingWindow.LoadDataEvent -= _loadingWindow_LoadDataEvent;
                                _loadingWindow.Close();
                                _loadingWindow = null;
                            }
                        }));
                }));
            thread.Start();
        }

        /// <summary>
        /// 获取当前parent下，手机里的所有文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<CalrivioPodLib.Entity.FileInfoEntity> GetAllFolders(string path, bool jailBreak)
        {
            // Turns any exception from fileSystem.GetAllFolders into null, which the listing
            // treats as an empty folder list.
            try
            {
                return fileSystem.GetAllFolders(path);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 获取当前parent下，手机里的所有文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<CalrivioPodLib.Entity.FileInfoEntity> GetAllFiles(string path, bool jailBreak)
        {
            // Turns any exception from fileSystem.GetAllFiles into null, which the listing treats
            // as an empty file list.
            try
            {
                return fileSystem.GetAllFiles(path);
            }
            catch (Exception e)
            {
                return null;
            }
        }
        #endregion

        #region Export Data

        /// <summary>
        /// Progress state shared by export, import and device-to-device copy. Each item resets both
        /// fields, TotalSize receives the item's full byte count, and the copy loops add each chunk
        /// or file to CurrentSize.
        /// </summary>
        private long TotalSize = 0;
        private long CurrentSize = 0;

        private ICommand _exportCommand;
        public ICommand ExportCommand
        {
            // CanExecute follows HasSelectedItems, so the command is disabled while no row is
            // selected.
            get { return new RelayCommand(param => { ExportSelectedItemsToPC(); }, para => HasSelectedItems(para)); }
            set { _exportCommand = value; }
        }

        /// <summary>
        /// Exports the selected rows to the PC. An unregistered copy first goes through the
        /// register window; the transfer window is prepared on the calling thread, the copy runs on
        /// a worker, and ShowTransferWindow follows right after the worker starts. With nothing
        /// selected only a message is shown.
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            List<FolderItemViewModel> selectedItems = GetSelectedItems();
            if (selectedItems != null && selectedItems.Count > 0)
            {
                bool result = true;
                // File drops stay blocked from here until the worker finishes or the export is
                // abandoned.
                IsAllowFileDrop = false;
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools pvalid = ProgramValidTools.getInstance();
                    // The register window's return value decides whether the export continues;
                    // false abandons it.
                    result = pvalid.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (result)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    if (!singleT.PrepareTransferWindow(IsDragExport))
                    {
                        // When the transfer window cannot be prepared, drops are restored: still
                        // blocked in app-explore mode, allowed otherwise.
                        IsAllowFileDrop = IsAppExplore ? false : true;
                        return;
                    }
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            ProgramValidTools pvalid = ProgramValidTools.getInstance();
                            // An unregistered copy exports only the first FreeItems rows: with 12
                            // selected and FreeItems of 5, GetRange(0, 5) keeps rows 0 to 4 and
                            // IsExceedLimit marks the cut.
                            if (selectedItems.Count > pvalid.FreeItems)
                            {
                                singleT.IsExceedLimit = true;
                                selectedItems = selectedItems.GetRange(0, pvalid.FreeItems);
                            }
                        }
                        //Prepare Data
                        singleT.PrepareData(selectedItems.Count);
                        singleT.PrepareDataComplted();
                        singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_10"),
                                         MenuItemCategory.System);

                        //combin folder path for export
                        string filePath = null;
                        // Destination folder: a drag export goes to DragExportFolderPath;
                        // otherwise crash logs go under the CrashLogs export path plus
                        // CurrentPath, app documents under the Apps path plus the app name plus
                        // CurrentPath, and ordinary browsing to the System export path.
                        // CurrentPath gets backslashes for slashes and is appended as plain text,
                        // so "/Documents/logs" adds "\Documents\logs".
                        if (_isAppDocFileSystem)
                        {
                            if (IsDragExport)
                            {
                                if (!String.IsNullOrEmpty(DragExportFolderPath))
                                {
                                    filePath = DragExportFolderPath;
                                }
                            }
                            else if (_isCrashLog)
                            {
                                filePath = singleT.GetExportPath(MenuItemCategory.CrashLogs);
                                string path = CurrentPath.Replace("/", "\\");
                                filePath += path;
                            }
                            else
                            {
                                filePath = singleT.GetExportPath(MenuItemCategory.Apps);
                                filePath = Path.Combine(filePath, _appName);
                                string path = CurrentPath.Replace("/", "\\");
                                filePath += path;
                            }
                        }
                        else
                        {
                            if (IsDragExport)
                            {
                                if (!String.IsNullOrEmpty(DragExportFolderPath))
                                {
                                    filePath = DragExportFolderPath;
                                }
                            }
                            else
                            {
                                filePath = singleT.GetExportPath(MenuItemCategory.System.ToString());
                            }
                        }
                        //检查当前系统的剩余空间
                        DriveInfo systemVolume = new DriveInfo(Path.GetPathRoot(filePath));

                        //Export Data
                        ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export System Files," + selectedItems.Count() + " Items-------------------------");
                        // Each row is handled in turn; once IsBreak is set, every remaining row is
                        // recorded as skipped instead of copied.
                        foreach (FolderItemViewModel model in selectedItems)
                        {
                            singleT.OnprogressMessage(model.Title);
                            if (singleT.IsBreak)
                            {
                                ResultDataManager manager = ResultDataManager.getInstence();
                                manager.AddSkipToCollection(model.Title);
                            }
                            else
                            {
                                // Both counters are reset per row so progress inside
                                // CopyFileFromDevice is measured against this row alone.
                                TotalSize = 0;
                                CurrentSize = 0;
                                if (!model.IsFolder)
                                {
                                    // Sizes come from the device: one file length, or the
                                    // recursive sum of a folder's files.
                                    TotalSize = CalculateFileSize(model.FilePath);
                                }
                                else
                                {
                                    TotalSize = CalculateFolderSize(model.FilePath);
                                }
                                // Compared against the free space of the volume holding the
                                // destination root. The test is strictly greater, so a row exactly
                                // as large as the free space is recorded as failed instead of
                                // copied.
                                if (systemVolume.AvailableFreeSpace > TotalSize)
                                {
                                    ExportModel(model, filePath);
                                }
                                else
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("export file failed, space is not enough.");
                                    string Title = Path.GetFileName(model.FilePath);
                                    ResultDataManager manager = ResultDataManager.getInstence();
                                    manager.AddFailedToCollection(Title);
                                }
                            }

                            // Counted as completed whether the row was copied, skipped after a
                            // break, or failed for lack of space.
                            singleT.OneItemCompleted(model.Title);
                        }
                        // A drag export to the desktop refreshes the desktop; the two paths are
                        // compared after ToLower, so case differences do not matter.
                        if (IsDragExport)
                        {
                            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                            if (DragExportFolderPath.ToLower() == desktopPath.ToLower())
                            {
                                ToolsHelperView.RefreshDeskTop();
                            }
                        }
                        singleT.TransferCompleted(IsDragExport);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("----------------------------Export System Files Completed!-------------------------");
                        // Restores drag and drop state for the next export once the worker is
                        // done.
                        IsAllowFileDrop = true;
                        IsDragExport = false;
                        DragExportFolderPath = string.Empty;
                    }));
                    thread.Start();
                    // Runs on the calling thread after the worker has already started.
                    singleT.ShowTransferWindow();
                }
                else
                {
                    IsAllowFileDrop = IsAppExplore ? false : true;
                }
            }
            else
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }
        /// <summary>
        /// 导出FolderItemViewModel
        /// </summary>
        /// <param name="model">FolderItemViewModel</param>
        /// <param name="destFolder">备份路径</param>
        private void ExportModel(FolderItemViewModel model, string destFolder)
        {
            // Recursive copy of one row into destFolder. A file is copied to destFolder plus its
            // Title, corrected by DirectoryNameValidater.CorrectFileName; a folder becomes
            // destFolder plus Title and its children are exported into it, files first, then
            // subfolders. Each local directory is created by the first child exported into it, so
            // a device folder with no entries produces no local folder.
            SingleTransfer singleT = SingleTransfer.GetInstance();
            List<CalrivioPodLib.Entity.FileInfoEntity> folders = new List<CalrivioPodLib.Entity.FileInfoEntity>();
            List<CalrivioPodLib.Entity.FileInfoEntity> files = new List<CalrivioPodLib.Entity.FileInfoEntity>();
            // Checked at every level of recursion, so a break stops a folder export between
            // entries.
            if (singleT.IsBreak)
            {
                return;
            }
            if (model != null)
            {
                //创建文件夹
                string folderName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(model.Title);
                string folderPath = Path.Combine(destFolder, folderName);
                // If the destination cannot be created, the error is logged and this entry returns
                // without adding to the failed list.
                if (!Directory.Exists(destFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(destFolder);
                    }
                    catch (Exception ex)
                    {
                        //记录错误
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("creat backup folder error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        return;
                    }
                }
                //复制文件
                if (!model.IsFolder)
                {
                    singleT.OnprogressMessage(model.Title);
                    if (_isCrashLog)
                    {
                        // Crash-log files are copied through the handle rather than through
                        // fileSystem.
                        _iPod.iPhoneObject.CopyFileFromDeviceByACFhandler(model.FilePath, folderPath, _crashLogPtr);

                    }
                    else
                    {
                        // A file that no longer exists on the device is recorded as failed by its
                        // device path instead of being copied.
                        if (fileSystem.FileExists(model.FilePath))
                        {
                            CopyFileFromDevice(model.FilePath, folderPath);
                        }
                        else
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(model.FilePath);
                        }
                    }
                    return;
                }
                else
                {
                    singleT.OnprogressMessage(model.Title);

                    if (_isCrashLog)
                    {
                        // Crash-log folders are read through the handle, and each child is sorted
                        // into files or folders by its reported type; other types are left out.
                        List<string> viewModels = _iphone.ReadChildDirectory(_crashLogPtr, model.FilePath);
                        if (viewModels != null)
                        {
                            foreach (string item in viewModels)
                            {
                                IPhoneFileInfo FileInfo = _iphone.GetCrashLogFileInfo(_crashLogPtr, item);
                                CalrivioPodLib.Entity.FileInfoEntity entry = new CalrivioPodLib.Entity.FileInfoEntity();
                                entry.FilePath = FileInfo.Path;
                                entry.FileName = FileInfo.Name;
                                if (FileInfo.Type == IPhoneConnector.FileType.File)
                                {
                                    files.Add(entry);
                                }
                                if (FileInfo.Type == IPhoneConnector.FileType.Folder)
                                {
                                    folders.Add(entry);
                                }
                            }

                        }
                    }
                    else
                    {
                        // Children of an ordinary folder come straight from fileSystem, without
                        // the try/catch of the listing wrappers.
                        folders = fileSystem.GetAllFolders(model.FilePath);
                        files = fileSystem.GetAllFiles(model.FilePath);
                    }
                    //获取文件
                    if (files != null && files.Count > 0)
                    {
                        foreach (var f in files)
                        {
                            // Child rows carry only path, title and kind, which is all the
                            // recursive call reads.
                            FolderItemViewModel viewModel = new FolderItemViewModel()
                            {
                                FilePath = f.FilePath,
                                Title = f.FileName,
                                IsFolder = false
                            };
                            ExportModel(viewModel, folderPath);
                        }
                    }
                    //获取文件夹
                    if (folders != null)
                    {
                        foreach (var f in folders)
                        {
                            FolderItemViewModel viewModel = new FolderItemViewModel()
                            {
                                FilePath = f.FilePath,
                                Title = f.FileName,
                                IsFolder = true
                            };
                            ExportModel(viewModel, folderPath);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sourcePath">源文件路径</param>
        /// <param name="destPath">目的文件路径</param>
        private void CopyFileFromDevice(string sourcePath, string destPath)
        {
            // Streams a device file into a new local file in 512 KiB chunks (524,288 bytes) until
            // Read returns 0, adding each chunk to CurrentSize for progress. Exceptions are logged
            // and add the device path to the failed list; a nonzero open state returns before the
            // local file is created.
            try
            {
                using (IPhoneFile byt = new IPhoneFile(_iphone, sourcePath, OpenMode.Read))
                {
                    if (byt._openState != 0)
                    {
                        return;
                    }
                    // File.Create overwrites any local file already at destPath.
                    using (FileStream fs = System.IO.File.Create(destPath))
                    {
                        byte[] buffer = new byte[512 * 1024];
                        while (true)
                        {
                            int count = byt.Read(buffer, 0, buffer.Length);
                            if (count > 0)
                            {
                                fs.Write(buffer, 0, count);

                                CurrentSize += count;
                                if (TotalSize > 0)
                                {
                                    if (SingleTransfer.GetInstance().TotalItems >= 0)
                                    {
                                        // Overall fraction is (bytes of this item done / item size
                                        // + items already completed) / total items. With
                                        // TotalItems 4, CurrentItems 1 and half the item copied:
                                        // (0.5 + 1) × 0.25 = 0.375.
                                        double value = ((double)CurrentSize / TotalSize + SingleTransfer.GetInstance().CurrentItems) * (1.0 / SingleTransfer.GetInstance().TotalItems);
                                        if (value > 0)
                                        {
                                            SingleTransfer.GetInstance().OnProgressValue(value);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("export backupfile error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                ResultDataManager.getInstence().AddFailedToCollection(sourcePath);
            }
        }
        /// <summary>
        /// Byte length of one device file as reported by fileSystem.
        /// </summary>
        private long CalculateFileSize(string Path)
        {
            long size = 0;
            size = fileSystem.GetFileLength(Path);
            return size;
        }

        /// <summary>
        /// Sums every file length under folderPath through fileSystem, each subfolder adding its
        /// own recursive total. Exceptions from fileSystem reach the caller.
        /// </summary>
        private long CalculateFolderSize(string folderPath)
        {
            long size = 0;
            List<CalrivioPodLib.Entity.FileInfoEntity> folders = fileSystem.GetAllFolders(folderPath);
            List<CalrivioPodLib.Entity.FileInfoEntity> files = fileSystem.GetAllFiles(folderPath);
            if (files != null && files.Count > 0)
            {
                foreach (var f in files)
                {
                    size += fileSystem.GetFileLength(f.FilePath);
                }
            }
            if (folders != null)
            {
                foreach (var folder in folders)
                {
                    size += CalculateFolderSize(folder.FilePath);
                }
            }
            return size;
        }

        #endregion

        #region Import Data

        private ICommand _importFilesCommand;
        public ICommand ImportFilesCommand
        {
            // Import(true) offers a multi-select file dialog.
            get { return new RelayCommand(param => { Import(true); }); }
            set { _importFilesCommand = value; }
        }

        private ICommand _importFoldersCommand;
        public ICommand ImportFoldersCommand
        {
            // Import(false) offers a folder picker that returns a single folder.
            get { return new RelayCommand(param => { Import(false); }); }
            set { _importFoldersCommand = value; }
        }

        /// <summary>
        /// Copies local files or folders into currentExpandedFolder on the device. Paths come from
        /// a drag-and-drop list or one of two Windows Forms dialogs; a cancelled dialog leaves the
        /// list empty and nothing happens. Each path is sized, checked against the device's free
        /// space, copied, and shown as a new row only if its target exists on the device
        /// afterwards.
        /// </summary>
        public void Import(bool importFiles)
        {
            List<string> pathList = new List<string>();
            if (IsDropImport)
            {
                if (DropFilePathes != null)
                {
                    pathList = DropFilePathes.ToList();
                }
            }
            else
            {
                if (importFiles)
                {
                    System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                    dialog.Multiselect = true;
                    System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        pathList = dialog.FileNames.ToList();
                    }
                }
                else
                {
                    System.Windows.Forms.FolderBrowserDialog fSelectPath = new System.Windows.Forms.FolderBrowserDialog();
                    System.Windows.Forms.DialogResult result = fSelectPath.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        pathList.Add(fSelectPath.SelectedPath);
                    }
                }
            }
            // Without a current folder there is no target directory, so the import is not started.
            if (pathList != null && pathList.Count > 0 && currentExpandedFolder != null)
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                singleT.PrepareTransferWindow(OperatingType.Import);
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    //Prepare 
                    singleT.PrepareData(pathList.Count);
                    singleT.PrepareDataComplted();
                    singleT.OnCurrentState(LanguageResManager.GetResourceValue("System_id_6"), MenuItemCategory.System);

                    foreach (string localPath in pathList)
                    {
                        string sourceName = Path.GetFileName(localPath);
                        singleT.OnprogressMessage(sourceName);
                        if (singleT.IsBreak)
                        {
                            ResultDataManager manager = ResultDataManager.getInstence();
                            manager.AddSkipToCollection(sourceName);
                        }
                        else
                        {
                            TotalSize = 0;
                            CurrentSize = 0;
                            // A path that is neither an existing file nor folder keeps TotalSize
                            // at 0.
                            if (System.IO.File.Exists(localPath))
                            {
                                TotalSize = CalculateLocalFileSize(localPath);
                            }
                            else if (Directory.Exists(localPath))
                            {
                                TotalSize = CalculateLocalFolderSize(localPath);
                            }
                            // Free space is asked of the device again before each item; a size
                            // equal to the free space still passes.
                            long availableFreeSpace = _iPod.RefreshTotalDataAvailable();
                            if (availableFreeSpace >= TotalSize)
                            {
                                // Returns the path actually used, which differs from the local
                                // name when that name was taken, for example "photo(1).jpg".
                                string targetPath = CopyItemToDevice(localPath, currentExpandedFolder.FilePath);
                                // The row title is the file name of the real target path, so a
                                // numbered copy shows its new name.
                                string uiPath = Path.GetFileName(targetPath);
                                #region Modify for Bug 09853
                                uiPath = uiPath.Replace("\\", "/");
                                #endregion end. 
                                // Existence of the target is the only success test, because
                                // CopyFileToDevice logs its exceptions without reporting them to
                                // the caller.
                                if (_iphone.ItemExists(targetPath))
                                {
                                    FolderItemViewModel model = new FolderItemViewModel();
                                    model.Title = uiPath;
                                    model.FilePath = targetPath;
                                    // Kind comes from the local source, since the row is built
                                    // from the import rather than from a device listing.
                                    model.IsFolder = Directory.Exists(localPath);
                                    model.Parent = currentExpandedFolder;
                                    model.IsJailbreak = currentExpandedFolder.IsJailbreak;
                                    var extension = Path.GetExtension(model.FilePath);
                                    // Icon lookup and the row insert happen together on the UI
                                    // thread.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (!model.IsFolder)
                                        {
                                            if (!allFileIcons.ContainsKey(extension))
                                            {
                                                var fileIcon = IconExtractor.GetIcon(model.FilePath, false, false);
                                                allFileIcons.Add(extension, fileIcon);
                                            }
                                            model.FolderItemIcon = allFileIcons[extension];
                                        }
                                        else
                                        {
                                            if (!allFileIcons.ContainsKey("folder"))
                                            {
                                                var folderIcon = IconExtractor.GetIcon(model.FilePath, false, true);
                                                allFileIcons.Add("folder", folderIcon);
                                            }
                                            model.FolderItemIcon = allFileIcons["folder"];

                                        }
                                        DataItems.Add(model);
                                    }));
                                }
                                else
                                {
                                    ResultDataManager manager = ResultDataManager.getInstence();
                                    manager.AddFailedToCollection(sourceName);
                                }
                            }
                            else
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("import file failed! Space is not enough."));
                                ResultDataManager manager = ResultDataManager.getInstence();
                                manager.AddFailedToCollection(sourceName);
                            }
                        }

                        singleT.OneItemCompleted(sourceName);
                    }
                    singleT.TransferCompleted();

                }));

                thread.Start();
                singleT.ShowTransferWindow();
                // Drop state is cleared right after the worker starts; the worker keeps its own
                // pathList, so clearing DropFilePathes does not affect it.
                if (IsDropImport)
                {
                    IsDropImport = false;
                    DropFilePathes = null;
                }
            }
        }

        /// <summary>
        /// Recursive local-to-device copy. A file goes to a free path from CreatFilePath; a folder
        /// gets a free folder from CreatFolder, then its files and subfolders are copied into it.
        /// Returns the target path, or an empty string when the source is neither file nor folder.
        /// </summary>
        private string CopyItemToDevice(string sourcePath, string directroy)
        {
            string targetPath = "";
            string sourceName = Path.GetFileName(sourcePath);
            string uiTargetPath = Path.Combine(directroy, sourceName);

            #region Modify for 09853
            uiTargetPath = uiTargetPath.Replace("\\", "/"); 
            #endregion end.

            SingleTransfer.GetInstance().OnprogressMessage(sourceName);


            if (System.IO.File.Exists(sourcePath))
            {
                string name = Path.GetFileNameWithoutExtension(sourcePath);
                string extension = Path.GetExtension(sourcePath);
                targetPath = CreatFilePath(_iphone, directroy, name, extension);
                if (!string.IsNullOrEmpty(targetPath))
                {
                    CopyFileToDevice(sourcePath, targetPath);
                }
            }
            else if (Directory.Exists(sourcePath))
            {
                #region Modify for 09853
                targetPath = CreatFolder(_iphone, directroy, sourceName);
                string[] files = null;
                try
                {
                    // A directory that cannot be listed is treated as empty rather than ending the
                    // import; the same holds for its subdirectories below.
                    files = Directory.GetFiles(sourcePath);
                }
                catch
                {
                    files = null;
                }
                if (files != null && files.Length > 0)
                {
                    foreach (string localPath in files)
                    {
                        CopyItemToDevice(localPath, targetPath);
                    }
                }
                string[] directroys = null;
                try
                {
                    directroys = Directory.GetDirectories(sourcePath);
                }
                catch
                {
                    directroys = null;
                }
                if (directroys != null && directroys.Length > 0)
                {
                    foreach (string localPath in directroys)
                    {
                        CopyItemToDevice(localPath, targetPath);
                    }
                }
            }
            #endregion end.
            return targetPath;
        }
        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sourcePath">源文件路径</param>
        /// <param name="destPath">目的文件路径</param>
        private void CopyFileToDevice(string sourcePath, string destPath)
        {
            // Reads the local file in 512 KiB chunks and writes them to the device file until Read
            // returns 0, updating progress with the same formula as CopyFileFromDevice. Exceptions
            // are only logged; Import judges success by whether the target exists.
            try
            {
                using (FileStream fs = File.OpenRead(sourcePath))
                {
                    using (IPhoneFile fss = new IPhoneFile(_iphone, destPath, OpenMode.Write))
                    {
                        #region Modify for 09853
                        byte[] buffer = new byte[512 * 1024];
                        while (true)
                        {
                            int count = fs.Read(buffer, 0, buffer.Length);
                            if (count > 0)
                            {
                                fss.Write(buffer, 0, count);

                                CurrentSize += count;
                                if (TotalSize > 0)
                                {
                                    if (SingleTransfer.GetInstance().TotalItems >= 0)
                                    {
                                        double value = ((double)CurrentSize / TotalSize + SingleTransfer.GetInstance().CurrentItems) * (1.0 / SingleTransfer.GetInstance().TotalItems);
                                        if (value > 0)
                                        {
                                            SingleTransfer.GetInstance().OnProgressValue(value);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("export backupfile error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
        }

        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="fatherFolderPath">父文件夹绝对路径</param>
        /// <param name="folderName">文件夹名称</param>
        /// <returns></returns>
        private string CreatFolder(IPhone phone, string fatherFolderPath, string folderName)
        {
            // Finds a free folder name under fatherFolderPath and creates it there. Path.Combine
            // can join with a backslash, so each candidate is converted to forward slashes before
            // the device is asked. If "Docs" is taken, "Docs(1)", "Docs(2)" and onward are tried
            // until one is free. Returns an empty string when there is no provider.
            if (phone == null) return "";

            string newFolderName = folderName;
            string newFolderPath = Path.Combine(fatherFolderPath, newFolderName);

            #region Modify for 09853
            newFolderPath = newFolderPath.Replace("\\", "/"); 
            #endregion end.

            int i = 1;
            while (true)//循环查找知道找到可用的文件夹名称和文件夹路径为止
            {
                if (!phone.ItemExists(newFolderPath))
                {
                    break;
                }
                else
                {
                    newFolderName = folderName + "(" + i + ")";
                    newFolderPath = Path.Combine(fatherFolderPath, newFolderName);

                    #region Modify for 09853
                    newFolderPath = newFolderPath.Replace("\\", "/"); 
                    #endregion end.

                    i++;
                }
            }
            if (!phone.ItemExists(newFolderPath))
                phone.CreateDirectory(newFolderPath);

            return newFolderPath;
        }

        /// <summary>
        /// 找到一个可用的路径创建文件
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="fatherFolderPath">父文件夹绝对路径</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="suffix">文件后缀</param>
        /// <returns></returns>
        private string CreatFilePath(IPhone phone, string fatherFolderPath, string fileName, string suffix)
        {
            // Builds a free device path for a file. The name is cleaned by
            // SingleTransfer.CorrectFileName and replaced by the Common_id_10 resource text if
            // cleaning leaves it empty or throws; on collision a number in brackets goes before
            // the suffix, "report.txt" becoming "report(1).txt", then "report(2).txt". Returns an
            // empty string for a missing provider or parent path, and CopyItemToDevice then skips
            // the copy.
            if (phone == null) return "";
            string newFileName = "";
            string newFilePath = "";
            if (string.IsNullOrEmpty(fatherFolderPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Father Folder Path is Null.");
                return "";
            }
            //验证fileName是否合法，替换不合法字符为_
            try
            {
                newFileName = SingleTransfer.GetInstance().CorrectFileName(fileName);
                if (string.IsNullOrEmpty(newFileName))
                {
                    fileName = LanguageResManager.GetResourceValue("Common_id_10");
                    newFileName = fileName;
                }
                newFilePath = Path.Combine(fatherFolderPath, newFileName + suffix);
                #region Modify for Bug 09853
                newFilePath = newFilePath.Replace("\\", "/");
                #endregion end. 
            }
            catch (Exception ex)
            {
                #region Modify for 09345
                fileName = LanguageResManager.GetResourceValue("Common_id_10");
                newFileName = fileName;
                newFilePath = Path.Combine(fatherFolderPath, newFileName + suffix);
                #region Modify for Bug 09853
                newFilePath = newFilePath.Replace("\\", "/");
                #endregion end.
                #endregion end.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create File Path is Error. Exception:" + ex.Message);
            }
            //如果文件重名，重新创建可用的文件名和文件路径
            int i = 1;
            while (true)
            {
                if (!phone.ItemExists(newFilePath))
                {
                    break;
                }
                else
                {
                    newFileName = fileName + "(" + i + ")";
                    newFilePath = Path.Combine(fatherFolderPath, newFileName + suffix);
                    #region Modify for Bug 09853
                    newFilePath = newFilePath.Replace("\\", "/");
                    #endregion end.
                    i++;
                }
            }
            return newFilePath;
        }
        #region CalculateItemSize

        /// <summary>
        /// Returns 0 for a path that is not an existing file.
        /// </summary>
        private long CalculateLocalFileSize(string Path)
        {
            long size = 0;
            if (System.IO.File.Exists(Path))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(Path);
                size = fileInfo.Length;
            }
            return size;
        }

        /// <summary>
        /// Sums file lengths under a local folder, adding each subfolder's recursive total; a path
        /// that is not a directory gives 0.
        /// </summary>
        private long CalculateLocalFolderSize(string Path)
        {
            long size = 0;
            if (Directory.Exists(Path))
            {
                System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(Path);
                System.IO.FileInfo[] files = folder.GetFiles();
                if (files != null && files.Length > 0)
                {
                    foreach (System.IO.FileInfo file in files)
                    {
                        size += file.Length;
                    }
                }
                System.IO.DirectoryInfo[] folders = folder.GetDirectories();
                if (folders != null && folders.Length > 0)
                {
                    foreach (System.IO.DirectoryInfo fold in folders)
                    {
                        size += CalculateLocalFolderSize(fold.FullName);
                    }
                }
            }
            return size;
        }
        #endregion end.

        #endregion end.

        #region Delete Data

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                // CanExecute follows HasSelectedItems, so deleting needs at least one selected
                // row.
                return new RelayCommand(param => { Delete(); }, para => HasSelectedItems(para));
            }
            set { _deleteCommand = value; }
        }

        /// <summary>
        /// Asks for confirmation, worded for one item or for several, then opens a modal delete
        /// loading window from a worker through the dispatcher. OnDeleteEvent does the deletion and
        /// reads the selection again itself.
        /// </summary>
        void Delete()
        {
            List<FolderItemViewModel> selectedItems = GetSelectedItems();
            if (selectedItems != null && selectedItems.Count > 0)
            {
                string confirmStr = "";
                if (selectedItems.Count == 1)
                {
                    confirmStr = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    confirmStr = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }
                if (ToolsHelperView.OpenConfirmWindow(confirmStr, ButtonType.YesNO))
                {
                    // The worker only hands the window to the UI thread, so Delete returns without
                    // waiting for the deletion.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _loadingWindow = new LoadingWindow(TipsType.Delete);
                            _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
                            _loadingWindow.Owner = MainViewManager.getInstence().MainWindowObject as MainWindow;
                            _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDeleteEvent);
                            _loadingWindow.ShowDialog();
                        }));
                    }));
                    thread.Start();
                }
            }
            else
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }
        /// <summary>
        /// Deletes each selected item on another worker and confirms each one by checking the path
        /// no longer exists as a file or as a folder, depending on the row's kind. Only confirmed
        /// items are removed from DataItems; items that still exist stay listed with no message.
        /// </summary>
        void OnDeleteEvent()
        {
            List<FolderItemViewModel> selectedItems = GetSelectedItems();
            if (selectedItems != null && selectedItems.Count > 0)
            {
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    foreach (FolderItemViewModel item in selectedItems)
                    {
                        bool delFlag = false;
                        if (_iPod != null)
                        {
                            fileSystem.DeleteItem(item.FilePath);
                            if (!item.IsFolder)
                            {
                                if (!fileSystem.FileExists(item.FilePath))
                                {
                                    delFlag = true;
                                }
                            }
                            else
                            {
                                if (!fileSystem.DirectoryExists(item.FilePath))
                                {

                                    delFlag = true;
                                }
                            }
                            if (delFlag)
                            {
                                if (Application.Current != null)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (DataItems.Contains(item))
                                        {
                                            DataItems.Remove(item);
                                        }
                                    }));
                                }
                            }
                        }
                    }
                    // Without an application object the window is left as it is and the worker
                    // ends.
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (_loadingWindow != null)
                        {
                            _loadingWindow.Close();
                            _loadingWindow = null;
                        }
                    }));
                }));
                thread.Start();
            }
        }

        #endregion

        #region ToAnotherDevice
        /// <summary>
        /// 是否显示至其他设备
        /// </summary>
        private Visibility _isToDeviceVisble;
        public Visibility IsToDeviceVisible
        {
            set
            {
                _isToDeviceVisble = value;
                OnPropertyChanged("IsToDeviceVisible");
            }
            get
            {
                return _isToDeviceVisble;
            }
        }

        private ICommand _toAnotherDeviceCommand;
        public ICommand ToAnotherDeviceCommand
        {
            get
            {
                // Enabled only while a row is selected and another connected iOS device exists.
                return new RelayCommand(param => { ToAnotherDevice(); }, (param) => CanToAnotherDevice());
            }
            set { _toAnotherDeviceCommand = value; }
        }

        /// <summary>
        /// True only when the device manager exists, at least one row is selected and at least one
        /// device from GetOthersCIPod reports IsIosDevice.
        /// </summary>
        private bool CanToAnotherDevice()
        {
            if (CalrivioPodLib.CPod.CIPodManager.getInstence() != null
                && HasSelectedItems(null))
            {
                var ipods = CalrivioPodLib.CPod.CIPodManager.getInstence().GetOthersCIPod(_iPod.DeviceInfo.SerialNumber);
                if (ipods != null && ipods.Count > 0)
                {
                    foreach (var ip in ipods)
                    {
                        if (ip.DeviceInfo.IsIosDevice)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks a target device, then copies the selected rows to it on a worker with progress in
        /// the transfer window. Each item is sized on the source, checked against the target's free
        /// space and copied as a folder tree or a single file.
        /// </summary>
        private void ToAnotherDevice()
        {
            CalrivioPodLib.CPod.CIPodManager podManager = CalrivioPodLib.CPod.CIPodManager.getInstence();
            if (podManager != null)
            {
                IPod targetIpod = null;
                // With more than two connected devices, only the other iOS devices are candidates,
                // and if more than one remains the user picks in DeviceSelWindow, where closing
                // without a result cancels. With two or fewer, the first device whose serial
                // number differs is taken without an iOS check.
                if (podManager.GetAllCIPod().Count > 2)
                {
                    List<IPod> ios_ipods = podManager.GetOthersCIPod(_iPod.DeviceInfo.SerialNumber);
                    if (ios_ipods != null && ios_ipods.Count > 0)
                    {
                        ios_ipods = ios_ipods.FindAll(p => p.DeviceInfo.IsIosDevice);
                    }
                    if (ios_ipods != null && ios_ipods.Count > 1)
                    {
                        DeviceSelWindow win = new DeviceSelWindow();
                        DeviceSelViewModel dvm = new DeviceSelViewModel(_iPod, true);
                        win.DataContext = dvm;
                        MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject as MainWindow;
                        if (mainWindow != null)
                        {
                            win.Owner = mainWindow;
                            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        win.ShowDialog();
                        if (win.Result)
                        {
                            targetIpod = dvm.GetSelectDeviceIPod();
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Zero or one candidate remains here, so Find returns that device or null;
                        // null ends the command without copying.
                        targetIpod = ios_ipods.Find(p => p.DeviceInfo.IsIosDevice);
                    }
                }
                else
                {
                    targetIpod = podManager.GetAllCIPod().Find(p => p.DeviceInfo.SerialNumber != _iPod.DeviceInfo.SerialNumber);
                }
                if (targetIpod != null)
                {
                    List<FolderItemViewModel> selectedItems = GetSelectedItems();
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.PrepareTransferWindow(OperatingType.toDevice);
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        //Prepare 
                        singleT.PrepareData(selectedItems.Count);
                        singleT.PrepareDataComplted();
                        singleT.OnCurrentState(LanguageResManager.GetResourceValue("System_id_6"), MenuItemCategory.System);

                        foreach (var selectItem in selectedItems)
                        {
                            string sourceName = System.IO.Path.GetFileName(selectItem.FilePath);
                            singleT.OnprogressMessage(sourceName);
                            if (singleT.IsBreak)
                            {
                                ResultDataManager manager = ResultDataManager.getInstence();
                                manager.AddSkipToCollection(sourceName);
                            }
                            else
                            {
                                TotalSize = 0;
                                CurrentSize = 0;
                                // Existence and size are checked on the source device's ordinary
                                // FileSystem.
                                if (_iPod.FileSystem.FileExists(selectItem.FilePath))
                                {
                                    TotalSize = CalculateDeviceFileSize(selectItem.FilePath, _iPod);
                                }
                                else if (_iPod.FileSystem.DirectoryExists(selectItem.FilePath))
                                {
                                    TotalSize = CalculateDeviceFolderSize(selectItem.FilePath, _iPod);
                                }
                                long availableFreeSpace = targetIpod.RefreshTotalDataAvailable();
                                // When the target lacks space, the item is neither copied nor
                                // recorded as failed; it is still counted as completed below.
                                if (availableFreeSpace >= TotalSize)
                                {
                                    string targetPath = "";
                                    // For a folder, CreateTargetPath also creates the target
                                    // directory; for a file, it makes sure the parent directory
                                    // exists.
                                    targetPath = CreateTargetPath(targetIpod, selectItem.FilePath, selectItem.IsFolder);
                                    if (selectItem.IsFolder)
                                    {
                                        // The roots live in fields because the recursive
                                        // CopyFolderBetweenDevice maps every file by cutting
                                        // _copySourceRoot off its path and prefixing
                                        // _copyTargetRoot.
                                        _copySourceRoot = selectItem.FilePath;
                                        _copyTargetRoot = targetPath;
                                        CopyFolderBetweenDevice(selectItem.FilePath, _iPod, targetIpod);
                                    }
                                    else
                                    {
                                        targetIpod.FileSystem.CopyFileDeviceBetween(selectItem.FilePath, targetPath, _iPod.DriveLetter, targetIpod.DriveLetter, _iPod.iPhoneObject);
                                    }
                                }
                            }
                            singleT.OneItemCompleted(sourceName);
                        }
                        singleT.TransferCompleted();
                    }));
                    thread.Start();
                    singleT.ShowTransferWindow();
                }
            }
        }

        /// <summary>
        /// Set by ToAnotherDevice before each folder copy and read by CopyFolderBetweenDevice at
        /// every level of recursion.
        /// </summary>
        private string _copySourceRoot = null;
        private string _copyTargetRoot = null;

        /// <summary>
        /// Sums file lengths by opening each file for reading through ipod.iPhoneObject, while the
        /// listing comes from the field _iPod's FileSystem; ToAnotherDevice passes that same device
        /// as ipod.
        /// </summary>
        private long CalculateDeviceFolderSize(string path, IPod ipod)
        {
            long size = 0;
            List<CalrivioPodLib.Entity.FileInfoEntity> files = _iPod.FileSystem.GetAllFiles(path);
            if (files != null)
            {
                foreach (var file in files)
                {
                    using (IPhoneConnector.IPhoneFile ifile = new IPhoneFile(ipod.iPhoneObject, file.FilePath, OpenMode.Read))
                    {
                        size += ifile.Length;
                    }
                }
            }
            List<CalrivioPodLib.Entity.FileInfoEntity> folders = _iPod.FileSystem.GetAllFolders(path);
            if (folders != null)
            {
                foreach (var folder in folders)
                {
                    size += CalculateDeviceFolderSize(folder.FilePath, ipod);
                }
            }
            return size;
        }

        /// <summary>
        /// Opens the file for reading only to read its Length; the using block disposes it at once.
        /// </summary>
        private long CalculateDeviceFileSize(string path, IPod ipod)
        {
            using (IPhoneConnector.IPhoneFile file = new IPhoneFile(ipod.iPhoneObject, path, OpenMode.Read))
            {
                return file.Length;
            }
        }

        /// <summary>
        /// The _iPod parameter hides the field of the same name. Each file keeps its path relative
        /// to the copy root: with _copySourceRoot "/Docs", _copyTargetRoot "/Docs1" and file
        /// "/Docs/sub/a.jpg", the target is "/Docs1/sub/a.jpg", numbered if taken, and
        /// "/Docs1/sub/" is created when missing. Progress adds each file's length after it is
        /// copied.
        /// </summary>
        private void CopyFolderBetweenDevice(string sourcePath, IPod _iPod, IPod targetIpod)
        {
            List<CalrivioPodLib.Entity.FileInfoEntity> files = _iPod.FileSystem.GetAllFiles(sourcePath);
            if (files != null)
            {
                foreach (var file in files)
                {
                    string targetPath = CreateTargetPath(targetIpod, _copyTargetRoot + file.FilePath.Substring(_copySourceRoot.Length), false);
                    targetIpod.FileSystem.CopyFileDeviceBetween(file.FilePath, targetPath, _iPod.DriveLetter, targetIpod.DriveLetter, _iPod.iPhoneObject);
                    if (_iPod.iPhoneObject != null)
                    {
                        using (IPhoneConnector.IPhoneFile ifile = new IPhoneFile(_iPod.iPhoneObject, file.FilePath, OpenMode.Read))
                        {
                            CurrentSize += ifile.Length;
                        }
                        if (TotalSize > 0)
                        {
                            if (SingleTransfer.GetInstance().TotalItems >= 0)
                            {
                                double value = ((double)CurrentSize / TotalSize + SingleTransfer.GetInstance().CurrentItems) * (1.0 / SingleTransfer.GetInstance().TotalItems);
                                if (value > 0)
                                {
                                    SingleTransfer.GetInstance().OnProgressValue(value);
                                }
                            }
                        }
                    }
                }
            }
            List<CalrivioPodLib.Entity.FileInfoEntity> folders = _iPod.FileSystem.GetAllFolders(sourcePath);
            if (folders != null)
            {
                foreach (var folder in folders)
                {
                    CopyFolderBetweenDevice(folder.FilePath, _iPod, targetIpod);
                }
            }
        }

        /// <summary>
        /// For an iOS target the path starts equal to the source path. A taken folder gets a number
        /// appended without brackets, "/Docs/Photos" becoming "/Docs/Photos1" and then
        /// "/Docs/Photos2", and the final folder is created; a taken file gets the number before
        /// its extension, "/a/b.txt" becoming "/a/b1.txt", and its parent is created if absent. A
        /// target that is not iOS gets an empty string.
        /// </summary>
        private string CreateTargetPath(IPod targetIpod, string sourcePath, bool isFolder)
        {
            string targetPath = "";
            if (targetIpod.DeviceInfo.IsIosDevice)
            {
                targetPath = sourcePath;
                if (isFolder)
                {
                    string sourceName = targetPath.Substring(targetPath.LastIndexOf('/') + 1);
                    string directroy = targetPath.Substring(0, targetPath.LastIndexOf('/') + 1);
                    int index = 1;
                    while (targetIpod.FileSystem.DirectoryExists(targetPath))
                    {
                        targetPath = directroy + sourceName + index;
                        index++;
                    }
                    targetIpod.FileSystem.CreateDirectory(targetPath);
                }
                else
                {
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(sourcePath);
                    string suffix = System.IO.Path.GetExtension(sourcePath);
                    string directory = sourcePath.Substring(0, sourcePath.LastIndexOf('/') + 1);
                    int index = 1;
                    while (targetIpod.FileSystem.FileExists(targetPath))
                    {
                        targetPath = directory + fileName + index + suffix;
                        index++;
                    }
                    if (!targetIpod.FileSystem.DirectoryExists(directory))
                    {
                        targetIpod.FileSystem.CreateDirectory(directory);
                    }
                }
            }
            return targetPath;
        }
        #endregion

        #region Rename
        /// <summary>
        /// Carries the validated new name from Rename to OnRenameEvent, which the loading window
        /// invokes without arguments.
        /// </summary>
        private string newName = "";
        private ICommand _renameCommand;
        public ICommand RenameCommand
        {
            get { return new RelayCommand(param => { Rename(); }, para => HasSelectedItems(para)); }
            set { _renameCommand = value; }
        }
        /// <summary>
        /// Renames exactly one selected row. Several selected rows, blank input or a forbidden
        /// character each show a message and stop; an unchanged name does nothing. The device
        /// rename runs in OnRenameEvent under a modal loading window opened from a worker.
        /// </summary>
        private void Rename()
        {
            List<FolderItemViewModel> selected = GetSelectedItems();
            if (selected != null && selected.Count > 0)
            {
                if (selected.Count > 1)
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("System_id_1"));
                    return;
                }
                FolderItemViewModel model = selected.First();
                AddTextWindow win = new AddTextWindow(model.Title, MenuItemCategory.System);
                win.Owner = MainViewManager.getInstence().MainWindowObject as MainWindow;
                win.ShowDialog();

                if (!win.IsCancel)
                {
                    if (string.IsNullOrWhiteSpace(win.InputValue))
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("System_id_2"));
                        return;
                    }
                    if (CheckSpecialChar(win.InputValue, model.IsFolder))
                    {
                        // The message lists the same characters CheckSpecialChar rejects,
                        // including the dot only for folders.
                        string specialChar = model.IsFolder ? " \\ / : * ? \" < > | ." : " \\ / : * ? \" < > |";
                        ToolsHelperView.OpenMessageWindow(string.Format(LanguageResManager.GetResourceValue("System_id_3"), specialChar));
                        return;
                    }
                    //Update
                    if (model.Title != win.InputValue)
                    {
                        newName = win.InputValue;
                        Thread thread = new Thread(new ThreadStart((() =>
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                _loadingWindow = new LoadingWindow(TipsType.Modify);
                                _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
                                _loadingWindow.Owner = MainViewManager.getInstence().MainWindowObject as MainWindow;
                                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnRenameEvent);
                                _loadingWindow.ShowDialog();
                            }));
                        })));
                        thread.Start();
                    }
                }
            }
            else
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }

        /// <summary>
        /// If something already exists at the new path, nothing is renamed and only the window is
        /// closed. A rename that throws is logged, and the row is updated only once the old path is
        /// gone and the new one exists, so a failed rename leaves the row as it was.
        /// </summary>
        void OnRenameEvent()
        {
            List<FolderItemViewModel> selected = GetSelectedItems();
            if (selected != null && selected.Count > 0)
            {
                Action refreshAction = null;
                {
                    FolderItemViewModel model = selected.First();
                    // The new path stays in the current folder; Path.Combine may join with a
                    // backslash, so the result is forced to forward slashes.
                    string newPath = Path.Combine(currentExpandedFolder.FilePath, newName).Replace("\\", "/");
                    if (!_iphone.ItemExists(newPath))
                    {
                        try
                        {
                            fileSystem.Rename(model.FilePath, newPath);
                        }
                        catch (Exception ex)
                        {
                            //记录错误
                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("rename filesystem error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }

                        Application.Current.Dispatcher.Invoke(refreshAction ?? new Action(() =>
                                                                    {
                                                                        if (!_iphone.ItemExists(model.FilePath)
                                                                            && _iphone.ItemExists(newPath))
                                                                        {

                                                                            model.Title = newName;
                                                                            #region Modify for Bug 09853
                                                                            model.FilePath = newPath.Replace("\\", "/");
                                                                            #endregion end.
                                                                        }
                                                                    }));
                    }
                }
            }
            // Closes the rename window on the UI thread and detaches OnRenameEvent from it.
            if (_loadingWindow != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _loadingWindow.LoadDataEvent -= OnRenameEvent;
                    _loadingWindow.Close();
                    _loadingWindow = null;
                }));
            }
        }

        /// <summary>
        /// 验证填在addfolderPanel框里的文件夹名是否含有特殊字符
        /// </summary>
        /// <param name="ValidateString">填进去的字符</param>
        /// <returns>true contain false not contain</returns>
        public bool CheckSpecialChar(string ValidateString, bool Folder)
        {
            // Returns true when the input contains any of \ / : * ? " < > |, and for folders also
            // a dot: "my.notes" passes as a file name but is rejected as a folder name. Empty
            // input returns false.
            string[] speChar = { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" };
            string[] folderChar = { "\\", "/", ":", "*", "?", "\"", "<", ">", "|", "." };
            bool flag = false;
            if (Folder)
            {
                foreach (string chars in folderChar)
                {
                    if (ValidateString.Contains(chars))
                    {
                        flag = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (string chars in speChar)
                {
                    if (ValidateString.Contains(chars))
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }
        #endregion
        #region Create

        private ICommand _createCommand;
        public ICommand CreateCommand
        {
            // No CanExecute is given, so creating a folder is always enabled.
            get { return new RelayCommand(param => { CreateFolderData(); }); }
            set { _createCommand = value; }
        }
        /// <summary>
        /// Runs on the calling thread: asks for a name, picks a free path with CreateFolderPath,
        /// creates the folder on the device and appends a row. Empty or cancelled input does
        /// nothing, and a failure is logged without a message to the user.
        /// </summary>
        private void CreateFolderData()
        {
            AddTextWindow win = new AddTextWindow(MenuItemCategory.System);
            MainViewManager manager = MainViewManager.getInstence();
            if (manager.MainWindowObject != null)
            {
                win.Owner = manager.MainWindowObject as MainWindow;
            }
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();
            if (!string.IsNullOrEmpty(win.InputValue))
            {
                string fileName = "";
                string filePath = "";

                CreateFolderPath(ref filePath, ref fileName, win.InputValue);
                try
                {
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        fileSystem.CreateDirectory(filePath);
                        FolderItemViewModel model = new FolderItemViewModel();
                        model.Title = fileName;
                        model.FilePath = filePath;
                        model.IsFolder = true;
                        model.Parent = currentExpandedFolder;
                        model.IsJailbreak = currentExpandedFolder.IsJailbreak;
                        if (!allFileIcons.ContainsKey("folder"))
                        {
                            var  folderIcon = IconExtractor.GetIcon(model.FilePath, false, true);
                            allFileIcons.Add("folder", folderIcon);
                        }
                        model.FolderItemIcon = allFileIcons["folder"];
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            DataItems.Add(model);
                        }));
                    }
                }
                catch
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Create System Folder Is Error.");
                }
            }
        }

        /// <summary>
        /// 根据输入的文件夹名称创建文件夹路径
        /// </summary>
        /// <param name="folderPath">文件夹路径</param>
        /// <param name="fileName">返回的文件夹名称</param>
        /// <param name="inputValue">输入的文件夹名</param>
        private void CreateFolderPath(ref string folderPath, ref string fileName, string inputValue)
        {
            // Finds a free folder name in the current folder by recursion. If the name is taken: a
            // trailing "(n)" with n all digits becomes n+1, "New(1)" giving "New(2)"; a
            // non-numeric bracket gets a 1 inside, "New(a)" giving "New(a1)"; no trailing ")", or
            // "(" only at the start, gets "(1)" appended, "New" giving "New(1)". The recursive
            // call rebuilds folderPath from fileName with forward slashes and checks again; a free
            // name leaves fileName equal to the input.
            folderPath = Path.Combine(currentExpandedFolder.FilePath, inputValue).Replace("\\", "/");
            if (fileSystem.DirectoryExists(folderPath))//如果路径存在
            {
                if (inputValue.EndsWith(")"))
                {
                    int indexOf = inputValue.LastIndexOf("(");
                    if (indexOf > 0)
                    {
                        string str = inputValue.Substring(indexOf, inputValue.Length - indexOf);
                        str = str.Replace("(", "").Replace(")", "");
                        if (IsNumber(str))
                        {
                            int number = Convert.ToInt32(str) + 1;
                            fileName = inputValue.Replace("(" + str + ")", "(" + number + ")");
                        }
                        else
                        {
                            fileName = inputValue.Replace("(" + str + ")", "(" + str + "1" + ")");
                        }
                    }
                    else
                    {
                        fileName = inputValue + "(1)";
                    }
                    folderPath = Path.Combine(currentExpandedFolder.FilePath, fileName);
                }
                else
                {
                    fileName = inputValue + "(1)";
                    folderPath = Path.Combine(currentExpandedFolder.FilePath, fileName);
                }
                CreateFolderPath(ref folderPath, ref fileName, fileName);
            }
            else
            {
                fileName = inputValue;
            }
        }
        /// <summary>
        /// 验证名称是否为数字
        /// </summary>
        /// <param name="name">验证名称</param>
        /// <returns>true:是数字，false：不是数字</returns>
        private bool IsNumber(string name)
        {
            // True only for a non-empty string in which every character passes Char.IsNumber: "12"
            // is true, while "1a" and "" are false.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            bool flag = true;
            for (int i = 0; i < name.Length; i++)//如果字符有一个不是数字则不是一个数字
            {
                if (!Char.IsNumber(name[i]))
                {
                    flag = false;
                    break;
                }
            }
            return flag;
        }
        #endregion

        #region BackWard AND Forward
        /// <summary>
        /// Both navigation flags are raised and cleared only by the history methods and the root
        /// initialisers, so they track whether each history list holds any entries.
        /// </summary>
        private bool _backwardButtonEnable;
        public bool BackwardButtonEnable
        {
            set
            {
                _backwardButtonEnable = value;
                OnPropertyChanged("BackwardButtonEnable");
            }
            get
            {
                return _backwardButtonEnable;
            }
        }

        private bool _forwardButtonEnable;
        public bool ForwardButtonEnable
        {
            set
            {
                _forwardButtonEnable = value;
                OnPropertyChanged("ForwardButtonEnable");
            }
            get
            {
                return _forwardButtonEnable;
            }
        }

        private ICommand _backwardCommand;
        public ICommand BackwardCommand
        {
            get { return new RelayCommand(param => { Backward(); }); }
            set { _backwardCommand = value; }
        }

        private ICommand _forwardCommand;
        public ICommand ForwardCommand
        {
            get { return new RelayCommand(param => { Forward(); }); }
            set { _forwardCommand = value; }
        }

        /// <summary>
        /// Stacks of visited folders with the top at the end of each list. In crash-log mode the
        /// entries are the bare path-only items made by the crash-log GetChildren.
        /// </summary>
        List<FolderItemViewModel> backwardHistory = new List<FolderItemViewModel>();
        List<FolderItemViewModel> forwardHistory = new List<FolderItemViewModel>();
        /// <summary>
        /// Moves back one step: the current folder is pushed onto forward history, the last
        /// backward entry is loaded, and only then removed from the list. When backward history
        /// runs empty the button is disabled and the main window view model gets IsFocus.
        /// </summary>
        public void Backward()
        {
            if (backwardHistory.Count > 0)
            {

                forwardHistory.Add(currentExpandedFolder);
                ForwardButtonEnable = true;

                if (_isCrashLog)
                {
                    // A null or empty path both become string.Empty, which lists the crash-log
                    // root.
                    if (string.IsNullOrEmpty(backwardHistory.Last().FilePath))
                    {
                        GetChildren(_crashLogPtr, string.Empty);
                    }
                    else
                    {
                        GetChildren(_crashLogPtr, backwardHistory.Last().FilePath);
                    }
                }
                else
                {
                    GetChildren(backwardHistory.Last());
                }

                backwardHistory.RemoveAt(backwardHistory.Count - 1);
                if (backwardHistory.Count == 0)
                {
                    BackwardButtonEnable = false;
                    var app = MainViewManager.getInstence();
                    MainWindowViewModel vm = app.MainWindowVM;
                    if (vm != null)
                    {
                        vm.IsFocus = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Backward: the current folder goes onto backward history, the last forward
        /// entry is loaded and then removed, and the button is disabled once the list is empty.
        /// </summary>
        public void Forward()
        {
            if (forwardHistory.Count > 0)
            {
                backwardHistory.Add(currentExpandedFolder);
                BackwardButtonEnable = true;

                if (_isCrashLog)
                {
                    if (string.IsNullOrEmpty(forwardHistory.Last().FilePath))
                    {
                        GetChildren(_crashLogPtr, string.Empty);
                    }
                    else
                    {
                        GetChildren(_crashLogPtr, forwardHistory.Last().FilePath);
                    }
                }
                else
                {
                    GetChildren(forwardHistory.Last());
                }

                forwardHistory.RemoveAt(forwardHistory.Count - 1);
                if (forwardHistory.Count == 0)
                {
                    ForwardButtonEnable = false;
                }
            }
        }
        #endregion

        public event BackToManagementHandl BackToManagementEvent;

        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        #region 左上角按钮回退到设备管理界面
        private ICommand _backToDeviceManageViewCommand;
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                return new RelayCommand((param) => { BackToDeviceManageViewMethod(); });
            }
            set
            {
                _backToDeviceManageViewCommand = value;
            }
        }

        #endregion

        #region  设置menuitem的Visiablechange
        private ICommand _leafContentMenuItemsVisiableCommand;
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                return new RelayCommand(param => { LeafContentMenuItemSwitchMethod((string)param); });
            }
            set
            {
                _leafContentMenuItemsVisiableCommand = value;
            }
        }
        #endregion
        #region 处理方法

        /// <summary>
        /// Only the exact string "true" maps to true; any other value, including null, maps to
        /// false. Nothing happens when no handler is attached.
        /// </summary>
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
                if (para == "true")
                {
                    LeafContentSwitchMenuVisibilityEvent(true);
                }
                else
                {
                    LeafContentSwitchMenuVisibilityEvent(false);
                }
        }
        //点击左上角回退按钮
        public void BackToDeviceManageViewMethod()
        {
            // Raises BackToManagementEvent only when a handler is attached.
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }
        #endregion

        #endregion

        #region Method

        /// <summary>
        /// Loads the root only while the list is empty, so returning to a view that already shows
        /// rows keeps its folder and history. The load runs on a new thread because InitRootFolder
        /// blocks inside dispatcher calls while the loading window is open.
        /// </summary>
        public override void LoadViewModelData()
        {
            if (DataItems == null || DataItems.Count == 0)
            {
                Thread loadThread = new Thread(new ThreadStart(() => InitRootFolder(_iPod, null)));
                loadThread.Start();
            }
        }

        /// <summary>
        /// Export-all, export count and search are not supported in this view: these overrides are
        /// empty and the count is always 0.
        /// </summary>
        public override void ExportAllToPc()
        {
        }

        public override void ExportAllToItunes()
        {
        }

        public override int GetExportCount()
        {
            return 0;
        }

        public override void SearchData(string searchString)
        {

        }

        /// <summary>
        /// Check whether have selected item
        /// </summary>
        /// <param name="para">unused</param>
        /// <returns>true/false</returns>
        public bool HasSelectedItems(object para)
        {
            // The parameter is ignored; any selected row makes this true for the commands that use
            // it as CanExecute.
            return DataItems.Any(n => n.IsSelected);
        }

        /// <summary>
        /// 获取用户选择的Device Item
        /// </summary>
        /// <returns>List<FolderItemViewModel></returns>
        public List<FolderItemViewModel> GetSelectedItems()
        {
            // Returns null, not an empty list, when nothing is selected, so callers must test for
            // null before reading Count.
            if (DataItems != null && DataItems.Count > 0)
            {
                var selItems = DataItems.Where(n => n.IsSelected == true);
                if (selItems != null && selItems.Count() > 0)
                {
                    return selItems.ToList();
                }
            }
            return null;
        }

        #endregion

    }
}
