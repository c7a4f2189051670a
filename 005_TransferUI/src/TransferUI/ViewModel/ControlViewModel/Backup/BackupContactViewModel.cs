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
    /// 备份中的联系人
    /// </summary>
    public class BackupContactViewModel : BackupViewModelBase
    {
        private List<ContactItemViewModel> _contactList = new List<ContactItemViewModel>();
        private ObservableCollection<ContactItemViewModel> _dataItems = new ObservableCollection<ContactItemViewModel>();
        private ContactItemViewModel _selectedContact = null;
        private TreeViewItemModel currentModel = null;
        private LoadingWindow _loadingWindow = null;
        private ICloudDownLoadWindow _iCloudDownloadWin = null;
        private string _searchString = "";

        public ObservableCollection<ContactItemViewModel> Contacts
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                OnPropertyChanged("Contacts");
            }
        }

        /// <summary>
        /// 右侧显示详细信息的联系人
        /// </summary>
        public ContactItemViewModel SelectedContact
        {
            get { return _selectedContact; }
            set
            {
                _selectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }

        public delegate void LoadContactsHandler();
        /// <summary>
        /// 联系人读取完成后通知界面
        /// </summary>
        public event LoadContactsHandler LoadContactsEvent;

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
                List<ContactItemViewModel> items = new List<ContactItemViewModel>();
                if (currentModel != null)
                {
                    ManifestDataManage manifestManage = new ManifestDataManage(currentModel, true);
                    string dbpath = manifestManage.GetDatabasePathByNode(currentModel.IosVersion);
                    if (!String.IsNullOrEmpty(dbpath) && System.IO.File.Exists(dbpath))
                    {
                        try
                        {
                            Backup_Contact contactService = new Backup_Contact();
                            contactService.databasePath = dbpath;
                            foreach (ContactEntity contact in contactService.QueryContacts())
                            {
                                items.Add(new ContactItemViewModel(contact));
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
                    _contactList = items;
                    Contacts.Clear();
                    foreach (ContactItemViewModel item in _contactList)
                    {
                        Contacts.Add(item);
                    }
                    IsHasData = Contacts.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                    if (LoadContactsEvent != null)
                    {
                        LoadContactsEvent();
                    }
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
            List<ContactItemViewModel> models = GetSelectedItems();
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
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_7"), MenuItemCategory.Contacts);
            if (SettingModel.GetInstance().ContactFormat == ".vcf")
            {
                GenerateVcfFile gVcfFile = new GenerateVcfFile(this, all);
                gVcfFile.SaveGenerateFile();
            }
            else
            {
                GenerateCsvFile gFile = new GenerateCsvFile(MenuItemCategory.Contacts, this, all);
                gFile.SaveGenerateFile();
            }
        }
        #endregion

        #region Search
        public override void SearchData(string searchString)
        {
            _searchString = searchString;
            List<ContactItemViewModel> results = String.IsNullOrEmpty(_searchString)
                ? _contactList
                : _contactList.FindAll(p => (p.FirstName + " " + p.LastName).Contains(_searchString));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Contacts.Clear();
                foreach (ContactItemViewModel item in results)
                {
                    Contacts.Add(item);
                }
                IsHasData = Contacts.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }));
        }
        #endregion

        #region Other
        public List<ContactItemViewModel> GetSelectedItems()
        {
            List<ContactItemViewModel> retModel = null;
            if (Contacts != null && Contacts.Count > 0)
            {
                retModel = Contacts.Where(n => n.IsSelected).ToList();
            }
            return retModel;
        }

        public List<ContactItemViewModel> GetAllItems()
        {
            List<ContactItemViewModel> retModel = null;
            if (Contacts != null && Contacts.Count > 0)
            {
                retModel = Contacts.ToList();
            }
            return retModel;
        }

        public override bool HasSelectedItems(object para)
        {
            return Contacts.Any(n => n.IsSelected);
        }
        #endregion
    }
}
