/*
 * Hosts the driver-install window: it reads a sender window handle and a product file name from
 * the command line, can make sure the mobile device service is running, and reports the outcome
 * when it closes. VerifyiTunesMobileDeviceService first tries the service controller and falls
 * back to launching the service executable found through the registry. It then polls once a
 * second, and a poll that finds the service running closes the window. Closing clears the cache
 * folders and sends install_success or install_failed by WM_COPYDATA to the sender handle. When
 * InstallOk is true it also ends running copies of the product and starts it again from the
 * startup folder, then kills its own process.
 */
using DriverInstall.Utilities;
using DriverInstall.ViewModel;
using ToolsHelper.Tool;
using System;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Threading;
using System.Management;
using System.Diagnostics;
using System.Windows.Forms;

namespace DriverInstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 发送该消息的窗口的句柄
        /// </summary>
        private long SenderWindowIntper;
        /// <summary>
        /// Read only while the window closes; true selects the install_success message and allows
        /// the product to be relaunched.
        /// </summary>
        public bool InstallOk = false;
        /// <summary>
        /// Number of service poll ticks since the timer started; it is reset to 0 before each new
        /// timer, and at 10 the polling gives up.
        /// </summary>
        private int _timerNumber;
        /// <summary>
        /// Set to true when a poll finds the service running and to false when polling gives up.
        /// </summary>
        private bool _isStartService = false;
        private string _productName="";
        /// <summary>
        /// Full path of the product to relaunch; it stays empty unless both the startup folder and
        /// the product name are non-empty.
        /// </summary>
        private string _startAppPath="";
        /// <summary>
        /// Service name used both for the existence check, where it is matched case-insensitively,
        /// and for the status polls.
        /// </summary>
        string _serviceName = "Apple Mobile Device";
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="args"></param>
        public MainWindow(string[] args)
        {
            InitializeComponent();

            // The first argument is the sender's window handle and the last is the product file
            // name, so a single argument supplies both; e.g. args {"12345"} gives handle 12345 and
            // product name "12345". A first argument that is not a valid Int64 makes Int64.Parse
            // throw from the constructor.
            if (args != null && args.Count()>0)
            {
                SenderWindowIntper = Int64.Parse(args.First());
                _productName = args.Last();

                string startUpPath = GetStartupPath();
                if (!string.IsNullOrEmpty(startUpPath) && !string.IsNullOrEmpty(_productName))
                {
                    _startAppPath = Path.Combine(startUpPath, _productName);
                }
            }
        }

        /// <summary>
        /// Tries the WinForms startup path first and falls back to the app domain base directory
        /// when that is empty or throws; if both fail it returns an empty string, which leaves
        /// _startAppPath unset.
        /// </summary>
        private string GetStartupPath()
        {
            string startupPath = "";

            try
            {
                startupPath = System.Windows.Forms.Application.StartupPath;

            }
            catch (Exception)
            {

            }

            if (string.IsNullOrEmpty(startupPath))
            {
                try
                {
                    startupPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {

                }
            }

            return startupPath;
        }

        #region 按钮事件
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The ad click is forwarded to the view model; if the DataContext is not a
            // MainWindowViewModel, the click does nothing.
            MainWindowViewModel mainWindowViewModel = this.DataContext as MainWindowViewModel;
            if (mainWindowViewModel != null)
            {
                mainWindowViewModel.AdClick();
            }
        }

        #endregion

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            // Slides the image from 155 units left of the bar to the bar's right edge over four
            // seconds, repeating forever; the end point is read from ActualWidth at load time, so
            // a later resize of the bar does not move it.
            ThicknessAnimation _animation = new ThicknessAnimation();
            _animation.From = new Thickness(-155, 0, 0, 0);
            _animation.To = new Thickness(progressBar.ActualWidth, 0, 0, 0);
            _animation.Duration = TimeSpan.FromSeconds(4);
            _animation.RepeatBehavior = RepeatBehavior.Forever;
            gifimage.BeginAnimation(Image.MarginProperty, _animation);
        }

        private void Image_Loaded2(object sender, RoutedEventArgs e)
        {
            // Same sweep as Image_Loaded, driven by the download bar's width and applied to the
            // second image.
            ThicknessAnimation _animation = new ThicknessAnimation();
            _animation.From = new Thickness(-155, 0, 0, 0);
            _animation.To = new Thickness(ProgressDownload.ActualWidth, 0, 0, 0);
            _animation.Duration = TimeSpan.FromSeconds(4);
            _animation.RepeatBehavior = RepeatBehavior.Forever;
            gifimage2.BeginAnimation(Image.MarginProperty, _animation);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
           
            // A zero margin in the normal state is reset to 10, which leaves room around the panel
            // for the drop shadow.
            if (this.WindowState == WindowState.Normal && MainPanel.Margin==new Thickness(0))
            {
                this.MainPanel.Margin = new Thickness(10);
            }
            // A new effect object is built on every activation, and an active window gets the
            // stronger shadow.
            this.MainPanel.Effect = CreateDropShadowEffect(true);
         
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Normal && MainPanel.Margin == new Thickness(0))
            {
                this.MainPanel.Margin = new Thickness(10);
            }
            this.MainPanel.Effect = CreateDropShadowEffect(false);
        }
        /// <summary>
        /// Returns a black, centred (zero-depth) shadow: blur 8 and opacity 0.8 when active, 6 and
        /// 0.6 when inactive.
        /// </summary>
        private System.Windows.Media.Effects.DropShadowEffect CreateDropShadowEffect(bool isActivated)
        {
            System.Windows.Media.Effects.DropShadowEffect dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadowEffect.Color = Colors.Black;
            if (isActivated)
            {
                dropShadowEffect.BlurRadius = 8;
                dropShadowEffect.Opacity = 0.8;
            }
            else
            {
                dropShadowEffect.BlurRadius = 6;
                dropShadowEffect.Opacity = 0.6;
            }
            dropShadowEffect.ShadowDepth = 0;
            return dropShadowEffect;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The five cache folders share one try block, so an exception from any one of them
                // skips the folders after it.
                CommonTools.ClearDirectoryContent(CommonTools.GetAdPictrueCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetDecompressCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetiMobieXMLCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetLibResourceCachePath(), true);
                CommonTools.ClearDirectoryContent(CommonTools.GetDownloadFileCachePath(), true);
            }
            catch
            {
            }

            // The sender window receives this outcome string, and it is compared again below to
            // decide whether to relaunch the product.
            string strMsg = "install_failed";
            if (InstallOk)
            {
                strMsg = "install_success";
            }
            try
            {
                // The handle parsed from the command line is used directly when it is non-zero;
                // any failure is swallowed so closing continues.
                ContactWithSender.SendMessage("", SenderWindowIntper, strMsg);
                
            }
            catch { }

            Process currentProcess = Process.GetCurrentProcess();
            if (currentProcess != null)
            {
                //驱动安装成功之后,启动程序
                if (!string.IsNullOrEmpty(_productName) && strMsg == "install_success" && !string.IsNullOrEmpty(_startAppPath))
                {
                    // Running instances of the product are ended before a new one is started from
                    // the startup folder.
                    CleanParentRestartAppProcess();
                    if (!string.IsNullOrEmpty(_startAppPath))
                    {
                        Process.Start(_startAppPath);
                    }

                }

                // The process ends itself here whatever the outcome.
                currentProcess.Kill();
            }
        }

        /// <summary>
        /// 关闭正在运行的程序
        /// </summary>
        private void CleanParentRestartAppProcess()
        {
            bool IsAppRunning = false;
            //创建WMI查询语句
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("Select * From Win32_Process Where Name=");
            // Backslashes and double quotes in the product name are escaped for the WQL string
            // literal, e.g. a"b.exe becomes "a\"b.exe" in the query.
            strSQL.Append(string.Format("\"{0}\"", _productName.Replace("\\", "\\\\").Replace("\"", "\\\"")));

            // The query matches processes by their exact image name, such as App.exe.
            String strQuery = strSQL.ToString();
            using (ManagementObjectSearcher oManagementObjectSearcher = new ManagementObjectSearcher(strQuery))
            {
                using (ManagementObjectCollection oCollection = oManagementObjectSearcher.Get())
                {
                    //查询结果不为空能进入if语句
                    if (oCollection != null && oCollection.Count != 0)
                    {
                        IsAppRunning = true;
                    }
                    else
                    {
                        IsAppRunning = false;
                    }
                }
            }

            // Any WMI match leads to KillParentProcess, which looks processes up by the name
            // without its extension, e.g. App rather than App.exe.
            if (IsAppRunning)
            {
                KillParentProcess();
            }
        }

        private void KillParentProcess()
        {
            try
            {
                // An exception while killing one process ends the loop, so the processes after it
                // are left running.
                Process[] processRunning = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_productName));
                if (processRunning != null && processRunning.Length > 0)
                {
                    foreach (Process el in processRunning)
                    {
                        el.Kill();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An installed service is started through the service controller, and the registry
        /// executable is the fallback when that fails; if no such service exists, only the
        /// executable route is tried. Success means the service was already running or pending, or
        /// a start was issued, so the timer then waits for Running.
        /// </summary>
        public void VerifyiTunesMobileDeviceService()
        {
            bool check = false;
            if (IsServiceIsExisted(_serviceName))
            {
                check = StartService(_serviceName);
                if (!check)
                {
                    check = StartDeviceMobilServicePath();
                }
            }
            else
            {
                check = StartDeviceMobilServicePath();
            }

            if (check)
            {
                _timerNumber = 0;
                // Each call creates its own timer, and the tick handler stops whichever timer
                // raised it.
                DispatcherTimer timer_service = new DispatcherTimer();
                timer_service.Tick += new EventHandler(ServiceTimerOnTick);
                timer_service.Interval = TimeSpan.FromSeconds(1);
                timer_service.Start();
            }
            else
            {
                // When neither route worked, the user is shown the Msg_Restore_PC message instead.
                OpenMessageWindow();
            }
        }

        private void OpenMessageWindow()
        {
            // Invoking on the application dispatcher lets this be called from any thread;
            // ShowDialog blocks until the message window is closed.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageWindow mw = new MessageWindow();
                mw.WindowText.Text = LanguageResManager.GetResourceValue("Msg_Restore_PC");
                mw.ShowDialog();
                return;
            }));
        }

        private void ServiceTimerOnTick(object sender, EventArgs e)
        {
            // Ticks with the count from 0 to 9 poll the service; the eleventh tick, at 10, stops
            // the timer and shows the message, so the wait is about ten seconds.
            if (_timerNumber == 10)
            {
                _isStartService = false;
                DispatcherTimer timer = sender as DispatcherTimer;
                timer.Stop();
                OpenMessageWindow();
                return;
            }

            using (System.ServiceProcess.ServiceController _serviceController = new System.ServiceProcess.ServiceController(_serviceName))
            if (_serviceController != null)
            {
                try
                {
                    // Refresh reloads the status so that each tick sees the current state rather
                    // than a cached one.
                    _serviceController.Refresh();
                    if (_serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        _isStartService = true;
                        DispatcherTimer timer = sender as DispatcherTimer;
                        timer.Stop();
                        // Closing the window runs Window_Closing, which reports the result and
                        // ends the process.
                        this.Close();
                    }
                }
                catch (Exception)
                {

                }
            }

            // The count also advances on ticks where the status check throws.
            _timerNumber++;
        }

        /// <summary>
        /// 检测服务是否存在
        /// </summary>
        /// <param name="NameService"></param>
        /// <returns></returns>
        private bool IsServiceIsExisted(string NameService)
        {
            bool isserviceExsit = false;

            // Scans every installed service and compares names in lower case, stopping at the
            // first match; an empty list yields false.
            System.ServiceProcess.ServiceController[] servicesController = System.ServiceProcess.ServiceController.GetServices();
            if (servicesController != null && servicesController.Count() > 0)
            {
                foreach (System.ServiceProcess.ServiceController el in servicesController)
                {
                    if (!string.IsNullOrEmpty(el.ServiceName) && el.ServiceName.ToLower() == NameService.ToLower())
                    {
                        isserviceExsit = true;
                        break;
                    }
                }
            }

            return isserviceExsit;
        }

        /// <summary>
        /// 检测服务是否启动
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool IsServiceStart(string serviceName)
        {
            // Any status other than Stopped, including Paused and the pending states, counts as
            // started; an error reading the status, such as for a missing service, yields false.
            System.ServiceProcess.ServiceController _serviceController = new System.ServiceProcess.ServiceController(serviceName);
            bool isStart = false;
            try
            {
                if (!_serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped))
                {
                    isStart = true;
                }
            }
            catch (Exception)
            {
                isStart = false;
            }

            return isStart;
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        private bool StartService(string serviceName)
        {
            bool check = false;
            try
            {
                System.ServiceProcess.ServiceController _serviceController = new
                                                      System.ServiceProcess.ServiceController(serviceName);
                // Running and StartPending count as success without a call to Start, and any other
                // state issues Start, which returns without waiting for Running. A missing service
                // or a refused start throws and yields false.
                if (_serviceController != null && _serviceController.Status != System.ServiceProcess.ServiceControllerStatus.Running
                    && _serviceController.Status != System.ServiceProcess.ServiceControllerStatus.StartPending)
                {
                    _serviceController.Start();
                    check = true;
                }
                else
                {
                    check = true;
                }
            }
            catch (Exception)
            {
                check = false;
            }

            return check;
        }

        /// <summary>
        /// 从电脑注册表中读出AppleMobileService所在目录并启动
        /// </summary>
        /// <returns></returns>
        private bool StartDeviceMobilServicePath()
        {
            bool check = false;
            try
            {
                // The registry value holds the path of AirTrafficHost.dll, and the service
                // executable is looked for in the same folder.
                string airTrafficDllPath = ReadRegisterLocalMachineValue(@"SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "AirTrafficHostDLL");
                if (!string.IsNullOrEmpty(airTrafficDllPath) && File.Exists(airTrafficDllPath))
                {
                    // Only the file name part is swapped, e.g. C:\X\AirTrafficHost.dll becomes
                    // C:\X\AppleMobileDeviceService.exe.
                    string mobileServicePath = airTrafficDllPath.Replace("AirTrafficHost.dll", "AppleMobileDeviceService.exe");
                    if (File.Exists(mobileServicePath))
                    {
                        // The executable is launched as an ordinary process rather than through
                        // the service controller, and check becomes true as soon as it starts.
                        Process.Start(mobileServicePath);
                        check = true;
                    }
                }
            }
            catch (Exception)
            {
                check = false;
            }

            return check;
        }

        private string ReadRegisterLocalMachineValue(string RegisterPath, string KeyName)
        {
            string keyValueStr = "";
            // Returns an empty string when the subkey or value is missing or the value is null;
            // otherwise it returns the value's ToString text.
            Register register = new Register(RegisterPath, RegDomain.LocalMachine);
            if (register.IsSubKeyExist() && register.IsRegeditKeyExist(KeyName))
            {
                object keyValue = register.ReadRegeditKey(KeyName);
                keyValueStr = keyValue == null ? "" : keyValue.ToString();
            }

            return keyValueStr;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}

namespace DriverInstall.Utilities
{
    /// <summary>
    /// 与Sender Window通信的类
    /// </summary>
    public static class ContactWithSender
    {
        /// <summary>
        /// Message id for WM_COPYDATA, which passes a block of data to a window in another process.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        //应用程序之间传递的数据结构
        public struct CopyDataStruct
        {
            /// <summary>
            /// dwData is left zero, so the receiver gets only the string.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string lpData;
        }

        public static void SendMessage(string windowName, long intper, string strMsg)
        {
            //接收的窗口句柄
            IntPtr intPtr = IntPtr.Zero;
            // A zero handle means none was given, so the window is found by its title; any other
            // number is used as the handle as it is.
            if (intper == 0)
            {
                intPtr = FindWindow(null, windowName);
            }
            else
            {
                intPtr = new IntPtr(intper);
            }

            // Nothing is sent when no target window is found.
            if (intPtr != IntPtr.Zero)
            {
                CopyDataStruct cdata;
                cdata.dwData = System.IntPtr.Zero;
                cdata.lpData = strMsg;
                // cbData is the Encoding.Default byte count plus one for the terminating null that
                // LPStr marshalling adds, e.g. "install_success" is 15 bytes, so 16.
                cdata.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;
                // SendMessage is synchronous, so it returns only after the receiving window has
                // handled WM_COPYDATA, and the marshalled string only has to live for this call.
                SendMessage(intPtr, WM_COPYDATA, 0, ref cdata);
            }
        }


    }
}
