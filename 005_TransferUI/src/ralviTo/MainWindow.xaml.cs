/*
 * Runs the main window: it watches for devices over USB and Wi‑Fi, keeps a tree of root nodes
 * bound to TvProperties, and shows one cached Frame page for the selected node in ContentInfo. The
 * roots are an optional iTunes library root plus one per device. Connect, disconnect and finished
 * events from the shared CIPodConnect arrive off the UI thread, so every tree or dialog change
 * goes through the Dispatcher. A device node appears with a loading icon, gets category children
 * once its CIPod exists, and is enabled after its music database loads on a worker thread. Drops
 * onto nodes start imports, exports or device-to-device copies.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SymeVex.TreeModel;
using ralviTo.Classes;
using ralviTo.Classes.Entry;
using ResManager = ralviTo.Classes.ResManager;
using MediaType = CalrivioPodLib.Parsers.iTunesDB.MediaType;
using Register = ralviTo.Share.Register;
using Nodes = ralviTo.Classes.NodeType.Nodes;
using ralviTo.Classes.ProgressMessage;
using ralviTo.Control;
using ralviTo.Dialog;
using ralviTo.Pager;
using ralviTo.Share;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Exceptions;
using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;
using System.Windows.Controls;
using System.Windows.Data;
using IPhoneConnector;
using ToolsHelper.AppLoadImg;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using System.Windows.Media.Imaging;
using DragDropLib;
using ToolsHelper.Tool;
#endregion

namespace ralviTo
{
    public partial class MainWindow : Window
    {
        #region Private Fields

        /// <summary>
        /// Signature used to run the device database backup on a pool thread through BeginInvoke;
        /// IPodBackupComplete ends each call.
        /// </summary>
        private delegate void BackupFileHandler(CIPod pod);

        /// <summary>
        /// Signature used to start the ATH service on a pool thread through BeginInvoke;
        /// IPodStartATHComplete ends each call.
        /// </summary>
        private delegate void AthServiceHandler(CIPod pod);

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// True while ReplaceWifiIdfinity moves a node between its USB and Wi‑Fi keys.
        /// OnIpodFinished ignores finished devices while it is set, and SelectChildNode clears it
        /// once the moved node has been rebuilt.
        /// </summary>
        public bool IsReplaceNode;

        /// <summary>
        /// Keeps DialogregisterFrm from opening a second Register window. It is public and this
        /// class only ever sets it to true.
        /// </summary>
        public bool registerIsActive;
        /// <summary>
        /// Shared manager mapping device identifiers to CIPod objects; this window looks devices
        /// up, ejects them and destroys them through it.
        /// </summary>
        private readonly CIPodManager maneger = CIPodManager.getInstence();
        /// <summary>
        /// Shared connection listener whose connect, disconnect, finished and XML events drive the
        /// tree. MonitorMethod subscribes and starts it, and Window_Closing stops it.
        /// </summary>
        private readonly CIPodConnect conn = CIPodConnect.GetInstance();
        /// <summary>
        /// Node whose row border was clicked last. JumpPage and publicExist read its key, children
        /// and playlist, so it must be set before an iBooks, file system or library page opens.
        /// </summary>
        private PropertyNodeItem SelectNodeItem;

        /// <summary>
        /// Identifier of the device whose content is in view. JumpPage and IsOpenNotConnectPage set
        /// it, and EjectDevice clears it when that device is removed.
        /// </summary>
        private string lookInfinity = "";

        /// <summary>
        /// Receives the size and position recorded by SetWinProperty during a manual resize.
        /// </summary>
        private WinProperty property;

        /// <summary>
        /// FramePage key of the frame now in ContentInfo. Window_SizeChanged indexes FramePage with
        /// it, so it must stay empty or name a key that is still cached.
        /// </summary>
        private string showFrameName = "";

        /// <summary>
        /// Row border clicked last; its cursor shows a wait icon while JumpPage runs.
        /// </summary>
        private Border Currboder;

        /// <summary>
        /// Wait message handed to LoadiTunesChildItem; RefreshDate closes it once the library
        /// children are in the tree.
        /// </summary>
        private MessageFrm msg;

        /// <summary>
        /// Product settings singleton. Its flags decide which nodes, pages and drop actions are
        /// offered and whether Wi‑Fi or multiple devices are shown.
        /// </summary>
        private SoftwareInfo software;

        /// <summary>
        /// One-shot timer. AddNodeItem starts it when a node is added with an empty identifier, and
        /// OnTick removes that node after three seconds, then stops the timer.
        /// </summary>
        private DispatcherTimer tm = new DispatcherTimer();

        /// <summary>
        /// Tree items whose AllowDrop OnDragOver turned off during a drag. ChangeForbidItem turns
        /// them back on and empties the list when the mouse leaves the tree.
        /// </summary>
        private List<TreeViewItem> forbidList = new List<TreeViewItem>();

        /// <summary>
        /// Page cache keyed by device identifier plus node key, for example
        /// "ABC123Category_Storage". RemoveTabItem drops every key that contains a device
        /// identifier.
        /// </summary>
        private Dictionary<string, Frame> FramePage = new Dictionary<string, Frame>();

        /// <summary>
        /// Identifier of the root whose drop rectangle is drawn. An empty value means no rectangle
        /// is shown; ClearAdorner resets it and SearchTreeViewList sets it.
        /// </summary>
        private string BrushIndentify = "";

        /// <summary>
        /// False until AddDeviceName auto-selects the first device node and opens its page.
        /// IsOpenNotConnectPage sets it back to false when no device is left, so the next device is
        /// selected again.
        /// </summary>
        private bool isSelectNode;

        /// <summary>
        /// Window width from the last SizeChanged event, used to size the content and footer areas.
        /// </summary>
        private double WinWidth;

        /// <summary>
        /// Window height from the last SizeChanged event, used to size the content area and the
        /// tree's scroll viewer.
        /// </summary>
        private double WinHeight;

        /// <summary>
        /// True while the tree is narrowed by 18 pixels for the vertical scroll bar, so
        /// TvProperties_SizeChanged narrows or widens it only once per change. SetWindowState also
        /// sets it on maximize.
        /// </summary>
        private bool isSizeChanged;
        #endregion

        #region Public Constructors

        /// <summary>
        /// Loads the icon and logo before the window shows. It then caps the maximum size at the
        /// screen working area, so maximizing this borderless window leaves the taskbar visible.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            LoadLogoImg();
            property = new WinProperty();
            MaxWidth = System.Windows.Forms.SystemInformation.WorkingArea.Width;
            MaxHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            software = SoftwareInfo.getInstence();
        }

        #endregion

        #region Private Method

        #region Form Load Event

        /// <summary>
        /// Tree container reported by the last Selected routed event.
        /// </summary>
        private TreeViewItem SelectTreeViewItem;

       private List<SymeVex.TreeModel.PropertyNodeItem> NodeItemList = new List<PropertyNodeItem>();

        /// <summary>
        /// Timer created by LoadiTunesChildItem. Its first callback disposes it and closes the wait
        /// message.
        /// </summary>
        private Timer timerGetAlarms;

        /// <summary>
        /// Builds the first state of the window in a set order: placeholder page, timer, process
        /// cleanup, library root, registration state, and finally device monitoring. Monitoring
        /// needs the window handle, which exists by the time Loaded fires.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            StartImg.getInstence();
            SetSettingImage();
            StatisticsTool.SetWindowToolButton(ImgClose, ImgMax, ImgMin);

            // The NotConnect placeholder becomes the first cached frame, so ContentInfo always has
            // a page and showFrameName a valid key before any device arrives.
            NotConnect contentFrm = new NotConnect();
            CreartTabItem(contentFrm, "NotConnect");

            PopupAbout.Content = "About " + software.ProductName;
            PopupHome.Content = software.ProductName + " Home";

            //Set Repair Win Popup Event Timers
            tm.Tick += new EventHandler(OnTick);
            // Three seconds is how long a node with an empty identifier stays in the tree before
            // OnTick removes it.
            tm.Interval = TimeSpan.FromSeconds(3);

            // Ends any running process named "ath" before devices are monitored.
            KillProc();

            //Add iTunesLib Function
            if (software.IsSupportiTunesLib)
            {
                // The library root is added before any device, so it is the first item in the
                // tree's list. RemoveNode and iTunesPlayListReset rely on that position.
                AddiTunesLib();
            }
            IsNeedRegistersOrUpgrade();
            string appName = software.ProgramBaseInfo.AppName.ToString();
            Title = software.ProductName;
            TxtWindowName.Text = software.ProductName;
            // Paid editions that are not registered open the registration window at startup,
            // without blocking. Afterwards, CheckiTunesAndAddMonitorMethod decides whether devices
            // are monitored at all.
            if (software.ProgramBaseInfo.AppType != ProgramType.Free)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    DialogregisterFrm();
                }
            }
            //Check iTunes Is Installed,and The Version Is Support
            CheckiTunesAndAddMonitorMethod();
        }

        /// <summary>
        /// Device monitoring starts only when iTunes is installed, its version is accepted, and the
        /// product supports that version. Each other case shows a modal dialog: the update prompt,
        /// or the download prompt with one of two messages. Monitoring then stays off, so no device
        /// node will ever appear in this session.
        /// </summary>
        private void CheckiTunesAndAddMonitorMethod()
        {
            SoftwareInfo soft = SoftwareInfo.getInstence();
            if (ToolsHelper.Tool.CommonTools.CheckiTunesInstall())
            {
                if (soft.CheckiTunesIsSupportedBySoftware())
                {
                    if (!soft.CheckSoftwareIsNotSupportiTunes())
                    {
                        MonitorMethod();
                    }
                    else
                    {
                        UpdateProduct updateDialog = new UpdateProduct(UpdateProductType.iTunes);
                        StatisticsTool.SetWindowOwner(updateDialog, this);
                        updateDialog.ShowDialog();
                    }
                }
                else
                {
                    DownLoadiTunes downLoadiTunes = new DownLoadiTunes(string.Format(ResManager.ResourceHelper.getInstence().GetMessage(@"S_DownloadiTune_TIP002"), soft.ProductName));
                    StatisticsTool.SetWindowOwner(downLoadiTunes, this);
                    downLoadiTunes.ShowDialog();
                }
            }
            else
            {
                DownLoadiTunes downLoadiTunes = new DownLoadiTunes(string.Format(ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP024"), soft.ProductName));
                StatisticsTool.SetWindowOwner(downLoadiTunes, this);
                downLoadiTunes.ShowDialog();

            }
        }

        /// <summary>
        /// Registration comes before upgrade: an unregistered copy that needs registering gets the
        /// Register button, otherwise a copy that needs upgrading gets the Upgrade button. Either
        /// way, the hidden grid column grows from 0 to 57 pixels so the button takes space.
        /// </summary>
        private void IsNeedRegistersOrUpgrade()
        {
            if (software.IsNeedRegister)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ResourceBtn.Visibility = Visibility.Visible;
                    ToolRegisterBtn.Width = new GridLength(57);
                    ResourceBtn.Source = new BitmapImage(new Uri(@"/Resource/FrameImg/Registers/Register.png", UriKind.Relative));
                    SetButtonImage(0);
                }
            }
            else if (software.IsNeedUpgrade)
            {
                ResourceBtn.Visibility = Visibility.Visible;
                ToolRegisterBtn.Width = new GridLength(57);
                ResourceBtn.Source = new BitmapImage(new Uri(@"/Resource/FrameImg/Registers/Upgrade.png", UriKind.Relative));
                SetButtonImage(1);
            }
        }

        /// <summary>
        /// Takes the window icon and the title-bar logo from StartImg's paths. The logo path must
        /// be absolute, because the one-argument Uri constructor rejects relative strings.
        /// </summary>
        private void LoadLogoImg()
        {//Which software to load where ico 
            StartImg startImg = StartImg.getInstence();
            string icoPath = startImg.GetLoadImg(LoadImg.ICO);
            Uri iconUri = new Uri(icoPath, UriKind.RelativeOrAbsolute);

            //Load ICO
            this.Icon = BitmapFrame.Create(iconUri);
            string logoImg = startImg.GetLoadImg(LoadImg.LOGO);
            //Load Logo Image
            this.IconImg.Source = new BitmapImage(new Uri(logoImg));
          
        }
        /// <summary>
        /// Opens the registration window without blocking, and only when no other one was opened
        /// through this method.
        /// </summary>
        private void DialogregisterFrm()
        {
            if (!registerIsActive)
            {
                registerIsActive = true;
                Register newDialog = new Register(this);
                StatisticsTool.SetWindowOwner(newDialog, this);
                newDialog.Show();
            }
        }

        /// <summary>
        /// Value 0 selects the register images and handler; any other value selects upgrade. Each
        /// call adds another MouseLeftButtonUp handler, so calling it twice would run the action
        /// twice per click.
        /// </summary>
        private void SetButtonImage(int BtnImgType)
        {
            if (BtnImgType == 0)
            {
                ResourceBtn.ShowDown = "/Resource/FrameImg/Registers/Register_active.png";
                ResourceBtn.ShowUp = "/Resource/FrameImg/Registers/Register_hover.png";
                ResourceBtn.ShowMove = "/Resource/FrameImg/Registers/Register_hover.png";
                ResourceBtn.ShowLeave = "/Resource/FrameImg/Registers/Register.png";
                ResourceBtn.MouseLeftButtonUp += new MouseButtonEventHandler(RegistersBtn_MouseLeftButtonUp);

            }
            else
            {
                ResourceBtn.ShowDown = "/Resource/FrameImg/Registers/Upgrade_active.png";
                ResourceBtn.ShowUp = "/Resource/FrameImg/Registers/Upgrade_hover.png";
                ResourceBtn.ShowMove = "/Resource/FrameImg/Registers/Upgrade_hover.png";
                ResourceBtn.ShowLeave = "/Resource/FrameImg/Registers/Upgrade.png";
                ResourceBtn.MouseLeftButtonUp += new MouseButtonEventHandler(UpgradeBtn_MouseLeftButtonUp);
            }
        }

        /// <summary>
        /// Sets the settings button's images for its four mouse states and makes a click open the
        /// settings popup. It runs once, from Window_Loaded.
        /// </summary>
        private void SetSettingImage()
        {
            ImgSetting.ShowDown = "/Resource/FrameImg/Setting/setting_active.png";
            ImgSetting.ShowUp = "/Resource/FrameImg/Setting/setting_hover.png";
            ImgSetting.ShowMove = "/Resource/FrameImg/Setting/setting_hover.png";
            ImgSetting.ShowLeave = "/Resource/FrameImg/Setting/setting.png";
            ImgSetting.MouseLeftButtonUp += new MouseButtonEventHandler(ImgSetting_MouseLeftButtonUp);

        }

        void RegistersBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DialogregisterFrm();
           
        }

        /// <summary>
        /// The upgrade dialog is modal, so the main window waits until it closes.
        /// </summary>
        void UpgradeBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpgradeProduct newDialog = new UpgradeProduct(this);
            StatisticsTool.SetWindowOwner(newDialog, this);
            newDialog.ShowDialog();
        }

        void ImgSetting_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.SettPopup.IsOpen = true;
        }

        /// <summary>
        /// Removes the node that AddNodeItem added with an empty identifier, then stops the timer
        /// so it fires only once per start.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            RemoveNode("");
            this.tm.Stop();
        }

        /// <summary>
        /// The event handlers are attached before ConnectedAllIPod, so devices already plugged in
        /// at startup reach them. The window handle is then given to the listener so it receives
        /// device-change notifications, and listening starts last.
        /// </summary>
        private void MonitorMethod()
        {
            IPhoneConnectionListener.OpenServiceFaildEvent += OnOpenServiceFaildEvent;
            conn.OnIPodConnected += OnMonitorConnected;
            conn.OnIPodDisconnected += OnMonitorCloseConnected;
            conn.OnIPodCreatedFinished += OnIpodFinished;
            conn.NeedCreateXMLEvent += conn_NeedCreateXMLEvent;

            conn.ConnectedAllIPod(IPodLoadAction.BackupRestore);
            IntPtr Handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            conn.ListenForDeviceChanges(Handle);
            conn.StartListen();
        }

        /// <summary>
        /// Handler for failed service opens; it does nothing.
        /// </summary>
        private void OnOpenServiceFaildEvent()
        {
            return;
        }

        /// <summary>
        /// Runs on a pool thread through BackupFileHandler and backs up the database of the given
        /// device.
        /// </summary>
        private void OnBackupFileEvent(CIPod pod)
        {

            DBFileBackUp backFile = DBFileBackUp.getInstence();
            backFile.BackupDBFile(pod.iPod);

        }

        /// <summary>
        /// Recovers the delegate from the AsyncResult and calls EndInvoke. That completes the
        /// asynchronous call; any exception the backup threw is rethrown there and logged.
        /// </summary>
        void IPodBackupComplete(IAsyncResult ar)
        {
            AsyncResult result = (AsyncResult)ar;
            BackupFileHandler handler = (BackupFileHandler)result.AsyncDelegate;
            try
            {
                handler.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Starts the ATH service only when the product supports it and the device is AirSync.
        /// Failures are logged and never reach the caller.
        /// </summary>
        void OnAthServiceEvent(CIPod pod)
        {

            if (software.IsSupportAth)
            {
                try
                {
                    if (pod.DeviceInfo.IsAirSync)
                    {
                        pod.iPod.CreateIOS5Service();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.Init();
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }

        }
        
        /// <summary>
        /// Ends the asynchronous ATH start by calling EndInvoke on the delegate taken from the
        /// AsyncResult.
        /// </summary>
        void IPodStartATHComplete(IAsyncResult ar)
        {
            AsyncResult result = (AsyncResult)ar;
            AthServiceHandler handler = (AthServiceHandler)result.AsyncDelegate;
            handler.EndInvoke(ar);
        }
        /// <summary>
        /// Starts the backup without waiting for it, then looks up registration info by serial
        /// number on the calling thread. The catch only sees failures in starting the call or in
        /// the lookup, not in the backup itself.
        /// </summary>
        private void PodRegBackUp(CIPod Pod)
        {
            string serialnumber = Pod.DeviceInfo.SerialNumber;
            DeviceRegInfo devInfo = DeviceRegInfo.getInstence();
            try
            {
                BackupFileHandler handler = new BackupFileHandler(OnBackupFileEvent);
                AsyncCallback callKBack = new AsyncCallback(IPodBackupComplete);
                handler.BeginInvoke(Pod, callKBack, null);
                devInfo.GetDeviceRegInfoByKey(serialnumber, true);
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Queues OnAthServiceEvent on a pool thread and returns at once; the log catches only
        /// failures in queuing the call.
        /// </summary>
        private void CheckIOS5StartAth(CIPod Pod)
        {
            try
            {
                AthServiceHandler handler = new AthServiceHandler(OnAthServiceEvent);
                AsyncCallback callKBack = new AsyncCallback(IPodStartATHComplete);
                handler.BeginInvoke(Pod, callKBack, null);
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        #region Deal Page Function

        /// <summary>
        /// Crate New Item Page
        /// </summary>
        /// <param name="PageObject"></param>
        /// <param name="HeaderTitle"></param>
        private void CreartTabItem(Page PageObject, string HeaderTitle)
        {
            // Wraps the page in a Frame, caches it under HeaderTitle and makes it the only child
            // of ContentInfo. Dictionary.Add throws on an existing key, so every caller checks
            // CheckTabItemExist first.
            Frame FramePageInfo = new Frame();
            FramePageInfo.Tag = HeaderTitle;
            FramePageInfo.Content = PageObject;
            PageObject.Height = ContentInfo.Height;
            FramePageInfo.VerticalAlignment = VerticalAlignment.Top;
            FramePageInfo.Height = ContentInfo.Height;
            FramePage.Add(HeaderTitle, FramePageInfo);
            ContentInfo.Children.Clear();
            ContentInfo.Children.Add(FramePageInfo);
            showFrameName = HeaderTitle;
        }

        /// <summary>
        /// Scans the cache keys for an exact match. When IsShowTab is true, it also puts the
        /// matched frame back into ContentInfo and records it in showFrameName.
        /// </summary>
        private bool publicExist(string CheckTabHeader,bool IsShowTab)
        {
            bool IsExist = false;
            if (FramePage != null)
            {
                foreach (var dictionary_item in FramePage.Keys)
                {
                    if (dictionary_item.ToString() == CheckTabHeader)
                    {
                        
                        if (IsShowTab)
                        {
                            showFrameName = dictionary_item.ToString();
                            Frame framePage = FramePage[dictionary_item.ToString()];
                            // A cached library page opened from this window (Tag is MainWindow)
                            // takes the persistent id of the clicked playlist and refreshes, so
                            // the page shows the node that was just selected.
                            if (framePage.Content is iTunesLibPage)
                            {

                                iTunesLibPage itunesLibPage = framePage.Content != null ? framePage.Content as iTunesLibPage : null;
                                if (itunesLibPage != null)
                                {
                                    if (itunesLibPage.Tag != null && itunesLibPage.Tag is MainWindow)
                                    {
                                        itunesLibPage.PlaylistPersistentId = SelectNodeItem.playitem.Playlistpersistentid;
                                        framePage.Refresh(); 
                                    }
                                }
                            }
                            // The cached frame may have been built at an older window size, so its
                            // height is reset to ContentInfo's before it is shown again.
                            UpdateFramePageSize(framePage);
                            ContentInfo.Children.Clear();
                            ContentInfo.Children.Add(framePage);
                        }
                        IsExist = true;
                        break;
                    }
                }
            }
            return IsExist;
        }
        /// <summary>
        /// Check Item Header
        /// </summary>
        /// <param name="CheckTabHeader">TabHeader Title</param>
        private bool CheckTabItemExist(string CheckTabHeader)
        {
            return publicExist(CheckTabHeader, true);
        }

        /// <summary>
        /// Check Item Header
        /// </summary>
        /// <param name="CheckTabHeader">TabHeader Title</param>
        private bool CheckTabItemExist(string CheckTabHeader, bool IsShowTab)
        {
            return publicExist(CheckTabHeader, false);
        }

        /// <summary>
        /// Remove Some Pages
        /// </summary>
        /// <param name="serialnumber"></param>
        private void RemoveTabItem(string serialnumber)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                List<string> tempKey = new List<string>();
                if (FramePage != null)
                {
                    foreach (var dictionary_item in FramePage.Keys)
                    {
                        if (!string.IsNullOrEmpty(serialnumber) && dictionary_item.ToString().Contains(serialnumber))
                        {
                            tempKey.Add(dictionary_item.ToString());
                        }
                    }
                }
                if (tempKey != null && tempKey.Count > 0)
                {

                    foreach (var item in tempKey)
                    {
                        FramePage.Remove(item);
                    }
                }
            }));
        }

        #endregion Deal Page Function

        #region Connect Pod Event

        /// <summary>
        /// Handles a newly detected device, whose sender is its DeviceBaseInfo. It decides whether
        /// to add a new tree node, to move an existing node between its USB and Wi‑Fi keys, or to
        /// do nothing. The connect pool records each identifier's state, so a device seen on both
        /// links keeps a single node.
        /// </summary>
        private void OnMonitorConnected(object sender, EventArgs e)
        {
            if (sender != null)
            {
                DeviceBaseInfo deviceBase = (DeviceBaseInfo)sender;
                string DeviceName = deviceBase.Devicename;
                if (string.IsNullOrEmpty(DeviceName))
                {
                    // A device that has not reported its name yet is shown as "Loading...";
                    // AddDeviceName replaces that text once the CIPod is ready.
                    DeviceName = "Loading...";
                }
                string Infinity = deviceBase.Serialnumber;
                bool IsWifi = CheckDeviceWifi(Infinity);
                if (IsWifi)
                {
                    // Editions without Wi‑Fi support still add the node as it is, and the pool is
                    // not updated.
                    if (!software.IsSupportWifi)
                    {
                        AddNodeItem(Infinity, DeviceName, deviceBase);
                        return;
                    }
                    else
                    {
                        if (Infinity != null && Infinity.Contains(DeviceBaseInfo.WIFI))
                        {
                            // Takes the text before the Wi‑Fi suffix to get the USB identifier.
                            // For example, "ABC123" followed by the suffix gives "ABC123".
                            string comIndentify = Infinity.Substring(0, Infinity.IndexOf(DeviceBaseInfo.WIFI));
                            DeviceConnectPool.LoadUIResultEnum loadState = DeviceConnectPool.getInstence().GetDeviceConnectByKey(comIndentify);
                            // A new node is added only when the pool returns -1 for the USB
                            // identifier. In every case the Wi‑Fi key is then marked CONNECT and
                            // the handler returns.
                            if ((int)loadState == -1 && loadState != DeviceConnectPool.LoadUIResultEnum.FIRST)
                            {
                                AddNodeItem(Infinity, DeviceName, deviceBase);
                            }
                            DeviceConnectPool.getInstence().ModifyDeviceConnectByKey(Infinity, DeviceConnectPool.LoadUIResultEnum.CONNECT);
                            return;
                        }
                        AddNodeItem(Infinity, DeviceName, deviceBase);
                        return;
                    }

                }
                else
                {

                    System.Action ba = null;
                    {
                        // A USB device whose Wi‑Fi twin is already marked CONNECT is not added as
                        // a second node. Instead the user is asked whether to switch the existing
                        // node over.
                        string UniqueNumber = Infinity + DeviceBaseInfo.WIFI;
                        DeviceConnectPool.LoadUIResultEnum loadState = DeviceConnectPool.getInstence().GetDeviceConnectByKey(UniqueNumber);
                        if (loadState == DeviceConnectPool.LoadUIResultEnum.CONNECT)
                        {
                            this.Dispatcher.Invoke(ba ?? (ba =
                                delegate
                                {
                                    ConfirmFrm confirm = new ConfirmFrm(ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP063"), "Tips", ConfirmButton.YesNo, ConfirmIcon.Question);
                                    StatisticsTool.SetWindowOwner(confirm, this);
                                    confirm.ShowDialog();
                                    if (confirm.FirmResult)
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            // On Yes, the Wi‑Fi node is re-keyed to the USB
                                            // identifier and the USB key is marked CONNECT; on No,
                                            // nothing changes.
                                            ReplaceWifiIdfinity(Infinity, UniqueNumber, true, true);   
                                            DeviceConnectPool.getInstence().ModifyDeviceConnectByKey(Infinity, DeviceConnectPool.LoadUIResultEnum.CONNECT);
                                        }));
                                    }
                                }
                                ));

                            return;
                        }
                    }
                }
                // The default path: a new USB device, or a Wi‑Fi identifier without the suffix
                // check above. Its node is added and it is marked CONNECT in the pool.
                AddNodeItem(Infinity, DeviceName, deviceBase);
                DeviceConnectPool.getInstence().ModifyDeviceConnectByKey(Infinity, DeviceConnectPool.LoadUIResultEnum.CONNECT);
            }
        }

        /// <summary>
        /// Reports whether the identifier ends with the Wi‑Fi suffix. A plain serial number gives
        /// false; the same serial with the suffix gives true.
        /// </summary>
        private bool CheckDeviceWifi(string Infinity)
        {
            bool isWifi = false;
            if (Infinity.EndsWith(DeviceBaseInfo.WIFI))
            {
                isWifi = true;
            }
            return isWifi;
        }

       /// <summary>
       /// If Pod have children it show have?
       /// </summary>
       /// <param name="DeviceNo">Index</param>
       /// <returns>Is Have?</returns>
        private bool CheckNodeChild(string DeviceNo)
        {
            return CheckTreeView(DeviceNo);
        }

        /// <summary>
        /// Moves a device's tree node from ComIndefinity to RepIndfinity when the same device
        /// switches between USB and Wi‑Fi. It re-keys the root and its children, swaps the
        /// connection icon, and adds or drops the Applications child. It then drops the old pages
        /// and CIPod and reloads the device under the new key. isChild enables the child updates;
        /// IsStart allows adding the Applications node.
        /// </summary>
        private void ReplaceWifiIdfinity(string RepIndfinity, string ComIndefinity, bool isChild, bool IsStart)
        {
            try
            {
                bool IsNeedCopyBackUp = true;

                CIPod TarPod = CIPodManager.getInstence().GetCIPodByKey(RepIndfinity);
                CIPod SourcrPod = CIPodManager.getInstence().GetCIPodByKey(ComIndefinity);

                // The target CIPod is shown unless the source CIPod also exists, in which case it
                // is hidden until the move completes.
                if (TarPod != null)
                {
                    TarPod.UIDisplay = true;
                }

                if (SourcrPod != null && TarPod != null)
                {
                    TarPod.UIDisplay = false;
                }

                PropertyNodeItem findNodeItem = null;

                // Only a List source is handled. When ItemsSource is anything else, nothing is
                // moved and nothing is removed.
                ICollectionView View = CollectionViewSource.GetDefaultView(TvProperties.ItemsSource);
                List<PropertyNodeItem> items = new List<PropertyNodeItem>();
                if (View.SourceCollection is List<PropertyNodeItem>)
                {
                    items = View.SourceCollection as List<PropertyNodeItem>;
                    foreach (var item in items)
                    {
                        // Only the first root with the old key is changed. It shows the loading
                        // icon again until RefreshMusicDB finishes.
                        if (item.DeviceIndentify == ComIndefinity)
                        {
                            item.DeviceIndentify = RepIndfinity;
                            if (RepIndfinity.EndsWith(DeviceBaseInfo.WIFI))
                            {
                                item.ConnTypeIcon = "/Resource/loading/wifi.png";
                                item.EditIcon = "/Resource/loading/load.gif";
                            }
                            else
                            {
                                item.ConnTypeIcon = "/Resource/loading/Charging.png";
                                item.EditIcon = "/Resource/loading/load.gif";
                            }
                            findNodeItem = item;
                            if (isChild)
                            {
                                // The Applications child is looked up by key before the connection
                                // type is known. A Wi‑Fi node loses it, and a USB node of the
                                // iPhoneSoft edition gains it if missing.
                                PropertyNodeItem ApplicationNodeItem = item.Children.Find(n => n.KeyName == Nodes.Category_Applications.ToString());
                                if (RepIndfinity.EndsWith(DeviceBaseInfo.WIFI))
                                {
                                    // Wi‑Fi nodes never show Applications. Remove does nothing
                                    // when the lookup found no such child.
                                    if (item.Children != null && item.Children.Count > 0)
                                    {
                                        item.Children.Remove(ApplicationNodeItem);
                                    }
                                }
                                else
                                {
                                    // A new Applications node is added only on a start-up move and
                                    // only when the node already has children, so a bare root
                                    // stays empty until AddDeviceName fills it.
                                    SoftwareInfo softInfo = SoftwareInfo.getInstence();
                                    if (softInfo.ProgramBaseInfo.AppName == AppNameEnum.iPhoneSoft && ApplicationNodeItem == null)
                                    {
                                        if (IsStart)
                                        {
                                            if (item.Children != null && item.Children.Count > 0)
                                            {
                                                PropertyNodeItem addNodeItem = NodeType.AddApplicationsNode("NoDevice", RepIndfinity);
                                                item.Children.Add(addNodeItem);
                                            }
                                        }
                                    }
                                }
                                // Every child is re-keyed so its pages open for the new
                                // identifier. Any child at all means the node is already built, so
                                // the reload will not rebuild children.
                                foreach (PropertyNodeItem child in item.Children)
                                {
                                    IsNeedCopyBackUp = false;
                                    child.DeviceIndentify = RepIndfinity;
                                }
                            }
                            break;
                        }
                    }
                    
                    // Pages and the CIPod under the old key are dropped before the reload, so no
                    // page keeps using the old connection.
                    RemoveTabItem(ComIndefinity);
                    RemovePod(ComIndefinity);

                    // IsReplaceNode makes OnIpodFinished skip this device while the move runs. A
                    // ConnectToWifi or ConnectToUsb placeholder is shown, the node is disabled,
                    // and ShowContentPage waits for the CIPod under the new key.
                    if (findNodeItem != null)
                    {
                        IsReplaceNode = true;
                        if (RepIndfinity.EndsWith(DeviceBaseInfo.WIFI))
                        {
                            if (!CheckTabItemExist("ConnectToWifi"))
                            {
                                ConnectWifi webWifi = new ConnectWifi();
                                CreartTabItem(webWifi, "ConnectToWifi");
                            }
                        }
                        else
                        {
                            if (!CheckTabItemExist("ConnectToUsb"))
                            {
                                ConnectUsb webUSB = new ConnectUsb();
                                CreartTabItem(webUSB, "ConnectToUsb");
                            }
                        }
                        QueryTreeViewItem(RepIndfinity, false);
                        ShowContentPage(RepIndfinity, findNodeItem.KeyName, findNodeItem, true, IsNeedCopyBackUp);
                    }
                    else
                    {
                        // No root had the old key, so the tree is only redrawn.
                        TvProperties.Items.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Check TreeView index Pod or Not
        /// </summary>
        /// <param name="ComIndefinity">index Pod</param>
        /// <returns>Is Have?</returns>
        private bool CheckTreeView(string ComIndefinity)
        {
            bool IsNodePod = false;
            System.Collections.IEnumerable collection = TvProperties.Items.SourceCollection;
            foreach (var item in collection)
            {
                if (item is PropertyNodeItem)
                {
                    PropertyNodeItem nodeItem = (PropertyNodeItem)item;
                    if (nodeItem.DeviceIndentify == ComIndefinity)
                    {
                        if (nodeItem.DisplayName != "Loading...")
                        {
                            IsNodePod = true;
                            break;
                        }
                    }
                }
            }
            return IsNodePod;
        }

        /// <summary>
        /// True when the first root with the identifier has children. A missing or childless root
        /// gives false.
        /// </summary>
        private bool CheckTreeViewChilder(string ComIndefinity)
        {
            bool IsReplace = false;
            System.Collections.IEnumerable collection = TvProperties.Items.SourceCollection;
            foreach (var item in collection)
            {
                if (item is PropertyNodeItem)
                {
                    PropertyNodeItem nodeItem = (PropertyNodeItem)item;
                    if (nodeItem.DeviceIndentify == ComIndefinity)
                    {
                        if (nodeItem.Children != null && nodeItem.Children.Count > 0)
                        {
                            IsReplace = true;
                            break;
                        }
                        else
                        {
                            IsReplace = false;
                            break;
                        }
                    }
                }
            }
            return IsReplace;
        }

        /// <summary>
        /// The sender is the identifier string of the device that went away. The device is ejected
        /// without asking, and a NullReferenceException is shown to the user in a dialog.
        /// </summary>
        private void OnMonitorCloseConnected(object sender, EventArgs e)
        {
            if (sender != null)
            {
                try
                {
                    string Infinity = (string)sender;
                    maneger.GetCIPodByKey(Infinity);
                    if (Infinity != null && Infinity != "")
                    {
                        EjectDevice(Infinity, true);
                    }
                }
                catch (NullReferenceException ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ConfirmFrm confirm = new ConfirmFrm(ex.Message);
                        StatisticsTool.SetWindowOwner(confirm, this);
                        confirm.ShowDialog();
                    }));
                }


            }
        }

        /// <summary>
        /// Removes a device from the UI, or moves its node to the other connection when that
        /// connection is still alive. IsEject true skips the confirmation dialog, as for
        /// unplugging; false asks first, as for the exit icon on the node. IsRemove is set inside
        /// synchronous Dispatcher.Invoke calls, so it is already final when it is read at the end.
        /// </summary>
        public void EjectDevice(string Indentify,bool IsEject)
        {
            bool IsWifi = CheckDeviceWifi(Indentify);
            bool IsRemove = false;
            if (IsWifi)
            {
                // For a Wi‑Fi identifier, the pool is queried with the Wi‑Fi suffix stripped. Any
                // result other than -1 re-keys the node to the identifier with the suffix
                // stripped, instead of removing it.
                DeviceConnectPool.LoadUIResultEnum loadState = DeviceConnectPool.getInstence().GetDeviceConnectByKey(Indentify.Substring(0, Indentify.IndexOf(DeviceBaseInfo.WIFI)));
                if ((int)loadState != -1)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        //Invoke Has Lock UI Thread When Connect No Event
                        ReplaceWifiIdfinity(Indentify.Substring(0, Indentify.IndexOf(DeviceBaseInfo.WIFI)), Indentify, true, true);
                    }));
                }
                else
                {
                   
                   
                        // Otherwise the Wi‑Fi device is removed, after confirmation when IsEject
                        // is false, and DestoryDevice clears both pool keys.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (!IsEject)
                            {
                                ConfirmFrm confirm = new ConfirmFrm(ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP064"), ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP004"), ConfirmButton.OKCancel, ConfirmIcon.Information);
                                StatisticsTool.SetWindowOwner(confirm, this);
                                confirm.ShowDialog();
                                if (confirm.FirmResult)
                                {
                                    IsRemove = true;
                                    DestoryDevice(Indentify);
                                }
                            }
                            else
                            {
                                IsRemove = true;
                                DestoryDevice(Indentify);
                            }
                        }));
                }
            }
            else
            {
                // For a USB identifier, a pool entry for its Wi‑Fi key means the same device may
                // still be reachable over Wi‑Fi.
                DeviceConnectPool.LoadUIResultEnum loadState = DeviceConnectPool.getInstence().GetDeviceConnectByKey(Indentify + DeviceBaseInfo.WIFI);
                //存在Wifi同一台设备
                if ((int)loadState != -1)
                {
                    List<PropertyNodeItem> items = TvProperties.ItemsSource as List<PropertyNodeItem>;
                    if (items != null && items.Count > 0)
                    {
                        // The user is asked only when no Wi‑Fi node is in the tree yet. Yes moves
                        // this node to the Wi‑Fi key; No clears both pool keys and removes the
                        // node.
                        PropertyNodeItem isFind = items.Find(n => n.DeviceIndentify == Indentify + DeviceBaseInfo.WIFI);
                        if (isFind == null)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                ConfirmFrm confirm = new ConfirmFrm(ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP062"), "Tips", ConfirmButton.YesNo, ConfirmIcon.Question);
                                StatisticsTool.SetWindowOwner(confirm, this);
                                confirm.ShowDialog();
                                if (confirm.FirmResult)
                                {
                                    ReplaceWifiIdfinity(Indentify + DeviceBaseInfo.WIFI, Indentify, true,false);
                                }
                                else
                                {
                                    IsRemove = true;
                                    DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify);
                                    DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify + DeviceBaseInfo.WIFI);
                                }
                            }));
                        }
                    }
                }
                else
                {
                    // With no Wi‑Fi twin, the USB device is removed after optional confirmation,
                    // and both of its pool keys are cleared.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!IsEject)
                        {
                            ConfirmFrm confirm = new ConfirmFrm(ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP064"), ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP004"), ConfirmButton.OKCancel, ConfirmIcon.Information);
                            StatisticsTool.SetWindowOwner(confirm, this);
                            confirm.ShowDialog();
                            if (confirm.FirmResult)
                            {
                                IsRemove = true;
                                DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify);
                                DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify + DeviceBaseInfo.WIFI);
                            }
                        }
                        else
                        {
                            IsRemove = true;
                            DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify);
                            DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify + DeviceBaseInfo.WIFI);
                        }
                    }));
                }

            }
            // The visible page is forgotten only when it belongs to the removed device; RemoveNode
            // then chooses what to show next.
            if (IsRemove)
            {
                if (lookInfinity == Indentify)
                {
                    lookInfinity = "";
                }
                RemoveNode(Indentify);
            }
        }

        /// <summary>
        /// Clears the pool entries for both the USB and the Wi‑Fi key, but only when the identifier
        /// carries the Wi‑Fi suffix; a USB identifier leaves the pool untouched.
        /// </summary>
        private static void DestoryDevice(string Indentify)
        {
            if (Indentify.Contains(DeviceBaseInfo.WIFI))
            {
                DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify.Substring(0, Indentify.IndexOf(DeviceBaseInfo.WIFI)));
                DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(Indentify);
            }
        }

        /// <summary>
        /// Takes a device out of the tree and picks the next page to show. It destroys the CIPods
        /// under both the USB and Wi‑Fi keys, ejects and removes the remaining CIPod, and drops its
        /// cached pages.
        /// </summary>
        private void RemoveNode(string Indentify)
        {
            List<PropertyNodeItem> items = new List<PropertyNodeItem>();
            // The device count never goes below zero. It is lowered even when no node matches, for
            // example for the empty-identifier node removed by OnTick.
            if (Device.DeviceCount > 0)
            {
                Device.DeviceCount--;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                bool IsWifi = CheckDeviceWifi(Indentify);
                if (IsWifi)
                {
                    maneger.DestoryCIPodByKey(Indentify);
                    maneger.DestoryCIPodByKey(Indentify.Substring(0, Indentify.IndexOf(DeviceBaseInfo.WIFI)));
                }
                else
                {
                    maneger.DestoryCIPodByKey(Indentify);
                    maneger.DestoryCIPodByKey(Indentify + "Wifi");
                }
                ICollectionView View = CollectionViewSource.GetDefaultView(TvProperties.ItemsSource);
                if (View != null)
                {
                    items = View.SourceCollection as List<PropertyNodeItem>;
                    // The library root is never removed here, even if its identifier were passed.
                    var nodeItem = items.Find(p => p.DeviceIndentify == Indentify && p.KeyName != Nodes.Category_iTunesLib.ToString());
                    if (items != null && nodeItem != null)
                    {
                        items.Remove(nodeItem);
                    }
                    PropertyNodeItem isSelectItem = TvProperties.SelectedItem as PropertyNodeItem;
                    PropertyNodeItem itunesLibNode = items.Find(n => n.DeviceIndentify.Contains("iTunesLib"));
                    
                    // A new page is chosen only when the removed device was selected, or nothing
                    // was. With the library root present, the second item is shown (number 2);
                    // otherwise the first (number 1).
                    if (itunesLibNode != null)
                    {
                        if (nodeItem != null)
                        {
                            if (isSelectItem == null || isSelectItem.DeviceIndentify == nodeItem.DeviceIndentify)
                            {
                                IsOpenNotConnectPage(items, 2);
                            }
                        }
                    }
                    else if (nodeItem != null)
                    {
                        if (isSelectItem == null || isSelectItem.DeviceIndentify == nodeItem.DeviceIndentify)
                        {
                            IsOpenNotConnectPage(items, 1);
                        }
                    }
                    TvProperties.Items.Refresh();
                }
            }));
            // These run after the UI work so that any CIPod still registered under the key is
            // ejected and its pages are dropped.
            RemovePod(Indentify);
            RemoveTabItem(Indentify);
        }

        /// <summary>
        /// Ejects the device and drops it from the manager. A failed eject is logged, and the CIPod
        /// then stays registered.
        /// </summary>
        private void RemovePod(string Indentify)
        {
            CIPod tempPod = maneger.GetCIPodByKey(Indentify);
            if (tempPod != null)
            {
                try
                {
                    tempPod.Eject();
                    maneger.DestoryCIPodByKey(Indentify);
                }
                catch (Exception ex)
                {
                    LogMessager.Init();
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }

        /// <summary>
        /// Selects a remaining root and shows its device info page, or the NotConnect page when too
        /// few roots remain. number 2 means the library root is first, so index 1 is used and at
        /// least two items are needed. For example, with [library, device B] it opens B's page;
        /// with only [library] it shows NotConnect.
        /// </summary>
        private void IsOpenNotConnectPage(List<PropertyNodeItem> items, int number)
        {
            int index = 0;
            if (number >= 2)
            {
                index = 1;
            }
            else
            {
                index = 0;
            }
            // The device info page is cached under identifier plus "DeviceInfo" and reused when it
            // already exists.
            if (items != null && items.Count >= number)
            {
                lookInfinity = items[index].DeviceIndentify;
                items[index].IsSelected = true;
                StringBuilder htmlKey = new StringBuilder();
                htmlKey.Append(items[index].DeviceIndentify);
                htmlKey.Append("DeviceInfo");
                if (!CheckTabItemExist(htmlKey.ToString()))
                {
                    DeviceInfoPage contentFrm = new DeviceInfoPage(items[index].DeviceIndentify, this);
                    CreartTabItem(contentFrm, htmlKey.ToString());
                }
            }
            else
            {
                // With no device left, the next device to finish loading is auto-selected again.
                isSelectNode = false;
                if (!CheckTabItemExist("NotConnect"))
                {
                    NotConnect noConnedtFrm = new NotConnect();
                    CreartTabItem(noConnedtFrm, "NotConnect");
                }
            }
        }

        /// <summary>
        /// Raised by the listener when it needs its helper XML to be created. A blocking message is
        /// shown on the UI thread. result becomes true once that dialog closes, whatever the user
        /// did, so RunHelperExe is always set to true.
        /// </summary>
        private void conn_NeedCreateXMLEvent(ref bool RunHelperExe)
        {
            bool result = false;
            this.Dispatcher.Invoke(new Action(() =>
            {
                ResManager.ResourceHelper Lg = ResManager.ResourceHelper.getInstence();
                MessageFrm msgFrm = new MessageFrm(string.Format(Lg.GetMessage(@"ITIP050"), software.ProductName), false, true);
                StatisticsTool.SetWindowOwner(msgFrm, this);
                msgFrm.ShowDialog();
                result = true;
            }));
            if (result)
            {
                RunHelperExe = true;
            }
        }
        #endregion Connect Pod Event

        /// <summary>
        /// Add iTunesLib Node Item
        /// </summary>
        public void AddiTunesLib()
        {
            //Node Item Start
            ResManager.ResourceHelper Lg = ResManager.ResourceHelper.getInstence();
            // The library root's name and icon come from the resource helper, keyed by the library
            // category.
            string nodeName = Lg.GetKeyValues(Nodes.Category_iTunesLib.ToString());
            string icoPath = NodeType.ReturnIconAllPath(Lg.GetIconKeyValues(Nodes.Category_iTunesLib.ToString()), "NoDevice");
            PropertyNodeItem iTunesLibNodeItem = new PropertyNodeItem()
            {
                DisplayName = nodeName,
                Name = nodeName,
                Icon = icoPath,
                DeviceIndentify = "iTunesLib",
                KeyName = Nodes.Category_iTunesLib.ToString(),
                Depth = 0,
                IsExpanded = false
            };
            List<PropertyNodeItem> items = new List<PropertyNodeItem>();
            items.Add(iTunesLibNodeItem);
            // Replaces ItemsSource with a new list holding only the library root, so it must run
            // before any device node is added.
            TvProperties.ItemsSource = items;
        }


        /// <summary>
        /// Runs on a worker thread started by JumpPage. It fills the library root with playlist
        /// children and then, on the UI thread, selects and expands the root. Message is the modal
        /// wait dialog that the caller is showing; it is closed shortly after the tree refreshes.
        /// </summary>
        public void LoadiTunesChildItem(PropertyNodeItem iTunesLibNode, MessageFrm Message)
        {
            //增加加载等待
            msg = Message;
            //Node Item Start
            ResManager.ResourceHelper Lg = ResManager.ResourceHelper.getInstence();
            string nodeName = Lg.GetKeyValues(Nodes.Category_iTunesLib.ToString());
            string icoPath = NodeType.ReturnIconAllPath(Lg.GetIconKeyValues(Nodes.Category_iTunesLib.ToString()), "NoDevice");
            //Find iTunesLib
            Library lib = null;
            // Without the library file in the music folder, the user confirms on the UI thread
            // before the library is loaded. Cancel leaves lib null, so no children are added, but
            // the wait message is still closed below.
            if (System.IO.File.Exists(UtilTool.ReadiTunesMuiscFolder() + @"\iTunes\iTunes Library.itl") == false)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ConfirmFrm confirm = new ConfirmFrm(ResManager.ResourceHelper.getInstence().GetMessage("ITIP026"), ResManager.ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.OKCancel);
                    StatisticsTool.SetWindowOwner(confirm, this);
                    confirm.ShowDialog();
                    if (confirm.FirmResult)
                    {
                        lib = CommoniTunes.getInstence(true).Library;
                    }
                }));

            }
            else
            {
                lib = CommoniTunes.getInstence(true).Library;
            }
            if (lib != null)
            {
                // OrderKey fixes the order of the first group of children, and OrdersKey the order
                // of the second.
                iTunesAnalyze.LibraryAnalyze.iTunesType[] OrderKey = new iTunesAnalyze.LibraryAnalyze.iTunesType[3] { iTunesAnalyze.LibraryAnalyze.iTunesType.Music, iTunesAnalyze.LibraryAnalyze.iTunesType.VideoList, iTunesAnalyze.LibraryAnalyze.iTunesType.MoviesList };
                iTunesAnalyze.LibraryAnalyze.iTunesType[] OrdersKey = new iTunesAnalyze.LibraryAnalyze.iTunesType[4] { iTunesAnalyze.LibraryAnalyze.iTunesType.Podcasts, iTunesAnalyze.LibraryAnalyze.iTunesType.iTunesU, iTunesAnalyze.LibraryAnalyze.iTunesType.Books, iTunesAnalyze.LibraryAnalyze.iTunesType.AudioBooks };
                List<Playlist> playlists = lib.Playlists;
                // Keeps only playlists whose Distinguishedkind is one of the seven listed values.
                // Those below 5 form the first group.
                List<Playlist> FindPlaylists = playlists.FindAll(p => p.Distinguishedkind == 4 || p.Distinguishedkind == 2 || p.Distinguishedkind == 3 || p.Distinguishedkind == 5 || p.Distinguishedkind == 6 || p.Distinguishedkind == 10 || p.Distinguishedkind == 31);
                List<Playlist> iTunesLibPlaylist = FindPlaylists.FindAll(p => p.Distinguishedkind < 5);
                Playlist FindPlaylist = null;
                PropertyNodeItem newNodeItem = null;
                if (iTunesLibPlaylist != null && iTunesLibPlaylist.Count() > 0)
                {
                    for (int i = 0; i < OrderKey.Length; i++)
                    {
                        // One child is added for each OrderKey type, in that order, and carries
                        // its playlist in playitem for the library page.
                        FindPlaylist = iTunesLibPlaylist.Find(p => p.Distinguishedkind == (int)OrderKey[i]);
                        if (FindPlaylist != null)
                        {
                            newNodeItem = new PropertyNodeItem() { DisplayName = FindPlaylist.Name, Name = FindPlaylist.Name, Icon = icoPath, DeviceIndentify = "iTunesLib" + FindPlaylist.Name, KeyName = Nodes.Category_iTunesLib.ToString(), Depth = 1, playitem = FindPlaylist };
                            iTunesLibNode.Children.Add(newNodeItem);
                        }
                    }
                }
                // The second group is every kept playlist not in the first group, sorted by
                // Distinguishedkind. Only playlists that contain items are added.
                iTunesLibPlaylist = FindPlaylists.Except(iTunesLibPlaylist).OrderBy(p => p.Distinguishedkind).ToList();
                if (iTunesLibPlaylist != null && iTunesLibPlaylist.Count() > 0)
                {
                    for (int i = 0; i < OrdersKey.Length; i++)
                    {
                        FindPlaylist = iTunesLibPlaylist.Find(p => p.Distinguishedkind == (int)OrdersKey[i]);
                        if (FindPlaylist != null && FindPlaylist.Items.Count > 0)
                        {
                            // The Books playlist yields two children sharing the same playlist:
                            // one named after the playlist with the Book media type, and an
                            // Audiobook child with the localized name.
                            if (OrdersKey[i] == iTunesAnalyze.LibraryAnalyze.iTunesType.Books && FindPlaylist != null)
                            {
                                newNodeItem = new PropertyNodeItem() { DisplayName = FindPlaylist.Name, Name = iTunesAnalyze.Entity.ItlMediaType.Book.ToString(), Icon = icoPath, DeviceIndentify = "iTunesLib" + FindPlaylist.Name, KeyName = Nodes.Category_iTunesLib.ToString(), Depth = 1, playitem = FindPlaylist };
                                iTunesLibNode.Children.Add(newNodeItem);

                                string dName = Lg.GetKeyValues(Nodes.Category_Audiobook.ToString());
                                newNodeItem = new PropertyNodeItem() { DisplayName = dName, Name = ItlMediaType.Audiobook.ToString(), Icon = icoPath, DeviceIndentify = "iTunesLibAudiobook", KeyName = Nodes.Category_iTunesLib.ToString(), Depth = 1, playitem = FindPlaylist };
                                iTunesLibNode.Children.Add(newNodeItem);
                            }
                            else if (OrdersKey[i] == iTunesAnalyze.LibraryAnalyze.iTunesType.iTunesU && FindPlaylist != null)
                            {
                                string dName = Lg.GetKeyValues(Nodes.Category_iTunesU.ToString());
                                newNodeItem = new PropertyNodeItem() { DisplayName = dName, Name = dName, Icon = icoPath, DeviceIndentify = "iTunesLib" + FindPlaylist.Name, KeyName = Nodes.Category_iTunesLib.ToString(), Depth = 1, playitem = FindPlaylist };
                                iTunesLibNode.Children.Add(newNodeItem);
                            }
                            else
                            {
                                // Other playlists use their trimmed names, while the identifier
                                // keeps the untrimmed name.
                                newNodeItem = new PropertyNodeItem() { DisplayName = FindPlaylist.Name.Trim(), Name = FindPlaylist.Name.Trim(), Icon = icoPath, DeviceIndentify = "iTunesLib" + FindPlaylist.Name, KeyName = Nodes.Category_iTunesLib.ToString(), Depth = 1, playitem = FindPlaylist };
                                iTunesLibNode.Children.Add(newNodeItem);
                            }
                        }
                    }
                }
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                iTunesLibNode.IsSelected = true;
                iTunesLibNode.IsExpanded = true;
                TvProperties.Items.Refresh();
                // Due after 500 ms; RefreshDate disposes the timer on its first run, so the 1500
                // ms period is never reached.
                timerGetAlarms = new System.Threading.Timer(new TimerCallback(RefreshDate), null, 500, 1500);
            }));
            
        }
        
        /// <summary>
        /// Runs on a pool thread. It stops the timer, then closes the wait message on the UI
        /// thread, which ends the caller's ShowDialog.
        /// </summary>
        private void RefreshDate(object state)
        { 
            timerGetAlarms.Dispose();
            timerGetAlarms = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                msg.Close();
                
            }));

        }

        /// <summary>
        /// Wait for Receive Connect Event Add Node
        /// </summary>
        /// <param name="DName">Pod DeviceName</param>
        /// <param name="Infinity">Pod Unique Value</param>
        private void AddNodeItem(string Infinity, string DName, DeviceBaseInfo DeviceBase)
        {
            // Adds a device root with a loading icon on the UI thread. Editions without
            // multi-device support add nothing once a device is counted. A root added to an
            // existing list is shown by refreshing the items; without a list, a new list becomes
            // ItemsSource.
            TvProperties.Dispatcher.Invoke(new Action(() =>
            {
                bool IsSelectNode = true;
                if (!software.IsSupportMultiDevice)
                {
                    if (Device.DeviceCount > 0)
                    {
                        IsSelectNode = false;
                    }
                }
               
                if (IsSelectNode)
                {
                    ResManager.ResourceHelper Lg = ResManager.ResourceHelper.getInstence();
                    string icon = "";
                    if (DeviceBase.Type == DeviceType.iPhone)
                    {
                        icon = NodeType.ReturnIconAllPath(Lg.GetIconKeyValues("Category_DeviceIphone"), "NoDevice");
                    }
                    else
                    {
                        icon = NodeType.ReturnIconAllPath(Lg.GetIconKeyValues("Category_DeviceIpod"), "NoDevice");
                    }
                    string connIcon = "";
                    if (Infinity.EndsWith(DeviceBaseInfo.WIFI))
                    {
                        connIcon = "/Resource/loading/wifi.png";
                    }
                    else
                    {
                        connIcon = "/Resource/loading/Charging.png";
                    }
                    PropertyNodeItem newNodeItem = new PropertyNodeItem() { DisplayName = DName.Trim(), Name = DName, ConnTypeIcon = connIcon, Icon = icon, DeviceIndentify = Infinity, EditIcon = "/Resource/loading/load.gif", KeyName = "DeviceName", IsExpanded = true, Depth = 0 };
                    ICollectionView View = CollectionViewSource.GetDefaultView(TvProperties.ItemsSource);
                    List<PropertyNodeItem> items = new List<PropertyNodeItem>();
                    // GetDefaultView returns null when ItemsSource is null. That is the case when
                    // the library root was never added, so the else branch creates the list.
                    if (View != null && View != View.SourceCollection)
                    {
                        items = View.SourceCollection as List<PropertyNodeItem>;
                        items.Add(newNodeItem);
                        TvProperties.Items.Refresh();
                    }
                    else
                    {
                        items.Add(newNodeItem);
                        TvProperties.ItemsSource = items;
                    }
                    // Counts only roots actually added; RemoveNode lowers it again.
                    Device.DeviceCount++;
                    // A node with an empty identifier is removed by OnTick three seconds later.
                    if (string.IsNullOrEmpty(Infinity))
                    {
                        tm.Start();
                    }
                }
            }));

        }

        /// <summary>
        /// Called when the listener finishes creating a CIPod. A missing CIPod removes the node and
        /// its pool entry. A non-iOS device, or an iOS device whose version the product supports,
        /// gets its node filled. An unsupported iOS version shows the update dialog and then
        /// removes the device.
        /// </summary>
        private void OnFinishedAddChildNode(string serialnumber)
        {
            Action ba = null;
            CIPod Pod = maneger.GetCIPodByKey(serialnumber);
            if (Pod == null)
            {
                RemoveNode(serialnumber);
                DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(serialnumber);
                return;
            }
            else
            {
                Pod.UIDisplay = true;
                if (!Pod.DeviceInfo.IsIosDevice)
                {
                    AddDeviceName(Pod, serialnumber);
                }
                else
                {
                    if (SoftwareInfo.getInstence().CheckSoftwareSupportIOS(Pod.DeviceInfo.Version))
                    {
                        AddDeviceName(Pod, serialnumber);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(ba ?? (ba = () =>
                            {
                                UpdateProduct newDialog = new UpdateProduct(UpdateProductType.IOS);
                                StatisticsTool.SetWindowOwner(newDialog, this);
                                newDialog.ShowDialog();
                                RemoveNode(serialnumber);
                                maneger.DestoryCIPodByKey(serialnumber);
                                DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(serialnumber);

                            }));
                    }
                }
            }

        }

        /// <summary>
        /// Fills a device root once its CIPod exists. AirSync devices need an iTunes that supports
        /// them, otherwise they are removed and a hint is shown. The rest are backed up, renamed
        /// from "Loading...", and get their category children. Their music database loads on a new
        /// thread, and the first device is auto-selected with its info page opened.
        /// </summary>
        private void AddDeviceName(CIPod Pod, string serialnumber)
        {
            //IOS5
            if (Pod.DeviceInfo.IsAirSync)
            {
                System.Action ba = null;
                {
                    string deviceName = Pod.DeviceInfo.DeviceName;
                    //Check iTunes Version
                    if (!CommonTools.CheckIOS5iTunesSupport())
                    {
                        // Unsupported devices are removed from the tree, the manager and the pool
                        // before the hint, so nothing else reaches them.
                        RemoveNode(serialnumber);
                        maneger.DestoryCIPodByKey(serialnumber);
                        DeviceConnectPool.getInstence().DestoryDeviceConnectByKey(serialnumber);
                        this.Dispatcher.Invoke(ba ?? (ba = () =>
                        {
                            MessageFrm hint = new MessageFrm(string.Format(ResManager.ResourceHelper.getInstence().GetMessage(@"ITIP025"), deviceName), true);
                            StatisticsTool.SetWindowOwner(hint, this);
                            hint.Show();
                            GC.Collect();
                        }));
                        return;
                    }
                }
            }

            //Check Connect DB Regster
            PodRegBackUp(Pod);

            // A device without a name is shown as "unknown".
            string DeviceName = Pod.DeviceInfo.DeviceName;
            DeviceName = string.IsNullOrEmpty(DeviceName) ? "unknown" : DeviceName;
            TvProperties.Dispatcher.Invoke(new Action(() =>
            {
                // Category children are built on the UI thread before the root is found; they are
                // used only if the root has none yet.
                List<PropertyNodeItem> GenreReadNode = NodeType.BindingGenre(serialnumber, Pod, "NoDevice");
                ICollectionView View = CollectionViewSource.GetDefaultView(TvProperties.ItemsSource);
                if (View != null)
                {
                    List<PropertyNodeItem> items = new List<PropertyNodeItem>();
                    items = View.SourceCollection as List<PropertyNodeItem>;
                    if (items != null && items.Count > 0)
                    {
                        PropertyNodeItem DeviceNodeItem = null;

                        foreach (var item in items)
                        {
                            if (item.DeviceIndentify == serialnumber)
                            {
                                if (item.DisplayName == "Loading...")
                                {
                                    item.DisplayName = DeviceName;
                                }
                                DeviceNodeItem = item;
                                break;
                            }
                        }
                        if (DeviceNodeItem != null)
                        {
                            try
                            {
                                //try to fetch iDevice database and parse it.
                                Thread LoadPodInfoThread = new Thread(() =>
                                    {
                                        // Runs on its own thread: the music database loads first,
                                        // then the ATH service start is queued, so the UI stays
                                        // responsive while both run.
                                        RefreshMusicDB(Pod, DeviceNodeItem, serialnumber);
                                        CheckIOS5StartAth(Pod);
                                    });

                                LoadPodInfoThread.Start();

                                // Children are added only to an empty root, so a node moved by
                                // ReplaceWifiIdfinity keeps its existing children.
                                if (DeviceNodeItem.Children.Count() == 0)
                                {
                                    foreach (var item in GenreReadNode)
                                    {
                                        item.DeviceIndentify = serialnumber;
                                       
                                        DeviceNodeItem.Children.Add(item);
                                    }
                                    TvProperties.Items.Refresh();
                                }
                                object tvItem = TvProperties.Items.CurrentItem;

                                // Only the first device to finish gets selected automatically;
                                // later devices leave the current page alone.
                                if (!isSelectNode)
                                {
                                    isSelectNode = true;
                                    DeviceNodeItem.IsSelected = true;
                                    string tabKeyIndex = "";
                                    string serialnu = "";
                                    PropertyNodeItem itemHolder = TvProperties.SelectedItem as PropertyNodeItem;
                                    // If another device is already selected, its page is opened
                                    // instead. The key is identifier plus node key, the same form
                                    // JumpPage uses for "DeviceName", so later clicks reuse this
                                    // page.
                                    if (itemHolder != null && itemHolder.DeviceIndentify != serialnumber)
                                    {
                                        tabKeyIndex = itemHolder.DeviceIndentify + itemHolder.KeyName;
                                        serialnu = itemHolder.DeviceIndentify;
                                    }
                                    else
                                    {
                                        tabKeyIndex = serialnumber + DeviceNodeItem.KeyName;
                                        serialnu = serialnumber;
                                    }
                                    if (!CheckTabItemExist(tabKeyIndex))
                                    {
                                        lookInfinity = serialnumber;
                                        DeviceInfoPage contentFrm = new DeviceInfoPage(serialnu, this);
                                        CreartTabItem(contentFrm, tabKeyIndex); 
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Init();
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Used after a connection switch. It loads the music database, marks the CIPod visible,
        /// and then on the UI thread enables and selects the root. With IsAddChild it also builds
        /// the children through OnFinishedAddChildNode, and finally opens the root's page. A full
        /// disk shows a message and ejects the device; any other failure ejects it without a
        /// dialog.
        /// </summary>
        private void RefreshMusicDB(CIPod ipod, PropertyNodeItem DeviceNodeItem, bool IsAddChild)
        {
            try
            {
                ipod.RefreshMusic();
                ipod.UIDisplay = true;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    DeviceNodeItem.EditIcon = "Resource/tool/Exit.png";
                    DeviceNodeItem.IsExpanded = true;
                    DeviceNodeItem.IsEnabled = true;
                    DeviceNodeItem.IsSelected = true;
                    // IsAddChild is true when the moved root had no children, so they are built
                    // now; otherwise the tree is only redrawn.
                    if (IsAddChild)
                    {
                        OnFinishedAddChildNode(DeviceNodeItem.DeviceIndentify);
                    }
                    else
                    {
                        TvProperties.Items.Refresh();
                    }
                    JumpPage(DeviceNodeItem.DeviceIndentify, DeviceNodeItem.KeyName);
                }));
            }
            catch (OutOfDiskSpaceException ex)
            {
                // The disk-full message is built from the exception's message id and parameters;
                // the device is ejected after the user closes it.
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageFrm confirm = new MessageFrm(string.Format(ResManager.ResourceHelper.getInstence().GetMessage(ex.MessageId), ex.MsgParas), false, true);
                    StatisticsTool.SetWindowOwner(confirm, this);
                    confirm.ShowDialog();
                    EjectDevice(DeviceNodeItem.DeviceIndentify, true);
                }));
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                EjectDevice(DeviceNodeItem.DeviceIndentify, true);
            }
        }

        /// <summary>
        /// Used while a device is first added. It loads the music database and then shows the exit
        /// icon, expanded and enabled, without changing the selection. On failure the device is
        /// ejected by its identifier without confirmation.
        /// </summary>
        private void RefreshMusicDB(CIPod ipod, PropertyNodeItem DeviceNodeItem, string Indentify)
        {
            try
            {
                if (ipod != null)
                {
                    ipod.RefreshMusic();
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    DeviceNodeItem.EditIcon = "Resource/tool/Exit.png";
                    DeviceNodeItem.IsExpanded = true;
                    DeviceNodeItem.IsEnabled = true;
                    TvProperties.Items.Refresh();
                }));
            }
            catch (OutOfDiskSpaceException ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageFrm confirm = new MessageFrm(string.Format(ResManager.ResourceHelper.getInstence().GetMessage(ex.MessageId), ex.MsgParas), false, true);
                    StatisticsTool.SetWindowOwner(confirm, this);
                    confirm.ShowDialog();
                    EjectDevice(Indentify, true);
                }));
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                EjectDevice(Indentify, true);
            }
        }

        /// <summary>
        /// Handles the listener's finished event, unless a node move is running. Children are built
        /// only when the twin connection has no finished root, so a device connected over both
        /// links gets one set of children.
        /// </summary>
        private void OnIpodFinished(string serialnumber)
        {
            if (!this.IsReplaceNode)
            {
                bool IsWifi = CheckDeviceWifi(serialnumber);
                if (IsWifi)
                {
                    string realSerialNumber = "";
                    if (serialnumber.EndsWith(DeviceBaseInfo.WIFI))
                    {
                        // Strips the last four characters of a Wi‑Fi identifier to get its USB
                        // identifier.
                        realSerialNumber = serialnumber.Substring(0, serialnumber.Length - 4);
                    }
                    else
                    {
                        realSerialNumber = serialnumber;
                    }
                    // A Wi‑Fi device is filled only when no finished root exists for its USB
                    // identifier.
                    if (!CheckNodeChild(realSerialNumber))
                    {
                        OnFinishedAddChildNode(serialnumber);   
                    }
                }
                else
                {
                    // A USB device is filled only when no finished root exists for its Wi‑Fi
                    // identifier.
                    if (!CheckNodeChild(serialnumber + DeviceBaseInfo.WIFI))
                    {
                        OnFinishedAddChildNode(serialnumber);
                    }
                }
            }
        }

        #endregion Private Method

        #region Form UI Event

        /// <summary>
        /// Row click handler from the node template. It closes the settings popup, records the
        /// clicked node in SelectNodeItem, and opens that node's page. The cursor shows a wait icon
        /// only while JumpPage runs on the UI thread.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border)
            {
                ClosePopup();
                Border bd = (Border)sender;
                bd.Cursor = Cursors.Wait;
                Currboder = bd;
                SelectNodeItem = (PropertyNodeItem)bd.DataContext;
                if (SelectNodeItem != null && SelectNodeItem.DeviceIndentify != null)
                {
                    JumpPage(SelectNodeItem.DeviceIndentify, SelectNodeItem.KeyName);
                }
                bd.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Starts a thread that waits for the device's CIPod and then reloads it. KeyName is not
        /// used here.
        /// </summary>
        public void ShowContentPage(string DeviceIndentify, string KeyName, PropertyNodeItem SelectNode, bool IsRefrshDB, bool IsAddChild)
        {
            double valTopHeight = Imgtopleft.Height;
            double valLeftHeight = ImgLeftBtm.Height;
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    CheckPodExist(DeviceIndentify, SelectNode, IsRefrshDB, IsAddChild);
                }));
            thread.Start();
        }

        /// <summary>
        /// Shows the page for a node, building and caching it on the first visit. The cache key is
        /// identifier plus node key, e.g. "ABC123Category_Storage". Pages created here get this
        /// window as Tag.
        /// </summary>
        public void JumpPage(string DeviceIndentify, string KeyName)
        {
            StringBuilder tabHeader = new StringBuilder();
            string dName = KeyName;
            // Every node except the library's calls SetHandle first, so an iPhone provider has its
            // handle set before its page is shown.
            if (dName != "Category_iTunesLib")
            {
                SetHandle(dName, DeviceIndentify);
            }
            lookInfinity = DeviceIndentify;
            tabHeader.Append(DeviceIndentify);
            tabHeader.Append(dName);
            switch (dName)
            {
                // The device root opens the device info page, but only once its CIPod exists.
                case "DeviceName":
                    //Pod节点
                    CIPod ipod = CIPodManager.getInstence().GetCIPodByKey(DeviceIndentify);
                    if (ipod != null && !CheckTabItemExist(tabHeader.ToString()))
                    {
                        DeviceInfoPage webPage = new DeviceInfoPage(DeviceIndentify, this);
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
                //Category_iBooks
                case "Category_iBooks":
                    if (!CheckTabItemExist(tabHeader.ToString()))
                    {
                        //Open Web Page
                        iBooksPage webPage = new iBooksPage(DeviceIndentify, SelectNodeItem.KeyName);
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
                //iTunesLib
                case "Category_iTunesLib":
                    if (DeviceIndentify == "iTunesLib")
                    {
                        // The library root loads its children once, on a worker thread, while the
                        // modal wait message blocks the window; LoadiTunesChildItem closes that
                        // message. Once children exist, clicking the root shows nothing new.
                        if (SelectNodeItem.Children != null && SelectNodeItem.Children.Count == 0)
                        {
                            ResManager.ResourceHelper Lg = ResManager.ResourceHelper.getInstence();
                            string msgStr = Lg.GetMessage("IREF002");
                            MessageFrm Message = new MessageFrm(msgStr, false);
                            Thread thr = new Thread(new ThreadStart(() =>
                            {
                                LoadiTunesChildItem(SelectNodeItem, Message);
                            }));
                            thr.Start();
                            StatisticsTool.SetWindowOwner(Message, this);
                            Message.ShowDialog();
                        }
                    }
                    else
                    {
                        if (!CheckTabItemExist(tabHeader.ToString()))
                        {
                            iTunesLibPage webPage = null;
                            // A library child with a playlist opens that playlist by persistent
                            // id; otherwise a default library page opens.
                            if (SelectNodeItem.playitem != null)
                            {
                                webPage = new iTunesLibPage(SelectNodeItem.playitem.Playlistpersistentid, SelectNodeItem.Name);
                            }
                            else
                            {
                                webPage = new iTunesLibPage();
                            }
                            webPage.Tag = this;
                            CreartTabItem(webPage, tabHeader.ToString());
                        }
                    }
                    break;
                //Category_VoiceMemos
                case "Category_VoiceMemos":
                    if (!CheckTabItemExist(tabHeader.ToString()))
                    {
                        //Open Web Page
                        RecordingsPage webPage = new RecordingsPage(DeviceIndentify);
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
                //Category_Application
                case "Category_Applications":
                    if (!CheckTabItemExist(tabHeader.ToString()))
                    {
                        //Open Web Page
                        AppDirectoryPage webPage = new AppDirectoryPage(DeviceIndentify);
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
                //Category_System
                case "Category_FileSystem":
                    if (!CheckTabItemExist(tabHeader.ToString()))
                    {
                        FileSystemPage webPage = new FileSystemPage(DeviceIndentify, SelectNodeItem);
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
                //Category_System
                case "Category_AllMedia":
                    if (!CheckTabItemExist(tabHeader.ToString()))
                    {
                        //Open Web Page
                        AllMediaPage webPage = new AllMediaPage(DeviceIndentify);
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
                //Category_Storage
                case "Category_Storage":
                    if (!CheckTabItemExist(tabHeader.ToString()))
                    {
                        //Open Web Page
                        StoragePage webPage = new StoragePage(DeviceIndentify);
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
                // Any other category key opens a generic media page, which is told the key through
                // MediaTypeInfo.
                default:
                    if (!CheckTabItemExist(tabHeader.ToString()))
                    {
                        //Open Web Page
                        MediaPage webPage = new MediaPage(DeviceIndentify);
                        webPage.MediaTypeInfo = dName;
                        webPage.Tag = this;
                        CreartTabItem(webPage, tabHeader.ToString());
                    }
                    break;
            }
        }
        #endregion Form UI Event

        #region Form Validate Founction
        /// <summary>
        /// Set Apple HandleIndex
        /// </summary>
        /// <param name="Key">节点类型</param>
        /// <param name="infinity">找到这个发送消息Handle的iPare(Unique)</param>
        private void SetHandle(string Key, string infinity)
        {
            // Calls SetHandle on the device's provider when it is an IPhone, for every key except
            // Applications. An empty identifier, an unknown device or another provider type does
            // nothing.
            if (!string.IsNullOrEmpty(infinity))
            {
                CIPod Pod = CIPodManager.getInstence().GetCIPodByKey(infinity);
                if (Pod != null)
                {
                    object providers = Pod.FileSystem.GetProvider();
                    if (providers != null)
                    {
                        if (providers is IPhone)
                        {
                            IPhone ipohone = (IPhone)providers;
                            if (Key != "Category_Applications")
                            {
                                ipohone.SetHandle();
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Check Pod Exist Or Time Creater Pod Finished
        /// </summary>
        /// <param name="infinity">Pod Unique</param>
        private void CheckPodExist(string infinity, PropertyNodeItem SelectNode, bool IsRefrshDB, bool IsAddChild)
        {
            // Runs on the thread started by ShowContentPage. It keeps asking the manager for the
            // identifier and leaves the loop only once a CIPod is registered, then hands it to
            // SelectChildNode.
            if (!string.IsNullOrEmpty(infinity))
            {
                do
                {
                    CIPod Pod = CIPodManager.getInstence().GetCIPodByKey(infinity);
                    if (Pod != null)
                    {
                        SelectChildNode(infinity, SelectNode, Pod, IsRefrshDB, IsAddChild);
                        break;
                    }
                } while (true);
            }
        }

        /// <summary>
        /// Set ItemSource? Select Item
        /// </summary>
        /// <param name="infinity"></param>
        private void QueryTreeViewItem(string infinity, bool isEnabled)
        {
            // Finds the root's container and marks it selected, collapsed and enabled as isEnabled
            // says; the bound node is set to disabled. ContainerFromItem returns null when no
            // container has been generated yet, and then nothing changes.
            ItemsControl parentTree = TvProperties;
            PropertyNodeItem item = QueryParentNode(infinity);
            if (item != null)
            {
                object tvItem = parentTree.ItemContainerGenerator.ContainerFromItem(item);
                if (tvItem != null)
                {
                    TreeViewItem tviMyObject = tvItem as TreeViewItem;
                    PropertyNodeItem nodeItem = tviMyObject.Header as PropertyNodeItem;
                    nodeItem.IsEnabled = false;
                    tviMyObject.Header = nodeItem;
                    tviMyObject.IsExpanded = false;
                    tviMyObject.IsSelected = true;
                    tviMyObject.IsEnabled = isEnabled;
                    tviMyObject.UpdateLayout();
                    parentTree.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Returns the first root whose identifier matches exactly, or null when there is no list
        /// or no match.
        /// </summary>
        private PropertyNodeItem QueryParentNode(string infinity)
        {
            PropertyNodeItem nodeItem = null;
            List<PropertyNodeItem> items = TvProperties.ItemsSource as List<PropertyNodeItem>;
            if (items != null && items.Count > 0)
            {
                nodeItem = items.Find(p => p.DeviceIndentify == infinity);
            }
            return nodeItem;
        }
        /// <summary>
        /// Select Open DeviceInfo Page
        /// </summary>
        /// <param name="infinity">Pod Unique</param>
        private void SelectChildNode(string infinity, PropertyNodeItem selectNode, CIPod ipod, bool IsRefrshDB, bool IsAddChild)
        {
            // Clears IsReplaceNode on the UI thread, so OnIpodFinished works again. When a root
            // exists and IsRefrshDB is true, the database reload then runs on its own thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                //在执行此方法时重新构建了树，因此需要把IsReplaceNode置为False(注意只有添加Wifi会导致此方法调用)
                IsReplaceNode = false;
                PropertyNodeItem ParentNode = QueryParentNode(infinity);
                //查找父节点
                if (ParentNode != null)
                {

                    if (IsRefrshDB)
                    {
                        Thread RestorIPodThread = new Thread(new ThreadStart(() =>
                        {
                            RefreshMusicDB(ipod, ParentNode, IsAddChild);
                        }));
                        RestorIPodThread.Start();
                    }
                }
            }));
        }

        #endregion Form Validate Founction

        /// <summary>
        /// Stops device listening as the window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (conn != null)
            {
                conn.StopListen();
            }
        }

        #region Tree UI Design

        /// <summary>
        /// Exit icon handler: ejects the clicked node's device after confirmation (IsEject false).
        /// The event is marked handled so the row click does not also open a page.
        /// </summary>
        private void ImgExit_MouseClick(object sender, MouseButtonEventArgs e)
        {
            Image imgExit = (Image)e.OriginalSource;
            e.Handled = true;
            if (imgExit != null)
            {
                PropertyNodeItem imgNodeItem = imgExit.DataContext != null ? imgExit.DataContext as PropertyNodeItem : null;
                if (imgNodeItem != null && !string.IsNullOrEmpty(imgNodeItem.DeviceIndentify))
                {
                    EjectDevice(imgNodeItem.DeviceIndentify, false);
                }
            }
        }

        /// <summary>
        /// 厘得无用进程(测试用,所有版本必走此方法)
        /// </summary>
        void KillProc()
        {
            // Ends every process whose lowercase name is exactly "ath".
            foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcesses())
            {
                if (proc.ProcessName.ToString().ToLower() == "ath")
                {
                    proc.Kill();
                }
            }
        }

        /// <summary>
        /// 设置窗体属性
        /// </summary>
        /// <param name="PreWidth"></param>
        /// <param name="PreHeight"></param>
        /// <param name="PreLeft"></param>
        /// <param name="PreTop"></param>
        private void SetWinProperty(double PreWidth, double PreHeight, double PreLeft, double PreTop)
        {
            // Stores the window size and position in property.
            property.PreviousWidth = PreWidth;
            property.PreviousHeight = PreHeight;
            property.PreviousLeft = PreLeft;
            property.PreviousTop = PreTop;
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closes the window, which raises Window_Closing and stops listening.
            Close();
        }

        /// <summary>
        /// 窗口最小化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgMin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClosePopup();
            // Closes the popup before minimizing so it does not float over other windows.
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗口最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgMax_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetWindowState();
        }
        /// <summary>
        /// Tracks maximized state for SetWindowState and Thumb_DragDelta.
        /// </summary>
        private bool IsMax = false;
        #region 窗体改变大小相关方法
        /// <summary>
        /// 设置窗体最大化或还原状态
        /// </summary>
        private void SetWindowState()
        {
            ClosePopup();
            // Toggles between maximized and normal, and swaps the button look through
            // StatisticsTool. Maximizing also sets isSizeChanged, so TvProperties_SizeChanged will
            // later restore the full tree width rather than narrow it again.
            if (!IsMax)
            {
                WindowState = WindowState.Maximized;
                StatisticsTool.SetWindowNarrow(ImgMax, true);
                IsMax = true;
                isSizeChanged = true;
            }
            else
            {
                WindowState = WindowState.Normal;
                StatisticsTool.SetWindowNarrow(ImgMax, false);
                IsMax = false;
            }
        }

        /// <summary>
        /// 窗口大小改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Lays out the custom chrome by hand from the new size. The content height is the
            // window height minus the top strip and bottom bar heights. For example, 640 - 40 - 30
            // gives 570. AssignZero keeps each result at zero or above.
            WinWidth = e.NewSize.Width;
            WinHeight = e.NewSize.Height;

            double valTopHeight = Imgtopleft.Height;
            double valLeftHeight = ImgLeftBtm.Height;
            Content.Height = AssignZero(WinHeight - valTopHeight - valLeftHeight);
            ContentInfo.Height = AssignZero(WinHeight - valTopHeight - valLeftHeight);
            Content.Width = AssignZero(WinWidth - 4);
            // The title area takes whatever width the corner piece and button strip leave; this
            // value is not clamped.
            WinTop.Width = WinWidth - Imgtopleft.ActualWidth - CloseBtn.ActualWidth;
            // The footer icons take the width minus the 160-pixel right block and 20 pixels of
            // margin.
            SpBottomLeft.Width = AssignZero(WinWidth - SpBottomRight.Width - 20);
            TreeScrollViewer.Height = AssignZero(WinHeight - valTopHeight - valLeftHeight);
            // The visible cached frame is resized too. showFrameName must be a key in FramePage or
            // empty.
            if (!string.IsNullOrEmpty(showFrameName))
            {
                Frame framePage = FramePage[showFrameName];
                UpdateFramePageSize(framePage);
            }
        }

        /// <summary>
        /// Sets both the frame and its page to ContentInfo's current height; a null frame or a
        /// non-page content only skips the matching step.
        /// </summary>
        private void UpdateFramePageSize(Frame framePage)
        {
            if (framePage != null)
            {
                framePage.Height = ContentInfo.Height;
                object pageObject = framePage.Content;
                if (pageObject != null && pageObject is Page)
                {
                    Page pageInfo = pageObject as Page;
                    pageInfo.Height = ContentInfo.Height;
                }
            }
        }

        /// <summary>
        /// 当窗体很小时，减座标不能小于0否则报错
        /// </summary>
        /// <param name="AssignValue"></param>
        /// <returns></returns>
        private double AssignZero(double AssignValue)
        {
            // Clamps negative sizes to zero, since negative widths or heights are rejected. For
            // example, -12 becomes 0.
            if (AssignValue < 0)
            {
                return 0;
            }
            return AssignValue;
        }

        /// <summary>
        /// 窗体拖动时改变大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Resizes the window to the mouse position relative to the main window, ignoring
            // points within 10 pixels of its top-left corner, and records the new bounds.
            Point point = Mouse.GetPosition(System.Windows.Application.Current.MainWindow);
            if (point.X > 10 && point.Y > 10)
            {
                this.Height = point.Y;
                this.Width = point.X;
                SetWinProperty(this.Width, this.Height, this.Left, this.Top);
                //当心窗体小于屏幕大小时，将按钮改到原始位置
                if (IsMax)
                {
                    // A manual resize leaves the maximized state, so the maximize button style is
                    // restored.
                    IsMax = false;
                    Style Stl = (Style)this.FindResource("imgMaxStyle");
                    ImgMax.Style = Stl;
                }
            }
        }
        #endregion 窗体改变大小相关方法

        /// <summary>
        /// Title bar handler: a double click toggles maximize, and a single press drags the window.
        /// DragMove throws when the left button is no longer down; the empty catch ignores that and
        /// any other failure.
        /// </summary>
        private void MainPanelTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ClosePopup();
                if (e.ClickCount == 2)
                {
                    SetWindowState();
                }
                else
                {
                    DragMove();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion Tree UI Design

        #region DragDrop设备之间
        /// <summary>
        /// Handles drops on tree nodes. The payload can hold a DragDataArgs from another device, a
        /// track list stored under the List type, or file paths from the shell, and each present
        /// kind is handled in turn. The target node comes from a hit test at the drop point; a drop
        /// that misses every row does nothing.
        /// </summary>
        private void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(TvProperties);
            ClearAdorner();
            // The drop rectangle is cleared first, so it disappears whatever happens next.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(TvProperties, p);
            if (hitTestResult == null)
            {
                return;
            }
            TreeViewItem tvi = Utils.FindVisualParent<TreeViewItem>(hitTestResult.VisualHit);
            if (tvi == null)
            {
                return;
            }
            PropertyNodeItem targetNode = (PropertyNodeItem)tvi.Header;
            CIPod tarPod = maneger.GetCIPodByKey(targetNode.DeviceIndentify);
            DragDataArgs dataArgs = (DragDataArgs)e.Data.GetData(typeof(DragDataArgs));
            string[] fileNames = e.Data.GetData(System.Windows.DataFormats.FileDrop, false) as string[];
            List<TrackImportEntity> dragTracks = (List<TrackImportEntity>)e.Data.GetData(typeof(System.Windows.Documents.List));
            //设备之间拖动
            if (dataArgs != null)
            {
                DeviceBetweenDrag(targetNode, dataArgs);
            }

            // Library tracks are split by type. Audio and library video go through
            // BookFileImporter, ringtones go to the Ringtone category, and everything else goes to
            // All Media. For example, a drop of two songs and one ringtone opens two progress
            // dialogs.
            if (dragTracks != null && dragTracks.Count > 0 && software.IsSupportMedia)
            {
                string[] files = dragTracks.Where(d => d.MediaTypeInt == (int)MediaType.Audio || d.MediaTypeInt == (int)MediaType.VideoFormiTunesLib).Select(d => d.FilePath).ToArray();
                if (files != null && files.Count() > 0)
                {
                    AbstractProgress progressInfo = new BookFileImporter(files, targetNode.DeviceIndentify, this);
                    ProgressInfoFrm frm = new ProgressInfoFrm(progressInfo);
                    StatisticsTool.SetWindowOwner(frm, this);
                    frm.ShowDialog();
                }
                List<TrackImportEntity> isRingTask = dragTracks.Where(d => d.MediaTypeInt == (int)MediaType.Ringtone).ToList();
                if (isRingTask != null && isRingTask.Count() > 0)
                {
                    CIPod Pod = maneger.GetCIPodByKey(targetNode.DeviceIndentify);
                    if (Pod != null)
                    {
                        ImporterPart(targetNode, isRingTask, Pod, Nodes.Category_Ringtone.ToString());
                    }
                }

                List<TrackImportEntity> moreTask = dragTracks.Where(d => d.MediaTypeInt != (int)MediaType.Audio && d.MediaTypeInt != (int)MediaType.VideoFormiTunesLib && d.MediaTypeInt != (int)MediaType.Ringtone).ToList();
                if (moreTask != null && moreTask.Count() > 0)
                {
                    CIPod Pod = maneger.GetCIPodByKey(targetNode.DeviceIndentify);
                    if (Pod != null)
                    {
                        ImporterPart(targetNode, moreTask, Pod, Nodes.Category_AllMedia.ToString());
                    }

                }
            }
            //从PC拖动
            if (fileNames != null && fileNames.Length > 0)
            {
                List<TrackImportEntity> mediaFolderItems = null;
                // Shell file drops are reported as Copy, and the shell drag helper is told about
                // the drop so it can finish its drag image.
                e.Effects = System.Windows.DragDropEffects.Copy;
                Win32Point w32Mouse;
                Point dropPoint = e.GetPosition(this);
                w32Mouse.x = (int)dropPoint.X;
                w32Mouse.y = (int)dropPoint.Y;
                CIPod Pod = maneger.GetCIPodByKey(targetNode.DeviceIndentify);
                IDropTargetHelper DropHelper = (IDropTargetHelper)new DragDropHelper();
                DropHelper.Drop((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref w32Mouse, (int)e.Effects);
                if (fileNames != null && fileNames.Length > 0)
                {
                    int FileCount = fileNames.Count();
                    if (FileCount > 0)
                    {
                        string MediaTypeName = targetNode.KeyName;
                        string dName = targetNode.KeyName;
                        // Files dropped on the library node only show a notice. On All Media they
                        // import with media type 0. On iBooks they go through BookFileImporter. On
                        // any other device node they import into that node's category.
                        if (dName == Nodes.Category_iTunesLib.ToString())
                        {
                            MessageFrm notify = new MessageFrm(ResManager.ResourceHelper.getInstence().GetMessage("ITIP016"), true);
                            StatisticsTool.SetWindowOwner(notify, this);
                            notify.Show();
                        }
                        else if (dName == Nodes.Category_AllMedia.ToString())
                        {

                            if (Pod != null)
                            {
                                if (software.IsSupportMedia)
                                {
                                    // AirSync devices need AirSyncFileImporter and others
                                    // FileImporter; the progress dialog is modal and runs the
                                    // import.
                                    mediaFolderItems = fileNames.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0, IsContainMediaType = false }).ToList();
                                    AbstractProgress progressInfo = null;
                                    if (Pod.DeviceInfo.IsAirSync)
                                    {
                                        progressInfo = new AirSyncFileImporter(targetNode.DeviceIndentify, mediaFolderItems, Nodes.Category_AllMedia, this);
                                    }
                                    else
                                    {
                                        progressInfo = new FileImporter(targetNode.DeviceIndentify, mediaFolderItems, Nodes.Category_AllMedia, this);
                                    }
                                    ProgressInfoFrm frm = new ProgressInfoFrm(progressInfo);
                                    StatisticsTool.SetWindowOwner(frm, this);
                                    frm.ShowDialog();
                                }
                            }
                        }
                        //ibook
                        else if (dName == Nodes.Category_iBooks.ToString() && Pod != null)
                        {
                            // The book import dialog opens without an owner, unlike the other
                            // progress dialogs.
                            if (software.IsSupportMedia)
                            {
                                AbstractProgress progressInfo = new BookFileImporter(fileNames, targetNode.DeviceIndentify, this);
                                ProgressInfoFrm frm = new ProgressInfoFrm(progressInfo);
                                frm.ShowDialog();
                            }
                        }
                        //Device
                        else if (fileNames != null && fileNames.Length > 0 && Pod != null && software.IsSupportMedia)
                        {
                            if (FileCount > 0)
                            {
                                // Imports the dropped paths into the category named by the node's
                                // key.
                                ImporterPart(targetNode, fileNames, Pod, MediaTypeName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns paths into import entries with media type 0 and runs the AirSync or plain importer
        /// for the category that EnumConvert derives from the key. The dialog is modal, so this
        /// returns after the import.
        /// </summary>
        private void ImporterPart(PropertyNodeItem propertyNodeItem, string[] files, CIPod Pod, string mediaTypeInfo)
        {
            AbstractProgress fileImporter = null;
            List<TrackImportEntity> mediaFolderItems = null;
            mediaFolderItems = files.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
            if (Pod.DeviceInfo.IsAirSync)
            {
                fileImporter = new AirSyncFileImporter(propertyNodeItem.DeviceIndentify, mediaFolderItems, EnumConvert.GetCategoryKey(mediaTypeInfo), this);
            }
            else
            {
                fileImporter = new FileImporter(propertyNodeItem.DeviceIndentify, mediaFolderItems, EnumConvert.GetCategoryKey(mediaTypeInfo), this);
            }
            ProgressInfoFrm frm = new ProgressInfoFrm(fileImporter);
            StatisticsTool.SetWindowOwner(frm, this);
            frm.ShowDialog();
        }

        /// <summary>
        /// Same as the path version, but reuses track entries that already carry their media types.
        /// </summary>
        private void ImporterPart(PropertyNodeItem propertyNodeItem, List<TrackImportEntity> list, CIPod Pod, string mediaTypeInfo)
        {
            AbstractProgress fileImporter = null;
            if (Pod.DeviceInfo.IsAirSync)
            {
                fileImporter = new AirSyncFileImporter(propertyNodeItem.DeviceIndentify, list, EnumConvert.GetCategoryKey(mediaTypeInfo), this);
            }
            else
            {
                fileImporter = new FileImporter(propertyNodeItem.DeviceIndentify, list, EnumConvert.GetCategoryKey(mediaTypeInfo), this);
            }
            ProgressInfoFrm frm = new ProgressInfoFrm(fileImporter);
            StatisticsTool.SetWindowOwner(frm, this);
            frm.ShowDialog();
        }

        /// <summary>
        /// Handles tracks dragged from one device's page onto another node. Without a source
        /// identifier nothing happens. For an AirSync target, returning false from
        /// CheckAirSyncProcess cancels the whole drop.
        /// </summary>
        private void DeviceBetweenDrag(PropertyNodeItem propertyNodeItem, DragDataArgs dataArgs)
        {
            string sourceIndentify = dataArgs.DeviceInfinity != null ? dataArgs.DeviceInfinity.ToString() : "";
            string mediaInfo = dataArgs.MediaTypeInfo != null ? dataArgs.MediaTypeInfo.ToString() : "";
            if (!string.IsNullOrEmpty(sourceIndentify))
            {
                string dName = propertyNodeItem.KeyName;
                var trackDataGrid = dataArgs.Data;
                CIPod Pod = maneger.GetCIPodByKey(propertyNodeItem.DeviceIndentify);
                if (Pod != null)
                {
                    ///Check AirSync is Running ath.exe
                    if (!CheckAirSyncProcess(Pod))
                    {
                        return;
                    }
                    else
                    {
                        //当加载Music节点完成后才会加载Value
                        try
                        {
                            // Reading Tracks checks whether the target's music list is loaded;
                            // when the read throws, RefreshMusic loads it before the copy starts.
                            object tracks = Pod.Tracks;
                        }
                        catch
                        {
                            Pod.RefreshMusic();
                        }
                    }

                }
                // The target node decides the action. The library node exports the tracks into the
                // library. The iBooks node accepts only books from another iBooks node. Every
                // other node copies between devices into its own category.
                if (trackDataGrid != null && trackDataGrid.Count > 0)
                {
                    //iTunesLib
                    if (dName == Nodes.Category_iTunesLib.ToString())
                    {
                        if (software.IsSupportiTunesLib)
                        {
                            AbstractProgress fileImporter = new iTunesLibExporter(sourceIndentify.ToString(), trackDataGrid, this);
                            ProgressInfoFrm frm = new ProgressInfoFrm(fileImporter);
                            StatisticsTool.SetWindowOwner(frm, this);
                            frm.ShowDialog();
                        }
                    }
                    //iBooks
                    else if (dName == Nodes.Category_iBooks.ToString())
                    {
                        if (software.IsSupportMedia)
                        {
                            if (mediaInfo == Nodes.Category_iBooks.ToString())
                            {
                                // Books are first exported from the source into its iBooks temp
                                // folder. The paths gathered by BooksExporter are then imported
                                // into the target once the first dialog closes.
                                string FolderPath = System.IO.Path.Combine(CIPodManager.getInstence().GetCIPodByKey(sourceIndentify).TempFilesPath, "iBooks");
                                AbstractProgress fileImporter = new BooksExporter(FolderPath, trackDataGrid, sourceIndentify, this);
                                ProgressInfoFrm frm = new ProgressInfoFrm(fileImporter);
                                List<string> iBookPaths = ((BooksExporter)fileImporter).ExprotiBookPath;
                                StatisticsTool.SetWindowOwner(frm, this);
                                frm.ShowDialog();
                                frm.Close();
                                AbstractProgress filePorgress = new BookFileImporter(iBookPaths.ToArray(), propertyNodeItem.DeviceIndentify, this);
                                ProgressInfoFrm progressfrm = new ProgressInfoFrm(filePorgress);
                                StatisticsTool.SetWindowOwner(progressfrm, this);
                                progressfrm.ShowDialog();
                            }
                            else
                            {
                                // Items dragged from a non-book node onto iBooks only show a
                                // notice naming .epub and .pdf.
                                MessageFrm notify = new MessageFrm(string.Format(ResManager.ResourceHelper.getInstence().GetMessage("ITIP017"), ".epub,.pdf"), true);
                                notify.Show();
                            }
                        }
                    }
                    //other
                    else
                    {
                        if (software.IsSupportMedia)
                        {
                            // The copy targets the category derived from the node's key on the
                            // destination device.
                            AbstractProgress fileImporter = new CopyFileBetweenDevices(sourceIndentify, propertyNodeItem.DeviceIndentify, trackDataGrid, EnumConvert.GetCategoryKey(propertyNodeItem.KeyName), this);
                            ProgressInfoFrm frm = new ProgressInfoFrm(fileImporter);
                            StatisticsTool.SetWindowOwner(frm, this);
                            frm.ShowDialog();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for non-AirSync devices, or when WinProcessHelper lists no process other
        /// than ath.exe. Otherwise it names those processes and asks. OK ends them by process id
        /// and returns true; Cancel returns false.
        /// </summary>
        private bool CheckAirSyncProcess(CIPod Pod)
        {
            if (Pod.DeviceInfo.IsAirSync)
            {
                List<ProcessEntry> processList = WinProcessHelper.GetUsedProcess();
                if (processList != null && processList.Count > 0)
                {
                    StringBuilder pNames = new StringBuilder();
                    int rowIndex = 0;
                    foreach (var item in processList)
                    {
                        // ath.exe is never counted or ended, whatever its letter case.
                        if (item.Processname.ToLower() != "ath.exe")
                        {
                            rowIndex++;
                            pNames.Append(item.Processname + " ");
                        }
                    }
                    if (rowIndex == 0)
                    {
                        return true;
                    }
                    else
                    {
                        ConfirmFrm confirm = new ConfirmFrm(ResManager.ResourceHelper.getInstence().GetMessage("ESYS003", pNames.ToString().TrimEnd()), "Notify", ConfirmButton.OKCancel, ConfirmIcon.Error);
                        StatisticsTool.SetWindowOwner(confirm, this);
                        confirm.ShowDialog();
                        if (confirm.FirmResult)
                        {
                            foreach (var item in processList)
                            {
                                if (item.Processname.ToLower() != "ath.exe")
                                {
                                    WinProcessHelper.KillProc(item.Pid);
                                }
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Drag-over handler: it decides which row may take the drop and draws a rectangle over the
        /// device group or the single row. Rows turned off are recorded in forbidList and turned
        /// back on when the mouse leaves the tree. The event is always marked handled.
        /// </summary>
        private void OnDragOver(Object sender, System.Windows.DragEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(TvProperties);
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(TvProperties, p);
            if (hitTestResult == null)
            {
                return;
            }
            TreeViewItem tvi = Utils.FindVisualParent<TreeViewItem>(hitTestResult.VisualHit);

            if (tvi != null)
            {
                PropertyNodeItem targetNode = (PropertyNodeItem)tvi.Header;

                string keyName = targetNode.KeyName;
                if (tvi != null)
                {
                    System.Windows.Point firstP = e.GetPosition(tvi);
                    // p is the pointer position in the tree and firstP the position inside the
                    // row, so their difference is the row's top in tree coordinates.
                    double locateHeight = p.Y - firstP.Y;
                    BorderSelect selectType = BorderSelect.All;
                    // With no rectangle yet, one is drawn at once for the whole group.
                    if (string.IsNullOrEmpty(BrushIndentify))
                    {
                        ClearAdorner();
                        StartDrag(tvi, TvProperties, selectType, locateHeight);
                    }

                    DragDataArgs dataArgs = (DragDataArgs)e.Data.GetData(typeof(DragDataArgs));
                    string[] fileNames = e.Data.GetData(System.Windows.DataFormats.FileDrop, false) as string[];
                    List<TrackImportEntity> dragTracks = (List<TrackImportEntity>)e.Data.GetData(typeof(System.Windows.Documents.List));
                    // Data of no known kind turns the row off.
                    if (dataArgs == null && fileNames == null && dragTracks == null)
                    {
                        selectType = BorderSelect.All;
                        tvi.AllowDrop = false;
                        forbidList.Add(tvi);
                    }
                    // Shell files draw a single-row rectangle and are refused by the library,
                    // voice memo and storage rows.
                    if (fileNames != null && fileNames.Length > 0)
                    {
                        if (keyName == Nodes.Category_iTunesLib.ToString())
                        {
                            selectType = BorderSelect.All;
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                        else
                        {
                            selectType = BorderSelect.Alone;
                        }
                        if (keyName == Nodes.Category_VoiceMemos.ToString())
                        {
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                        if (keyName == Nodes.Category_Storage.ToString())
                        {
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                    }
                    // Tracks from a device are refused by their own device's rows and by voice
                    // memo and storage rows. The library row always accepts them.
                    if (dataArgs != null && dataArgs.Data.Count > 0)
                    {
                        selectType = BorderSelect.All;
                        string sourceIndentify = dataArgs.DeviceInfinity != null ? dataArgs.DeviceInfinity.ToString() : "";
                        if (targetNode.DeviceIndentify == sourceIndentify)
                        {
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                        if (keyName == Nodes.Category_iTunesLib.ToString())
                        {
                            // The library row takes device tracks even when the source is also a
                            // library, because this line runs after the same-source check.
                            tvi.AllowDrop = true;
                        }
                        if (keyName == Nodes.Category_VoiceMemos.ToString())
                        {
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                        if (keyName == Nodes.Category_Storage.ToString())
                        {
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                    }
                    if (dragTracks != null && dragTracks.Count > 0)
                    {
                        selectType = BorderSelect.All;
                        if (keyName == Nodes.Category_iTunesLib.ToString())
                        {
                            selectType = BorderSelect.All;
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                        if (keyName == Nodes.Category_VoiceMemos.ToString())
                        {
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                        if (keyName == Nodes.Category_Storage.ToString())
                        {
                            tvi.AllowDrop = false;
                            forbidList.Add(tvi);
                        }
                    }


                    // A whole-group rectangle is redrawn only when the pointer moves to another
                    // device. A single-row rectangle is redrawn on every move, so it follows the
                    // pointer.
                    if (!string.IsNullOrEmpty(BrushIndentify))
                    {
                        PropertyNodeItem item = tvi.Header as PropertyNodeItem;
                        if (selectType == BorderSelect.All)
                        {
                            if (item.DeviceIndentify != BrushIndentify)
                            {
                                ClearAdorner();
                                StartDrag(tvi, TvProperties, selectType, locateHeight);
                            }
                        }
                        else if (selectType == BorderSelect.Alone)
                        {
                            ClearAdorner();
                            StartDrag(tvi, TvProperties, selectType, locateHeight);
                        }
                    }
                    else
                    {
                        StartDrag(tvi, TvProperties, selectType, locateHeight);
                    }

                }
            }

            e.Handled = true;
        }
        /// <summary>
        /// 恢复不可用项目
        /// </summary>
        private void ChangeForbidItem()
        {
            // Turns back on every row turned off during the drag and empties the list.
            if (forbidList != null && forbidList.Count > 0)
            {
                foreach (TreeViewItem item in forbidList)
                {
                    item.AllowDrop = true;
                }
                forbidList.Clear();
                GC.Collect();
            }
        }

        /// <summary>
        /// Leaving the tree ends the refusals recorded for the drag.
        /// </summary>
        private void TvProperties_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangeForbidItem();
        }
        /// <summary>
        /// 画出矩形框
        /// </summary>
        /// <param name="elment"></param>
        /// <param name="treeView"></param>
        /// <param name="selectType">GetSelectType</param>
        private void StartDrag(TreeViewItem elment, TreeView treeView, ralviTo.Classes.BorderSelect selectType, double LocateHeigth)
        {
            // Draws a black one-pixel rectangle over the tree with an adorner. Size and top come
            // from CalculateSizeAndLocation, and the adorner layer is stretched to the tree's
            // height.
            Border rectangleBorder = new Border();
            rectangleBorder.BorderThickness = new Thickness(1);
            rectangleBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            _dragScope = treeView;
            CalculateSizeAndLocation(elment, selectType, LocateHeigth);
            _adorner = new DragAdorner(_dragScope, rectangleBorder, 0.1, RectangleWidth, RectangleHeigth, RectangleTop);
            _layer = AdornerLayer.GetAdornerLayer(_dragScope);
            _layer.Height = _dragScope.ActualHeight;
            _layer.Add(_adorner);
        }

        private FrameworkElement _dragScope;

        private DragAdorner _adorner;

        private AdornerLayer _layer;

        /// <summary>
        /// 清除矩形框
        /// </summary>
        private void ClearAdorner()
        {
            // Removes the rectangle and clears BrushIndentify so the next drag-over draws a new
            // one; with no rectangle it does nothing.
            if (_dragScope != null && _adorner != null)
            {
                _layer.Remove(_adorner);
                _adorner = null;
                _dragScope = null;
                BrushIndentify = "";
            }
        }
        /// <summary>
        /// 通过鼠标座标来得到矩形块尺寸和座标
        /// </summary>
        /// <param name="viewItem"></param>
        /// <param name="selectType"></param>
        private void CalculateSizeAndLocation(TreeViewItem viewItem, BorderSelect selectType, double LocateHeigth)
        {
            // Computes the rectangle only for rows whose header is a tree node; otherwise the
            // previous size and position stay.
            if (viewItem != null && viewItem.Header != null && viewItem.Header is PropertyNodeItem)
            {
                PropertyNodeItem nodeItem = viewItem.Header as PropertyNodeItem;
                SearchTreeViewList(nodeItem, selectType, LocateHeigth);
            }
        }
        /// <summary>
        /// 查找节点并计算
        /// </summary>
        /// <param name="NodeItem"></param>
        /// <param name="selectType"></param>
        private void SearchTreeViewList(PropertyNodeItem NodeItem, BorderSelect selectType, double LocateHeigth)
        {
            // Sizes the rectangle from 30-pixel rows: a whole group or one row. Any identifier
            // containing "itunes" maps to the library root, so the library group is framed as one.
            RectangleHeigth = 0;
            RectangleWidth = 0;
            RectangleTop = 0;
            ICollectionView collectView = CollectionViewSource.GetDefaultView(TvProperties.ItemsSource);
            List<PropertyNodeItem> items = collectView.SourceCollection as List<PropertyNodeItem>;
            //exist Node?
            if (items != null && items.Count > 0 && NodeItem != null)
            {
                PropertyNodeItem tempNodeItem = null;
                if (NodeItem.DeviceIndentify.ToLower().Contains("itunes"))
                {
                    tempNodeItem = items.Find(n => n.DeviceIndentify.ToLower().Contains("itunes"));
                }
                else
                {
                    tempNodeItem = items.Find(n => n.DeviceIndentify == NodeItem.DeviceIndentify);
                }

                if (tempNodeItem != null)
                {
                    BrushIndentify = tempNodeItem.DeviceIndentify;
                    if (selectType == BorderSelect.All)
                    {
                        if (tempNodeItem.IsExpanded)
                        {
                            // A whole group is one row for the root plus one per child when
                            // expanded. For example, five expanded children give 5*30 + 30 = 180
                            // pixels.
                            RectangleHeigth = tempNodeItem.Children.Count * 30;
                        }
                        RectangleHeigth += 30;
                        int findNodePositon = tempNodeItem.Children.FindIndex(n => n.Name == NodeItem.Name);
                        double locateHeigth = LocateHeigth;
                        if (findNodePositon >= 0)
                        {
                            // The top moves up from the hovered row to the group's root. For a
                            // child at index 2 whose top is 95, that gives 95 - 60 - 30 = 5;
                            // negative results are clamped to 0.
                            locateHeigth = locateHeigth - (findNodePositon * 30) - 30;
                        }
                        RectangleTop = locateHeigth < 0 ? 0 : locateHeigth;
                    }
                    else if (selectType == BorderSelect.Alone)
                    {
                        // A single row is 30 pixels tall at the hovered row's top.
                        RectangleHeigth = 30;
                        RectangleTop = LocateHeigth;
                    }
                    // Every rectangle is as wide as the last row border measured in
                    // Bd_SizeChanged.
                    RectangleWidth = BorderWidth;
                }
            }
        }

        private double RectangleHeigth = 0;

        private double RectangleWidth = 0;

        private double RectangleTop = 0;

        private double BorderWidth = 0;

        /// <summary>
        /// Records the width of a row border from the node template; every row shares it, so the
        /// last value is used for the rectangle width.
        /// </summary>
        private void Bd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            BorderWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Counts visible rows before the root at ParentIndex. Each earlier root counts one, plus
        /// its children when expanded. For example, roots [A expanded with 3 children, B] and index
        /// 1 give 4.
        /// </summary>
        private int CurrNodeDepth(List<PropertyNodeItem> NodeList, int ParentIndex)
        {
            int count = 0;
            for (int i = 0; i < NodeList.Count; i++)
            {
                if (i == ParentIndex)
                {
                    break;
                }
                else
                {
                    count++;
                    if (NodeList[i].Children != null && NodeList[i].Children.Count > 0 && NodeList[i].IsExpanded)
                    {
                        count = count + NodeList[i].Children.Count;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Moving into the page area removes any drop rectangle left from a drag.
        /// </summary>
        private void ContentInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            ClearAdorner();
        }
        #endregion DragDrop设备之间

        #region iTunes Playlist Reset
        /// <summary>
        /// Called from library pages to sync the library root. Without refresh, the root is
        /// selected again and its children deselected. With refresh, a playlist can be selected and
        /// any playlist missing from the tree is added as a child. The first root is taken to be
        /// the library root, which holds when AddiTunesLib ran before devices.
        /// </summary>
        public void iTunesPlayListReset(bool isRefresh, string PlaylistPersistentId)
        {
            List<PropertyNodeItem> items = null;
            ICollectionView View = CollectionViewSource.GetDefaultView(TvProperties.ItemsSource);
            if (View.SourceCollection is List<PropertyNodeItem>)
            {
                items = View.SourceCollection as List<PropertyNodeItem>;
            }
            if (items != null)
            {
                PropertyNodeItem tempNodeItem = items[0];
                if (!isRefresh)
                {
                    #region Change Selected
                    if (!tempNodeItem.IsSelected)
                    {
                        // Deselection runs on a new thread, and only the view refresh goes back to
                        // the UI thread.
                        Thread thread = new Thread(new ThreadStart(() =>
                        {
                            List<PropertyNodeItem> findSelectItem = tempNodeItem.Children.FindAll(p => p.IsSelected);
                            if (findSelectItem != null)
                            {
                                foreach (var item in findSelectItem)
                                {
                                    item.IsSelected = false;
                                }
                            }
                            tempNodeItem.IsSelected = true;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                View.Refresh();
                            }));
                        }));
                        thread.Start();
                    }
                    #endregion Change Selected
                }
                else
                {
                    #region Refresh Operater

                    // Reloads playlists with the same seven Distinguishedkind values used by
                    // LoadiTunesChildItem.
                    Library lib = CommoniTunes.getInstence(false).Library;
                    List<Playlist> playlists = lib.Playlists;
                    List<Playlist> FindPlaylists = playlists.FindAll(p => p.Distinguishedkind == 4 || p.Distinguishedkind == 2 || p.Distinguishedkind == 3 || p.Distinguishedkind == 5 || p.Distinguishedkind == 6 || p.Distinguishedkind == 10 || p.Distinguishedkind == 31);
                    List<PropertyNodeItem> childList = tempNodeItem.Children;
                    if (!string.IsNullOrEmpty(PlaylistPersistentId))
                    {
                        // The child whose playlist has this persistent id is selected; First
                        // throws when none matches.
                        childList.Where(p => p.playitem.Playlistpersistentid == PlaylistPersistentId).First().IsSelected = true;
                    }
                    // A count difference triggers the name comparison. Playlists whose names match
                    // no child are the ones to add, and empty playlists are skipped.
                    if (FindPlaylists.Count != childList.Count)
                    {
                        List<Playlist> addPlaylist = FindPlaylists.SelectMany(p => childList, (p, cl) => new
                        {
                            p = p,
                            cl = cl
                        }).Where(a => a.p.Name == a.cl.Name).Select(a => a.p).ToList();
                        addPlaylist = FindPlaylists.Except(addPlaylist).ToList();
                        if (addPlaylist != null && addPlaylist.Count > 0)
                        {
                            ResManager.ResourceHelper Lg = ResManager.ResourceHelper.getInstence();
                            string icoPath = NodeType.ReturnIconAllPath(Lg.GetIconKeyValues(Nodes.Category_iTunesLib.ToString()), "NoDevice");
                            foreach (var p in addPlaylist)
                            {
                                if (p.Items.Count > 0)
                                {
                                    PropertyNodeItem fnode = tempNodeItem.Children.Find(n => n.DeviceIndentify == "iTunesLib" + p.Name);
                                    if (fnode == null)
                                    {
                                        PropertyNodeItem newNodeItem;
                                        newNodeItem = new PropertyNodeItem() { DisplayName = p.Name, Name = p.Name, Icon = icoPath, DeviceIndentify = "iTunesLib" + p.Name, KeyName = Nodes.Category_iTunesLib.ToString(), Depth = 1, playitem = p };
                                        tempNodeItem.Children.Add(newNodeItem);
                                        // A playlist with Distinguishedkind 5 also gets an
                                        // Audiobook child sharing it, as in LoadiTunesChildItem.
                                        if (p.Distinguishedkind == 5)
                                        {
                                            string dName = "Audiobooks";
                                            newNodeItem = new PropertyNodeItem() { DisplayName = dName, Name = ItlMediaType.Audiobook.ToString(), Icon = icoPath, DeviceIndentify = "iTunesLibAudiobook", KeyName = Nodes.Category_iTunesLib.ToString(), Depth = 1, playitem = p };
                                            tempNodeItem.Children.Add(newNodeItem);
                                        }

                                    }
                                }
                            }
                            View.Refresh();
                        }
                    }
                    #endregion Refresh Operater
                }
            }
        }
        #endregion iTunes Playlist Reset

        /// <summary>
        /// Fits the tree to the left panel and leaves 18 pixels for the scroll bar when the tree is
        /// taller than its viewer. For example, a 220-pixel panel gives a 202-pixel tree.
        /// </summary>
        private void LeftPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TreeScrollViewer.Width = e.NewSize.Width;
            if (TvProperties.ActualHeight > TreeScrollViewer.ActualHeight)
            {
                TvProperties.Width = e.NewSize.Width - 18;
            }
            else
            {
                TvProperties.Width = e.NewSize.Width;
            }
        }

        private void TvProperties_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Narrows the tree by 18 pixels once it grows taller than the viewer, and restores the
            // viewer's width once it fits. isSizeChanged keeps each step from repeating.
            Size size = e.NewSize;
            if (size.Height > TreeScrollViewer.ActualHeight)
            {
                if (!isSizeChanged)
                {
                    TvProperties.Width = e.NewSize.Width - 18;
                    isSizeChanged = true;
                }

            }
            else
            {
                if (isSizeChanged)
                {
                    isSizeChanged = false;
                    TvProperties.Width = TreeScrollViewer.ActualWidth;
                }
            }

        }
        #endregion DragDrop 设备之间去
        #region Popup相关
        /// <summary>
        /// Losing focus closes the settings popup.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// Closes the settings popup if it is open; most mouse and window handlers call this first.
        /// </summary>
        private void ClosePopup()
        {
            if (SettPopup.IsOpen)
            {
                SettPopup.IsOpen = false;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            ClosePopup();
        }

        /// <summary>
        /// Menu row handler: closes the popup and dispatches on the row border's x:Name.
        /// </summary>
        private void PopupBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border)
            {
                ClosePopup();
                Border bd = sender as Border;
                string bdName = bd.Name;
                if (!string.IsNullOrEmpty(bdName))
                {
                    TriggerEvent(bdName);
                }
            }
        }

        /// <summary>
        /// The names are the Border x:Name values in the settings popup; any other name does
        /// nothing.
        /// </summary>
        private void TriggerEvent(string ObjectName)
        {
            switch (ObjectName)
            {
                case "BorderAbout":
                    OpenAboutFrm();
                    break;
                case "BorderHome":
                    LinkProductHomePage();
                    break;
                case "BorderHelp":
                    LinkProductHelpPage();
                    break;
                case "BorderContact":
                    OpenSupportFrm();
                    break;
                case "BorderFaceBook":
                    LinkFaceBook();
                    break;
            }
        }

        private void FaceImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LinkFaceBook();
        }

        private void AboutImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenAboutFrm();
        }

        private void ContactImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenSupportFrm();
        }

        private void HelpImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LinkProductHelpPage();
        }

        /// <summary>
        /// Opens the product home page from the URL table set up for this edition. The indexer
        /// throws when InitUrl did not add the key, and an empty URL opens nothing.
        /// </summary>
        private void LinkProductHomePage()
        {
            ProductURLEntity urlEntity = ProductURLEntity.getInstence();
            urlEntity.InitUrl(software.ProgramBaseInfo.AppName);
            Dictionary<string, string> ProductUrl = urlEntity.ProductUrl;
            string productUrl = ProductUrl[URLNameEnum.Product_Home.ToString()];
            if (!string.IsNullOrEmpty(productUrl))
            {
                StatisticsTool.OpenExplorer(this, productUrl);
            }
        }

        /// <summary>
        /// Opens the guide page for this edition; an empty URL opens nothing.
        /// </summary>
        private void LinkProductHelpPage()
        {

            ProductURLEntity urlEntity = ProductURLEntity.getInstence();
            urlEntity.InitUrl(software.ProgramBaseInfo.AppName);
            Dictionary<string, string> ProductUrl = urlEntity.ProductUrl;
            string guideUrl = ProductUrl[URLNameEnum.Guide.ToString()];
            if (!string.IsNullOrEmpty(guideUrl))
            {
                StatisticsTool.OpenExplorer(this, guideUrl);
            }
        }

        /// <summary>
        /// Opens the Facebook link without checking for an empty value.
        /// </summary>
        private void LinkFaceBook()
        {
            string facebook = ProductURLEntity.getInstence().Facebook;
            StatisticsTool.OpenExplorer(this, facebook);
        }

        /// <summary>
        /// Opens the About window without blocking, and only while AboutIsActive is false.
        /// </summary>
        private void OpenAboutFrm()
        {
            if (!AboutIsActive)
            {
                AboutIsActive = true;
                About frmAbout = new About(this);
                bool isFirstActivate = frmAbout.IsActive;
                StatisticsTool.SetWindowOwner(frmAbout, this);
                frmAbout.Show();
            }
        }

        /// <summary>
        /// Public so the About window, which receives this window, can reset it.
        /// </summary>
        public bool AboutIsActive = false;

        public bool SupportIsActive = false;
        /// <summary>
        /// Opens the Support window once, guarded by SupportIsActive.
        /// </summary>
        private void OpenSupportFrm()
        {
            if (!SupportIsActive)
            {
                SupportIsActive = true;
                Support frmSupport = new Support(this);
                StatisticsTool.SetWindowOwner(frmSupport, this);
                frmSupport.Show();
            }
        }
        #endregion Popup相关

        /// <summary>
        /// Clicking anywhere in the window closes the settings popup.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClosePopup();
        }

        #region 选中Item
        /// <summary>
        /// Keeps the tree container of the newly selected item.
        /// </summary>
        void treeView_Selected(object sender, RoutedEventArgs e)
        {
            SelectTreeViewItem = e.OriginalSource as TreeViewItem;
        }
        #endregion

        #region WifiMore链接
        /// <summary>
        /// The "Learn more" link opens the home URL, and only when one is set.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string HomePage = ProductURLEntity.getInstence().Home;
            if(!string.IsNullOrEmpty(HomePage))
            StatisticsTool.OpenExplorer(this, HomePage);
        }
        #endregion
    }
}
