using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using CalrivioPodLib.Parsers.Information;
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
    /// 备份中的通话记录
    /// </summary>
    public class BackupCallHistoryViewModel : BackupViewModelBase
    {
        private List<CallHistoryItemViewModel> _callList = new List<CallHistoryItemViewModel>();
        private ObservableCollection<CallHistoryItemViewModel> _dataItems = new ObservableCollection<CallHistoryItemViewModel>();
        private TreeViewItemModel currentModel = null;
        private LoadingWindow _loadingWindow = null;
        private ICloudDownLoadWindow _iCloudDownloadWin = null;
        private string _searchString = "";

        public ObservableCollection<CallHistoryItemViewModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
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
                List<CallHistoryItemViewModel> items = new List<CallHistoryItemViewModel>();
                if (currentModel != null)
                {
                    ManifestDataManage manifestManage = new ManifestDataManage(currentModel, true);
                    string dbpath = manifestManage.GetDatabasePathByNode(currentModel.IosVersion);
                    if (!String.IsNullOrEmpty(dbpath) && System.IO.File.Exists(dbpath))
                    {
                        try
                        {
                            Dictionary<string, string> names = ReadContactNames(manifestManage);
                            Backup_CallHistory callService = new Backup_CallHistory();
                            callService.databasePath = dbpath;
                            foreach (CallHistory call in callService.QueryCallHistory())
                            {
                                string name = null;
                                names.TryGetValue(Digits(call.Number), out name);
                                items.Add(new CallHistoryItemViewModel(call, name));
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
                    _callList = items;
                    DataItems.Clear();
                    foreach (CallHistoryItemViewModel item in _callList)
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

        /// <summary>
        /// 通过备份中的通讯录，按电话号码取联系人姓名
        /// </summary>
        private Dictionary<string, string> ReadContactNames(ManifestDataManage manifestManage)
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            string contactPath = manifestManage.GetDatabasePathByNode(BackupDisplayNode.Contacts);
            if (!String.IsNullOrEmpty(contactPath) && System.IO.File.Exists(contactPath))
            {
                Backup_Contact contactService = new Backup_Contact();
                contactService.databasePath = contactPath;
                foreach (ContactEntity contact in contactService.QueryContacts())
                {
                    string name = (contact.FirstName + " " + contact.LastName).Trim();
                    foreach (ContactKeyValueEntity phone in contact.PhoneNumberList)
                    {
                        string key = Digits(phone.Value);
                        if (!String.IsNullOrEmpty(key) && !names.ContainsKey(key))
                        {
                            names.Add(key, name);
                        }
                    }
                }
            }
            return names;
        }

        private static string Digits(string number)
        {
            return String.IsNullOrEmpty(number) ? "" : new string(number.Where(char.IsDigit).ToArray());
        }
        #endregion

        #region Export
        public override void Export()
        {
            List<CallHistoryItemViewModel> models = GetSelectedItems();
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
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_7"), MenuItemCategory.CallHistory);
            if (SettingModel.GetInstance().CallHistoryFormat == ".txt")
            {
                GenerateTextFile gTextFile = new GenerateTextFile(MenuItemCategory.CallHistory, this, all);
                gTextFile.SaveGenerateFile();
            }
            else
            {
                GenerateHtmlFile gHtmlFile = new GenerateHtmlFile(MenuItemCategory.CallHistory, this, all);
                gHtmlFile.SaveGenerateFile();
            }
        }
        #endregion

        #region Search
        public override void SearchData(string searchString)
        {
            _searchString = searchString;
            List<CallHistoryItemViewModel> results = String.IsNullOrEmpty(_searchString)
                ? _callList
                : _callList.FindAll(p => p.Name.Contains(_searchString) || p.Number.Contains(_searchString));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DataItems.Clear();
                foreach (CallHistoryItemViewModel item in results)
                {
                    DataItems.Add(item);
                }
                IsHasData = DataItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }));
        }
        #endregion

        #region Other
        public List<CallHistoryItemViewModel> GetSelectedItems()
        {
            List<CallHistoryItemViewModel> retModel = null;
            if (DataItems != null && DataItems.Count > 0)
            {
                retModel = DataItems.Where(n => n.IsSelected).ToList();
            }
            return retModel;
        }

        public List<CallHistoryItemViewModel> GetAllItems()
        {
            List<CallHistoryItemViewModel> retModel = null;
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
