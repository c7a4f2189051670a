/*
 * Drives the main window of a device media-transfer tool: it keeps one tab per connected device
 * plus fixed tabs, and swaps the main content area to match the selected tab. At construction it
 * runs environment checks whose results sit in the shared MainViewManager singleton, and builds
 * the connection tab. RegisterDeviceMonitor then subscribes to the connection library's events.
 * Device connect and finish callbacks arrive on non-UI threads, build a DeviceManageView per
 * serial number into DeviceVmDict, and update TabItemList through the WPF dispatcher. Clone and
 * merge flows between two devices, passcode and service error prompts, and drag-to-folder export
 * through temp-file watchers all build on that dictionary and tab list.
 */
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Util;
using IPhoneConnector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.ViewControl;
using TransferUI.View.ViewControl.Backup;
using TransferUI.View.Windows;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.ViewModel.iTunesViewModel;

namespace TransferUI.ViewModel
{

    /// <summary>
    /// View model bound to the main window. Building it starts the startup checks and the
    /// connection tab, but no device events arrive until RegisterDeviceMonitor is called with the
    /// window handle.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        public delegate void ConnectNoticeHandler(string deviceName);
        public delegate void ConnectCompleteHandler();
        public delegate void ConnectErrorHandler();
        /// <summary>
        /// ConnectNoticeEvent gets either a device name or a localized loading text ending in
        /// "...". ConnectErrorEvent fires when a callback has no sender or serial, or the device
        /// object cannot be looked up. ConnectCompleteEvent fires only when a freshly built device
        /// view becomes the current content.
        /// </summary>
        public event ConnectNoticeHandler ConnectNoticeEvent;
        public event ConnectCompleteHandler ConnectCompleteEvent;
        public event ConnectErrorHandler ConnectErrorEvent;

        /// <summary>
        /// Maps a tab's SerialNo to the view shown for it: a DeviceManageView for each device, and
        /// a BackupControl under "-3". Entries are added in RedirectDeviceView and
        /// CreateiCloudContent and removed in RemoveConnected, all inside dispatcher calls.
        /// </summary>
        public Dictionary<string, UserControl> DeviceVmDict = new Dictionary<string, UserControl>();

        //连接VM
        private ConnectionViewModel _connectVM = null;

        public ConnectionViewModel ConnectVM
        {
            get { return _connectVM; }
            set { _connectVM = value; }
        }

        //连接设备的SN号
        private string _conntionSN = "";
        //监听设备状态
        private CIPodConnect _conn = CIPodConnect.GetInstance();
        //IPod管理器
        private CIPodManager _maneger = CIPodManager.getInstence();
        private bool _isFocus = true;

        public bool IsToiTunesData;

        private DowniTunesType _downiTunes;

        /// <summary>
        /// Holds the most recent AirSync started by OnIpodFinished or VerifyDevicePassCode.
        /// airsync_InputPassCodeMessageEvent unsubscribes from whichever sync this field holds when
        /// it runs.
        /// </summary>
        private AirSync _airsync;

        /// <summary>
        /// 当前选中查看的窗体
        /// </summary>
        public bool IsFocus
        {
            get { return _isFocus; }
            set
            {
                _isFocus = value;
            }
        }

        /// <summary>
        /// View model of the device page now on screen, or null while the connection page is shown.
        /// RebootDevice, drag export and RemoveCachePage all go through it.
        /// </summary>
        private DeviceManageViewModel _currDeviceVM = null;

        public DeviceManageViewModel CurrDeviceVM
        {
            get { return _currDeviceVM; }
            set { _currDeviceVM = value; }
        }

        /// <summary>
        /// Content of the main area. The setter raises a change notification so the bound window
        /// swaps its content.
        /// </summary>
        private UserControl _currVM;

        public UserControl CurrVM
        {
            get { return _currVM; }
            set
            {
                _currVM = value;
                OnPropertyChanged("CurrVM");
            }
        }

        /// <summary>
        /// Collapsed on the connection page and visible on the iTunes library page. A device page
        /// copies its own ChildSreach value.
        /// </summary>
        private System.Windows.Visibility _searchVisible = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility SearchVisible
        {
            get { return _searchVisible; }
            set
            {
                _searchVisible = value;
                OnPropertyChanged("SearchVisible");
            }
        }

        /// <summary>
        /// Tabs shown across the top. SerialNo "-1" marks the connection placeholder, "-2" the
        /// iTunes library and "-3" the cloud backup tab. Any other value is a device serial number,
        /// and code that counts devices filters those three out.
        /// </summary>
        private ObservableCollection<TabRadioBtnViewModel> _tabItemList = new ObservableCollection<TabRadioBtnViewModel>();

        public ObservableCollection<TabRadioBtnViewModel> TabItemList
        {
            get { return _tabItemList; }
            set { _tabItemList = value; OnPropertyChanged("TabItemList"); ; }
        }

        /// <summary>
        /// The constructor collapses this for the free program and shows it otherwise.
        /// </summary>
        private System.Windows.Visibility _restoreMenuVisible = System.Windows.Visibility.Visible;

        /// <summary>
        /// 还原按钮是否可见
        /// </summary>
        public System.Windows.Visibility RestoreMenuVisible
        {
            get { return _restoreMenuVisible; }
            set
            {
                _restoreMenuVisible = value;
                OnPropertyChanged("RestoreMenuVisible");
            }
        }

        private System.Windows.Visibility _isRegisterVisiable = System.Windows.Visibility.Visible;

        /// <summary>
        /// 注册界面是否可以
        /// </summary>
        public System.Windows.Visibility IsRegisterVisiable
        {
            get { return _isRegisterVisiable; }
            set
            {
                _isRegisterVisiable = value;
                OnPropertyChanged("IsRegisterVisiable");
            }
        }


        /// <summary>
        /// Clone bookkeeping: the start event sets these fields and the finish and error events
        /// clear them. They let a target device that reconnects mid-clone be routed back to the
        /// source device's view model.
        /// </summary>
        private bool _isCloneBetweenDevice = false;

        private bool _isCloneOccuredError = false;

        private string _cloneSourceDevice = "";

        private string _cloneTargetDevice = "";

        /// <summary>
        /// Merge source and target serials; only DeviceVM_StartMergeDeviceEvent assigns them.
        /// </summary>
        private string _mergeSourceDevice = "";

        private string _mergeTargetDevice = "";

        /// <summary>
        /// A created file named with this prefix and a .tmp extension signals a drop. Both kinds of
        /// watcher filter on "{prefix}*.tmp".
        /// </summary>
        internal const string DRAG_SOURCE_PREFIX = "__DragNDrop__Temp__";

        /// <summary>
        /// Cleared to null once a drop has been handled in OnFileDropPathFound.
        /// </summary>
        internal static object objDragItem;

        /// <summary>
        /// Per-drive watchers keyed "file_watcher0", "file_watcher1" and so on, numbered without
        /// gaps. Null means not yet created. ClearFileWatchers depends on those contiguous keys.
        /// </summary>
        public static Hashtable watchers = null;

        /// <summary>
        /// Path of the last drop marker seen; ClearFileWatchers deletes it if it still exists.
        /// </summary>
        private static string _dropedFilePath = "";


        /// <summary>
        /// 初始化视图模型，构造TabItemList，
        /// </summary>
        public MainWindowViewModel()
        {
            // StartupVerifyOperation runs on its own thread. CheckMobileDll and CheckiTunesState
            // run synchronously and set the ReInstall and iTunesType flags that
            // RegisterDeviceMonitor reads later, so they must finish before it is called.
            StartupVerifyOperation();
            CheckMobileDll();
            CheckiTunesState();
            // Sets ConnectVM. OnMonitorConnected, RemoveConnected and RedirectDeviceView
            // dereference it, so it must exist before any device event arrives.
            CreateDefaultTabItems();
            if (SoftwareInfo.IsFreeProgram())
                RestoreMenuVisible = System.Windows.Visibility.Collapsed;
            else
                RestoreMenuVisible = System.Windows.Visibility.Visible;
            // Non-recursive watcher on the temp folder only. The first marker created there, for
            // example "__DragNDrop__Temp__a.tmp", calls TempDirectoryWatcherCreated, which builds
            // the drive-wide watchers.
            tempDirectoryWatcher = new FileSystemWatcher();
            tempDirectoryWatcher.Path = Path.GetTempPath();
            tempDirectoryWatcher.Filter = string.Format("{0}*.tmp", DRAG_SOURCE_PREFIX);
            tempDirectoryWatcher.NotifyFilter = NotifyFilters.FileName;
            tempDirectoryWatcher.IncludeSubdirectories = false;
            tempDirectoryWatcher.EnableRaisingEvents = true;
            tempDirectoryWatcher.Created += new FileSystemEventHandler(TempDirectoryWatcherCreated);
        }



