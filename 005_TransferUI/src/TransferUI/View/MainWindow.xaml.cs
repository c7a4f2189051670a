/*
 * Code-behind for the application's main shell window. It covers a custom title bar with drag,
 * minimize, maximize and close, a drop-shadow frame that changes with activation, and a title-bar
 * menu that opens dialogs and web pages. It also handles the search box, Backspace navigation and
 * taskbar progress. Most handlers read the MainWindowViewModel from DataContext, or from the
 * MainViewManager singleton, and forward work to it or to the view model of the view hosted in
 * CurrentControl. Window_Loaded gives the view model a back reference, publishes the window handle
 * and starts a one-shot timer for the registration and update checks. The public RegisterHook
 * listens for WM_COPYDATA strings and removes itself once a known result arrives.
 */
namespace TransferUI.View {
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using ToolsHelper;
    using ToolsHelper.SysLog;
    using TransferUI.Controls;
    using TransferUI.Model;
    using TransferUI.Utilities;
    using TransferUI.View.ViewControl;
    using TransferUI.View.Windows;
    using TransferUI.ViewModel;
    using TransferUI.ViewModel.ControlViewModel;
    using TransferUI.ViewModel.ControlViewModel.Backup;
    using TransferUI.ViewModel.iTunesViewModel;
    using TransferUI.ViewModel.WindowViewModel;
    using System.Windows.Shell;
    using System.Windows.Interop;
    using RegisterInfo = ToolsHelper.RegisterInfo;
    using Tool = ToolsHelper.Tool;
    public partial class MainWindow : Window {
        #region 定义常量
        /// <summary>
        /// Set to true only as the last step of Window_Loaded, so a true value means the view model
        /// back reference, the window handle and the startup timer are all in place.
        /// </summary>
        public bool IsLoadView { get; set; }
        #endregion

        #region  contruct
        /// <summary>
        /// Builds the XAML tree first, because the height cap and the title text below touch named
        /// elements and window properties.
        /// </summary>
        public MainWindow() {
            InitializeComponent();
            // Caps the window height at 10 pixels more than the primary screen's working area, as
            // reported by Windows Forms SystemInformation.
            this.MaxHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height + 10;
            // Fills the title texts right away, so the window never shows with empty title or menu
            // headers.
            SetWindowTitle();
        }

        /// <summary>
        /// Public, so the title and menu headers can be refreshed after construction. The same
        /// window title goes to both the custom title-bar text and Window.Title, which is what the
        /// taskbar shows. The About and Home menu headers are localized format templates with the
        /// product display name filled into their first placeholder.
        /// </summary>
        public void SetWindowTitle() {
            string windowTitle = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = windowTitle;
            this.Title = windowTitle;

            string displayName = ToolsHelperView.GetProductName();
            this.menuAbout.Header = string.Format(LanguageResManager.GetResourceValue("Menu_About"), displayName);

            this.menuHome.Header = string.Format(LanguageResManager.GetResourceValue("Menu_Home"), displayName);
        }
        #endregion

        #region 标题栏按钮选中状态切换

        /// <summary>
        /// Standard Win32 message id for passing a block of data between windows of different
        /// processes; WndProc only reacts to this message.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Sequential layout mirrors the native COPYDATASTRUCT, so Marshal.PtrToStructure can read
        /// the sender's block straight from lParam. LPStr makes lpData an ANSI, null-terminated
        /// string that the marshaller turns into a .NET string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct {
            public IntPtr dwData;  //可以是任意值
            public int cbData;  //指定lpData内存区域的字节数
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;  //发送给目标窗口所在进程的数据
        }

