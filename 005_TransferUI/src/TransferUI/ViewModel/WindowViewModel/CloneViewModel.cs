/*
 * Drives a device-to-device clone as a chain of worker-thread steps that all report into one
 * shared progress bar. When no selected item is a photo item, the target's photo library is first
 * copied to a local folder. The source and the target are then backed up in turn, DBCloneTool
 * copies the selected databases between the two backups, and one backup is restored to the target.
 * The backup tool's value, error and completion events move the chain forward, steered by
 * _setupVernier, _backupVernier and _isBackupDevices. CloneSyncData, called from outside, then
 * copies media or the saved photos back, and the window closes.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using BackupLibrary;
using CalrivioPodLib;
using CalrivioPodLib.Applications;
using CalrivioPodLib.Parsers.Backup;
using CalrivioPodLib.Parsers.Photo;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Transfer.ResultData;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Windows;
using TransferUI.ViewModel.ControlViewModel;

#endregion

namespace TransferUI.ViewModel.WindowViewModel
{
    public class CloneViewModel : TransferViewModel
    {
        /// <summary>
        /// Tells the shared backup-tool handlers which operation they serve: 0 for the source
        /// backup, 1 for the target backup, -2 for the restore. The value and completion handlers
        /// both branch on it.
        /// </summary>
        private int _backupVernier;
        /// <summary>
        /// Set when the target's photo library was copied to disk, so the sync step knows to push
        /// those photos back afterwards.
        /// </summary>
        private bool _backupPhotos;
        /// <summary>
        /// _currCount and _totalCount are the numerator and denominator of the bar;
        /// SetCurrProgressMoving reads them and clamps the numerator to the denominator.
        /// </summary>
        private double _currCount;
        private double _totalCount;
        
        /// <summary>
        /// _curriPod is the source device and _targetIpod the target; CloneDataToDevice can replace
        /// the target with the device it is given.
        /// </summary>
        private IPod _curriPod;
        private IPod _targetIpod;
        /// <summary>
        /// True while a device backup runs and false once the restore starts; the value handler
        /// uses it to choose between scaled backup progress and restore progress.
        /// </summary>
        private bool _isBackupDevices = true;
        /// <summary>
        /// Stop request raised by StopCloneData before a worker object exists; the photo copy loops
        /// and the step transitions poll it and close the window instead of continuing.
        /// </summary>
        private bool _isStop;
        /// <summary>
        /// Set when the user chooses Retry after a backup error; the value handler then drops
        /// readings below the current count, so the bar does not jump back as the restarted backup
        /// reports from low values.
        /// </summary>
        private bool _isRetryBackup;
        /// <summary>
        /// Cleared by the error handler; the completion handler moves on to the next step only
        /// while it is true, and otherwise closes the window.
        /// </summary>
        private bool _executeClone = true;
        /// <summary>
        /// The backup or restore tool now running; each BackupDeviceData and RestoreDevice call
        /// replaces it, and it is killed on stop or retry.
        /// </summary>
        private DeviceBackUp deviceBackupTool;

        /// <summary>
        /// Folder the target's photos were copied into; left empty when no photo backup ran, which
        /// CloneSyncData and the finish handler test before syncing photos back.
        /// </summary>
        private string backupPhotoPath = "";
        /// <summary>
        /// Apps whose documents are carried across in CloneDeviceDatabase; this class never fills
        /// it, and an empty list skips the app document copy.
        /// </summary>
        public List<ApplicationItemViewModel> verifyItems = new List<ApplicationItemViewModel>();

        /// <summary>
        /// Divisor that scales a 0..100 backup reading into its share of the bar: 2 when the two
        /// device backups split the bar, 3 when the photo copy takes the first third.
        /// </summary>
        private int _progresVernier = 2;
        /// <summary>
        /// Number of photo files PreparePhotoData found under backupPhotoPath; it sizes the photo
        /// sync and is added to the media total.
        /// </summary>
        private int _restorePhotos;
        /// <summary>
        /// Visible step index: 0 while backing up, 1 while cloning databases and restoring, 2 while
        /// syncing media. It sets the step colors and decides what StopCloneData may stop.
        /// </summary>
        private int _setupVernier;
        /// <summary>
        /// Backup folders of the source and target devices, filled through ref by BackupDeviceData
        /// and read by the database clone and the restore.
        /// </summary>
        private string sourceDeviceBackupFilePath = "";
        private string targetDeviceBackupFilePath = "";
        private DeviceItemViewModel _targetDeviceVM;

        private List<MenuItemModel> _selectedMenuItems;

        /// <summary>
        /// Media transfer created in CloneDataToDevice; StopCloneData stops it during step 2.
        /// </summary>
        private ToDeviceViewModel _cloneToDeviceVM;
        /// <summary>
        /// Progress offset at which the current device backup starts; its scaled readings are added
        /// on top of the work already shown.
        /// </summary>
        private double _currNumber;
        /// <summary>
        /// Photo sync created in SyncBackupPhotos; kept so the completion handler can detach its
        /// events.
        /// </summary>
        private AbstractProgress _iProgress;
        /// <summary>
        /// Set to true by CommonCloseWindow as the clone window closes.
        /// </summary>
        private bool _forciblyStop;
        public bool ForciblyStop
        {
            get { return _forciblyStop; }
            set { _forciblyStop = value; }
        }

        private string _restoreName = "";

        public string RestoreName
        {
            get { return _restoreName; }
            set { _restoreName = value; }
        }

        private string _backupName = "";

        public string BackupName
        {
            get { return _backupName; }
            set { _backupName = value; }
        }

        /// <summary>
        /// Step label colors bound by the view. SetUITipsFontColor changes them as _setupVernier
        /// advances, and each setter raises PropertyChanged so the bound text updates.
        /// </summary>
        private string _firstStepColor = "#a3a3a3";

        public string FirstStepColor
        {
            get { return _firstStepColor; }
            set
            {
                _firstStepColor = value;
                OnPropertyChanged("FirstStepColor");
            }
        }

        private string _secondStepColor = "#a3a3a3";

        public string SecondStepColor
        {
            get { return _secondStepColor; }
            set
            {
                _secondStepColor = value;
                OnPropertyChanged("SecondStepColor");
            }
        }

        private string _thirdStepColor = "#a3a3a3";

        public string ThirdStepColor
        {
            get { return _thirdStepColor; }
            set
            {
                _thirdStepColor = value;
                OnPropertyChanged("ThirdStepColor");
            }
        }

        #region 构造函数

        /// <summary>
        /// Only stores the devices and the selection, and also sets the base class targetPod so
        /// shared transfer code sees the target. Work begins in StartProgress.
        /// </summary>
        public CloneViewModel(DeviceItemViewModel targetDeviceItemVM, List<MenuItemModel> selectedMenuItems,
            IPod sourceiPod, IPod targetiPod)
        {
            _targetDeviceVM = targetDeviceItemVM;
            _selectedMenuItems = selectedMenuItems;
            _curriPod = sourceiPod;
            _targetIpod = targetiPod;
            this.targetPod = targetiPod;
        }

        /// <summary>
        /// Returns false when the target view model or the target device is missing, which makes
        /// StartProgress show an error and close without a result window. On success it sets the
        /// second step's label.
        /// </summary>
        private bool InitCloneData()
        {
            if (_targetDeviceVM == null)
            {
                LogMessager.WriteInfo("----error----:clone selectedDeviceItem is null");
                return false;
            }
            if (_targetIpod == null)
            {
                LogMessager.WriteInfo("Clone target Device Pod find not!");
                return false;
            }
        SecondStepText = LanguageResManager.GetResourceValue("Clone_id_22");
            return true;
        }

        private void TestCloneCode()
        {
            sourceDeviceBackupFilePath =
                @"C:\Users\testuser\AppData\Roaming\Apple Computer\MobileSync\Backup\40a4304ee1a84262bb23df528ea0228223dd49e1";
            targetDeviceBackupFilePath =
                @"C:\Users\testuser\AppData\Roaming\Apple Computer\MobileSync\Backup\accceea3ff114f1ec95e4d174e838326c441748d";

            if (!CheckTargetIpodFreeSpace(targetDeviceBackupFilePath, _targetIpod))
            {
                return;
            }
            try
            {
                bool isBothIphone = false;
                string targetFamily = _targetIpod.DeviceInfo.Family.ToString();
                string sourceFamily = _curriPod.DeviceInfo.Family.ToString();
                if (!string.IsNullOrEmpty(targetFamily) && !string.IsNullOrEmpty(sourceFamily) && targetFamily.ToLower().Contains("iphone") &&
                    sourceFamily.ToLower().Contains("iphone"))
                {
                    isBothIphone = true;
                }

                string sourceBackupIOSVersion = _curriPod.DeviceInfo.Version;
                string targetBackupIOSVersion = _targetIpod.DeviceInfo.Version;

                CloneDeviceDatabase(sourceDeviceBackupFilePath, targetDeviceBackupFilePath, sourceBackupIOSVersion,
                    targetBackupIOSVersion, _selectedMenuItems, isBothIphone);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 覆写执行方法

        //开始执行克隆流程
        public override void StartProgress()
        {
            // The device checks and UI setup run on the calling thread; everything after them runs
            // on backupThread, so the long backup does not block the dispatcher.
            if (InitCloneData())
            {
                menuItem = MenuItemCategory.Other;
                ControlTargetImage(OperatingType.Clone);
                StartTransferTimer();
                StartTransferAnimation(0);
                string targetDeviceName = _targetIpod.DeviceInfo.DeviceName;
                SetCloneDeviceName(targetDeviceName);
                SetUITipsFontColor();
                // The bar starts at 0 of 100; the photo step and the two backups fill it in shares
                // set by _progresVernier.
                InitProgressValue(0, 100);
                ProgressText = string.Format("{0}/{1}", _currCount, _totalCount);
                Thread backupThread = new Thread(() =>
                {
                    Thread.Sleep(1000);

                    // When no selected item is a photo item, the target's photo library is saved
                    // to a local folder first and the bar is split three ways: photos, source
                    // backup, target backup.
                    if (!CheckSelectPhotos())
                    {
                        LogMessager.WriteInfo("Backup target device Photolibrary while clone!");
                        _backupPhotos = true;
                        _progresVernier = 3;
                        string message =
                            string.Format(LanguageResManager.GetResourceValue("Clone_id_28"), targetDeviceName);
                        SetCurrProgressMessage(message);
                        // A failed photo backup ends the clone here with an error and no result
                        // window.
                        if (!BackupPhotoLibrary())
                        {
                            LogMessager.WriteInfo("Backup photolibrary failed while clone.");
                            OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_29"));
                            CloseCloneWindows(false);
                            return;
                        }
                    }
                    else
                    {
                        _progresVernier = 2;
                    }
                    // Whatever the photo step reached becomes the base for the source backup's
                    // progress; without a photo step it is 0.
                    _currNumber = _currCount;
                    // A stop requested during the photo step, before any backup tool exists, is
                    // honored here instead of starting the backup.
                    if (_isStop)
                    {
                        CloseCloneWindows(false);
                    }
                    else
                    {
                        BackupSourceDevice();
                    }
                })
                {
                    Name = "backupThread"
                };
                backupThread.Start();
            }
            else
            {
                OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_30"));
                CloseCloneWindows(false);
            }
        }

        /// <summary>
        /// Sets the long and short window titles. Example: a 25-character name is cut to its first
        /// 19 characters plus "..." in the short title. A name of 19 characters or fewer is shown
        /// with the family suffix from rDeviceName, the same as in the full title.
        /// </summary>
        private void SetCloneDeviceName(string targetDeviceName)
        {
            string messageTitleFullName = rDeviceName(targetDeviceName, _targetIpod);
            MessageFullTitle = string.Format(LanguageResManager.GetResourceValue("Clone_id_1"), messageTitleFullName);
            if (targetDeviceName.Length > 19)
            {
                targetDeviceName = targetDeviceName.Substring(0, 19) + "...";
            }
            else
            {
                targetDeviceName = messageTitleFullName;
            }
            MessageTitle = string.Format(LanguageResManager.GetResourceValue("Clone_id_1"), targetDeviceName);
        }

        public override void StopProgress()
        {
        }

        #endregion

        #region 关闭执行方法

        //退出克隆流程
        public void CloseCloneWindows()
        {
            CommonCloseWindow(true);
        }

        public void CloseCloneWindows(bool isOpenResult)
        {
            CommonCloseWindow(isOpenResult);
        }

        /// <summary>
        /// Marks the clone as forcibly stopped, then on the UI thread closes the transfer window
        /// and, when asked, shows the clone result dialog modally. Invoke blocks the calling worker
        /// until that dialog closes.
        /// </summary>
        private void CommonCloseWindow(bool isOpenResult)
        {
            ForciblyStop = true;

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (TransferWinObject != null)
                {
                    TransferWinObject.Close();
                }

                if (isOpenResult)
                {
                    // The result window is tagged with the serial number of the device now shown
                    // in the main window. It is owned by the main window when there is one, and
                    // kept on top otherwise.
                    ResultViewModel resultVM = new ResultViewModel(ResultEnum.Clone);
                    ResultWinodw resultWin = new ResultWinodw();
                    var mainVM = MainViewManager.getInstence().MainWindowVM;
                    if (mainVM != null)
                    {
                        if (mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                        {
                            resultWin.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                    }
                    resultWin.DataContext = resultVM;
                    MainWindow mainWin = MainViewManager.getInstence().MainWindowObject;
                    if (mainWin != null)
                    {
                        resultWin.Owner = mainWin;
                    }
                    else
                    {
                        resultWin.Topmost = true;
                    }
                    resultWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    resultWin.ShowDialog();
                }
            }));
        }

        //点击小图中的 X 图标
        public void StopCloneData()
        {
            // Handles the close button by step. During backups the running backup is killed and
            // the window closes with results. During the sync step the media transfer is told to
            // stop. During step 1 an error window is shown and nothing is stopped.
            if (_setupVernier == 0)
            {
                if (OpenConfirmWindows(LanguageResManager.GetResourceValue("Clone_id_33")))
                {
                    // Before the first backup tool exists the request is only flagged;
                    // StartProgress's worker checks _isStop after the photo step and closes then.
                    if (deviceBackupTool == null)
                    {
                        _isStop = true;
                        return;
                    }
                    deviceBackupTool.KilliMobieBackUp();
                    this.CloseCloneWindows();
                }
            }
            else if (_setupVernier == 2)
            {
                if (OpenConfirmWindows(LanguageResManager.GetResourceValue("Clone_id_32")))
                {
                    // If the media transfer has not been created yet, CloneSyncData sees the flag
                    // and closes instead of starting it.
                    if (_cloneToDeviceVM == null)
                    {
                        _isStop = true;
                        return;
                    }
                    _cloneToDeviceVM.StopProgress();
                }
            }
            else
            {
                OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_31"));
            }
        }

        #endregion

        /// <summary>
        /// Finds the target device's cached photo pages in the main window, groups its photos by
        /// album and copies them to disk. Returns false when the device page, the cache entry,
        /// either photo page or the photo manager is missing, or when the copy reports failure.
        /// </summary>
        private bool BackupPhotoLibrary()
        {
            LogMessager.WriteInfo("Backup photolibrary start.");
            bool result = false;
            MainWindowViewModel mainWinQM = MainViewManager.getInstence().MainWindowVM;
            DeviceManageViewModel deviceManageVM = mainWinQM.GetDeviceManageViewModel(_targetIpod);
            if (deviceManageVM != null)
            {
                CachePageModel currCachePageModel = deviceManageVM.CachePageList.Find(c => c.SerialNo == _targetIpod.DeviceInfo.SerialNumber);
                if (currCachePageModel != null)
                {
                    PhotoAlbumViewModel photoAlbum = null;
                    PhotoViewModel photoLibrary = null;
                    // Both the library page and the albums page are needed; GetBackupPhotos
                    // returns null if either is absent.
                    var photoLibrarys = currCachePageModel.GetPageViewModel(MenuItemCategory.PhotoLibrary.ToString());
                    if (photoLibrarys != null && photoLibrarys is PhotoViewModel)
                    {
                        photoLibrary = photoLibrarys as PhotoViewModel;
                    }

                    var photoAlbums = currCachePageModel.GetPageViewModel(MenuItemCategory.MyAlbums.ToString());
                    if (photoAlbums != null && photoAlbums is PhotoAlbumViewModel)
                    {
                        photoAlbum = photoAlbums as PhotoAlbumViewModel;
                    }

                    int photoNumber = 0;
                    long photoSize = 0;
                    LogMessager.WriteInfo("Get photolist from photomanager while clone.");
                    var backupPhotoDict = GetBackupPhotos(photoLibrary, photoAlbum, ref photoNumber, ref photoSize);
                    if (backupPhotoDict != null && backupPhotoDict.Count() > 0)
                    {
                        result = StartBackupPhotoLibrary(backupPhotoDict, photoSize,photoNumber);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Builds a map from folder name to photos: one entry for each non-device album that has
        /// photos, then a "My Pictures" entry holding every library photo found in none of those
        /// albums. photoNumber and photoSize are added to, not reset.
        /// </summary>
        private Dictionary<string, List<NewPhoto>> GetBackupPhotos(PhotoViewModel photoLibrary, PhotoAlbumViewModel photoAlbums, ref int photoNumber, ref long photoSize)
        {
            if (photoAlbums == null || photoLibrary == null)
            {
                return null;
            }
            PhotoManager photoManager = photoAlbums.GetPhotoManagerObject();
            if (photoManager == null)
            {
                return null;
            }

            var photoKeyList = new List<int>();
            var photodict = new Dictionary<string, List<NewPhoto>>();
            foreach (var item in photoAlbums.PhotoAlbums)
            {
                // Device albums are skipped, so their photos land in "My Pictures" unless a
                // collected album also holds them.
                if (item.IsDeviceAlbum)
                {
                    continue;
                }

                var album = photoManager.PhotoAlbumList.Find(p => p.Key == item.AlbumKey);
                if (album == null)
                {
                    continue;
                }
                var currPhotoList = photoManager.GetPhotoInfoByAlbum(album);
                if (currPhotoList == null || currPhotoList.Count <= 0)
                {
                    continue;
                }
                // Album titles can repeat, and a repeated title gets a numeric suffix. Example: a
                // third album titled Trip, after Trip and Trip_0, tries Trip_0, finds it taken,
                // and settles on Trip_1.
                string photoKey = "";
                if (!photodict.ContainsKey(item.AlbumTitle))
                {
                    photoKey = item.AlbumTitle;
                }
                else
                {
                    int i = 0;
                    do
                    {
                        photoKey = item.AlbumTitle + "_" + i;
                        i++;
                    } while (photodict.ContainsKey(photoKey));
                }
                foreach (var photoItem in currPhotoList)
                {
                    photoKeyList.Add(photoItem.Key);
                }
                // Photos are counted per album, so a photo held by two albums is counted and sized
                // twice and copied into both folders.
                photoNumber = photoNumber + currPhotoList.Count;
                photoSize = photoSize + currPhotoList.Sum(p => p.FileSize);
                photodict.Add(photoKey, currPhotoList);
            }

            var allPhotoList = photoLibrary.photosList;
            var otherPhotos = new List<NewPhoto>();
            foreach (var item in allPhotoList)
            {
                // Find on a list of ints returns 0 when nothing matches, so result <= 0 marks a
                // photo that belongs to none of the collected albums.
                var result = photoKeyList.Find(p => p == item.Key);
                if (result <= 0)
                {
                    otherPhotos.Add(item);
                }
            }

            photoSize = photoSize + otherPhotos.Sum(p => p.FileSize);
            photoNumber = photoNumber + otherPhotos.Count;
            photodict.Add("My Pictures", otherPhotos);
            return photodict;
        }


        /// <summary>
        /// Copies the grouped photos into a fresh folder under the configured backup folder, or
        /// under My Pictures when none is set, and advances the bar per photo. Returns false when
        /// the drive lacks room for photoSize bytes. A stop request and per-photo IO errors still
        /// return true.
        /// </summary>
        private bool StartBackupPhotoLibrary(Dictionary<string, List<NewPhoto>> backupPhotoDict, long photoSize,int photoNumber)
        {
            var setModel = SettingModel.GetInstance();
            this.backupPhotoPath =setModel.BackupPhotoDefaultFolder;
            if (string.IsNullOrEmpty(backupPhotoPath))
            {
                backupPhotoPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            this.backupPhotoPath = Path.Combine(this.backupPhotoPath, "AnyTrans Backup Photos");
            // With nothing to copy, the photo share of the bar is marked done at once. Example:
            // with _progresVernier 3, the integer division 100 / 3 gives 33.
            if (photoNumber == 0)
            {
                this._currCount = 100 / this._progresVernier;
                SetCurrProgressMoving();
                return true;
            }
            // An existing backup folder is kept by renaming it with its creation date and time. If
            // that name is taken, the current date and time are used instead, and a new empty
            // folder is created in its place.
            if (!Directory.Exists(this.backupPhotoPath))
            {
                Directory.CreateDirectory(backupPhotoPath);
            }
            else
            {
                DirectoryInfo dirInfo = new DirectoryInfo(this.backupPhotoPath);
                string newName = this.backupPhotoPath + "-" + dirInfo.CreationTime.ToString("yyyyMMdd") + "-" +
                                 dirInfo.CreationTime.ToString("HHmmss");
                if (Directory.Exists(newName))
                {
                    newName = this.backupPhotoPath + "-" + DateTime.Now.ToString("yyyyMMdd") + "-" + DateTime.Now.ToString("HHmmss");
                }
                dirInfo.MoveTo(newName);
                Directory.CreateDirectory(backupPhotoPath);
            }
            // Free space is checked on the drive that holds the folder, against the summed file
            // sizes from GetBackupPhotos.
            DriveInfo dirInfos = new DriveInfo(Path.GetPathRoot(backupPhotoPath));
            if (dirInfos.AvailableFreeSpace> photoSize)
            {
                int currNumber = 0;
                foreach (var dictItem in backupPhotoDict)
                {
                   string albumName= DirectoryNameValidater.CorrectFileName(dictItem.Key);

                   // Windows reserves AUX as a device name, so a folder with that name cannot be
                   // created; the album folder gets a different name.
                   if (albumName == "Aux")
                   {
                       albumName = "Auxs";
                   }
                    string albumPath = Path.Combine(backupPhotoPath, albumName);
                    if (!Directory.Exists(albumPath))
                    {
                        Directory.CreateDirectory(albumPath);
                    }
                    // A stop request ends the copy: the inner check leaves the current album, and
                    // this check ends the outer loop at the next album.
                    if (_isStop)
                    {
                        break;
                    }
                    foreach (var photoItem in dictItem.Value)
                    {
                        // Photos whose path is not found on the device are skipped without
                        // counting, so the bar can stop short of its share.
                        if (_targetIpod.FileSystem.FileExists(photoItem.FilePath))
                        {
                            try
                            {
                                if (_isStop)
                                {
                                    break;
                                }
                                string photoName = DirectoryNameValidater.CorrectFileName(photoItem.FileName);
                                string showMessage = string.Format("Backup {0} ", photoName);
                                SetCurrProgressMessage(showMessage);
                                string destPath = Path.Combine(albumPath, photoName);
                                _targetIpod.FileSystem.CopyFileFromDevice(photoItem.FilePath, destPath);
                                currNumber++;
                                // Progress takes a third of the bar. Example: 5 of 20 photos gives
                                // 0.25, times 100 is 25, and the integer division 25 / 3 gives 8.
                                this._currCount = Convert.ToInt32(Math.Round((double)currNumber / (double)photoNumber, 2) * 100) / 3;
                                SetCurrProgressMoving();
                                Thread.Sleep(100);
                            }
                            catch (IOException ex)
                            {
                                // A failed copy is logged and skipped, and the loop goes on with
                                // the next photo.
                                LogMessager.WriteInfo("copy photo error:"+ex.ToString());
                            }
                        }
                    }
                }
                return true;
            }
            // Not enough room: an error is shown and false is returned, which StartProgress turns
            // into a failed clone.
            OpenErrorWindows(LanguageResManager.GetResourceValue("Common_id_16"));
            return false;
        }

        //备份设备数据
        private void BackupSourceDevice()
        {
            // Step 0 begins. _backupVernier 0 tells the shared handlers that the source is being
            // backed up, and its completion chains to BackupTargetDevice.
            _isBackupDevices = true;
            _backupVernier = 0;
            _setupVernier = 0;
            BackupName = _curriPod.DeviceInfo.DeviceName;
            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_2"), BackupName);
            SetCurrProgressMessage(message);
            BackupDeviceData(_curriPod, ref sourceDeviceBackupFilePath, false);

        }

        private void BackupTargetDevice()
        {
            _isBackupDevices = true;
            // _backupVernier 1 makes the value handler add one to each reading and makes
            // completion go on to StartCloneDeviceData. The completion handler set _currNumber to
            // the source backup's end point before calling this.
            _backupVernier = 1;
            BackupName = _targetIpod.DeviceInfo.DeviceName;
            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_2"), BackupName);
            SetCurrProgressMessage(message);
            BackupDeviceData(_targetIpod, ref targetDeviceBackupFilePath,false);
        }

        /// <summary>
        /// Creates a new backup tool for the device, subscribes the shared handlers before starting
        /// it, and writes the backup folder through backupDevicePath. On a first attempt an
        /// existing folder at that path is renamed away; on a retry it is left in place for the
        /// restarted backup. Any exception shows an error and closes without a result window.
        /// </summary>
        private void BackupDeviceData(IPod iPod, ref string backupDevicePath,bool isRetry)
        {
            deviceBackupTool = new DeviceBackUp(iPod.DeviceInfo.SerialNumberForHashing, PipeType.Backup);
            deviceBackupTool.ProgressValueEvent += sourceDeviceBackupTool_ProgressValueEvent;
            deviceBackupTool.ProgressErrorEvent += sourceDeviceBackupTool_ProgressErrorEvent;
            deviceBackupTool.ProgressCompleteEvent += sourceDeviceBackupTool_ProgressCompleteEvent;
            try
            {
                // The destination is derived from the device's hashing serial number by
                // BackupAndRestoreTool.
                string destBackupPath = BackupAndRestoreTool.CreateInfoPlistOutPutPath(iPod.DeviceInfo.SerialNumberForHashing);
                if (!isRetry && Directory.Exists(destBackupPath))
                {
                    BackupAndRestoreTool.RenameOldBackupFolder(destBackupPath);
                }
                backupDevicePath = destBackupPath;
                deviceBackupTool.PrepareBackUp();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----error----:Clone Backup device unknow error:" + ex.Message.ToString());
                string errorMessage = string.Format(LanguageResManager.GetResourceValue("Clone_id_26"), iPod.DeviceInfo.DeviceName);
                OpenErrorWindows(errorMessage);
                this.CloseCloneWindows(false);
            }
        }


        /// <summary>
        /// Maps a backup tool reading onto the shared bar. Example: with _progresVernier 2 and
        /// _currNumber 0, a reading of 57 gives 57 / 2 = 28 by integer division. During the target
        /// backup, with _currNumber 50, the same reading gives 78, plus one, so 79.
        /// </summary>
        private void sourceDeviceBackupTool_ProgressValueEvent(int provalue)
        {

            if (_isBackupDevices)
            {
                double value = provalue / _progresVernier + _currNumber;
                
                // After a retry the restarted tool reports low values again; readings below what
                // is already shown are dropped so the bar does not move back.
                if (_isRetryBackup && value < this._currCount)
                {
                    return;
                }
                this._currCount =value;
                if (_backupVernier == 1)
                {
                    this._currCount++;
                }
                SetCurrProgressMoving();
            }
            else
            {
                if (_backupVernier == -2)
                {
                    // During the restore the raw reading, shifted down by 5, is shown directly on
                    // the 0..100 bar; SetCurrProgressMoving ignores the negative values from
                    // readings below 5.
                    this._currCount = provalue - 5;
                    SetCurrProgressMoving();
                }
            }
        }

        /// <summary>
        /// Detaches from the finished tool, then advances the chain by _backupVernier: the source
        /// backup leads to the target backup, the target backup to the database clone and restore,
        /// and the restore to a closing message. When the error handler has cleared _executeClone,
        /// the backup steps close without a result, and the restore step kills the tool and closes.
        /// </summary>
        private void sourceDeviceBackupTool_ProgressCompleteEvent()
        {
            if (deviceBackupTool != null)
            {
                deviceBackupTool.ProgressValueEvent -= sourceDeviceBackupTool_ProgressValueEvent;
                deviceBackupTool.ProgressErrorEvent -= sourceDeviceBackupTool_ProgressErrorEvent;
                deviceBackupTool.ProgressCompleteEvent -= sourceDeviceBackupTool_ProgressCompleteEvent;
            }
            // A retried backup that completes counts as a success, even though the earlier error
            // cleared _executeClone.
            if (_isRetryBackup && !_executeClone)
            {
                _executeClone = true;
            }
            if (_isBackupDevices && _backupVernier == 0)
            {
                if (_executeClone)
                {
                    // The source backup's end point becomes the offset for the target backup's
                    // readings.
                    _currNumber = this._currCount;
                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_5"), BackupName);
                    SetCurrProgressMessage(message);
                    BackupTargetDevice();
                }
                else
                {
                    CloseCloneWindows(false);
                }
            }
            else if (_isBackupDevices && _backupVernier == 1)
            {
                if (_executeClone)
                {
                    SetProgressTextWait();
                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_5"), BackupName);
                    SetCurrProgressMessage(message);

                    StartCloneDeviceData();
                }
                else
                {
                    CloseCloneWindows(false);
                }
            }
            else
            {
                if (_backupVernier == -2)
                {
                    if (_executeClone)
                    {
                        string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_6"), this.RestoreName);
                        SetCurrProgressMessage(message);
                        // The message naming the restored device stays up for 200 ms before the
                        // next message replaces it.
                        System.Threading.Thread.Sleep(200);
                        SetCurrProgressMessage(LanguageResManager.GetResourceValue("Clone_id_20"));
                    }
                    else
                    {
                        _isStop = true;
                        deviceBackupTool.KilliMobieBackUp();
                        CloseCloneWindows(false);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the clone as failed, detaches the value and error handlers, and branches on the
        /// first parameter read as a string code. Codes -35 and -30 ask about a retry on the UI
        /// thread and restart the same backup with isRetry true, chosen by _backupVernier; during
        /// the restore a retry starts nothing. Code -37 is only logged. Any other code shows a
        /// backup or restore error, chosen by _isBackupDevices.
        /// </summary>
        private void sourceDeviceBackupTool_ProgressErrorEvent(string messID, params object[] parms)
        {
            this._executeClone = false;
            if (deviceBackupTool != null)
            {
                deviceBackupTool.ProgressValueEvent -= sourceDeviceBackupTool_ProgressValueEvent;
                deviceBackupTool.ProgressErrorEvent -= sourceDeviceBackupTool_ProgressErrorEvent;
            }
            LogMessager.WriteInfo(messID);

            // A null parms gives an empty code and falls through to the generic error branch.
            string result = (parms != null) ? parms[0].ToString() : "";

            if (result == "-37")
            {
                LogMessager.WriteInfo("Find my device no closed!");
            }
            else if (result == "-35")
            {
                var dispatcher = Application.Current.Dispatcher;
                dispatcher.Invoke((Action)(() =>
                {
                    string message = String.Format(LanguageResManager.GetResourceValue("Clone_id_40"), BackupName);
                    var retry = ToolsHelperView.OpenConfirmWindow(message, ButtonType.RetryCancel);
                    if (retry)
                    {
                        // The failed tool is killed before the new BackupDeviceData call creates
                        // and starts a replacement.
                        deviceBackupTool.KilliMobieBackUp();
                        _isRetryBackup = true;
                        if (_backupVernier == 0)
                        {
                            BackupDeviceData(_curriPod, ref this.sourceDeviceBackupFilePath, true);
                        }
                        else if (_backupVernier == 1)
                        {
                            BackupDeviceData(_targetIpod, ref this.targetDeviceBackupFilePath, true);
                        }
                    }
                }));
            }
            else if (result == "-30") 
            {
                // For -30 the completion handler is also detached, so the failed tool cannot
                // advance the chain. Cancel here closes the window without a result, while Cancel
                // for -35 leaves the window open.
                deviceBackupTool.ProgressCompleteEvent -= sourceDeviceBackupTool_ProgressCompleteEvent;
                var dispatcher = Application.Current.Dispatcher;

                dispatcher.Invoke((Action)(() =>
                {
                    string message = String.Format(LanguageResManager.GetResourceValue("Clone_id_36"), BackupName);
                    var retry = ToolsHelperView.OpenConfirmWindow(message, ButtonType.RetryCancel);
                    if (retry)
                    {
                        deviceBackupTool.KilliMobieBackUp();
                        _isRetryBackup = true;
                        if (_backupVernier == 0)
                        {
                            BackupDeviceData(_curriPod, ref this.sourceDeviceBackupFilePath, true);
                        }
                        else if (_backupVernier == 1)
                        {
                            BackupDeviceData(_targetIpod, ref this.targetDeviceBackupFilePath, true);
                        }
                    }
                    else
                    {
                        CloseCloneWindows(false);
                    }
                }));
            }
            else
            {
                // The error is only shown here. The completion handler stays attached and, with
                // _executeClone false, closes the window if the tool still reports completion.
                if (_isBackupDevices)
                {
                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_26"), BackupName);
                    OpenErrorWindows(message);
                }
                else
                {
                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_27"), RestoreName);
                    OpenErrorWindows(message);
                }
            }
        }

        //初始化克隆相关数据
        private void StartCloneDeviceData()
        {
            // Step 1: checks that the selection and both backup folders exist, resets the bar to a
            // waiting state, compares the two system versions, lets the database tool work on the
            // backups, then starts the restore. A version comparison that returns null, or any
            // exception, ends the clone with an error and no result window.
            if (_selectedMenuItems == null)
            {
                LogMessager.WriteInfo("----error----:not select clone data items.");
                OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_30"));
                CloseCloneWindows(false);
                return;
            }
            if (string.IsNullOrEmpty(sourceDeviceBackupFilePath) || string.IsNullOrEmpty(targetDeviceBackupFilePath))
            {
                LogMessager.WriteInfo("----error----:clone step while backup two device error backup path is null.");
                OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_30"));
                CloseCloneWindows(false);
                return;
            }
            // The second step label is highlighted and the bar shows a waiting counter while the
            // databases are cloned.
            _setupVernier = 1;
            SetUITipsFontColor();
            SetCurrProgressMessage(LanguageResManager.GetResourceValue("Clone_id_31"));
            InitProgressValue(0, 100);
            SetProgressTextWait();
            try
            {
                bool isBothIphone = false;
                // isBothIphone needs both device families to contain "iphone"; it is passed on to
                // the database tool.
                string targetFamily = _targetIpod.DeviceInfo.Family.ToString();
                string sourceFamily = _curriPod.DeviceInfo.Family.ToString();
                if (!string.IsNullOrEmpty(targetFamily) && !string.IsNullOrEmpty(sourceFamily) && targetFamily.ToLower().Contains("iphone") &&
                    sourceFamily.ToLower().Contains("iphone"))
                {
                    isBothIphone = true;
                }

                string sourceBackupIOSVersion = _curriPod.DeviceInfo.Version;
                string targetBackupIOSVersion = _targetIpod.DeviceInfo.Version;
                // The returned value, held as isLowToHigh, chooses which backup
                // StartRestoreCloneDataToDevice restores; null means the versions could not be
                // compared.
                bool? isLowToHigh = Utils.CheckCloneIsHighToLow(_curriPod.DeviceInfo.Version, _targetIpod.DeviceInfo.Version);
                if (isLowToHigh == null)
                {
                    LogMessager.WriteInfo("Restore Device Error. Check Device Version Failed!");
                    OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_18"));
                    CloseCloneWindows(false);
                    return;
                }

                // The database clone runs synchronously on this worker thread, so it finishes
                // before the restore starts.
                CloneDeviceDatabase(sourceDeviceBackupFilePath, targetDeviceBackupFilePath, sourceBackupIOSVersion,
                    targetBackupIOSVersion, _selectedMenuItems, isBothIphone);
                StartRestoreCloneDataToDevice(isLowToHigh);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Clone dead error clone device database error. exception:" + ex.Message.ToString());
                OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_18"));
                CloseCloneWindows(false);
            }
        }

        /// <summary>
        /// Turns the selected menu categories into database identifiers and unconditionally adds
        /// KBook, KVocabulary and KNewSpapers. It copies app documents when verifyItems is not
        /// empty and the version check returns false, then runs DBCloneTool over the two backup
        /// folders. Per-database results reach ResultDataManager through
        /// cloneTool_CloneDataResultEvent, and the message handler is detached once the call
        /// returns.
        /// </summary>
        private void CloneDeviceDatabase(string sourceBackupPath, string targetBackupPath, string sourceBackupIosVersion,
            string targetdBackupIosVersion, List<MenuItemModel> selectedMenuItems, bool isBothIphone)
        {
            List<BackupDataBaseEnum> backupItems = new List<BackupDataBaseEnum>();
            List<ApplicationItemViewModel> appVM = new List<ApplicationItemViewModel>();
            foreach (MenuItemModel model in selectedMenuItems)
            {
                // Null entries and categories with no mapping here add nothing; a category
                // selected twice adds its identifier twice.
                if (model != null)
                {
                    if (model.ItemCategory == MenuItemCategory.Bookmarks)
                    {
                        backupItems.Add(BackupDataBaseEnum.Safari);
                    }
                    if (model.ItemCategory == MenuItemCategory.Calendar)
                    {
                        backupItems.Add(BackupDataBaseEnum.Calendars);
                    }
                    if (model.ItemCategory == MenuItemCategory.Contacts)
                    {
                        backupItems.Add(BackupDataBaseEnum.Contacts);
                    }
                    if (model.ItemCategory == MenuItemCategory.CallHistory)
                    {
                        backupItems.Add(BackupDataBaseEnum.Calls);
                    }
                    if (model.ItemCategory == MenuItemCategory.Message)
                    {
                        backupItems.Add(BackupDataBaseEnum.Sms);
                    }
                    if (model.ItemCategory == MenuItemCategory.Notes)
                    {
                        backupItems.Add(BackupDataBaseEnum.Notes);
                    }
                    if (model.ItemCategory == MenuItemCategory.VoiceMail)
                    {
                        backupItems.Add(BackupDataBaseEnum.Voicemail);
                    }
                    if (model.ItemCategory == MenuItemCategory.CameraRoll)
                    {
                        backupItems.Add(BackupDataBaseEnum.CameraRoll);
                    }
                }
            }

            backupItems.Add(BackupDataBaseEnum.KBook);
            backupItems.Add(BackupDataBaseEnum.KVocabulary);
            backupItems.Add(BackupDataBaseEnum.KNewSpapers);

            ApplicationManager appManager = new ApplicationManager();

            // App documents are copied only when the version check returns false, the case in
            // which StartRestoreCloneDataToDevice restores the target's own backup.
            if (verifyItems.Count > 0)
            {
                bool? lowToHigh = Utils.CheckCloneIsHighToLow(_curriPod.DeviceInfo.Version, _targetIpod.DeviceInfo.Version);
                if (!lowToHigh.Value)
                {
                    CopyAppDocumentToTargetDevice(sourceBackupPath, targetBackupPath);
                }
            }
            DBCloneTool cloneTool = new DBCloneTool();
            cloneTool.sourceDeviceName = _curriPod.DeviceInfo.DeviceName;
            cloneTool.targetDeviceName = _targetIpod.DeviceInfo.DeviceName;
            cloneTool.CloneDataResultEvent += cloneTool_CloneDataResultEvent;
            cloneTool.MessageNotificationEvent += cloneTool_MessageNotificationEvent;
            CloneBaseModel cloneBaseModel = new CloneBaseModel();
            cloneBaseModel.SourceBackupPath = sourceBackupPath;
            cloneBaseModel.TargetBackupPath = targetBackupPath;
            cloneBaseModel.SourceIOSVersion = sourceBackupIosVersion;
            cloneBaseModel.TargetIOSVersion = targetdBackupIosVersion;
            cloneBaseModel.SelectedBackupDBs = backupItems;
            cloneBaseModel.IsBothIphone = isBothIphone;
             cloneTool.CopyDBWhileCloneData(cloneBaseModel);
            cloneTool.MessageNotificationEvent -= cloneTool_MessageNotificationEvent;
        }

        /// <summary>
        /// Loads the MBDB data of the backups, fills in application data for verifyItems, and
        /// copies each app's domain and each of its group domains from the source backup into the
        /// target backup. It rewrites the target backup's MBDB file once, after all copies.
        /// </summary>
        private void CopyAppDocumentToTargetDevice(string sourceBackupPath, string targetBackupPath)
        {
            ApplicationManager appManager = new ApplicationManager();
            appManager._ipod = _curriPod;
            appManager._targetipod = _targetIpod;
            appManager.targetBackupPath = targetBackupPath;
            appManager.backupDevicePath = sourceBackupPath;
            appManager.InitMbdbFileData();
            appManager.GetApplicationData(_curriPod, verifyItems);

            foreach (var itemVM in verifyItems)
            {
                if (!string.IsNullOrEmpty(itemVM.AppKey))
                {
                    // Backup domain names are built from the keys: "AppDomain-" plus the app key,
                    // and "AppDomainGroup-" plus each group key.
                    string appKey = "AppDomain-" + itemVM.AppKey;
                    appManager.CopyCloneBackupAppDocument(appKey);
                }
                if (itemVM.AppGroupKey != null && itemVM.AppGroupKey.Count > 0)
                {
                    foreach (var appGroupItem in itemVM.AppGroupKey)
                    {
                        var appGroupKey = "AppDomainGroup-" + appGroupItem;
                        appManager.CopyCloneBackupAppDocument(appGroupKey);
                    }
                }
            }
            appManager.UpdateTargetBackupItemMBDBFile();
        }

        /// <summary>
        /// Records each database's outcome, by its enum name, in the shared ResultDataManager as a
        /// success or a failure.
        /// </summary>
        private void cloneTool_CloneDataResultEvent(BackupDataBaseEnum backupEnum, bool isSuccess)
        {
            var resultDataManager = ResultDataManager.getInstence();
            if (isSuccess)
            {
                resultDataManager.AddSuccessToCollection(backupEnum.ToString());
            }
            else
            {
                resultDataManager.AddFailedToCollection(backupEnum.ToString());
            }
        }

        /// <summary>
        /// Formats the progress line with the database's enum name; an empty resource string leaves
        /// the current line unchanged.
        /// </summary>
        private void cloneTool_MessageNotificationEvent(BackupDataBaseEnum backupEnum)
        {
            string languageValue = LanguageResManager.GetResourceValue("Clone_id_25");
            if (!string.IsNullOrEmpty(languageValue))
            {
                SetCurrProgressMessage(string.Format(languageValue, backupEnum));
            }
        }

        /// <summary>
        /// Compares the backup folder's total size with the device's available data space and
        /// returns false when the backup is at least as large. A missing or empty path counts as
        /// size 0.
        /// </summary>
        private bool CheckTargetIpodFreeSpace(string backupPath, IPod restorePod)
        {
            long backupSize = GetDirectorySize(backupPath);
            long restorePodAvailsize = restorePod.DeviceInfo.TotalDataAvailable;
            if (backupSize >= restorePodAvailsize) 
            {
                return false;
            }
            return true;
        }

        private void StartRestoreCloneDataToDevice(bool? lowToHigh)
        {
            // StartCloneDeviceData turns away a null value earlier. In both branches the target's
            // free space is checked against the backup being restored. In the first branch the
            // restore tool is created for the source device, with the target's hashing serial
            // number passed as sourceBackupUUID.
            if (lowToHigh.Value)
            {
                //Low to High Restore backup file to device by Source Device. 
                if (CheckTargetIpodFreeSpace(sourceDeviceBackupFilePath, _targetIpod))
                {
                    RestoreDevice(_curriPod, sourceDeviceBackupFilePath,_targetIpod.DeviceInfo.SerialNumberForHashing);
                }
                else
                {
                    LogMessager.WriteInfo("There is not enough free space in the target device.");
                    OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_11"));
                    CloseCloneWindows(false);
                }
            }
            else
            {
                //High restore backup file to device by Target Device.
                if (CheckTargetIpodFreeSpace(targetDeviceBackupFilePath, _targetIpod))
                {
                    RestoreDevice(_targetIpod, targetDeviceBackupFilePath, null);
                }
                else
                {
                    LogMessager.WriteInfo("There is not enough free space in the target device.");
                    OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_11"));
                    CloseCloneWindows(false);
                }
            }
        }

        /// <summary>
        /// Switches the shared handlers into restore mode (_isBackupDevices false, _backupVernier
        /// -2), resets the bar to 0 of 100, and starts a restore tool for currIpod. An exception
        /// shows a restore error and closes without a result window.
        /// </summary>
        private void RestoreDevice(IPod currIpod,string targetDeviceBackupFilePath,string sourceBackupUUID)
        {
            _isBackupDevices = false;
            _backupVernier = -2;
            InitProgressValue(0, 100);
            this.RestoreName = currIpod.DeviceInfo.DeviceName;
            try
            {
                deviceBackupTool = new DeviceBackUp(currIpod.DeviceInfo.SerialNumberForHashing, PipeType.Restore,sourceBackupUUID);
                deviceBackupTool.ProgressValueEvent += sourceDeviceBackupTool_ProgressValueEvent;
                deviceBackupTool.ProgressErrorEvent += sourceDeviceBackupTool_ProgressErrorEvent;
                deviceBackupTool.ProgressCompleteEvent += sourceDeviceBackupTool_ProgressCompleteEvent;
                deviceBackupTool.PrepareBackUp();
            }
            catch (Exception)
            {
                string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_27"), RestoreName);
                OpenErrorWindows(message);
                CloseCloneWindows(false);
            }
        }

        public void CloneSyncData(List<MenuItemModel> menuItems, IPod sourceIPod, IPod targetIPod, bool isToDevice)
        {
            // The 5 added here is displayed once, and InitProgressValue below then clears the bar
            // for this step.
            _currCount += 5;
            SetCurrProgressMoving();
            _setupVernier = 2;
            SetUITipsFontColor();
            SetProgressTextWait();
            InitProgressValue(0, 0);
            // Saved photos are counted into _restorePhotos before either branch, so the media
            // total can include them.
            if (_backupPhotos)
            {
                PreparePhotoData(backupPhotoPath, ref _restorePhotos);
            }
            if (_isStop)
            {
                CloseCloneWindows();
            }
            else
            {
                // With isToDevice false only the saved photos are synced; when there are none, the
                // window closes with results.
                if (isToDevice)
                {
                    CloneDataToDevice(menuItems, sourceIPod, targetIPod);
                }
                else
                {
                    if (!string.IsNullOrEmpty(backupPhotoPath) && _restorePhotos > 0)
                    {
                        InitProgressValue(0, _restorePhotos);
                        SyncBackupPhotos(targetIPod);
                    }
                    else
                    {
                        CloseCloneWindows(true);
                    }
                }
            }
        }

        /// <summary>
        /// Registers each subfolder of the photo folder that holds files as an album in the shared
        /// PhotoOperateInfo, keyed by folder name, and adds its file count to photoNumber. Files
        /// directly in the root folder are not counted. Returns false for an empty path; a missing
        /// folder returns true with nothing added.
        /// </summary>
        private bool PreparePhotoData(string backupPhotos, ref int photoNumber)
        {
            if (string.IsNullOrEmpty(backupPhotos))
            {
                return false;
            }
            if (Directory.Exists(backupPhotos))
            {
                PhotoOperateInfo photoOperate = PhotoOperateInfo.getInstence();
                string[] albumDir = Directory.GetDirectories(backupPhotos);
                if (albumDir != null && albumDir.Count() > 0)
                {
                    foreach (string eachDir in albumDir)
                    {
                        DirectoryInfo eachDirInfo = new DirectoryInfo(eachDir);
                        string albumName = eachDirInfo.Name;
                        string[] albumFiles = Directory.GetFiles(eachDir);
                        if (albumFiles != null && albumFiles.Count() > 0)
                        {
                            photoNumber = photoNumber + albumFiles.Count();
                            photoOperate.AlbumDictionary.Add(albumName, albumFiles);
                        }
                    }
                }
            }
            return true;
        }

        private void SyncBackupPhotos(IPod iPod)
        {
            // Runs the photo sync on its own thread. It sizes the bar to the photo count if
            // nothing has sized it yet, waits a second, then starts an AirSync in clone mode for
            // photos. The AirSync events drive the messages, the bar and the final close.
            var backupThread = new Thread(() =>
            {
                if (_totalCount == 0)
                {
                    InitProgressValue(0, _restorePhotos);
                }
                Thread.Sleep(1000);
                // Handlers are attached before startProgress, so events raised as soon as the sync
                // starts still reach them.
                _iProgress = new AirSync(iPod, SyncCtrType.CLONE, CalrivioPodLib.CommonEnum.Nodes.photos, true);
                _iProgress.SyncCigErrorMsgEvent+=iProgress_SyncCigErrorMsgEvent;
                _iProgress.FileProgressMessageEvent += iProgress_FileProgressMessageEvent;
                _iProgress.FileErrorMessageEvent += iProgress_FileErrorMessageEvent; 
                _iProgress.FileTotalProgressMessageEvent += iProgress_FileTotalProgressMessageEvent; 
                _iProgress.ProgressFileNameEvent += iProgress_ProgressFileNameEvent; 
                _iProgress.FileProgressCompleteEvent += iProgress_FileProgressCompleteEvent; 
                _iProgress.startProgress();
            }) { Name = "SyncPhotos" };
            backupThread.Start();
        }

        /// <summary>
        /// Detaches the sync handlers, fills the bar, waits a second and closes with the result
        /// window.
        /// </summary>
        private void iProgress_FileProgressCompleteEvent(string messID, params object[] parms)
        {
            if (_iProgress != null)
            {
                _iProgress.FileProgressCompleteEvent -= iProgress_FileProgressCompleteEvent;
                _iProgress.FileProgressMessageEvent -= iProgress_FileProgressMessageEvent;
                _iProgress.FileErrorMessageEvent -= iProgress_FileErrorMessageEvent;
                _iProgress.FileTotalProgressMessageEvent -= iProgress_FileTotalProgressMessageEvent;
                _iProgress.ProgressFileNameEvent -= iProgress_ProgressFileNameEvent;
                _iProgress.FileProgressCompleteEvent -= iProgress_FileProgressCompleteEvent;
            }
            ControlFreeProgress();
            System.Threading.Thread.Sleep(1000);
            CloseCloneWindows();
        }

        private void iProgress_ProgressFileNameEvent(string fileName)
        {
            SetCurrProgressMessage(string.Format(LanguageResManager.GetResourceValue("Clone_id_34"), fileName));
        }

        /// <summary>
        /// Each total-progress event counts as one more finished photo on the bar.
        /// </summary>
        private void iProgress_FileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            _currCount++;
            SetCurrProgressMoving();
        }

        /// <summary>
        /// Both message events turn the id and parameters into text through GetMessageText and show
        /// it as the progress line.
        /// </summary>
        private void iProgress_FileErrorMessageEvent(string messID, params object[] parms)
        {
            string errorMessage = GetMessageText(messID, parms);
            SetCurrProgressMessage(errorMessage);
        }

        private void iProgress_FileProgressMessageEvent(string messID, params object[] parms)
        {
            string value = this.GetMessageText(messID, parms);
            SetCurrProgressMessage(value);
        }

        /// <summary>
        /// Maps the two handled codes to their resource messages before opening the error window.
        /// </summary>
        private void iProgress_SyncCigErrorMsgEvent(int errorCode)
        {
            string message = "";
            if (errorCode == -2)
            {
                message = LanguageResManager.GetResourceValue("Common_id_33");
            }
            else if (errorCode == -1)
            {
                message = LanguageResManager.GetResourceValue("Common_id_34");
            }
            OpenErrorWindows(message);
        }

        /// <summary>
        /// Replaces _targetIpod with the given device, creates the media transfer for the selected
        /// items, and wires its events into the shared bar and messages before starting the copy.
        /// </summary>
        private void CloneDataToDevice(List<MenuItemModel> menuItems, IPod sourceIPod, IPod targetIPod)
        {
            _targetIpod = targetIPod;
            _cloneToDeviceVM = new ToDeviceViewModel(menuItems, sourceIPod, _targetIpod, OperatingType.Clone);
            _cloneToDeviceVM.ReadyCloneToDeviceEvnet += cloneToDeviceVM_ReadyCloneToDeviceEvnet;
            _cloneToDeviceVM.CloneSyncFileNameChangedEvent += cloneToDeviceVM_CloneSyncFileNameChangedEvent;
            _cloneToDeviceVM.CloneSingleSyncProgressEvent += cloneToDeviceVM_CloneSingleSyncProgressEvent;
            _cloneToDeviceVM.CloneAllProgressFinishedEvent += cloneToDeviceVM_CloneAllProgressFinishedEvent;
            _cloneToDeviceVM.CloneSyncErrorEvent += cloneToDeviceVM_CloneSyncErrorEvent;
            _cloneToDeviceVM.CloneStartCopyMediaToDevice();
        }

        void cloneToDeviceVM_CloneSyncErrorEvent(string message)
        {
            OpenErrorWindows(message);
        }

        /// <summary>
        /// The media total is widened by the saved photo count, so one bar covers the media copy
        /// and the photo sync after it. Example: 40 media files and 10 photos give a bar from 0 to
        /// 50.
        /// </summary>
        private void cloneToDeviceVM_ReadyCloneToDeviceEvnet(double currCount, double totlaCount)
        {
            totlaCount = totlaCount + _restorePhotos;
            InitProgressValue(currCount, totlaCount);
        }

        /// <summary>
        /// One step per synced file; the 200 ms pause blocks the thread that raised the event after
        /// each step.
        /// </summary>
        private void cloneToDeviceVM_CloneSingleSyncProgressEvent()
        {
            _currCount++;
            SetCurrProgressMoving();
            System.Threading.Thread.Sleep(200);
        }

        private void cloneToDeviceVM_CloneSyncFileNameChangedEvent(string syncFileName)
        {
            SetCurrProgressMessage(syncFileName);
        }

        /// <summary>
        /// Detaches the media handlers, then either continues with the photo sync on the same bar
        /// or fills the bar and closes with results. The photo sync runs only when photos were
        /// backed up, no stop was requested, and PreparePhotoData found files.
        /// </summary>
        private void cloneToDeviceVM_CloneAllProgressFinishedEvent()
        {
            if (_cloneToDeviceVM != null)
            {
                _cloneToDeviceVM.CloneSingleSyncProgressEvent -= cloneToDeviceVM_CloneSingleSyncProgressEvent;
                _cloneToDeviceVM.CloneSyncFileNameChangedEvent -= cloneToDeviceVM_CloneSyncFileNameChangedEvent;
                _cloneToDeviceVM.ReadyCloneToDeviceEvnet -= cloneToDeviceVM_ReadyCloneToDeviceEvnet;
                _cloneToDeviceVM.CloneAllProgressFinishedEvent -= cloneToDeviceVM_CloneAllProgressFinishedEvent;
            }
            if (_backupPhotos)
            {
                if (_isStop)
                {
                    this.CloseCloneWindows();
                }
                else
                {
                    if (!string.IsNullOrEmpty(backupPhotoPath) && _restorePhotos > 0)
                    {
                        SyncBackupPhotos(_targetIpod);
                    }
                    else
                    {
                        ControlFreeProgress();
                        CloseCloneWindows();
                    }
                }
            }
            else
            {
                ControlFreeProgress();
                CloseCloneWindows();
            }
        }

        /// <summary>
        /// Raises the count to 100 so the bar reads full, and SetCurrProgressMoving clamps it to
        /// _totalCount. Example: with a total of 50, the count becomes 50 and the bar shows 100%.
        /// </summary>
        private void ControlFreeProgress()
        {
            if (_currCount < 100)
            {
                _currCount = 100;
                SetCurrProgressMoving();
            }
        }

        //打开确认窗体
        private bool OpenConfirmWindows(string message)
        {
            // Shows a yes/no dialog on the UI thread. Invoke waits for the dialog, so a worker
            // thread gets the user's answer back as the return value.
            bool result = false;
            Application.Current.Dispatcher.Invoke((Action )(() =>
                {
                    ConfirmWindow confirmWin = new ConfirmWindow(ButtonType.YesNO, message);
                    if (TransferWinObject != null)
                    {
                        confirmWin.Owner = TransferWinObject;
                    }
                    confirmWin.ShowDialog();
                    result = confirmWin.Result;
                }));
            return result;
        }

        //打开错误信息
        private void OpenErrorWindows(string errorMessage)
        {
            // Blocks the calling thread until the user dismisses the dialog. The transfer window
            // becomes owner only while it is active; any exception from that check or assignment
            // is ignored, and the dialog shows unowned.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ConfirmWindow cWindow = new ConfirmWindow(ButtonType.Ok, errorMessage);
                try
                {
                    if (TransferWinObject != null && TransferWinObject.IsActive)
                    {
                        cWindow.Owner = TransferWinObject;
                    }
                }
                catch { }

                cWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// Names the restored device in the progress line and raises the unlock prompt without
        /// waiting for it to close.
        /// </summary>
        public void FindRestartDevice()
        {
            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_35"), RestoreName);
            SetCurrProgressMessage(message);
            TipunLockDeviceMessage();
        }

        //找到重启设备的提示
        private void TipunLockDeviceMessage()
        {
            // The prompt is shown from a new thread, so the caller returns at once, while that
            // thread blocks in Invoke until the dialog closes. The owner is the transfer window,
            // or the main window when there is no transfer window.
            Thread thread = new Thread(() =>
            {
                Application.Current.Dispatcher.Invoke((Action)(new Action(() =>
                    {
                        string message = LanguageResManager.GetResourceValue("Clone_id_41");
                        MainViewManager mainViewManager = MainViewManager.getInstence();
                        ConfirmWindow confirmWin = new ConfirmWindow(ButtonType.Ok, message);
                        if (TransferWinObject != null)
                        {
                            confirmWin.Owner = TransferWinObject;
                        }
                        else if (mainViewManager.MainWindowObject != null)
                        {
                            confirmWin.Owner = mainViewManager.MainWindowObject;
                        }
                        confirmWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        confirmWin.ShowDialog();
                    })));
            });
            thread.Start();
    
        }

        //设置进度信息
        private void SetCurrProgressMessage(string message)
        {
            // ProgressItem is a bound property, so it is set on the UI thread; Invoke makes the
            // caller wait until the change is applied.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ProgressItem = message;
            }));
        }

        private void SetProgressTextWait()
        {
            // Shows "-/-" while a step has no countable progress.
            Application.Current.Dispatcher.Invoke((Action) ( () =>
            {
                ProgressText = string.Format("{0}/{1}", "-", "-");
            }));  
        }

        //控件进度信息
        private void SetCurrProgressMoving()
        {
            // Clamps the count, then updates the text, the percentage and the bar width on the UI
            // thread. Example: 30 of 120 gives 25, shown as "25%" with a bar a quarter of
            // ProgramWidth. With a total of 0 the count is clamped to 0, and 0/0 is NaN, so only
            // the counter text changes. A negative count leaves everything unchanged.
            Application.Current.Dispatcher.Invoke((Action)(() =>
           {
                if (_currCount < 0)
                {
                    return;
                }
                if (_currCount > _totalCount)
                {
                    _currCount = _totalCount;
                }
                    ProgressText = string.Format("{0}/{1}", _currCount, _totalCount);
                double prssCounter = Math.Round((_currCount / _totalCount) * 100, 4);
                if (!double.IsNaN(prssCounter))
                {
                    ProgressValText = Convert.ToInt32(prssCounter) + "%";
                    ProgressValue = (prssCounter * ProgramWidth) / 100;
                    if (ProgressValue > ProgramWidth)
                    {
                        ProgressValue = ProgramWidth;
                    }
                    // The percentage label becomes visible once the bar is wider than 20 units.
                    if (ProgressValue > 20 && PercentVisible == Visibility.Collapsed)
                    {
                        ControlPercentVisible();
                    }
                    ProgressAnimation();
                }       
           }));
        }

        //初始化进度信息
        private void InitProgressValue(double currNum, double totalNum)
        {
            // CleanProgressInfo zeroes the fields inside a synchronous Invoke, so the assignments
            // below land after the reset.
            CleanProgressInfo();
            _currCount = currNum;
            _totalCount = totalNum;
        }

        //清扫进度信息
        private void CleanProgressInfo()
        {
            // Also resets the bar's visual state through ReInitProgress.
            Application.Current.Dispatcher.Invoke((Action) delegate
            {
                _currCount = 0;
                _totalCount = 0;
                ProgressValText = "";
                ProgressValue = 0;
                ReInitProgress();
            });
        }

        /// <summary>
        /// Sums file lengths recursively through every subfolder; a null, empty or missing path
        /// yields 0.
        /// </summary>
        private long GetDirectorySize(string directoryPath)
        {
            long size=0;
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
            {
                return 0;
            }
            string[] files = Directory.GetFiles(directoryPath);
            if (files != null && files.Length > 0)
            {
                foreach (var item in files)
                {
                    FileInfo fileInfo = new FileInfo(item);
                    size += fileInfo.Length;
                }
            }
            string[] dirs = Directory.GetDirectories(directoryPath);
            if (dirs != null && dirs.Length > 0)
            {
                foreach (var dirItem in dirs)
                {
                    size += GetDirectorySize(dirItem);
                }
            }
            return size;
        }

        /// <summary>
        /// True when the selection is non-null and any item is a photo item. StartProgress backs up
        /// the target's photo library when this is false.
        /// </summary>
        private bool CheckSelectPhotos()
        {
            if (_selectedMenuItems==null)
            {
                return false;
            }
            var isSelectPhotos = _selectedMenuItems.Where(s => s.IsPhotos);
            if (isSelectPhotos != null && isSelectPhotos.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends a family name when the device name does not already mention iPhone, iPad or
        /// iPod, matched without regard to case. Example: a device named Kitchen whose family
        /// contains ipad becomes "Kitchen iPad". An empty name gives a fixed placeholder text.
        /// </summary>
        public string rDeviceName(string realName, IPod ipod)
        {
            if (!string.IsNullOrEmpty(realName))
            {
                string lowRealName = realName.ToLower();
                if (!lowRealName.Contains("iphone") && !lowRealName.Contains("ipad") && !lowRealName.Contains("ipod"))
                {
                    string newdeviceName = "";
                    string tempName = ipod.DeviceInfo.Family.ToString().ToLower();
                    if (tempName.Contains("ipad"))
                    {
                        newdeviceName = "iPad";
                    }
                    else if (tempName.Contains("iphone"))
                    {
                        newdeviceName = "iPhone";
                    }
                    else if (tempName.Contains("ipod_touch"))
                    {
                        newdeviceName = "iPod touch";
                    }
                    return realName + " " + newdeviceName;
                }
                else
                {
                    return realName;
                }
            }
            else
            {
                return "unkonw device";
            }
        }
        //克隆设备各步骤的文字颜色设置
        private void SetUITipsFontColor()
        {
            // Colors the step labels for _setupVernier: #19abed marks the current step and #6a6a6a
            // the steps before it. Other values leave the colors as they are.
            switch (_setupVernier)
            {
                case 1:
                    this.FirstStepColor = "#6a6a6a";
                    this.SecondStepColor = "#19abed";
                    break;
                case 2:
                    this.FirstStepColor = "#6a6a6a";
                    this.SecondStepColor = "#6a6a6a";
                    this.ThirdStepColor = "#19abed";
                    break;
                case 0:
                    this.FirstStepColor = "#19abed";
                    break;
            }
        }

        private List<string> GetDeviceAppKeys(IPod ipod)
        {
            List<string> appKeys = new List<string>();
            if (ipod.AppObject != null)
            {
                List<ApplicationEntry> applicationEntries = null;
                AppManager appManager = ipod.AppObject;
                if (appManager.DeviceApplist == null || appManager.DeviceApplist.Count == 0)
                {
                    applicationEntries = appManager.ParseAppList();
                }
                else
                {
                    applicationEntries = appManager.DeviceApplist;
                }
                if (applicationEntries != null && applicationEntries.Count > 0)
                {
                    foreach (var appItem in applicationEntries)
                    {
                        if (!string.IsNullOrEmpty(appItem.AppKey))
                        {
                            appKeys.Add(appItem.AppKey);
                        }
                    }
                }
            }
            
            return appKeys;
        }

        private List<ApplicationItemViewModel> GetAppInfos(IPod ipod)
        {
            List<ApplicationItemViewModel> models = null;
            var mainWinQM = MainViewManager.getInstence().MainWindowVM;
            if(mainWinQM != null)
            {
                    DeviceManageViewModel deviceManageVM = mainWinQM.GetDeviceManageViewModel(ipod);
                    if (deviceManageVM != null)
                    {
                        var currCachePageModel =
                            deviceManageVM.CachePageList.Find(c => c.SerialNo == ipod.DeviceInfo.SerialNumber);
                        if (currCachePageModel != null)
                        {
                            var appPageViewModel =
                                currCachePageModel.GetPageViewModel(MenuItemCategory.Apps.ToString());
                            if (appPageViewModel != null && appPageViewModel is ApplicationViewModel)
                            {
                                var appModel = appPageViewModel as ApplicationViewModel;
                                if (appModel.ApplicationCollection == null || appModel.ApplicationCollection.Count == 0)
                                {
                                    appModel.LoadAppDetailData();
                                }
                                models = appModel.ApplicationCollection.ToList();
                            }
                        }
                    }
            }
            return models;
        }
    }
}
