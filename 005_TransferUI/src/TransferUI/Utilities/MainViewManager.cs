/*
 * Holds process-wide UI state behind a single lazily created instance: status flags for loading,
 * damaged data, service errors, passcode restarts and reinstalls, plus references to the main
 * window, its view model, the splash window and a native window handle. The flags and references
 * are plain fields that raise no change notification. Device lookups go through the main view
 * model's DeviceVmDict, whose values are views whose DataContext is read on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CalrivioPodLib;
using ToolsHelper.SysLog;

namespace TransferUI.Utilities
{
    public class MainViewManager
    {
        private static MainViewManager _instence = null;
        public Boolean IsClonning { get; set; }
        public Boolean IsMerging { get; set; }
        public DowniTunesType iTunesType { get; set; }
        private string _inputPassCodeSerialNumber = "";
        private string _loadedMsg = "";
        private Boolean _isLoadediTunes = false;
        private Boolean _isItlDamage = false;
        private Boolean _isCDBDamage = false;
        private Boolean _isServiceError = false;
        private Boolean _isRestartPassCode = false;
        private Boolean _isLoadedError = false;
        private Boolean _isCreateXMLError = false;
        private Boolean _reInstall = false;
        private Boolean _reInstaliTunes = false;
        private View.MainWindow _mainWindowObject;
        private ViewModel.MainWindowViewModel _mainWindowVM;
        private View.SplashWindow _splashWindow;

        #region 成员
        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static MainViewManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new MainViewManager();
                return _instence;
            }

            return _instence;
        }
        /// <summary>
        /// 添加Window对象指针
        /// </summary>
        public IntPtr WindowHandle = IntPtr.Zero;


        public Boolean IsLoadediTunes
        {
            get { return _isLoadediTunes; }
            set { _isLoadediTunes = value; }
        }

        public Boolean IsItlDamage
        {

            get { return _isItlDamage; }
            set { _isItlDamage = value; }
        }

        public Boolean IsCDBDamage
        {

            get { return _isCDBDamage; }
            set { _isCDBDamage = value; }
        }
        public Boolean IsServiceError
        {
            get { return _isServiceError; }
            set { _isServiceError = value; }
        }
        public Boolean IsRestartPassCode
        {
            get { return _isRestartPassCode; }
            set { _isRestartPassCode = value; }
        }

        public string InputPassCodeSerialNumber
        {
            get { return _inputPassCodeSerialNumber; }
            set { _inputPassCodeSerialNumber = value; }
        }

        public string LoadedMsg
        {
            get { return _loadedMsg; }
            set { _loadedMsg = value; }
        }
        public Boolean IsLoadedError
        {

            get { return _isLoadedError; }
            set { _isLoadedError = value; }
        }

        public Boolean IsCreateXMLError
        {

            get { return _isCreateXMLError; }
            set { _isCreateXMLError = value; }
        }

        public Boolean ReInstall
        {
            get { return _reInstall; }
            set { _reInstall = value; }
        }
        public Boolean ReInstaliTunes
        {
            get { return _reInstaliTunes; }
            set { _reInstaliTunes = value; }
        }
        public View.MainWindow MainWindowObject
        {
            get { return _mainWindowObject; }
            set { _mainWindowObject = value; }
        }

        public ViewModel.MainWindowViewModel MainWindowVM
        {
            get { return _mainWindowVM; }
            set { _mainWindowVM = value; }
        }

        public View.SplashWindow SplashWindow
        {
            get { return _splashWindow; }
            set { _splashWindow = value; }
        }
        #endregion

        /// <summary>
        /// Returns 0 until MainWindowVM has been set, even when devices are attached; otherwise it
        /// returns the number of devices CIPodManager reports, or 0 when that list is null or
        /// empty.
        /// </summary>
        public int CheckConnectionDevices()
        {
            int connectedCount = 0;

            if (this.MainWindowVM != null)
            {

                List<IPod> ipodList = CalrivioPodLib.CPod.CIPodManager.getInstence().GetAllCIPod();
                if (ipodList != null && ipodList.Count > 0)
                {
                    return ipodList.Count;
                }
                else return 0;
            }

            return connectedCount;
        }

        /// <summary>
        /// Finds a device panel's view model, first by serial number and then, for non-iOS devices
        /// only, by drive letter, reading MainWindowVM from the shared instance rather than from
        /// this one. It logs a numbered message and returns null when DeviceVmDict is null or the
        /// serial is empty (1), when an iOS device has no entry for its serial (2), or when neither
        /// key matches (3); an empty serial never reaches the drive-letter lookup.
        /// </summary>
        public ViewModel.ControlViewModel.DeviceManageViewModel GetDeviceViewModel(IPod ipod)
        {

            MainViewManager mainViewManager = MainViewManager.getInstence();
            ViewModel.MainWindowViewModel mainViewVM = mainViewManager.MainWindowVM;
            string dictKey = ipod.DeviceInfo.SerialNumber;


            if (mainViewVM.DeviceVmDict != null && !string.IsNullOrEmpty(dictKey))
            {
                if (mainViewVM.DeviceVmDict.ContainsKey(dictKey))
                {
                    ViewModel.ControlViewModel.DeviceManageViewModel deviceViewVM = null;
                    // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so
                    // deviceViewVM is assigned before the return below, and the view, a
                    // dispatcher-bound object, is touched only on the thread that owns it.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        View.ViewControl.DeviceManageView deviceView = mainViewVM.DeviceVmDict[dictKey] as View.ViewControl.DeviceManageView;
                        deviceViewVM = deviceView.DataContext as ViewModel.ControlViewModel.DeviceManageViewModel;
                    }));
                    return deviceViewVM;
                }
                else if (!ipod.DeviceInfo.IsIosDevice)
                {
                    string deviceLetter = ipod.FileSystem.DriveLetter;
                    if (mainViewVM.DeviceVmDict.ContainsKey(deviceLetter))
                    {
                        ViewModel.ControlViewModel.DeviceManageViewModel deviceViewVM = null;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            View.ViewControl.DeviceManageView deviceView = mainViewVM.DeviceVmDict[deviceLetter] as View.ViewControl.DeviceManageView;
                            deviceViewVM = deviceView.DataContext as ViewModel.ControlViewModel.DeviceManageViewModel;

                        }));
                        return deviceViewVM;
                    }
                    else
                    {
                        LogMessager.WriteInfo("Found Not DeviceViewModel - 3 ");
                        return null;
                    }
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
        /// Returns the current device's TimeZoneOffsetFromUTC unchanged, or 0 when there is no main
        /// view model, no current device view model or no device, so a zero result does not by
        /// itself show that a device is present.
        /// </summary>
        public long GetDeviceTimeOffset()
        {
            if (this.MainWindowVM != null && this.MainWindowVM.CurrDeviceVM != null)
            {
                IPod device = this.MainWindowVM.CurrDeviceVM.iPod;
                if (device != null)
                {
                    return device.DeviceInfo.TimeZoneOffsetFromUTC;
                }
                else
                    return 0;
            }
            else
                return 0;
        }

    }
}