        /// <summary>
        /// DragMove only starts for clicks on bare title-bar areas (a StackPanel or Border) or on
        /// the title text itself. Clicks on buttons and other controls in the title bar keep their
        /// own behaviour. Any open device content menu is closed first, so it does not stay
        /// floating while the window moves.
        /// </summary>
        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (e.OriginalSource is StackPanel || e.OriginalSource is Border) {
                this.CloseDeviceMenu();
                this.DragMove();
            }
            else if (e.OriginalSource is TextBlock) {
                TextBlock elemen = e.OriginalSource as TextBlock;
                // Other TextBlocks in the title bar, such as button captions, are excluded by name
                // so clicking them never starts a drag.
                if (elemen.Name == "window_Title") {
                    this.CloseDeviceMenu();
                    this.DragMove();
                }
            }
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e) {
            //1.关闭主窗体
            this.Close();
        }

        private void TabItem_Click(object sender, RoutedEventArgs e) {
            RadioButton rbt = sender as RadioButton;
            string tag = rbt.Tag as string;
        }

        /// <summary>
        /// Runs for every close path, including the close button, the "exit" menu item and WndProc
        /// after a successful install. Each step sits in one try block, so if an earlier step
        /// throws, the later ones are skipped and only the message is logged.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            try {
                MainViewManager viewManger = MainViewManager.getInstence();
                // The splash window is a separate top-level window and would otherwise stay open
                // after the main window closes.
                if (viewManger.SplashWindow != null) {
                    viewManger.SplashWindow.Close();
                }

                #region com
                // Kills every running process whose name, lower-cased, equals the literal below.
                // The comparison is case-insensitive only on the process side, so the literal must
                // stay lower case.
                Process[] plist = Process.GetProcesses();
                foreach (Process p in plist) {
                    if (p.ProcessName.ToString().ToLower() == "anytrans") {
                        p.Kill();
                    }
                }
                #endregion
                // Ends the whole application rather than just this window, so other open windows
                // do not keep the process alive.
                if (Application.Current != null) {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex) {
                LogMessager.WriteInfo("Closing Windows Is Exception:" + ex.Message);
            }
        }

        #endregion
        #region tab切换动画
        /// <summary>
        /// Restores the resting look of a tab button when the pointer leaves it. The reset applies
        /// only to tabs that are enabled and not selected, so the checked tab keeps its highlight.
        /// The icon path is looked up by resource key, so it follows the current language; an empty
        /// key or empty lookup result leaves the icon unchanged.
        /// </summary>
        private void TabItem_MouseLeave(object sender, MouseEventArgs e) {
            RadioButton rbt = sender as RadioButton;
            TabRadioBtnViewModel tabRadioBtnVM = rbt.DataContext as TabRadioBtnViewModel;
            if (tabRadioBtnVM != null && !tabRadioBtnVM.IsChecked && tabRadioBtnVM.IsEnabled) {
                // Invoke runs synchronously on the application's UI thread, where the bound view
                // model properties are updated.
                System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.Invoke(
                    new Action(
                        () => {
                            tabRadioBtnVM.FontForeGround = "White";
                            if (!string.IsNullOrEmpty(tabRadioBtnVM.TabitemImageId)) {
                                string value = LanguageResManager.GetResourceValue(tabRadioBtnVM.TabitemImageId);
                                if (!string.IsNullOrEmpty(value)) {
                                    tabRadioBtnVM.TabIconSource = new System.Windows.Media.Imaging.BitmapImage(
                                        new System.Uri(LanguageResManager.GetResourceValue(tabRadioBtnVM.TabitemImageId), UriKind.Relative));
                                }
                            }
                        }));
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Tab selection is forwarded to the main view model, which decides which device page to
        /// show. Buttons without a TabRadioBtnViewModel context are ignored.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e) {

            RadioButton rbt = sender as RadioButton;
            if (rbt.DataContext != null) {
                TabRadioBtnViewModel tabRadio = rbt.DataContext as TabRadioBtnViewModel;
                if (tabRadio != null) {
                    MainWindowViewModel mainVM = this.DataContext as MainWindowViewModel;
                    mainVM.SwitchDevicePage(tabRadio);
                }
            }
        }
        #endregion

        #region 切换选项卡
        /// <summary>
        /// Collapses the device content menu and folds the database view's menu button. It acts
        /// only when the hosted content is a DeviceManageView with the expected view models;
        /// otherwise it does nothing. It is called before dragging and on deactivation, so the
        /// popup-like menu never outlives the interaction that opened it.
        /// </summary>
        private void CloseDeviceMenu() {
            if (this.CurrentControl.Content != null && this.CurrentControl.Content is DeviceManageView) {
                DeviceManageView manager = this.CurrentControl.Content as DeviceManageView;
                if (manager.DataContext != null) {
                    DeviceManageViewModel deviceVM = manager.DataContext as DeviceManageViewModel;
                    if (deviceVM != null) {
                        deviceVM.ContentMenuItemsVisiable = Visibility.Collapsed;
                        if (deviceVM.CurrentVM is DataBaseViewModel) {
                            DataBaseViewModel database = deviceVM.CurrentVM as DataBaseViewModel;
                            database.IsUnfoldMenuBtn = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region 窗口事件
        /// <summary>
        /// On activation the full-strength title-bar colour and the stronger shadow are applied.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e) {
            if (WindowState == WindowState.Normal) {
                // A zero margin is left behind by maximizing. If the window is back in Normal
                // state without going through btnMax_Click, the 10-pixel frame that holds the
                // shadow is restored here.
                if (this.MainPanel.Margin == new Thickness(0)) {
                    MainPanel.Margin = new Thickness(10);
                }
            }
            // Opaque title-bar brush for the active window; Window_Deactivated uses the same
            // colour with an explicit alpha component.
            WindowTitle.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1ea6e1"));

            MainPanel.Effect = CreateDropShadowEffect(true);
        }

        /// <summary>
        /// Mirrors Window_Activated, and also closes the device content menu so it does not remain
        /// open while another window has focus.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e) {
            if (WindowState == WindowState.Normal) {
                if (this.MainPanel.Margin == new Thickness(0)) {
                    MainPanel.Margin = new Thickness(10);
                }
            }
            CloseDeviceMenu();
            WindowTitle.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E61EA6E1"));

            MainPanel.Effect = CreateDropShadowEffect(false);
        }

        #endregion

        #region 设置窗口大小
        /// <summary>
        /// 最小化窗口按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMin_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化窗口按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMax_Click(object sender, RoutedEventArgs e) {
            // Tag acts as a two-state flag: 0 means the window is normal and 1 means maximized.
            // ToString lets the comparison work whether Tag holds the string value set in markup
            // or the int written back below.
            Button btn = sender as Button;
            if (btn.Tag.ToString() == "0") {
                // When maximized, the margin and shadow are removed so the content fills the
                // screen edge to edge; the else branch puts both back.
                MainPanel.Margin = new Thickness(0);
                MainPanel.Effect = null;
                this.WindowState = WindowState.Maximized;
                this.normalOrMinImg.Source = new BitmapImage(new Uri("/Resources/Image/MainWindow/maxmizeWin.png", UriKind.Relative));
                btn.Tag = 1;
            }
            else {
                MainPanel.Margin = new Thickness(10);
                MainPanel.Effect = CreateDropShadowEffect(true);
                this.WindowState = WindowState.Normal;
                this.normalOrMinImg.Source = new BitmapImage(new Uri("/Resources/Image/MainWindow/maxmizeWin.png", UriKind.Relative));
                btn.Tag = 0;
            }
        }
        /// <summary>
        /// 创建DropShadowEffect
        /// </summary>
        /// <param name="isActivated">是否激活状态</param>
        /// <returns></returns>
        private DropShadowEffect CreateDropShadowEffect(bool isActivated) {
            //默认样式效果   
            DropShadowEffect dep = new DropShadowEffect();
            // Both states use a centred black glow (ShadowDepth 0). The active window gets a
            // wider, darker halo (blur 8, opacity 0.8) than the inactive one (blur 6, opacity
            // 0.6). A new effect object is built on every call.
            dep.Color = Colors.Black;
            if (isActivated) {
                dep.BlurRadius = 8;
                dep.Opacity = 0.8;
            }
            else {
                dep.BlurRadius = 6;
                dep.Opacity = 0.6;
            }
            dep.ShadowDepth = 0;
            return dep;
        }
        #endregion

        #region 窗口加载完成，检测授权期

        /// <summary>
        /// Runs once the window has rendered. The view model gets a back reference to this window,
        /// and the register button is shown only for a non-free program that is not yet registered.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            MainWindowViewModel mainVM = this.DataContext as MainWindowViewModel;
            mainVM.mainWindow = this;
            // Free programs never show the register button and skip the style lookup below.
            if (RegisterInfo.SoftwareInfo.IsFreeProgram()) {
                mainVM.IsRegisterVisiable = Visibility.Collapsed;
            }
            else {
                // TryFindResource returns null when the style is missing, which leaves the button
                // with no explicit style instead of throwing.
                this.regBtn.Style = regBtn.TryFindResource("RegisterButtonStyle") as Style;
                if (RegisterInfo.SoftwareInfo.IsRegister) {
                    mainVM.IsRegisterVisiable = Visibility.Collapsed;
                }
                else {
                    mainVM.IsRegisterVisiable = Visibility.Visible;
                }
            }
            // The HWND exists only after the window has been shown, which is why it is read here
            // and not in the constructor; MainViewManager keeps it for other code that needs the
            // native handle.
            IntPtr viewHandle = new WindowInteropHelper(this).Handle;
            MainViewManager viewManger = MainViewManager.getInstence();
            viewManger.WindowHandle = viewHandle;

            // A one-second timer defers the registration and update checks until after the window
            // has appeared. OnAnimationTick stops the timer on its first tick, so the checks run
            // once.
            DispatcherTimer _animationTimer = new DispatcherTimer();
            _animationTimer.Tick += new EventHandler(OnAnimationTick);
            _animationTimer.Interval = TimeSpan.FromMilliseconds(1000);
            _animationTimer.Start();

            IsLoadView = true;
            LogMessager.WriteInfo("MainWindow_Loaded finished!");
        }

        /// <summary>
        /// 安装授权
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAnimationTick(object sender, EventArgs e) {
            // Stopping the sending timer first turns it into a one-shot, even if the dialogs
            // opened below block for a long time.
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            ProgramValidTools validTools = ProgramValidTools.getInstance();
            LogMessager.WriteInfo("isFreeProgram:" + RegisterInfo.SoftwareInfo.IsFreeProgram().ToString());
            // The check applies only to a non-free program and only when the validation tool
            // reports a startup limit.
            if (!RegisterInfo.SoftwareInfo.IsFreeProgram() && validTools.IsStartupLitmit) {
                // With zero or fewer free days left, an encrypted "true" is written to the config
                // file under key IsExpiredForever in a section named after the application. The
                // write is skipped when encryption returns an empty string.
                if (validTools.FreeDays <= 0) {
                    string isExpiredString = AESManage.AESEncrypt("true", true);
                    if (!string.IsNullOrEmpty(isExpiredString)) {
                        RegisterInfo.SoftwareInfo info = RegisterInfo.SoftwareInfo.getInstence();
                        string section = info.ProgramBaseInfo.AppName.ToString();
                        Tool.Win32API.WritePrivateProfileString(
                            section, "IsExpiredForever", isExpiredString, ToolsHelperView.GetSoftwareConfigFile());
                    }
                }
                // The register window is opened for every limited startup, whether or not the
                // trial has run out; the flag above only adds the persistent mark.
                validTools.OpenRegisterWindow(
                    TransferUI.Utilities.TimingEnum.Startup, false, false);
            }
            // The update window is checked independently of registration, so both dialogs can open
            // on the same startup.
            MainWindowViewModel mainViewModel = this.DataContext as MainWindowViewModel;
            if (mainViewModel.OpenUpdate) {
                validTools.OpenUpdateWindow();
            }
        }
        private bool CheckiTunesVersion() {
            bool isCanAnyTrans = true;
            string itunesVersion = "";
            try {
                itunesVersion = CalrivioPodLib.Util.GlobalTools.GetiTunesVersion();
            }
            catch {
                itunesVersion = "";
            }
            if (!string.IsNullOrEmpty(itunesVersion)) {
                System.Version ver = new System.Version(itunesVersion);
                System.Version verMin = new System.Version("12.1.0");
                if (ver >= verMin) {
                    if (RegisterInfo.SoftwareInfo.IsProgram32) {
                        iTunesVersionSupportWindow window = new iTunesVersionSupportWindow();
                        window.Owner = this;
                        window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        window.ShowDialog();
                        isCanAnyTrans = false;
                    }
                }
            }
            return isCanAnyTrans;
        }
        #endregion

        #region 窗体事件
        /// <summary>
        /// Keeps the hosted content sized to the panel below the title bar. For example, a 600×800
        /// MainPanel with a 40-pixel title bar gives a content height of 600 − 40 − 1 = 559 and a
        /// width of 800 − 2 = 798.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            this.CurrentControl.Height = this.MainPanel.ActualHeight - this.WindowTitle.ActualHeight - 1;
            this.CurrentControl.Width = this.MainPanel.ActualWidth - 2;
        }
        #endregion

        #region 搜索功能

        /// <summary>
        /// 过滤空字符串
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private string filterBlankChar(string searchText) {
            // The sentinel is appended so the first Trim can only remove leading whitespace; the
            // trailing side now ends in the sentinel. Example: "  ab  " becomes "  ab  ^/^", then
            // "ab  ^/^", then "ab  " after the sentinel is removed, and finally "ab" after the
            // second Trim. Whitespace-only input ends as an empty string. Any occurrence of the
            // sentinel typed by the user is also removed.
            const string _feil = "^/^";
            searchText += _feil;
            searchText = searchText.Trim();
            searchText = searchText.Replace(_feil, "");
            if (!string.IsNullOrEmpty(searchText)) {
                searchText = searchText.Trim();
            }
            return searchText;
        }

        /// <summary>
        /// 搜索相关的数据
        /// </summary>
        private void SearchData() {
            // The query is lower-cased so the hosted view models receive a normalized key. An
            // empty query hides the clear button, but the empty string is still passed on to the
            // current view.
            string SeachText = filterBlankChar(this.txtSearch.Text);
            if (!string.IsNullOrEmpty(SeachText)) {
                SeachText = SeachText.ToLower().Trim();
            }
            else {
                csBtn.Visibility = Visibility.Hidden;
            }
            if (this.CurrentControl != null && this.CurrentControl.Content != null) {
                ////搜索设备数据
                if (this.CurrentControl.Content is DeviceManageView) {
                    try {
                        DeviceManageView manageView = this.CurrentControl.Content as DeviceManageView;
                        DeviceManageViewModel manageVM = manageView.DataContext as DeviceManageViewModel;
                        if (manageVM.CurrentVM is DataBaseViewModel) {
                            DataBaseViewModel databaseVM = manageVM.CurrentVM as DataBaseViewModel;
                            databaseVM.SearchData(SeachText);
                        }
                    }
                    catch (Exception) {
                        // Errors are logged without detail and the search is dropped, so a failing
                        // view never breaks typing in the search box.
                        LogMessager.WriteInfo("Search Device Error!");
                    }
                }
                ////搜索itunesLibrary
                else if (this.CurrentControl.Content is iTunesLibraryView) {
                    try {
                        iTunesLibraryView iTunesLibraryVie = this.CurrentControl.Content as iTunesLibraryView;
                        iTunesLibraryViewModel iTunesLibraryVM = iTunesLibraryVie.DataContext as iTunesLibraryViewModel;
                        if (iTunesLibraryVM != null) {
                            iTunesLibraryVM.SearchData(SeachText);
                        }
                    }
                    catch (Exception) {
                        LogMessager.WriteInfo("Search iTunesLibrary Error!");
                    }
                }
                // Focus goes back to the search box after every search, so the key handlers that
                // test txtSearch.IsFocused keep working.
                this.txtSearch.Focus();
            }
        }
        #endregion

        #region 检测链接设备错误

        /// <summary>
        /// 检测链接设备错误
        /// </summary>
        private void CheckConnectionError() {
            MainWindowViewModel mainVM = this.DataContext as MainWindowViewModel;
            MainViewManager viewManger = MainViewManager.getInstence();
            if (viewManger.IsLoadedError) {
                viewManger.IsLoadedError = false;
                ToolsHelperView.OpenConfirmWindow(viewManger.LoadedMsg, ButtonType.Ok);
            }
            if (viewManger.IsServiceError) {
                viewManger.IsServiceError = false;
                mainVM.OpenServiceFaild();
            }

            if (viewManger.IsCreateXMLError) {
                viewManger.IsCreateXMLError = false;
                mainVM.OpenNeedCreateXMLTips();
            }

            if (viewManger.IsRestartPassCode) {
                viewManger.IsRestartPassCode = false;
                mainVM.OpenInpurtPassCode();
            }
            KilliTunesHepler();
        }

        private void KilliTunesHepler() {
            try {
                Thread killThread = new Thread(new ThreadStart(() => {
                    try {
                        Process[] ps = Process.GetProcessesByName("iTunesHelper");
                        foreach (Process item in ps) {
                            item.Kill();
                        }
                    }
                    catch (Exception threadEx) {
                        LogMessager.Write(
                            string.Format("StackTrace:{0}---Message:{1}",
                            threadEx.StackTrace, threadEx.Message), LogMessager.LogMessageType.Error);
                    }
                }));
                killThread.Start();
            }
            catch (Exception ex) {
                LogMessager.Write(
                    string.Format("StackTrace:{0}---Message:{1}",
                    ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }
        #endregion

        #region 标题栏菜单

        /// <summary>
        /// Each title-bar menu item identifies itself through its string Tag, and unknown tags do
        /// nothing. The main view model comes from the MainViewManager singleton here, so these
        /// actions do not depend on this window's DataContext.
        /// </summary>
        private void MainMenuItem_Click(object sender, RoutedEventArgs e) {
            MenuItem item = sender as MenuItem;
            if (item != null) {
                string tag = item.Tag as string;
                LogMessager.WriteInfo(" Click MainMenu :" + tag);
                MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                switch (tag) {
                    case "language":
                        LanguageSetWindow langSetWin = new LanguageSetWindow();
                        LanguageSetViewModel langSetVM = new LanguageSetViewModel(langSetWin);
                        // When a device with an iPod object is connected, its serial number
                        // travels in the dialog's Tag; otherwise Tag stays unset.
                        if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null) {
                            langSetWin.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        langSetWin.DataContext = langSetVM;
                        langSetWin.Owner = this;
                        langSetWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        langSetWin.ShowDialog();
                        break;
                    case "sendlog":
                        SendLogToiMobie();
                        break;
                    case "restore":
                        MainViewManager viewManger = MainViewManager.getInstence();
                        // The restore dialog opens only if at least one device is connected; with
                        // zero devices a localized message is shown.
                        int deviceCount = viewManger.CheckConnectionDevices();
                        if (deviceCount > 0) {
                            RestoreMediaViewModel restoreMediaVM = new RestoreMediaViewModel();
                            RestoreMedia restoreMediaView = new RestoreMedia();
                            restoreMediaView.DataContext = restoreMediaVM;
                            restoreMediaView.Owner = this;
                            restoreMediaView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                            restoreMediaView.ShowDialog();
                        }
                        else {
                            string content = LanguageResManager.GetResourceValue("Message_iTunes_nothave_toDevices");
                            ToolsHelperView.OpenConfirmWindow(content, ButtonType.Ok);
                        }
                        break;
                    case "about":
                        Application.Current.Dispatcher.Invoke(
                        new Action(
                            () => {

                                AboutWindow aboutWindow = new AboutWindow();

                                aboutWindow.Owner = this;
                                if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null) {
                                    aboutWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                                }
                                aboutWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                aboutWindow.ShowDialog();
                            }));

                        break;
                    case "home":
                        #region 打开官网
                        string url = "";
                        // An affiliate build may supply its own home URL. An empty result falls
                        // through to the localized default built below.
                        if (AffiliateManage.IsAffiliate) {
                            url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.AboutHomeU);
                        }
                        if (string.IsNullOrEmpty(url)) {
                            string UrlProductName = ToolsHelperView.GetURLProductName();
                            string currLC = LanguageResManager.Culture;
                            string domainCode = "";
                            int productType = ToolsHelper.RegisterInfo.SoftwareInfo.GetProductType();
                            // The site's country suffix is chosen only for product type 0. For
                            // example, product type 0 with culture "ja-JP" gives "jp", while an
                            // unlisted culture or any other product type gives "com". The suffix
                            // and the product name then fill the placeholders of the localized
                            // "Product_Url" template.
                            if (productType == 0) {
                                if (currLC == "en-US") {
                                    domainCode = "com";
                                }
                                else if (currLC == "ja-JP") {
                                    domainCode = "jp";
                                }
                                else if (currLC == "fr-FR") {
                                    domainCode = "fr";
                                }
                                else if (currLC == "de-DE") {
                                    domainCode = "de";
                                }
                                else {
                                    domainCode = "com";
                                }
                            }
                            else {
                                domainCode = "com";
                            }
                            url = string.Format(
                                LanguageResManager.GetResourceValue("Product_Url"), domainCode, UrlProductName);
                        }
                        ToolsHelperView.OpenWebPage(url);
                        #endregion
                        break;
                    case "checkupdate":
                        UpdateViewModel updateVM = new UpdateViewModel();
                        // The update check is started manually on a fresh view model each time the
                        // item is clicked.
                        updateVM.ManualGetSoftwareUpdateInfo();
                        break;
                    case "guide":
                        #region 打开操作指南页
                        // The guide URL uses the affiliate replacement first. Otherwise it is
                        // built from the domain name and the lower-cased product name, and only
                        // when that product name is non-empty; if not, guid stays empty when it is
                        // passed to OpenWebPage.
                        string guid = "";
                        if (AffiliateManage.IsAffiliate) {
                            guid = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.GuideU);
                        }
                        if (string.IsNullOrEmpty(guid)) {
                            string documentName = ToolsHelperView.GetURLProductName();
                            if (!string.IsNullOrEmpty(documentName)) {
                                string domainName = ToolsHelperView.GetURLDomainName();
                                guid = string.Format(
                                LanguageResManager.GetResourceValue("Guid_Url"), domainName, documentName.ToLower());
                            }
                        }
                        ToolsHelperView.OpenWebPage(guid);

                        #endregion
                        break;
                    case "faceBook":
                        #region open faeBook 
                        ToolsHelperView.OpenWebPage(LanguageResManager.GetResourceValue("calriVioFacebook_Url"));
                        #endregion
                        break;
                    case "contactus":
                        #region 打开技术支持页面
                        string contactUrl = "";
                        // The contact page follows the same affiliate-first, localized-fallback
                        // order as the home and guide pages.
                        if (AffiliateManage.IsAffiliate) {
                            contactUrl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.ContactU);
                        }
                        if (string.IsNullOrEmpty(contactUrl)) {
                            contactUrl = LanguageResManager.GetResourceValue("ContactUs_url");
                        }
                        ToolsHelperView.OpenWebPage(contactUrl);

                        #endregion
                        break;
                    case "exit":
                        // Close runs Window_Closing, which shuts the whole application down.
                        this.Close();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Public so other code can open the send-log dialog. The device name is read before the
        /// dispatch, and a null name means no device is selected.
        /// </summary>
        public void SendLogToiMobie() {
            MainWindowViewModel mainVM = this.DataContext as MainWindowViewModel;
            string deviceName = null;
            if (mainVM != null && mainVM.CurrDeviceVM != null) {
                deviceName = mainVM.CurrDeviceVM.DeviceName;
            }
            Application.Current.Dispatcher.Invoke(
            new Action(
                () => {
                    SendLogWindow sendLogWin = new SendLogWindow(deviceName);
                    if (mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null) {
                        sendLogWin.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                    }
                    sendLogWin.Owner = this;
                    sendLogWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    // EnsureHandle creates the dialog's native window before it is shown, so the
                    // view model receives a valid handle at construction instead of a zero handle.
                    IntPtr winHandler = new WindowInteropHelper(sendLogWin).EnsureHandle();
                    SendLogWinViewModel sendLogWinVM = new SendLogWinViewModel(winHandler);
                    sendLogWin.DataContext = sendLogWinVM;
                    sendLogWin.ShowDialog();
                }));
        }

        /// <summary>
        /// Opens the title-bar menu under the menu toggle button, positioned relative to that
        /// button, with a minimum width of 174.
        /// </summary>
        private void MainMenuBtn_click(object sender, RoutedEventArgs e) {
            this.MainMenuBtn.ContextMenu.IsOpen = true;
            this.MenuItems.PlacementTarget = this.MainMenuBtn;
            this.MenuItems.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
            this.MenuItems.MinWidth = 174;
        }
        /// <summary>
        /// Right-clicking the menu button closes the menu instead of opening it, so the menu opens
        /// only on a left click.
        /// </summary>
        private void MainMenuBtnMouseRight_Click(object sender, MouseButtonEventArgs e) {
            this.MainMenuBtn.ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// Unchecks the toggle button whenever the menu closes by any route, keeping its pressed
        /// look in step with the menu.
        /// </summary>
        private void MenuItems_Closed(object sender, RoutedEventArgs e) {
            this.MainMenuBtn.IsChecked = false;
        }

        #endregion

        #region taskbar
        /// <summary>
        /// Takes a percentage and converts it to the 0–1 range that TaskbarItemInfo uses. For
        /// example, 45 becomes 0.45, and 250 would be 2.5 but is clamped to 1; values below 0 are
        /// not clamped. Dispatcher.Invoke lets worker threads call this method. Nothing happens
        /// when the window has no TaskbarItemInfo.
        /// </summary>
        public void SetTaskBarProgressValue(double progressVal) {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                if (this.TaskbarItemInfo != null) {
                    // Leaving an Error, Paused, None or Indeterminate state resets the value to 0
                    // first, so a new run does not briefly show the old fill.
                    if (this.TaskbarItemInfo.ProgressState != TaskbarItemProgressState.Normal) {
                        this.TaskbarItemInfo.ProgressValue = 0;
                        this.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    }
                    double progressValue = (progressVal / 100);
                    if (progressValue > 1) {
                        progressValue = 1;
                    }
                    this.TaskbarItemInfo.ProgressValue = progressValue;
                }
            }));
        }
        /// <summary>
        /// Error and Paused show a full bar so their colour is visible across the whole taskbar
        /// button. None resets the value to 0, so a later Normal state starts empty. Other states
        /// keep the current value.
        /// </summary>
        public void SetTaskBarProgressState(TaskbarItemProgressState progressState) {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                if (this.TaskbarItemInfo != null) {
                    this.TaskbarItemInfo.ProgressState = progressState;
                    if (progressState == TaskbarItemProgressState.Error || progressState == TaskbarItemProgressState.Paused) {
                        this.TaskbarItemInfo.ProgressValue = 1;
                    }
                    else if (progressState == TaskbarItemProgressState.None) {
                        this.TaskbarItemInfo.ProgressValue = 0;
                    }
                }
            }));
        }
        #endregion

        #region keyboard

        /// <summary>
        /// Tracks whether Alt is held between PreviewKeyDown and PreviewKeyUp. Alt combinations
        /// arrive in SystemKey rather than Key, which is why SystemKey is tested.
        /// </summary>
        private bool AltDown = false;
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) {
                AltDown = true;
            }
            else if (e.SystemKey == Key.F4 && AltDown) {
                // Marking Alt+F4 as handled stops the window from closing through that shortcut;
                // the title-bar and menu close paths still work.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Key-up handling for search and Backspace navigation. Only the first matching branch of
        /// the else-if chain runs. Enter in the focused search box runs a search. Delete or
        /// Backspace in the focused search box rerun the search only when the box is empty, and
        /// this branch is taken whenever the box is focused, so those keys never reach the
        /// navigation branches. Otherwise Backspace goes back to device management when the view
        /// model's IsFocus flag is set, or steps back in the system view when it is not.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e) {
            // The handler assumes the main view model is the DataContext; deviceVM stays null when
            // no device page is current.
            MainWindowViewModel mainVM = this.DataContext as MainWindowViewModel;
            DeviceManageViewModel deviceVM = null;
            if (mainVM.CurrDeviceVM != null) {
                deviceVM = mainVM.CurrDeviceVM;
            }
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) {
                AltDown = false;
            }
            else if (e.Key == Key.Enter) {
                if (txtSearch.IsFocused) {
                    // The clear button is shown on Enter, and SearchData hides it again if the
                    // query turns out empty. SelectAll lets the next keystroke replace the whole
                    // query.
                    csBtn.Visibility = Visibility.Visible;
                    this.txtSearch.SelectAll();
                    SearchData();
                }
            }
            else if ((e.Key == Key.Delete || e.Key == Key.Back) && txtSearch.IsFocused) {
                if (string.IsNullOrEmpty(txtSearch.Text)) {
                    this.SearchData();
                }
            }
            else if (e.Key == Key.Back && mainVM.IsFocus) {
                if (deviceVM != null) {
                    deviceVM.LeafContentView_BackToManagementEvent();
                }
            }
            else if (deviceVM != null &&
                deviceVM.CurrentVM is SystemViewModel && !mainVM.IsFocus && e.Key == Key.Back) {
                SystemViewModel systemVM = deviceVM.CurrentVM as SystemViewModel;
                systemVM.Backward();
            }
            // Runs after the else-if chain, so a Backspace that the chain did not handle (IsFocus
            // false) can also step back in the backup explorer when that explorer is displayed.
            if (deviceVM != null && deviceVM.CurrentVM != null) {
                BackupViewModel backVM = deviceVM.CurrentVM as BackupViewModel;
                if (backVM != null && backVM.DisplayViewModel is ExplorerViewModel &&
                    !mainVM.IsFocus && e.Key == Key.Back) {
                    ExplorerViewModel explorerVM = backVM.DisplayViewModel as ExplorerViewModel;
                    explorerVM.Backward();
                }
            }

        }
        /// <summary>
        /// Clearing the text and searching again hands an empty query to the current view and hides
        /// this button.
        /// </summary>
        private void csBtn_Click(object sender, RoutedEventArgs e) {
            this.txtSearch.Text = "";
            SearchData();
        }
        #endregion

        #region 注册

        /// <summary>
        /// Opening the register window from the button sets IsCloseTimeCount first, unlike the
        /// automatic startup path in OnAnimationTick.
        /// </summary>
        private void RegisterBtn_Click(object sender, RoutedEventArgs e) {
            var validTool = ProgramValidTools.getInstance();
            validTool.IsCloseTimeCount = true;
            validTool.OpenRegisterWindow(TransferUI.Utilities.TimingEnum.Startup, false, false);
        }

        #endregion

        #region Install Driver

        /// <summary>
        /// Keeps the delegate passed to AddHook, so UnRegisterHook can remove the same instance and
        /// a null value shows that no hook was ever registered.
        /// </summary>
        HwndSourceHook _hwndSourcehook;
        /// <summary>
        /// 注册hook
        /// </summary>
        public void RegisterHook() {
            // PresentationSource.FromVisual needs the window's native source to exist, so this
            // must be called after the window has been shown.
            _hwndSourcehook = new HwndSourceHook(WndProc);
            (PresentationSource.FromVisual(this) as HwndSource).AddHook(_hwndSourcehook);
        }
        /// <summary>
        /// hook事件
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // Only WM_COPYDATA messages are examined. The sender's data block is copied into
            // CopyDataStruct, and its string selects the action. Each of the three recognized
            // strings removes the hook, so later copies are ignored. An "install_success" message
            // also tells the connection view model about the installation and then closes this
            // window, which ends the application through Window_Closing. Unrecognized strings
            // leave the hook in place.
            if (msg == WM_COPYDATA) {
                try {
                    MainWindowViewModel mainVM = this.DataContext as MainWindowViewModel;
                    MainWindow.CopyDataStruct cds = (MainWindow.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(MainWindow.CopyDataStruct));
                    if (_hwndSourcehook != null) {
                        switch (cds.lpData) {
                            case "OpenFailed":
                                UnRegisterHook();
                                break;
                            case "install_success":
                                UnRegisterHook();
                                if (mainVM != null && mainVM.ConnectVM != null) {
                                    ConnectionViewModel conVM = mainVM.ConnectVM;
                                    conVM.InstallDriverSuccess();
                                }
                                this.Close();
                                break;
                            case "install_failed":
                                UnRegisterHook();
                                break;
                        }
                    }
                }
                catch (Exception ex) {
                    // A malformed data block or a failing follow-up action is logged with its
                    // stack trace instead of escaping into the window's message loop.
                    LogMessager.Write(
                        string.Format("StackTrace:{0}---Message:{1}",
                        ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return hwnd;
        }

        /// <summary>
        /// 注销hook
        /// </summary>
        private void UnRegisterHook() {
            (PresentationSource.FromVisual(this) as HwndSource).RemoveHook(_hwndSourcehook);
        }

        #endregion
    }
}
