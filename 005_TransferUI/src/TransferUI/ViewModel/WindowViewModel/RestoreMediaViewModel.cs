/*
 * Drives a two-step WPF restore dialog: first it lists the connected devices, then it lists the
 * backup folders found on the chosen device and restores the one the user picks. Both lists are
 * filled on background threads, and each item is added through the application dispatcher so the
 * bound ObservableCollections change on the UI thread. The six Visibility properties switch the
 * dialog between the device step and the backup step: Next moves forward, and Back resets and
 * reloads the devices. Restore asks for confirmation, hands the selected backup to DBFileBackUp
 * and reports the outcome in a modal confirm window. On success it closes the dialog and restarts
 * the device when an iPhoneObject is present.
 */
using System.Threading;
using System.Windows;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Entity;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using System.Windows.Input;
using TransferUI;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using ToolsHelper;
using ToolsHelper.SysLog;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// 恢复备份
    /// </summary>
    public class RestoreMediaViewModel : ViewModelBase
    {
        /// <summary>
        /// Device chosen when Next succeeds, and cleared again by Back; while it is null, loading
        /// backups and restoring both do nothing.
        /// </summary>
        private DeviceItemViewModel selDeviceItemVM;

        /// <summary>
        /// Public field that has to be assigned from outside; while it is null, confirm windows get
        /// no owner and Cancel and a successful restore close nothing.
        /// </summary>
        public RestoreMedia restoreMediaWindow;
        
        /// <summary>
        /// Every visibility setter raises PropertyChanged under the property's own name so the
        /// bound panels and buttons show or hide at once.
        /// </summary>
        public Visibility BackVisible
        {
            get { return _backVisible; }
            set { _backVisible = value; OnPropertyChanged("BackVisible"); }
        }
        public Visibility NextVisible
        {
            get { return _nextVisible; }
            set { _nextVisible = value; OnPropertyChanged("NextVisible"); }
        }
        public Visibility CancelVisible
        {
            get { return _cancelVisible; }
            set { _cancelVisible = value; OnPropertyChanged("CancelVisible"); }
        }
        public Visibility RestoreVisible
        {
            get { return _restoreVisible; }
            set { _restoreVisible = value; OnPropertyChanged("RestoreVisible"); }
        }
        public Visibility SelectDeviceVisible
        {
            get { return _selectDeviceVisible; }
            set { _selectDeviceVisible = value; OnPropertyChanged("SelectDeviceVisible"); }
        }
        public Visibility SelectRestoreVisible
        {
            get { return _selectRestoreVisible; }
            set { _selectRestoreVisible = value; OnPropertyChanged("SelectRestoreVisible"); }
        }
        /// <summary>
        /// Each read builds a new RelayCommand around the matching private method, so the binding
        /// always runs this instance's current logic.
        /// </summary>
        public ICommand NextCommand
        {
            get { return new RelayCommand(param => this.NextCommandMethod()); }
            set { _nextCommand = value; }
        }
        public ICommand BackCommand
        {
            get { return new RelayCommand(param => this.BackCommandMethod()); }
            set { _backCommand = value; }
        }
        public ICommand RestoreCommand
        {
            get { return new RelayCommand(param => this.RestoreCommandMethod()); }
            set { _restoreCommand = value; }
        }
        public ICommand CancelCommand
        {
            get { return new RelayCommand(param => this.CancelCommandMethod()); }
            set { _cancelCommand = value; }
        }

        /// <summary>
        /// Device step items; the selection is read from each item's IsSelected flag rather than
        /// from a SelectedItem property.
        /// </summary>
        public ObservableCollection<DeviceItemViewModel> DeviceList
        {
            get
            {
                return _deviceList;
            }
            set
            {
                _deviceList = value;
                OnPropertyChanged("DeviceList");
            }
        }

        /// <summary>
        /// Backups of the selected device; GetBackUpList takes the first item whose IsSelected is
        /// true.
        /// </summary>
        public ObservableCollection<DeviceBackupData> DeviceBackupList
        {
            get
            {
                return _deviceBackupList;
            }
            set
            {
                _deviceBackupList = value;
                OnPropertyChanged("DeviceBackupList");
            }
        }

        /// <summary>
        /// 初始化设备列表
        /// </summary>
        public void InitDeviceItems()
        {
            // Returns at once; the device list fills in asynchronously on the new thread, so
            // callers must not expect items right after this call.
            Thread th = new Thread(new ThreadStart(() => 
            {
                this.LoadDeviceInfo();
            }));
            th.Start(); 
        }

        /// <summary>
        /// 显示设备基本信息
        /// </summary>
        private void LoadDeviceInfo()
        {
            // Runs on the worker thread started by InitDeviceItems.
            List<IPod> ipodList = CIPodManager.getInstence().GetAllCIPod();
            foreach (var device in ipodList)
            {
                // Devices without DeviceInfo are skipped and never appear in the list.
                if (device.DeviceInfo != null)
                {
                    // Invoke is synchronous, so each item is built and added on the UI thread
                    // before the loop moves to the next device.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DeviceItemViewModel deviceItemVM = new DeviceItemViewModel();

                        deviceItemVM.DeviceName = device.DeviceInfo.DeviceName;
                        deviceItemVM.SerialNo = device.DeviceInfo.SerialNumber;

                        // The family is matched by substring on its lower-cased text; for example
                        // a value whose text is "iPod_Nano" becomes "ipod_nano" and gets the nano
                        // image. A family that matches none of the branches keeps an unset image
                        // and family name.
                        string deviceFamily = device.DeviceInfo.Family.ToString().ToLower();
                        //Iphone
                        if (deviceFamily.Contains("iphone"))
                        {
                            deviceItemVM.DeviceImage = @"/Resources/Image/DeviceManageView/DeviceImages/iphone.png";
                            deviceItemVM.DeviceFamily = "iPhone";
                        }
                        //Ipad
                        else if (deviceFamily.Contains("ipad"))
                        {
                            deviceItemVM.DeviceImage = @"/Resources/Image/DeviceManageView/DeviceImages/ipad.png";
                            deviceItemVM.DeviceFamily = "iPad";
                        }
                        //Ipod_Touch
                        else if (deviceFamily.Contains("ipod_touch"))
                        {
                            deviceItemVM.DeviceImage = @"/Resources/Image/DeviceManageView/DeviceImages/ipod.png";
                            deviceItemVM.DeviceFamily = "iPod Touch";
                        }
                        //Ipod_Classic
                        else if (deviceFamily.Contains("ipod_classic"))
                        {
                            deviceItemVM.DeviceImage = @"/Resources/Image/DeviceManageView/DeviceImages/ipod_classic.png";
                            deviceItemVM.DeviceFamily = "iPod Classic";
                        }
                        //Ipod_Nano
                        else if (deviceFamily.Contains("ipod_nano"))
                        {
                            deviceItemVM.DeviceImage = @"/Resources/Image/DeviceManageView/DeviceImages/ipod_nano.png";
                            deviceItemVM.DeviceFamily = "iPod Nano";
                        }
                        //Ipod_Shuffle
                        else if (deviceFamily.Contains("ipod_shuffle"))
                        {
                            deviceItemVM.DeviceImage = @"/Resources/Image/DeviceManageView/DeviceImages/ipod_shuffle.png";
                            deviceItemVM.DeviceFamily = "iPod Shuffle";
                        }
                        // Free size comes from TotalDataAvailable.
                        deviceItemVM.FreeSize = device.DeviceInfo.TotalDataAvailable;
                        DeviceList.Add(deviceItemVM);
                    }));
                }
            }
            // Because every Invoke above has already finished, all devices are in the list by now;
            // the first one is preselected so Next works without a click.
            if (DeviceList.Count > 0)
            {
                DeviceList.First().IsSelected = true; 
            }
        }

        /// <summary>
        /// 设备选择切换页面
        /// </summary>
        private void NextCommandMethod()
        {
            // With an empty list or no selected item, Next does nothing and the dialog stays on
            // the device step.
            if (DeviceList.Count > 0)
            {
                // The selection is searched in a ToList snapshot, and the first device flagged
                // IsSelected wins.
                selDeviceItemVM = DeviceList.ToList().Find(d => d.IsSelected == true); 
                if (selDeviceItemVM != null)
                {
                    // Hides the device panel and Next and shows the backup panel with Back and
                    // Restore; Cancel stays visible on both steps.
                    NextVisible = Visibility.Collapsed;
                    BackVisible = Visibility.Visible;
                    CancelVisible = Visibility.Visible;
                    RestoreVisible = Visibility.Visible;
                    SelectDeviceVisible = Visibility.Collapsed;
                    SelectRestoreVisible = Visibility.Visible;

                    // Starts loading backups only after the panels have switched, so the backup
                    // list fills while it is already visible.
                    LoadDeviceBackup();
                }
            }
        }

        /// <summary>
        /// 选择备份切换页面
        /// </summary>
        private void BackCommandMethod()
        {
            // Drops the chosen device, so Restore would do nothing until Next is pressed again.
            selDeviceItemVM = null;
            
            NextVisible = Visibility.Visible;
            BackVisible = Visibility.Collapsed;
            CancelVisible = Visibility.Visible;
            RestoreVisible = Visibility.Collapsed;
            SelectDeviceVisible = Visibility.Visible;
            SelectRestoreVisible = Visibility.Collapsed;
            // The list is cleared before reloading so devices are not listed twice; the fresh load
            // preselects the first device again, not the one chosen before.
            DeviceList.Clear();
            InitDeviceItems(); //重新初化始设备
        }

        /// <summary>
        /// 恢复备份
        /// </summary>
        private void RestoreCommandMethod()
        {
            // The whole restore flow, including confirmation, runs in GetBackUpList.
            GetBackUpList();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void CancelCommandMethod()
        {
            if (restoreMediaWindow != null)
            {
                restoreMediaWindow.Close();
            }
        }

        /// <summary>
        /// 获取备份列表
        /// </summary>
        private void GetBackUpList()
        {
            // The device is looked up again by serial number at restore time; if it has been
            // unplugged, the lookup gives null and the method returns without any message.
            DBFileBackUp backup = DBFileBackUp.getInstence();
            if (selDeviceItemVM != null)
            {
                string serialNo = selDeviceItemVM.SerialNo;
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(serialNo);    //根据序列号得到
                if (ipod != null)
                {
                    // With no backup selected, or an item without a FileItem, it returns silently
                    // before any confirmation is asked.
                    DeviceBackupData deviceBackupItem = DeviceBackupList.ToList().Find(f => f.IsSelected == true);
                    if (deviceBackupItem == null)
                    {
                        return;
                    }
                    FileInfoEntity backupFile = deviceBackupItem.FileItem;
                    if (backupFile == null)
                    {
                        return;
                    }
                    // Proceeds only when the Yes/No dialog returns true.
                    if (AffirmRestoreMediaLibrarie())
                    {
                        if (backup.RestoreBackupFile(ipod, backupFile))
                        {
                            string successMsg = LanguageResManager.GetResourceValue("Restore_Button_Successfully");
                            // The success dialog is modal, so the dialog closes and the device
                            // restarts only after the user dismisses it.
                            this.OpenConfirmWindow(successMsg, ButtonType.Ok);
                            if (restoreMediaWindow != null)
                            {
                                restoreMediaWindow.Close();
                            }
                            // Devices without an iPhoneObject are not restarted; for the others
                            // the springboard restart is set up before the connection is closed.
                            if (ipod.iPhoneObject != null)
                            {
                                ipod.iPhoneObject.InitRestartDeviceSpringBoard(true);
                                ipod.iPhoneObject.CloseRestartDeviceconnect();//重启设备
                            }
                        }
                        else
                        {
                            // On failure the dialog stays open on the backup step so another
                            // backup can be tried.
                            string failMsg = LanguageResManager.GetResourceValue("Restore_Button_Fail");
                            this.OpenConfirmWindow(failMsg, ButtonType.Ok);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 确定是否恢复备份
        /// </summary>
        /// <returns></returns>
        private bool AffirmRestoreMediaLibrarie()
        {
            string msg = LanguageResManager.GetResourceValue("Restore_Button_Affirm");
            // The confirm window's Result decides the answer; closing it without choosing gives
            // whatever Result holds by then.
            return this.OpenConfirmWindow(msg, ButtonType.YesNO);
        }

        /// <summary>
        /// 显示确定窗口
        /// </summary>
        /// <param name="message"></param>
        /// <param name="buttonType"></param>
        /// <returns></returns>
        private bool OpenConfirmWindow(string message, ButtonType buttonType)
        {
            // ShowDialog blocks until the window closes, and Result is read only afterwards, so
            // callers get the user's final choice.
            ConfirmWindow winConfirm = new ConfirmWindow(buttonType, message);
            if (restoreMediaWindow != null)
            {
                winConfirm.Owner = restoreMediaWindow;
            }
            winConfirm.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            winConfirm.ShowDialog();
            return winConfirm.Result;
        }

        /// <summary>
        /// 读取选中设备的备份数据集合
        /// </summary>
        private void LoadDeviceBackup()
        {
            if (selDeviceItemVM != null)
            {
                // Path on the device's own file system; each folder under it is treated as one
                // backup.
                string strBackupPath = @"/iTunes_Control/iTunes/Backup/";
                string serialNo = selDeviceItemVM.SerialNo;
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(serialNo);    //根据序列号得到
                if (ipod != null)
                {
                    // Cleared on the calling UI thread before the worker starts, so backups from
                    // an earlier visit are gone before new ones arrive.
                    DeviceBackupList.Clear();
                    ThreadStart start = new ThreadStart(() =>
                    {
                        if (ipod.FileSystem.DirectoryExists(strBackupPath))
                        {
                            // Each entry that GetAllFolders returns becomes one DeviceBackupData
                            // whose FileItem keeps the original entity for RestoreBackupFile.
                            List<FileInfoEntity> itunBackupList = ipod.FileSystem.GetAllFolders(strBackupPath);
                            if (itunBackupList != null && itunBackupList.Count > 0)
                            {
                                foreach (var backupItem in itunBackupList)
                                {
                                    DeviceBackupData deviceBackupItem = new DeviceBackupData();
                                    deviceBackupItem.FileName = backupItem.FileName;
                                    deviceBackupItem.FilePath = backupItem.FilePath;
                                    deviceBackupItem.FileItem = backupItem;
                                    // Items are built on the worker thread, but they are added
                                    // only through the dispatcher because the collection is bound
                                    // to the UI.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                   {
                                       DeviceBackupList.Add(deviceBackupItem);
                                   }));

                                }
                            }
                            else
                            {
                                // An empty result and a missing backup folder log the same
                                // message; the list stays empty, so Restore finds no selection and
                                // returns early.
                                LogMessager.WriteInfo("Not found device backup data.");
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Not found device backup data.");
                        }
                    });
                    Thread th = new Thread(start);
                    th.Start();
                }
                else
                {
                    // The device could not be found by its serial number; the backup list has
                    // already been cleared, so it stays empty.
                    LogMessager.WriteInfo("Not found device ipod object.");
                }
            }
        }

        #region variable
        /// <summary>
        /// Back, Restore and the backup panel start Collapsed; the fields without an initializer
        /// hold default(Visibility), which is Visible, so the dialog opens on the device step.
        /// </summary>
        private Visibility _backVisible = Visibility.Collapsed;
        private Visibility _nextVisible;
        private Visibility _cancelVisible;
        private Visibility _restoreVisible = Visibility.Collapsed;
        private Visibility _selectDeviceVisible;
        private Visibility _selectRestoreVisible = Visibility.Collapsed;
        /// <summary>
        /// Both collections exist from construction on, so they are never null unless a setter
        /// replaces them with null.
        /// </summary>
        private ObservableCollection<DeviceItemViewModel> _deviceList = new ObservableCollection<DeviceItemViewModel>();
        private ObservableCollection<DeviceBackupData> _deviceBackupList = new ObservableCollection<DeviceBackupData>();

        private ICommand _nextCommand;
        private ICommand _backCommand;
        private ICommand _restoreCommand;
        private ICommand _cancelCommand;
        #endregion

    }

    /// <summary>
    /// 备份数据
    /// </summary>
    public class DeviceBackupData : ListItemViewModelBase
    {
        /// <summary>
        /// Both strings start empty rather than null for binding.
        /// </summary>
        private string _fileName = "";
        private string _filePath = "";

        /// <summary>
        /// Display name of the backup folder, copied from the FileInfoEntity.
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        /// <summary>
        /// Raises no change notification; it only carries the entity that the restore call needs.
        /// </summary>
        private FileInfoEntity _fileItem;
        public FileInfoEntity FileItem
        {
            get { return _fileItem; }
            set { _fileItem = value; }
        }
    }
}
