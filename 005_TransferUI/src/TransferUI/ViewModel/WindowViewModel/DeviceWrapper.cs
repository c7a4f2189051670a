/*
 * Data context for a send-log window: it holds the IPod, whether the mail includes device
 * information, and a localized line naming the device.
 */
using System.Windows;

using CalrivioPodLib;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// description: TransferDataWindow.Xaml 中的DataContext
    /// </summary>
    public class DeviceWrapper : ViewModelBase
    {
        private IPod _ipod;
        /// <summary>
        /// iPC版本ipod
        /// </summary>
        public IPod Ipod
        {
            get { return _ipod; }
            // Replacing the device does not recompute DeviceNameInfo and raises no notification.
            set { _ipod = value; }
        }

        public DeviceWrapper(IPod ipod)
        {
            this._ipod = ipod;
            // The resource is used as a format string whose {0} gets the device name. The text is
            // built once here. A null ipod throws.
            this._deviceNameInfo = string.Format(LanguageResManager.GetResourceValue("SendLogWindow_id_6"), ipod.DeviceInfo.DeviceName);
        }

        private bool _isSendDeviceInfo;
        /// <summary>
        /// 邮件是否附带设备信息
        /// </summary>
        public bool IsSendDeviceInfo
        {
            get
            {
                return _isSendDeviceInfo;
            }
            set
            {
                _isSendDeviceInfo = value;
                OnPropertyChanged("IsSendDeviceInfo");
            }
        }

        private string _deviceNameInfo;
        public string DeviceNameInfo
        {
            get
            {
                return _deviceNameInfo;
            }
            set
            {
                _deviceNameInfo = value;
                OnPropertyChanged("DeviceNameInfo");
            }
        }

    }
}
