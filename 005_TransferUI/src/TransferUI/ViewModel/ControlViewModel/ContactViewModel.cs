/*
 * Keeps a device's contacts in two forms: AllContacts holds the entities queried from the device
 * through the contact service, and Contacts holds one row view model per entity for the bound
 * list. Construction queries the device unless cloud contacts are on, and GetContactData then
 * rebuilds the rows on the UI dispatcher and updates the counts. Refresh, modify, insert, delete
 * and search each open a modal LoadingWindow held in the shared _loadWin field; its load event
 * starts a worker thread that talks to the device, sends collection changes back through
 * Application.Current.Dispatcher, then closes the window. Export writes vCard or CSV files through
 * the SingleTransfer singleton. The Collect methods return contacts whose first and last names are
 * missing from a given list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.Model;
using TransferUI.Transfer;
using System.Windows.Controls;
using CalrivioPodLib;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// View Model for Contacts
    /// </summary>
    public class ContactViewModel : DataBaseViewModel
    {
        #region define
        /// <summary>
        /// All Contacts
        /// </summary>
        public List<ContactEntity> AllContacts;
        /// <summary>
        /// Parsers Factory Class Pod
        /// </summary>
        private IPod _ipod;
        /// <summary>
        /// Parsers ContactService
        /// </summary>
        private IServiceContact _serviceContact;

        /// <summary>
        /// Loading Window Object
        /// </summary>
        private LoadingWindow _loadWin;

        ///<summary>
        /// Whether Is Open Cloud Data
        ///<summary>
        private Boolean _isOpenCloud = false;


        /// <summary>
        /// data listview
        /// </summary>
        public ListView dataView;

        #endregion

        #region Event and Delegate & Method


        /// <summary>
        /// Back To Management Event
        /// </summary>
        public event BackToManagementHandl BackToManagementEvent;
        /// <summary>
        /// Back To Management Handle
        /// </summary>
        public delegate void BackToManagementHandl();

        

        /// <summary>
        /// LeafContent Switch Menu Visibility Event
        /// </summary>
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        /// <summary>
        /// LeafContent Switch Menu Visibility Handle
        /// </summary>
        public delegate void SwitchLeafContentMenuItemsHandler(Boolean isCommand);

        /// <summary>
        /// Add Contact Event
        /// </summary>
        public event AddContactHandler AddContactEvent;
        /// <summary>
        /// Add Contact Handle
        /// </summary>
        public delegate void AddContactHandler(string ContactName);
        #endregion

        #region Property

        /// <summary>
        /// Gets or sets Contacts
        /// </summary>
        public ObservableCollection<ContactItemViewModel> Contacts
        {
            get { return _contacts; }
            // The code mostly changes this collection in place with Clear, Add and Remove rather
            // than replacing it. Those changes must run on the UI thread, because WPF rejects
            // collection-change notifications for a bound ObservableCollection that come from
            // another thread.
            set
            {
                _contacts = value;
                base.OnPropertyChanged("Contacts");
            }
        }

        /// <summary>
        /// Gets or sets Selected Contacts
        /// </summary>
        public List<ContactItemViewModel> SelectedContacts
        {
            get { return _selectedContacts; }
            set
            {
                // No code in this class reads this list. Delete, export and the Collect methods
                // take the selection from each row's IsSelected flag through GetSelectedItems.
                _selectedContacts = value;
                base.OnPropertyChanged("SelectedContacts");
            }
        }

        /// <summary>
        /// Gets or sets single Selected Contact
        /// </summary>
        public ContactItemViewModel SelectedContact
        {
            get { return _selectedContact; }
            set
            {
                // Holds the row that ModifyContact saves. GetCanceledContactItemVM replaces it
                // with a row rebuilt from AllContacts.
                _selectedContact = value;
                base.OnPropertyChanged("SelectedContact");
            }
        }

        /// <summary>
        /// Gets or sets DeleteContactCommand
        /// </summary>
        public ICommand DeleteContactCommand
        {
            get
            {
                // A new RelayCommand is built every time this property is read. Its can-execute
                // test scans the rows for any IsSelected flag, so delete is disabled when nothing
                // is selected.
                return new RelayCommand((param) => DeleteContactItems(),
                                        (param) => this.HasSelectedItem());
            }
            set { _deleteContactCommand = value; }
        }

        /// <summary>
        /// Gets or sets RefreshCommand
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                // Refresh has no can-execute test, so it is always enabled.
                return new RelayCommand((param) => RefreshContact());
            }
            set { _refreshCommand = value; }
        }

        /// <summary>
        /// Gets or sets ExportCommand
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                // Uses the same selection test as delete, so export to the computer needs at least
                // one selected row.
                return new RelayCommand((param) => ExportSelectedItemsToPC(),
                                        (param) => this.HasSelectedItem());
            }
            set { _exportCommand = value; }
        }

        /// <summary>
        /// Gets or sets BackToDeviceManageViewCommand
        /// </summary>
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                return new RelayCommand((param) => BackToDeviceManageViewMethod());
            }
            set { _backToDeviceManageViewCommand = value; }
        }

        /// <summary>
        /// Gets or sets ImportContactFromFileCommand
        /// </summary>
        public ICommand ImportContactFromFileCommand
        {
            get
            {
                return new RelayCommand((param) => ImportContactFromFile());
            }
            set { _importContactFromFileCommand = value; }
        }

        /// <summary>
        /// Gets or sets LeafContentMenuItemsVisiableCommand
        /// </summary>
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                // The parameter is cast to string. Only the exact text "true" turns the menu items
                // on; anything else, including null, counts as false.
                return new RelayCommand((param) => LeafContentMenuItemSwitchMethod((string)param));
            }
            set { _leafContentMenuItemsVisiableCommand = value; }
        }


        /// <summary>
        /// Gets or sets Export to Other Device Command
        /// </summary>
        public ICommand ExportToOtherDeviceCommand
        {
            get
            {
                // Enabled only when a row is selected and more than one device is connected, as
                // CanExportToDevice checks.
                return new RelayCommand((param) => ExportToOtherDeviceMethod(),
                                        (param) => this.CanExportToDevice());
            }
            set { _exportToOtherDeviceCommand = value; }
        }

        /// <summary>
        /// Gets or sets Target Device ContactViewModel
        /// </summary>
        public ContactViewModel TargetDeviceContactVM
        {
            // Plain storage with no change notification, unlike the properties above.
            get { return _targetDeviceContactVM; }
            set { _targetDeviceContactVM = value; }
        }

        #endregion
        #region define
        /// <summary>
        /// _contacts
        /// </summary>
        private ObservableCollection<ContactItemViewModel> _contacts = new ObservableCollection<ContactItemViewModel>();
        /// <summary>
        /// _selectedContacts
        /// </summary>
        private List<ContactItemViewModel> _selectedContacts = new List<ContactItemViewModel>();
        /// <summary>
        /// _selectedContact
        /// </summary>
        private ContactItemViewModel _selectedContact = null;
        /// <summary>
        /// _deleteContactCommand
        /// </summary>
        private ICommand _deleteContactCommand;
        /// <summary>
        /// _refreshCommand
        /// </summary>
        private ICommand _refreshCommand;
        /// <summary>
        /// _exportCommand
        /// </summary>
        private ICommand _exportCommand;
        /// <summary>
        /// BackToDeviceManageViewCommand
        /// </summary>
        private ICommand _backToDeviceManageViewCommand;
        /// <summary>
        /// ImportContactFromFileCommand
        /// </summary>
        private ICommand _importContactFromFileCommand;
        /// <summary>
        /// LeafContentMenuItemsVisiableCommand
        /// </summary>
        private ICommand _leafContentMenuItemsVisiableCommand;
        /// <summary>
        /// Export to Other Device Command
        /// </summary>
        private ICommand _exportToOtherDeviceCommand;
        /// <summary>
        /// Target Device ContactViewModel
        /// </summary>
        private ContactViewModel _targetDeviceContactVM;
        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ContactViewModel class
        /// </summary>
        /// <param name="pod">the device</param>
        /// <param name="menuItem">the menu item</param>
        public ContactViewModel(IPod pod, MenuItemModel menuItem)
        {
            this._ipod = pod;
            this.menuItemModel = menuItem;
            this.ItemName = menuItem.MenuItemName;
            // The factory may return null. In that case no query runs, AllContacts stays null, and
            // InitContactData never sets IsBtnEnabled.
            this._serviceContact = CalrivioPodLib.Parsers.Information.Factory.InformationFactory.CreateServiceContact();
            if (this._serviceContact != null)
            {
                // The service needs the device before it can query, so this assignment must come
                // before InitContactData.
                this._serviceContact.devicePod = this._ipod;
                InitContactData();
            }
        }

        /// <summary>
        /// Init ContactData
        /// </summary>
        private void InitContactData()
        {
            // The cloud state is read first. When cloud contacts are on, the device list is not
            // queried at all and the cloud badge is shown instead.
            this._isOpenCloud = this.IsContactIcloudOpen();
            if (!this._isOpenCloud)
            {
                this.menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
                try
                {
                    // A failed query is only logged and AllContacts stays null. The count and the
                    // rows are then left as they were, but the button below is still enabled.
                    this.AllContacts = this._serviceContact.QueryContacts();
                }
                catch (Exception err)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device Contacts Is Error. Exception:" + err.Message);
                }
            }
            else
            {
                this.menuItemModel.IcloudVisibiliy = Visibility.Visible;
            }

            // CountNumber and the rows are filled only for a non-empty result. For an empty list,
            // neither GetContactData nor the IsHasData update runs here.
            if (this.AllContacts != null && this.AllContacts.Count > 0)
            {
                this.menuItemModel.CountNumber = this.AllContacts.Count;
                this.GetContactData();
            }
            this.menuItemModel.IsBtnEnabled = true;
        }

        /// <summary>
        /// Init Selected ContactItemViewModel
        /// </summary>
        public void GetCanceledContactItemVM()
        {
            // Discards edits to the selected row by rebuilding it from the entity in AllContacts
            // that has the same Key. Only SelectedContact is replaced; the row object inside
            // Contacts is not changed.
            if (SelectedContact != null && !string.IsNullOrEmpty(SelectedContact.Key))
            {
                ContactEntity contact = AllContacts.Find(p => p.Key == SelectedContact.Key);
                SelectedContact = new ContactItemViewModel(contact);
            }
        }
        #endregion
        #region Method

        /// <summary>
        /// get Contact Data
        /// </summary>
        private void GetContactData()
        {
            // Called from the constructor and from the refresh worker thread. With cloud off, it
            // sets the empty-state flag and queues the row rebuild on the dispatcher. With cloud
            // on, it shows a message instead.
            if (!this._isOpenCloud)
            {
                if (this.AllContacts != null)
                {
                    // IsHasData Visible shows the empty state. For example, 0 contacts gives
                    // Visible, 12 contacts gives Collapsed, and a null list from a failed query
                    // also gives Visible.
                    if (this.AllContacts.Count == 0)
                    {
                        this.IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        this.IsHasData = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.IsHasData = Visibility.Visible;
                }
                if (this.AllContacts != null)
                {

                    // Without a running WPF Application there is no dispatcher, so the method
                    // returns here. It skips both the row rebuild and the count update at the end.
                    if (Application.Current == null)
                    {
                        return;
                    }
                    Dispatcher dispatch = Application.Current.Dispatcher;
                    // BeginInvoke only queues the rebuild, so the caller returns before any rows
                    // exist. The rows are built later on the UI thread.
                    dispatch.BeginInvoke(new Action(() =>
                    {
                        // Old rows are cleared first so that a refresh replaces the list instead
                        // of appending a second copy.
                        if (this.Contacts.Count > 0)
                        {
                            this.Contacts.Clear();
                        }
                        try
                        {
                            foreach (ContactEntity contact in this.AllContacts)
                            {
                                this.Contacts.Add(new ContactItemViewModel(contact));
                            }
                        }
                        catch (Exception err)
                        {
                            // If a row fails to build, the rows added before the failure stay in
                            // the list. Only the message and stack trace are logged.
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Init Contacts to View Exception：" + err.Message + "\r\n StackTrace:" + err.StackTrace);
                        }
                        if (this.Contacts.Count > 0)
                        {
                            // The first row is selected so that the commands that need a selection
                            // are enabled as soon as the list appears.
                            this.Contacts.First().IsSelected = true;
                        }
                    }));
                }
            }
            else
            {
                // With cloud on, neither AllContacts nor the rows are touched. Only the resource
                // message is shown.
                string desString = LanguageResManager.GetResourceValue("Common_id_1");
                ToolsHelperView.OpenMessageWindow(desString);
            }
            // The counts are updated on every path that reaches this point, including cloud on.
            // Invoke blocks the caller until the update has run on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.StatisticalContact();
            }));
        }

        /// <summary>
        /// Refresh Contact
        /// </summary>
        private void RefreshContact()
        {
            // The cloud state is checked again on every refresh instead of reusing the
            // constructor's value. The worker's call to GetContactData also follows this new
            // value.
            this._isOpenCloud = this.IsContactIcloudOpen();
            if (!this._isOpenCloud)
            {
                _loadWin = new LoadingWindow(TipsType.Refresh);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                // The window is centred on the main window, so the owner must be set before
                // ShowDialog.
                _loadWin.Owner = (System.Windows.Window)MainViewManager.getInstence().MainWindowObject;
                _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // The handler is attached before ShowDialog because ShowDialog does not return
                // until the window is closed. In this flow, the worker closes the window when it
                // finishes.
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                _loadWin.ShowDialog();
            }
            else
            {
                ToolsHelperView.OpeniCloudWindow();
            }

        }

        /// <summary>
        /// OnLoadDataEvent method , In order to avoid cross-thread operations error caused us to exception operation on a new thread
        /// </summary>
        private void OnLoadDataEvent()
        {
            // The query runs on a new thread so the modal window keeps responding, and the event
            // handler itself returns at once.
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    this.AllContacts = this._serviceContact.QueryContacts();

                    // GetContactData runs here on the worker thread, which is why it sends its row
                    // changes through the dispatcher.
                    GetContactData();
                }
                catch (Exception err)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Refresh Device Contacts Is Error. Exception:" + err.Message);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        // Detaching with a new delegate instance works because delegates compare
                        // equal when they have the same target and method. _loadWin is shared by
                        // every operation, so it is cleared on the UI thread right after the
                        // close.
                        _loadWin.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                        _loadWin.Close();
                        _loadWin = null;
                    }
                }));
            }));
            // The name labels this thread in debuggers and thread listings.
            t.Name = "Refresh_Contact_Data";
            t.Start();
        }

        /// <summary>
        /// Export Contacts to pc
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            // The selection is captured on the calling thread before the worker starts. This list
            // is only used for the empty check and the counts; the file writers receive this view
            // model and the all flag.
            List<ContactEntity> selectedContact = this.GetSelectedItems();
            if (selectedContact != null && selectedContact.Count > 0)
            {
                bool _isCanExport = true;
                // An unregistered copy must pass the register window, and export continues only
                // when that window returns true.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    _isCanExport = ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (_isCanExport)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    // If PrepareTransferWindow returns false, the export is cancelled before any
                    // thread starts.
                    if (singleT.PrepareTransferWindow(false))
                    {
                        // The worker reports the item count to the transfer object, writes the
                        // files, and then signals completion. The log lines bracket the file
                        // writing.
                        Thread t = new Thread(new ThreadStart(() =>
                        {
                            singleT.PrepareData(selectedContact.Count);
                            singleT.PrepareDataComplted();
                            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + ", " + selectedContact.Count() + " Items-------------------------");
                            GenerateFile(false);
                            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Completed!-------------------------");
                            singleT.TransferCompleted(false);
                        }));

                        // The thread starts before ShowTransferWindow, so the files are written
                        // while the transfer window is shown.
                        t.Start();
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
        /// Export Contacts to pc
        /// </summary>
        public void ExportAll()
        {
            // Passes true for the all flag, unlike the selected-items export. It skips the
            // register check and the transfer-window setup, and ExportAllToPc calls it directly.
            GenerateFile(true);
        }

        /// <summary>
        /// Generate File
        /// </summary>
        /// <param name="all">bool</param>
        private void GenerateFile(bool all)
        {
            SingleTransfer transferObj = SingleTransfer.GetInstance();
            // Reports the current state to the transfer singleton, using the Export_id_5 resource
            // text and the Contacts category.
            transferObj.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_5"), MenuItemCategory.Contacts);
            // Only the exact setting ".vcf" selects vCard output. Any other value, including null,
            // falls through to CSV.
            if (SettingModel.GetInstance().ContactFormat == ".vcf")
            {
                GenerateVcfFile vcfManager = new GenerateVcfFile(this, all);
                vcfManager.SaveGenerateFile();
            }
            else
            {
                GenerateCsvFile csvManager = new GenerateCsvFile(MenuItemCategory.Contacts, this, all);
                csvManager.SaveGenerateFile();
            }
        }


        /// <summary>
        /// Import Contacts from Vcf or Csv file
        /// </summary>
        private void ImportContactFromFile()
        {
            string filter = "vcf,csv|*.vcf;*.csv";
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = filter;
            // Multiselect lets vCard and CSV files be chosen together. They are all gathered into
            // one list and inserted in a single pass.
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] fileNames = openFileDialog.FileNames;
                List<ContactEntity> contactEntityList = new List<ContactEntity>();
                foreach (string file in fileNames)
                {
                    // Each file name is lowercased and then checked against both suffixes
                    // separately, so "A.VCF" counts as a vCard file.
                    if (file.ToLower().EndsWith("vcf"))
                    {
                        // The vCard reader yields one entity per file, and a null result skips
                        // that file.
                        ContactEntity contactEntity = TransferUI.Utilities.ContactReader.ReadContactVcfFile(file);
                        if (contactEntity != null)
                        {
                            // Every vCard entry gets the same key string, Int32.MaxValue. CSV
                            // entries keep whatever key their reader set.
                            contactEntity.Key = Int32.MaxValue.ToString();
                            contactEntityList.Add(contactEntity);
                        }
                    }
                    if (file.ToLower().EndsWith("csv"))
                    {
                        // The CSV reader yields a list per file, and a null or empty list adds
                        // nothing.
                        List<ContactEntity> contactEntities = TransferUI.Utilities.ContactReader.ReadCsvContactFile(file);
                        if (contactEntities != null && contactEntities.Count > 0)
                        {
                            contactEntityList.AddRange(contactEntities);
                        }
                    }
                }
                // The insert window opens only when at least one contact was read. InsertContact
                // gives the list to the window as its parameter object.
                if (contactEntityList.Count > 0)
                {
                    this.InsertContact(contactEntityList);
                }
            }
        }

        /// <summary>
        /// Modify Contact
        /// </summary>
        public void ModifyContact()
        {
            // Does nothing when no row is selected. Otherwise OnModifyDataEvent saves the selected
            // row to the device.
            if (this.SelectedContact != null)
            {
                _loadWin = new LoadingWindow(TipsType.Modify);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                _loadWin.Owner = (System.Windows.Window)MainViewManager.getInstence().MainWindowObject;
                _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnModifyDataEvent);
                _loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// OnModifyDataEvent
        /// </summary>
        private void OnModifyDataEvent()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                // The old entity is found by the selected row's Key and removed, and a new entity
                // built from the edited row is appended. The edited contact therefore moves to the
                // end of AllContacts, while its row keeps its place in Contacts.
                ContactEntity oldContact = AllContacts.Find(p => p.Key == this.SelectedContact.Key);
                AllContacts.Remove(oldContact);
                ContactEntity modifyContact = this.SelectedContact.CreateContactEntity(true);
                AllContacts.Add(modifyContact);
                List<ContactEntity> modifyContacts = new List<ContactEntity>();
                modifyContacts.Add(modifyContact);
                // The service is sent a one-item list, so only this contact is written to the
                // device.
                this._serviceContact.ModifyContacts(modifyContacts);

                if (_loadWin != null)
                {
                    // The window is closed on the UI thread because it is a WPF window owned by
                    // that thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _loadWin.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnModifyDataEvent);
                        _loadWin.Close();
                        _loadWin = null;
                    }));
                }
                // IsHasData is set straight from the worker thread here, while the window close
                // went through the dispatcher.
                if (this.Contacts.Count == 0)
                {
                    this.IsHasData = Visibility.Visible;
                }
                else
                {
                    this.IsHasData = Visibility.Collapsed;
                }
            }));
            t.Name = "modify_thread";
            t.Start();
        }

        /// <summary>
        /// Insert Contact
        /// </summary>
        /// <param name="obj">object</param>
        public void InsertContact(object obj)
        {
            // Without a contact service there is nothing to insert into, so no window opens.
            if (this._serviceContact == null)
            {
                return;
            }
            this._loadWin = new LoadingWindow(TipsType.Insert);
            this._loadWin.Tag = this._ipod.DeviceInfo.SerialNumber;
            _loadWin.Owner = (System.Windows.Window)MainViewManager.getInstence().MainWindowObject;
            // A null argument leaves ParamaterObj unset. OnInsertDataEvent then receives whatever
            // the window passes.
            if (obj != null)
            {
                this._loadWin.ParamaterObj = obj;
            }
            this._loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            // Uses the parameterised event, unlike the other operations, so the contact list
            // reaches OnInsertDataEvent.
            this._loadWin.LoadDataWithParamEvent += new LoadingWindow.LoadDataWithParameterHandler(OnInsertDataEvent);
            this._loadWin.ShowDialog();
        }


        /// <summary>
        /// OnInsertDataEvent
        /// </summary>
        /// <param name="obj">object</param>
        private void OnInsertDataEvent(object obj)
        {
            // The as cast turns anything that is not a List<ContactEntity> into null. In that case
            // the worker skips the insert but still closes the window and updates the empty flag.
            List<ContactEntity> insertContacts = obj as List<ContactEntity>;
            Thread t = new Thread(new ThreadStart(() =>
            {
                List<ContactEntity> contacts = new List<ContactEntity>();
                if (insertContacts != null)
                {
                    // The service returns a list of entities. Those returned entities, not the
                    // inputs, are what AllContacts and the new rows receive.
                    contacts = this._serviceContact.InsertContacts(insertContacts);
                    if (contacts.Count > 0)
                    {
                        if (this.AllContacts == null)
                        {
                            this.AllContacts = new List<ContactEntity>();
                        }
                        this.AllContacts.AddRange(contacts);
                        // The new rows are appended at the end of Contacts with no re-sort, and
                        // they are added on the UI thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (ContactEntity contact in contacts)
                            {
                                this.Contacts.Add(new ContactItemViewModel(contact));
                            }
                        }));
                    }
                }
                if (this._loadWin != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this._loadWin.LoadDataWithParamEvent -= new LoadingWindow.LoadDataWithParameterHandler(this.OnInsertDataEvent);
                        this._loadWin.Close();
                        this._loadWin = null;

                        // The counts are updated in the same dispatcher call that closes the
                        // window, so they are refreshed only when _loadWin is still set.
                        this.StatisticalContact();
                    }));
                }
                if (this.Contacts.Count == 0)
                {
                    this.IsHasData = Visibility.Visible;
                }
                else
                {
                    this.IsHasData = Visibility.Collapsed;
                }
            }));
            t.Name = "Insert_thread";
            t.Start();
        }


        /// <summary>
        /// export To Other Device Method
        /// </summary>
        private void ExportToOtherDeviceMethod()
        {
            // With no device there is nothing to export from, so the method returns without
            // opening a window.
            if (this._ipod == null)
            {
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + " to Device 1--------------");

            // TransferHelper gets this view model and its device. The log lines before and after
            // this call mark its start and end.
            TransferHelper.OpenToDeviceWindow(this, this._ipod);

            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + " to Device 2--------------");
        }

        /// <summary>
        /// export To Device Contacts
        /// </summary>
        /// <param name="contacts">ContactEntity List</param>
        public void toDeviceContacts(List<ContactEntity> contacts)
        {
            // Inserts the given contacts into this view model's device. The service's concrete
            // object is fetched so that its AddContactEvent can be passed on as this view model's
            // AddContactEvent during the insert. If the object is another type, nothing is
            // inserted, and neither AllContacts nor the rows are updated here.
            object obj = this._serviceContact.getContactObject();
            if (obj is CalrivioPodLib.Parsers.Information.Service.Service_Contact)
            {
                CalrivioPodLib.Parsers.Information.Service.Service_Contact service = obj as CalrivioPodLib.Parsers.Information.Service.Service_Contact;
                service.AddContactEvent += new CalrivioPodLib.Parsers.Information.Service.Service_Contact.AddContactHandler(this.serviceContact_AddContactEvent);
                this._serviceContact.InsertContacts(contacts);
                // The handler is detached right after the insert. If InsertContacts throws, this
                // line does not run and the handler stays attached.
                service.AddContactEvent -= new CalrivioPodLib.Parsers.Information.Service.Service_Contact.AddContactHandler(this.serviceContact_AddContactEvent);
            }
        }

        /// <summary>
        /// serviceContact_AddContactEvent
        /// </summary>
        /// <param name="contactName">string</param>
        private void serviceContact_AddContactEvent(string contactName)
        {
            // Passes each contact name from the service to this view model's own subscribers, if
            // there are any.
            if (this.AddContactEvent != null)
            {
                this.AddContactEvent(contactName);
            }
        }

        /// <summary>
        /// Delete Contact Items
        /// </summary>
        private void DeleteContactItems()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("begin delete selected contact!");
            // Builds entities from the selected rows, so an empty result shows the no-selection
            // message and no dialog.
            List<ContactEntity> selectedContacts = this.GetSelectedItems();
            if (selectedContacts != null && selectedContacts.Count > 0)
            {
                string content = "";
                // A single contact and several contacts use different confirmation resource keys.
                if (selectedContacts.Count == 1)
                {
                    content = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    content = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }

                // Answering No ends the method with nothing deleted.
                if (ToolsHelperView.OpenConfirmWindow(content, ButtonType.YesNO))
                {
                    _loadWin = new LoadingWindow(TipsType.Delete);
                    _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                    _loadWin.Owner = (System.Windows.Window)MainViewManager.getInstence().MainWindowObject;
                    _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
                    _loadWin.ShowDialog();
                }
            }
            else
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }

        /// <summary>
        /// On Delete Data Event
        /// </summary>
        private void OnDeleteDataEvent()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                // The selection is read again on the worker thread instead of reusing the list
                // from DeleteContactItems.
                List<ContactEntity> selectedContacts = this.GetSelectedItems();
                // The device is updated first, then AllContacts, then the rows.
                this._serviceContact.DeleteContacts(selectedContacts);
                foreach (ContactEntity contact in selectedContacts)
                {
                    this.AllContacts.Remove(contact);
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (ContactEntity item in selectedContacts)
                    {
                        // Rows are matched by Key against a ToList snapshot, so removing items
                        // does not disturb the search. If no row matches, Remove gets null,
                        // returns false, and nothing changes.
                        Contacts.Remove(this.Contacts.ToList().Find(p => p.Key == item.Key));
                    }
                }));
                // The synchronous Invoke above has finished by now, so Contacts no longer holds
                // the deleted rows. Selecting the first remaining row keeps delete and export
                // enabled.
                if (this.Contacts != null)
                {
                    if (this.Contacts.Count == 0)
                    {
                        this.IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        this.Contacts.First().IsSelected = true;
                        this.IsHasData = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.IsHasData = Visibility.Visible;
                }

                // Unlike the other paths, the counts are updated here from the worker thread, not
                // through the dispatcher.
                this.StatisticalContact();
                if (this._loadWin != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The handler is detached and the window closed on the UI thread, and then
                        // the shared _loadWin is cleared.
                        this._loadWin.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
                        this._loadWin.Close();
                        this._loadWin = null;
                    }));
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("end delete selected contact!");
            }));
            t.Name = "Delete_thread";
            t.Start();
        }


        /// <summary>
        /// Back To Device Manage View Method
        /// </summary>
        private void BackToDeviceManageViewMethod()
        {
            // Raised only when something is subscribed; otherwise the command does nothing.
            if (this.BackToManagementEvent != null)
            {
                this.BackToManagementEvent();
            }
        }


        /// <summary>
        /// LeafContent Menu Item Switch Method
        /// </summary>
        /// <param name="para">IsCommand</param>
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (this.LeafContentSwitchMenuVisibilityEvent != null)
            {
                // The comparison is exact and case-sensitive, so "True" results in false.
                if (para == "true")
                {
                    this.LeafContentSwitchMenuVisibilityEvent(true);
                }
                else
                {
                    this.LeafContentSwitchMenuVisibilityEvent(false);
                }
            }
        }

        /// <summary>
        /// Create Add ContactItemViewModel
        /// </summary>
        /// <returns>ContactItemViewModel</returns>
        public ContactItemViewModel CreateAddContactItemViewModel()
        {
            // The new row is not added to Contacts and has no entity behind it.
            return new ContactItemViewModel();
        }

        #region isContact iCloud

        /// <summary>
        /// Is Contact Icloud Open
        /// </summary>
        /// <returns>Boolean</returns>
        private Boolean IsContactIcloudOpen()
        {
            // Asks the service every time it is called. Only the callers keep a copy, in
            // _isOpenCloud.
            return this._serviceContact.CheckIsIcloudOpen();
        }
        #endregion

        #region helper method

        /// <summary>
        /// Get Selected Single Items
        /// </summary>
        /// <returns>ContactEntity List</returns>
        public List<ContactEntity> GetSelectedItems()
        {
            // Never returns null; no selection gives an empty list. Each selected row becomes an
            // entity through CreateContactEntity(true), in row order.
            List<ContactEntity> selectedItems = new List<ContactEntity>();
            if (this.Contacts != null && this.Contacts.Count > 0)
            {
                foreach (ContactItemViewModel contact in this.Contacts)
                {
                    if (contact.IsSelected)
                    {
                        selectedItems.Add(contact.CreateContactEntity(true));
                    }
                }
            }
            return selectedItems;
        }

        /// <summary>
        /// Get All Items
        /// </summary>
        /// <returns>ContactItemViewModel List</returns>
        public List<ContactItemViewModel> GetAllItems()
        {
            // Returns null when there are no rows, unlike GetSelectedItems. GetExportCount turns
            // that null into 0.
            if (this.Contacts != null && this.Contacts.Count > 0)
            {
                List<ContactItemViewModel> selectedItems = new List<ContactItemViewModel>();
                foreach (ContactItemViewModel contact in this.Contacts)
                {
                    selectedItems.Add(contact);
                }
                return selectedItems;
            }
            return null;
        }


        /// <summary>
        /// Statistical Contacts
        /// </summary>
        private void StatisticalContact()
        {
            // Counts the visible rows, so after a search this is the filtered count, not the size
            // of AllContacts. For example, 120 contacts with 3 search matches reports 3 to
            // StatisticalDatas, with 0 as the second figure, and to CountNumber.
            int videoCountNum = this.Contacts.Count;
            this.StatisticalDatas(videoCountNum, 0);
            if (this.Contacts == null || this.Contacts.Count == 0)
            {
                this.menuItemModel.CountNumber = 0;
                return;
            }
            else
            {
                this.menuItemModel.CountNumber = this.Contacts.Count;
            }
        }

        /// <summary>
        /// Can Export to Device
        /// </summary>
        /// <returns>Boolean</returns>
        private Boolean CanExportToDevice()
        {
            Boolean _hasSelected = false;
            // Returns as soon as it finds the first selected row.
            foreach (ContactItemViewModel item in this.Contacts)
            {
                if (item.IsSelected)
                {
                    _hasSelected = true;
                    break;
                }
            }
            if (_hasSelected)
            {
                // For example, with a row selected and two devices connected, the result is true.
                // With only this device connected, it is false.
                CalrivioPodLib.CPod.CIPodManager manager = CalrivioPodLib.CPod.CIPodManager.getInstence();
                if (manager.GetAllCIPod() != null)
                {
                    List<IPod> pods = manager.GetAllCIPod();
                    if (pods != null && pods.Count > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Has Selected Item
        /// </summary>
        /// <returns>Boolean</returns>
        public Boolean HasSelectedItem()
        {
            // Stops at the first selected row. An empty list returns false.
            foreach (ContactItemViewModel item in this.Contacts)
            {
                if (item.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion


        #endregion


        public override void LoadViewModelData()
        {
            // When cloud contacts are on, the cloud window is shown through the dispatcher from a
            // short-lived thread, so this method returns without waiting. With cloud off, it does
            // nothing.
            if (this.IsContactIcloudOpen())
            {
                Thread t = new Thread(new ThreadStart(() =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ToolsHelperView.OpeniCloudWindow();
                    }));
                }));
                t.Start();
            }
        }


        public override int GetExportCount()
        {
            // Counts every row, not only the selected ones, and returns 0 when there are none.
            List<ContactItemViewModel> items = this.GetAllItems();
            if (items != null)
            {
                return items.Count;
            }
            return 0;
        }


        public override void ExportAllToPc()
        {
            // Hands off to ExportAll, which writes every row without opening the transfer window.
            this.ExportAll();
        }

        public override void ExportAllToItunes()
        {
        }


        #region search


        public override void SearchData(string searchString)
        {
            // The string is stored exactly as given. OnSerarchContact reads it from this property
            // on its worker thread.
            this.SearchString = searchString;

            // CheckIsSearch skips the window when the list would not change.
            if (this.CheckIsSearch())
            {
                // Uses the Delete window type, but its text is replaced with the MSG_Id_3
                // resource.
                _loadWin = new LoadingWindow(TipsType.Delete);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                string content = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadWin.SetLoadingTips(content);
                _loadWin.Owner = (System.Windows.Window)MainViewManager.getInstence().MainWindowObject;
                _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(this.OnSerarchContact);
                _loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// CheckIsSearch
        /// </summary>
        /// <returns>Boolean</returns>
        private Boolean CheckIsSearch()
        {
            // Worked cases: an empty search showing 50 of 200 contacts gives true, so the full
            // list is restored. An empty search showing 200 of 200 gives false. Any non-empty
            // search with contacts present gives true, and with no contacts it gives false.
            Boolean _isSearch = false;
            int totalCount = this.AllContacts == null ? 0 : this.AllContacts.Count;
            if (string.IsNullOrEmpty(this.SearchString))
            {
                if (this.Contacts.Count != totalCount)
                {
                    _isSearch = true;
                }
                else
                {
                    _isSearch = false;
                }
            }
            else
            {
                if (this.AllContacts == null || this.AllContacts.Count == 0)
                {
                    _isSearch = false;
                }
                else
                {
                    _isSearch = true;
                }
            }

            return _isSearch;
        }

        /// <summary>
        /// On Search Contact
        /// </summary>
        private void OnSerarchContact()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                // The rows are cleared synchronously, so the old list is gone before the refill is
                // queued.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.Contacts.Clear();
                }));

                if (string.IsNullOrEmpty(this.SearchString))
                {
                    if (this.AllContacts != null && this.AllContacts.Count > 0)
                    {
                        Dispatcher dispatch = Application.Current.Dispatcher;
                        // The full list is restored asynchronously. If a ListView is attached, its
                        // first row is selected.
                        dispatch.BeginInvoke(new Action(() =>
                        {
                            foreach (ContactEntity contact in this.AllContacts)
                            {
                                this.Contacts.Add(new ContactItemViewModel(contact));
                            }
                            if (this.Contacts.Count > 0 && this.dataView != null)
                            {
                                this.dataView.SelectedIndex = 0;
                            }
                        }));
                    }
                }
                else
                {
                    // Keeps contacts whose lowercased first, middle, last or company name contains
                    // the lowercased SearchString, so "ann" and "Ann" both find "Anna". A missing
                    // name counts as empty.
                    string searchKey = SearchString.ToLower();
                    List<ContactEntity> screenedContacts = AllContacts.FindAll(p => (p.FirstName ?? "").ToLower().Contains(searchKey) || (p.MiddleName ?? "").ToLower().Contains(searchKey) || (p.LastName ?? "").ToLower().Contains(searchKey) || (p.CompanyName ?? "").ToLower().Contains(searchKey));
                    // FindAll never returns null, so in practice only the count test matters.
                    if (screenedContacts != null && screenedContacts.Count > 0)
                    {
                        Dispatcher dispatch = Application.Current.Dispatcher;
                        dispatch.BeginInvoke(new Action(() =>
                        {
                            foreach (ContactEntity contact in screenedContacts)
                            {
                                this.Contacts.Add(new ContactItemViewModel(contact));
                            }
                            if (this.Contacts.Count > 0 && this.dataView != null)
                            {
                                this.dataView.SelectedIndex = 0;
                            }
                            if (this.Contacts.Count == 0)
                            {
                                this.IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                this.IsHasData = Visibility.Collapsed;
                            }
                        }));
                    }
                    else if (this.Contacts.Count == 0)
                    {
                        this.IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        this.IsHasData = Visibility.Collapsed;
                    }
                }

                // The counts are updated and the window closed together on the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.StatisticalContact();
                    if (this._loadWin != null)
                    {
                        this._loadWin.Close();
                    }
                }));
            }));
            t.Start();
        }

        #endregion


        #region for single backup

        /// <summary>
        /// Collect ContactDatas
        /// </summary>
        /// <param name="targetContact">ContactEntity List</param>
        /// <returns>ContactEntity List</returns>
        public List<ContactEntity> CollectContactDatas(List<ContactEntity> targetContact)
        {
            // With no target list, returns a copy of all of AllContacts. Otherwise it keeps each
            // contact whose exact, case-sensitive first and last name pair matches no target
            // entry. For example, a target holding Ann Lee keeps Ann Lee-Park but drops Ann Lee.
            List<ContactEntity> existContact = new List<ContactEntity>();
            if (targetContact == null || targetContact.Count == 0)
            {
                foreach (ContactEntity contact in this.AllContacts)
                {
                    existContact.Add(contact);
                }
            }
            else
            {
                foreach (ContactEntity contactItem in AllContacts)
                {
                    List<ContactEntity> contacts = targetContact.FindAll(c => c.FirstName == contactItem.FirstName && c.LastName == contactItem.LastName);
                    if (contacts == null || contacts.Count <= 0)
                    {
                        existContact.Add(contactItem);
                    }
                }
            }
            return existContact;
        }

        /// <summary>
        /// Collect Select ContactDatas
        /// </summary>
        /// <param name="targetContact">ContactEntity List</param>
        /// <returns>ContactEntity List</returns>
        public List<ContactEntity> CollectSelectContactDatas(List<ContactEntity> targetContact)
        {
            // Returns null when nothing is selected, while CollectContactDatas returns an empty
            // list. The same name matching is applied, but only to the selected rows.
            List<ContactEntity> existContact = new List<ContactEntity>();
            List<ContactEntity> selectedContacts = this.GetSelectedItems();
            if (selectedContacts == null || selectedContacts.Count == 0)
            {
                return null;
            }
            if (targetContact == null || targetContact.Count == 0)
            {
                foreach (ContactEntity contact in selectedContacts)
                {
                    existContact.Add(contact);
                }
            }
            else
            {
                foreach (ContactEntity contactItem in selectedContacts)
                {
                    List<ContactEntity> contacts = targetContact.FindAll(c => c.FirstName == contactItem.FirstName && c.LastName == contactItem.LastName);
                    if (contacts == null || contacts.Count <= 0)
                    {
                        existContact.Add(contactItem);
                    }
                }
            }
            return existContact;
        }
        #endregion

  
    }
}