        /// <summary>
        /// Reads the "IsAffiliate" resource. Convert.ToBoolean accepts "true" or "false" in any
        /// case; other text throws a FormatException, which is logged, and an empty value skips the
        /// check entirely.
        /// </summary>
        private void VerfiyIsLoadAffiliate()
        {
            string value = LanguageResManager.GetResourceValue("IsAffiliate");
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    bool isLoad = Convert.ToBoolean(value);
                    LogMessager.WriteInfo("Verify is load affiliate:" + isLoad.ToString());
                    if (isLoad)
                        AffiliateManage.AffiliateInit();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Verify Affiliate Is Error. Exception:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// ipodNano不用判断mobileDll，
        /// 目前的方案是检测到是ipodNano设备时，就将IsSupport设置成不支持。
        /// </summary>
        private void CheckMobileDll()
        {
            // Only non-full versions are checked. If the mobile device DLL is missing from the
            // startup folder, ReInstall is set, and RegisterDeviceMonitor then returns false. This
            // method only ever sets the flag to true.
            SoftwareInfo softinfo = SoftwareInfo.getInstence();
            LogMessager.WriteInfo("CheckMobileDll method =>is full version:" + softinfo.IsFull.ToString());
            if (!softinfo.IsFull)
            {
                MainViewManager tempManger = MainViewManager.getInstence();

                string path = ToolsHelperView.GetStartupPath();
                string iTunesPath = System.IO.Path.Combine(path, "iTunesMobileDevice.dll");
                LogMessager.WriteInfo("Check start up path is exist iTunesMobileDevice.dll");
                if (string.IsNullOrEmpty(iTunesPath) || !File.Exists(iTunesPath))
                    tempManger.ReInstall = true;
                LogMessager.WriteInfo("ReInstall Program:" + tempManger.ReInstall);
            }
        }

        /// <summary>
        /// Outcomes: without iTunes, the type becomes NoneiTunes and then InstallDriver if the
        /// driver files fail verification, or Phishing if a non-full build fails CheckAnglingDLL.
        /// With iTunes, IsLoadediTunes is set and only the Phishing case can change the type.
        /// RegisterDeviceMonitor refuses to start for both InstallDriver and Phishing.
        /// </summary>
        private void CheckiTunesState()
        {
            SoftwareInfo softinfo = SoftwareInfo.getInstence();
            MainViewManager tempManger = MainViewManager.getInstence();

            if (!CommonTools.CheckiTunesInstall())
            {
                tempManger.iTunesType = DowniTunesType.NoneiTunes;
                tempManger.IsLoadediTunes = false;
                SoftwareInfo.IsDownloadCig = true;
                LogMessager.WriteInfo("iTunes Not Install!");
                if (!VerifyIsiTunesDriverInstall())
                {
                    tempManger.iTunesType = DowniTunesType.InstallDriver;
                    LogMessager.WriteInfo("Not iTunes Driver Install!");
                }
                else
                {
                    if (!softinfo.IsFull)
                    {
                        if (!CheckAnglingDLL())
                        {
                            tempManger.iTunesType = DowniTunesType.Phishing;
                        }
                    }
                }
            }
            else
            {
                tempManger.IsLoadediTunes = true;
                if (!softinfo.IsFull)
                {
                    if (!CheckAnglingDLL())
                    {
                        tempManger.iTunesType = DowniTunesType.Phishing;
                    }
                }
            }
        }

        /// <summary>
        /// 注册设备事件
        /// </summary>
        /// <param name="winHandle"></param>
        public bool RegisterDeviceMonitor(IntPtr winHandle)
        {
            // Returns false without listening when a reinstall is needed or the iTunes state is
            // Phishing or InstallDriver. Otherwise it returns whether subscribing and listening
            // succeeded. Handlers add up on every call, so it is meant to run once per instance.
            MainViewManager tempManger = MainViewManager.getInstence();
            if (tempManger.ReInstall)
                return false;

            // Handlers are attached before ListenForDeviceChanges, StartListen and
            // ConnectedAllIPod. Devices already plugged in at startup then raise their events into
            // these handlers.
            if (tempManger.iTunesType != DowniTunesType.Phishing && tempManger.iTunesType != DowniTunesType.InstallDriver)
            {
                bool result = false;
                try
                {
                    // Any exception here or in the calls below skips the remaining subscriptions,
                    // is logged, and makes the method return false.
                    _conn.VerifyCigSupport();
                    CheckiTunesBackup();
                    _conn.OnIPodConnected += new CIPodConnect.DeviceConnectedHandler(OnMonitorConnected);
                    _conn.OnIPodDisconnected += new CIPodConnect.DeviceDisconnectedHandlder(OnMonitorCloseConnected);
                    _conn.OnIPodCreatedFinished += new CIPodConnect.IPodCreatedFinishedEventHander(OnIpodFinished);
                    _conn.NeedCreateXMLEvent += new CIPodConnect.NeedCreateXMLExtentionHandler(OnNeedCreateXMLEvent);
                    //iphone start
                    IPhoneConnector.IPhoneConnectionListener.FailToConnect += new IPhoneConnector.IPhoneConnectionListener.FailToConnectHandler(OnFailToConnect);
                    IPhoneConnector.IPhoneConnectionListener.OpenServiceFaildEvent += new IPhoneConnector.IPhoneConnectionListener.OpenServiceFaildHandler(OnOpenServiceFaild);
                    IPhoneConnector.IPhoneConnectionListener.IPhoneNeedInputPasscodeEvent += new IPhoneConnector.IPhoneConnectionListener.IPhoneNeedInputPasscodeHandler(OnIPhoneNeedInputPasscodeEvent);
                    //end
                    _conn.ListenForDeviceChanges(winHandle);
                    _conn.StartListen();
                    _conn.ConnectedAllIPod(CalrivioPodLib.IPodLoadAction.SerialNumber);
                    result = true;
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    result = false;
                }
                // The iTunes library tab is still created when listening failed, as long as the
                // program is not free and iTunes was found.
                if (!SoftwareInfo.IsFreeProgram() && tempManger.IsLoadediTunes)
                {
                    CreateiTunesLibraryTab();
                    LoadiTunesLibrary();
                }
                return result;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the loading gif on the "-2" tab. It creates the library view model and view on the
        /// calling thread, then runs FirstTimeLoading on a named background thread and re-enables
        /// the tab afterwards.
        /// </summary>
        private void LoadiTunesLibrary()
        {
            TabRadioBtnViewModel iTunesTabRadioBtnViewModel = null;
            // Captured by the thread's lambda. If no iTunes tab exists it stays null, and the tab
            // updates below are skipped.
            iTunesTabRadioBtnViewModel = TabItemList.ToList().Find(t => t.SerialNo == "-2");
            if (iTunesTabRadioBtnViewModel != null)
                iTunesTabRadioBtnViewModel.GifImagePath = "/Resources/Image/MainWindow/TabItems/tab_loading2.gif";

            if (_itunesLibraryVM == null)
                _itunesLibraryVM = new iTunesLibraryViewModel();
            if (_itunesLibararyView == null)
                _itunesLibararyView = new iTunesLibraryView();
            _itunesLibararyView.DataContext = _itunesLibraryVM;


            Thread threadTemp = new Thread(new ThreadStart(() =>
            {
                LogMessager.WriteInfo("Loading iTunes Library Thread start");
                _itunesLibraryVM.FirstTimeLoading();
                // When the application is shutting down and Application.Current is null, the tab
                // properties are set directly on the worker thread instead of through the
                // dispatcher.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (_itunesLibararyView == null)
                            _itunesLibararyView = new iTunesLibraryView();
                        _itunesLibararyView.DataContext = _itunesLibraryVM;
                        if (iTunesTabRadioBtnViewModel != null)
                        {
                            iTunesTabRadioBtnViewModel.IsEnabled = true;
                            iTunesTabRadioBtnViewModel.IsGifLoadingVisiable = Visibility.Collapsed;
                            iTunesTabRadioBtnViewModel.IsHideDeviceImage = System.Windows.Visibility.Visible;
                        }
                    }));
                }
                else
                {
                    if (iTunesTabRadioBtnViewModel != null)
                    {
                        iTunesTabRadioBtnViewModel.IsEnabled = true;
                        iTunesTabRadioBtnViewModel.IsGifLoadingVisiable = Visibility.Collapsed;
                        iTunesTabRadioBtnViewModel.IsHideDeviceImage = System.Windows.Visibility.Visible;
                    }
                }
                LogMessager.WriteInfo("Loading iTunes Library Thread start ended");
            }));
            threadTemp.Name = "iTunesLib_Thread";
            threadTemp.Start();
        }

        /// <summary>
        /// 移动设备连接的事件声明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMonitorConnected(object sender, EventArgs e)
        {
            // Handles a device being plugged in. The sender must be a DeviceBaseInfo, and a null
            // sender raises ConnectErrorEvent before the spin lock is taken. The tab shows as
            // disabled and loading until OnIpodFinished builds the real view.
            LogMessager.WriteInfo("Monitor  connect and create deviceManageView!");
            if (sender == null)
            {
                LogMessager.WriteInfo("Connect Device Sender Is Null.");
                if (ConnectErrorEvent != null)
                {
                    this.ConnectErrorEvent();
                }
                return;
            }
            SpinWait connectWait = new SpinWait();
            // Spin lock on the connect field. The swap from 0 to 1 lets only one connection
            // callback edit the tabs at a time, and the Exchange at the end releases it.
            while (Interlocked.CompareExchange(ref connect, 1, 0) != 0)
            {
                connectWait.SpinOnce();
            }

            DeviceBaseInfo baseInfo = (DeviceBaseInfo)sender;
            string sn = "";
            // sn is the device name only when tabs exist; otherwise an empty string reaches
            // SetMessageToConnView.
            if (TabItemList.Count > 0)
            {
                sn = baseInfo.Devicename;
                // The "-1" placeholder is turned into the device tab in place. Its serial is
                // replaced and it is disabled, with the loading gif picked by whether the tab is
                // checked. For example, with only the "-2" and "-1" tabs, the first device takes
                // over the "-1" tab, and RemoveConnected recreates a placeholder when the last
                // device leaves.
                TabRadioBtnViewModel connectedDeviceTabItem = TabItemList.ToList().Find(t => t.SerialNo == "-1");
                if (connectedDeviceTabItem != null)
                {
                    connectedDeviceTabItem.IsConnView = false;
                    connectedDeviceTabItem.SerialNo = baseInfo.Serialnumber;
                    connectedDeviceTabItem.IsGifLoadingVisiable = Visibility.Visible;
                    connectedDeviceTabItem.IsHideDeviceImage = System.Windows.Visibility.Collapsed;
                    connectedDeviceTabItem.IsEnabled = false;
                    if (connectedDeviceTabItem.IsChecked)
                        connectedDeviceTabItem.GifImagePath = "/Resources/Image/MainWindow/TabItems/tab_loading1.gif";
                    else
                        connectedDeviceTabItem.GifImagePath = "/Resources/Image/MainWindow/TabItems/tab_loading2.gif";
                    connectedDeviceTabItem.TabName = (!string.IsNullOrEmpty(baseInfo.Devicename)) ? baseInfo.Devicename : baseInfo.Devicetype.ToString();
                }
                else
                {
                    // With no placeholder left, for example when a second device arrives, a new
                    // disabled tab is appended. The Add goes through the dispatcher because the
                    // collection is bound to the UI.
                    TabRadioBtnViewModel connectedDeviceTabItem1 = new TabRadioBtnViewModel();
                    connectedDeviceTabItem1.SerialNo = baseInfo.Serialnumber;
                    connectedDeviceTabItem1.TabName = (!string.IsNullOrEmpty(baseInfo.Devicename)) ? baseInfo.Devicename : baseInfo.Devicetype.ToString();
                    connectedDeviceTabItem1.IsGifLoadingVisiable = Visibility.Visible;
                    connectedDeviceTabItem1.IsHideDeviceImage = System.Windows.Visibility.Collapsed;
                    connectedDeviceTabItem1.GifImagePath = "/Resources/Image/MainWindow/TabItems/tab_loading2.gif";
                    connectedDeviceTabItem1.IsEnabled = false;
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TabItemList.Add(connectedDeviceTabItem1);
                    }));
                }
            }
            if (ConnectNoticeEvent != null)
            {
                ConnectNoticeEvent(baseInfo.Devicename);
            }
            // Releases the lock taken by CompareExchange above.
            ConnectVM.SetMessageToConnView(sn);
            Interlocked.Exchange(ref connect, 0);
        }

        /// <summary>
        /// Spin-lock flag for OnMonitorConnected: 0 is free and 1 is held.
        /// </summary>
        private int connect = 0;

        /// <summary>
        /// Counts OnIpodFinished calls in progress. Every exit path after the increment sets it
        /// back to 0, either directly or, for iOS devices during clone or merge, when the AirSync
        /// completion handler runs.
        /// </summary>
        public int finished = 0;

        public TransferUI.View.MainWindow mainWindow = null;

        public iTunesLibraryViewModel _itunesLibraryVM = null;

        public iTunesLibraryView _itunesLibararyView = null;

        public BackupControl backupView = null;

        public BackupViewModel backupVM = null;

        public bool OpenUpdate = false;

        /// <summary>
        /// Runs when the library has finished creating a device object. It looks the device up by
        /// serial, then either starts a clone or merge sync or builds the device view and tab icon.
        /// A null serial raises ConnectErrorEvent before the counter is touched.
        /// </summary>
        private void OnIpodFinished(string serialnumber)
        {
            if (string.IsNullOrEmpty(serialnumber))
            {
                if (ConnectErrorEvent != null)
                {
                    this.ConnectErrorEvent();
                }
                return;
            }
            // The first call sees 1 and goes on. A later call sees a higher count and busy-waits
            // until the running call resets the counter to 0, so device setups run one after
            // another.
            finished += 1;
            if (finished != 1)
            {
                while (Thread.VolatileRead(ref finished) != 0)
                {

                }
            }
            IPod iPod = null;
            LogMessager.WriteInfo("Get ipod object!");
            // A null result means the library kept no object for this serial. The counter is
            // released and ConnectErrorEvent is raised.
            iPod = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
            if (iPod == null)
            {
                LogMessager.WriteInfo("Connect device error!");
                finished = 0;
                if (ConnectErrorEvent != null)
                {
                    this.ConnectErrorEvent();
                }
                return;
            }
            if (ConnectNoticeEvent != null)
            {
                ConnectNoticeEvent("" + LanguageResManager.GetResourceValue("DeviceView_id_23") + "...");
            }
            // If this serial is the clone target reconnecting, the source device's view gets its
            // restart message.
            deviceVM_CloneConnectionNoticeEvent(serialnumber);
            _conntionSN = serialnumber;

            // During a clone or merge, an iOS device first runs an AirSync stop. The counter stays
            // held until the completion handler rebuilds the view, so other finish callbacks wait
            // until then. A non-iOS device only releases the counter in this branch.
            if (MainViewManager.getInstence().IsClonning)
            {
                if (iPod.DeviceInfo.IsIosDevice)
                {
                    _airsync = new AirSync(iPod, CalrivioPodLib.SyncCtrType.Stop, CalrivioPodLib.CommonEnum.Nodes.Music, null);
                    _airsync.InputPassCodeMessageEvent += new AbstractProgress.InputPassCodeMessageHandler(airsync_InputPassCodeMessageEvent);
                    _airsync.CloneSyncCompleteEvent += new AirSync.CloneSyncCompleteHandler(airsync_CloneSyncCompleteEvent);
                    _airsync.startProgress();
                }
                else
                    finished = 0;
            }
            else if (MainViewManager.getInstence().IsMerging)
            {
                if (iPod.DeviceInfo.IsIosDevice)
                {
                    _airsync = new AirSync(iPod, CalrivioPodLib.SyncCtrType.Stop, CalrivioPodLib.CommonEnum.Nodes.Music, null);
                    _airsync.InputPassCodeMessageEvent += new AbstractProgress.InputPassCodeMessageHandler(airsync_InputPassCodeMessageEvent);
                    _airsync.MergeSyncCompleteEvent += new AirSync.MergeSyncCompleteHandler(_airsync_MergeSyncCompleteEvent);
                    _airsync.startProgress();
                }
                else
                    finished = 0;
            }
            else
            {
                //切换tabItemControl，如果是同一台设备，进行重新加载；
                VerifyDevicePassCode(iPod);
                RedirectDeviceView(serialnumber, iPod);
                // Icons and tab text change bound objects, so they are updated on the dispatcher
                // after RedirectDeviceView has stored the view.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    GetTabItemIcons(serialnumber, iPod);
                    UpdateTabItemInfo(serialnumber, iPod);
                }));
                finished = 0;
            }
        }

        /// <summary>
        /// Completion of the merge-time sync. It does the same view, icon and tab steps as a normal
        /// connection, releases the counter, then detaches both handlers from the sync that raised
        /// the event.
        /// </summary>
        private void _airsync_MergeSyncCompleteEvent(IPod ipod, AirSync airSync)
        {
            string sn = ipod.DeviceInfo.SerialNumber;
            RedirectDeviceView(sn, ipod);
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GetTabItemIcons(sn, ipod);
                UpdateTabItemInfo(sn, ipod);
            }));
            finished = 0;
            airSync.InputPassCodeMessageEvent -= new AbstractProgress.InputPassCodeMessageHandler(airsync_InputPassCodeMessageEvent);
            airSync.MergeSyncCompleteEvent -= new AirSync.MergeSyncCompleteHandler(_airsync_MergeSyncCompleteEvent);
        }

        /// <summary>
        /// Completion of the clone-time sync. It mirrors the merge handler but detaches the clone
        /// completion handler.
        /// </summary>
        private void airsync_CloneSyncCompleteEvent(IPod ipod,AirSync airSync)
        {
            string sn = ipod.DeviceInfo.SerialNumber;
            RedirectDeviceView(sn, ipod);
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GetTabItemIcons(sn, ipod);
                UpdateTabItemInfo(sn, ipod);
            }));
            finished = 0;
            airSync.InputPassCodeMessageEvent -= new AbstractProgress.InputPassCodeMessageHandler(airsync_InputPassCodeMessageEvent);
            airSync.CloneSyncCompleteEvent -= new AirSync.CloneSyncCompleteHandler(airsync_CloneSyncCompleteEvent);
        }

        /// <summary>
        /// Starts an AirSync stop only for iOS devices whose version string starts with "8.".
        /// "8.4.1" qualifies, while "10.2" and "18.0" do not, because StartsWith compares from the
        /// first character.
        /// </summary>
        private void VerifyDevicePassCode(IPod ipod)
        {
            LogMessager.WriteInfo("Verify Device PassCode");
            string version = ipod.DeviceInfo.Version;
            if (!string.IsNullOrEmpty(version) && version.StartsWith("8.") && ipod.DeviceInfo.IsIosDevice)
            {
                LogMessager.WriteInfo("AirSync AllMedia!");
                _airsync = new AirSync(ipod, CalrivioPodLib.SyncCtrType.Stop, CalrivioPodLib.CommonEnum.Nodes.Music, null);
                _airsync.InputPassCodeMessageEvent += new AbstractProgress.InputPassCodeMessageHandler(airsync_InputPassCodeMessageEvent);
                _airsync.startProgress();
            }
        }

        /// <summary>
        /// Called when the device needs its passcode entered. It detaches itself from the current
        /// _airsync and records the device for the passcode prompt.
        /// </summary>
        private void airsync_InputPassCodeMessageEvent(IPod ipod)
        {
            if (_airsync != null)
                _airsync.InputPassCodeMessageEvent -= new AbstractProgress.InputPassCodeMessageHandler(airsync_InputPassCodeMessageEvent);
            if (ipod != null)
            {
                MainViewManager viewmanager = MainViewManager.getInstence();
                // Serials pile up in a comma-separated list: "A" after the first device, "A,B"
                // after the second. OpenInpurtPassCode splits this list and then clears it.
                if (string.IsNullOrEmpty(viewmanager.InputPassCodeSerialNumber))
                    viewmanager.InputPassCodeSerialNumber = ipod.DeviceInfo.SerialNumber;
                else
                    viewmanager.InputPassCodeSerialNumber = viewmanager.InputPassCodeSerialNumber + "," + ipod.DeviceInfo.SerialNumber;

                // Before the main window has loaded, only IsRestartPassCode is set, so the prompt
                // can be shown later instead of now.
                if (mainWindow != null && mainWindow.IsLoadView)
                {
                    OpenInpurtPassCode();
                }
                else
                {
                    viewmanager.IsRestartPassCode = true;
                }
            }
        }

        /// <summary>
        /// Enables the device's tab, matches its icon to its checked state and renames it with the
        /// device name. Returns the tab, or null when no tab has this serial.
        /// </summary>
        private TabRadioBtnViewModel UpdateTabItemInfo(string serialnumber, IPod ipod)
        {
            TabRadioBtnViewModel deviceTabItem = TabItemList.ToList().Find(t => t.SerialNo == serialnumber);
            if (deviceTabItem != null)
            {
                deviceTabItem.IsEnabled = true;
                var itemData = TabItemList.Where(t => t.IsChecked && t.SerialNo != "-2" && t.SerialNo != "-1");
                if ((itemData != null) || (itemData.Count() > 0))
                {
                    if (deviceTabItem.IsChecked)
                    {
                        deviceTabItem.SetSelectTabIcon(deviceTabItem.IsChecked);
                    }
                    else
                        deviceTabItem.SetSelectTabIcon(false);
                }
                deviceTabItem.TabName = ipod.DeviceInfo.DeviceName;
            }
            return deviceTabItem;
        }

        /// <summary>
        /// Picks the tab icon from the device family. The lower-cased family name is tested in
        /// order for ipad, iphone, ipod_touch, ipod_classic, ipod_nano and ipod_shuffle, and the
        /// first match wins. Both the image and its resource key are stored on the tab.
        /// </summary>
        private void GetTabItemIcons(string serialNumber, IPod ipod)
        {
            // Callers already run this inside a dispatcher call. Invoke from the dispatcher thread
            // runs the delegate at once, so the nesting does not deadlock.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (ipod == null)
                {
                    LogMessager.WriteInfo("IPod Object Is Null.");
                    return;
                }
                List<TabRadioBtnViewModel> itemData = TabItemList.ToList();
                TabRadioBtnViewModel tabItem = itemData.Find(t => t.SerialNo == serialNumber);
                if (tabItem == null)
                {
                    LogMessager.WriteInfo("Not found assign device data.");
                    return;
                }
                tabItem.DeviceLetter = ipod.FileSystem.DriveLetter;
                CalrivioPodLib.IPodFamily family = ipod.DeviceInfo.Family;
                string tempDeviceType = !string.IsNullOrEmpty(family.ToString()) ? family.ToString().ToLower() : "";
                if (tempDeviceType.Contains("ipad"))
                {
                    tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_1"), UriKind.Relative));
                    tabItem.TabitemImageId = "MainWindow_image_id_1";
                }
                else if (tempDeviceType.Contains("iphone"))
                {
                    tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_2"), UriKind.Relative));
                    tabItem.TabitemImageId = "MainWindow_image_id_2";
                }
                else if (tempDeviceType.Contains("ipod_touch"))
                {
                    tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_3"), UriKind.Relative));
                    tabItem.TabitemImageId = "MainWindow_image_id_3";
                }
                else if (tempDeviceType.Contains("ipod_classic"))
                {
                    tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_4"), UriKind.Relative));
                    tabItem.TabitemImageId = "MainWindow_image_id_4";
                }
                else if (tempDeviceType.Contains("ipod_nano"))
                {
                    tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_5"), UriKind.Relative));
                    tabItem.TabitemImageId = "MainWindow_image_id_5";
                }
                else if (tempDeviceType.Contains("ipod_shuffle"))
                {
                    tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_6"), UriKind.Relative));
                    tabItem.TabitemImageId = "MainWindow_image_id_6";
                }
                else
                {
                    // An unknown family falls back on the iOS flag: iOS devices get image 2 and
                    // others get image 3.
                    if (ipod.DeviceInfo.IsIosDevice)
                    {
                        tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_2"), UriKind.Relative));
                        tabItem.TabitemImageId = "MainWindow_image_id_2";
                    }
                    else
                    {
                        tabItem.TabIconSource = new BitmapImage(new Uri(LanguageResManager.GetResourceValue("MainWindow_image_id_3"), UriKind.Relative));
                        tabItem.TabitemImageId = "MainWindow_image_id_3";
                    }
                }
                tabItem.IsGifLoadingVisiable = Visibility.Collapsed;
                tabItem.IsHideDeviceImage = System.Windows.Visibility.Visible;
            }));
        }

        /// <summary>
        /// 移动设备断开连接的事件声明
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMonitorCloseConnected(object sender, EventArgs e)
        {
            // For disconnections the sender is the serial number as a string, not a
            // DeviceBaseInfo.
            string serialnumber = sender as string;
            if (!string.IsNullOrEmpty(serialnumber))
            {
                RemoveConnected(serialnumber);
            }
            else
            {
                LogMessager.WriteInfo("Serialnumber Is Null.");
            }
        }

        /// <summary>
        /// 移除已连接的按钮
        /// </summary>
        public void RemoveConnected(string serialnumber)
        {

            // Ejects the device and drops its library object, logging any failure. Then, on the
            // dispatcher, it removes the tab, cached page and dictionary entry, and picks what to
            // show next. Both the disconnect event and the passcode prompt call it.
            IPod iPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(serialnumber);
            if (iPod != null)
            {
                try
                {
                    iPod.Eject();
                    CalrivioPodLib.CPod.CIPodManager.getInstence().DestoryCIPodByKey(serialnumber);
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }


            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TabRadioBtnViewModel existVM = TabItemList.ToList().Find(t => t.SerialNo == serialnumber);
                if (existVM != null)
                {
                    TabItemList.Remove(existVM);
                }
                if (CurrDeviceVM != null)
                    CurrDeviceVM.RemoveCachePage(serialnumber);
                // Before the view is dropped from the dictionary, its clone handlers are detached
                // so the removed view model no longer calls into this object.
                if (DeviceVmDict.ContainsKey(serialnumber))
                {
                    if (DeviceVmDict[serialnumber] is DeviceManageView)
                    {
                        DeviceManageViewModel devieVM = DeviceVmDict[serialnumber].DataContext as DeviceManageViewModel;
                        if (devieVM != null)
                        {
                            devieVM.CloneLoadingDataFinishedEvent -= new DeviceManageViewModel.CloneLoadingDataFinishedHandler(connectedDeviceManageVM_CloneLoadingDataFinishedEvent);
                            devieVM.StartCloneDeviceEvent -= new DeviceManageViewModel.StartCloneDeviceHandler(connectedDeviceManageVM_StartCloneDeviceEvent);
                            devieVM.CloneDevcieToAnotherFinishedEvent -= new DeviceManageViewModel.CloneDeviceToAnotherFinishedHanlder(connectedDeviceManageVM_CloneDevcieToAnotherFinishedEvent);
                            devieVM.CloneOccuredErrorEvent -= new DeviceManageViewModel.CloneOccuredErrorHandler(connectedDeviceManageVM_CloneOccuredErrorEvent);
                        }
                    }
                    DeviceVmDict.Remove(serialnumber);
                }
                // Device tabs are those whose SerialNo is not one of the three sentinels.
                var existData = TabItemList.Where(t => t.SerialNo != "-1" && t.SerialNo != "-2" && t.SerialNo != "-3");
                // With no device left, a fresh "-1" placeholder is added. It is selected and the
                // connection page is shown only if no other tab, such as the iTunes tab, is still
                // checked.
                if (existData.Count() == 0)
                {
                    TabRadioBtnViewModel connectTabItem = new TabRadioBtnViewModel();
                    connectTabItem.TabName = LanguageResManager.GetResourceValue("Window_tab_id_connected");
                    connectTabItem.ResourceName = "Window_tab_id_connected";
                    connectTabItem.SerialNo = "-1";
                    connectTabItem.TabitemImageId = "MainWindow_image_id_9";
                    connectTabItem.IsConnView = true;
                    ConnectVM.LoadingDataAnimationVisiable = System.Windows.Visibility.Collapsed;
                    TabRadioBtnViewModel selectedData = TabItemList.ToList().Find(t => t.IsChecked == true);
                    if (selectedData == null)
                    {
                        connectTabItem.IsChecked = true;
                        ConnectionControl connectControl = new ConnectionControl();
                        connectControl.DataContext = ConnectVM;
                        ConnectVM.DisconnectionMessage();
                        CurrVM = connectControl;
                        CurrDeviceVM = null;
                    }
                    else
                    {
                        connectTabItem.IsChecked = false;
                    }
                    SearchVisible = Visibility.Collapsed;
                    TabItemList.Add(connectTabItem);
                }
                else
                {
                    // Otherwise the first remaining device tab is selected. For example, with
                    // devices A and B connected and A removed, B becomes checked. If B is still
                    // loading, the connection page is shown with its animation; if it is ready,
                    // its cached view is shown.
                    TabRadioBtnViewModel selectedData = existData.First();
                    selectedData.IsChecked = true;
                    if (!selectedData.IsEnabled)
                    {
                        if (this.ConnectNoticeEvent != null)
                        {
                            this.ConnectNoticeEvent("" + LanguageResManager.GetResourceValue("DeviceView_id_23") + "...");
                        }
                        ConnectVM.LoadingDataAnimationVisiable = System.Windows.Visibility.Visible;
                        selectedData.RadioCheckBackground = "#ffffff";
                        selectedData.GifImagePath = "/Resources/Image/MainWindow/TabItems/tab_loading1.gif";
                        ConnectionControl connectControl = new ConnectionControl();
                        connectControl.DataContext = ConnectVM;
                        ConnectVM.DisconnectionMessage();
                        CurrVM = connectControl;
                        CurrDeviceVM = null;
                    }
                    else
                    {
                        string key = selectedData.SerialNo;

                        if (DeviceVmDict.ContainsKey(key))
                        {
                            if (DeviceVmDict[key] is DeviceManageView)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    DeviceManageView deviceView = DeviceVmDict[key] as DeviceManageView;
                                    DeviceManageViewModel deviceViewVM = deviceView.DataContext as DeviceManageViewModel;
                                    CurrVM = deviceView;
                                }));
                            }
                        }
                    }
                }
                // Runs after the tab list has changed: windows tied to devices that are gone get
                // closed, and the device-to-device buttons are recomputed for the new device
                // count.
                CloseAllChildWindows();
                ToolsHelperView.CheckMultiDevice();
                SetToDevictButtonStatus();

            }));
        }

        /// <summary>
        /// 关闭所有已关联此serialNumber的窗口
        /// </summary>
        private void CloseAllChildWindows()
        {
            // Closes owned windows whose Tag holds a serial that is no longer among the device
            // tabs. Windows with no Tag, or an empty Tag, stay open. The loop runs backward
            // because closing a window removes it from OwnedWindows.
            MainViewManager tempManger = MainViewManager.getInstence();
            if (tempManger.MainWindowObject != null)
            {
                var devicesData = TabItemList.Where(t => t.SerialNo != "-1" && t.SerialNo != "-2" && t.SerialNo != "-3");
                for (int i = tempManger.MainWindowObject.OwnedWindows.Count - 1; i >= 0; i--)
                {
                    if (!(tempManger.MainWindowObject.OwnedWindows[i] is MainWindow) || !(tempManger.MainWindowObject.OwnedWindows[i] is SplashWindow))
                    {
                        object objSeiralNumber = tempManger.MainWindowObject.OwnedWindows[i].Tag;
                        if (objSeiralNumber != null)
                        {
                            string serialNumber = objSeiralNumber.ToString();
                            if (!string.IsNullOrEmpty(serialNumber))
                            {
                                TabRadioBtnViewModel tempData = devicesData.ToList().Find(p => p.SerialNo == serialNumber);
                                if (tempData == null)
                                {
                                    tempManger.MainWindowObject.OwnedWindows[i].Close();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enables device-to-device transfer only when two or more device views exist. Keys "-3",
        /// "A", "B" give the list [A, B] and enable it; "-3", "A" gives [A] and disables it. With
        /// no device keys nothing is changed.
        /// </summary>
        public void SetToDevictButtonStatus()
        {
            List<string> keys = DeviceVmDict.Keys.ToList();
            List<string> keysArray = keys.FindAll(d => d != "-1" && d != "-2" && d != "-3");
            if (keysArray != null && keysArray.Count() > 0)
            {
                if (keysArray.Count >= 2)
                {
                    SetDevicePagesToDevice(keysArray, true);
                }
                else
                {
                    SetDevicePagesToDevice(keysArray, false);
                }
            }
        }


        /// <summary>
        /// Sets the to-device flag on each listed device view model and refreshes its child pages.
        /// Each key gets its own dispatcher call, and the loop stops once the application has shut
        /// down.
        /// </summary>
        private void SetDevicePagesToDevice(List<string> keyArray, bool isEnabled)
        {
            foreach (string item in keyArray)
            {
                if (Application.Current == null)
                    break;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (DeviceVmDict.ContainsKey(item))
                    {
                        DeviceManageView devicePage = null;
                        try
                        {
                            devicePage = DeviceVmDict[item] as DeviceManageView;
                        }
                        catch (Exception)
                        {
                            devicePage = null;
                        }
                        if (devicePage != null)
                        {
                            DeviceManageViewModel deviceVM = devicePage.DataContext as DeviceManageViewModel;
                            if (deviceVM != null)
                            {
                                deviceVM.IsEnabledToDevice = isEnabled;
                                deviceVM.SetChildPageToDeviceStatus();
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Unchecks every selected tab and resets its icon to the unselected image.
        /// </summary>
        private void ClearSelectTab()
        {
            var selectTabRadios = TabItemList.Where(t => t.IsChecked);
            if (selectTabRadios != null && selectTabRadios.Count() > 0)
            {
                foreach (TabRadioBtnViewModel tabVM in selectTabRadios)
                {
                    tabVM.IsChecked = false;
                    tabVM.SetSelectTabIcon(false);
                }
            }
        }

        /// <summary>
        /// Builds a new DeviceManageViewModel for the device on the calling thread, then creates
        /// its view on the dispatcher. The view is shown only when the connection page or nothing
        /// is current and the checked tab belongs to this serial; otherwise it is just cached for
        /// SwitchDevicePage.
        /// </summary>
        private void RedirectDeviceView(string serialnumber, IPod ipod)
        {
            if (TabItemList == null)
                return;
            LogMessager.WriteInfo("Switch TabItem Page Content!");
            ConnectVM.LoadingDataAnimationVisiable = System.Windows.Visibility.Visible;
            ConnectVM.SetMessageToConnView(LanguageResManager.GetResourceValue("DeviceView_id_23"));
            var deviceManageVM = new DeviceManageViewModel(this, ipod);
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                CurrDeviceVM = deviceManageVM;
                DeviceManageView deviceView = new DeviceManageView();
                deviceView.DataContext = deviceManageVM;
                if (CurrVM == null || CurrVM is ConnectionControl)
                {
                    TabRadioBtnViewModel deviceTabItem = TabItemList.ToList().Find(t => t.IsChecked);
                    if (deviceTabItem.SerialNo == serialnumber)
                    {
                        deviceTabItem.IsChecked = true;
                        CurrVM = deviceView;
                        if (ConnectCompleteEvent != null)
                        {
                            this.ConnectCompleteEvent();
                        }
                    }
                }
                // When the same device reconnects, its cached view is replaced. Clone and merge
                // handlers are attached only when the serial is first added, so they are not
                // attached twice.
                if (DeviceVmDict.ContainsKey(serialnumber))
                {
                    DeviceVmDict[serialnumber] = deviceView;
                }
                else
                {
                    if (!ipod.DeviceInfo.IsIosDevice)
                        LogMessager.WriteInfo("Add ipod to DeviceVmDict Dictionary,DriveLetter:" + ipod.FileSystem.DriveLetter);
                    DeviceVmDict.Add(serialnumber, deviceView);
                    if ((deviceView.DataContext != null) && (deviceView.DataContext is DeviceManageViewModel))
                    {
                        DeviceManageViewModel addedDeviceManageVM = deviceView.DataContext as DeviceManageViewModel;
                        RegisterCloneMergeEvent(addedDeviceManageVM);
                    }
                }
            }));
        }

        /// <summary>
        /// 克隆DeviceManageView中的事件
        /// </summary>
        /// <param name="DeviceVM"></param>
        public void RegisterCloneMergeEvent(DeviceManageViewModel DeviceVM)
        {
            LogMessager.WriteInfo("Register clone and merge event");
            DeviceVM.CloneLoadingDataFinishedEvent += new DeviceManageViewModel.CloneLoadingDataFinishedHandler(connectedDeviceManageVM_CloneLoadingDataFinishedEvent);
            DeviceVM.StartCloneDeviceEvent += new DeviceManageViewModel.StartCloneDeviceHandler(connectedDeviceManageVM_StartCloneDeviceEvent);
            DeviceVM.CloneDevcieToAnotherFinishedEvent += new DeviceManageViewModel.CloneDeviceToAnotherFinishedHanlder(connectedDeviceManageVM_CloneDevcieToAnotherFinishedEvent);
            DeviceVM.CloneOccuredErrorEvent += new DeviceManageViewModel.CloneOccuredErrorHandler(connectedDeviceManageVM_CloneOccuredErrorEvent);
            DeviceVM.CloneConnectionNoticeEvent += new DeviceManageViewModel.CloneConnectionNoticeHandler(deviceVM_CloneConnectionNoticeEvent);
            //Merge
            DeviceVM.MergeLoadingDataFinishedEvent += new DeviceManageViewModel.MergeLoadingDataFinishedHandler(DeviceVM_MergeLoadingDataFinishedEvent);
            DeviceVM.StartMergeDeviceEvent += new DeviceManageViewModel.StartMergeDeviceHandler(DeviceVM_StartMergeDeviceEvent);
        }

        public void RemoveCloneMergeEvent(DeviceManageViewModel DeviceVM)
        {
            DeviceVM.CloneLoadingDataFinishedEvent -= new DeviceManageViewModel.CloneLoadingDataFinishedHandler(connectedDeviceManageVM_CloneLoadingDataFinishedEvent);
            DeviceVM.StartCloneDeviceEvent -= new DeviceManageViewModel.StartCloneDeviceHandler(connectedDeviceManageVM_StartCloneDeviceEvent);
            DeviceVM.CloneDevcieToAnotherFinishedEvent -= new DeviceManageViewModel.CloneDeviceToAnotherFinishedHanlder(connectedDeviceManageVM_CloneDevcieToAnotherFinishedEvent);
            DeviceVM.CloneOccuredErrorEvent -= new DeviceManageViewModel.CloneOccuredErrorHandler(connectedDeviceManageVM_CloneOccuredErrorEvent);
            DeviceVM.CloneConnectionNoticeEvent -= new DeviceManageViewModel.CloneConnectionNoticeHandler(deviceVM_CloneConnectionNoticeEvent);
        }

        /// <summary>
        /// 监听sourceIpod.clone异常抛出的事件
        /// </summary>
        private void connectedDeviceManageVM_CloneOccuredErrorEvent()
        {
            _isCloneBetweenDevice = false;
            _cloneSourceDevice = "";
            _cloneTargetDevice = "";
            _isCloneOccuredError = true;
        }

        /// <summary>
        /// 监听sourceIpod.clone完成时抛出的事件
        /// </summary>
        private void connectedDeviceManageVM_CloneDevcieToAnotherFinishedEvent()
        {
            _isCloneBetweenDevice = false;
            _cloneSourceDevice = "";
            _cloneTargetDevice = "";
            _isCloneOccuredError = false;
        }

        /// <summary>
        /// 监听sourceIpod.clone开始时抛出的事件
        /// </summary>
        /// <param name="sourceDeviceSerialNumber"></param>
        /// <param name="targetDeviceSerialNumber"></param>
        private void connectedDeviceManageVM_StartCloneDeviceEvent(string sourceDeviceSerialNumber, string targetDeviceSerialNumber)
        {
            _cloneSourceDevice = sourceDeviceSerialNumber;
            _cloneTargetDevice = targetDeviceSerialNumber;
            _isCloneBetweenDevice = true;
            _isCloneOccuredError = false;
        }

        private void DeviceVM_StartMergeDeviceEvent(string sourceDeviceSerialNumber, string targetDeviceSerialNumber)
        {
            _mergeSourceDevice = sourceDeviceSerialNumber;
            _mergeTargetDevice = targetDeviceSerialNumber;
        }

        /// <summary>
        /// 监听sourceIpod.clone持续时抛出的事件
        /// </summary>
        /// <param name="serialNumber"></param>
        private void deviceVM_CloneConnectionNoticeEvent(string serialNumber)
        {
            MainViewManager manger = MainViewManager.getInstence();
            if (_isCloneBetweenDevice && serialNumber == _cloneTargetDevice && manger.IsClonning)
            {
                if (string.IsNullOrEmpty(_cloneSourceDevice) || string.IsNullOrEmpty(_cloneTargetDevice))
                    return;
                DeviceManageViewModel cloneSourceDeviceManageVM = null;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (DeviceVmDict.ContainsKey(_cloneSourceDevice))
                    {
                        cloneSourceDeviceManageVM = DeviceVmDict[_cloneSourceDevice].DataContext as DeviceManageViewModel;
                    }
                }));

                if (cloneSourceDeviceManageVM != null)
                    cloneSourceDeviceManageVM.CloneDeviceRestartMessage();
            }
        }

        /// <summary>
        /// 监听targetIpod.clone数据载入完成后后抛出的事件
        /// </summary>
        /// <param name="targetIpodSerialNumber"></param>
        private void connectedDeviceManageVM_CloneLoadingDataFinishedEvent(string targetIpodSerialNumber)
        {
            if (string.IsNullOrEmpty(_cloneSourceDevice) || string.IsNullOrEmpty(_cloneTargetDevice))
                return;
            MainViewManager manger = MainViewManager.getInstence();
            if (_isCloneBetweenDevice && targetIpodSerialNumber == _cloneTargetDevice && !_isCloneOccuredError && manger.IsClonning)
            {
                DeviceManageViewModel cloneSourceDeviceManageVM = null;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (DeviceVmDict.ContainsKey(_cloneSourceDevice))
                        cloneSourceDeviceManageVM = DeviceVmDict[_cloneSourceDevice].DataContext as DeviceManageViewModel;
                 }));
                if (cloneSourceDeviceManageVM != null)
                {
                    var allDevices = CIPodManager.getInstence().GetAllCIPod();
                    if (allDevices == null || allDevices.Count < 2)
                    {
                        LogMessager.WriteInfo("----Error----:clone ipod not found");
                        return;
                    }
                    IPod cloneSourceIpod = allDevices.Find(p => p.DeviceInfo.SerialNumber == _cloneSourceDevice);
                    IPod cloneTargetIpod = allDevices.Find(p => p.DeviceInfo.SerialNumber == _cloneTargetDevice);
                    if (cloneSourceIpod == null || cloneTargetIpod == null)
                    {
                        LogMessager.WriteInfo("----Error----:clone continue to device error ipod is null");
                        return;
                    }
                    try
                    {
                        IPod useSourceIpod = cloneSourceDeviceManageVM.iPod;
                        cloneSourceDeviceManageVM.CloneMediaToDevice(useSourceIpod, cloneTargetIpod);
                    }
                    catch(Exception ex)
                    {
                        LogMessager.WriteInfo("----error----:Clone toDevice error:"+ex.Message.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Merge counterpart of the clone continuation. It needs the merge pair set and IsMerging
        /// true, and has no error flag to check.
        /// </summary>
        private void DeviceVM_MergeLoadingDataFinishedEvent(string targetIpodSerialNumber)
        {
            if (string.IsNullOrEmpty(_mergeSourceDevice) || string.IsNullOrEmpty(_mergeTargetDevice))
                return;
            MainViewManager manger = MainViewManager.getInstence();
            if (targetIpodSerialNumber == _mergeTargetDevice && manger.IsMerging)
            {
                DeviceManageViewModel mergeSourceDeviceManageVM = null;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (DeviceVmDict.ContainsKey(_mergeSourceDevice))
                        mergeSourceDeviceManageVM = DeviceVmDict[_mergeSourceDevice].DataContext as DeviceManageViewModel;
                }));

                if (mergeSourceDeviceManageVM != null)
                {
                    var allDevices = CIPodManager.getInstence().GetAllCIPod();
                    if (allDevices == null || allDevices.Count < 2)
                    {
                        LogMessager.WriteInfo("----Error----:merge ipod not found");
                        return;
                    }
                    IPod mergeSourceIpod = allDevices.Find(p => p.DeviceInfo.SerialNumber == _mergeSourceDevice);
                    IPod mergeTargetIpod = allDevices.Find(p => p.DeviceInfo.SerialNumber == _mergeTargetDevice);
                    if (mergeSourceIpod == null || mergeTargetIpod == null)
                    {
                        LogMessager.WriteInfo("----Error----:merge continue to device error ipod is null");
                        return;
                    }
                    try
                    {
                        IPod useSourceIpod = mergeSourceDeviceManageVM.iPod;
                        mergeSourceDeviceManageVM.MergeMediaToDevice(useSourceIpod, mergeTargetIpod);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("----error----:Merge toDevice error:"+ex.Message.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Called when a tab is picked. A device tab shows its cached view and takes its search
        /// visibility. "-3" shows the backup control, "-2" the iTunes library, and "-1" a new
        /// connection control each time.
        /// </summary>
        public void SwitchDevicePage(TabRadioBtnViewModel checkTabRadio)
        {
            string key = checkTabRadio.SerialNo;
            if (DeviceVmDict.ContainsKey(key))
            {
                if (DeviceVmDict[key] is DeviceManageView)
                {
                    DeviceManageView deviceView = DeviceVmDict[key] as DeviceManageView;
                    if (deviceView != null && deviceView.DataContext != null)
                    {
                        DeviceManageViewModel deviceVM = deviceView.DataContext as DeviceManageViewModel;
                        // A pending transfer record for this serial with IsRefresh set makes the
                        // page reload once; the record is then cleared so the reload does not
                        // repeat.
                        RecordTransfer tempTransfer = TransferHelper.recordTransfer;
                        if (tempTransfer != null)
                        {
                            if (tempTransfer.SerialNumber == key)
                            {
                                if (tempTransfer.IsRefresh)
                                {
                                    deviceVM.BackDeviceViewRefreshContent();
                                    tempTransfer.SerialNumber = "";
                                    tempTransfer.IsRefresh = false;
                                }
                            }
                        }
                        CurrDeviceVM = deviceVM;
                        CurrVM = deviceView;
                        SearchVisible = deviceVM.ChildSreach;
                        checkTabRadio.IsRefresh = false;
                    }
                    else
                    {
                        LogMessager.WriteInfo("Not found View, SerialNumber:" + key);
                    }
                }
                else if (DeviceVmDict[key] is BackupControl)
                {
                    BackupControl backupView = DeviceVmDict[key] as BackupControl;
                    if (backupView != null && backupView.DataContext != null)
                    {
                        BackupViewModel backupVM = backupView.DataContext as BackupViewModel;
                        CurrVM = backupView;
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Not found View, SerialNumber:" + key);
                }
            }
            else if (key == "-2")
            {
                _itunesLibararyView.DataContext = _itunesLibraryVM;
                CurrVM = _itunesLibararyView;
                SearchVisible = Visibility.Visible;
                // The tab with the white background gets the other loading gif if it is still
                // loading.
                TabRadioBtnViewModel itunesTabRadio = TabItemList.ToList().Find(t => t.RadioCheckBackground == "#ffffff");
                if (itunesTabRadio != null)
                {
                    if (itunesTabRadio.IsGifLoadingVisiable == Visibility.Visible)
                    {
                        itunesTabRadio.GifImagePath = "/Resources/Image/MainWindow/TabItems/tab_loading2.gif";
                    }
                }
            }
            else if (key == "-1")
            {
                SearchVisible = Visibility.Collapsed;
                ConnectionControl connectControl = new ConnectionControl();
                connectControl.DataContext = ConnectVM;
                ConnectVM.DisconnectionMessage();
                CurrVM = connectControl;
            }
        }

        /// <summary>
        /// Creates ConnectVM, the connection page and the checked "-1" tab. The same steps run
        /// through the dispatcher when an Application exists, and directly when the view model is
        /// built before it.
        /// </summary>
        private void CreateDefaultTabItems()
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ConnectVM = new ConnectionViewModel();
                    ConnectionControl connectControl = new ConnectionControl();
                    connectControl.DataContext = ConnectVM;
                    CurrVM = connectControl;
                    TabRadioBtnViewModel connectTabItem = new TabRadioBtnViewModel();
                    connectTabItem.TabName = LanguageResManager.GetResourceValue("Window_tab_id_connected");
                    connectTabItem.ResourceName = "Window_tab_id_connected";
                    connectTabItem.SerialNo = "-1";
                    connectTabItem.TabitemImageId = "MainWindow_image_id_9";
                    connectTabItem.IsConnView = true;
                    connectTabItem.IsChecked = true;
                    TabItemList.Add(connectTabItem);
                }));
            }
            else
            {
                LogMessager.WriteInfo("start app:Application.Current is Null");
                ConnectVM = new ConnectionViewModel();
                ConnectionControl connectControl = new ConnectionControl();
                connectControl.DataContext = ConnectVM;
                CurrVM = connectControl;
                TabRadioBtnViewModel connectTabItem = new TabRadioBtnViewModel();
                connectTabItem.TabName = LanguageResManager.GetResourceValue("Window_tab_id_connected");
                connectTabItem.ResourceName = "Window_tab_id_connected";
                connectTabItem.SerialNo = "-1";
                connectTabItem.TabitemImageId = "MainWindow_image_id_9";
                connectTabItem.IsConnView = true;
                connectTabItem.IsChecked = true;
                TabItemList.Add(connectTabItem);
            }
        }

        /// <summary>
        /// Inserts the iTunes tab at index 0 so it comes before the device tabs. It stays disabled
        /// with a loading gif until LoadiTunesLibrary's thread finishes.
        /// </summary>
        private void CreateiTunesLibraryTab()
        {
            LogMessager.WriteInfo("Create iTunes Library Window");
            MainViewManager tempManger = MainViewManager.getInstence();
            if (tempManger.IsLoadediTunes)
            {
                TabRadioBtnViewModel iTunesTabItem = new TabRadioBtnViewModel();
                iTunesTabItem.TabName = LanguageResManager.GetResourceValue("Window_tab_id_ituneslibrary");
                iTunesTabItem.ResourceName = "Window_tab_id_ituneslibrary";
                iTunesTabItem.SerialNo = "-2";
                iTunesTabItem.TabitemImageId = "MainWindow_image_id_8";
                iTunesTabItem.IsChecked = false;
                iTunesTabItem.IsEnabled = false;
                iTunesTabItem.IsGifLoadingVisiable = System.Windows.Visibility.Visible;
                iTunesTabItem.IsHideDeviceImage = System.Windows.Visibility.Collapsed;
                TabItemList.Insert(0, iTunesTabItem);
            }
        }

        /// <summary>
        /// Adds the enabled "-3" tab and registers its backup view under "-3", so SwitchDevicePage
        /// finds a BackupControl for it.
        /// </summary>
        private void CreateiCloudTab()
        {
            TabRadioBtnViewModel iTunesTabItem = new TabRadioBtnViewModel();
            iTunesTabItem.TabName = LanguageResManager.GetResourceValue("Window_tab_id_icloud");
            iTunesTabItem.ResourceName = "Window_tab_id_icloud";
            iTunesTabItem.SerialNo = "-3";
            iTunesTabItem.TabitemImageId = "MainWindow_image_id_8";
            iTunesTabItem.IsChecked = false;
            iTunesTabItem.IsEnabled = true;
            iTunesTabItem.IsGifLoadingVisiable = System.Windows.Visibility.Collapsed;
            iTunesTabItem.IsHideDeviceImage = System.Windows.Visibility.Visible;
            TabItemList.Add(iTunesTabItem);
            CreateiCloudContent();
        }

        /// <summary>
        /// The backup view model is created once and reused. A new control is built on every call,
        /// but only the first one is stored under "-3".
        /// </summary>
        private void CreateiCloudContent()
        {
            if (backupVM == null)
                backupVM = new BackupViewModel(null, null, true);
            BackupControl backupView = new BackupControl();
            backupView.DataContext = backupVM;
            if (!DeviceVmDict.ContainsKey("-3"))
            {
                DeviceVmDict.Add("-3", backupView);
            }
        }

        /// <summary>
        /// 检查是否需要，拷贝越狱产生的cig补丁iTunes至本地
        /// </summary>
        private void CheckiTunesBackup()
        {
            try
            {
                int cigOffset = GlobalTools.GetCigOffset();
                if (cigOffset > 0)
                {
                    string localAppPath = GlobalTools.GetAppDataTempPath();
                    if (!string.IsNullOrEmpty(localAppPath))
                    {
                        string iTunesPath = Path.Combine(localAppPath,"iTunes.dll");
                        SoftwareInfo softInfo = SoftwareInfo.getInstence();
                        if (File.Exists(iTunesPath) && File.Exists(softInfo.iTunesDllPath))
                        {
                            string localVersion = GlobalTools.GetiTunesVersion();
                            string backUpVersion = GlobalTools.GetFileVersion(iTunesPath);
                            if (!string.IsNullOrEmpty(backUpVersion))
                            {
                                // new Version throws on a malformed version string; the outer
                                // catch logs that and the copy is skipped.
                                if (new Version(localVersion) > new Version(backUpVersion))
                                    File.Copy(softInfo.iTunesDllPath, iTunesPath, true);
                            }
                            else
                            {
                                File.Copy(softInfo.iTunesDllPath, iTunesPath, true);
                            }
                        }
                        else
                        {
                            File.Copy(softInfo.iTunesDllPath, iTunesPath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// True only when both system DLL paths are known and signed by the expected publisher, and
        /// both DLLs in the startup folder exist and carry the product's own signer. The first
        /// failed check returns false, and an exception also gives false. A false result makes
        /// CheckiTunesState choose Phishing.
        /// </summary>
        private bool CheckAnglingDLL()
        {
            bool isExceptionsDLL = false;
            try
            {
                string appleSign = "Apple Inc.";
                SoftwareInfo softInfo = SoftwareInfo.getInstence();
                if (string.IsNullOrEmpty(softInfo.iTunesMobileDeviceDllPath))
                {
                    LogMessager.WriteInfo("Apple iTunesMobileDevice.dll Path Is Null.");
                    return false;
                }
                if (string.IsNullOrEmpty(softInfo.AirTrafficHostDllPath))
                {
                    LogMessager.WriteInfo("Apple AirTrafficHost.dll Path Is Null.");
                    return false;
                }
                if (!CommonTools.GetNameOfSigner(softInfo.iTunesMobileDeviceDllPath, appleSign))
                {
                    LogMessager.WriteInfo("Apple iTunesMobileDevice.dll Signer Error.");
                    return false;
                }
                if (!CommonTools.GetNameOfSigner(softInfo.AirTrafficHostDllPath, appleSign))
                {
                    LogMessager.WriteInfo("Apple AirTrafficHost.dll Signer Error.");
                    return false;
                }
                // The startup folder is checked second, after the system DLLs, for its own copies
                // of the same two libraries.
                string rootPath = ToolsHelperView.GetStartupPath();
                string iTunesMobileDline = Path.Combine(rootPath, "iTunesMobileDevice.dll");
                string AirTrafficHostDllPath = Path.Combine(rootPath, "AirTrafficHost.dll");
                if (!File.Exists(iTunesMobileDline))
                    return false;
                if (!File.Exists(AirTrafficHostDllPath))
                    return false;
                if (!CommonTools.GetNameOfSigner(iTunesMobileDline, "calriVio Inc."))
                {
                    LogMessager.WriteInfo("calrivio iTunesMobileDevice.dll Signer Error.");
                    return false;
                }
                if (!CommonTools.GetNameOfSigner(AirTrafficHostDllPath, "calriVio Inc."))
                {
                    LogMessager.WriteInfo("calrivio AirTrafficHost.dll Signer Error.");
                    return false;
                }
                isExceptionsDLL = true;
            }
            catch (Exception ex)
            {
                isExceptionsDLL = false;
                LogMessager.WriteInfo("Check DLL Signer Exception:" + ex.Message);
            }
            return isExceptionsDLL;
        }

        /// <summary>
        /// Finds three libraries through local-machine registry values: CoreFoundation.dll in the
        /// support InstallDir, the mobile device DLL, and the AirTrafficHost DLL. All three must
        /// exist, and each must then pass the publisher signature check in turn. Any missing file
        /// or failed signature gives false.
        /// </summary>
        private bool VerifyIsiTunesDriverInstall()
        {
            LogMessager.WriteInfo("Verify iTunes Driver State");
            bool isiTunesDirver = false;
            string CorePath = "";
            string iTunesMobileDevicePath = "";
            string AirTrafficeHost = "";

            string fileCorePath = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir");
            if (!string.IsNullOrEmpty(fileCorePath))
            {
                CorePath = Path.Combine(fileCorePath, "CoreFoundation.dll");
                if (File.Exists(CorePath))
                    isiTunesDirver = true;
            }
            if (isiTunesDirver)
            {
                iTunesMobileDevicePath = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "iTunesMobileDeviceDLL");
                // If the first value name is empty or missing, the mobile device DLL path is read
                // from the alternate value name.
                if (string.IsNullOrEmpty(iTunesMobileDevicePath))
                    iTunesMobileDevicePath = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "MobileDeviceDLL");
                if (!string.IsNullOrEmpty(iTunesMobileDevicePath))
                {
                    if (File.Exists(iTunesMobileDevicePath))
                        isiTunesDirver = true;
                    if (isiTunesDirver)
                    {
                        AirTrafficeHost = ReadRegisterLocalMachineValue("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", "AirTrafficHostDLL");
                        if (!string.IsNullOrEmpty(AirTrafficeHost))
                        {
                            if (File.Exists(AirTrafficeHost))
                            {
                                isiTunesDirver = true;
                            }
                            else
                            {
                                isiTunesDirver = false;
                            }
                        }
                        else
                        {
                            isiTunesDirver = false;
                        }
                    }
                    else
                    {
                        isiTunesDirver = false;
                    }
                }
                else
                {
                    isiTunesDirver = false;
                }
            }
            if (isiTunesDirver)
            {
                string appleSign = "Apple Inc.";
                if (CommonTools.GetNameOfSigner(CorePath, appleSign))
                {
                    isiTunesDirver = true;
                }
                else
                {
                    isiTunesDirver = false;
                }
                if (isiTunesDirver)
                {
                    if (CommonTools.GetNameOfSigner(AirTrafficeHost, appleSign))
                    {
                        isiTunesDirver = true;
                    }
                    else
                    {
                        isiTunesDirver = false;
                    }
                }
                if (isiTunesDirver)
                {
                    if (CommonTools.GetNameOfSigner(iTunesMobileDevicePath, appleSign))
                    {
                        isiTunesDirver = true;
                    }
                    else
                    {
                        isiTunesDirver = false;
                    }
                }
            }
            LogMessager.WriteInfo("Verify iTunes Driver Result:" + isiTunesDirver);
            return isiTunesDirver;
        }

        /// <summary>
        /// Returns "" when the subkey or value is missing or the value is null; otherwise it
        /// returns the value's ToString().
        /// </summary>
        private string ReadRegisterLocalMachineValue(string RegisterPath, string KeyName)
        {
            string regsValue = "";
            Register rs = new Register(RegisterPath, RegDomain.Local_machine);
            if (rs.IsSubKeyExist() && rs.IsRegeditKeyExist(KeyName))
            {
                object objValue = rs.ReadRegeditKey(KeyName);
                regsValue = objValue != null ? objValue.ToString() : "";
            }
            return regsValue;
        }

        /// <summary>
        /// Finds the device page view model for a device: iOS devices by serial number and others
        /// by drive letter. It reads the shared instance through MainViewManager.MainWindowVM
        /// rather than this object, and returns null when no entry matches.
        /// </summary>
        public DeviceManageViewModel GetDeviceManageViewModel(IPod ipod)
        {
            string dictKey = "";
            if (ipod.DeviceInfo.IsIosDevice)
            {
                dictKey = ipod.DeviceInfo.SerialNumber;
            }
            else
            {
                dictKey = ipod.FileSystem.DriveLetter;
            }
            MainViewManager manger = MainViewManager.getInstence();
            MainWindowViewModel mainViewVM = manger.MainWindowVM;
            if (mainViewVM.DeviceVmDict != null)
            {
                if (mainViewVM.DeviceVmDict.ContainsKey(dictKey))
                {
                    DeviceManageView deviceView = null;
                    DeviceManageViewModel deviceViewVM = null;
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        deviceView = mainViewVM.DeviceVmDict[dictKey] as DeviceManageView;
                        deviceViewVM = deviceView.DataContext as DeviceManageViewModel;
                    }));
                    return deviceViewVM;
                }
                else
                {
                    LogMessager.WriteInfo("Found Not DeviceViewModel - 2");
                    return null;
                }
            }
            else
            {
                LogMessager.WriteInfo("Found Not DeviceViewModel - 1 ");
                return null;
            }
        }

        /// <summary>
        /// 启动线程来执行重启设备
        /// </summary>
        public void RebootDevice()
        {
            if (CurrDeviceVM != null)
            {
                Thread rebootThread = new Thread(new System.Threading.ThreadStart(() =>
                {
                    CurrDeviceVM.RebootDevice();
                }));
                rebootThread.Start();
            }
        }

        /// <summary>
        /// Shows the service-failure message at once if the main window has loaded. Otherwise it
        /// sets IsServiceError so the message can be shown later. OnFailToConnect and
        /// OnNeedCreateXMLEvent use the same pattern.
        /// </summary>
        public void OnOpenServiceFaild()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (mainWindow != null && mainWindow.IsLoadView)
                {
                    LogMessager.WriteInfo("Open Service Faild!");
                    OpenServiceFaild();
                }
                else
                {
                    MainViewManager tempManger = MainViewManager.getInstence();
                    tempManger.IsServiceError = true;
                }
            }));
        }

        /// <summary>
        /// errMsg is used as a resource key, and its raw text is shown when no resource matches. No
        /// dialog is shown during a clone. Before the window loads, the text and an error flag are
        /// stored in MainViewManager.
        /// </summary>
        public void OnFailToConnect(string errMsg)
        {
            string errorMsg = LanguageResManager.GetResourceValue(errMsg);
            LogMessager.WriteInfo(errMsg);
            if (string.IsNullOrEmpty(errorMsg))
                errorMsg = errMsg;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (mainWindow != null && mainWindow.IsLoadView)
                {
                    if (MainViewManager.getInstence().IsClonning)
                        return;
                    ToolsHelperView.OpenConfirmWindow(errorMsg, ButtonType.Ok);
                }
                else
                {
                    MainViewManager tempManger = MainViewManager.getInstence();
                    tempManger.LoadedMsg = errorMsg;
                    tempManger.IsLoadedError = true;
                }
            }));
        }

        /// <summary>
        /// Shows the create-XML tip, or sets IsCreateXMLError before the window has loaded.
        /// RunHelperExe is not changed here.
        /// </summary>
        public void OnNeedCreateXMLEvent(ref bool RunHelperExe)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (mainWindow != null && mainWindow.IsLoadView)
                {
                    OpenNeedCreateXMLTips();
                }
                else
                {
                    MainViewManager tempManger = MainViewManager.getInstence();
                    tempManger.IsCreateXMLError = true;
                }
            }));
        }

        /// <summary>
        /// For self-DLL or non-full builds it asks a yes/no question, and a yes opens the
        /// full-package URL. Other builds get a plain message. BeginInvoke queues the dialog, so
        /// this method returns before the user answers.
        /// </summary>
        public void OpenServiceFaild()
        {
            bool result = false;
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            if (softInfo.SelfDll || !softInfo.IsFull)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    string productName = ToolsHelperView.GetProductName();
                    string message = string.Format(LanguageResManager.GetResourceValue("Message_Listen_IPhone_Sevice_Failed"), productName);
                    result = ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO);
                    if (result)
                    {
                        string url = LanguageResManager.GetResourceValue("Full_Pack_Url");
                        if (!string.IsNullOrEmpty(url))
                        {
                            System.Diagnostics.Process.Start(url);
                        }
                    }
                }));
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                string message = LanguageResManager.GetResourceValue("Message_Listen_IPhone_Sevice_FailedA");
                if (!string.IsNullOrEmpty(message))
                {
                    ToolsHelperView.OpenMessageWindow(message);
                }
            }));
        }

        /// <summary>
        /// Shows one modal notice naming every device waiting for a passcode, for example "\"A\",
        /// \"B\"". After it is dismissed, each listed serial is disconnected through
        /// RemoveConnected and the list is emptied. Serials with no library object are still
        /// disconnected.
        /// </summary>
        public void OpenInpurtPassCode()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainViewManager viewmanager = MainViewManager.getInstence();
                string serialnumber = viewmanager.InputPassCodeSerialNumber;
                List<string> sn = new List<string>();
                string deviceName = "";
                if (!string.IsNullOrEmpty(serialnumber))
                {
                    if (serialnumber.Contains(","))
                    {
                        string[] snArryary = serialnumber.Split(',');
                        foreach (var s in snArryary)
                        {
                            if (!string.IsNullOrEmpty(s))
                            {
                                IPod temp = CIPodManager.getInstence().GetCIPodByKey(s);
                                if (temp != null)
                                {
                                    if (string.IsNullOrEmpty(deviceName))
                                        deviceName = "\"" + temp.DeviceInfo.DeviceName + "\"";
                                    else
                                        deviceName = deviceName + ", " + "\"" + temp.DeviceInfo.DeviceName + "\"";
                                }
                                sn.Add(s);
                            }
                        }
                    }
                    else
                    {
                        IPod temp = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
                        if (temp != null)
                            deviceName = "\"" + temp.DeviceInfo.DeviceName + "\"";
                        sn.Add(serialnumber);
                    }
                }
                string resourceMessage = LanguageResManager.GetResourceValue("Common_id_31");
                string productName = ToolsHelperView.GetProductName();
                // During a clone, a fixed clone message is used and no device names are filled in.
                if (MainViewManager.getInstence().IsClonning)
                {
                    resourceMessage = LanguageResManager.GetResourceValue("Clone_id_39");
                }
                else
                    resourceMessage = string.Format(resourceMessage, productName, deviceName);
                ConfirmWindow confirmWindow = new ConfirmWindow(ButtonType.Ok, resourceMessage);
                if (mainWindow != null)
                    confirmWindow.Owner = mainWindow;
                confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                confirmWindow.ShowDialog();
                if (sn.Count > 0)
                {
                    foreach (var s in sn)
                    {
                        this.RemoveConnected(s);
                    }
                }
                sn.Clear();
                viewmanager.InputPassCodeSerialNumber = "";
            }));
        }

        /// <summary>
        /// Polls once a second, blocking the calling thread, until the main window has loaded or
        /// the application is gone. Then it shows the passcode message, unless the application has
        /// shut down.
        /// </summary>
        private void OnIPhoneNeedInputPasscodeEvent()
        {
            bool isWait = true;
            while (isWait)
            {
                if (Application.Current == null)
                {
                    isWait = false;
                    break;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (mainWindow != null && mainWindow.IsLoadView)
                    {
                        isWait = false;
                    }
                }));
                if (!isWait)
                    break;
                Thread.Sleep(1000);
            }
            if (Application.Current == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string message = LanguageResManager.GetResourceValue("Message_Ex_NeedInputPasscode");
                ToolsHelperView.OpenConfirmWindow(message, ButtonType.Ok);
            }));
        }

        /// <summary>
        /// Fills the product name into the restore-info message and shows it if the result is not
        /// empty.
        /// </summary>
        public void OpenNeedCreateXMLTips()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string productName = ToolsHelperView.GetProductName();
                string message = string.Format(LanguageResManager.GetResourceValue("MSG_DeviceInfo_Restore_DeviceInfo"), productName);
                if (!string.IsNullOrEmpty(message))
                {
                    ToolsHelperView.OpenMessageWindow(message);
                }
            }));
        }

        /// <summary>
        /// Reapplies language resources. The "-1" and "-2" tab names are reloaded from their
        /// ResourceName, and the library sizes and window title are refreshed only when one of
        /// those tabs exists. The connection page and each device view model then update their own
        /// texts.
        /// </summary>
        public void UpdateControlLanguage()
        {
            var defaultTabRadio = TabItemList.Where(t => t.SerialNo == "-1" || t.SerialNo == "-2");
            if (defaultTabRadio != null && defaultTabRadio.Count() > 0)
            {
                foreach (var t in defaultTabRadio)
                {
                    if (!string.IsNullOrEmpty(t.ResourceName))
                    {
                        t.TabName = LanguageResManager.GetResourceValue(t.ResourceName);
                    }
                }
                if (_itunesLibraryVM != null)
                    _itunesLibraryVM.UpdateSizeLang();
                if (mainWindow != null)
                {
                    mainWindow.SetWindowTitle();
                }
            }
            foreach (TabRadioBtnViewModel t in TabItemList)
            {
                string key = t.SerialNo;
                if (key == "-1" && CurrVM is ConnectionControl)
                {
                    ConnectionControl connControl = CurrVM as ConnectionControl;
                    if (connControl != null)
                    {
                        ConnectVM.SetConnDefaultMessage();
                        connControl.SetFirstButtonContent();
                    }
                }
                if (DeviceVmDict.ContainsKey(key))
                {
                    if (DeviceVmDict[key] is DeviceManageView)
                    {
                        DeviceManageView deviceView = DeviceVmDict[key] as DeviceManageView;
                        DeviceManageViewModel deviceVM = deviceView.DataContext as DeviceManageViewModel;
                        if (deviceVM != null)
                        {
                            deviceVM.UpdateDeviceMenuLang();
                            deviceVM.UpdateDeviceStatisticalDatas();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs the affiliate check, the validity check (skipped for the free program) and the
        /// config auto-update on a background thread, so construction does not wait for them.
        /// </summary>
        private void StartupVerifyOperation()
        {
            Thread checkThread = new Thread(new ThreadStart(()=>{
                VerfiyIsLoadAffiliate();
                ProgramValidTools programVT = ProgramValidTools.getInstance();
                LogMessager.WriteInfo("StartupVerifyOperation method is verify program valid:" + SoftwareInfo.IsFreeProgram().ToString());
                if (!SoftwareInfo.IsFreeProgram())
                    programVT.VerifyProgramValid();
                programVT.AutoUpdateProgramConfig();
            }));
            checkThread.Start();
        }

        /// <summary>
        /// Temp-folder watcher. Kept in a field so it stays referenced and keeps raising events
        /// after the constructor returns.
        /// </summary>
        FileSystemWatcher tempDirectoryWatcher;

        /// <summary>
        /// Any marker created in the temp folder builds the drive watchers. CreateFileWatchers does
        /// nothing once watchers exists, so repeated markers are harmless.
        /// </summary>
        private void TempDirectoryWatcherCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                CreateFileWatchers();
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        /// <summary>
        /// Adds a recursive watcher for marker files on each logical drive that exists. Keys are
        /// numbered only for the drives added. For example, with C:\, D:\ (no media, so
        /// Directory.Exists is false) and E:\, the keys are file_watcher0 for C and file_watcher1
        /// for E.
        /// </summary>
        public void CreateFileWatchers()
        {
            try
            {
                if (watchers == null)
                {
                    int i = 0;
                    Hashtable table = new Hashtable();
                    foreach (string drive in Directory.GetLogicalDrives())
                    {
                        if (Directory.Exists(drive))
                        {
                            FileSystemWatcher watcher = new FileSystemWatcher();
                            watcher.Filter = string.Format("{0}*.tmp", DRAG_SOURCE_PREFIX);
                            watcher.NotifyFilter = NotifyFilters.FileName;
                            watcher.Created += new FileSystemEventHandler(this.FileWatcherCreated);
                            watcher.IncludeSubdirectories = true;
                            watcher.Path = drive;
                            watcher.EnableRaisingEvents = true;
                            table.Add("file_watcher" + i.ToString(), watcher);
                            i++;
                        }
                    }
                    watchers = table;
                    table = null;
                }
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        /// <summary>
        /// Runs on the watcher's own thread whenever a marker appears on any watched drive.
        /// </summary>
        private void FileWatcherCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                this.OnFileDropPathFound(e.FullPath);
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("DragNDrop Error");
            }
        }

        /// <summary>
        /// The marker's folder is the drop target. The marker is deleted, and the desktop is
        /// refreshed when the drop was on the desktop. Export then runs on a new thread, based on
        /// the checked tab. For example, "D:\Music\__DragNDrop__Temp__x.tmp" gives the target
        /// "D:\Music".
        /// </summary>
        private void OnFileDropPathFound(string dropedFilePath)
        {
            try
            {
                if (dropedFilePath.Trim() != string.Empty)
                {
                    _dropedFilePath = dropedFilePath;
                    string dropPath = Path.GetDirectoryName(_dropedFilePath);
                    if (File.Exists(_dropedFilePath))
                    {
                        File.Delete(_dropedFilePath);
                    }
                    string deskTopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    if (dropPath == deskTopPath)
                    {
                        ToolsHelperView.RefreshDeskTop();
                    }
                    Thread tempThread = new Thread(new ThreadStart(() =>
                        {
                            // Connection views export nothing. The "-2" tab exports the library
                            // selection to the folder; a device tab exports the current device
                            // page's selected items.
                            TabRadioBtnViewModel tempTab = TabItemList.ToList().Find(p => p.IsChecked == true);
                            if (!tempTab.IsConnView)
                            {
                                if (tempTab.SerialNo == "-1")//link
                                {
                                    return;
                                }
                                if (tempTab.SerialNo == "-2")//itunes library
                                {
                                    _itunesLibraryVM.IsDragExport = true;
                                    _itunesLibraryVM.DragExportFolderPath = dropPath;
                                    _itunesLibraryVM.ExportToPcMethod();
                                    return;
                                }
                                if (DeviceVmDict.ContainsKey(tempTab.SerialNo))
                                {
                                    if (CurrDeviceVM != null)
                                    {
                                        CurrDeviceVM.DragExportSelectedItems(dropPath);

                                    }
                                }
                            }
                        }));
                    tempThread.Start();
                }
                objDragItem = null;
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("DragNDrop Error");
            }

        }

        /// <summary>
        /// 清除驱动监听
        /// </summary>
        public static void ClearFileWatchers()
        {
            try
            {
                if ((watchers != null) && (watchers.Count > 0))
                {
                    for (int i = 0; i < watchers.Count; i++)
                    {
                        ((FileSystemWatcher)watchers["file_watcher" + i.ToString()]).Dispose();
                    }
                    watchers.Clear();
                    watchers = null;
                    if (File.Exists(_dropedFilePath))
                    {
                        File.Delete(_dropedFilePath);
                    }
                    GC.Collect();
                }
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("DragNDrop Error");
            }

        }

    }//end class

}
