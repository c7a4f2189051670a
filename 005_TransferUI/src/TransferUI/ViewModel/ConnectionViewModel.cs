using System.Windows;
using ToolsHelper.SysLog;
using TransferUI.Utilities;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// The connection tab: what the page tells the user while no device is shown (connect a device,
    /// connecting to a device, loading its data) and whether the loading animation runs.
    /// </summary>
    public class ConnectionViewModel : ViewModelBase
    {
        private string _connectMessage = "";
        private Visibility _loadingDataAnimationVisiable = Visibility.Collapsed;

        public ConnectionViewModel()
        {
            SetConnDefaultMessage();
        }

        public string ConnectMessage
        {
            get { return _connectMessage; }
            set
            {
                _connectMessage = value;
                OnPropertyChanged("ConnectMessage");
            }
        }

        public Visibility LoadingDataAnimationVisiable
        {
            get { return _loadingDataAnimationVisiable; }
            set
            {
                _loadingDataAnimationVisiable = value;
                OnPropertyChanged("LoadingDataAnimationVisiable");
            }
        }

        /// <summary>
        /// Shows the given text, e.g. the name of the device being connected or the loading notice.
        /// </summary>
        public void SetMessageToConnView(string message)
        {
            ConnectMessage = message;
        }

        /// <summary>
        /// The text asking for a device, in the current language.
        /// </summary>
        public void SetConnDefaultMessage()
        {
            ConnectMessage = LanguageResManager.GetResourceValue("NoConnect_ConnTips");
        }

        /// <summary>
        /// The last device has gone: stop the animation and ask for a device again.
        /// </summary>
        public void DisconnectionMessage()
        {
            LoadingDataAnimationVisiable = Visibility.Collapsed;
            SetConnDefaultMessage();
        }

        /// <summary>
        /// The driver installer reported success; the program closes so that it is started again
        /// with the driver.
        /// </summary>
        public void InstallDriverSuccess()
        {
            LogMessager.WriteInfo("Install driver success.");
            ConnectMessage = LanguageResManager.GetResourceValue("Connection_DriverInstalled");
        }
    }
}
