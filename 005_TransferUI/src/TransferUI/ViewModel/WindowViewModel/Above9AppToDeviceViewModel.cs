/*
 * Copies app data from a source device to a target device in four stages, driven by event
 * callbacks rather than a single call chain. StartProgress resets the UI and the result counters,
 * then calls BackupDevice to back up the source. db_ProgressCompleteEvent then asks the target for
 * its backup files, mobileBackupService_ManifestPlistEvent copies each app's domain data into the
 * target backup, and RestoreDevice restores it, with completion returning to
 * db_ProgressCompleteEvent. The shared isBackupDevcie flag tells the handlers which stage ended,
 * and CurrCount drives the progress bar. Failure handlers record all apps as failed and end
 * through TransferComplete.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using CalrivioPodLib;
using CalrivioPodLib.Transfer;
using CalrivioPodLib.Parsers.Backup;
using System.IO;
using System.Windows.Threading;
using ToolsHelper.Tool;
using ToolsHelper;
using ToolsHelper.SysLog;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;
using System.Collections.Generic;
using CalrivioPodLib.Transfer.ResultData;
using System.Windows.Shell;
using TransferUI.Model;
using System.Linq;
using BackupLibrary;
using IPhoneConnector;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class Above9AppToDeviceViewModel : TransferViewModel
    {
        /// <summary>
        /// The backup or restore operation in progress. RestoreDevice replaces it after the source
        /// backup, and RegisterEvent subscribes its events again each time.
        /// </summary>
        DeviceBackUp deviceBackup;
        /// <summary>
        /// Backup location of the source device, set in BackupDevice and later handed to
        /// applicationManager.
        /// </summary>
        string backupDevicePath = "";
        /// <summary>
        /// Created against the target in db_ProgressCompleteEvent; its manifest events drive the
        /// copy stage.
        /// </summary>
        MobileBackupService mobileBackupService;
        /// <summary>
        /// True while the source backup runs and false once RestoreDevice starts; the complete and
        /// error handlers use it to tell the two DeviceBackUp stages apart.
        /// </summary>
        bool isBackupDevcie = false;

      
        ApplicationManager applicationManager = new ApplicationManager();
        /// <summary>
        /// Apps chosen for transfer. The constructor replaces this initial list with the caller's
        /// list, so CleanAllRestoreAppCaches empties the caller's list as well.
        /// </summary>
        List<ApplicationItemViewModel> _verifyItems = new List<ApplicationItemViewModel>();

        DataBaseViewModel _baseVMObject;
        /// <summary>
        /// AppKey of each app whose data was copied in the manifest handler, passed to the restore
        /// DeviceBackUp in RestoreDevice.
        /// </summary>
        List<string> verifyKeys = new List<string>();


        #region  界面字段
        ObservableCollection<PrepareViewModel> _repareDatas = new ObservableCollection<PrepareViewModel>();
        #endregion

        /// <summary>
        /// Stores both devices and the app list by reference, then calls InitTransferWinodow.
        /// </summary>
        public Above9AppToDeviceViewModel(DataBaseViewModel dataBaseVM, IPod sPod, IPod tPod, List<ApplicationItemViewModel> verifyItems)
            : base(OperatingType.toDevice)
        {
            sourcePod = sPod;
            targetPod = tPod;
            _baseVMObject = dataBaseVM;
            _verifyItems = verifyItems;
            InitTransferWinodow();
        }

        public ObservableCollection<PrepareViewModel> RepareDatas
        {
            get
            {
                return _repareDatas;

            }
            set
            {
                _repareDatas = value;
                base.OnPropertyChanged("RepareDatas");
            }
        }

        /// <summary>
        /// Resets panels, labels and counters to the start state and starts the transfer timer;
        /// StartProgress calls it on the UI thread.
        /// </summary>
        private void InitToDevice()
        {
            ParsePanelVisible = Visibility.Visible;
            CopyPanelVisible = Visibility.Collapsed;
            ProgressVisible = Visibility.Visible;
            MsgVisible = Visibility.Collapsed;
            ProgressText = LanguageResManager.GetResourceValue("Common_id_5");
            ProgressItem = LanguageResManager.GetResourceValue("Common_id_5");
            CurrCount = 0;
            TotalCount = 0;
            StartTransferTimer();
        }


        #region 开启数据传输进程
        public override void StartProgress()
        {
            LogMessager.WriteInfo("Start transfer app data to device.");
            // Both devices are required. Without either, a message is shown and nothing starts, so
            // no result is recorded.
            if (targetPod == null)
            {
                LogMessager.WriteInfo("Target Pod Is Null.");
                AddMessageToListView(LanguageResManager.GetResourceValue("ImportSync_id_14"));
                return;
            }

            if (sourcePod == null)
            {
                LogMessager.WriteInfo("Source Pod Is Null.");
                AddMessageToListView(LanguageResManager.GetResourceValue("ImportSync_id_14"));
                return;
            }

            // The whole start-up runs on the UI thread. The Dispatcher.Invoke inside BackupDevice
            // therefore runs its delegate directly, because the call is already on that thread.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                #region UI
                InitToDevice();
                StartTransferAnimation(1);
                SetMainWindowTaskBarState(TaskbarItemProgressState.Indeterminate);
                MessageTitle = LanguageResManager.GetResourceValue("iCloud_id_14");
                ResultDataManager resultDataManager = ResultDataManager.getInstence();
                // Clears earlier results before this run's app count is stored below, so results
                // from a previous run are not mixed in.
                resultDataManager.ReleaseResultData();
                string appTempPath = CommonTools.GetAPPDATAPath();
                string apptemp = Path.Combine(appTempPath, "AppTemp");
                // Removes leftover files in the AppTemp folder under the app data path before any
                // copying starts.
                if (Directory.Exists(apptemp))
                {
                    ToolsHelperView.DeleteFolderFiles(apptemp);
                }
                #endregion

                // Four stages are shown as step/4: source backup, target manifest, data copy and
                // restore. CurrCount values 2, 2.5, 3 and 4 mark them for the progress bar.
                TransCount = 4;
                ProgressText = "0/4";
                TotalCount = _verifyItems.Count();
                resultDataManager.TotalCount = (int)TotalCount;
                LogMessager.WriteInfo("Above9 Transfer App =>Begin backup source device.");
                BackupDevice();//begin backup source device
                // Reset as soon as BackupDevice returns; later progress updates the taskbar
                // through ShowToDeviceProgress.
                SetMainWindowTaskBarState(TaskbarItemProgressState.None);
            }));
        }

        public override void StopProgress()
        {

        }
        #endregion

        #region 备份移动设备
        /// <summary>
        /// Stage 1: starts a backup of the source device, and does nothing when sourcePod is null.
        /// CurrCount is set to 2 first because db_ProgressValueEvent forwards progress only in that
        /// state.
        /// </summary>
        public void BackupDevice()
        {
            if (sourcePod != null)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_19");
                    CurrCount = 2;
                    ShowProgressTitle(1);
                    deviceBackup = new DeviceBackUp(sourcePod.DeviceInfo.SerialNumberForHashing, PipeType.BackUp);
                    RegisterEvent();
                    string restorePath = BackupLibrary.BackupAndRestoreTool.CreateInfoPlistOutPutPath(sourcePod.DeviceInfo.SerialNumberForHashing);
                    backupDevicePath = restorePath;
                    // Must be set before PrepareBackUp, so the completion handler treats the next
                    // completion as the end of the backup stage.
                    isBackupDevcie = true;
                    deviceBackup.PrepareBackUp();
                }));

            }
        }
        #endregion

        #region Restore
        /// <summary>
        /// Stage 4: restores the assembled backup to the target, passing verifyKeys to
        /// DeviceBackUp. Errors are logged and rethrown. Because this runs inside the try in
        /// mobileBackupService_ManifestPlistEvent, a throw leaves isSuccess false there and all
        /// apps are recorded as failed.
        /// </summary>
        void RestoreDevice(IPod targetipod)
        {
            try
            {
                ShowProgressTitle(4);
                MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_19");
                isBackupDevcie = false;
                LogMessager.WriteInfo("----restore----:Merge Backup device :" + targetipod.DeviceInfo.DeviceName);
                deviceBackup = new DeviceBackUp(targetipod.DeviceInfo.SerialNumberForHashing, PipeType.Restore, true, verifyKeys);
                RegisterEvent();
                deviceBackup.PrepareBackUp();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----error----:AppToDevice restore device unknow error:"
                    + ex.Message.ToString());
                throw;
            }
        }
        #endregion

        #region event
        /// <summary>
        /// Each new DeviceBackUp needs its handlers attached; the complete and error handlers
        /// remove them again, so no handler stays on a finished operation.
        /// </summary>
        void RegisterEvent()
        {
            deviceBackup.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
            deviceBackup.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
            deviceBackup.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
        }

        /// <summary>
        /// Progress is shown only during the source backup (CurrCount 2). During the restore
        /// CurrCount is 4, so restore progress values are ignored.
        /// </summary>
        void db_ProgressValueEvent(int progressval)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (this.CurrCount == 2)
                    ShowToDeviceProgress(progressval);
            }
            ));
        }

        /// <summary>
        /// Ends the transfer when a backup or restore fails. It unsubscribes from deviceBackup,
        /// logs which stage failed, records every app as failed and closes the window.
        /// </summary>
        void db_ProgressErrorEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (deviceBackup != null)
                {
                    // A new delegate instance still removes the handler, because delegates compare
                    // equal by target and method.
                    deviceBackup.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
                    deviceBackup.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
                    deviceBackup.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
                }
                System.Threading.Thread.Sleep(500);
                System.GC.Collect();
            }
            ));

            // isBackupDevcie still names the stage that failed, since only BackupDevice and
            // RestoreDevice change it.
            if (isBackupDevcie)
                LogMessager.WriteInfo("App backup error." + "error id:" + messID);
            else
                LogMessager.WriteInfo("App restore error." + "error id:" + messID);

            //记录结果
            foreach (ApplicationItemViewModel appItem in _verifyItems)
            {
                // Failures must be recorded before CleanAllRestoreAppCaches clears _verifyItems;
                // otherwise no app would be listed.
                ResultDataManager.getInstence().AddFailedToCollection(appItem.AppName);
            }
            CleanAllRestoreAppCaches();
            MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_19");
            AddMessageToListView(MessageTitle);
            TransferComplete("MSG_COM_Transfer_Completed", null);
        }

        /// <summary>
        /// Handles completion of either DeviceBackUp stage. After the source backup it starts the
        /// next stage by asking the target for its backup files. After the restore it records every
        /// app as a success and closes the transfer.
        /// </summary>
        void db_ProgressCompleteEvent()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (deviceBackup != null)
                {
                    deviceBackup.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
                    deviceBackup.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
                    deviceBackup.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
                }

            }
            ));
            bool isSuccess = true;//结束的时候是否继续操作；
            // The source backup has finished: switch the UI to the copy panel and continue with
            // the target's manifest.
            if (isBackupDevcie)//备份源设备完成；继续接下来的工作
            {
                ShowProgressTitle(2);
                if (targetPod != null && Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        CloseTransferAnimation(1);
                        ParsePanelVisible = Visibility.Collapsed;
                        ConvertVisible = Visibility.Collapsed;
                        CopyPanelVisible = Visibility.Visible;
                        StartTransferAnimation(0);
                        SetToDeviceAnimation(MenuItemCategory.Apps);
                    }));
                    isSuccess = true;
                }
                else
                    isSuccess = false;


                if (isSuccess)
                {
                    #region 读取manifest.plist，之后在进行分析数据
                    //---------处理manifest.plist----------------------
                    CurrCount = 2.5;
                    // Stays false unless the target's backup service reports ready; in that case
                    // the manifest handlers below take over the flow.
                    bool serviceStarted = false;
                    IPhone device = targetPod.iPhoneObject;
                    if (device != null)
                    {
                        mobileBackupService = new MobileBackupService(device);
                    }
                    if (mobileBackupService != null)
                    {
                        mobileBackupService.StartBackupService();

                        if (mobileBackupService.ServiceReadyStatus)
                        {
                            mobileBackupService.ManifestPlistEvent += new MobileBackupService.ManifestPlistHandler(mobileBackupService_ManifestPlistEvent);
                            mobileBackupService.ProgressErrorMessageEvent += new MobileBackupService.ProgressErrorMessageHandler(mobileBackupService_ManifestPlistErrorEvent);
                            string restorePath = BackupLibrary.BackupAndRestoreTool.GetTempBackupPath();
                            // Any earlier backup folder for the target serial is deleted first; a
                            // failed delete is ignored and the request still goes ahead.
                            string targetPath = System.IO.Path.Combine(restorePath, targetPod.DeviceInfo.SerialNumberForHashing);
                            if (System.IO.Directory.Exists(targetPath))
                            {
                                try
                                {
                                    System.IO.Directory.Delete(targetPath, true);
                                }
                                catch { }
                            }
                            // Asks the target to send its backup files into restorePath. The
                            // result arrives through ManifestPlistEvent or
                            // ProgressErrorMessageEvent.
                            mobileBackupService.MobileBackup2(ExcuteEnum.SendBackupFilesFromDevice, restorePath, null, false);
                            serviceStarted = true;
                        }
                    }
                    #endregion
                    // The service could not start, so all apps are recorded as failed and the
                    // transfer ends here.
                    if (!serviceStarted)
                    {
                        foreach (ApplicationItemViewModel appItem in _verifyItems)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(appItem.AppName);
                        }
                        MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_19");
                        AddMessageToListView(MessageTitle);
                        TransferComplete("MSG_COM_Transfer_Completed", null);
                    }
                }
            }
            else
                isSuccess = false;

            // After the restore stage isBackupDevcie is false, so isSuccess is false and this
            // branch runs. ShowToDeviceProgress(4) with CurrCount 4 gives 4/4, which is 100%.
            if (!isSuccess)//恢复完成
            {
                foreach (ApplicationItemViewModel appItem in _verifyItems)
                {
                    ResultDataManager.getInstence().AddSuccessToCollection(appItem.AppName);
                }
                ShowToDeviceProgress(4);
                CleanAllRestoreAppCaches();
                if (Directory.Exists(applicationManager.appTempPath))
                {
                    ToolsHelperView.DeleteFolderFiles(applicationManager.appTempPath);
                }
                TransferComplete("MSG_COM_Transfer_Completed", null);
            }
        }
        //读取manifest.plist错误
        void mobileBackupService_ManifestPlistErrorEvent(int erroCode, string description)
        {
            // Reading the target's backup files failed: unsubscribe, record all apps as failed and
            // end the transfer using the current MessageTitle.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (mobileBackupService != null)
                {
                    mobileBackupService.ManifestPlistEvent -= new MobileBackupService.ManifestPlistHandler(mobileBackupService_ManifestPlistEvent);
                    mobileBackupService.ProgressErrorMessageEvent -= new MobileBackupService.ProgressErrorMessageHandler(mobileBackupService_ManifestPlistErrorEvent);
                }
                System.Threading.Thread.Sleep(500);
                System.GC.Collect();
            }));

            foreach (ApplicationItemViewModel appItem in _verifyItems)
            {
                ResultDataManager.getInstence().AddFailedToCollection(appItem.AppName);
            }
            AddMessageToListView(MessageTitle);
            TransferComplete("MSG_COM_Transfer_Completed", null);
        }

        //读取manifest.plist成功
        private void mobileBackupService_ManifestPlistEvent(string manifestPath)
        {
            // The target's manifest arrived. With CurrCount 2.5 the bar shows 2.5/4, which is
            // 62.5%. applicationManager is then pointed at the source device, the source backup
            // and the target backup before any data is read.
            ShowToDeviceProgress(2.5);
            // Becomes true only once the restore has started. Any other outcome, including an
            // exception or a failed manifest file copy, ends the transfer with every app failed.
            bool isSuccess = false;
            if (applicationManager != null)
            {
                //开始得到所有应用包数据
                applicationManager._ipod = sourcePod;
                applicationManager.targetBackupPath = BackupLibrary.BackupAndRestoreTool.CreateInfoPlistOutPutPath(targetPod.DeviceInfo.SerialNumberForHashing);
                applicationManager.targetSeriaHash = targetPod.DeviceInfo.SerialNumberForHashing;
                applicationManager.backupDevicePath = backupDevicePath;
                try
                {
                    applicationManager.GetApplicationData(sourcePod, _verifyItems);
                    //判断复制mbdb,plist文件是否成功
                    if (applicationManager.CopyMBDBPlistFileToTemp(manifestPath))
                    {
                        // With CurrCount 3 the bar shows 3/4, which is 75%.
                        CurrCount = 3;
                        ShowProgressTitle(3);
                        ShowToDeviceProgress(3);
                        //copy数据到临时路径
                        foreach (ApplicationItemViewModel appModel in _verifyItems)
                        {
                            // Every AppKey is added, even an empty one, and the list is later
                            // handed to the restore.
                            verifyKeys.Add(appModel.AppKey);
                            applicationManager.appDirectoryPath = System.IO.Path.Combine(applicationManager.appTempPath, appModel.AppKey);
                            if (!string.IsNullOrEmpty(appModel.AppKey))
                            {
                                // Copies the app's own domain and then each shared group domain.
                                // For example, AppKey K gives "AppDomain-K", and group key G gives
                                // "AppDomainGroup-G".
                                string copyKey = "AppDomain-" + appModel.AppKey;
                                applicationManager.CopyBackupAppDocument(copyKey);
                            }
                            if (appModel.AppGroupKey != null
                                && appModel.AppGroupKey.Count > 0)
                            {
                                foreach (object tempKey in appModel.AppGroupKey)
                                {
                                    string groupCopyKey = "AppDomainGroup-" + tempKey;
                                    applicationManager.CopyBackupAppDocument(groupCopyKey);
                                }
                            }
                        }

                        //getInfo.plist,build info.plist,修改mbdb文件，写入解密文件
                        applicationManager.UpdateTargetBackupItemMBDBFile(applicationManager.appTempPath);
                        //---------------------restore--------------
                        if (targetPod != null)
                        {
                            // CurrCount 4 is set before RestoreDevice, so restore progress events
                            // are ignored and the final ShowToDeviceProgress(4) reaches 100%.
                            CurrCount = 4;
                            RestoreDevice(targetPod);
                            isSuccess = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("above9App to device copy data error.message:{0},stack:{1}",
                        ex.Message,
                        ex.StackTrace));
                }
            }
            if (!isSuccess)
            {
                foreach (ApplicationItemViewModel appModel in _verifyItems)
                {
                    ResultDataManager.getInstence().AddFailedToCollection(appModel.AppName);
                }
                MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_19");
                AddMessageToListView(MessageTitle);
                TransferComplete("MSG_COM_Transfer_Completed", null);
            }
        }
        #endregion

        /// <summary>
        /// Shows the label and the "step/TransCount" text for stages 1 to 4. Step 1 names the
        /// source device and the others name the target, using an empty name when the device is
        /// null. Any other step value changes nothing.
        /// </summary>
        void ShowProgressTitle(int step)
        {
            if (step == 1)
            {
                ProgressItem = string.Format(LanguageResManager.GetResourceValue("CopyAppDataStep1"),
                    sourcePod != null ? sourcePod.DeviceInfo.DeviceName : "");
                ProgressText = string.Format("{0}/{1}", step, TransCount);
            }
            else if (step == 2)
            {
                ProgressItem = string.Format(LanguageResManager.GetResourceValue("CopyAppDataStep2"),
                 targetPod != null ? targetPod.DeviceInfo.DeviceName : "");
                ProgressText = string.Format("{0}/{1}", step, TransCount);           
            }
            else if (step == 3)
            {
                ProgressItem = string.Format(LanguageResManager.GetResourceValue("CopyAppDataStep3"),
                  targetPod != null ? targetPod.DeviceInfo.DeviceName : "");
                ProgressText = string.Format("{0}/{1}", step, TransCount);            
            }
            else if (step == 4)
            {
                ProgressItem = string.Format(LanguageResManager.GetResourceValue("CopyAppDataStep4"),
                   targetPod != null ? targetPod.DeviceInfo.DeviceName : "");
                ProgressText = string.Format("{0}/{1}", step, TransCount);
            }
        }

        /// <summary>
        /// Turns stage state into a percentage. During the backup (CurrCount 2) it is
        /// BackupProgres/240*100, so 120 gives 50%. Otherwise it is CurrCount/TransCount*100 and
        /// the argument is unused. Values above 100 are capped.
        /// </summary>
        void ShowToDeviceProgress(double BackupProgres)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                double ProgreBarVal = 0;
                if (CurrCount == 2)
                {
                    ProgreBarVal = Math.Round(BackupProgres / 240 * 100, 4);
                }
                else
                {
                    ProgreBarVal = Math.Round(CurrCount / TransCount * 100, 4);
                }

                if (ProgreBarVal > 100)
                {
                    ProgreBarVal = 100;
                }
                // NaN comes from 0/0, for example when CurrCount and TransCount are both 0; in
                // that case nothing is updated.
                if (!double.IsNaN(ProgreBarVal))
                {
                    ProgressValText = Convert.ToInt32(ProgreBarVal) + "%";
                    ProgressValue = ProgreBarVal * this.ProgramWidth / 100;
                    // The percent label appears once the bar is wider than 20 units and is not
                    // hidden again here.
                    if (ProgressValue > 20)
                    {
                        PercentVisible = Visibility.Visible;
                    }
                    if (ProgressValue > this.ProgramWidth)
                    {
                        ProgressValue = this.ProgramWidth;
                    }
                    ProgressMiniValue = ProgreBarVal * this.MiniProgressWidth / 100;
                    ProgressAnimation();
                    SetMainWindowTaskBar(ProgreBarVal);
                }
            }));
        }

        /// <summary>
        /// Creates the transfer control on first use, then sets its animation image.
        /// </summary>
        void SetToDeviceAnimation(MenuItemCategory menuitem)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (TransferTemplete == null)
                {
                    TransferTemplete = new View.Windows.TransferControl.TransferControl();
                }
                TransferTemplete.SetAnimationImage(menuitem);
            }));
        }

        /// <summary>
        /// Runs on the UI thread, so the collection bound to the view is changed there.
        /// </summary>
        void AddMessageToListView(string message)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                PrepareViewModel itemModel = new PrepareViewModel();
                itemModel.PrepareName = message;
                RepareDatas.Add(itemModel);
            }));
        }

        #region transfered
        /// <summary>
        /// Marks the transfer done, stops the timer, shows the final message built from messID and
        /// parms, and closes the window.
        /// </summary>
        public void TransferComplete(string messID, params Object[] parms)
        {
            TransComplete = true;
            CloseTimer();
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                SetMainWindowTaskBarState(TaskbarItemProgressState.None);
                string transferMsg = GetMessageText(messID, parms);
                ProgressItem = transferMsg;
                MessageTitle = transferMsg;
                AddMessageToListView(transferMsg);
                CloseTransferAnimation(0);
            }));
            CloseTransferWindow();
        }
        #endregion

        /// <summary>
        /// Drops the current DeviceBackUp and empties verifyKeys and _verifyItems; because
        /// _verifyItems is the constructor's list, the caller sees it emptied too.
        /// </summary>
        private void CleanAllRestoreAppCaches()
        {
            deviceBackup = null;            
            verifyKeys.Clear();
            _verifyItems.Clear();
        }   
    }
}
