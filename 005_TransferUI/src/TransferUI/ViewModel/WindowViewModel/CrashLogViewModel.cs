/*
 * Builds a crash-log browser for a connected device. The constructor opens a crash-log connection
 * handle on the device object and, when the handle is non-zero, creates a file-system view model
 * bound to that handle and makes it the data context of a new control. InitRootFolder then loads
 * the root folder through the same handle, and CloseCrashLogConnection releases it.
 */
using System;
using CalrivioPodLib;
using TransferUI.Model;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.View.ViewControl;
using System.Windows.Forms;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class CrashLogViewModel : ViewModelBase
    {
        IPod _ipod;
        MenuItemModel _menuItem;
        /// <summary>
        /// Zero means no connection was opened, and every later use checks for it.
        /// </summary>
        IntPtr _connectCrashLogPtr = IntPtr.Zero;
        SystemControl _fileSystemControl;
        public SystemControl FileSystemControl
        {
            get { return _fileSystemControl; }
            set 
            { 
                _fileSystemControl = value;
                OnPropertyChanged("FileSystemControl");
            }
        }
        SystemViewModel _fileSystemViewModel;

        public SystemViewModel FileSystemViewModel
        {
            get { return _fileSystemViewModel; }
            set 
            { 
                _fileSystemViewModel = value;
                OnPropertyChanged("FileSystemViewModel");
            }
        }

        public CrashLogViewModel(IPod pod,MenuItemModel menuItem)
        {
            _ipod = pod;
            _menuItem = menuItem;
            FileSystemControl = new SystemControl();
            // Without a device object no connection is opened, so FileSystemViewModel stays null
            // and the control gets no data context.
            if (_ipod.iPhoneObject != null)
            {
                _connectCrashLogPtr = _ipod.iPhoneObject.OpenCrashLogConnect();
                if (_connectCrashLogPtr != IntPtr.Zero)
                {
                    FileSystemViewModel = new SystemViewModel(pod, menuItem,pod.IsJailbreaked,true,_connectCrashLogPtr);
                    FileSystemControl.DataContext = FileSystemViewModel;
                }
            }
        }

        public void InitRootFolder()
        {
            // Does nothing when the constructor could not open a connection.
            if (_fileSystemViewModel != null)
                _fileSystemViewModel.InitCrashLogRootFolder(_connectCrashLogPtr);
        }

        internal void CloseCrashLogConnection()
        {
            // Closes only a handle that was actually opened on an existing device object.
            if (_connectCrashLogPtr != IntPtr.Zero && _ipod != null && _ipod.iPhoneObject != null)
            {
                _ipod.iPhoneObject.CloseCrashLogConnect(_connectCrashLogPtr);
            }
        }
    }
}
