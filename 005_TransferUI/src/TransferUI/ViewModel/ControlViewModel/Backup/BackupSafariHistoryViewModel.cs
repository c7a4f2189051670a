/*
 * Loads Safari browsing history from a chosen backup node, shows it in a bound list, and supports
 * searching and exporting it. LoadData either reuses the cached rows or calls Refresh, which shows
 * a modal loading or iCloud download window; OnRefreshEvent, subscribed to that window's event,
 * finds History.db on a worker thread, queries it and fills both _historyList and DataItems.
 * _historyList keeps the full result and DataItems holds what the view shows, which after a search
 * may be a filtered subset of the same item objects. Export hands GenerateFile to a background
 * thread through the shared SingleTransfer instance, while the CSV or HTML generator is given this
 * view model. The window fields hold the open dialog so the handlers can detach from it and close
 * it when their work is done.
 */
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using TransferUI.BackupData;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Threading;
using System.Threading;
using ToolsHelper;
using RegisterInfo = ToolsHelper.RegisterInfo;
using TransferUI.View;
using System.Windows;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    public class BackupSafariHistoryViewModel : BackupViewModelBase
    {
        /// <summary>
        /// Node whose history was last loaded; LoadData compares it by reference to decide whether
        /// the cached rows can be reused.
        /// </summary>
        TreeViewItemModel currentModel = null;
        /// <summary>
        /// Set by SearchData and read later by IsCheckSearch and OnSerarchContact; an empty value
        /// means the full list should be shown.
        /// </summary>
        private string _searchString = "";//搜索关键词
        /// <summary>
        /// Full unfiltered result of the last load. DataItems holds the same instances, so a
        /// selection made in the view is visible here too.
        /// </summary>
        private List<SafariHistoryItemViewModel> _historyList = new List<SafariHistoryItemViewModel>();
        /// <summary>
        /// Dialog opened by Refresh or SearchData, kept so the handler can close it when done;
        /// OnRefreshEvent sets it back to null after closing.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private ICloudDownLoadWindow _iCloudDownloadWin;
        private ObservableCollection<SafariHistoryItemViewModel> _dataItems = new ObservableCollection<SafariHistoryItemViewModel>();
        /// <summary>
        /// Bound to the view; changes to its contents are marshalled through the UI dispatcher
        /// because the view binds to it.
        /// </summary>
        public ObservableCollection<SafariHistoryItemViewModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                this.OnPropertyChanged("DataItems");
            }
        }
        /// <summary>
        /// A null model is ignored. If the same node is requested again without refresh, and its
        /// parent backup is not encrypted or has already been decrypted, the cached rows are shown
        /// again; otherwise the node is stored and reloaded.
        /// </summary>
        public override void LoadData(TreeViewItemModel model, bool refresh)
        {
            if (model == null)
            {
                return;
            }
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
        /// Shows the empty-state placeholder only when the cache is empty, refills the view from
        /// the cache when the two counts differ, and then selects the first row.
        /// </summary>
        private void RestoreDataContent()
        {
            if (_historyList != null)
            {
                if (_historyList.Count == 0)
                {
                    IsHasData = System.Windows.Visibility.Visible;
                }
                else
                {
                    IsHasData = System.Windows.Visibility.Collapsed;
                }
            }
            // Counts that differ mean a search left a subset on screen. For example, with 10
            // cached rows and 3 shown, the selection is cleared and all 10 are added again. Equal
            // counts are taken to mean the full list is already shown.
            if (_historyList.Count > 0 && _historyList.Count != DataItems.Count)
            {
                CleanSelectItems();
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DataItems.Clear();
                    foreach (var item in _historyList)
                    {
                        DataItems.Add(item);
                    }
                }));
            }
            if (DataItems.Count > 0)
            {
                // Selecting the first row gives the list a current item after it is restored.
                DataItems.First().IsSelected = true;
            }
        }
        /// <summary>
        /// Returns at once. The new thread blocks in Dispatcher.Invoke while the modal dialog runs
        /// on the UI thread, and it is released when OnRefreshEvent closes that dialog.
        /// </summary>
        public override void Refresh()
        {
            Thread th = new Thread(new ThreadStart(() =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // iCloud views use the download window and other views use the loading window;
                    // both subscribe OnRefreshEvent as their work callback.
                    if (IsICloudView)
                    {
                        this._iCloudDownloadWin = new ICloudDownLoadWindow(LanguageResManager.GetResourceValue("Common_id_5"));
                        MainWindowViewModel curVM = MainViewManager.getInstence().MainWindowVM;
                        // The device serial number is attached as the window's Tag only when a
                        // current device with an iPod object exists.
                        if (curVM != null && curVM.CurrDeviceVM != null && curVM.CurrDeviceVM.iPod != null)
                        {
                            this._iCloudDownloadWin.Tag = curVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        this._iCloudDownloadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        this._iCloudDownloadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this._iCloudDownloadWin.DownloadingEvent += new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                        this._iCloudDownloadWin.ShowDialog();
                    }
                    else
                    {
                        _loadingWindow = new LoadingWindow(TipsType.Refresh);
                        MainWindowViewModel curVM = MainViewManager.getInstence().MainWindowVM;
                        if (curVM != null && curVM.CurrDeviceVM != null && curVM.CurrDeviceVM.iPod != null)
                        {
                            _loadingWindow.Tag = curVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                        _loadingWindow.ShowDialog();
                    }
                }));
            }));
            th.Start();
        }
        /// <summary>
        /// Runs on its own thread. It clears both lists on the UI thread, then resolves the
        /// database path: first the node-specific path for the node's iOS version, then a default
        /// Safari/History.db location. Each returned row is added through the dispatcher, after
        /// which it updates the empty state and closes whichever dialog is open.
        /// </summary>
        private void OnRefreshEvent()
        {
            Thread th = new Thread(new ThreadStart(() =>
            {
                if (currentModel != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataItems.Clear();
                        _historyList.Clear();
                    }));
                    ManifestDataManage mfdm = new ManifestDataManage(currentModel, true);
                    string dbPath = mfdm.GetDatabasePathByNode(currentModel.IosVersion);
                    // True only when the fallback path is used; it is passed to QuerySafariHistory
                    // so the query can handle the default database location.
                    bool isDefault = false;

                    // Falls back when the node-specific lookup returns nothing or a path that does
                    // not exist. iCloud nodes use the iCloud data folder and local nodes use the
                    // backup folder.
                    if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
                    {
                        isDefault = true;
                        if (currentModel.IsiCloud)
                        {
                            dbPath = mfdm.GetiCloudDataPath("Safari/History.db");
                        }
                        else
                        {
                            dbPath = mfdm.GetDatabasePath(currentModel.BackupFolderPath, "Safari/History.db", "History.db");
                        }
                    }
                    if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
                    {
                        IBackupSafariHistory historyQuery = new Backup_SafariHistory();
                        historyQuery.databasePath = dbPath;
                        List<SafariHistory> resultList = null;
                        // A failed query is logged and treated the same as no rows, so the
                        // empty-state placeholder appears instead of an error.
                        try
                        {
                            resultList = historyQuery.QuerySafariHistory(isDefault);
                        }
                        catch (Exception ex)
                        {
                            resultList = null;
                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("load backup safarihistory error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }
                        if (resultList != null && resultList.Count > 0)
                        {
                            foreach (var item in resultList)
                            {
                                // One synchronous Invoke per row. Both collections receive the
                                // same instance, so the later search and selection logic works on
                                // shared objects.
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    //加载数据到列表
                                    SafariHistoryItemViewModel historyItem = new SafariHistoryItemViewModel();
                                    historyItem.Name = item.Title;
                                    historyItem.Url = item.Url;
                                    DataItems.Add(historyItem);
                                    _historyList.Add(historyItem);
                                }));
                            }
                        }
                    }
                    else if (currentModel.IsiCloud && !string.IsNullOrEmpty(dbPath) && dbPath == "-1")
                    {
                        Thread thOpenWin = new Thread(new ThreadStart(() =>
                        {
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_id_12"));
                        }));
                        thOpenWin.Start();
                    }
                }
                // Runs even when currentModel was null, so the placeholder and the first-row
                // selection always match whatever DataItems now holds.
                if (DataItems != null)
                {
                    if (DataItems.Count == 0)
                    {
                        IsHasData = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        DataItems.First().IsSelected = true;
                        IsHasData = System.Windows.Visibility.Collapsed;
                    }
                }

                // Detaching before closing keeps the closed window from holding this handler.
                // Closing also ends ShowDialog, which releases the thread that Refresh started,
                // and nulling the field lets the next Refresh create a fresh window.
                if (_loadingWindow != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _loadingWindow.LoadDataEvent -= OnRefreshEvent;
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }));
                }
                if (_iCloudDownloadWin != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _iCloudDownloadWin.DownloadingEvent -= OnRefreshEvent;
                        _iCloudDownloadWin.Close();
                        _iCloudDownloadWin = null;
                    }));
                }
            }));
            th.Start();
        }
        /// <summary>
        /// Export needs at least one visible selected row. Unregistered software first shows the
        /// registration window and goes on only if that returns true. If the transfer window cannot
        /// be prepared, nothing happens; otherwise a worker thread generates the file and reports
        /// completion while the transfer window is shown.
        /// </summary>
        public override void Export()
        {
            List<SafariHistoryItemViewModel> selecteds = GetSelectedItems();
            if (selecteds != null && selecteds.Count > 0)
            {
                bool isCanExport = true;
                if (!RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools ptools = ProgramValidTools.getInstance();
                    isCanExport = ptools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (isCanExport)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    if (singleT.PrepareTransferWindow(false))
                    {
                        Thread th = new Thread(new ThreadStart(() =>
                        {
                            // The transfer progress is sized by the number of selected rows before
                            // generation starts.
                            singleT.PrepareData(selecteds.Count);
                            singleT.PrepareDataComplted();
                            GenerateFile(false);
                            singleT.TransferCompleted(false);
                        }));
                        th.Start();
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
        /// Same file generation as Export but with all set to true, and without the registration
        /// check or transfer-window setup.
        /// </summary>
        private void ExportAll()
        {
            GenerateFile(true);
        }
        /// <summary>
        /// Reports its state to SingleTransfer, then picks the format. Only the exact setting
        /// ".csv" gives CSV output; any other value gives HTML. The generator is given this view
        /// model along with the all flag.
        /// </summary>
        private void GenerateFile(bool all)
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_11"), MenuItemCategory.SafariHistory);

            if (SettingModel.GetInstance().SafariHistoryFormat == ".csv")
            {
                GenerateCsvFile generateCsv = new GenerateCsvFile(MenuItemCategory.SafariHistory, this, all);
                generateCsv.SaveGenerateFile();
            }
            else
            {
                GenerateHtmlFile generateHtml = new GenerateHtmlFile(MenuItemCategory.SafariHistory, this, all);
                generateHtml.SaveGenerateFile();
            }
        }
        /// <summary>
        /// Reads only the visible rows, so after a search only the shown matches can be returned.
        /// Returns null rather than an empty list when nothing is selected, and callers must check
        /// for that, as Export does.
        /// </summary>
        public List<SafariHistoryItemViewModel> GetSelectedItems()
        {
            if (DataItems != null && DataItems.Count > 0)
            {
                var selectItems = DataItems.Where(n => n.IsSelected == true);
                if (selectItems != null && selectItems.Count() > 0)
                {
                    return selectItems.ToList();
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the visible rows, which may be a search subset, or null when none are shown.
        /// </summary>
        public List<SafariHistoryItemViewModel> GetAllItems()
        {
            if (DataItems != null && DataItems.Count > 0)
            {
                return DataItems.ToList();
            }
            return null;
        }
        /// <summary>
        /// Scans only the visible rows; the parameter is not used.
        /// </summary>
        public override bool HasSelectedItems(object para)
        {
            foreach (var item in DataItems)
            {
                if (item.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Stores the term, then opens a modal loading window with the search tip only when
        /// IsCheckSearch says the visible list would change; OnSerarchContact does the filtering as
        /// that window's callback.
        /// </summary>
        public override void SearchData(string searchString)
        {
            _searchString = searchString;
            if (IsCheckSearch())
            {
                _loadingWindow = new LoadingWindow(TipsType.Delete);
                string searchTips = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadingWindow.SetLoadingTips(searchTips);
                _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSerarchContact);
                _loadingWindow.ShowDialog();
            }
        }
        /// <summary>
        /// With an empty term, a search is needed only to restore a filtered view. For example, 50
        /// cached rows with 50 shown gives false, and 50 cached with 7 shown gives true. With a
        /// non-empty term, any cached data triggers a search.
        /// </summary>
        private bool IsCheckSearch()
        {
            bool isCheckSearch = false;//是否执行搜索
            int resultListCount = _historyList.Count;
            if (string.IsNullOrEmpty(_searchString))
            {
                if (DataItems.Count != resultListCount)
                {
                    isCheckSearch = true;
                }
                else
                {
                    isCheckSearch = false;
                }
            }
            else
            {
                if (_historyList == null || _historyList.Count == 0)
                {
                    isCheckSearch = false;
                }
                else
                {
                    isCheckSearch = true;
                }
            }
            return isCheckSearch;
        }
        /// <summary>
        /// Clears the view, then refills it from either the whole cache or the rows whose Name or
        /// Url contains the term. Afterwards it updates the placeholder and closes the loading
        /// window through the dispatcher.
        /// </summary>
        private void OnSerarchContact()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataItems.Clear();
            }));
            if (string.IsNullOrEmpty(_searchString))
            {
                if (_historyList != null && _historyList.Count > 0)
                {
                    // Selections are cleared before rebuilding, so rows that are restored or newly
                    // shown do not keep a selection made earlier.
                    CleanSelectItems();
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var item in _historyList)
                        {
                            DataItems.Add(item);
                        }
                    }));
                }
            }
            else
            {
                // string.Contains is ordinal and case-sensitive: the term "Mail" matches the title
                // "Mail Login" but not "mail login". A match in either field is enough.
                List<SafariHistoryItemViewModel> searchSafariHistory = _historyList.FindAll(p => p.Name.Contains(_searchString) || p.Url.Contains(_searchString));
                if (searchSafariHistory != null && searchSafariHistory.Count > 0)
                {
                    CleanSelectItems();
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var item in searchSafariHistory)
                        {
                            DataItems.Add(item);
                        }
                    }));
                }
            }
            // No matches leaves DataItems empty, so the empty-state placeholder is shown.
            if (DataItems != null)
            {
                if (DataItems.Count == 0)
                {
                    IsHasData = System.Windows.Visibility.Visible;
                }
                else
                {
                    IsHasData = System.Windows.Visibility.Collapsed;
                }
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_loadingWindow != null)
                {
                    _loadingWindow.Close();
                }
            }));
        }
        /// <summary>
        /// Clears IsSelected on every cached row, including rows not currently visible, so that a
        /// rebuilt list starts with no row selected.
        /// </summary>
        private void CleanSelectItems()
        {
            var selecteds = _historyList.FindAll(p => p.IsSelected == true);
            if (selecteds != null && selecteds.Count > 0)
            {
                foreach (var selectedNote in selecteds)
                {
                    selectedNote.IsSelected = false;
                }
            }
        }
    }
}
