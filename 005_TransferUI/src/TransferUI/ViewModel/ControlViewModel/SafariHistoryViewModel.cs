/*
 * Loads the connected phone's browser history from the newest matching computer backup and keeps
 * it in two forms: the full list read from the backup database, and the observable DataItems
 * collection the view binds to, which searching can narrow. A first load reads an existing backup
 * for this device if one exists; otherwise it makes a new backup and then reads that. Both paths
 * run behind a modal loading window while worker threads do the work and send every collection
 * change to the UI dispatcher. A backup runs DeviceBackUp, then CreateInfoPlist, and both paths
 * end in PrepareCompleted, which finds the backup, opens its history database, fills the list,
 * closes the window and updates the menu counts. Exports hand this view model to a CSV or HTML
 * generator chosen by a setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.IO;
using System.Windows;

using CalrivioPodLib.Parsers.Backup;
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Model;
using CalrivioPodLib.Parsers.Information.Interface;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper;

using TransferUI.View.Windows;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.BackupData;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// View model for the browser-history screen; SearchString, IsHasData, menuItemModel and
    /// StatisticalDatas are not declared here and come from DataBaseViewModel.
    /// </summary>
    public class SafariHistoryViewModel : DataBaseViewModel
    {
        #region Fileds

        /// <summary>
        /// Device whose backups are searched; a backup is used only when its serial equals this
        /// device's DeviceInfo serial, and a null device skips backing up and matches no backup.
        /// </summary>
        private CalrivioPodLib.IPod _iPod;
        //loading window (refresh)
        private LoadingWindow _loadingWindow;
        /// <summary>
        /// Backup job for the current refresh, kept so its progress handlers can be detached once
        /// it finishes or fails.
        /// </summary>
        private DeviceBackUp deviceBackup;
        /// <summary>
        /// Writes Info.plist into the finished backup; kept so its message handler can detach
        /// itself on the final message.
        /// </summary>
        private CreateInfoPlist createinfoplist;
        /// <summary>
        /// Loading window for searches, separate from _loadingWindow, which covers load and
        /// refresh.
        /// </summary>
        private LoadingWindow _loadWin;
        /// <summary>
        /// Folder of the newest backup belonging to this device, or empty when none matched; only
        /// GetLatestBackup sets it.
        /// </summary>
        private string _backupFolderPath = "";
        /// <summary>
        /// Date read from that backup's Manifest.plist, or null when no backup matched;
        /// RefreshCompletedEvent reports it.
        /// </summary>
        private DateTime? _latestBackupTime = null;
        /// <summary>
        /// True until the first PrepareCompleted. While it is true, OnRefreshEvent reads the
        /// existing backup. Once it is false, every later load makes a fresh backup first and
        /// LoadViewModelData does nothing.
        /// </summary>
        private bool controlLoaded = true;

        #endregion

        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        public SafariHistoryViewModel(CalrivioPodLib.IPod pod, MenuItemModel menuItem)
        {
            _iPod = pod;
            menuItemModel = menuItem;
            // Reads the menu entry's name, so menuItem must not be null.
            ItemName = menuItem.MenuItemName;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Full, unfiltered result of the last database query; searches filter this list into
        /// DataItems, and each load replaces it whole.
        /// </summary>
        private List<SafariHistory> _safarihistorylist = new List<SafariHistory>();
        /// <summary>
        /// the Safari history data items.
        /// </summary>
        private ObservableCollection<SafariHistoryItemViewModel> _dataItems = new ObservableCollection<SafariHistoryItemViewModel>();
        /// <summary>
        /// Rows shown in the view; after a search this holds only the matches, so its count can
        /// differ from _safarihistorylist.
        /// </summary>
        public ObservableCollection<SafariHistoryItemViewModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                // The notification lets bindings switch to a newly assigned collection; Clear and
                // Add on the existing collection raise their own change notifications.
                OnPropertyChanged("DataItems");
            }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                // A new command is built on each get; running it always makes a fresh backup
                // through Refresh.
                return new RelayCommand(param =>
                {
                    this.Refresh();
                });
            }
            set
            {
                _refreshCommand = value;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Backs up the device again, then reloads the list.
        /// </summary>
        public void Refresh()
        {
            // Clearing the flag sends OnRefreshEvent down the backup branch instead of reading the
            // existing backup.
            controlLoaded = false;
            Load();
        }

        /// <summary>
        /// Shows the loading window and loads the list.
        /// </summary>
        public void Load()
        {
            // The worker thread only hands off to the dispatcher, where ShowDialog keeps that
            // Invoke blocked until the window closes; the loading itself starts from the window's
            // LoadDataEvent, handled by OnRefreshEvent.
            Thread workThread = new Thread(
               new ThreadStart(() =>
               {
                   System.Windows.Application.Current.Dispatcher.Invoke(
                       new Action(() =>
                       {
                           _loadingWindow = new LoadingWindow(TransferUI.View.Windows.TipsType.Refresh);
                           MainWindowViewModel mainWindowViewModel = MainViewManager.getInstence().MainWindowVM;
                           if (mainWindowViewModel != null
                               && mainWindowViewModel.CurrDeviceVM != null
                               && mainWindowViewModel.CurrDeviceVM.iPod != null)
                           {
                               _loadingWindow.Tag = mainWindowViewModel.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                           }
                           _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                           _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                           // Must be subscribed before ShowDialog, because ShowDialog does not
                           // return until the window closes.
                           _loadingWindow.LoadDataEvent += OnRefreshEvent;
                           _loadingWindow.ShowDialog();
                       }), null);
               }));
            workThread.Start();
        }

        /// <summary>
        /// Runs on a fresh thread so the loading window stays responsive, and empties the displayed
        /// rows first so old entries never mix with new ones.
        /// </summary>
        private void OnRefreshEvent()
        {
            Thread workThread = new Thread(
                new ThreadStart(() =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            this.DataItems.Clear();
                        }), null);
                    // With controlLoaded true, the newest existing backup is read directly with
                    // success false, so RefreshCompletedEvent reports that backup's date;
                    // otherwise a new backup is made.
                    if (controlLoaded)
                    {
                        this.PrepareCompleted(false);
                        return;
                    }
                    else
                    {
                        this.Backup();
                    }
                }
                ));
            workThread.Start();
        }

        private void Backup()
        {
            // Without a device nothing can be backed up, so any existing backup is shown and the
            // loading window is closed.
            if (_iPod == null)
            {
                PrepareCompleted(false);
                return;
            }
            // Handlers are attached before PrepareBackUp so no progress, error or completion event
            // is missed.
            deviceBackup = new DeviceBackUp(_iPod.DeviceInfo.SerialNumberForHashing, PipeType.HideFile);
            RegisterEvent();
            try
            {
                // An exception here goes through the same error path as a reported failure, so the
                // loading window still closes and the newest earlier backup is shown.
                deviceBackup.PrepareBackUp();
            }
            catch (Exception ex)
            {
                db_ProgressErrorEvent("Unkown Error", null);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Backup Device Is Failed. Exception:" + ex.Message);
            }
        }

        private void RegisterEvent()
        {
            if (deviceBackup != null)
            {
                deviceBackup.ProgressErrorEvent += db_ProgressErrorEvent;
                deviceBackup.ProgressCompleteEvent += db_ProgressCompleteEvent;
                deviceBackup.ProgressValueEvent += db_ProgressValueEvent;
            }
        }

        /// <summary>
        /// Detaches all three handlers so a finished DeviceBackUp no longer calls into this view
        /// model.
        /// </summary>
        private void CancelEvent()
        {
            if (deviceBackup != null)
            {
                deviceBackup.ProgressErrorEvent -= db_ProgressErrorEvent;
                deviceBackup.ProgressCompleteEvent -= db_ProgressCompleteEvent;
                deviceBackup.ProgressValueEvent -= db_ProgressValueEvent;
            }
        }

        private void db_ProgressErrorEvent(string messID, params object[] parms)
        {
            // On failure the list is still built from whatever backup already exists, with success
            // false.
            CancelEvent();
            GC.Collect();
            Thread.Sleep(500);
            this.PrepareCompleted(false);
        }

        /// <summary>
        /// The backup counts as done only after CreateInfoPlist has written Info.plist into it;
        /// PrepareCompleted runs from that step's message handler, not from here.
        /// </summary>
        private void db_ProgressCompleteEvent()
        {
            Application.Current.Dispatcher.Invoke(
                          new Action(() =>
                          {
                              CancelEvent();
                          }), null);
            createinfoplist = new CreateInfoPlist(_iPod, _iPod.DeviceInfo.SerialNumberForHashing);
            createinfoplist.ProgressMessageEvent += new CreateInfoPlist.ProgressMessageHandler(createInfoPlist_ProgressMessageEvent);
            createinfoplist.CreateInfoPlistToBackUpFolder();
        }

        private void db_ProgressValueEvent(int progressval)
        {
        }

        private void db_ProgressMessageEvent(string messID, params object[] parms)
        {

        }

        /// <summary>
        /// Only the message ID "100" ends the wait and any other ID is ignored; the handler
        /// detaches itself before PrepareCompleted(true), so it acts once.
        /// </summary>
        private void createInfoPlist_ProgressMessageEvent(string messID, params object[] parms)
        {
            if (messID == "100" && createinfoplist != null)
            {
                createinfoplist.ProgressMessageEvent -= new CreateInfoPlist.ProgressMessageHandler(createInfoPlist_ProgressMessageEvent);
                Thread.Sleep(500);
                GC.Collect();
                this.PrepareCompleted(true);
            }
        }

        /// <summary>
        /// Called once per load from a worker thread; every change to DataItems and the loading
        /// window goes through the dispatcher.
        /// </summary>
        private void PrepareCompleted(bool success)
        {
            // After the first completion, every later Load backs up again.
            controlLoaded = false;
            // Sets _backupFolderPath and _latestBackupTime; when no backup matches, the list stays
            // as OnRefreshEvent cleared it.
            this.GetLatestBackup();
            if(!string.IsNullOrEmpty(_backupFolderPath))
            {
                // Null when Manifest.plist is missing or unreadable, or has no Lockdown entries;
                // nothing is read in that case.
                var backupModel = CreatTreeViewModel(_backupFolderPath);
                if (backupModel != null)
                {
                    ManifestDataManage dataManage = new ManifestDataManage(backupModel, false);
                    // First asks the manifest for the history node's database file; when that
                    // gives no existing file, it looks the file up by its domain-relative path
                    // instead.
                    string path = dataManage.GetDatabasePathByNode(_backupFolderPath, BackupDisplayNode.SafariHistory, _iPod != null ? _iPod.DeviceInfo.Version : null);
                    bool isUserFile = false;
                    if(string.IsNullOrEmpty(path) || !File.Exists(path))
                    {
                        isUserFile = true;
                        path = dataManage.GetDatabasePath(_backupFolderPath, "Safari/History.db", "History.db");
                    }
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        IBackupSafariHistory database = new Backup_SafariHistory();
                        database.databasePath = path;
                        // isUserFile tells the query which of the two lookups produced the path.
                        _safarihistorylist = database.QuerySafariHistory(isUserFile);

                        if (_safarihistorylist != null)
                        {
                            // IsHasData is Visible for an empty or null result and Collapsed when
                            // there is at least one entry.
                            if(_safarihistorylist.Count == 0)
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

                        //Show
                        if (_safarihistorylist != null && _safarihistorylist.Count > 0)
                        {
                            foreach (var item in _safarihistorylist)
                            {
                                // Invoke is synchronous, so each entry is added before the loop
                                // moves on and the captured item is still the current one.
                                Application.Current.Dispatcher.Invoke(
                                new Action(() =>
                                {
                                    SafariHistoryItemViewModel safariHistoryItemViewModel = new SafariHistoryItemViewModel();
                                    safariHistoryItemViewModel.Name = item.Title;
                                    safariHistoryItemViewModel.Url = item.Url;
                                    DataItems.Add(safariHistoryItemViewModel);
                                }), null);
                            }
                        }
                    }
                }
            }
            // The date is reported only when success is false (an existing backup was shown, or a
            // backup attempt failed) and a matching backup was found.
            if (!success && _latestBackupTime != null)
            {
                if(RefreshCompletedEvent != null)
                {
                    RefreshCompletedEvent(_latestBackupTime.Value);
                }
            }

            // Closing the window ends the ShowDialog that keeps Load's worker thread waiting; the
            // handler is detached first so a later Load starts fresh.
            if (_loadingWindow != null)
            {
                Application.Current.Dispatcher.Invoke(
                                  new Action(() =>
                                  {
                                      this._loadingWindow.LoadDataEvent -= OnRefreshEvent;
                                      this._loadingWindow.Close();
                                      this._loadingWindow = null;
                                  }), null);
            }
            // Runs after the window closes and uses the count of the rows just filled.
            statistics();
            if (DataItems.Count > 0)
            {
                // Selecting the first row gives the export command a selection to act on.
                DataItems.First().IsSelected = true;
            }
        }

        /// <summary>
        /// Creat tree view item by back folder path.
        /// </summary>
        /// <param name="backupPath"></param>
        /// <returns></returns>
        private TreeViewItemModel CreatTreeViewModel(string backupPath)
        {
            // Builds the model only from a folder whose Manifest.plist parses to a dictionary
            // holding a non-empty Lockdown dictionary; anything else returns null.
            if (string.IsNullOrEmpty(backupPath))
            {
                return null;
            }

            Dictionary<string, object> manifestDic = null;
            string manifestPath = Path.Combine(backupPath, "Manifest.plist");
            if (File.Exists(manifestPath))
            {
                try
                {
                    manifestDic = PListReadWrite.readPlist(manifestPath) as Dictionary<string, object>;
                }
                catch (Exception ex)
                {
                    // A parse failure is treated like a missing manifest.
                    manifestDic = null;
                }
            }

            if (manifestDic != null)
            {
                if (manifestDic.ContainsKey("Lockdown") && manifestDic["Lockdown"] != null)
                {
                    var dicLockDown = manifestDic["Lockdown"] as Dictionary<string, object>;
                    if (dicLockDown != null && dicLockDown.Count > 0)
                    {
                        TreeViewItemModel item = new TreeViewItemModel();
                        item.BackupFolderPath = backupPath;
                        item.Level = 2; //make sure item can hava right click menu.
                        // The presence of BackupKeyBag alone sets IsModel4, whatever its value.
                        if (manifestDic.ContainsKey("BackupKeyBag"))
                        {
                            item.IsModel4 = true;
                        }
                        if (manifestDic.ContainsKey("IsEncrypted") && manifestDic["IsEncrypted"] != null)
                        {
                            item.IsEncrypted = Convert.ToBoolean(manifestDic["IsEncrypted"]);
                        }
                        // Encrypted backups get the decryptor matching the manifest form:
                        // DecriptionAbove4 when IsModel4 is set, DecriptionBelow4 otherwise.
                        // Unencrypted ones leave Decription unset.
                        if (item.IsEncrypted)
                        {
                            if (item.IsModel4)
                            {
                                item.Decription = new CalrivioPodLib.Parsers.Backup.Decryption.DecriptionAbove4(backupPath);
                            }
                            else
                            {
                                item.Decription = new CalrivioPodLib.Parsers.Backup.Decryption.DecriptionBelow4(backupPath);
                            }
                        }
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// get itunesbackup by serialNumber.
        /// </summary>
        private bool GetLatestBackup()
        {
            //Get all itunes backup folders.
            Dictionary<string, DateTime> lockdownBackFolderDic = new Dictionary<string, DateTime>();
            // Scans every backup folder, keeps those whose serial equals the device's and whose
            // manifest has a Date, then picks the newest. Returns true and sets both fields when
            // at least one folder matches; otherwise it clears them and returns false.
            List<string> itunesBackupFolders = GetiTunesBackupFolders();
            if (itunesBackupFolders != null && itunesBackupFolders.Count > 0)
            {
                foreach (var item in itunesBackupFolders)
                {
                    Dictionary<string, object> manifestDic = null;
                    string manifestPath = Path.Combine(item, "Manifest.plist");
                    if (File.Exists(manifestPath))
                    {
                        try
                        {
                            manifestDic = PListReadWrite.readPlist(manifestPath) as Dictionary<string, object>;
                        }
                        catch(Exception ex)
                        {
                            manifestDic = null;
                        }
                    }

                    if (manifestDic != null)
                    {
                        if (manifestDic.ContainsKey("Lockdown") && manifestDic["Lockdown"] != null)
                        {
                            var dicLockDown = manifestDic["Lockdown"] as Dictionary<string, object>;
                            if (dicLockDown != null && dicLockDown.Count > 0)
                            {
                                string sn = "";
                                // The serial comes from Lockdown's SerialNumber; when that key is
                                // absent or null, it falls back to "Serial Number" in the folder's
                                // Info.plist.
                                if (dicLockDown.ContainsKey("SerialNumber") && dicLockDown["SerialNumber"] != null)
                                {
                                    sn = dicLockDown["SerialNumber"].ToString();
                                }
                                else
                                {
                                    //使用Info.plist获取sn.
                                    string infoPath = Path.Combine(item, "Info.plist");
                                    if (!string.IsNullOrEmpty(infoPath) && File.Exists(infoPath))
                                    {
                                        Dictionary<string, object> infoDic = null;
                                        try
                                        {
                                            infoDic = PListReadWrite.readPlist(infoPath) as Dictionary<string, object>;
                                        }
                                        catch
                                        {
                                            infoDic = null;
                                        }

                                        if (infoDic != null && infoDic.Count > 0 && infoDic.ContainsKey("Serial Number") && infoDic["Serial Number"] != null)
                                        {
                                            sn = infoDic["Serial Number"].ToString();
                                        }
                                    }
                                }

                                // Folders with no serial from either source are skipped.
                                if (!string.IsNullOrEmpty(sn))
                                {
                                    if (_iPod != null && _iPod.DeviceInfo.SerialNumber == sn && manifestDic.ContainsKey("Date") && manifestDic["Date"] != null)
                                    {
                                        DateTime? dateTime = (DateTime?)manifestDic["Date"];
                                        if (dateTime != null)
                                        {
                                            // Keys are folder paths from one directory listing, so
                                            // each folder is added at most once.
                                            lockdownBackFolderDic.Add(item, dateTime.Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Sorted ascending by date, so Last is the newest. Example: folder A dated T1 and
            // folder B dated T2, later than T1, both match; the order is A, B, so B becomes
            // _backupFolderPath and T2 becomes _latestBackupTime.
            var dic = lockdownBackFolderDic.OrderBy(x => x.Value);
            if (dic != null && dic.Count() > 0)
            {
                _backupFolderPath = dic.Last().Key;
                this._latestBackupTime = dic.Last().Value;
                return true;
            }
            else
            {
                _backupFolderPath = "";
                this._latestBackupTime = null;
                return false;
            }
        }

        /// <summary>
        /// Gets all iTunes backup folders.
        /// </summary>
        /// <returns></returns>
        public List<string> GetiTunesBackupFolders()
        {
            string itunesBackupPath = Utilities.ToolsHelperView.GetBackupFolderPath();
            // Returns null rather than an empty list when the root is missing or has no
            // subfolders; GetLatestBackup checks for both.
            if (!Directory.Exists(itunesBackupPath))
            {
                return null;
            }

            string[] dirs = Directory.GetDirectories(itunesBackupPath);

            if (dirs == null || dirs.Count() <= 0)
            {
                return null;
            }

            List<string> backupList = new List<string>();
            foreach (var dir in dirs)
            {
                // Only subfolders holding a Manifest.plist count as backups; if none do, the
                // returned list is empty, not null.
                string manifestPath = Path.Combine(dir, "Manifest.plist");
                if (File.Exists(manifestPath))
                {
                    backupList.Add(dir);
                }
            }

            return backupList;
        }


        /// <summary>
        /// Raised by PrepareCompleted with the shown backup's date when no new backup succeeded.
        /// </summary>
        public event RefreshCompletedHandle RefreshCompletedEvent;
        public delegate void RefreshCompletedHandle(DateTime dt);

        private void statistics()
        {
            //statistical totalItem size , if not exist size , display 0
            int totalCount = this.GetExportCount();
            long totalSize = 0;
            // History entries carry no size, so zero is passed along with the displayed row count.
            StatisticalDatas(totalCount, totalSize);
            if (_safarihistorylist != null)
            {
                // The menu count uses the full list, which can be larger than the displayed count
                // after a search.
                menuItemModel.CountNumber = _safarihistorylist.Count;
            }
            // Enabled after every load, whether or not anything was found.
            menuItemModel.IsBtnEnabled = true;
        }

        private ICommand _exportCommand;
        public ICommand ExportCommand
        {
            get
            {
                // Exports the selected rows; CanExecute is true only while at least one displayed
                // row is selected.
                return new RelayCommand(param =>
                {
                    this.ExportSelectedItemsToPC();
                }, para =>
                {
                    return this.HasSelectedItems(para);
                });
            }
            set
            {
                _exportCommand = value;
            }
        }

        public override void ExportSelectedItemsToPC()
        {
            List<SafariHistoryItemViewModel> selectedItemsCol = GetSelectedItems();
            if (selectedItemsCol != null && selectedItemsCol.Count > 0)
            {
                bool canContinue = true;
                // An unregistered copy must get through the register window first; a false return
                // cancels the export.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools valid = ProgramValidTools.getInstance();
                    canContinue = valid.OpenRegisterWindow(Utilities.TimingEnum.PrepareT, false, false);
                }

                if (canContinue)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;

                    if (singleT.PrepareTransferWindow(false))
                    {
                        // File generation runs on a worker thread so the transfer window can show
                        // progress; the thread reports the item count first and calls
                        // TransferCompleted at the end.
                        Thread workThread = new Thread(
                        new ThreadStart(
                            () =>
                            {
                                singleT.PrepareData(selectedItemsCol.Count);
                                singleT.PrepareDataComplted();
                                LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + ", " + selectedItemsCol.Count() + " Items-------------------------");
                                GenerateFile(false);
                                LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Completed!-------------------------");
                                singleT.TransferCompleted(false);
                            }));
                        workThread.Start();
                        singleT.ShowTransferWindow();
                    }
                }
            }
            else
            {
                // Reached when no row is selected.
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }

        private void ExportAll()
        {
            // Unlike ExportSelectedItemsToPC, this calls GenerateFile directly with all set to
            // true.
            GenerateFile(true);
        }

        private void GenerateFile(bool all)
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            // Posts the status text to the shared SingleTransfer before writing.
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_11"), MenuItemCategory.SafariHistory);

            // The format comes from the settings singleton: exactly ".csv" picks CSV, and any
            // other value produces HTML.
            if (SettingModel.GetInstance().SafariHistoryFormat == ".csv")
            {
                // Both generators receive this view model and the all flag, which tells a full
                // export from a selected-row export.
                GenerateCsvFile csvFile = new GenerateCsvFile(MenuItemCategory.SafariHistory, this, all);
                csvFile.SaveGenerateFile();
            }
            else
            {
                GenerateHtmlFile htmlFile = new GenerateHtmlFile(MenuItemCategory.SafariHistory, this, all);
                htmlFile.SaveGenerateFile();
            }
        }

        public event BackToManagementHandl BackToManagementEvent;
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        public delegate void BackToManagementHandl();
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        private ICommand _backToDeviceManageViewCommand;
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    this.BackToDeviceManageViewMethod();
                });
            }
            set
            {
                _backToDeviceManageViewCommand = value;
            }
        }

        private ICommand _leafContentMenuItemsVisiableCommand;
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    this.LeafContentMenuItemSwitchMethod((string)param);
                });
            }
            set
            {
                _leafContentMenuItemsVisiableCommand = value;
            }
        }
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
            {
                // Only the exact string "true" sends true; any other parameter, including null,
                // sends false, and nothing is raised without a subscriber.
                if (para == "true")
                {
                    LeafContentSwitchMenuVisibilityEvent(true);
                }
                else
                {
                    LeafContentSwitchMenuVisibilityEvent(false);
                }
            }
        }

        public void BackToDeviceManageViewMethod()
        {
            // Nothing happens when no subscriber is attached.
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }

        public override void LoadViewModelData()
        {
            // Only the first call does anything: it shows an existing backup for this device if
            // there is one, or otherwise makes a new one. Once PrepareCompleted clears
            // controlLoaded, later calls are ignored.
            if (controlLoaded)
            {
                if (this.GetLatestBackup())
                {
                    this.Load();
                }
                else
                {
                    this.Refresh();
                }
            }
        }

        public override void ExportAllToPc()
        {
            this.ExportAll();
        }

        public override void ExportAllToItunes()
        {
        }

        public override int GetExportCount()
        {
            // Counts the displayed rows, so after a search this is the number of matches, not the
            // size of the full list.
            if (this.DataItems != null && this.DataItems.Count > 0)
            {
                return DataItems.Count;
            }
            return 0;
        }

        /// <summary>
        /// Searches the Safari history.
        /// </summary>
        /// <param name="searchString">The searching string.</param>
        public override void SearchData(string searchString)
        {
            // Stored before CheckIsSearch, which reads it.
            SearchString = searchString;
            // The loading window and search run only when CheckIsSearch reports that the displayed
            // rows would change.
            if (CheckIsSearch())
            {
                _loadWin = new LoadingWindow(TransferUI.View.Windows.TipsType.Delete);
                MainWindowViewModel mainWindowViewModel = MainViewManager.getInstence().MainWindowVM;
                if (mainWindowViewModel != null
                    && mainWindowViewModel.CurrDeviceVM != null
                    && mainWindowViewModel.CurrDeviceVM.iPod != null)
                {
                    _loadWin.Tag = mainWindowViewModel.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                string tips = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadWin.SetLoadingTips(tips);
                _loadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // OnSerarchSafariHistory does the filtering, and ShowDialog keeps this call
                // waiting until it closes the window.
                _loadWin.LoadDataEvent += OnSerarchSafariHistory;
                _loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// Checks if is searched the specific SafariHistory list.
        /// </summary>
        /// <returns>If searched, return true, else return false.</returns>
        private bool CheckIsSearch()
        {
            bool result = false;
            // -1 stands for no list, so it can never equal a collection count.
            int sourceCount = -1;
            if (this._safarihistorylist != null)
            {
                sourceCount = this._safarihistorylist.Count;
            }

            // An empty search needs work only while a filter is showing. Example: 50 entries with
            // 12 shown; clearing the search gives 12 != 50, so it returns true and the full list
            // is restored. With all 50 shown it returns false and nothing happens.
            if (string.IsNullOrEmpty(this.SearchString))
            {
                //judgement the number of SafariHistory list count and the original list count.
                if (this.DataItems.Count != sourceCount)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                //judgement the number of SafariHstory list count and the original list count.
                if (this._safarihistorylist == null || this._safarihistorylist.Count == 0)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs on a worker thread once the search window raises LoadDataEvent; rows are rebuilt
        /// from _safarihistorylist rather than from the rows shown, so one search never narrows the
        /// next.
        /// </summary>
        private void OnSerarchSafariHistory()
        {
            Thread workThread = new Thread(
                new ThreadStart(
                    () =>
                    {
                        Application.Current.Dispatcher.Invoke(
                               new Action(() =>
                               {
                                   this.DataItems.Clear();
                               }), null);

                        // An empty search restores every entry.
                        if (string.IsNullOrEmpty(this.SearchString))
                        {
                            if (this._safarihistorylist != null && this._safarihistorylist.Count > 0)
                            {
                                foreach (var item in this._safarihistorylist)
                                {
                                    Application.Current.Dispatcher.Invoke(
                                    new Action(() =>
                                    {
                                        SafariHistoryItemViewModel safariHistoryItemViewModel = new SafariHistoryItemViewModel();
                                        safariHistoryItemViewModel.Name = item.Title;
                                        safariHistoryItemViewModel.Url = item.Url;
                                        DataItems.Add(safariHistoryItemViewModel);
                                    }), null);
                                }
                            }
                        }
                        else
                        {
                            List<SafariHistory> safariList = null;
                            if (this._safarihistorylist != null)
                            {
                                // Title and Url are lowercased and matched by substring against
                                // SearchString; a match in either keeps the entry. Example:
                                // SearchString "news" keeps the title "Daily News", because "daily
                                // news" contains it.
                                safariList = this._safarihistorylist.FindAll(p => p.Title.ToLower().Contains(this.SearchString.ToLower()) || p.Url.ToLower().Contains(this.SearchString.ToLower()));
                            }

                            if (safariList != null && safariList.Count > 0)
                            {
                                foreach (var item in safariList)
                                {
                                    Application.Current.Dispatcher.Invoke(
                                                      new Action(() =>
                                                      {
                                                          SafariHistoryItemViewModel safariHistoryItemViewModel = new SafariHistoryItemViewModel();
                                                          safariHistoryItemViewModel.Name = item.Title;
                                                          safariHistoryItemViewModel.Url = item.Url;
                                                          DataItems.Add(safariHistoryItemViewModel);
                                                      }), null);
                                }
                            }
                        }
                        // Closing the window ends the ShowDialog in SearchData.
                        Application.Current.Dispatcher.Invoke(
                                     new Action(() =>
                                     {
                                         if (this._loadWin != null)
                                         {
                                             this._loadWin.Close();
                                         }
                                     }), null);
                    }
                ));
            workThread.Start();
        }

        /// <summary>
        /// Get the selected SafariHistoryItemViewModel list
        /// </summary>
        /// <returns>The selected SafariHistoryItemViewModel list</returns>
        public List<SafariHistoryItemViewModel> GetSelectedItems()
        {
             // Returns null, not an empty list, when there are no rows or none is selected.
             if (this.DataItems != null && this.DataItems.Count > 0)
             {
                 var items = this.DataItems.Where(n => n.IsSelected == true);
                 if (items != null && items.Count() > 0)
                 {
                     return items.ToList();
                 }
             }
             return null;
        }

        /// <summary>
        /// Get all SafariHistoryItemViewModel items
        /// </summary>
        /// <returns>The SafariHistoryItemViewModel list</returns>
        public List<SafariHistoryItemViewModel> GetAllItems()
        {
            // Returns null when there are no rows.
            if (this.DataItems != null && this.DataItems.Count > 0)
            {
                return this.DataItems.ToList();
            }
            return null;
        }

        /// <summary>
        /// The command parameter is ignored; any selected displayed row enables export.
        /// </summary>
        private bool HasSelectedItems(object para)
        {
            foreach (var vm in this.DataItems)
            {
                if (vm.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion   
    }
}
