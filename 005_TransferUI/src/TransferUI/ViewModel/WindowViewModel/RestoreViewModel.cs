/*
 * Drives a two-step restore window. The constructor fills a list of connected devices taken from
 * the main window's tabs. The Next command loads the chosen device's backups into a second list
 * and swaps the visible panel. The Restore command asks for confirmation and restores the selected
 * backup onto the device. The chosen device is held in one identity field: it is set to the first
 * listed device, then kept current by a change handler on each device item. Both the backup
 * listing and the restore look the device up again by that identity, and Back clears the backup
 * list so each Next rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TransferUI.View.Windows;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using System.Windows;
using TransferUI.Utilities;
using CalrivioPodLib.Entity;
using ToolsHelper.SysLog;
using TransferUI.ViewModel.WizardViewModel;
using Dialog = TransferUI.View.Dialog;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// Restore窗口的viewmodel
    /// </summary>
    public class RestoreViewModel : ViewModelBase
    {
        /// <summary>
        /// Owner for every dialog this class opens, and the window closed after a successful
        /// restore; when it is null, dialogs are made topmost instead.
        /// </summary>
        private RestoreWindow _restorewindow = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="restorewindow">Window引用</param>
        public RestoreViewModel(RestoreWindow restorewindow)
        {
            // Both collections must exist before GetDevicesList runs, because it clears and fills
            // DevicesCollection directly.
            if (DevicesCollection == null)
            {
                DevicesCollection = new ObservableCollection<SelectDeviceDetailViewModel>();
            }
            if (RestoreCollection == null)
            {
                RestoreCollection = new ObservableCollection<RestoreDetailViewModel>();
            }
            _restorewindow = restorewindow;

            // The device scan runs here at construction; nothing in this class calls it again.
            GetDevicesList();
        }

        #region property
        /// <summary>
        /// Identity key of the device that the listing and the restore act on. It stays empty until
        /// GetDevicesList preselects a device, then changes whenever a device item's IsRadioDevice
        /// turns true. GetBackUpList and RestoreDeviceInfo do nothing while it is empty.
        /// </summary>
        private string _selectRestoreIdentity = "";
        /// <summary>
        /// 选择设备面板是否显示
        /// </summary>
        private Visibility _selectDevicePanel;
        /// <summary>
        /// The backing field is left at the enum default, Visible, so the device picker shows first
        /// while the backup panel starts Hidden.
        /// </summary>
        public Visibility SelectDevicePanel
        {
            get { return _selectDevicePanel; }
            set
            {
                _selectDevicePanel = value;
                OnPropertyChanged("SelectDevicePanel");
            }
        }

        /// <summary>
        /// 选择Restore面板是否显示
        /// </summary>
        private Visibility _selectRestorePanel = Visibility.Hidden;
        public Visibility SelectRestorePanel
        {
            get { return _selectRestorePanel; }
            set
            {
                _selectRestorePanel = value;
                OnPropertyChanged("SelectRestorePanel");
            }
        }

        private ObservableCollection<SelectDeviceDetailViewModel> _devicesCollection;
        /// <summary>
        /// 设备列表
        /// </summary>
        public ObservableCollection<SelectDeviceDetailViewModel> DevicesCollection
        {
            get { return _devicesCollection; }
            set
            {
                _devicesCollection = value;
                OnPropertyChanged("DevicesCollection");
            }
        }
        
        private ObservableCollection<RestoreDetailViewModel> _restoreCollection;
        /// <summary>
        /// Restore列表
        /// </summary>
        public ObservableCollection<RestoreDetailViewModel> RestoreCollection
        {
            get { return _restoreCollection; }
            set 
            {
                // Assigning the same collection instance again raises no change notification.
                if (_restoreCollection == value)
                    return;
                _restoreCollection = value;
                OnPropertyChanged("RestoreCollection");
            }
        }

        private ICommand _backCommand;
        /// <summary>
        /// Back按钮事件Command
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                // Each read builds a new command that calls BackRestoreWindow; NextCommand and
                // RestoreCommand follow the same pattern for their own methods.
                return new RelayCommand((param) =>
                            {
                                BackRestoreWindow();
                            });
            }
            set { _backCommand = value; }
        }

        private ICommand _nextCommand;
        /// <summary>
        /// Next按钮事件Command
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                return new RelayCommand((param) =>
                            {
                                NextRestoreWindow();
                            });
            }
            set { _nextCommand = value; }
        }

        private ICommand _restoreCommand;
        /// <summary>
        /// Restore按钮事件Command
        /// </summary>
        public ICommand RestoreCommand
        {
            get
            {
                return new RelayCommand((param) =>
                            {
                                RestoreDeviceInfo();
                            });
            }
            set { _restoreCommand = value; }
        }
        #endregion

        /// <summary>
        /// 获取设备列表
        /// </summary>
        public void GetDevicesList()
        {
            // Clearing first means a repeated call rebuilds the list instead of appending
            // duplicates.
            DevicesCollection.Clear();
            MainWindowViewModel mainwindowVM = MainViewManager.getInstence().MainWindowVm;
            if (mainwindowVM.TabButtonControlList != null)
            {
                // Keeps only tabs that are connected, have IsiTunesLib false and do not show the
                // wifi indicator. Each remaining tab's DeviceIdentity is the key used to find its
                // device.
                IEnumerable<TabHeaderViewModel> curVmlist = from t in mainwindowVM.TabButtonControlList
                                                            where (t.IsNoConnect == false && t.IsiTunesLib == false && t.VisibilityWifi != Visibility.Visible)
                                                            select t;

                if (curVmlist != null)
                {
                    int index = 0;
                    foreach (var vm in curVmlist)
                    {
                        // A tab whose identity no longer resolves to a device gets no entry.
                        IPod ipod = CIPodManager.getInstence().GetCIPodByKey(vm.DeviceIdentity);
                        if (ipod != null)
                        {
                            SelectDeviceDetailViewModel todevicesdVm = new SelectDeviceDetailViewModel();
                            todevicesdVm.DeviceIdentity = vm.DeviceIdentity;
                            string strDeviveNmae = ipod.DeviceInfo.DeviceName;
                            if (!string.IsNullOrEmpty(strDeviveNmae))
                            {
                                // Strips straight double quotes and the left curly quote from the
                                // name; a null or empty name is passed on unchanged.
                                strDeviveNmae = strDeviveNmae.Replace("\"", "").Replace("“", "");
                            }
                            todevicesdVm.DeviceName = strDeviveNmae;
                            // The free and capacity labels are a localized prefix followed by the
                            // byte count formatted by GetFileSizeString with the arguments 2 and
                            // true.
                            todevicesdVm.FreeText = LanguageResManager.GetResourceValue("RestoreView_DeviceInfo_Free") + CommonTool.GetFileSizeString(ipod.DeviceInfo.TotalDataAvailable, 2, true);
                            todevicesdVm.CapacityText = LanguageResManager.GetResourceValue("RestoreView_DeviceInfo_Capacity") + CommonTool.GetFileSizeString(ipod.DeviceInfo.TotalDiskCapacity, 2, true);
                            // Both touch types share one image and the IPadOne type gets its own;
                            // every other type uses the generic player image.
                            if(ipod.DeviceInfo.DeviceType == IPodDevice.FileSystems.DeviceTypeEnum.IPodTouch
                                || ipod.DeviceInfo.DeviceType == IPodDevice.FileSystems.DeviceTypeEnum.IPodTouchSecond)
                            {
                                todevicesdVm.DeviceImage = @"/Resources/Image/Wizard/touch.png";
                            }
                            else if (ipod.DeviceInfo.DeviceType == IPodDevice.FileSystems.DeviceTypeEnum.IPadOne)
                            {
                                todevicesdVm.DeviceImage = @"/Resources/Image/Wizard/ipad.png";
                            }
                            else
                            {
                                todevicesdVm.DeviceImage = @"/Resources/Image/Wizard/ipod.png";
                            }
                            // The first device actually added to the list is preselected, even
                            // when earlier filtered tabs had no device.
                            if (DevicesCollection.Count == 0)
                            {
                                this._selectRestoreIdentity = vm.DeviceIdentity;
                                todevicesdVm.IsRadioDevice = true;
                            }
                            // The handler updates _selectRestoreIdentity when the user picks
                            // another device's radio button.
                            todevicesdVm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(todevicesdVm_PropertyChanged);

                            DevicesCollection.Add(todevicesdVm);
                        }

                        index += 1;
                    }
                }
            }
        }

        private void NextRestoreWindow()
        {
            // The backup list is built before the panel switch, so the second panel appears
            // already filled. It is empty if the device has no backups or can no longer be found.
            this.GetBackUpList();
            SelectDevicePanel = Visibility.Hidden;
            SelectRestorePanel = Visibility.Visible;
        }

        private void BackRestoreWindow()
        {
            SelectDevicePanel = Visibility.Visible;
            SelectRestorePanel = Visibility.Hidden;
            // Clearing here means the next Next always reloads backups for whichever device is
            // selected at that time.
            RestoreCollection.Clear();
        }

        private void RestoreDeviceInfo()
        {
            try
            {
                DBFileBackUp backUpFile = DBFileBackUp.getInstence();
                    // Each guard below ends silently: no selected identity, a device that no
                    // longer resolves, or no selected backup all return without any dialog.
                    if (!string.IsNullOrEmpty(this._selectRestoreIdentity))
                    {
                        IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this._selectRestoreIdentity);
                        if (ipod != null)
                        {
                            // Only the first selected entry is used; by default GetBackUpList
                            // selects entry 0, the top of the descending name order.
                            IEnumerable<RestoreDetailViewModel> restoreDeatilVmLt = from p in RestoreCollection
                                                                                    where p.IsSelected
                                                                                    select p;
                            if (restoreDeatilVmLt != null && restoreDeatilVmLt.Count() > 0)
                            {
                                FileInfoEntity fileInfoEntity = restoreDeatilVmLt.First().FileInfoItem;
                                // The restore runs only when the confirmation dialog returns true;
                                // otherwise nothing changes.
                                if (AffirmRestoreMediaLibrarie())
                                {
                                    //根据设备，更新数据库
                                    if (backUpFile.RestoreBackupFile(ipod, fileInfoEntity))
                                    {
                                        string msgRestoreFinished = LanguageResManager.GetResourceValue("Restore_Button_Successfully");
                                        MessageViewModel messageVM0 = new MessageViewModel(msgRestoreFinished, ButtonType.Ok);
                                        messageVM0.MinBtnVisibility = Visibility.Hidden;
                                        Dialog.MessageView messageV0 = new Dialog.MessageView();
                                        messageV0.DataContext = messageVM0;
                                        if (this._restorewindow != null)
                                        {
                                            messageV0.Owner = this._restorewindow;
                                        }
                                        else
                                        {
                                            messageV0.Topmost = true;
                                        }

                                        messageV0.ShowDialog();

                                        // When the result of the success message is true, the
                                        // restore window closes.
                                        if (messageVM0.DiaResult.Value)
                                        {
                                            this._restorewindow.Close();
                                        }
                                        // The restored device's tab is removed from the main
                                        // window however the success message was dismissed.
                                        MainWindowViewModel mainwindowVM = MainViewManager.getInstence().MainWindowVm;
                                        if (mainwindowVM != null)
                                        {
                                            mainwindowVM.DeleteTabByKey(this._selectRestoreIdentity);
                                        }
                                    }
                                    else
                                    {
                                        // A false return from RestoreBackupFile only shows a
                                        // failure message; the window stays open on the backup
                                        // list.
                                        string msgRestorefail = LanguageResManager.GetResourceValue("Restore_Button_Fail");

                                        MessageViewModel messageVM1 = new MessageViewModel(msgRestorefail, ButtonType.Ok);
                                        messageVM1.MinBtnVisibility = Visibility.Hidden;
                                        Dialog.MessageView messageV1 = new Dialog.MessageView();
                                        messageV1.DataContext = messageVM1;
                                        if (this._restorewindow != null)
                                        {
                                            messageV1.Owner = this._restorewindow;
                                        }
                                        else
                                        {
                                            messageV1.Topmost = true;
                                        }

                                        messageV1.ShowDialog();
                                    }

                                }

                            }
                        }
                    }
                
            }
            catch (Exception ex)
            {
                // Any exception, whether from the lookup, the restore or the dialogs, is logged
                // with its stack trace and message, and the failure message is shown.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                MessageViewModel messageVM2 = new MessageViewModel(LanguageResManager.GetResourceValue("Restore_Button_Fail"), ButtonType.Ok);
                messageVM2.MinBtnVisibility = Visibility.Hidden;
                Dialog.MessageView messageV2 = new Dialog.MessageView();
                messageV2.DataContext = messageVM2;
                if (this._restorewindow != null)
                {
                    messageV2.Owner = this._restorewindow;
                }
                else
                {
                    messageV2.Topmost = true;
                }
                messageV2.ShowDialog();
            }
        }

        /// <summary>
        /// Reacts only when IsRadioDevice becomes true; a change to false leaves the selected
        /// identity as it was.
        /// </summary>
        void todevicesdVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SelectDeviceDetailViewModel todevicesdVm = sender as SelectDeviceDetailViewModel;
            if (e.PropertyName == "IsRadioDevice")
            {
                if (todevicesdVm.IsRadioDevice)
                {
                    this._selectRestoreIdentity = todevicesdVm.DeviceIdentity;
                }
            }
        }

        /// <summary>
        /// 获取restore文件信息
        /// </summary>
        private void GetBackUpList()
        {
            DBFileBackUp backUpFile = DBFileBackUp.getInstence();
                if (!string.IsNullOrEmpty(this._selectRestoreIdentity))
                {
                    IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this._selectRestoreIdentity);
                    if (ipod != null)
                    {
                        if (RestoreCollection != null)
                        {
                            // Old entries are cleared before listing, so choosing another device
                            // and pressing Next again never mixes the backups of two devices.
                            RestoreCollection.Clear();
                        }

                        // Each returned entity describes one backup for this device; a null or
                        // empty result leaves the list empty and nothing selected.
                        List<FileInfoEntity> folderInfoEntityLt = backUpFile.GetAllBackupFolderName(ipod);
                        if (folderInfoEntityLt != null && folderInfoEntityLt.Count > 0)
                        {
                            // Sorted by FileName in descending string order, so the list is newest
                            // first only as far as the names sort that way.
                            List<FileInfoEntity> fileInfoEntityLt = (from f in folderInfoEntityLt
                                                                     orderby f.FileName descending
                                                                     select f).ToList();

                            int count = 1;
                            foreach (FileInfoEntity info in fileInfoEntityLt)
                            {
                                RestoreDetailViewModel restoreDeatilVm = new RestoreDetailViewModel();
                                // Numbering follows the sorted order from 1; for example, backups
                                // named B and A become "(Back Up1) B" and "(Back Up2) A".
                                restoreDeatilVm.Title = "(Back Up" + count + ") " + info.FileName;
                                restoreDeatilVm.FilePath = info.FilePath;
                                restoreDeatilVm.FileInfoItem = info;
                                RestoreCollection.Add(restoreDeatilVm);

                                count += 1;
                            }

                            if (RestoreCollection != null && RestoreCollection.Count > 0)
                            {
                                // Preselects the top-sorted backup so Restore has a target without
                                // a click.
                                RestoreCollection[0].IsSelected = true;
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Shows a Yes/No dialog with the localized confirmation text, owned by the restore window
        /// when there is one. It returns true only when the dialog's DiaResult is true.
        /// </summary>
        private bool AffirmRestoreMediaLibrarie()
        {
            string msgRestoreFinished = LanguageResManager.GetResourceValue("Restore_Button_Affirm");
            MessageViewModel messageVM0 = new MessageViewModel(msgRestoreFinished,ButtonType.YesNO);
            messageVM0.MinBtnVisibility = Visibility.Hidden;
            Dialog.MessageView messageV0 = new Dialog.MessageView();
            messageV0.DataContext = messageVM0;
            if (this._restorewindow != null)
            {
                messageV0.Owner = this._restorewindow;
            }
            else
            {
                messageV0.Topmost = true;
            }

            messageV0.ShowDialog();

            if (messageVM0.DiaResult.Value)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
