/*
 * Runs a device-to-device merge as a chain of steps driven by events. StartProgress may first copy
 * the target's photo library to a local folder on a worker thread. It then backs up the source and
 * then the target through DeviceBackUp, and each completion event starts the next step: after the
 * target backup, the selected databases and app documents are merged into the target backup and
 * restored. Media items and copied photos go to the target through ToDeviceViewModel and AirSync.
 * Shared counters drive one progress bar, _backupVernier and _isBackupDevices tell the handlers
 * which phase an event belongs to, and _isStop carries cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using TransferUI.Model;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Transfer.ResultData;
using CalrivioPodLib.Parsers.Backup;
using BackupLibrary;
using CalrivioPodLib.Parsers.Photo;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.View.Windows;
using TransferUI.Utilities;
using CalrivioPodLib.Transfer.MediaTrans;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// Inherits the progress properties, transfer window and animation helpers from
    /// TransferViewModel. UI-bound updates go through Application.Current.Dispatcher so the helpers
    /// can be called from the worker threads this class starts.
    /// </summary>
    public class MergeViewModel : TransferViewModel
    {
        /// <summary>
        /// Local folder holding the photo-library copy. StartBackupPhotoLibrary sets it, and
        /// MergeSyncData and the media finish handler read it to decide whether photos are
        /// restored. Empty means no copy was made.
        /// </summary>
        private string backupPhotoPath = "";

        /// <summary>
        /// Source backup folder, written through the ref parameter of BackupDeviceData.
        /// StartMergeDeviceData refuses to merge if this path or the target path is empty.
        /// </summary>
        private string
            sourceDeviceBackupFilePath = "";

        /// <summary>
        /// Target backup folder. Merged data and app documents are written into it, and its size is
        /// checked against the target's free space before the restore.
        /// </summary>
        private string
            targetDeviceBackupFilePath = "";

        /// <summary>
        /// Apps whose documents are copied from the source backup to the target backup.
        /// CopyAppDocumentToTargetDevice does nothing while this list is empty.
        /// </summary>
        public List<ApplicationItemViewModel>
            verifyItems = new List<ApplicationItemViewModel>();

        /// <summary>
        /// Divisor that turns a 0–100 backup progress value into one share of the bar. It is 2 when
        /// the two device backups fill the bar, and 3 when the photo-library copy takes the first
        /// third. The division is integer division, so 50 / 3 gives 16.
        /// </summary>
        private int _progresVernier = 2;
        /// <summary>
        /// True while DeviceBackUp runs a backup and false once RestoreDevice starts a restore. The
        /// shared progress, completion and error handlers branch on it.
        /// </summary>
        private bool _isBackupDevices = true;
        /// <summary>
        /// Cleared by the error handler and checked by the completion handler, so a completion that
        /// follows an error closes the window instead of moving on. A retried backup sets it back.
        /// </summary>
        private bool _executeMerge = true;
        /// <summary>
        /// Current position of the progress bar, in the same units as _totalCount.
        /// </summary>
        private double _currCount;
        /// <summary>
        /// Bar maximum. A value of 0 makes SetCurrProgressMoving skip drawing, because the ratio
        /// becomes NaN.
        /// </summary>
        private double _totalCount;
        /// <summary>
        /// Offset added to each backup progress value: the bar position reached before the current
        /// backup started.
        /// </summary>
        private double _currNumber;
        /// <summary>
        /// Which DeviceBackUp job the shared handlers are serving: 0 for the source backup, 1 for
        /// the target backup, -2 for the restore.
        /// </summary>
        private int _backupVernier;
        /// <summary>
        /// Step shown in the UI and checked by StopMergeData: 0 for backups, 1 for the database
        /// merge, 2 for copying media. SetUITipsFontColor colors the step labels from it.
        /// </summary>
        private int _setupVernier;
        /// <summary>
        /// Number of files found in the photo copy by PreparePhotoData. It is added to the media
        /// total so one bar spans both jobs.
        /// </summary>
        private int _restorePhotos;
        /// <summary>
        /// Set when the photo library was copied, so that MergeSyncData and the media finish
        /// handler add the photo restore.
        /// </summary>
        private bool _backupPhotos;
        /// <summary>
        /// Cancel request set when no job exists yet to stop, and also after a failed restore. The
        /// photo copy loops, the photo thread and the sync steps poll it.
        /// </summary>
        private bool _isStop;
        /// <summary>
        /// Set once the user chooses retry. From then on, progress values below the current
        /// position are ignored, so the bar does not move back while the backup restarts.
        /// </summary>
        private bool _isRetryBackup;
        private IPod _curriPod;

        private IPod _targetIpod;

        /// <summary>
        /// Set to true by CommonCloseWindow on every close path.
        /// </summary>
        private bool _forciblyStop;

        public bool ForciblyStop
        {
            get
            {
                return this._forciblyStop;
            }
            set
            {
                this._forciblyStop = value;
            }
        }

        /// <summary>
        /// Name of the device being restored, shown in restore and restart messages.
        /// </summary>
        private string _restoreName = "";

        public string RestoreName
        {
            get
            {
                return this._restoreName;
            }
            set
            {
                this._restoreName = value;
            }
        }

        /// <summary>
        /// Name of the device currently being backed up. It is set before each backup and used in
        /// that backup's progress and error messages.
        /// </summary>
        private string _backupName = "";

        public string BackupName
        {
            get
            {
                return this._backupName;
            }
            set
            {
                _backupName = value;
            }
        }

        /// <summary>
        /// The backup or restore job in progress. Each BackupDeviceData and RestoreDevice call
        /// replaces it, so the handlers and StopMergeData act on the latest job. It stays null
        /// until the first backup starts, which tells StopMergeData that only the _isStop flag can
        /// be set.
        /// </summary>
        private DeviceBackUp deviceBackupTool;
        private DeviceItemViewModel _targetDeviceVM;
        private List<MenuItemModel> _selectedMenuItems;
        /// <summary>
        /// Media copy job created by MergeDataToDevice; null until the media stage starts.
        /// </summary>
        private ToDeviceViewModel _mergeToDeviceVM;
        /// <summary>
        /// AirSync job that restores the copied photos.
        /// </summary>
        private AbstractProgress _iProgress;
        /// <summary>
        /// Step label colors bound to the window. SetUITipsFontColor gives the current step one
        /// color and finished steps another; steps not reached keep this default.
        /// </summary>
        private string _firstStepColor = "#a3a3a3";
        public string FirstStepColor
        {
            get { return _firstStepColor; }
            set { _firstStepColor = value; OnPropertyChanged("FirstStepColor"); }
        }

        private string _secondStepColor = "#a3a3a3";
        public string SecondStepColor
        {
            get { return _secondStepColor; }
            set { _secondStepColor = value; OnPropertyChanged("SecondStepColor"); }
        }

        private string _thirdStepColor = "#a3a3a3";
        public string ThirdStepColor
        {
            get { return _thirdStepColor; }
            set { _thirdStepColor = value; OnPropertyChanged("ThirdStepColor"); }
        }

        /// <summary>
        /// Only stores the devices and the selection; nothing runs until StartProgress is called.
        /// The target device is also kept in the inherited targetPod.
        /// </summary>
        public MergeViewModel(DeviceItemViewModel targetDeviceItemVM, List<MenuItemModel> selectedMenuItems, IPod sourceiPod, IPod targetiPod)
        {
            _targetDeviceVM = targetDeviceItemVM;
            _selectedMenuItems = selectedMenuItems;
            _curriPod = sourceiPod;
            _targetIpod = targetiPod;
            targetPod = targetiPod;
        }

        /// <summary>
        /// Checks that a target view model and a target device exist, and sets the second step's
        /// label. When it returns false, StartProgress shows an error and closes without a result
        /// window.
        /// </summary>
        private bool InitMergeData()
        {
            if (_targetDeviceVM == null)
            {
                LogMessager.WriteInfo("----error----:merge selectedDeviceItem is null");
                return false;
            }
            if (_targetIpod == null)
            {
                LogMessager.WriteInfo("Merge target Device Pod find not!");
                return false;
            }
            SecondStepText = LanguageResManager.GetResourceValue("Merge_id_12");
            return true;
        }

        /// <summary>
        /// Entry to the media stage. Each selected Music item is replaced by a Playlists item with
        /// the same SerialNo and an empty name; other items pass through unchanged. An empty list
        /// makes MergeSyncData skip the media copy and go on to photos or the result.
        /// </summary>
        public void MergeMediaToDevice(List<MenuItemModel> noBackupItems)
        {
            try
            {
                // Ends every running process with the name given before media is copied. Any
                // failure is logged as a warning and the merge continues.
                Process[] prlist = Process.GetProcessesByName("iTunes");
                if (prlist != null && prlist.Count() > 0)
                {
                    foreach (Process pr in prlist)
                    {
                        pr.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Warning);
            }
            //---nonBackup item
            var changeItems = from c in noBackupItems select c;
            List<MenuItemModel> newItems = new List<MenuItemModel>();
            foreach (var item in changeItems)
            {
                if (item.ItemCategory == MenuItemCategory.Music)
                {
                    MenuItemModel menud = new MenuItemModel();

                    menud.SerialNo = item.SerialNo;
                    menud.MenuItemName = "";
                    menud.ItemCategory = MenuItemCategory.Playlists;
                    newItems.Add(menud);

                }
                else
                {
                    newItems.Add(item);
                }
            }
            // True when there is at least one item to copy to the device.
            bool vula = false;
            if (newItems.Count > 0)
            {
                vula = true;
            }
            MergeSyncData(newItems, _curriPod, _targetIpod, vula);
        }

        /// <summary>
        /// Starts the merge. It sets up the window, animation, titles and bar. When none of the
        /// selected items needs a device backup, it goes straight to the media stage; otherwise it
        /// starts a worker thread for the backup chain and returns at once.
        /// </summary>
        public override void StartProgress()
        {
            LogMessager.WriteInfo("Merge Progress Start!");
            //---       
            if (InitMergeData())
            {
                menuItem = MenuItemCategory.Other;
                ControlTargetImage(OperatingType.Clone);
                LogMessager.WriteInfo("Control target image end.");

                StartTransferTimer();
                StartTransferAnimation(0);
                string tDeviceName = _targetIpod.DeviceInfo.DeviceName;
                SetMergeDeviceName(tDeviceName);
                SetUITipsFontColor();
                // The bar runs from 0 to 100 during backups, and the shares set through
                // _progresVernier are percentages of this range.
                InitProgressValue(0, 100);
                ProgressText = string.Format("{0}/{1}", _currCount, _totalCount);
                // These categories live in the device backup, so selecting any of them forces the
                // backup, merge and restore path.
                List<MenuItemModel> backupItems = _selectedMenuItems.FindAll(p => p.ItemCategory == MenuItemCategory.Message
                    || p.ItemCategory == MenuItemCategory.Contacts || p.ItemCategory == MenuItemCategory.Bookmarks
                    || p.ItemCategory == MenuItemCategory.VoiceMail || p.ItemCategory == MenuItemCategory.Notes
                    || p.ItemCategory == MenuItemCategory.Calendar || p.ItemCategory == MenuItemCategory.CallHistory
                    || p.ItemCategory == MenuItemCategory.Apps);
                // With none of them selected, the backup step label is hidden and the whole
                // selection goes to the media stage.
                if (backupItems == null || backupItems.Count == 0)
                {
                    //---skip backup data
                    LogMessager.WriteInfo(" No privacy info is selected to merge.Excute snyc step");
                    ProgressStepTextVisible = Visibility.Collapsed;
                    MergeMediaToDevice(_selectedMenuItems);
                    return;
                }
                //--Has privacy?(start)
                ThreadStart photoStart = delegate
                {
                    Thread.Sleep(1000);
                    try
                    {
                        //backup target device all photo
                        if (!CheckSelectPhotos())
                        {
                            LogMessager.WriteInfo("Backup target device Photolibrary while merge!");
                            //--3/4
                            _backupPhotos = true;
                            _progresVernier = 3;
                            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_28"), tDeviceName);
                            //--backup step;
                            SetCurrProgressMessage(message);
                            // A failed copy ends the merge with an error window and no result
                            // window.
                            if (!BackupPhotoLibrary())
                            {
                                LogMessager.WriteInfo("Backup photolibrary failed.");
                                OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_29"));
                                CloseMergeWindows(false);
                                return;
                            }
                        }
                        else
                        {
                            //--1/3
                            _progresVernier = 2;
                        }
                        // The source backup's progress starts from where the photo copy left the
                        // bar.
                        _currNumber = _currCount;
                        //---check user cancel?
                        if (_isStop)
                        {
                            LogMessager.WriteInfo("prepare data error.");
                            CloseMergeWindows(false);//to user cancel---
                            return;
                        }
                        LogMessager.WriteInfo("start backup source device.");
                        // Starts the event chain. Its completion handler starts the target backup.
                        BackupSourceDevice();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(ex.ToString());
                    }
                };
                Thread photoThread = new Thread(photoStart);
                photoThread.Name = "backupPhotoThread";
                photoThread.Start();
                //--Has privacy?(end)
            }
            else
            {
                OpenErrorWindows(LanguageResManager.GetResourceValue("Merge_id_2"));
                CloseMergeWindows(false);
            }
        }

        /// <summary>
        /// Sets the window titles. The full title uses the name with its family label added by
        /// rDeviceName. The short title cuts names longer than 19 characters to their first 19 plus
        /// "...", without the label: a 21-character name ABCDEFGHIJKLMNOPQRSTU becomes
        /// ABCDEFGHIJKLMNOPQRS..., while a shorter name gets the same text as the full title.
        /// </summary>
        private void SetMergeDeviceName(string tDeviceName)
        {
            //--Full Title--
            string realName = rDeviceName(tDeviceName, _targetIpod);
            MessageFullTitle = string.Format(LanguageResManager.GetResourceValue("Merge_id_1"), realName);
            //---
            if (tDeviceName.Length > 19)
            {
                tDeviceName = tDeviceName.Substring(0, 19) + "...";
            }
            else
            {
                tDeviceName = realName;
            }
            MessageTitle = string.Format(LanguageResManager.GetResourceValue("Merge_id_1"), tDeviceName);
        }

        /// <summary>
        /// Does nothing; cancellation goes through StopMergeData.
        /// </summary>
        public override void StopProgress()
        {
        }
        /// <summary>
        /// Closes and then shows the result window.
        /// </summary>
        public void CloseMergeWindows()
        {
            CommonCloseWindow(true);
        }
        /// <summary>
        /// Passing false closes without a result window; the error and cancel paths use this.
        /// </summary>
        public void CloseMergeWindows(bool isOpenResult)
        {
            CommonCloseWindow(isOpenResult);
        }


        /// <summary>
        /// Sets ForciblyStop, then on the UI thread closes the transfer window and, if asked, shows
        /// the merge result modally. Dispatcher.Invoke blocks the calling thread until the result
        /// window is closed.
        /// </summary>
        private void CommonCloseWindow(bool isOpenResult)
        {
            ForciblyStop = true;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (TransferWinObject != null)
                {
                    TransferWinObject.Close();
                }

                if (isOpenResult)
                {
                    ResultViewModel resultVM = new ResultViewModel(ResultEnum.Merge);
                    ResultWinodw resultWin = new ResultWinodw();


                    MainWindowViewModel mainWindowVM = MainViewManager.getInstence().MainWindowVM;
                    // Tags the result window with the serial number of the device selected in the
                    // main window, when there is one.
                    if(mainWindowVM != null && mainWindowVM.CurrDeviceVM != null &&
                        mainWindowVM.CurrDeviceVM.iPod!=null)
                    {
                        resultWin.Tag = mainWindowVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                    }

                    resultWin.DataContext = resultVM;

                    var mainWindow = MainViewManager.getInstence().MainWindowObject;
                    // The result window is owned by the main window when that exists; otherwise it
                    // is kept topmost.
                    if (mainWindow != null)
                    {
                        resultWin.Owner = mainWindow;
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

        /// <summary>
        /// Handles a cancel request according to the current step. During backups (step 0) it asks
        /// for confirmation, then either only sets _isStop when no backup job exists yet, or ends
        /// the backup process and closes. During the media step (2) it asks and stops the copy job,
        /// or sets _isStop if the job is not created yet. During the database merge (1) it only
        /// shows a message.
        /// </summary>
        public void StopMergeData()
        {
            if (_setupVernier == 0)
            {
                //--backup step--
                if (OpenConfirmWindows(LanguageResManager.GetResourceValue("Merge_id_3")))
                {
                    //--confirm cancel--
                    if (deviceBackupTool == null)
                    {
                        _isStop = true;
                        return;
                    }
                    // Ends the running backup process, then closes with the result window.
                    deviceBackupTool.KilliMobieBackUp();
                    CloseMergeWindows();
                }
                return;
            }

            if (_setupVernier == 2)
            {
                //--media to device step--
                if (OpenConfirmWindows(LanguageResManager.GetResourceValue("Merge_id_4")))
                {
                    //--confirm cancel--
                    if (_mergeToDeviceVM == null)
                    {
                        _isStop = true;
                        return;
                    }
                    _mergeToDeviceVM.StopProgress();
                }
            }
            else
            {
                OpenErrorWindows(LanguageResManager.GetResourceValue("Merge_id_5"));
            }
        }

        #region --photoLibrary---
        /// <summary>
        /// Copies the target's photos to a local folder. It finds the target's cached photo library
        /// and album pages in the main window's device page, groups their photos with
        /// GetBackupPhotos, and passes the groups to StartBackupPhotoLibrary. It returns false when
        /// a page is missing or an exception occurs; errors are logged, not thrown.
        /// </summary>
        private bool BackupPhotoLibrary()
        {
            LogMessager.WriteInfo("Backup photolibrary data.");
            bool photoBackup = false;
            MainWindowViewModel mainWindowVM = MainViewManager.getInstence().MainWindowVM;
            DeviceManageViewModel targetDevFunListVM = mainWindowVM.GetDeviceManageViewModel(_targetIpod);
            try
            {
                if (targetDevFunListVM != null)
                {
                    // Pages are cached per device and looked up by serial number.
                    CachePageModel cachePageModel = targetDevFunListVM.CachePageList.Find(c => c.SerialNo == _targetIpod.DeviceInfo.SerialNumber);
                    if (cachePageModel != null)
                    {
                        PhotoAlbumViewModel photoAlbumsVM = null;
                        PhotoViewModel photoLibraryVM = null;
                        //--Get Device photolibary photos
                        DataBaseViewModel photoLibraryVMTemp = cachePageModel.GetPageViewModel(MenuItemCategory.PhotoLibrary.ToString());
                        if (photoLibraryVMTemp != null && photoLibraryVMTemp is PhotoViewModel)
                        {
                            photoLibraryVM = photoLibraryVMTemp as PhotoViewModel;
                        }
                        //--Get device all photo albums(include device photoalbums and my photoalbums)
                        DataBaseViewModel photoAlbumsVMTemp = cachePageModel.GetPageViewModel(MenuItemCategory.MyAlbums.ToString());
                        if (photoAlbumsVMTemp != null && photoAlbumsVMTemp is PhotoAlbumViewModel)
                        {
                            photoAlbumsVM = photoAlbumsVMTemp as PhotoAlbumViewModel;
                        }
                        int tphotoNumber = 0; long tphotoSize = 0;
                        LogMessager.WriteInfo("Get photo from photoviewmodel while merge.");
                        //--需要备份的图片列表
                        Dictionary<string, List<NewPhoto>> backupPhotoDict = GetBackupPhotos(photoLibraryVM, photoAlbumsVM, ref tphotoNumber, ref tphotoSize);
                        if (backupPhotoDict != null && backupPhotoDict.Count() > 0)
                        {
                            try
                            {
                                LogMessager.WriteInfo("Begin backup photolibrary.");
                                photoBackup = StartBackupPhotoLibrary(backupPhotoDict, tphotoSize, tphotoNumber);
                                LogMessager.WriteInfo("Backup photolibrary end.");
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("Backup photolibrary exception:" + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("Target deviceVM cachePathlist don't contains cachePage.");
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Targe device don't exist DeviceManageViewModel page.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(ex.ToString());
            }
            return photoBackup;
        }
        /// <summary>
        /// Builds a map from album title to photos for the copy, and adds the photo count and total
        /// size into the ref arguments. Device albums are skipped. Every other album that the photo
        /// manager knows and that has photos becomes an entry. Library photos not collected from an
        /// album go under My Pictures. Returns null only when the album page has no photo manager.
        /// </summary>
        private Dictionary<string, List<NewPhoto>> GetBackupPhotos(PhotoViewModel photoLibrary, PhotoAlbumViewModel photoAlbums, ref int photoNumber, ref long photoSize)
        {


            PhotoManager photoManager = photoAlbums.GetPhotoManagerObject();
            if (photoManager == null) return null;
            List<int> photoIdList = new List<int>();
            Dictionary<string, List<NewPhoto>> returnDict = new Dictionary<string, List<NewPhoto>>();
            foreach (var item in photoAlbums.PhotoAlbums)
            {
                if (item.IsDeviceAlbum)
                {
                    continue;
                }
                var album = photoManager.PhotoAlbumList.Find(p => p.Key == item.AlbumKey);
                if (album == null) continue;
                List<NewPhoto> photos = photoManager.GetPhotoInfoByAlbum(album);
                if (photos == null || photos.Count <= 0)
                {
                    continue;
                }
                // Repeated titles get a numeric suffix: three albums titled Trip become Trip,
                // Trip_0 and Trip_1.
                string newAlbumTitle = "";
                if (!returnDict.ContainsKey(item.AlbumTitle))
                {
                    newAlbumTitle = item.AlbumTitle;
                }
                else
                {
                    int count = 0;
                    do
                    {
                        newAlbumTitle = item.AlbumTitle + "_" + count;
                        count++;
                    } while (returnDict.ContainsKey(newAlbumTitle));
                }
                foreach (NewPhoto newphoto in photos)
                {
                    photoIdList.Add(newphoto.Key);
                }
                photoNumber += photos.Count;
                photoSize += (from p in photos select p.FileSize).Sum();
                returnDict.Add(newAlbumTitle, photos);
            }
            //---add my pictures list to returnDict
            List<NewPhoto> photoList = photoLibrary.photosList;
            List<NewPhoto> deviceList = new List<NewPhoto>();
            foreach (var item in photoList)
            {
                // Find yields the matching key, or 0 when none matches. So a library photo is kept
                // here unless its key was collected from an album above and is positive.
                var count = photoIdList.Find(p => p == item.Key);
                if (count <= 0)
                {
                    deviceList.Add(item);
                    continue;
                }
            }
            photoSize += (from p in deviceList select p.FileSize).Sum();
            photoNumber += deviceList.Count;
            // This entry is always added, even when empty, so the result has at least one entry.
            returnDict.Add("My Pictures", deviceList);
            return returnDict;
        }
        /// <summary>
        /// Copies the grouped photos into one subfolder per album under the backup folder, moving
        /// the bar through its first third. A set _isStop ends the copy early but the method still
        /// returns true. It returns false when free space is too small or when an exception other
        /// than a per-photo IOException occurs.
        /// </summary>
        private bool StartBackupPhotoLibrary(Dictionary<string, List<NewPhoto>> backupPhotoDict, long photoSize, int photoNumber)
        {
            try
            {
                SettingModel settingModel = SettingModel.GetInstance();
                // The folder comes from the settings, or else from the user's Pictures folder,
                // with a fixed subfolder name appended.
                backupPhotoPath = settingModel.BackupPhotoDefaultFolder;
                if (string.IsNullOrEmpty(backupPhotoPath))
                {
                    backupPhotoPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                }
                backupPhotoPath = Path.Combine(backupPhotoPath, "AnyTrans Backup Photos");
                // With nothing to copy, the bar jumps to this step's share (100 / 3 = 33 in
                // integer division) and the step counts as done.
                if (photoNumber == 0)
                {
                    _currCount = 100 / _progresVernier;
                    SetCurrProgressMoving();
                    return true;
                }
                // A folder left by an earlier run is renamed with its creation time stamp
                // (yyyyMMdd-HHmmss), or with the current time if that name is taken. A fresh empty
                // folder is then created, so the later restore reads only this run's photos.
                if (!Directory.Exists(backupPhotoPath))
                {
                    //--the first time----has error---path---
                    Directory.CreateDirectory(backupPhotoPath);
                }
                else
                {
                    //--not first time---
                    DirectoryInfo di = new DirectoryInfo(backupPhotoPath);
                    string rename = backupPhotoPath + "-" + di.CreationTime.ToString("yyyyMMdd") + "-" + di.CreationTime.ToString("HHmmss");
                    if (Directory.Exists(rename))
                    {
                        rename = backupPhotoPath + "-" + DateTime.Now.ToString("yyyyMMdd") + "-" + DateTime.Now.ToString("HHmmss");
                    }
                    di.MoveTo(rename);
                    Directory.CreateDirectory(backupPhotoPath);
                }
                // Free space on the folder's drive must exceed the summed file size; an equal
                // amount is not enough.
                DriveInfo diskInfo = new DriveInfo(Path.GetPathRoot(backupPhotoPath));
                if (diskInfo.AvailableFreeSpace > photoSize)
                {
                    int count = 0;
                    foreach (KeyValuePair<string, List<NewPhoto>> item in backupPhotoDict)
                    {
                        // Album titles are turned into valid folder names. Aux becomes Auxs
                        // because Windows reserves AUX as a device name.
                        string dName = DirectoryNameValidater.CorrectFileName(item.Key);
                        if (dName == "Aux")
                        {
                            dName = "Auxs";
                        }
                        string directoryPath = Path.Combine(backupPhotoPath, dName);
                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }
                        // Checked once per album; the check inside the photo loop ends the current
                        // album early.
                        if (_isStop)
                        {
                            break;
                        }
                        foreach (NewPhoto photo in item.Value)
                        {
                            // A photo whose file is missing on the device is skipped and not
                            // counted, so the bar can stop short of this step's share.
                            if (_targetIpod.FileSystem.FileExists(photo.FilePath))
                            {
                                try
                                {
                                    if (_isStop)
                                    {
                                        break;
                                    }
                                    string fileName = DirectoryNameValidater.CorrectFileName(photo.FileName);
                                    string progressMessage = string.Format(LanguageResManager.GetResourceValue("Clone_id_2"), fileName);
                                    //--InitProgressValue
                                    SetCurrProgressMessage(progressMessage);
                                    //--update message
                                    string savePath = Path.Combine(directoryPath, fileName);
                                    _targetIpod.FileSystem.CopyFileFromDevice(photo.FilePath, savePath);
                                    //--update progress
                                    count++;
                                    // The ratio is rounded to two decimals, turned into a
                                    // percentage and divided by 3 in integer arithmetic: 7 of 20
                                    // photos gives 0.35, then 35, then 11.
                                    _currCount = Convert.ToInt32(Math.Round((double)count / (double)photoNumber, 2) * 100) / 3;
                                    SetCurrProgressMoving();
                                    Thread.Sleep(100);
                                }
                                catch (IOException ex)
                                {
                                    LogMessager.WriteInfo("copy photo error:" + ex.ToString());
                                    continue;
                                }
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    LogMessager.WriteInfo("Disk space not enought to backup photo library while merge.");
                    OpenErrorWindows(LanguageResManager.GetResourceValue("Common_id_16"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(ex.ToString());
                return false;
            }
        }
        #endregion


        /// <summary>
        /// Enters backup step 0 for the source device. The bar offset _currNumber has already been
        /// set by the caller.
        /// </summary>
        private void BackupSourceDevice()
        {
            //--2/4
            _isBackupDevices = true;
            _backupVernier = 0;
            _setupVernier = 0;

            BackupName = _curriPod.DeviceInfo.DeviceName;
            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_2"), BackupName);
            SetCurrProgressMessage(message);
            BackupDeviceData(_curriPod, ref sourceDeviceBackupFilePath, false);
        }

        /// <summary>
        /// Called by the completion handler after the source backup. Phase 1 makes that handler
        /// start the database merge next, and makes the progress handler add 1 to each value.
        /// </summary>
        private void BackupTargetDevice()
        {
            //--4/4
            _isBackupDevices = true;
            _backupVernier = 1;

            BackupName = _targetIpod.DeviceInfo.DeviceName;
            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_2"), BackupName);
            SetCurrProgressMessage(message);
            BackupDeviceData(_targetIpod, ref targetDeviceBackupFilePath, false);
        }

        /// <summary>
        /// Creates a new backup job for the device, attaches the three shared handlers and starts
        /// the job. The backup folder path is derived from the device's hashing serial and written
        /// to backupDevicePath before the job starts. On a first attempt an existing folder at that
        /// path is renamed so the new backup does not mix with it; a retry keeps the folder. A
        /// failure while starting shows an error and closes without a result window.
        /// </summary>
        private void BackupDeviceData(IPod iPod, ref string backupDevicePath, bool isRetry)
        {
            deviceBackupTool = new DeviceBackUp(iPod.DeviceInfo.SerialNumberForHashing, PipeType.Backup);
            deviceBackupTool.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(sourceDeviceBackupTool_ProgressValueEvent);
            deviceBackupTool.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(sourceDeviceBackupTool_ProgressErrorEvent);
            deviceBackupTool.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(sourceDeviceBackupTool_ProgressCompleteEvent);
            try
            {
                LogMessager.WriteInfo("----backup----:Merge Backup device :" + iPod.DeviceInfo.DeviceName);
                string vBackPath = BackupLibrary.BackupAndRestoreTool.CreateInfoPlistOutPutPath(iPod.DeviceInfo.SerialNumberForHashing);
                if (!isRetry && Directory.Exists(vBackPath))
                {
                    BackupLibrary.BackupAndRestoreTool.RenameOldBackupFolder(vBackPath);
                }

                backupDevicePath = vBackPath;
                deviceBackupTool.PrepareBackUp();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----error----:Merge Backup device unknow error:" + ex.StackTrace.ToString() + ex.Message);

                string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_26"), iPod.DeviceInfo.DeviceName);
                OpenErrorWindows(message);
                CloseMergeWindows(false);
            }
        }

        /// <summary>
        /// Maps the tool's progress onto the bar. During a backup the value becomes value /
        /// _progresVernier (integer division) plus the offset. With halves, a value of 60 during
        /// the target backup, after a source backup that ended at 50, gives 30 + 50 + 1 = 81.
        /// During a retry, values below the current position are ignored. During a restore, the
        /// value minus 5 is used directly.
        /// </summary>
        private void sourceDeviceBackupTool_ProgressValueEvent(int provalue)
        {
            if (_isBackupDevices)
            {
                double prog = (provalue / _progresVernier) + _currNumber;
                if (_isRetryBackup)
                {
                    if (prog < _currCount)
                    {
                        //--don't update progress--
                        return;
                    }
                }
                _currCount = prog;
                if (_backupVernier == 1)
                {
                    _currCount += 1;
                }
                SetCurrProgressMoving();
            }
            else
            {
                if (_backupVernier == -2)
                {
                    _currCount = (int)provalue - 5;
                    SetCurrProgressMoving();
                }
            }
        }

        /// <summary>
        /// Detaches the handlers from the finished job, then moves on by phase. After the source
        /// backup it starts the target backup, and after the target backup it starts the database
        /// merge. After a restore it only updates the message. If an error cleared _executeMerge,
        /// the window closes instead; a retry sets the flag back first.
        /// </summary>
        private void sourceDeviceBackupTool_ProgressCompleteEvent()
        {
            //--Tip Back Has Completed
            if (deviceBackupTool != null)
            {
                // A new delegate for the same method and instance removes the earlier
                // subscription, because delegates compare equal by target and method.
                deviceBackupTool.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(sourceDeviceBackupTool_ProgressValueEvent);
                deviceBackupTool.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(sourceDeviceBackupTool_ProgressErrorEvent);
                deviceBackupTool.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(sourceDeviceBackupTool_ProgressCompleteEvent);
            }

            if (_isRetryBackup)
            {
                if (_executeMerge == false)
                {
                    _executeMerge = true;
                }
            }
            if (_isBackupDevices && _backupVernier == 0)
            {
                if (_executeMerge == true)
                {
                    //--backup device 2--
                    _currNumber = _currCount;
                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_5"), BackupName);
                    SetCurrProgressMessage(message);
                    BackupTargetDevice();
                }
                else
                {
                    CloseMergeWindows(false);
                }

            }
            else if (_isBackupDevices && _backupVernier == 1)
            {
                if (_executeMerge == true)
                {
                    //--start merge---     
                    SetProgressTextWait();
                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_5"), BackupName);
                    SetCurrProgressMessage(message);
                    StartMergeDeviceData();
                }
                else
                {
                    CloseMergeWindows(false);
                }
            }
            else if (_backupVernier == -2)
            {
                if (_executeMerge == true)
                {
                    //--restore device data to device
                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_6"), RestoreName);
                    SetCurrProgressMessage(message);
                    Thread.Sleep(200);
                    SetCurrProgressMessage(LanguageResManager.GetResourceValue("Clone_id_20"));
                }
                else
                {
                    // Restore completion after an error: sets the stop flag, ends the restore
                    // process and closes without a result window.
                    _isStop = true;
                    deviceBackupTool.KilliMobieBackUp();
                    CloseMergeWindows(false);
                }
            }
        }

        /// <summary>
        /// Marks the merge as not to continue and detaches the progress and error handlers; the
        /// completion handler stays attached except for code -30. The first element of parms
        /// selects the reaction. Code -37 is only logged. Code -35 offers a retry, which ends the
        /// backup process and restarts the same phase's backup with isRetry true so the folder is
        /// kept. Code -30 offers retry or cancel, and cancel closes the window. Any other code
        /// shows a backup or restore error, depending on the phase.
        /// </summary>
        private void sourceDeviceBackupTool_ProgressErrorEvent(String messID, params Object[] parms)
        {
            _executeMerge = false;
            if (deviceBackupTool != null)
            {
                deviceBackupTool.ProgressValueEvent -= new DeviceBackUp.ProgressValueHandler(sourceDeviceBackupTool_ProgressValueEvent);
                deviceBackupTool.ProgressErrorEvent -= new DeviceBackUp.ProgressErrorHandler(sourceDeviceBackupTool_ProgressErrorEvent);
            }
            LogMessager.WriteInfo(messID);
            // A null parms gives an empty code, which falls through to the generic error.
            string typeIdStr = parms != null ? parms[0].ToString() : "";
            if (typeIdStr == "-37")
            {
                LogMessager.WriteInfo("Find my device not closed!");
                return;
            }
            else if (typeIdStr == "-35")
            {
                // The prompt runs on the UI thread, and Invoke blocks this handler until the user
                // answers.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string message = string.Format(LanguageResManager.GetResourceValue("Merge_id_6"), BackupName);
                    bool result = ToolsHelperView.OpenConfirmWindow(message, ButtonType.RetryCancel);
                    if (result)
                    {
                        deviceBackupTool.KilliMobieBackUp();
                        _isRetryBackup = true;
                        if (_backupVernier == 0)
                        {
                            BackupDeviceData(_curriPod, ref sourceDeviceBackupFilePath, true);
                        }
                        else if (_backupVernier == 1)
                        {
                            BackupDeviceData(_targetIpod, ref targetDeviceBackupFilePath, true);
                        }
                    }
                }));
                return;
            }
            else if (typeIdStr == "-30")
            {
                //--after scan finish
                deviceBackupTool.ProgressCompleteEvent -= new DeviceBackUp.ProgressCompleteHandler(sourceDeviceBackupTool_ProgressCompleteEvent);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {


                    string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_36"), BackupName);
                    bool result = ToolsHelperView.OpenConfirmWindow(message, ButtonType.RetryCancel);
                    if (result)
                    {
                        deviceBackupTool.KilliMobieBackUp();
                        _isRetryBackup = true;
                        if (_backupVernier == 0)
                        {
                            BackupDeviceData(_curriPod, ref sourceDeviceBackupFilePath, true);
                        }
                        else if (_backupVernier == 1)
                        {
                            BackupDeviceData(_targetIpod, ref targetDeviceBackupFilePath, true);
                        }
                    }
                    else
                    {
                        CloseMergeWindows(false);
                    }
                }));
                return;
                //--end
            }
            if (_isBackupDevices)
            {
                string messageStr = string.Format(LanguageResManager.GetResourceValue("Clone_id_26"), BackupName);
                OpenErrorWindows(messageStr);
            }
            else
            {
                string messageStr = string.Format(LanguageResManager.GetResourceValue("Clone_id_27"), RestoreName);
                OpenErrorWindows(messageStr);
            }
        }

        #region --Merge Device Data--
        /// <summary>
        /// Step 1. Needs a selection and both backup paths. It works out whether both device
        /// families contain the word checked below, and compares the versions with
        /// CheckCloneIsHighToLow. When that check gives a result, it merges into the target backup
        /// and starts the restore. Any failure shows an error and closes without a result window.
        /// </summary>
        private void StartMergeDeviceData()
        {
            if (_selectedMenuItems == null)
            {
                LogMessager.WriteInfo("----error----:not select merge data items.");
                OpenErrorWindows(LanguageResManager.GetResourceValue("Merge_id_7"));
                CloseMergeWindows(false);
                return;
            }
            if (string.IsNullOrEmpty(sourceDeviceBackupFilePath) || string.IsNullOrEmpty(targetDeviceBackupFilePath))
            {
                LogMessager.WriteInfo("----error----:merge step while backup two device error backup path is null.");
                OpenErrorWindows(LanguageResManager.GetResourceValue("Merge_id_7"));
                CloseMergeWindows(false);
                return;
            }
            _setupVernier = 1;
            //--set progress value---
            SetUITipsFontColor();
            SetCurrProgressMessage(LanguageResManager.GetResourceValue("Merge_id_5"));
            InitProgressValue(0, 100);
            SetProgressTextWait();

            try
            {
                //--merge iphone sqldatabase and copy files
                bool vula = false;
                // Both family names must contain the word, compared in lower case, for the
                // isBothIphone flag passed to the merge tool.
                string newIosversion = _targetIpod.DeviceInfo.Family.ToString();
                string oldIosversion = _curriPod.DeviceInfo.Family.ToString();
                if (!string.IsNullOrEmpty(newIosversion) && !string.IsNullOrEmpty(oldIosversion) &&
                    newIosversion.ToLower().Contains("iphone") && oldIosversion.ToLower().Contains("iphone"))
                {
                    vula = true;
                }

                string oldVersion = _curriPod.DeviceInfo.Version;
                string newVersion = _targetIpod.DeviceInfo.Version;
                LogMessager.WriteInfo(string.Format("Source Name:{0} Source Version:{1}", _curriPod.DeviceInfo.DeviceName, oldVersion));
                LogMessager.WriteInfo(string.Format("Target Name:{0} Traget Version:{1}", _targetIpod.DeviceInfo.DeviceName, newVersion));

                bool? result = BackupLibrary.Utils.CheckCloneIsHighToLow(_curriPod.DeviceInfo.Version, _targetIpod.DeviceInfo.Version);
                // A null result means the versions could not be compared, so the merge stops.
                if (result == null)
                {
                    LogMessager.WriteInfo("Merge Device Error. Check Device Version Failed!");
                    OpenErrorWindows(LanguageResManager.GetResourceValue("Merge_id_9"));
                    CloseMergeWindows(false);
                    return;
                }
                MergeDeviceDatabase(sourceDeviceBackupFilePath, targetDeviceBackupFilePath,
                    oldVersion, newVersion, _selectedMenuItems, vula);

                //--restore merge device data

                StartRestoreCloneDataToDevice(result);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Merge dead error Merge device database error. exception:" + ex.StackTrace.ToString() + ex.Message);
                OpenErrorWindows(LanguageResManager.GetResourceValue("Merge_id_9"));
                CloseMergeWindows(false);
            }
        }

        /// <summary>
        /// Turns the selected categories into the database list for DBMergeTool and copies app
        /// documents between the backups. It then runs the merge with both paths, both versions,
        /// the list and the target's app keys. Apps and categories without a database, such as
        /// Music, add nothing to the list.
        /// </summary>
        private void MergeDeviceDatabase(string sourceBackupPath, string targetBackupPath,
            string sourceBackupIosVersion, string targetdBackupIosVersion,
            List<MenuItemModel> selectedMenuItems, bool isBothIphone)
        {
            List<BackupDataBaseEnum> baseList = new List<BackupDataBaseEnum>();
            foreach (MenuItemModel menu in selectedMenuItems)
            {
                if (menu != null)
                {
                    if (menu.ItemCategory == MenuItemCategory.Bookmarks)
                    {
                        baseList.Add(BackupDataBaseEnum.Bookmarks);
                    }
                    if (menu.ItemCategory == MenuItemCategory.Calendar)
                    {
                        baseList.Add(BackupDataBaseEnum.Calendar);
                    }
                    if (menu.ItemCategory == MenuItemCategory.Contacts)
                    {
                        baseList.Add(BackupDataBaseEnum.Contact);
                    }
                    if (menu.ItemCategory == MenuItemCategory.CallHistory)
                    {
                        baseList.Add(BackupDataBaseEnum.CallHistory);
                    }
                    if (menu.ItemCategory == MenuItemCategory.Message)
                    {
                        baseList.Add(BackupDataBaseEnum.Message);
                    }
                    if (menu.ItemCategory == MenuItemCategory.Notes)
                    {
                        baseList.Add(BackupDataBaseEnum.Note);
                    }
                    if (menu.ItemCategory == MenuItemCategory.VoiceMail)
                    {
                        baseList.Add(BackupDataBaseEnum.VoiceMail);
                    }
                }
            }
            //--copy app documents data to backup device
            CopyAppDocumentToTargetDevice(sourceBackupPath, targetBackupPath);
            //--
            DBMergeTool mergeTool = new DBMergeTool();
            // Result events report one database each. The notification handler is detached once
            // CopyDBWhileMergeData returns, while the result handler stays attached.
            mergeTool.MergeDataResultEvent += new DBMergeTool.MergeDataResultHandler(mergeTool_MergeDataResultEvent);
            mergeTool.MessageNotificationEvent += new DBMergeTool.MessageNotificationHandler(mergeTool_MessageNotificationEvent);
            List<string> appList = GetDeviceAppKeys(_targetIpod);
            if (appList == null)
            {
                LogMessager.WriteInfo("target device app not exist!");
            }
            CloneBaseModel baseModel = new CloneBaseModel();
            baseModel.SourceBackupPath = sourceBackupPath;
            baseModel.TargetBackupPath = targetBackupPath;
            baseModel.SourceIOSVersion = sourceBackupIosVersion;
            baseModel.TargetIOSVersion = targetdBackupIosVersion;
            baseModel.SelectedBackupDBs = baseList;
            baseModel.IsBothIphone = isBothIphone;
            baseModel.AppKeys = appList;
            LogMessager.WriteInfo("Start copyDB from " + sourceBackupPath);
            mergeTool.CopyDBWhileMergeData(baseModel);

            mergeTool.MessageNotificationEvent -= new DBMergeTool.MessageNotificationHandler(mergeTool_MessageNotificationEvent);
        }

        /// <summary>
        /// For each app in verifyItems, copies its AppDomain- domain and each of its
        /// AppDomainGroup- domains from the source backup to the target backup. It then calls
        /// UpdateTargetBackupItemMBDBFile once. Items with an empty AppKey still have their group
        /// domains copied.
        /// </summary>
        private void CopyAppDocumentToTargetDevice(string sourceBackupPath, string targetBackupPath)
        {
            ApplicationManager appManager = new ApplicationManager();
            if (verifyItems.Count > 0)
            {
                appManager._ipod = _curriPod;
                appManager._targetipod = _targetIpod;
                appManager.targetBackupPath = targetBackupPath;
                appManager.backupDevicePath = sourceBackupPath;
                appManager.InitMbdbFileData();
                //--some data handle
                appManager.GetApplicationData(_curriPod, verifyItems);
                foreach (ApplicationItemViewModel item in verifyItems)
                {
                    if (!string.IsNullOrEmpty(item.AppKey))
                    {
                        string domains = "AppDomain-" + item.AppKey;
                        appManager.CopyCloneBackupAppDocument(domains);
                    }
                    if (item.AppGroupKey != null && item.AppGroupKey.Count > 0)
                    {
                        foreach (var group in item.AppGroupKey)
                        {
                            string domains = "AppDomainGroup-" + group;
                            appManager.CopyCloneBackupAppDocument(domains);
                        }
                    }
                }
                appManager.UpdateTargetBackupItemMBDBFile();
            }
        }

        /// <summary>
        /// Shows which database finished and records its success or failure in ResultDataManager.
        /// The display name comes from the selected item whose category name equals the enum name;
        /// otherwise the enum name is shown. Bookmarks matches a Bookmarks item, but Contact does
        /// not match Contacts and is shown as Contact.
        /// </summary>
        private void mergeTool_MergeDataResultEvent(BackupDataBaseEnum backupEnum, bool isSuccess)
        {
            //----add other info.
            string objectStr = "";
            if (_selectedMenuItems != null && _selectedMenuItems.Count > 0)
            {
                MenuItemModel menuItemModel = _selectedMenuItems.Find(menu => menu.ItemCategory.ToString() == backupEnum.ToString());
                if (menuItemModel != null)
                {
                    objectStr = LanguageResManager.GetResourceValue(menuItemModel.ResourceName);
                }
            }
            string messageStr = string.Format(LanguageResManager.GetResourceValue("Merge_id_10"), backupEnum.ToString());
            if (string.IsNullOrEmpty(objectStr))
            {
                messageStr = string.Format(LanguageResManager.GetResourceValue("Merge_id_10"), backupEnum.ToString());
            }
            else
            {
                messageStr = string.Format(LanguageResManager.GetResourceValue("Merge_id_10"), objectStr);
            }
            SetCurrProgressMessage(messageStr);
            //--Save operator in Result.dat
            ResultDataManager resultDataManager = ResultDataManager.getInstence();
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
        /// Shows the database currently being worked on; nothing happens if the text resource is
        /// missing.
        /// </summary>
        private void mergeTool_MessageNotificationEvent(BackupDataBaseEnum backupEnum)
        {
            string messageStr = LanguageResManager.GetResourceValue("Merge_id_10");
            if (!string.IsNullOrEmpty(messageStr))
            {
                SetCurrProgressMessage(string.Format(messageStr, backupEnum.ToString()));
            }
        }
        #endregion


        /// <summary>
        /// True when the backup folder's total size, counted recursively by GetDirectorySize, is
        /// smaller than the device's available data space. A missing folder counts as 0 bytes and
        /// passes.
        /// </summary>
        private bool CheckTargetIpodFreeSpace(string backupPath, IPod restorePod)
        {
            long back_size = GetDirectorySize(backupPath);
            if (back_size >= (restorePod.DeviceInfo.TotalDataAvailable ))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restores the merged target backup to the target device if it fits; otherwise shows an
        /// error and closes without a result window.
        /// </summary>
        private void StartRestoreCloneDataToDevice(bool? lowToHigh)
        {
            if (CheckTargetIpodFreeSpace(targetDeviceBackupFilePath, _targetIpod))
            {
                RestoreDevice(_targetIpod, null);
            }
            else
            {
                LogMessager.WriteInfo("There is not enough free space in the target device.");
                OpenErrorWindows(LanguageResManager.GetResourceValue("Clone_id_11"));
                CloseMergeWindows(false);
            }
        }

        /// <summary>
        /// Switches the shared handlers to restore mode (_isBackupDevices false, phase -2) before
        /// creating the job, so its events are not taken for backup events. It then resets the bar
        /// to 0..100 and starts a restore job for the device's hashing serial. The backup id
        /// argument is passed through to DeviceBackUp unchanged.
        /// </summary>
        private void RestoreDevice(IPod currIpod, string sourceBackupUUID)
        {
            _isBackupDevices = false;
            _backupVernier = -2;
            //-----------
            InitProgressValue(0, 100);
            //---
            RestoreName = currIpod.DeviceInfo.DeviceName;
            try
            {
                LogMessager.WriteInfo("----restore----:Merge Backup device :" + currIpod.DeviceInfo.DeviceName);
                deviceBackupTool = new DeviceBackUp(currIpod.DeviceInfo.SerialNumberForHashing, PipeType.Restore, sourceBackupUUID);

                deviceBackupTool.ProgressValueEvent += new DeviceBackUp.ProgressValueHandler(sourceDeviceBackupTool_ProgressValueEvent);
                deviceBackupTool.ProgressErrorEvent += new DeviceBackUp.ProgressErrorHandler(sourceDeviceBackupTool_ProgressErrorEvent);
                deviceBackupTool.ProgressCompleteEvent += new DeviceBackUp.ProgressCompleteHandler(sourceDeviceBackupTool_ProgressCompleteEvent);
                deviceBackupTool.PrepareBackUp();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("----error----:Merge restore device unknow error:" + ex.Message.ToString());

                string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_27"), RestoreName);
                OpenErrorWindows(message);
                CloseMergeWindows(false);
            }
        }

        //---Clone Merge Step One
        //--Backup Device Data
        //--MergeCloneData   
        //--RestoreCloneData
        //--Clone Merge Step Two
        //--Backup My Content
        //--Sync Device

        public void MergeSyncData(List<MenuItemModel> menuItems, IPod sourceIPod, IPod targetIPod, bool isToDevice)
        {
            // Step 2. Nudges the bar by 5, then resets it. It reads the photo copy if one was
            // made. Then it copies media when isToDevice is true, restores photos when there are
            // any, or closes with the result window.
            LogMessager.WriteInfo("----mergesync----:Merge Backup device :" + targetIPod.DeviceInfo.DeviceName);
            _currCount += 5;
            SetCurrProgressMoving();
            _setupVernier = 2;
            SetUITipsFontColor();
            SetProgressTextWait();
            //---upgradeValue
            InitProgressValue(0, 0);
            if (_backupPhotos)
            {
                // Counts the files of the photo copy into _restorePhotos and registers them as
                // albums for the photo restore.
                PreparePhotoData(backupPhotoPath, ref _restorePhotos);
            }
            if (_isStop)
            {
                CloseMergeWindows();
                return;
            }
            //--
            if (isToDevice)
            {
                MergeDataToDevice(menuItems, sourceIPod, targetIPod);
            }
            else
            {
                //--MyContent
                if (!string.IsNullOrEmpty(backupPhotoPath) && _restorePhotos > 0)
                {
                    InitProgressValue(0, _restorePhotos);
                    SyncBackupPhotos(targetIPod);
                }
                else
                {
                    CloseMergeWindows(true);
                }
            }
        }

        /// <summary>
        /// Registers each subfolder of the photo copy that contains files as an album named after
        /// the folder, in the shared PhotoOperateInfo instance, and adds its file count to
        /// photoNumber. Returns false only for an empty path; a missing folder still returns true
        /// with nothing added.
        /// </summary>
        private bool PreparePhotoData(string backupPhotos, ref int photoNumber)
        {
            if (string.IsNullOrEmpty(backupPhotos)) return false;
            if (Directory.Exists(backupPhotos))
            {
                PhotoOperateInfo pOperateInfo = PhotoOperateInfo.getInstence();
                string[] albums = Directory.GetDirectories(backupPhotos);
                if (albums != null && albums.Count() > 0)
                {
                    foreach (string album in albums)
                    {
                        DirectoryInfo di = new DirectoryInfo(album);
                        string keyAlbum = di.Name;

                        string[] photos = Directory.GetFiles(album);
                        if (photos != null && photos.Count() > 0)
                        {
                            photoNumber += photos.Count();
                            pOperateInfo.AlbumDictionary.Add(keyAlbum, photos);
                        }
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Starts a thread that sets the bar's total to the photo count if no total is set, waits a
        /// second, then creates an AirSync restore job, attaches its handlers and starts it. The
        /// job's completion event closes the window with the result.
        /// </summary>
        private void SyncBackupPhotos(IPod iPod)
        {

            new Thread(new ThreadStart(() =>
            {
                if (_totalCount == 0)
                {
                    InitProgressValue(0, _restorePhotos);
                }
                Thread.Sleep(1000);

                _iProgress = new AirSync(iPod, SyncCtrType.Restore,
                    Nodes.Celleroat, true);
                _iProgress.SyncCigErrorMsgEvent += new AbstractProgress.SyncCigErrorMsgHandler(iProgress_SyncCigErrorMsgEvent);
                _iProgress.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(iProgress_FileProgressMessageEvent);
                _iProgress.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
                _iProgress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(iProgress_FileTotalProgressMessageEvent);
                _iProgress.ProgressFileNameEvent += new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
                _iProgress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
                //--Executing---(Main function)
                LogMessager.WriteInfo("----mergeSyncPhotos----:Merge Backup device :" + iPod.DeviceInfo.DeviceName);
                _iProgress.startProgress();
                return;
            }
           )) { Name = "SyncPhotos" }.Start();

        }

        /// <summary>
        /// Detaches the photo job's handlers, fills the bar, waits a second, and closes with the
        /// result window.
        /// </summary>
        private void iProgress_FileProgressCompleteEvent(string messID, params Object[] parms)
        {
            if (_iProgress != null)
            {
                _iProgress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
                _iProgress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(iProgress_FileProgressMessageEvent);
                _iProgress.FileErrorMessageEvent -= new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
                _iProgress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(iProgress_FileTotalProgressMessageEvent);
                _iProgress.ProgressFileNameEvent -= new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
                _iProgress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
            }
            ControlFreeProgress();
            Thread.Sleep(1000);
            CloseMergeWindows();
        }

        private void iProgress_ProgressFileNameEvent(string fileName)
        {
            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_34"), fileName);
            SetCurrProgressMessage(message);
        }

        /// <summary>
        /// Each completed file moves the bar by one, in the same units as the photo or combined
        /// total set earlier.
        /// </summary>
        private void iProgress_FileTotalProgressMessageEvent(string messID, params Object[] parms)
        {
            _currCount += 1;
            SetCurrProgressMoving();
        }

        private void iProgress_FileErrorMessageEvent(string messID, params Object[] parms)
        {
            string messaged = GetMessageText(messID, parms);
            SetCurrProgressMessage(messaged);
        }

        private void iProgress_FileProgressMessageEvent(string messID, params Object[] parms)
        {
            string messaged = GetMessageText(messID, parms);
            SetCurrProgressMessage(messaged);
        }

        /// <summary>
        /// Codes -2 and -1 have their own messages; any other code opens the error window with
        /// empty text.
        /// </summary>
        private void iProgress_SyncCigErrorMsgEvent(int errorCode)
        {
            string errorText = "";
            if (errorCode == -2)
            {
                errorText = LanguageResManager.GetResourceValue("Merge_id_11");
            }
            else if (errorCode == -1)
            {
                errorText = LanguageResManager.GetResourceValue("Common_id_34");
            }
            OpenErrorWindows(errorText);
        }

        /// <summary>
        /// Creates the media copy job for the given items and devices, attaches its progress and
        /// finish handlers, and starts it. The error handler stays attached after the job finishes,
        /// unlike the others.
        /// </summary>
        private void MergeDataToDevice(List<MenuItemModel> menuItems, IPod sourceIPod, IPod targetIPod)
        {
            _targetIpod = targetIPod;
            _mergeToDeviceVM = new ToDeviceViewModel(menuItems, sourceIPod, _targetIpod, OperatingType.Clone);
            _mergeToDeviceVM.ReadyCloneToDeviceEvnet += new ToDeviceViewModel.ReadyCloneToDeviceHandler(cloneToDeviceVM_ReadyCloneToDeviceEvnet);
            _mergeToDeviceVM.CloneSyncFileNameChangedEvent += new ToDeviceViewModel.CloneCurrentSyncFileNameChangedHandler(cloneToDeviceVM_CloneSyncFileNameChangedEvent);
            _mergeToDeviceVM.CloneSingleSyncProgressEvent += new ToDeviceViewModel.CloneSingleSyncProgressHandler(cloneToDeviceVM_CloneSingleSyncProgressEvent);
            _mergeToDeviceVM.CloneAllProgressFinishedEvent += new ToDeviceViewModel.CloneAllProgressFinishedHandler(cloneToDeviceVM_CloneAllProgressFinishedEvent);
            _mergeToDeviceVM.CloneSyncErrorEvent+=new ToDeviceViewModel.CloneSyncErrorHandler(cloneToDeviceVM_CloneSyncErrorEvent);
            _mergeToDeviceVM.CloneStartCopyMediaToDevice();
        }
       
        void cloneToDeviceVM_CloneSyncErrorEvent(string message)
        {
            OpenErrorWindows(message);
        }
        /// <summary>
        /// The media total plus the photos still to restore becomes the bar's total, so 40 media
        /// items and 10 photos give a range of 0..50.
        /// </summary>
        private void cloneToDeviceVM_ReadyCloneToDeviceEvnet(double currCount, double totalCount)
        {
            totalCount += _restorePhotos;
            InitProgressValue(currCount, totalCount);
        }

        /// <summary>
        /// One item copied: advance the bar by one and pause 200 ms.
        /// </summary>
        private void cloneToDeviceVM_CloneSingleSyncProgressEvent()
        {
            _currCount += 1;
            SetCurrProgressMoving();
            System.Threading.Thread.Sleep(200);
        }

        private void cloneToDeviceVM_CloneSyncFileNameChangedEvent(string syncFileName)
        {
            SetCurrProgressMessage(syncFileName);
        }

        /// <summary>
        /// Detaches the media handlers. If a photo copy exists, it then restores it when it has
        /// files and no cancel was requested, or closes when cancelled. Otherwise it fills the bar
        /// and closes; every path closes with the result window.
        /// </summary>
        private void cloneToDeviceVM_CloneAllProgressFinishedEvent()
        {
            if (_mergeToDeviceVM != null)
            {
                _mergeToDeviceVM.CloneSingleSyncProgressEvent -= new ToDeviceViewModel.CloneSingleSyncProgressHandler(cloneToDeviceVM_CloneSingleSyncProgressEvent);
                _mergeToDeviceVM.CloneSyncFileNameChangedEvent -= new ToDeviceViewModel.CloneCurrentSyncFileNameChangedHandler(cloneToDeviceVM_CloneSyncFileNameChangedEvent);
                _mergeToDeviceVM.ReadyCloneToDeviceEvnet -= new ToDeviceViewModel.ReadyCloneToDeviceHandler(cloneToDeviceVM_ReadyCloneToDeviceEvnet);
                _mergeToDeviceVM.CloneAllProgressFinishedEvent -= new ToDeviceViewModel.CloneAllProgressFinishedHandler(cloneToDeviceVM_CloneAllProgressFinishedEvent);
            }
            if (_backupPhotos)
            {
                if (_isStop)
                {
                    CloseMergeWindows();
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
                        CloseMergeWindows();
                    }
                }
            }
            else
            {
                ControlFreeProgress();
                CloseMergeWindows();
            }
        }

        /// <summary>
        /// Raises the count to 100 when it is below that. SetCurrProgressMoving then clamps it to
        /// the total if the total is smaller.
        /// </summary>
        private void ControlFreeProgress()
        {
            if (_currCount < 100)
            {
                _currCount = 100;
                SetCurrProgressMoving();
            }
        }

        /// <summary>
        /// Shows a yes/no window on the UI thread and returns the choice. Invoke is synchronous, so
        /// the caller waits for the answer. The window is owned by the transfer window when there
        /// is one.
        /// </summary>
        private bool OpenConfirmWindows(string message)
        {
            bool result = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ConfirmWindow confirm = new ConfirmWindow(ButtonType.YesNO, message);
                    if (TransferWinObject != null)
                    {
                        confirm.Owner = TransferWinObject;
                    }
                    confirm.ShowDialog();
                    result = confirm.Result;
                }));

            return result;
        }

        /// <summary>
        /// Shows a message with an OK button and blocks the caller until it is closed. The transfer
        /// window becomes the owner only while it is active, and errors while setting the owner are
        /// ignored.
        /// </summary>
        private void OpenErrorWindows(string errorMessage)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ConfirmWindow confirm = new ConfirmWindow(ButtonType.Ok, errorMessage);
                    try
                    {
                        if (TransferWinObject != null && TransferWinObject.IsActive)
                        {
                            confirm.Owner = TransferWinObject;
                        }
                    }
                    catch { }
                    confirm.ShowDialog();
                }));
        }

        /// <summary>
        /// Puts RestoreName into the progress message and opens a notice window without waiting for
        /// it.
        /// </summary>
        public void FindRestartDevice()
        {
            //---deviceName---RestoreName
            string message = string.Format(LanguageResManager.GetResourceValue("Clone_id_35"), RestoreName);
            SetCurrProgressMessage(message);
            TipunLockDeviceMessage();
        }

        /// <summary>
        /// The thread only dispatches the modal window to the UI thread, so the caller returns
        /// without waiting for the user. The owner is the transfer window, or else the main window.
        /// </summary>
        private void TipunLockDeviceMessage()
        {
            //--AlertWindow---
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            string message = LanguageResManager.GetResourceValue("Clone_id_41");
                            MainViewManager mainViewMananger = MainViewManager.getInstence();
                            ConfirmWindow confirm = new ConfirmWindow(ButtonType.Ok, message);
                            if (TransferWinObject != null)
                            {
                                confirm.Owner = TransferWinObject;
                            }
                            else
                                if (mainViewMananger.MainWindowObject != null)
                                {
                                    confirm.Owner = mainViewMananger.MainWindowObject;
                                }
                            confirm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            confirm.ShowDialog();
                        }));

                }));
            thread.Start();

        }


         /// <summary>
         /// Sets the progress line text on the UI thread and waits until it is applied.
         /// </summary>
         private void SetCurrProgressMessage(string message)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressItem = message;
            }));
        }


        /// <summary>
        /// Shows -/- in place of the counts while the step has no meaningful total.
        /// </summary>
        private void SetProgressTextWait()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressText = string.Format("{0}/{1}", "-", "-");
                }));
        }

        /// <summary>
        /// Redraws the bar on the UI thread from _currCount and _totalCount. Negative counts are
        /// ignored, and counts above the total are clamped to it. With 25 of 80 the ratio is 31.25:
        /// the label shows 31% and the bar fills 31.25% of ProgramWidth, e.g. 125 of 400. A zero
        /// total gives NaN, so nothing is drawn. The percent label is made visible once the bar is
        /// wider than 20.
        /// </summary>
        private void SetCurrProgressMoving()
        {
            
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_currCount < 0) return;
                if (_currCount > _totalCount)
                {
                    _currCount = _totalCount;
                }
                ProgressText = string.Format("{0}/{1}", _currCount, _totalCount);
                double prog = Math.Round(_currCount / _totalCount * 100, 4);
                if (!double.IsNaN(prog))
                {
                    ProgressValText = Convert.ToInt32(prog) + "%";
                    ProgressValue = prog * ProgramWidth / 100;
                    if (ProgressValue > ProgramWidth)
                        ProgressValue = ProgramWidth;
                    if (ProgressValue > 20 && PercentVisible == Visibility.Collapsed)
                    {
                        ControlPercentVisible();
                    }
                    ProgressAnimation();
                }
            }));
        }

        /// <summary>
        /// Clears the bar first and then sets the new values. CleanProgressInfo runs synchronously
        /// on the UI thread and zeroes both counters, so reversing the order would lose the new
        /// values.
        /// </summary>
        private void InitProgressValue(double currNum, double totalNum)
        {
            CleanProgressInfo();
            _currCount = currNum;
            _totalCount = totalNum;
        }

        private void CleanProgressInfo()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _currCount = 0;
                _totalCount = 0;
                ProgressValText = "";
                ProgressValue = 0;
                ReInitProgress();
            }));
        }

        /// <summary>
        /// Sums the sizes of all files under the folder, recursing into subfolders. A null, empty
        /// or missing path gives 0.
        /// </summary>
        private long GetDirectorySize(string directoryPath)
        {
            long count = 0;
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath)) { return 0; }
            string[] files = Directory.GetFiles(directoryPath);
            if (files != null && files.Length > 0)
            {
                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    count += fileInfo.Length;
                }
            }

            string[] directorys = Directory.GetDirectories(directoryPath);
            if (directorys != null && directorys.Length > 0)
            {
                foreach (string path in directorys)
                {
                    count += GetDirectorySize(path);
                }
            }
            return count;
        }

        /// <summary>
        /// True when any selected item is flagged IsPhotos; false for a null selection.
        /// </summary>
        private bool CheckSelectPhotos()
        {
            if(_selectedMenuItems == null)
            {
                return false;
            }

            var photoMenus = from s in _selectedMenuItems where s.IsPhotos == true select s;
            if (photoMenus != null&& photoMenus.Count()>0)
            {
                return true;
            }
            return false;
        }

        #region ----user show device's real name----
        /// <summary>
        /// Returns the name with a family label appended when the name mentions none of the three
        /// device words, compared in lower case. The label comes from the device family and can be
        /// empty, which leaves a trailing space. A null or empty name gives a fixed placeholder.
        /// </summary>
        public string rDeviceName(string realName, IPod ipod)
        {
            if (!string.IsNullOrEmpty(realName))
            {
                string lowRealName = realName.ToLower();
                if (!lowRealName.Contains("iphone") && !lowRealName.Contains("ipad") && !lowRealName.Contains("ipod"))
                {
                    string addName = "";
                    string family = (ipod.DeviceInfo.Family.ToString()).ToLower();
                    if (family.Contains("ipad"))
                    {
                        addName = "iPad";
                    }
                    else
                        if (family.Contains("iphone"))
                        {
                            addName = "iPhone";
                        }
                        else
                            if (family.Contains("ipod_touch"))
                            {
                                addName = "iPod touch";
                            }
                    return realName + " " + addName;
                }
                else
                {
                    return realName;
                }
            }
            return "unkonw device";
        }
        #endregion

        #region --UI show--
        /// <summary>
        /// Colors the step labels: the current step gets one color and earlier steps another, while
        /// later steps keep their default. Any other value of _setupVernier changes nothing.
        /// </summary>
        private void SetUITipsFontColor()
        {
            switch (_setupVernier)
            {
                case 0:
                    FirstStepColor = "#19abed";
                    break;
                case 1:
                    FirstStepColor = "#6a6a6a";
                    SecondStepColor = "#19abed";
                    break;
                case 2:
                    FirstStepColor = "#6a6a6a";
                    SecondStepColor = "#6a6a6a";
                    ThirdStepColor = "#19abed";
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region --Manager Application--


        /// <summary>
        /// Collects the non-empty app keys of the device's apps, using the cached list or parsing
        /// it when the cache is empty. Returns an empty list, not null, when the device has no app
        /// object or no apps.
        /// </summary>
        private List<string> GetDeviceAppKeys(IPod ipod)
        {
            List<string> appKeys = new List<string>();
            if (ipod.AppObject != null)
            {
                List<CalrivioPodLib.Applications.ApplicationEntry> appList = null;
                CalrivioPodLib.Applications.AppManager appManager = ipod.AppObject;
                if (appManager.DeviceApplist == null || appManager.DeviceApplist.Count == 0)
                {
                    appList = appManager.ParseAppList();
                }
                else
                {
                    appList = appManager.DeviceApplist;
                }
                if (appList != null && appList.Count > 0)
                {
                    foreach (var item in appList)
                    {
                        if (!string.IsNullOrEmpty(item.AppKey))
                        {
                            appKeys.Add(item.AppKey);
                        }
                    }
                }
            }
            return appKeys;
        }
        #endregion
    }
}
