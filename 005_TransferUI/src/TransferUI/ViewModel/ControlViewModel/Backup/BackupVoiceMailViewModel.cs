/*
 * Loads the voicemail records of one selected backup node into a bindable list, lets the user
 * filter that list by name, and exports the selected recordings to a folder on the PC. LoadData
 * either restores the list already built for the same node or calls Refresh. Refresh shows a modal
 * loading or iCloud download window whose event runs OnRefreshEvent on a worker thread.
 * OnRefreshEvent reads the voicemail database, matches each record to a manifest entry and fills
 * both VoiceMailList (what is shown) and _vmList (the full set). Search and restore rebuild
 * VoiceMailList from _vmList, so _vmList must be filled first; Export downloads missing iCloud
 * files, decrypts or copies each selected file and reports progress through the SingleTransfer
 * singleton.
 */
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;
using CalrivioPodLib.Transfer.ResultData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ToolsHelper.SysLog;
using TransferUI.BackupData;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    public class BackupVoiceMailViewModel : BackupViewModelBase
    {
        /// <summary>
        /// Search text kept between SearchData and OnSerarchContact, which runs later from the
        /// loading window's event; an empty value means the full list is shown.
        /// </summary>
        private string _searchString="";
        /// <summary>
        /// Full result of the last load; VoiceMailList may hold only a filtered subset of it, so
        /// search and restore always rebuild from this list.
        /// </summary>
        private List<VoiceMailViewModel> _vmList = new List<VoiceMailViewModel>();
        /// <summary>
        /// Node whose data is loaded; Export, OnRefreshEvent and the reuse check in LoadData all
        /// read it, so it must be set before Refresh runs.
        /// </summary>
        private TreeViewItemModel currentModel;
        /// <summary>
        /// Set while a refresh or search dialog is open and closed by the handler it triggers;
        /// OnRefreshEvent sets it back to null once closed.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private ICloudDownLoadWindow _iCloudDownloadWin;
        private ObservableCollection<VoiceMailViewModel> _voiceMailList = new ObservableCollection<VoiceMailViewModel>();
        /// <summary>
        /// 当前设备音频文件
        /// </summary>
        public ObservableCollection<VoiceMailViewModel> VoiceMailList
        {
            get { return _voiceMailList; }
            set
            {
                _voiceMailList = value;
                OnPropertyChanged("VoiceMailList");
            }
        }

        /// <summary>
        /// A null model is ignored. Loaded data is reused only when the same node is asked for
        /// again without refresh and its parent backup is either unencrypted or already decrypted;
        /// in every other case the node becomes current and the data is reloaded.
        /// </summary>
        public override void LoadData(TreeViewItemModel model,bool refresh)
        {
            if (model == null) return;
            if (currentModel != null && model == currentModel && !refresh)
            {
                if (!currentModel.Parent.IsEncrypted || currentModel.Parent.HasDecripted)
                {
                    RestoreDataContent();
                    return;
                }
            }
            currentModel = model;
            Refresh();
        }

        /// <summary>
        /// Puts the full list back when a search left VoiceMailList holding fewer items than
        /// _vmList, then selects the first item or shows the empty-data hint.
        /// </summary>
        private void RestoreDataContent()
        {
            // The count check avoids rebuilding when the shown list already holds every item; an
            // empty _vmList leaves VoiceMailList as it is.
            if (_vmList.Count>0 && _vmList.Count!=VoiceMailList.Count)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    VoiceMailList.Clear();
                    foreach (VoiceMailViewModel deviceVoiceViewModel in _vmList)
                    {
                        VoiceMailList.Add(deviceVoiceViewModel);
                    }
                }));
            }
            if (VoiceMailList.Count==0)
            {
                IsHasData = Visibility.Visible;
            }
            else
            {
                VoiceMailList.First().IsSelected = true;
                IsHasData = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Runs on its own thread, but Dispatcher.Invoke blocks that thread until the modal dialog
        /// closes. The dialog raises its event, which calls OnRefreshEvent, and OnRefreshEvent
        /// closes the dialog when loading ends.
        /// </summary>
        public override void Refresh()
        {
            Thread th = new Thread(new ThreadStart(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(()=> {
                    // iCloud backups use the download window, local backups the plain loading
                    // window; both are tagged with the current device's serial number when a
                    // device is connected.
                    if (IsICloudView)
                    {
                        _iCloudDownloadWin = new ICloudDownLoadWindow(LanguageResManager.GetResourceValue("Common_id_5"));
                        MainWindowViewModel main = MainViewManager.getInstence().MainWindowVM;
                        if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                            _iCloudDownloadWin.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        _iCloudDownloadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        _iCloudDownloadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _iCloudDownloadWin.DownloadingEvent += new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);//下载数据  
                        _iCloudDownloadWin.ShowDialog();
                    }
                    else
                    {
                        _loadingWindow = new LoadingWindow(TipsType.Refresh);
                        MainWindowViewModel main = MainViewManager.getInstence().MainWindowVM;
                        if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                            _loadingWindow.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnRefreshEvent);//加载数据  
                        _loadingWindow.ShowDialog();
                    }
                }));
            }));
            th.Start();
        }

        /// <summary>
        /// Does the actual load on a second worker thread, so the modal dialog stays responsive.
        /// Both lists are emptied first, so a failed or empty read leaves the view empty rather
        /// than stale.
        /// </summary>
        private void OnRefreshEvent()
        {
            Thread th = new Thread(new ThreadStart(() =>
                {
                    if (currentModel != null)
                    {                     
                        // VoiceMailList is bound to the UI, so it is changed only through the
                        // dispatcher.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            VoiceMailList.Clear();
                            _vmList.Clear();
                        }));
                        // The database path is looked up from the node and its version; the read
                        // goes ahead only when the path is non-empty and the file exists.
                        ManifestDataManage mdm = new ManifestDataManage(currentModel, true);
                        var path = mdm.GetDatabasePathByNode(currentModel.IosVersion);
                        //如果是icloud下信任文件不存在是正常的
                        if (!String.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            IBackupVoiceMail service = new CalrivioPodLib.Parsers.Information.Backup.Backup_VoiceMail();
                            service.databasePath = path;
                            var accountList = service.QueryVoicemail();
                            if (accountList != null && accountList.Count > 0)
                            {
                                foreach (VoiceMail vm in accountList)
                                {
                                    ManifestDataModel mdmodel = null;
                                    // A record is matched only for nodes with Level 3; for any
                                    // other level mdmodel stays null and no record is shown.
                                    if (currentModel.Level == 3)
                                    {
                                        if (currentModel.Parent != null && currentModel.Parent.ManifestData!=null && currentModel.Parent.ManifestData.Count>0)
                                        {
                                            bool isFind = false;
                                            // Searches every manifest group of the parent for the
                                            // first file whose path ends with the record's
                                            // RemoteUid followed by ".amr"; isFind stops the outer
                                            // loop once a match is found. For RemoteUid 42 the
                                            // suffix is "42.amr".
                                            foreach (var item in currentModel.Parent.ManifestData)
                                            {
                                                if (isFind)
                                                    break;
                                                if (item.Value!=null && item.Value.Count>0)
                                                {
                                                    foreach (var info in item.Value)
                                                    {
                                                        if (info.FilePath.EndsWith(vm.RemoteUid + ".amr"))
                                                        {
                                                            mdmodel = info;
                                                            isFind = true;
                                                            break;
                                                        }
                                                    }
                                                }                                           
                                            }
                                        }                                      
                                    }
                                    // Records with no matching manifest file are dropped, so the
                                    // shown count can be lower than the number of database rows.
                                    if (mdmodel != null)
                                    {
                                        var voicemailVM = new VoiceMailViewModel();
                                        voicemailVM.MBRecord = mdmodel.MBRecord;
                                        voicemailVM.Size = mdmodel.FileSize;
                                        voicemailVM.FileDomain = mdmodel.FileDomain;
                                        voicemailVM.FileKey = mdmodel.Filekey;
                                        // iCloud items keep the manifest path, which Export later
                                        // hands to the cloud download. Local items point to
                                        // BackupFolderPath joined with the file key, the file
                                        // stored in the backup folder.
                                        if (currentModel.IsiCloud)
                                            voicemailVM.Path = mdmodel.FilePath;
                                        else
                                            voicemailVM.Path = Path.Combine(currentModel.BackupFolderPath, mdmodel.Filekey);
                                        voicemailVM.Name = vm.FileName;

                                        // The stored date is read as a timestamp counted from 1970
                                        // and shown in the format yyyy-MM-dd HH:mm:ss.
                                        var date = ToolsHelperView.GetDateTimeFromTimeStamp1970(vm.Date);
                                        voicemailVM.Date = date.ToString("yyyy-MM-dd HH:mm:ss"); ;
                                        voicemailVM.Duration = GetTimeDuration(vm.Duration);
                                        // Only flag values "3" and "2" get a state text; any other
                                        // flag leaves State unset.
                                        if (vm.Flags == "3")
                                        {
                                            voicemailVM.State = LanguageResManager.GetResourceValue("voicemail_id_1");
                                        }
                                        if (vm.Flags == "2")
                                        {
                                            voicemailVM.State = LanguageResManager.GetResourceValue("voicemail_id_2");
                                        }
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            VoiceMailList.Add(voicemailVM);
                                        }));
                                    }
                                }
                                // After all rows are added, the first item is selected and the
                                // shown items are copied into _vmList, which search and restore
                                // later rebuild from.
                                if (VoiceMailList != null && VoiceMailList.Count > 0)
                                {
                                    VoiceMailList.First().IsSelected = true;
                                    _vmList.AddRange(VoiceMailList.ToList());
                                }
                            }
                        }
                        else if (currentModel.IsiCloud && !String.IsNullOrEmpty(path) && path == "-1")//下信任文件不存在，身份信为问号
                        {
                            // The message is opened on its own thread, so this worker is not held
                            // up and can go on to close the dialog.
                            Thread msgThread = new Thread(delegate()
                            {
                                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_id_12"));
                            });
                            msgThread.Start();
                        }  
                    }

                    // IsHasData shows the empty-data hint only when nothing was loaded.
                    if (VoiceMailList != null)
                    {
                        if (VoiceMailList.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                    }

                    //关闭对话框
                    if (_loadingWindow != null)
                    {
                        // Unhooking the handler before closing keeps a later reuse of the window
                        // from calling OnRefreshEvent again; the field is nulled so the next
                        // refresh creates a new window.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                            _loadingWindow.Close();
                            _loadingWindow = null;
                        }));
                    }

                    if (_iCloudDownloadWin != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _iCloudDownloadWin.DownloadingEvent -= new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                            _iCloudDownloadWin.Close();
                            _iCloudDownloadWin = null;
                        }));
                    }
                }));
            th.Start();
        }


        /// <summary>
        /// With nothing selected, only a message is shown. Otherwise the transfer window is
        /// prepared on the calling thread, the copy runs on a worker thread, and ShowTransferWindow
        /// is called after that thread starts. A false from PrepareTransferWindow cancels the
        /// export before any work begins.
        /// </summary>
        public override void Export()
        {
            var selectedItems=GetSelectedItems();
            if(selectedItems!=null && selectedItems.Count>0)
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                singleT.TransferType = OperatingType.toPC;
                if (!singleT.PrepareTransferWindow(false))
                    return;
                Thread th = new Thread(new ThreadStart(() =>
                {
                    singleT.PrepareData(selectedItems.Count);
                    singleT.PrepareDataComplted();
                    singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_8"), MenuItemCategory.VoiceMail);
                    var saveToPath = singleT.GetExportPath(MenuItemCategory.VoiceMail);
                    // iCloud files are first looked up in a temporary folder by file key; only the
                    // ones not yet present are downloaded.
                    if (currentModel.IsiCloud)
                    {
                        var manifest = new ManifestDataManage(currentModel, true);
                        var fileDir = manifest.GetTempOfiCloud();
                        var saveFolder = Path.Combine(fileDir, currentModel.UUID);
                        saveFolder = Path.Combine(saveFolder, currentModel.SnapshotID.ToString());
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        foreach (VoiceMailViewModel devmv in selectedItems)
                        {
                            var fpath = Path.Combine(fileDir, devmv.FileKey);
                            if(!File.Exists(fpath))
                            {
                                // Missing files are grouped by FileDomain into lists of manifest
                                // paths, giving one entry per domain for DownloadBackup. For
                                // example, two items in domain A and one in domain B give two keys
                                // holding two paths and one path.
                                if (!dic.ContainsKey(devmv.FileDomain))
                                {
                                    var paths = new List<string>();
                                    paths.Add(devmv.Path);
                                    dic.Add(devmv.FileDomain, paths);
                                }
                                else
                                {
                                    var paths = dic[devmv.FileDomain] as List<string>;
                                    paths.Add(devmv.Path);
                                }
                            }
                        }
                        singleT.OnProgressValue(0.16);//更新进度条
                        if (dic.Count > 0)
                        {
                            try
                            {
                                // A failed download is only logged; the loop below then finds the
                                // file missing and records the item as failed.
                                currentModel.CloudClient.DownloadBackup(currentModel.CloudBackup, dic, fileDir);
                            }
                            catch (Exception ex)
                            {   
                               LogMessager.WriteInfo(String.Format("dowload explorer from icloud error!---StackTrace:{0}---Message:{1}",ex.StackTrace,ex.Message));  
                            }                            
                            singleT.OnProgressValue(0.4);//更新进度条
                        }
                        // Every selected item ends in OneItemCompleted, whether it was copied,
                        // decrypted or recorded as failed, so the progress count reaches the
                        // number passed to PrepareData.
                        foreach (VoiceMailViewModel devmv in selectedItems)
                        {
                            var path = Path.Combine(fileDir, devmv.FileKey);
                            if (File.Exists(path))
                            {
                                var fileName = path;
                                var name = devmv.Name;
                                var savePath = Path.Combine(saveToPath, name);
                                try
                                {                                    
                                    // Files from an encrypted backup are decrypted straight to the
                                    // target using the item's MBRecord. If no decryptor is set,
                                    // nothing is written, and the item still counts as completed.
                                    if (currentModel.Parent.IsEncrypted)
                                    {
                                        if (currentModel.Parent.Decription != null)
                                            currentModel.Parent.Decription.DecryptSingleFile(devmv.MBRecord, fileName, savePath);
                                    }
                                    else
                                    {
                                        // File.Copy without overwrite throws IOException when the
                                        // target name already exists, so a second export to the
                                        // same folder records those items as failed.
                                        File.Copy(fileName, savePath);
                                    }
                                }
                                catch (System.IO.IOException ex)
                                {
                                    //导出失败的数据
                                    ResultDataManager resultManager = ResultDataManager.getInstence();
                                    resultManager.AddFailedToCollection(devmv.Name);
                                    LogMessager.WriteInfo("copy file Error:" + ex.ToString());
                                }                                
                            }
                            else
                            {
                                //导出失败的数据
                                ResultDataManager resultManager = ResultDataManager.getInstence();
                                resultManager.AddFailedToCollection(devmv.Name);
                            }
                            singleT.OneItemCompleted(devmv.Name);
                        }
                    }
                    else
                    {
                        // Local backups copy directly from the path set at load time, with no
                        // download or decryption step.
                        foreach (VoiceMailViewModel devmv in selectedItems)
                        {
                            if (File.Exists(devmv.Path))
                            {
                                var fileName = devmv.Path;
                                var name = devmv.Name;
                                var savePath = Path.Combine(saveToPath, name);
                                try
                                {
                                    File.Copy(fileName, savePath);
                                }
                                catch (System.IO.IOException ex)
                                {
                                    //导出失败的数据
                                    ResultDataManager resultManager = ResultDataManager.getInstence();
                                    resultManager.AddFailedToCollection(devmv.Name);
                                    LogMessager.WriteInfo("copy file Error:" + ex.ToString());
                                }
                            }
                            else
                            {
                                //导出失败的数据
                                ResultDataManager resultManager = ResultDataManager.getInstence();
                                resultManager.AddFailedToCollection(devmv.Name);
                            }
                            singleT.OneItemCompleted(devmv.Name);
                        }
                    }
                    // Ends the transfer after every item is handled; the false is passed unchanged
                    // to the transfer helper.
                    singleT.TransferCompleted(false);
                }));
                th.Start();
                singleT.ShowTransferWindow();   //显示带进度条的对话框
            }
            else
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing is selected, so callers must check for
        /// null.
        /// </summary>
        public List<VoiceMailViewModel> GetSelectedItems()
        {
            if (VoiceMailList != null && VoiceMailList.Count > 0)
            {
                IEnumerable<VoiceMailViewModel> result = VoiceMailList.Where(n => n.IsSelected == true);
                if (result != null && result.Count() > 0)
                {
                    return result.ToList();
                }
            }
            return null;
        }

        #region 搜索
        /// <summary>
        /// Stores the text, then opens the loading dialog only when IsCheckSearch finds that the
        /// shown list would change; the dialog's event runs OnSerarchContact.
        /// </summary>
        public override void SearchData(string searchString)
        {
            _searchString = searchString;
            if (IsCheckSearch())
            {
                _loadingWindow = new LoadingWindow(TipsType.Delete);

                string resMsg = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadingWindow.SetLoadingTips(resMsg);
                _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSerarchContact);//加载数据  
                _loadingWindow.ShowDialog();
            }
        }

       

        /// <summary>
        /// With empty text, a search is needed only to restore a filtered list, which shows up as a
        /// count different from _vmList. With text but no loaded items, no search runs; text with
        /// loaded items always runs a search.
        /// </summary>
        private bool IsCheckSearch()
        {
            bool isSearch = false;
            if (String.IsNullOrEmpty(_searchString))
            {
                if (_vmList != null && VoiceMailList.Count != _vmList.Count)
                {
                    isSearch = true;
                }
                else
                {
                    isSearch = false;
                }
            }
            else if(_vmList==null || _vmList.Count==0)
            {
                isSearch = false;
            }
            else
            {
                isSearch = true;
            }

            return isSearch;
        }

        /// <summary>
        /// Rebuilds VoiceMailList from _vmList: all items when the text is empty, otherwise items
        /// whose Name contains the text, using the case-sensitive match of string.Contains.
        /// </summary>
        private void OnSerarchContact()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    VoiceMailList.Clear();
                }));  
            IsHasData = Visibility.Collapsed;

            // The refill is queued with BeginInvoke; the empty-data hint is set inside that
            // callback only if no item was added.
            if (string.IsNullOrEmpty(_searchString))
            {
                if (_vmList != null && _vmList.Count>0)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                        {
                            foreach (VoiceMailViewModel deviceVoiceViewModel in _vmList)
                            {
                                VoiceMailList.Add(deviceVoiceViewModel);
                            }
                            if (VoiceMailList != null)
                            {
                                if (VoiceMailList.Count > 0)
                                {
                                    VoiceMailList.First().IsSelected = true;
                                }
                                else
                                {
                                    IsHasData = Visibility.Visible;
                                }
                            }
                        }));
                }
            }
            else
            {
                // Filters the full list, not the shown one, so each new search starts from all
                // loaded items. For example, "ab" and then "a" both search every item.
                List<VoiceMailViewModel> searchVoiceMail = _vmList.FindAll((p) => { return p.Name.Contains(_searchString); });
                
                if (searchVoiceMail != null && searchVoiceMail.Count>0)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var item in searchVoiceMail)
                        {
                            VoiceMailList.Add(item);
                        }
                        if (VoiceMailList != null)
                        {
                            if (VoiceMailList.Count > 0)
                            {
                                VoiceMailList.First().IsSelected = true;
                            }
                            else
                            {
                                IsHasData = Visibility.Visible;
                            }
                        }
                    }));
                }
                else
                {
                    // No match leaves the list empty and shows the hint at once.
                    IsHasData = Visibility.Visible;
                }
            }

            // Closes the dialog opened by SearchData; the field is not reset here.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (_loadingWindow != null)
                        {
                            _loadingWindow.Close();
                        }
                    }));
        }
        #endregion

        /// <summary>
        /// The argument is not used; the result depends only on whether any shown item is selected.
        /// </summary>
        public override bool HasSelectedItems(object para)
        {
            foreach (var item in VoiceMailList)
            {
                if (item.IsSelected)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Formats a number of seconds. At an hour or more: unpadded hours, then minutes and
        /// seconds padded to two digits, so 3725 gives "1:02:05". From 60 up: minutes and seconds,
        /// so 125 gives "02:05". Under 60, "00:" is followed by the value with any fraction kept,
        /// so 45 gives "00:45" and 5 gives "00:05". Zero or below gives "00:".
        /// </summary>
        public static string GetTimeDuration(double duration)
        {
            string strHour = "";
            string strMinute = "00:";
            string strSecond = "";
            if (duration >= 3600)
            {
                // In the hour and minute branches the value is cast to long, which drops
                // fractions, so 125.9 gives "02:05".
                strHour = ((long)duration / 3600).ToString() + ":";
                strMinute = ((long)duration % 3600 / 60).ToString("00") + ":";
                strSecond = ((long)duration % 60).ToString("00");
            }
            else if (duration >= 60)
            {
                strMinute = ((long)duration / 60).ToString("00") + ":";
                strSecond = ((long)duration % 60).ToString("00");
            }
            else if(duration > 10)
            {
                // Values over 10 and under 60 are written as they are, so 45.5 gives "00:45.5".
                strSecond = Convert.ToString(duration / 1);
            }
            else if (duration > 0)
            {
                strSecond = "0" + Convert.ToString(duration / 1);
            }

            string strDuration = strHour + strMinute + strSecond;

            return strDuration;
        }

    }
}
