/*
 * Shows the notes stored in a device backup node and lets the user search, select and export them.
 * LoadData either reuses the cached list or calls Refresh. Refresh opens a modal loading or
 * download dialog whose event runs OnRefreshEvent on a worker thread. That method finds the notes
 * database, reads it with a query chosen by iOS version, and fills both _notesList, the full
 * cache, and NoteItems, what the list shows. SearchData filters _notesList into NoteItems by
 * title, and Export passes the selected items to a CSV or text generator after the registration
 * and transfer-window steps. Adds and clears on NoteItems go through the application dispatcher
 * because the loaders run on background threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;
using TransferUI.BackupData;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    public class BackupNoteViewModel : BackupViewModelBase
    {
        /// <summary>
        /// Full cache of every note read on the last load. NoteItems may hold a filtered subset of
        /// these same instances, so selection flags are shared between the two.
        /// </summary>
        private List<NoteItemViewModel> _notesList = new List<NoteItemViewModel>();
        /// <summary>
        /// Last text passed to SearchData; an empty string means no filter.
        /// </summary>
        private string _searchString = "";
        private ObservableCollection<NoteItemViewModel> _noteItems = new ObservableCollection<NoteItemViewModel>();
        /// <summary>
        /// Backup node whose notes are loaded; LoadData compares against it to decide whether a
        /// reload is needed.
        /// </summary>
        private TreeViewItemModel currentModel = null;
        /// <summary>
        /// Modal dialog currently driving a load or search; OnRefreshEvent sets it to null after
        /// closing it.
        /// </summary>
        private LoadingWindow _loadingWindow = null;
        /// <summary>
        /// Plays the role of _loadingWindow when IsICloudView is set.
        /// </summary>
        private ICloudDownLoadWindow _iCloudDownloadWin = null;
        /// <summary>
        /// Get all Notes
        /// </summary>
        public ObservableCollection<NoteItemViewModel> NoteItems
        {
            get
            {
                return _noteItems;
            }
            set
            {
                _noteItems = value;
                base.OnPropertyChanged("NoteItems");
            }
        }
        #region load data
        /// <summary>
        /// Does nothing on null. The cache is reused only when model equals currentModel, refresh
        /// is false, and the parent node is either unencrypted or already decrypted; an encrypted,
        /// undecrypted parent forces a full reload even for the same node.
        /// </summary>
        public override void LoadData(TreeViewItemModel model, bool refresh)
        {
            if (model == null)
            {
                return;
            }
            //No Need Refresh
            if (currentModel != null && model == currentModel && refresh == false)
            {
                if (currentModel.Parent.IsEncrypted == false
                    || currentModel.Parent.HasDecripted == true
                    )
                {
                    RestoreDataContent();
                    return;
                }
            }
            currentModel = model;
            Refresh();
        }
        /// <summary>
        /// Rebuilds the view from _notesList without touching the database, then selects the first
        /// shown note.
        /// </summary>
        private void RestoreDataContent()
        {
            if (_notesList != null)
            {
                if (_notesList.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
            // Counts are compared to spot a filtered view: after a search left 2 of 5 notes
            // visible, 2 != 5, so all 5 are copied back; equal counts leave NoteItems as it is.
            if (_notesList.Count > 0)
            {
                //Avoid to Add repeat items
                if (_notesList.Count != NoteItems.Count)
                {
                    // Clearing every selection first means the restored list starts clean before
                    // the first item is selected below.
                    CleanSelectItems();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        NoteItems.Clear();
                        foreach (NoteItemViewModel item in _notesList)
                        {
                            NoteItems.Add(item);
                        }
                    }));
                }
            }
            if (NoteItems.Count > 0)
            {
                NoteItems.First().IsSelected = true;
            }
        }
        /// <summary>
        /// The worker thread only marshals back to the UI thread to open a modal dialog.
        /// OnRefreshEvent is attached to that dialog's event and closes the dialog when loading
        /// ends, which lets ShowDialog return and this thread finish.
        /// </summary>
        public override void Refresh()
        {
            Thread t1 = new Thread(new ThreadStart(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (IsICloudView)
                    {
                        _iCloudDownloadWin = new ICloudDownLoadWindow(LanguageResManager.GetResourceValue("Common_id_5"));
                        MainWindowViewModel ww = MainViewManager.getInstence().MainWindowVM;
                        if (ww != null && ww.CurrDeviceVM != null && ww.CurrDeviceVM.iPod != null)
                        {
                            // The device serial number goes into Tag only when a current device is
                            // available; otherwise Tag stays unset.
                            _iCloudDownloadWin.Tag = ww.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        _iCloudDownloadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        _iCloudDownloadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _iCloudDownloadWin.DownloadingEvent += new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                        _iCloudDownloadWin.ShowDialog();
                    }
                    else
                    {
                        _loadingWindow = new LoadingWindow(TipsType.Refresh);
                        MainWindowViewModel mw = MainViewManager.getInstence().MainWindowVM;
                        if (mw != null && mw.CurrDeviceVM != null && mw.CurrDeviceVM.iPod != null)
                        {
                            _loadingWindow.Tag = mw.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                        _loadingWindow.ShowDialog();
                    }
                }));
            }));
            t1.Start();
        }
        /// <summary>
        /// Copies the notes database into the ErrorLog folder under the application data path,
        /// using one of two fixed file names picked by iOS version. Any exception is logged and
        /// swallowed, so a failed copy never stops the load.
        /// </summary>
        private void CopyNodeDataBaseToError(String dbpath)
        {
            try
            {
                if (!String.IsNullOrEmpty(dbpath))
                {
                    string errorpath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                    if (!String.IsNullOrEmpty(errorpath))
                    {
                        errorpath = System.IO.Path.Combine(errorpath, "ErrorLog");
                        String errorDbPath = "";
                        if (!String.IsNullOrEmpty(currentModel.IosVersion))
                        {
                            // Version compares numerically, so "10.3" counts as newer than "9.0",
                            // which a plain string comparison would get wrong.
                            if (new Version(currentModel.IosVersion) >= new Version("9.0"))
                            {
                                errorDbPath = System.IO.Path.Combine(errorpath, "4f98687d8ab0d6d1a371110e6b7300f6e465bef2");
                            }
                            else
                            {
                                errorDbPath = System.IO.Path.Combine(errorpath, "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c");
                            }
                        }
                        // File.Copy without an overwrite flag throws when the target exists, so an
                        // earlier copy is deleted first.
                        if (System.IO.File.Exists(errorDbPath))
                        {
                            System.IO.File.Delete(errorDbPath);
                            System.IO.File.Copy(dbpath, errorDbPath);
                        }
                        else
                        {
                            System.IO.File.Copy(dbpath, errorDbPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(
                    String.Format("StackTrace:{0}\r\n Message:{1}", ex.StackTrace, ex.Message)
                    );
            }
        }
        /// <summary>
        /// Runs the load on its own thread when the dialog opened by Refresh raises its event.
        /// Steps run in order: both lists are cleared, then filled, then the empty-state flag and
        /// first selection are set, and the dialog is closed last.
        /// </summary>
        private void OnRefreshEvent()
        {
            //Read Datas
            Thread t1 = new Thread(new ThreadStart(() =>
                {
                    if (currentModel != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            NoteItems.Clear();
                            _notesList.Clear();
                        }));

                        // GetDatabasePathByNode gives the local path of the notes database for
                        // this node; the value "-1" is handled separately below for cloud nodes.
                        ManifestDataManage manifestManage = new ManifestDataManage(currentModel, true);
                        string dbpath = manifestManage.GetDatabasePathByNode(currentModel.IosVersion);
                        CopyNodeDataBaseToError(dbpath);
                        if (!String.IsNullOrEmpty(dbpath) && System.IO.File.Exists(dbpath))
                        {
                            IBackupNote noteService = new Backup_Note();
                            noteService.databasePath = dbpath;
                            List<Note> notes = null;
                            // With an empty IosVersion no query runs, notes stays null, and the
                            // view ends up empty.
                            if (!String.IsNullOrEmpty(currentModel.IosVersion))
                            {
                                // Backups from iOS 9.0 on use QueryHightDBNotes and older ones use
                                // QueryNotes; for example "8.4" takes QueryNotes.
                                if (new Version(currentModel.IosVersion) >= new Version("9.0"))
                                {
                                    notes = noteService.QueryHightDBNotes();
                                }
                                else
                                {
                                    notes = noteService.QueryNotes();
                                }
                            }
                            if (notes != null && notes.Count > 0)
                            {
                                foreach (Note item in notes)
                                {
                                    // Each note is built and added on the UI thread, and the same
                                    // instance goes into both NoteItems and _notesList, so search
                                    // and restore reuse it.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        NoteItemViewModel model = new NoteItemViewModel();
                                        // CreatedDate and ModifiedDate are converted by
                                        // GetDateTimeFromTimeStamp2001 and kept only as short date
                                        // strings, so the time of day is dropped.
                                        var creatTime = ToolsHelperView.GetDateTimeFromTimeStamp2001(item.CreatedDate);
                                        model.CreateDate = creatTime.ToShortDateString();
                                        var modifyTime = ToolsHelperView.GetDateTimeFromTimeStamp2001(item.ModifiedDate);
                                        model.ModifyDate = modifyTime.ToShortDateString();
                                        model.NoteTitle = item.Subject;
                                        model.NoteContent = ModifyNoteContent(item.Content);

                                        NoteItems.Add(model);
                                        _notesList.Add(model);
                                    }));
                                }
                            }
                        }
                        else if (currentModel.IsiCloud)
                        {
                            // For a cloud node whose path is exactly "-1", the message from
                            // resource iCloud_id_12 is shown on a separate thread that this worker
                            // does not join.
                            if (!String.IsNullOrEmpty(dbpath) && dbpath == "-1")
                            {
                                Thread td = new Thread(new ThreadStart(() =>
                                {
                                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_id_12"));
                                }));
                                td.Start();
                            }
                        }
                    }
                    // IsHasData becomes Visible when no notes were loaded and Collapsed otherwise,
                    // the same rule RestoreDataContent and the search path follow.
                    if (NoteItems != null)
                    {
                        if (NoteItems.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            NoteItems.First().IsSelected = true;
                            IsHasData = Visibility.Collapsed;
                        }
                    }
                    if (_loadingWindow != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // A new delegate for the same target and method compares equal, so
                            // this removes the handler attached in Refresh before the window is
                            // closed and the field cleared.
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
            t1.Start();
        }
        /// <summary>
        /// Turns stored note markup into plain text by fixed replacements. Each &lt;div&gt; becomes
        /// a line break, &lt;/div&gt; and &lt;br&gt; are removed, and &amp;nbsp; becomes a space;
        /// for example "&lt;div&gt;Hi&amp;nbsp;there&lt;/div&gt;" becomes "\r\nHi there". Other
        /// tags are left as they are.
        /// </summary>
        private String ModifyNoteContent(String content)
        {
            String retContent = content;
            retContent = retContent.Replace("<div>", "\r\n");
            retContent = retContent.Replace("</div>", "");
            retContent = retContent.Replace("<br>", "");
            retContent = retContent.Replace("&nbsp;", " ");
            return retContent;
        }
        #endregion load data

        #region Public
        /// <summary>
        /// Export Notes
        /// </summary>
        public override void Export()
        {
            // GetSelectedItems returns null rather than an empty list when nothing is selected, so
            // the null check is needed.
            List<NoteItemViewModel> models = GetSelectedItems();
            //get selected items
            if (models != null && models.Count > 0)
            {
                #region Register
                // An unregistered copy must pass the registration window first; a false result
                // from OpenRegisterWindow stops the export.
                bool canRun = true;
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools vtool = ProgramValidTools.getInstance();
                    canRun = vtool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                #endregion
                if (canRun)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    // Only when PrepareTransferWindow succeeds is a worker started to report the
                    // item count, write the file and signal completion; ShowTransferWindow is
                    // called on this thread right after the worker starts.
                    if (singleT.PrepareTransferWindow(false))
                    {
                        Thread exportItemsThread = new Thread(new ThreadStart(() =>
                                {
                                    singleT.PrepareData(models.Count);
                                    singleT.PrepareDataComplted();

                                    GenerateFile(false);
                                    //Notify transfer completed.
                                    singleT.TransferCompleted(false);
                                }));
                        exportItemsThread.Start();
                        singleT.ShowTransferWindow();
                    }
                }
            }
            else
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }
        /// <summary>
        /// Export all notes
        /// </summary>
        private void ExportAll()
        {
            // Passes true, so the generator is built for every note instead of only the selection.
            GenerateFile(true);
        }
        /// <summary>
        /// Reports the export state, then writes with the format from SettingModel: exactly ".csv"
        /// picks the CSV generator, and any other value picks the text generator. Both receive this
        /// view model and the all flag.
        /// </summary>
        private void GenerateFile(bool all)
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_7"), MenuItemCategory.Notes);
            if (SettingModel.GetInstance().NoteFormat == ".csv")
            {
                GenerateCsvFile gFile = new GenerateCsvFile(MenuItemCategory.Notes, this, all);
                gFile.SaveGenerateFile();
            }
            else
            {
                GenerateTextFile gTextFile = new GenerateTextFile(MenuItemCategory.Notes, this, all);
                gTextFile.SaveGenerateFile();
            }
        }
        #endregion

        #region Search
        /// <summary>
        /// Search notes
        /// </summary>
        /// <param name="searchString"></param>
        public override void SearchData(string searchString)
        {
            // The search dialog opens only when IsCheckSearch finds work to do; OnSerarchContact
            // then rebuilds NoteItems and closes it.
            _searchString = searchString;
            if (IsCheckSearch())
            {
                _loadingWindow = new LoadingWindow(TipsType.Delete);
                string lodingTips = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadingWindow.SetLoadingTips(lodingTips);

                _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSerarchContact);
                _loadingWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Decides whether a search pass is needed. With empty search text it is needed only when
        /// the view is filtered: 2 of 5 notes shown gives true and 5 of 5 gives false. With search
        /// text it is needed whenever at least one note is cached.
        /// </summary>
        private bool IsCheckSearch()
        {
            bool bRet = false;
            int count = _notesList.Count;

            if (String.IsNullOrEmpty(_searchString))
            {
                if (NoteItems.Count != count)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }
            else
            {
                if (_notesList == null || _notesList.Count == 0)
                {
                    bRet = false;
                }
                else
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Rebuilds NoteItems from the cache: all notes for an empty search, otherwise those whose
        /// title contains the search text. The list is cleared first, so no match leaves it empty
        /// and the empty-state flag visible.
        /// </summary>
        private void OnSerarchContact()
        {
            //Clear the listbox items
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                NoteItems.Clear();
            }));
            if (String.IsNullOrEmpty(_searchString))
            {
                if (_notesList != null && _notesList.Count > 0)
                {
                    CleanSelectItems();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                foreach (NoteItemViewModel item in _notesList)
                                {
                                    NoteItems.Add(item);
                                }
                                NoteItems.First().IsSelected = true;
                            }));
                }
            }
            else
            {
                // string.Contains is ordinal and case-sensitive, so "Shop" matches "Shopping" but
                // not "shopping".
                List<NoteItemViewModel> searchNotes = _notesList.FindAll(p => p.NoteTitle.Contains(_searchString));

                if (searchNotes != null && searchNotes.Count > 0)
                {
                    CleanSelectItems();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (NoteItemViewModel item in searchNotes)
                        {
                            NoteItems.Add(item);
                        }
                        NoteItems.First().IsSelected = true;
                    }));
                }
            }
            if (NoteItems != null)
            {
                if (NoteItems.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            }
            // Closing the dialog ends the ShowDialog call in SearchData.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_loadingWindow != null)
                {
                    _loadingWindow.Close();
                }
            }));
        }

        #endregion Search

        #region Other
        /// <summary>
        /// Clears IsSelected on every cached note, which also clears it for NoteItems because both
        /// hold the same instances.
        /// </summary>
        private void CleanSelectItems()
        {
            if (_notesList != null)
            {
                List<NoteItemViewModel> results = _notesList.FindAll(p => p.IsSelected == true);
                if (results != null && results.Count > 0)
                {
                    foreach (NoteItemViewModel item in results)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }
        //Get all selected items
        public List<NoteItemViewModel> GetSelectedItems()
        {
            // Looks only at the shown notes and returns the selected ones as a new list, or null
            // when none are shown or none are selected.
            List<NoteItemViewModel> retModel = null;
            if (NoteItems != null && NoteItems.Count > 0)
            {
                IEnumerable<NoteItemViewModel> waitSelectModels = NoteItems.Where(n => n.IsSelected == true);
                if (waitSelectModels != null && waitSelectModels.Count() > 0)
                {
                    retModel = waitSelectModels.ToList();
                }
            }
            return retModel;
        }
        //Get all items
        public List<NoteItemViewModel> GetAllItems()
        {
            // Returns a copy of the shown notes, or null when the list is empty.
            List<NoteItemViewModel> retModel = null;
            if (NoteItems != null && NoteItems.Count > 0)
            {
                retModel = NoteItems.ToList<NoteItemViewModel>();
            }
            return retModel;
        }
        /// <summary>
        /// para is ignored; the result is true as soon as one shown note is selected.
        /// </summary>
        public override bool HasSelectedItems(object para)
        {
            bool bRet = false;
            foreach (NoteItemViewModel item in NoteItems)
            {
                if (item.IsSelected)
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }
        #endregion
    }
}
