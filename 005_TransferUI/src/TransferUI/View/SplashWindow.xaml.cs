using System;
using System.Windows;
using System.Windows.Interop;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View
{
    /// <summary>
    /// The start window: shown by App while the program sets itself up. Once on screen it reads
    /// the edition, builds the main window and its view model, starts listening for devices, shows
    /// the main window and closes.
    /// </summary>
    public partial class SplashWindow : Window
    {
        private bool _isStarted = false;

        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (_isStarted)
            {
                return;
            }
            _isStarted = true;

            SoftwareInfo.getInstence();
            this.txtProductName.Text = ToolsHelperView.GetProductName();
            this.txtMsg.Text = LanguageResManager.GetResourceValue("MSG_Loading");

            MainWindowViewModel mainVM = new MainWindowViewModel();
            mainVM.ConnectNoticeEvent += new MainWindowViewModel.ConnectNoticeHandler(MainVM_ConnectNoticeEvent);
            mainVM.ConnectCompleteEvent += new MainWindowViewModel.ConnectCompleteHandler(MainVM_ConnectCompleteEvent);
            mainVM.ConnectErrorEvent += new MainWindowViewModel.ConnectErrorHandler(MainVM_ConnectErrorEvent);

            MainWindow mainWindow = new MainWindow();
            mainWindow.DataContext = mainVM;

            MainViewManager viewManager = MainViewManager.getInstence();
            viewManager.MainWindowObject = mainWindow;
            viewManager.MainWindowVM = mainVM;
            viewManager.SplashWindow = this;

            IntPtr mainWindowHandle = new WindowInteropHelper(mainWindow).EnsureHandle();
            bool isListening = mainVM.RegisterDeviceMonitor(mainWindowHandle);
            LogMessager.WriteInfo("Register device monitor:" + isListening);
            mainWindow.RegisterHook();

            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
            this.Close();
        }

        /// <summary>
        /// A device is being connected: say which, while this window is still up.
        /// </summary>
        private void MainVM_ConnectNoticeEvent(string deviceName)
        {
            SetMessage(deviceName);
        }

        /// <summary>
        /// The device's page is up: the notice is done.
        /// </summary>
        private void MainVM_ConnectCompleteEvent()
        {
            LogMessager.WriteInfo("Device connect complete.");
            SetMessage("");
        }

        /// <summary>
        /// The device could not be read: ask for a device again.
        /// </summary>
        private void MainVM_ConnectErrorEvent()
        {
            LogMessager.WriteInfo("Device connect error.");
            SetMessage(LanguageResManager.GetResourceValue("NoConnect_ConnTips"));
        }

        private void SetMessage(string message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.IsLoaded)
                {
                    this.txtMsg.Text = message;
                }
            }));
        }
    }
}
