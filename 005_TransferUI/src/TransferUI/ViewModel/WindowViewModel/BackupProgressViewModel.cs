/*
 * Runs a device backup behind a progress window. The constructor works out the device's backup
 * folder under the roaming application data path, moves any earlier backup at that path aside,
 * subscribes to the backup object's progress, error and completion events and starts the backup.
 * Each handler hands its work to the WPF dispatcher before touching bound properties or the
 * window. On completion an Info.plist step runs, and its message "100" closes the window and tells
 * the backup list view model; on error the window closes and the list view model gets the message
 * id; on a confirmed cancel the partial folder is deleted and the earlier backup moved back, using
 * currentBackupDir and coveredBackupDir.
 */
using System;
using System.IO;
using System.Threading;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.Backup;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// 备份进度窗口的功能类
    /// </summary>
    public class BackupProgressViewModel : ViewModelBase
    {
        private DeviceBackUp deviceBackup = null;
        private View.Windows.ProgressWindow progressWindow = null;
        private IPod ipod = null;
        private CreateInfoPlist createinfoplist = null;
        private string deviceUUID = "";
        /// <summary>
        /// Full path of the device's backup folder, or empty when the application data path could
        /// not be read or the earlier folder could not be moved aside; when empty,
        /// DeleteDeviceBackup does nothing.
        /// </summary>
        public string currentBackupDir = "";
        /// <summary>
        /// Where the earlier backup was moved, with a creation-time suffix; stays empty when no
        /// earlier folder existed, and DeleteDeviceBackup moves it back only when set.
        /// </summary>
        public string coveredBackupDir = "";

        private BackupListViewModle backuplistviewModle = null;

        #region Properties
        /// <summary>
        /// Bound percentage text, rewritten from each progress event as the integer plus a percent
        /// sign, so 42 becomes 42%.
        /// </summary>
        private string _progressValue = "0%";
        public string ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        private string _tips = "";
        public string Tips
        {
            get { return _tips; }
            set
            {
                _tips = value;
                OnPropertyChanged("Tips");
            }
        }
        #endregion

        #region Commands
        private System.Windows.Input.ICommand _closeCommand;
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                // Each read builds a fresh RelayCommand that calls CloseWindow; the getter does
                // not read _closeCommand.
                return new RelayCommand(param =>
                {
                    CloseWindow();
                });
            }
            set
            {
                _closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
        }
        #endregion
        #region Methods

        public BackupProgressViewModel(IPod ipod, string uuid, View.Windows.ProgressWindow window, DeviceBackUp backup, BackupListViewModle backupListViewModel)
        {
            this.ipod = ipod;
            this.deviceUUID = uuid;
            this.progressWindow = window;
            this.deviceBackup = backup;
            backuplistviewModle = backupListViewModel;
            this.Tips = Utilities.LanguageResManager.GetResourceValue("BackupProgressWindow_id_1");
            // The path must be known before SratBackup, which moves an existing folder at that
            // path out of the way before the backup writes there.
            currentBackupDir = CreateInfoPlistOutPutPath(deviceUUID);
            RegisterEvent();
            // Called from the constructor, so creating this view model starts the backup at once.
            SratBackup();
        }
        /// <summary>
        /// 开始备份
        /// </summary>
        private void SratBackup()
        {
            // An existing folder holds an earlier backup of the same device; moving it aside keeps
            // it so a cancel can restore it.
            if (Directory.Exists(currentBackupDir))
            {
                Renamefolder();
            }

            try
            {
                deviceBackup.PrepareBackUp();
            }
            catch (Exception ex)
            {
                // A failure to start goes through the same path as a reported error, so the window
                // closes and the list view model receives "Unkown Error".
                db_ProgressErrorEvent("Unkown Error", null);
                ToolsHelper.SysLog.LogMessager.WriteInfo("Backup Device Is Failed. Exception:" + ex.Message);
            }
        }

        /// <summary>
        /// 备份的时候，创建Info.Plist文件路径
        /// Windows XP: C:\Documents and Settings\user name\Application Data\Apple Computer\MobileSync\Backup\&lt;device UDID&gt;\Info.plist
        /// Windows Vista/7/8: C:\Users\user name\AppData\Roaming\Apple Computer\MobileSync\Backup\&lt;device UDID&gt;\Info.plist
        /// </summary>
        /// <param name="FolderName"></param>
        /// <returns></returns>
        private string CreateInfoPlistOutPutPath(string FolderName)
        {
            string plistpath = "";
            string SystemPath = "";
            try
            {
                SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + ex.Message);
                SystemPath = "";
            }
            // When the application data path cannot be read the result stays empty and no folder
            // is created.
            if (!string.IsNullOrEmpty(SystemPath))
            {
                // Creates the shared Backup folder if needed, but the per-device folder is only
                // appended to the path; uuid abc gives <AppData>\Apple
                // Computer\MobileSync\Backup\abc.
                plistpath = Path.Combine(SystemPath, "Apple Computer\\MobileSync\\Backup");
                if (!Directory.Exists(plistpath))
                {
                    Directory.CreateDirectory(plistpath);
                }
                plistpath = Path.Combine(plistpath, FolderName);
            }
            return plistpath;
        }

        //备份前将设备原始备份文件夹改名
        private void Renamefolder()
        {
            if (Directory.Exists(currentBackupDir))
            {
                DirectoryInfo devicefolder = new DirectoryInfo(currentBackupDir);
                // The suffix comes from the folder's creation time, so a folder made at 09:05:03
                // gets a name ending in -090503 and sits beside the original path.
                string creationtime = devicefolder.CreationTime.ToString("-yyyyMMdd-HHmmss");
                if (!string.IsNullOrEmpty(creationtime))
                {
                    try
                    {
                        string movedBackupDir = currentBackupDir + creationtime;
                        Directory.Move(currentBackupDir, movedBackupDir);
                        coveredBackupDir = movedBackupDir;
                    }
                    catch (Exception ex)
                    {
                        // Clearing the path keeps DeleteDeviceBackup from deleting the earlier
                        // backup that could not be moved.
                        currentBackupDir = "";
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("move device backup folder error before backup!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }

            }
        }

        private void RegisterEvent()
        {
            // These handlers are later removed by passing new delegates for the same methods,
            // which works because delegate equality compares target and method.
            deviceBackup.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
            deviceBackup.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
            deviceBackup.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
        }

        private void db_ProgressValueEvent(int progressval)
        {
            //进度
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressValue = progressval + "%";
            }));
        }

        private void db_ProgressErrorEvent(string messID, params object[] parms)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (deviceBackup != null)
                {
                    // All three handlers are removed first so no later progress or completion
                    // event reaches the closed window.
                    deviceBackup.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
                    deviceBackup.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
                    deviceBackup.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
                }
                // The pause runs on the dispatcher thread, so the window stays unresponsive for
                // half a second before it closes.
                Thread.Sleep(500);
                if (progressWindow != null)
                {
                    progressWindow.Close();
                }
                if (this.backuplistviewModle != null)
                {
                    backuplistviewModle.BackupError(messID);
                }
                GC.Collect();
            }));
        }

        /// <summary>
        /// Only the unsubscription is marshalled; the Info.plist step is created and run on the
        /// thread that raised completion, and the window stays open until that step reports 100.
        /// </summary>
        private void db_ProgressCompleteEvent()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (deviceBackup != null)
                {
                    deviceBackup.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(db_ProgressCompleteEvent);
                    deviceBackup.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
                    deviceBackup.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
                }
            }));

            createinfoplist = new CreateInfoPlist(ipod, deviceUUID);
            createinfoplist.ProgressMessageEvent += createInfoPlist_ProgressMessageEvent;
            createinfoplist.CreateInfoPlistToBackUpFolder();
        }

        private void createInfoPlist_ProgressMessageEvent(string messID, params object[] parms)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Only message id 100 finishes the process; other ids are ignored here.
                if (messID == "100" && createinfoplist != null)
                {
                    createinfoplist.ProgressMessageEvent -= createInfoPlist_ProgressMessageEvent;
                    Thread.Sleep(500);
                    if (progressWindow != null)
                    {
                        progressWindow.Close();
                    }
                    if (this.backuplistviewModle != null)
                    {
                        backuplistviewModle.BackupCompleted();
                    }
                    GC.Collect();
                }
            }));
        }

        private void CloseWindow()
        {
            var content = Utilities.LanguageResManager.GetResourceValue("BackupProgressWindow_id_2");
            // Nothing is cancelled unless the user answers Yes; GC.Collect runs either way.
            if (Utilities.ToolsHelperView.OpenConfirmWindow(content, Utilities.ButtonType.YesNO))
            {
                // The value and error handlers are removed so killing the backup cannot trigger
                // the error path, which would close the window and report an error.
                deviceBackup.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(db_ProgressValueEvent);
                deviceBackup.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(db_ProgressErrorEvent);
                Thread t = new Thread(new ThreadStart(() =>
                {
                    // The new thread only hands the work back to the dispatcher, so kill, close
                    // and delete run in order on the UI thread; the inner Invoke runs straight
                    // away because it is already on that thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        deviceBackup.KilliMobieBackUp();
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            progressWindow.Close();
                        }));
                        DeleteDeviceBackup();
                    }));
                }));
                t.Start();
            }
            GC.Collect();
        }

        /// <summary>
        /// Undoes a cancelled backup: deletes the partial folder, then moves the earlier backup
        /// back to its original name.
        /// </summary>
        public void DeleteDeviceBackup()
        {
            if (!string.IsNullOrEmpty(currentBackupDir))
            {
                if (Directory.Exists(currentBackupDir))
                {
                    try
                    {
                        Directory.Delete(currentBackupDir, true);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("delete device backup folder error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }

                if (!string.IsNullOrEmpty(coveredBackupDir))
                {
                    try
                    {
                        // Runs even if the delete failed; the move then fails because the
                        // destination still exists, and that failure is only logged.
                        Directory.Move(coveredBackupDir, currentBackupDir);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("move device backup folder error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
            }
        }
        #endregion
    }
}
