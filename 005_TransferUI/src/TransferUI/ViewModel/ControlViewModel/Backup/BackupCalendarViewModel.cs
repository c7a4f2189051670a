using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Model;
using TransferUI.BackupData;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// 备份中的日历
    /// </summary>
    public class BackupCalendarViewModel : BackupViewModelBase
    {
        private List<CalendarItemViewModel> _calendarList = new List<CalendarItemViewModel>();
        private ObservableCollection<CalendarItemViewModel> _dataItems = new ObservableCollection<CalendarItemViewModel>();
        private CalendarItemViewModel _displayItem = null;
        private TreeViewItemModel currentModel = null;
        private LoadingWindow _loadingWindow = null;
        private ICloudDownLoadWindow _iCloudDownloadWin = null;
        private string _searchString = "";

        public ObservableCollection<CalendarItemViewModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }

        /// <summary>
        /// 右侧显示详细信息的日历
        /// </summary>
        public CalendarItemViewModel DisplayItem
        {
            get { return _displayItem; }
            set
            {
                _displayItem = value;
                OnPropertyChanged("DisplayItem");
            }
        }

        #region load data
        public override void LoadData(TreeViewItemModel model, bool refresh)
        {
            if (model == null)
            {
                return;
            }
            if (currentModel != null && model == currentModel && refresh == false)
            {
                if (currentModel.Parent.IsEncrypted == false || currentModel.Parent.HasDecripted == true)
                {
                    return;
                }
            }
            currentModel = model;
            Refresh();
        }

        public override void Refresh()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (IsICloudView)
                {
                    _iCloudDownloadWin = new ICloudDownLoadWindow(LanguageResManager.GetResourceValue("Common_id_5"));
                    _iCloudDownloadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                    _iCloudDownloadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _iCloudDownloadWin.DownloadingEvent += new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                    _iCloudDownloadWin.ShowDialog();
                }
                else
                {
                    _loadingWindow = new LoadingWindow(TipsType.Refresh);
                    _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                    _loadingWindow.ShowDialog();
                }
            }));
        }

        private void OnRefreshEvent()
        {
            Thread t1 = new Thread(new ThreadStart(() =>
            {
                List<CalendarItemViewModel> items = new List<CalendarItemViewModel>();
                if (currentModel != null)
                {
                    ManifestDataManage manifestManage = new ManifestDataManage(currentModel, true);
                    string dbpath = manifestManage.GetDatabasePathByNode(currentModel.IosVersion);
                    if (!String.IsNullOrEmpty(dbpath) && System.IO.File.Exists(dbpath))
                    {
                        try
                        {
                            Backup_Calendar calendarService = new Backup_Calendar();
                            calendarService.databasePath = dbpath;
                            foreach (CalendarEvent calendarEvent in calendarService.QueryCalendars())
                            {
                                items.Add(new CalendarItemViewModel(calendarEvent));
                            }
                        }
                        catch (Exception ex)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("StackTrace:{0}\r\n Message:{1}", ex.StackTrace, ex.Message));
                        }
                    }
                    else if (currentModel.IsiCloud && dbpath == "-1")
                    {
                        Thread td = new Thread(new ThreadStart(() =>
                        {
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_id_12"));
                        }));
                        td.Start();
                    }
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _calendarList = items;
                    DataItems.Clear();
                    foreach (CalendarItemViewModel item in _calendarList)
                    {
                        DataItems.Add(item);
                    }
                    IsHasData = DataItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                    if (_loadingWindow != null)
                    {
                        _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }
                    if (_iCloudDownloadWin != null)
                    {
                        _iCloudDownloadWin.DownloadingEvent -= new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                        _iCloudDownloadWin.Close();
                        _iCloudDownloadWin = null;
                    }
                }));
            }));
            t1.Start();
        }

        #endregion

        #region Export
        public override void Export()
        {
            List<CalendarItemViewModel> models = GetSelectedItems();
            if (models != null && models.Count > 0)
            {
                bool canRun = true;
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools vtool = ProgramValidTools.getInstance();
                    canRun = vtool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (canRun)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    if (singleT.PrepareTransferWindow(false))
                    {
                        Thread exportItemsThread = new Thread(new ThreadStart(() =>
                        {
                            singleT.PrepareData(models.Count);
                            singleT.PrepareDataComplted();
                            GenerateFile(false);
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

        private void GenerateFile(bool all)
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_7"), MenuItemCategory.Calendar);
            if (SettingModel.GetInstance().CalendarFormat == ".csv")
            {
                GenerateCsvFile gFile = new GenerateCsvFile(MenuItemCategory.Calendar, this, all);
                gFile.SaveGenerateFile();
            }
            else
            {
                GenerateTextFile gTextFile = new GenerateTextFile(MenuItemCategory.Calendar, this, all);
                gTextFile.SaveGenerateFile();
            }
        }
        #endregion

        #region Search
        public override void SearchData(string searchString)
        {
            _searchString = searchString;
            List<CalendarItemViewModel> results = String.IsNullOrEmpty(_searchString)
                ? _calendarList
                : _calendarList.FindAll(p => p.Summary != null && p.Summary.Contains(_searchString));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataItems.Clear();
                foreach (CalendarItemViewModel item in results)
                {
                    DataItems.Add(item);
                }
                IsHasData = DataItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }));
        }
        #endregion

        #region Other
        public List<CalendarItemViewModel> GetSelectedItems()
        {
            List<CalendarItemViewModel> retModel = null;
            if (DataItems != null && DataItems.Count > 0)
            {
                retModel = DataItems.Where(n => n.IsSelected).ToList();
            }
            return retModel;
        }

        public List<CalendarItemViewModel> GetAllItems()
        {
            List<CalendarItemViewModel> retModel = null;
            if (DataItems != null && DataItems.Count > 0)
            {
                retModel = DataItems.ToList();
            }
            return retModel;
        }

        public override bool HasSelectedItems(object para)
        {
            return DataItems.Any(n => n.IsSelected);
        }
        #endregion
    }
}
