/*
 * Drives one entry of the left-hand menu, for either a connected device's category or the iTunes
 * library, and turns its buttons into transfer jobs. CreateCommands picks the buttons from the
 * category and the edition flags. Each action then finds the category's content view model through
 * the shared DeviceViewModel dictionary, gathers the selected items, runs the edition checks,
 * builds a progress or procedure object and shows it in a modal window owned by the main window.
 * Trial gating has two paths: CheckOpenInformationWindow shows a limit window and reports whether
 * the transfer count is used up, while CheckSoftwareIsSqliteFree and OpenButtonInformationWindow
 * read per-feature use counts kept in plist files. RecordUseNumber and RecordiTunesUseNumber raise
 * those counts after a feature runs, and they share the datadict field with CheckSplitProIsUse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Transfer;
using CalrivioPodLib.Transfer.MediaOperate;
using iTunesAnalyze.Entity;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using TransferUI.Model.Entity;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.ViewModel.ShareViewModel;
using TransferUI.ViewModel.WizardViewModel;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.DCIMPhoto;
using System.IO;
using TransferUI.ViewModel.PurchasedModel;
using System.Threading;
using CalrivioPodLib.Transfer.Entity;
using CalrivioPodLib.Transfer.AppOperate;
using CalrivioPodLib.ConfigerPlists;
using iTunesAnalyze.iTunesLibCom;
using CalrivioPodLib.Parsers.Recordings;
using iTunesAnalyze.Utility;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using AbstractProgress = CalrivioPodLib.Transfer.MediaTrans.AbstractProgress;
using Track = CalrivioPodLib.Parsers.iTunesDB.Track;
using SysLog = ToolsHelper.SysLog;
using RegisterInfo = ToolsHelper.RegisterInfo;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// Each instance wraps one MainMenuEntity and is located by two keys. IdentifyKey names the
    /// device, and MenuTitle (the ResKeyName enum name) names the content view model registered for
    /// it in DeviceViewModel.DictionaryDeviceControl. Every action method resolves its target
    /// through these two keys, so changing either one makes the buttons act on a different device
    /// or list.
    /// </summary>
    public class LeftMenuDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Public so that other instances can read it; ToDevice reads the Distinguishedkind of the
        /// selected iTunes-library menu entry through this field. Almost every bindable property
        /// below reads and writes straight through to this entity, so the entity is the single
        /// store of menu state.
        /// </summary>
        public readonly MainMenuEntity _menuItem;
        private ObservableCollection<CommandViewModel> _commands;
        /// <summary>
        /// Taken from the DeviceViewModel singleton when the instance is created. Every
        /// Get...ViewModel lookup except the iTunes one goes through its DictionaryDeviceControl
        /// map.
        /// </summary>
        private DeviceViewModel _devicesViewModel = DeviceViewModel.getInstence();
        /// <summary>
        /// Holds the last plist dictionary read from a use-count file. CheckSplitProIsUse and
        /// CommandRecordMethod both assign it, so its content depends on which of them ran last and
        /// which file it came from.
        /// </summary>
        private Dictionary<string, object> datadict;
        /// <summary>
        /// Kept here rather than in the entity, unlike the other properties, and empty until
        /// something sets MenuDisplayTitle.
        /// </summary>
        private string _menuDisplayTitle = "";
        /// <summary>
        /// Only stores the entity. The command list is not built until Commands is first read.
        /// </summary>
        public LeftMenuDetailViewModel(MainMenuEntity MenuItem)
        {
            _menuItem = MenuItem;
        }

        public DeviceViewModel DevicesViewModel
        {
            get { return _devicesViewModel; }
            set { _devicesViewModel = value; }
        }

        public string IdentifyKey
        {
            get { return _menuItem.IdentifyKey; }
            set
            {
                _menuItem.IdentifyKey = value;
                OnPropertyChanged("IdentifyKey");
            }
        }
        public string MenuIcon
        {
            get { return _menuItem.MenuIcon; }
            set
            {
                _menuItem.MenuIcon = value;
                OnPropertyChanged("MenuIcon");
            }
        }
        /// <summary>
        /// Returns the enum name, for example "Category_Music", not a localized caption. This
        /// string is the key used to find the category's view model in each device's dictionary,
        /// and ImporterPart uses the same key on the destination device.
        /// </summary>
        public string MenuTitle
        {
            get { return _menuItem.ResKeyName.ToString(); }
        }

        /// <summary>
        /// Display text for the view. Setting it raises the MenuDisplayTitle notification, while
        /// MenuTitle stays the enum-derived lookup key.
        /// </summary>
        public string MenuDisplayTitle
        {
            get { return _menuDisplayTitle; }
            set
            {
                _menuDisplayTitle = value;
                OnPropertyChanged("MenuDisplayTitle");
            }
        }

        /// <summary>
        /// Changing the key after Commands was first read does not rebuild the buttons, because the
        /// command list is cached.
        /// </summary>
        public LeftTreeNodesEnum MenuResKey
        {
            get { return _menuItem.ResKeyName; }
            set
            {
                _menuItem.ResKeyName = value;
                OnPropertyChanged("MenuResKey");
            }
        }
        /// <summary>
        /// FilesCount is held as a string on the entity, so the count text is whatever the caller
        /// formatted.
        /// </summary>
        public string ContentCount
        {
            get { return _menuItem.FilesCount; }
            set
            {
                _menuItem.FilesCount = value;
                OnPropertyChanged("ContentCount");
            }
        }
        public bool IsSelected
        {
            get { return _menuItem.SelectMenu; }
            set
            {
                _menuItem.SelectMenu = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public Visibility VisibilityContentCount
        {
            get { return _menuItem.VisibilityFileCount; }
            set
            {
                _menuItem.VisibilityFileCount = value;
                OnPropertyChanged("VisibilityContentCount");
            }
        }
        public bool IsCalculateFileCount
        {
            get { return _menuItem.IsCalculate; }
            set
            {
                _menuItem.IsCalculate = value;
                OnPropertyChanged("IsCalculateFileCount");
            }
        }

        /// <summary>
        /// Built on first access and then cached. The edition flags read by CreateCommands are
        /// therefore fixed at that moment, and a later registration change does not alter the
        /// buttons of an existing instance.
        /// </summary>
        public ObservableCollection<CommandViewModel> Commands
        {
            get
            {
                if (_commands == null)
                {
                    List<CommandViewModel> cmds = CreateCommands();
                    _commands = new ObservableCollection<CommandViewModel>(cmds);
                }
                return _commands;
            }
        }

        private ICommand _dropCommand;
        /// <summary>
        /// Created on first get and bound to OnDrop. The setter lets a view replace the handler and
        /// raises a change notification.
        /// </summary>
        public ICommand DropCommand
        {
            get
            {
                if (_dropCommand == null)
                {
                    _dropCommand = new RelayCommand(OnDrop);
                }

                return _dropCommand;
            }
            set
            {
                _dropCommand = value;
                OnPropertyChanged("DropCommand");
            }
        }

        /// <summary>
        /// 创建功能菜单按钮集合
        /// </summary>
        /// <returns>功能按钮集合</returns>
        private List<CommandViewModel> CreateCommands()
        {
            // IsNeedRegister splits every category into two button sets. When it is true, the
            // wizard, add, delete, toitunes and topc buttons and a device-copy button appear; when
            // it is false, the plain import, export and delete keys are used. Example:
            // Category_Music with IsNeedRegister true yields wizard, reload, add, delete,
            // toitunes, topc and one device-copy key, seven buttons in all; with it false it
            // yields reload, import, export and delete, four buttons. The first CommandViewModel
            // argument is always empty; the second string is the key that tells the buttons apart.
            RegisterInfo.SoftwareInfo sInfo = SoftwareInfo.getInstence();
            List<CommandViewModel> _commandsListView = new List<CommandViewModel>();

            // Categories not named in any case, such as Category_AllMedia, fall through with an
            // empty list, so their menu shows no buttons.
            switch (MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Summary:
                    if (sInfo.IsNeedRegister)
                    {
                        // The device categories always open the wizard with the Devices source.
                        // The iTunes-library categories further down open OpeniTunesWizard with
                        // the iTunes source instead.
                        _commandsListView.Add(new CommandViewModel("", "wizard", new RelayCommand((param) => OpenWizard(iWizardOpenSource.Devices))));
                    }
                    // Reload is the only button that every category gets in both editions.
                    _commandsListView.Add(new CommandViewModel("", "reload", new RelayCommand((param) => Reload())));
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "add", new RelayCommand((param) => Import())));
                    }
                    break;
                case LeftTreeNodesEnum.Category_Playlist:
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "wizard", new RelayCommand((param) => OpenWizard(iWizardOpenSource.Devices))));
                    }
                    _commandsListView.Add(new CommandViewModel("", "reload", new RelayCommand((param) => Reload())));
                    // Playlists get both add and delete in this set. Import and Delete later
                    // refuse smart and purchased playlists, so the buttons appear even when the
                    // chosen playlist cannot take them.
                    if (sInfo.IsNeedRegister)
                    {
                        // Add  import pc image and import media
                        _commandsListView.Add(new CommandViewModel("", "add", new RelayCommand((param) => Import())));
                        _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));
                        _commandsListView.Add(new CommandViewModel("", "toitunes", new RelayCommand((param) => ImportToiTunes())));
                        _commandsListView.Add(new CommandViewModel("", "topc", new RelayCommand((param) => Export())));
                        // The two keys differ only in the button identity; both call the same
                        // ToDevice method. The AppName comparison picks "topod" for one
                        // application name and "toDevice" for every other.
                        if (sInfo.ProgramBaseInfo.AppName == AppNameEnum.calrivio_phone_manager)
                        {
                            _commandsListView.Add(new CommandViewModel("", "topod", new RelayCommand((param) => ToDevice())));
                        }
                        else
                        {
                            _commandsListView.Add(new CommandViewModel("", "toDevice", new RelayCommand((param) => ToDevice())));
                        }
                    }
                    else
                    {
                        _commandsListView.Add(new CommandViewModel("", "import", new RelayCommand((param) => Import())));
                        _commandsListView.Add(new CommandViewModel("", "export", new RelayCommand((param) => Export())));

                        // add delete button
                        _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));
                    }
                    break;
                // These nine categories share one button layout. Import, Export, Delete and
                // ToDevice split them further, and iBooks has its own importer and exporter.
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_iBooks:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "wizard", new RelayCommand((param) => OpenWizard(iWizardOpenSource.Devices))));
                    }
                    _commandsListView.Add(new CommandViewModel("", "reload", new RelayCommand((param) => Reload())));
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "add", new RelayCommand((param) => Import())));
                        _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));

                        _commandsListView.Add(new CommandViewModel("", "toitunes", new RelayCommand((param) => ImportToiTunes())));
                        _commandsListView.Add(new CommandViewModel("", "topc", new RelayCommand((param) => Export())));

                        if (sInfo.ProgramBaseInfo.AppName == AppNameEnum.calrivio_phone_manager)
                        {
                            _commandsListView.Add(new CommandViewModel("", "topod", new RelayCommand((param) => ToDevice())));
                        }
                        else
                        {
                            _commandsListView.Add(new CommandViewModel("", "toDevice", new RelayCommand((param) => ToDevice())));
                        }
                    }
                    else
                    {
                        _commandsListView.Add(new CommandViewModel("", "import", new RelayCommand((param) => Import())));
                        _commandsListView.Add(new CommandViewModel("", "export", new RelayCommand((param) => Export())));
                        
                            // add delete button
                            _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));
                    }

                    break;
                case LeftTreeNodesEnum.Category_Photos:
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "wizard", new RelayCommand((param) => OpenWizard(iWizardOpenSource.Devices))));
                    }
                    _commandsListView.Add(new CommandViewModel("", "reload", new RelayCommand((param) => Reload())));
                    // Photos have no add or delete button in either edition. Export to PC and copy
                    // to iTunes are their only transfers.
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "topc", new RelayCommand((param) => Export())));
                    }
                    else
                    {
                        _commandsListView.Add(new CommandViewModel("", "export", new RelayCommand((param) => Export())));
                    }

                    // Added in both editions, unlike the other categories, where toitunes needs
                    // IsNeedRegister. ImportToiTunes sends only selected photos whose PhotoType is
                    // MOV.
                    _commandsListView.Add(new CommandViewModel("", "toitunes", new RelayCommand((param) => ImportToiTunes())));

                    break;
                // Voice memos can be reloaded, exported and deleted, but not imported or copied to
                // another device.
                case LeftTreeNodesEnum.Category_VoiceMemos:
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "wizard", new RelayCommand((param) => OpenWizard(iWizardOpenSource.Devices))));
                    }
                    _commandsListView.Add(new CommandViewModel("", "reload", new RelayCommand((param) => Reload())));
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));
                        _commandsListView.Add(new CommandViewModel("", "topc", new RelayCommand((param) => Export())));
                    }
                    else
                    {
                        _commandsListView.Add(new CommandViewModel("", "export", new RelayCommand((param) => Export())));

                        // add delete button
                        _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));
                    }
                    break;
                // Applications get the full button set like media. Import, Export and Delete send
                // them through the AppOperate progress classes instead of the media ones.
                case LeftTreeNodesEnum.Category_Applications:
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "wizard", new RelayCommand((param) => OpenWizard(iWizardOpenSource.Devices))));
                    }
                    _commandsListView.Add(new CommandViewModel("", "reload", new RelayCommand((param) => Reload())));
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "add", new RelayCommand((param) => Import())));
                        _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));
                        _commandsListView.Add(new CommandViewModel("", "toitunes", new RelayCommand((param) => ImportToiTunes())));
                        _commandsListView.Add(new CommandViewModel("", "topc", new RelayCommand((param) => Export())));
                        if (sInfo.ProgramBaseInfo.AppName == AppNameEnum.calrivio_phone_manager)
                        {
                            _commandsListView.Add(new CommandViewModel("", "topod", new RelayCommand((param) => ToDevice())));
                        }
                        else
                        {
                            _commandsListView.Add(new CommandViewModel("", "toDevice", new RelayCommand((param) => ToDevice())));
                        }
                    }
                    else
                    {
                        _commandsListView.Add(new CommandViewModel("", "import", new RelayCommand((param) => Import())));
                        _commandsListView.Add(new CommandViewModel("", "export", new RelayCommand((param) => Export())));
                        _commandsListView.Add(new CommandViewModel("", "delete", new RelayCommand((param) => Delete())));
                    }
                    break;
                // iTunes-library entries have no device to import into or delete from, so only
                // reload, export and copy-to-device appear. Here the copy button is present in
                // both editions.
                case LeftTreeNodesEnum.Category_iTunesAllLib:
                case LeftTreeNodesEnum.Category_iTunesLib:
                case LeftTreeNodesEnum.Category_iTunesLibPlayList:
                    if (sInfo.IsNeedRegister)
                    {
                        // Uses the iTunes source, and its trial check reads the shared iTunes
                        // use-count file instead of a per-device file.
                        _commandsListView.Add(new CommandViewModel("", "wizard", new RelayCommand((param) => OpeniTunesWizard(iWizardOpenSource.iTunes))));
                    }
                    _commandsListView.Add(new CommandViewModel("", "reload", new RelayCommand((param) => Reload())));
                    if (sInfo.IsNeedRegister)
                    {
                        _commandsListView.Add(new CommandViewModel("", "topc", new RelayCommand((param) => Export())));
                    }
                    else
                    {
                        _commandsListView.Add(new CommandViewModel("", "export", new RelayCommand((param) => Export())));
                    }
                    if (sInfo.ProgramBaseInfo.AppName == AppNameEnum.calrivio_phone_manager)
                    {
                        _commandsListView.Add(new CommandViewModel("", "topod", new RelayCommand((param) => ToDevice())));
                    }
                    else
                    {
                        _commandsListView.Add(new CommandViewModel("", "toDevice", new RelayCommand((param) => ToDevice())));
                    }
                   
                    break;
            }
            return _commandsListView;
        }

        /// <summary>
        /// 打开向导窗口
        /// </summary>
        private void OpenWizard(iWizardOpenSource iWizardOpen)
        {
            // isOpenWizard starts true, so any edition other than an unregistered split-pro free
            // build opens the wizard with no prompt. For that build, if the feature was already
            // used (IsUseNum above zero in this device's file), the buy-now window is shown and
            // the wizard stays closed. Otherwise the try-this-feature window decides through its
            // IsExecute result.
            bool isOpenWizard = true;
            RegisterInfo.SoftwareInfo sInfo = SoftwareInfo.getInstence();
            if (sInfo.IsProSplitFree && (!sInfo.IsRegister))
            {
                if (CheckSplitProIsUse(UseTypeEnum.iWizard,false))
                {
                    OpenButtonInformationWindow(UseTypeEnum.iWizard, true);
                    isOpenWizard = false;
                }
                else
                {
                    isOpenWizard = OpenButtonInformationWindow(UseTypeEnum.iWizard, false);
                }
            }
            if ( isOpenWizard )
            {
                // Set wizard state
                TransferUI.Utilities.WinzardStepManager winzardManager = TransferUI.Utilities.WinzardStepManager.getInstence();
                // Stored on the WinzardStepManager singleton before the window and its view model
                // are created, so that shared state holds this menu's device key when the wizard
                // starts.
                winzardManager.DeviceIdentity = this.IdentifyKey;

                WizardWindow _wizardWindow = new WizardWindow();
                // The view model receives the window itself and the open source. The window's
                // owner is the main window, so the dialog stays modal over it.
                WizardViewModel.WizardViewModel _wizardWindowViewModel = new WizardViewModel.WizardViewModel(_wizardWindow, iWizardOpen);
                _wizardWindow.DataContext = _wizardWindowViewModel;
                _wizardWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                _wizardWindow.ShowDialog();
                // A use is counted only when the wizard view model reports IsExecutResult, so
                // closing the wizard without running it leaves the trial count unchanged.
                if (_wizardWindowViewModel.IsExecutResult)
                {
                    this.RecordUseNumber(UseTypeEnum.iWizard);
                }
            }
        }

        /// <summary>
        /// Works like OpenWizard for the iTunes library, with three differences. The trial check
        /// reads the shared iTunes count file, the wizard state gets an empty DeviceIdentity
        /// because no device is the source, and the view model is built through the overload that
        /// takes an extra true argument.
        /// </summary>
        private void OpeniTunesWizard(iWizardOpenSource iWizardOpen)
        {
            bool isOpenWizard = true;
            RegisterInfo.SoftwareInfo sInfo = SoftwareInfo.getInstence();
            // Split Pro版采用 试用该功能 试用次数没有使用出现哈拉窗口 购买了则 
            if (sInfo.IsProSplitFree && (!sInfo.IsRegister))
            {
                // With isiTunes true, CheckSplitProIsUse reads the shared iTunes count file rather
                // than a device file.
                if (CheckSplitProIsUse(UseTypeEnum.iWizard,true))
                {
                    OpenButtonInformationWindow(UseTypeEnum.iWizard, true);
                    isOpenWizard = false;
                }
                else
                {
                    isOpenWizard = OpenButtonInformationWindow(UseTypeEnum.iWizard, false);
                }
            }
            if (isOpenWizard)
            {
                // Set wizard state
                TransferUI.Utilities.WinzardStepManager winzardManager = TransferUI.Utilities.WinzardStepManager.getInstence();
                winzardManager.DeviceIdentity = "";

                WizardWindow _wizardWindow = new WizardWindow();
                WizardViewModel.WizardViewModel _wizardWindowViewModel = new WizardViewModel.WizardViewModel(_wizardWindow, true, iWizardOpen);
                _wizardWindow.DataContext = _wizardWindowViewModel;
                _wizardWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                _wizardWindow.ShowDialog();
                if (_wizardWindowViewModel.IsExecutResult)
                {
                    // Counted in the shared iTunes file, so one recorded use applies to the
                    // library on every device.
                    this.RecordiTunesUseNumber(UseTypeEnum.iWizard);
                }
            }
        }

        /// <summary>
        /// 导入拖拽添加的文件
        /// </summary>
        /// <param name="inObject">IDataObject</param>
        private void OnDrop(object inObject)
        {
            // The parameter must be an IDataObject; anything else, including null, returns at
            // once.
            IDataObject idata = inObject as IDataObject;
            if (idata == null)
            {
                return;
            }
            // FileDrop data is a string array of full paths. A drop that carries no files yields
            // null here, and the category switch below is then skipped.
            string[] names = idata.GetData(DataFormats.FileDrop, false) as string[];
            // The worker thread immediately hands the whole body to the application dispatcher
            // through Invoke. The importer objects and modal windows are therefore created on the
            // UI thread, while the drop handler itself returns as soon as Start is called.
            Thread threadImport = new Thread(new ThreadStart(delegate
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Looked up by IdentifyKey from the CIPodManager singleton. A null result
                    // makes the AirSync check below pass.
                    CalrivioPodLib.IPod iPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                    AbstractProgress tmpProgress = null;
                    ProgressView progressView = new ProgressView();
                    ProgressViewModel progressVm = null;
                    // Only the media categories, iBooks and Applications react to a drop; every
                    // other category ignores it.
                    if (names != null && names.Length > 0)
                    {
                        switch (this.MenuResKey)
                        {
                            case LeftTreeNodesEnum.Category_Music:
                            case LeftTreeNodesEnum.Category_Movies:
                            case LeftTreeNodesEnum.Category_TVShow:
                            case LeftTreeNodesEnum.Category_MusicVideo:
                            case LeftTreeNodesEnum.Category_PodCasts:
                            case LeftTreeNodesEnum.Category_iTunesU:
                            case LeftTreeNodesEnum.Category_Audiobook:
                            case LeftTreeNodesEnum.Category_Ringtone:
                                // For an AirSync device the import goes ahead only if
                                // CheckAirSyncProcess returns true. Non-AirSync devices and a null
                                // device skip this check.
                                bool bCheckPodMedia = false;
                                if (iPod != null && iPod.DeviceInfo.IsAirSync)
                                {
                                    bCheckPodMedia = CommonTool.CheckAirSyncProcess();
                                }
                                else
                                {
                                    bCheckPodMedia = true;
                                }
                                if (bCheckPodMedia)
                                {
                                    // Returns true when the edition's import limit has been
                                    // reached, so the import runs only on false. Editions that are
                                    // not gated get false without any window.
                                    if (!this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                                    {
                                        progressView = new ProgressView();
                                        progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                        // Each dropped path becomes a TrackImportEntity with
                                        // IsVideo false and MediaTypeInt 0. The importer receives
                                        // the target category separately, from
                                        // ConvertNodesEnumByName.
                                        List<TrackImportEntity> importTracks = names.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
                                        // The conversion cache folder comes from user settings and
                                        // is trimmed of surrounding whitespace before it reaches
                                        // the importer.
                                        string converCachePath = TransferUI.Properties.Settings.Default.ConvertCachePath.Trim();
                                        if (iPod != null && iPod.DeviceInfo.IsAirSync)
                                        {
                                            // AirSync devices use AirSyncImporter and others use
                                            // FileImporter. Both receive the same tracks, category
                                            // and cache path.
                                            tmpProgress = new AirSyncImporter(this.IdentifyKey, importTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), converCachePath);
                                        }
                                        else
                                        {
                                            tmpProgress = new FileImporter(this.IdentifyKey, importTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), converCachePath);
                                        }
                                        // The progress view model receives this menu's media list
                                        // view model, the Import operating type and the device
                                        // key.
                                        progressVm = new ProgressViewModel(tmpProgress, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, progressView);
                                        progressView.DataContext = progressVm;
                                        progressView.ShowDialog();
                                    }
                                }
                                break;
                            case LeftTreeNodesEnum.Category_iBooks:
                                bool bCheckPodiBooks = false;
                                if (iPod != null && iPod.DeviceInfo.IsAirSync)
                                {
                                    bCheckPodiBooks = CommonTool.CheckAirSyncProcess();
                                }
                                else
                                {
                                    bCheckPodiBooks = true;
                                }

                                if (bCheckPodiBooks)
                                {
                                    if (!this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                                    {
                                        progressView = new ProgressView();
                                        // iBooks drops pass the raw path array to BookFileImporter
                                        // without wrapping the paths in TrackImportEntity.
                                        tmpProgress = new BookFileImporter(this.IdentifyKey, names);
                                        progressVm = new ProgressViewModel(tmpProgress, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, progressView);
                                        progressView.DataContext = progressVm;
                                        progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                        progressView.ShowDialog();
                                    }
                                }
                                break;
                            case LeftTreeNodesEnum.Category_Applications:
                                // GetAppViewModel also reloads the device's app export settings,
                                // so ExportToPCType below reflects the device's AppConfigPlist at
                                // the time of the drop. A null result skips the install.
                                ApplicationViewModel appViewModel = GetAppViewModel();
                                AppProgressView appProgressView = null;
                                CalrivioPodLib.Transfer.AppOperate.AbstractProgress _appProgress = null;
                                AppProgressViewModel appProgressVm = null;
                                if (appViewModel != null)
                                {
                                    if (!CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                                    {
                                        appProgressView = new AppProgressView();
                                        // AppInstall receives the dropped files as a list and
                                        // takes its archive type from ExportToPCType.
                                        _appProgress = new AppInstall(this.IdentifyKey, names.ToList(), appViewModel.ExportToPCType);
                                        appProgressVm = new AppProgressViewModel(_appProgress, appViewModel, OperatingType.Import, this.IdentifyKey, appProgressView);

                                        appProgressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                        appProgressView.DataContext = appProgressVm;
                                        appProgressView.ShowDialog();
                                    }
                                }
                                break;
                        }
                    }
                }));
            }));
            threadImport.Start();


        }

        /// <summary>
        /// 导出选中媒体到iTunes库
        /// </summary>
        public void ImportToiTunes()
        {
            // The category decides both the source list and the exporter. Every branch needs a
            // non-empty selection; otherwise NoSelectMessage runs, except for photos, which show
            // their own tip.
            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_iBooks:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    MediaListViewModel mediaLvModel = this.GetMediaViewModel();
                    if (mediaLvModel != null)
                    {
                        List<Track> exportTracks = null;
                        // The selection is read from AllSelectTracks through each item's
                        // IsSelected flag, then mapped to the device Track objects that the
                        // exporters take.
                        IEnumerable<Track> trackQuery = mediaLvModel.AllSelectTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track);
                        if (trackQuery != null)
                        {
                            exportTracks = trackQuery.ToList();
                        }
                        if (exportTracks != null && exportTracks.Count() > 0)
                        {
                            // The order of checks matters. The split-pro check runs first; if it
                            // refuses, the transfer-limit window is never shown. The export
                            // proceeds only when the first check returns true and the second
                            // returns false.
                            if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                            {
                                ProgressView progressView = new ProgressView();
                                // ExportDefaultiTunesPath supplies the target for both exporters.
                                // The progress view model is built through the overload without a
                                // list view model.
                                string iTunesPath = CommonTool.ExportDefaultiTunesPath();
                                AbstractProgress tmpProgress = null;
                                // iBooks tracks use ExportiBookToiTunes; all other media
                                // categories use iTunesLibExporter.
                                if (this.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                                {
                                    tmpProgress = new CalrivioPodLib.Transfer.MediaTrans.ExportiBookToiTunes(this.IdentifyKey, exportTracks, iTunesPath);
                                }
                                else
                                {
                                    tmpProgress = new iTunesLibExporter(this.IdentifyKey, exportTracks, iTunesPath);
                                }
                                ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, OperatingType.toiTunes, this.IdentifyKey, progressView);
                                progressView.DataContext = progressVm;
                                progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progressView.ShowDialog();
                                // Runs after the modal dialog closes, whatever the outcome of the
                                // progress, so every dialog shown counts one toiTunes use in this
                                // device's file.
                                this.RecordUseNumber(UseTypeEnum.toiTunes);
                            }
                        }
                        else
                        {
                            CommonTool.NoSelectMessage();
                        }
                    }
                    break;
                case LeftTreeNodesEnum.Category_Playlist:
                    PlayListViewModel playlistVm = this.GetPlayListViewModel();
                    if (playlistVm != null)
                    {
                        List<Track> exportTracks = null;
                        // Playlist selections are read from PlaylistMediaTracks and always go
                        // through iTunesLibExporter, iBooks included.
                        IEnumerable<Track> trackQuery = playlistVm.PlaylistMediaTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track);
                        
                        if (trackQuery != null)
                        {
                            exportTracks = trackQuery.ToList();
                        }
                        if (exportTracks != null && exportTracks.Count() > 0)
                        {
                            if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                            {
                                ProgressView progressView = new ProgressView();
                                string iTunesPath = CommonTool.ExportDefaultiTunesPath();
                                iTunesLibExporter tmpProgress = new iTunesLibExporter(this.IdentifyKey, exportTracks, iTunesPath);
                                ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, OperatingType.toiTunes, this.IdentifyKey, progressView);
                                progressView.DataContext = progressVm;
                                progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progressView.ShowDialog();
                                this.RecordUseNumber(UseTypeEnum.toiTunes);
                            }
                        }
                        else
                        {
                            CommonTool.NoSelectMessage();
                        }
                    }
                    break;
                case LeftTreeNodesEnum.Category_Applications:
                    ApplicationViewModel appPreView = this.GetAppViewModel();
                    if (appPreView != null)
                    {
                        // Selected applications are mapped to their _applicationEntry objects. The
                        // export mode comes from the source device's AppConfigPlist, through
                        // AppExportToiTunesType.
                        IEnumerable<ApplicationDetailViewModel> exportApps = appPreView.ApplicationCollection.Where(a => a.IsSelected == true);
                        if (exportApps != null && exportApps.Count() > 0)
                        {
                            if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                            {
                                List<CalrivioPodLib.Applications.ApplicationEntry> exportAppsEntries = new List<CalrivioPodLib.Applications.ApplicationEntry>();
                                foreach (ApplicationDetailViewModel exportApp in exportApps)
                                {
                                    exportAppsEntries.Add(exportApp._applicationEntry);
                                }
                                CalrivioPodLib.IPod tmpiPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                                // A device missing from CIPodManager skips both the export and the
                                // use count, without a message.
                                if (tmpiPod != null)
                                {
                                    AppProgressView appProgressView = new AppProgressView();
                                    string iTunesPath = CommonTool.ExportDefaultiTunesPath();

                                    CalrivioPodLib.ConfigerPlists.AppConfigPlist appConfig = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(tmpiPod);
                                    CalrivioPodLib.Transfer.AppOperate.AbstractProgress tmpProgress = new ExportAppToiTunes(this.IdentifyKey, exportAppsEntries, iTunesPath, appConfig.AppExportToiTunesType);
                                    // The cast null picks the ApplicationViewModel overload of
                                    // AppProgressViewModel, with no list view model attached.
                                    AppProgressViewModel appProgressVm = new AppProgressViewModel(tmpProgress, (ApplicationViewModel)null, OperatingType.toiTunes, this.IdentifyKey, appProgressView);
                                    appProgressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    appProgressView.DataContext = appProgressVm;
                                    appProgressView.ShowDialog();
                                    this.RecordUseNumber(UseTypeEnum.toiTunes);
                                }
                            }
                        }
                        else
                        {
                            CommonTool.NoSelectMessage();
                        }
                    }
                    break;
                case LeftTreeNodesEnum.Category_Photos:
                    // This branch logs each outcome through SysLog instead of showing messages,
                    // except when no suitable photo is selected.
                    SysLog.LogMessager.WriteInfo("To iTunes Photos");
                    List<PhotoInfo> exportPhotoinfos = new List<PhotoInfo>();
                    PhotosViewModel photoVm = this.GetPhotosViewModel();
                    if (photoVm != null && photoVm.PhotoCollection != null)
                    {
                        try
                        {
                            // Only selected photos whose PhotoType is exactly "MOV" are collected.
                            // Example: three selected items of which one is MOV give a one-item
                            // list. An exception while filtering sets the list to null, which ends
                            // in the tip message branch just like an empty selection.
                            exportPhotoinfos = photoVm.PhotoCollection.Where(t => t.IsSelected == true && t.PhotoType == "MOV").Select(t => t._photoInfo).ToList();
                        }
                        catch (Exception msgExp)
                        {
                            exportPhotoinfos = null;
                            SysLog.LogMessager.WriteInfo("toiTunes Photos 1 Exception:" + msgExp.Message);
                        }
                        if (exportPhotoinfos != null && exportPhotoinfos.Count > 0)
                        {
                            if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes))
                            {
                                if (this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export) == false)
                                {
                                    string iTunesPath = CommonTool.ExportDefaultiTunesPath();
                                    // A TrackCOM object is set up as the iTunes COM connection and
                                    // handed to PhotoExporter. The export starts only when
                                    // SetiTunesWindowMinmized returns true; otherwise the attempt
                                    // is only logged.
                                    TrackCOM iTunesCom = new TrackCOM();
                                    ((iTunesLibCOM)iTunesCom).InitiTunesInstence();
                                    try
                                    {
                                        if (((iTunesLibCOM)iTunesCom).SetiTunesWindowMinmized())
                                        {
                                            ProgressView progressView = new ProgressView();
                                            // The "toItunes" string and the COM object go to
                                            // PhotoExporter along with the photos and the iTunes
                                            // path. The progress view model is tagged toPC, and
                                            // this branch records no use.
                                            PhotoExporter tmpProgress = new PhotoExporter(this.IdentifyKey, exportPhotoinfos, iTunesPath, "toItunes", iTunesCom);
                                            ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, OperatingType.toPC, this.IdentifyKey, progressView);
                                            progressView.DataContext = progressVm;
                                            progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            progressView.ShowDialog();
                                        }
                                        else
                                        {
                                            SysLog.LogMessager.WriteInfo("Not fund iTunes Windows");
                                        }
                                    }
                                    catch (Exception msgExp)
                                    {
                                        SysLog.LogMessager.WriteInfo("toiTunes Photos Exception:" + msgExp.Message);
                                    }
                                }
                                else
                                {
                                    SysLog.LogMessager.WriteInfo("Information Limit Ok");
                                }
                            }
                            else
                            {
                                SysLog.LogMessager.WriteInfo("Not Support toiTunes");
                            }
                        }
                        else
                        {
                            SysLog.LogMessager.WriteInfo("Not toiTunes Photos");
                            MessageViewModel tmpMsgVm = new MessageViewModel(LanguageResManager.GetResourceValue("PhotoView_toiTunes_tip"), ButtonType.Ok);
                            MessageView msgView = new MessageView();
                            msgView.DataContext = tmpMsgVm;
                            msgView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            msgView.ShowDialog();
                        }
                    }
                    else
                    {
                        SysLog.LogMessager.WriteInfo("Not Photos PhotoCollection.");
                    }
                    break;
            }
            // Set after every branch, whether or not anything was exported. Reload of the iTunes
            // library passes this flag to RefreshiTunesLibInfo.
            MainWindowViewModel mainWindowMV = TransferUI.Utilities.MainViewManager.getInstence().MainWindowVm;
            if (mainWindowMV != null)
            {
                mainWindowMV.IsToiTunesData = true;
            }
            
        }

        /// <summary>
        /// 放入当前播放列表
        /// </summary>
        /// <param name="PlayListId">播放列表ID</param>
        public void ToPlayList(string PlayListId)
        {
            // Adds the selected tracks to the playlist whose id arrives as text. Only the media
            // categories and Playlist are handled; any other category does nothing.
            ProcedureView procedureView = new ProcedureView();
            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    MediaListViewModel mediaLvModel = this.GetMediaViewModel();
                    if (mediaLvModel != null)
                    {
                        List<Track> addTracks = mediaLvModel.AllSelectTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track).ToList();
                        // An empty id does nothing at all, not even the no-selection message,
                        // because the selection test sits inside this check.
                        if (!String.IsNullOrEmpty(PlayListId))
                        {
                            if (addTracks != null && addTracks.Count > 0)
                            {
                                // Parsed only after the selection is known to be non-empty. "12"
                                // becomes 12L, while text that is not a number makes long.Parse
                                // throw a FormatException.
                                long playListid = long.Parse(PlayListId);
                                AbstractProcedure procedure = new AddTrackToList(this.IdentifyKey, addTracks, playListid);

                                // ProcedureViewModel gets the media list view model, and the
                                // ProcedureView created at the top of the method serves as the
                                // dialog.
                                ProcedureViewModel procedureViewModel = new ProcedureViewModel(procedure, mediaLvModel,procedureView);
                                procedureView.DataContext = procedureViewModel;
                                procedureView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                procedureView.ShowDialog();
                            }
                            else
                            {
                                CommonTool.NoSelectMessage();
                            }
                        }
                    }
                    break;

                case LeftTreeNodesEnum.Category_Playlist:
                    PlayListViewModel playlistVm = this.GetPlayListViewModel();
                    if (playlistVm != null)
                    {
                        // The playlist case reads its selection from PlaylistMediaTracks and hands
                        // the PlayListViewModel to the procedure view model.
                        List<Track> addTracks = playlistVm.PlaylistMediaTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track).ToList();
                        if (!String.IsNullOrEmpty(PlayListId))
                        {
                            if (addTracks != null && addTracks.Count > 0)
                            {
                                long playListid = long.Parse(PlayListId);
                                AbstractProcedure procedure = new AddTrackToList(this.IdentifyKey, addTracks, playListid);

                                ProcedureViewModel procedureViewModel = new ProcedureViewModel(procedure, playlistVm, procedureView);
                                procedureView.DataContext = procedureViewModel;
                                procedureView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                procedureView.ShowDialog();
                            }
                            else
                            {
                                CommonTool.NoSelectMessage();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 复制到其他机器设备
        /// </summary>
        public void ToDevice()
        {
            // Copies the current selection from this device, or from the iTunes library, to
            // another connected device chosen by the user.
            string sidentify = this.IdentifyKey;
            string didentify = "";
            // Serial numbers of every connected device. The list may name one device twice, once
            // plain and once with the WIFI marker.
            List<string> deviceList = ConnDevicesManager.getInstence().ConnDevicesSerialnumberList;
            if (deviceList != null && deviceList.Count > 0)
            {
                List<string> toDivices = new List<string>();
                MainWindow mainWindow = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                MainWindowViewModel mainWindowVM = mainWindow.DataContext as MainWindowViewModel;
                string querydevice = "";
                // Builds the other form of this device's key: a key that contains WIFI loses the
                // marker, and a plain key gains it. Example: for a plain key K the query becomes K
                // followed by WIFI, so both K and its wireless entry are dropped from the
                // candidates below.
                if (sidentify.Contains(CalrivioPodLib.CPod.DeviceBaseInfo.WIFI))
                {
                    querydevice =sidentify.Replace(CalrivioPodLib.CPod.DeviceBaseInfo.WIFI, "");
                }
                else
                {
                    querydevice = sidentify + CalrivioPodLib.CPod.DeviceBaseInfo.WIFI;
                }
                // Candidates are the connected devices other than this one, in either form.
                IEnumerable<string> divicesQuery = deviceList.Where(c => (c != sidentify && c != querydevice));
                if (divicesQuery != null && divicesQuery.Count() > 0)
                {
                    foreach (string item in divicesQuery)
                    {
                        // A candidate counts only if the main window has a tab button with its
                        // DeviceIdentity, so connected devices without a tab are not offered.
                        var queryObject = mainWindowVM.TabButtonControlList.Where(t => t.DeviceIdentity == item);
                        if (queryObject != null && queryObject.Count() > 0)
                        {
                            toDivices.Add(item);
                        }
                    }
                }
                // With no candidate left, or no connected devices at all, the user sees
                // NoSelectDevicesTips and nothing is transferred.
                if (toDivices != null && toDivices.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo(string.Format("-------------------Start {0} To Device-----------------", this.MenuResKey.ToString()));
                    switch (this.MenuResKey)
                    {
                        case LeftTreeNodesEnum.Category_Music:
                        case LeftTreeNodesEnum.Category_Movies:
                        case LeftTreeNodesEnum.Category_TVShow:
                        case LeftTreeNodesEnum.Category_MusicVideo:
                        case LeftTreeNodesEnum.Category_PodCasts:
                        case LeftTreeNodesEnum.Category_iTunesU:
                        case LeftTreeNodesEnum.Category_Audiobook:
                        case LeftTreeNodesEnum.Category_Ringtone:
                            // Each branch follows the same steps: collect the selection, pass the
                            // edition check, ask for a destination, pass the device-pair limit
                            // check, then run the transfer and record one toDevice use.
                            MediaListViewModel mediaLvModel = this.GetMediaViewModel();
                            if (mediaLvModel != null)
                            {
                                List<Track> exportTracks = mediaLvModel.AllSelectTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track).ToList();
                                if (exportTracks != null && exportTracks.Count() > 0)
                                {
                                    if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                    {
                                        // SelectDeviceIdentify returns an empty string when the
                                        // picker is not shown or closes without a choice, and the
                                        // empty string stops the transfer here.
                                        didentify = this.SelectDeviceIdentify(toDivices);
                                        // The two-key overload checks the transfer limit for the
                                        // pair of devices rather than a single import or export
                                        // count.
                                        if (!String.IsNullOrEmpty(didentify) && !this.CheckOpenInformationWindow(this.IdentifyKey, didentify))
                                        {
                                            AbstractProgress tmpProgress = null;
                                            ProgressView progressView = new ProgressView();
                                            // GetToNodes maps this menu's category to the
                                            // device-side Nodes value, for example Category_TVShow
                                            // to Nodes.TvShows, and BetweenDevices receives it as
                                            // the target.
                                            Nodes toNode = GetToNodes();
                                            tmpProgress = new BetweenDevices(this.IdentifyKey, didentify, exportTracks,toNode);
                                            // The destination's media list view model is looked up
                                            // under the same MenuTitle, so the progress view model
                                            // gets the matching category on the receiving device.
                                            ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, GetMediaViewModel(didentify), OperatingType.toDevice, this.IdentifyKey, didentify, progressView);
                                            progressView.DataContext = progressVm;
                                            progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            progressView.ShowDialog();
                                            this.RecordUseNumber(UseTypeEnum.toDevice);
                                        }
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }
                            }
                            break;
                        
                        case LeftTreeNodesEnum.Category_iBooks:
                            MediaListViewModel mediaLvModel_iBooks = this.GetMediaViewModel();
                            if (mediaLvModel_iBooks != null)
                            {
                                List<Track> exportTracks = mediaLvModel_iBooks.AllSelectTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track).ToList();
                                if (exportTracks != null && exportTracks.Count() > 0)
                                {
                                    if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                    {
                                        didentify = this.SelectDeviceIdentify(toDivices);
                                        if (!String.IsNullOrEmpty(didentify) && !this.CheckOpenInformationWindow(this.IdentifyKey, didentify))
                                        {
                                            AbstractProgress tmpProgress = null;
                                            ProgressView progressView = new ProgressView();
                                            Nodes toNode = GetToNodes();
                                            // iBooks go through BookBetweenDevice; the rest of the
                                            // flow matches the media branch.
                                            tmpProgress = new BookBetweenDevice(this.IdentifyKey, didentify, exportTracks, toNode);
                                            ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, this.GetMediaViewModel(didentify), OperatingType.toDevice, this.IdentifyKey, didentify, progressView);

                                            progressView.DataContext = progressVm;
                                            progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            progressView.ShowDialog();
                                            this.RecordUseNumber(UseTypeEnum.toDevice);
                                        }
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }
                            }
                            break;

                        case LeftTreeNodesEnum.Category_iTunesAllLib:
                        case LeftTreeNodesEnum.Category_iTunesLib:
                        case LeftTreeNodesEnum.Category_iTunesLibPlayList:
                            // The iTunes library has a single view model on the main window rather
                            // than one per device.
                            iTunesLibViewModel _iTunesLibViewModel = this.GetiTunesLibViewModel();
                            if (_iTunesLibViewModel != null)
                            {
                                IEnumerable<iTunesLibTrackViewModel> exportTracks = _iTunesLibViewModel.ITunesLibMediaTracks.Where(i => i.IsSelected == true);
                                if (exportTracks != null && exportTracks.Count() > 0)
                                {
                                    ToolsHelper.RegisterInfo.SoftwareInfo softInfo = SoftwareInfo.getInstence();
                                    // CheckSplitProIsUse runs first and reads the shared iTunes
                                    // count file. Only when the feature is already used and the
                                    // build is split-pro free is the buy-now window shown and the
                                    // copy stopped. For split-pro free builds with an unused
                                    // trial, the try-this-feature window is shown next, and its
                                    // return value is not read.
                                    if (this.CheckSplitProIsUse(UseTypeEnum.toDevice,true) && softInfo.IsProSplitFree)
                                    {
                                        this.OpenButtonInformationWindow(UseTypeEnum.toDevice, true);
                                    }
                                    else
                                    {
                                        if (softInfo.IsProSplitFree)
                                        {
                                            this.OpenButtonInformationWindow(UseTypeEnum.toDevice, false);
                                        }

                                        didentify = this.SelectDeviceIdentify(toDivices);
                                        // The limit check counts the copy as an import into the
                                        // destination device.
                                        if (!String.IsNullOrEmpty(didentify) && !this.CheckiTunesOpenInformationWindow(didentify, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                                        {
                                            CalrivioPodLib.IPod dPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(didentify);

                                            // Selected tracks are split into three groups by
                                            // _mediaTypeInt. The two values tested here go to
                                            // BookFileImporter, the value 16384 goes to
                                            // ImporterPart under the ringtone category name, and
                                            // every other value goes to ImporterPart under a Nodes
                                            // name. Each non-empty group runs as its own modal
                                            // dialog, one after another.
                                            string[] legalBookIpod = exportTracks.Where(d => d._track._mediaTypeInt == 4194304 || d._track._mediaTypeInt == 8388608).Select(d => d.Location).ToArray();
                                            if (legalBookIpod != null && legalBookIpod.Count() > 0 && dPod != null)
                                            {
                                                // A destination whose DeviceInfo.IsSupportIBook is
                                                // false gets a message instead, formatted from
                                                // MSG_IMP_Device_Supported_Media with the device
                                                // name and "iBook".
                                                if (dPod.DeviceInfo.IsSupportIBook == true)
                                                {
                                                    // BookFileImporter receives the destination key and
                                                    // the file Locations taken from the iTunes tracks.
                                                    AbstractProgress tmpProgress = new BookFileImporter(didentify, legalBookIpod);
                                                    ProgressView fileProgressView = new ProgressView();
                                                    // This progress view model gets this menu's media
                                                    // list view model, the source key and the
                                                    // destination key.
                                                    ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, GetMediaViewModel(), OperatingType.toDevice, IdentifyKey, didentify, fileProgressView);
                                                    fileProgressView.DataContext = progressVm;
                                                    fileProgressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                                    fileProgressView.ShowDialog();
                                                }
                                                else
                                                {
                                                    string format=LanguageResManager.GetResourceValue("MSG_IMP_Device_Supported_Media");
                                                    string msg = string.Format(format, dPod.DeviceInfo.DeviceName, "iBook");

                                                    MessageViewModel tmpMsgVm = new MessageViewModel(msg);
                                                    tmpMsgVm.MinBtnVisibility = System.Windows.Visibility.Hidden;
                                                    MessageView msgView = new MessageView();
                                                    msgView.DataContext = tmpMsgVm;
                                                    msgView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                                    msgView.ShowDialog();
                                                }
                                            }

                                            // Each entry keeps the iTunes track in Track and the
                                            // file path in FilePath, and sets IsContainMediaType
                                            // true next to the original MediaTypeInt. ImporterPart
                                            // reads Track on its media path and FilePath on its
                                            // application path.
                                            List<TrackImportEntity> importFiles = exportTracks.Where(d => d._track._mediaTypeInt == 16384).Select(d => new TrackImportEntity() { FilePath = d.Location, IsVideo = d._track.IsVideo, MediaTypeInt = d._track._mediaTypeInt, IsContainMediaType = true, Track = d._track }).ToList();
                                            if (importFiles != null && importFiles.Count() > 0 && dPod != null)
                                            {
                                                this.ImporterPart(didentify, importFiles, dPod, LeftTreeNodesEnum.Category_Ringtone.ToString());
                                            }

                                            List<TrackImportEntity> importOtherFiles = exportTracks.Where(d => d._track._mediaTypeInt != 4194304 && d._track._mediaTypeInt != 8388608 && d._track._mediaTypeInt != 16384).Select(d => new TrackImportEntity() { FilePath = d.Location, IsVideo = d._track.IsVideo, MediaTypeInt = d._track._mediaTypeInt, IsContainMediaType = true, Track = d._track }).ToList();
                                            if (importOtherFiles != null && importOtherFiles.Count() > 0 && dPod != null)
                                            {
                                                // The target name starts as Nodes.Root. It becomes
                                                // Nodes.Applications when the first selected menu
                                                // entry of the iTunes library has Distinguishedkind
                                                // 18.
                                                IEnumerable<LeftMenuDetailViewModel> leftQuery = _iTunesLibViewModel.LeftMenuCollection.Where(i => i.IsSelected == true);
                                                Nodes mediaType = Nodes.Root;
                                                if (leftQuery != null && (leftQuery.Count() > 0) && leftQuery.First<LeftMenuDetailViewModel>()._menuItem.Distinguishedkind == 18)
                                                {
                                                    mediaType = Nodes.Applications;
                                                }
                                                this.ImporterPart(didentify, importOtherFiles, dPod, mediaType.ToString());
                                            }
                                            // One use is recorded in the shared iTunes file after
                                            // all groups have run, even when a group was skipped
                                            // for lack of iBook support.
                                            RecordiTunesUseNumber(UseTypeEnum.toDevice);
                                        }
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }
                            }
                            break;

                        case LeftTreeNodesEnum.Category_Applications:
                            ApplicationViewModel appViewModel = this.GetAppViewModel();
                            if (appViewModel != null)
                            {
                                IEnumerable<ApplicationDetailViewModel> exportApps = appViewModel.ApplicationCollection.Where(a => a.IsSelected == true);
                                if (exportApps != null && exportApps.Count() > 0)
                                {
                                    // Apps use the same edition check, destination choice and pair
                                    // limit as media. The install mode comes from the source
                                    // device's AppExportToDeviceType, and both devices must be
                                    // known to CIPodManager.
                                    if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                    {
                                        didentify = this.SelectDeviceIdentify(toDivices);
                                        if (!String.IsNullOrEmpty(didentify) && !this.CheckOpenInformationWindow(this.IdentifyKey, didentify))
                                        {
                                            List<CalrivioPodLib.Applications.ApplicationEntry> exportAppsEntries = new List<CalrivioPodLib.Applications.ApplicationEntry>();
                                            foreach (ApplicationDetailViewModel exportApp in exportApps)
                                            {
                                                exportAppsEntries.Add(exportApp._applicationEntry);
                                            }
                                            AppProgressView appProgressView = new AppProgressView();
                                            CalrivioPodLib.IPod iPodD = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(didentify);
                                            CalrivioPodLib.IPod iPodS = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                                            if (iPodD != null && iPodS != null)
                                            {
                                                CalrivioPodLib.ConfigerPlists.AppConfigPlist appConfig = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(iPodS);
                                                // AppBetweenPodInstall takes both keys. The use is
                                                // recorded only inside the branch where both devices
                                                // were found.
                                                CalrivioPodLib.Transfer.AppOperate.AbstractProgress tmpProgress = new AppBetweenPodInstall(this.IdentifyKey, didentify, exportAppsEntries, appConfig.AppExportToDeviceType);
                                                AppProgressViewModel appProgressVm = new AppProgressViewModel(tmpProgress, appViewModel, OperatingType.toDevice, this.IdentifyKey, didentify, appProgressView);
                                                appProgressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                                appProgressView.DataContext = appProgressVm;
                                                appProgressView.ShowDialog();
                                                this.RecordUseNumber(UseTypeEnum.toDevice);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }
                            }
                            break;
                        case LeftTreeNodesEnum.Category_Playlist:
                            PlayListViewModel playlistVm = this.GetPlayListViewModel();
                            if (playlistVm != null)
                            {
                                List<Track> exportTracks = null;
                                IEnumerable<Track> trackQuery = playlistVm.PlaylistMediaTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track);

                                if (trackQuery != null)
                                {
                                    exportTracks = trackQuery.ToList();
                                }
                                if (exportTracks != null && exportTracks.Count() > 0)
                                {
                                    if (this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                    {
                                        didentify = this.SelectDeviceIdentify(toDivices);
                                        if (!String.IsNullOrEmpty(didentify) && !this.CheckOpenInformationWindow(this.IdentifyKey, didentify))
                                        {
                                            // Category_Playlist has no case in GetToNodes, so
                                            // tracks copied from a playlist go to Nodes.Root on
                                            // the destination.
                                            Nodes toNode = GetToNodes();
                                            AbstractProgress tmpProgress = new BetweenDevices(this.IdentifyKey, didentify, exportTracks, toNode);
                                            ProgressView progressView = new ProgressView();
                                            ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, GetMediaViewModel(didentify), OperatingType.toDevice, this.IdentifyKey, didentify, progressView);
                                            progressView.DataContext = progressVm;
                                            progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            progressView.ShowDialog();
                                            this.RecordUseNumber(UseTypeEnum.toDevice);
                                        }
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }
                            }
                            break;
                    }
                    // Logged only when a candidate device existed, and paired with the start
                    // marker above.
                    SysLog.LogMessager.WriteInfo(string.Format("-------------------End {0} To Device-----------------", this.MenuResKey.ToString()));
                }
                else
                {
                    NoSelectDevicesTips();
                }
            }
            else
            {
                NoSelectDevicesTips();
            }
        }

        /// <summary>
        /// The three iTunes-library categories show Message_iTunes_nothave_toDevices; all device
        /// categories show Message_nothave_toDevices.
        /// </summary>
        private void NoSelectDevicesTips()
        {
            if (this.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLib || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLibPlayList)
            {
                CommonTool.NoSelectMessage(LanguageResManager.GetResourceValue("Message_iTunes_nothave_toDevices"));
            }
            else
            {
                CommonTool.NoSelectMessage(LanguageResManager.GetResourceValue("Message_nothave_toDevices"));
            }
        }

        /// <summary>
        /// Runs one import of iTunes-library items into the destination device dInfinity. The
        /// mediaTypeInfo string chooses the path: any value other than the Nodes.Applications
        /// name goes through iTunesToDevice with the group's tracks, and that exact name installs
        /// the files as applications through the destination's ApplicationViewModel.
        /// </summary>
        private void ImporterPart(string dInfinity,List<TrackImportEntity> fileList,CalrivioPodLib.IPod pod,string mediaTypeInfo)
        {
            bool bCheckPod = false;
            ProgressViewModel progressVm = null;
            AbstractProgress tmpProgress = null;
            ProgressView fileProgressView = new ProgressView();
            // An AirSync destination needs CheckAirSyncProcess to return true; otherwise nothing
            // is imported and no message is shown here.
            if (pod != null && pod.DeviceInfo.IsAirSync)
            {
                bCheckPod = CommonTool.CheckAirSyncProcess();
            }
            else
            {
                bCheckPod = true;
            }

            if (bCheckPod)
            {
                if (mediaTypeInfo != Nodes.Applications.ToString())
                {
                    string converCachePath = TransferUI.Properties.Settings.Default.ConvertCachePath.Trim();
                    // Only the Track of each entry is carried over; the file paths in the entries
                    // are not used on this path.
                    List<iTunesAnalyze.Entity.Track> rightMusicTrack = new List<iTunesAnalyze.Entity.Track>();
                    foreach (TrackImportEntity trackPath in fileList)
                    {
                        rightMusicTrack.Add(trackPath.Track);
                    }
                    // iTunesToDevice receives the destination key, the iTunes Track objects, null,
                    // false and the trimmed cache path. The progress view model gets an empty
                    // source key, because the source is the library rather than a device.
                    tmpProgress = new iTunesToDevice(dInfinity, rightMusicTrack, null, false, converCachePath);
                    progressVm = new ProgressViewModel(tmpProgress, GetMediaViewModel(dInfinity), OperatingType.toDevice, "", dInfinity, fileProgressView);
                    fileProgressView.DataContext = progressVm;
                    fileProgressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                    fileProgressView.ShowDialog();
                }
                else
                {
                    List<string> exportFile = new List<string>();
                    foreach (TrackImportEntity trackPath in fileList)
                    {
                        exportFile.Add(trackPath.FilePath);
                    }
                    AppProgressView procedureView = new AppProgressView();

                    ApplicationViewModel tmpApp = null;
                    // The destination's ApplicationViewModel is looked up with the
                    // Category_Applications name; when no such entry exists, the files are not installed.
                    if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(dInfinity))
                    {
                        Dictionary<string, ViewModelBase> viewModelSDictionary = DevicesViewModel.DictionaryDeviceControl[dInfinity];
                        if (viewModelSDictionary.ContainsKey(LeftTreeNodesEnum.Category_Applications.ToString()))
                        {
                            tmpApp = viewModelSDictionary[LeftTreeNodesEnum.Category_Applications.ToString()] as ApplicationViewModel;
                        }
                    }
                    if (tmpApp != null)
                    {
                        // The archive type comes from that view model's ExportToPCType.
                        CalrivioPodLib.Transfer.AppOperate.AbstractProgress addProcedure = new AppInstall(dInfinity, exportFile, tmpApp.ExportToPCType);
                        AppProgressViewModel procedureViewModel = new AppProgressViewModel(addProcedure, tmpApp, OperatingType.toDevice, "", dInfinity, procedureView);
                        
                        procedureView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                        procedureView.DataContext = procedureViewModel;
                        procedureView.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        protected void Reload()
        {
            // Calls the refresh method of the category's own content view model. Categories
            // without a branch of their own fall through to the media list Refresh at the end.
            if (this.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos)
            {
                VoiceMemosViewModel voiceMemosModel = this.GetVoiceMemosViewModel();
                if (voiceMemosModel != null)
                {
                    voiceMemosModel.RefreshVoiceMemos();
                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Summary)
            {
                // The summary page is refreshed through DeviceInfoViewModel.RefreshDeviceInfo.
                DeviceInfoViewModel deviceInfoViewModel = this.GetDeviceInfoViewModel();
                deviceInfoViewModel.RefreshDeviceInfo();
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Applications)
            {
                ApplicationViewModel appViewModel = this.GetAppViewModel();
                appViewModel.RefreshApp();
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Playlist)
            {
                PlayListViewModel playlistVm = this.GetPlayListViewModel();
                playlistVm.RefreshPlayList();
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLib || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLibPlayList)
            {
                iTunesLibViewModel iTuneslibViewModel = this.GetiTunesLibViewModel();
                // Audiobook is true only when MenuDisplayTitle, the display text, equals the localized
                // iTunesLibrary_Menu_Audiobook string.
                bool Audiobook = false;
                string audock = TransferUI.Utilities.LanguageResManager.GetResourceValue("iTunesLibrary_Menu_Audiobook");
                if (this.MenuDisplayTitle == audock)
                {
                    Audiobook = true;
                }
                MainWindowViewModel mainWindowMV = TransferUI.Utilities.MainViewManager.getInstence().MainWindowVm;
                if (mainWindowMV != null)
                {
                    // Passes IsToiTunesData, which ImportToiTunes sets to true after any run.
                    // Without a main window view model nothing is refreshed.
                    iTuneslibViewModel.RefreshiTunesLibInfo(this.IdentifyKey, Audiobook, mainWindowMV.IsToiTunesData);

                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Photos)
            {
                PhotosViewModel photoVm = this.GetPhotosViewModel();
                photoVm.ReLoadPhoto();
            }
            else
            {
                MediaListViewModel mediaLvModel = this.GetMediaViewModel();
                if (mediaLvModel != null)
                {
                    mediaLvModel.Refresh();
                }
            }
        }

        /// <summary>
        /// 导入文件
        /// </summary>
        public void Import()
        {
            // Start and end markers are logged around the whole import for every category.
            SysLog.LogMessager.WriteInfo(string.Format("-------------------Start {0} Device Import-----------------", this.MenuResKey.ToString()));

            string filter = "";
            // Looked up once; the branches below read iPod.DeviceInfo for the file filter and for
            // the importer choice.
            CalrivioPodLib.IPod iPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            if (iPod == null)
            {
                return;
            }
            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    bool bCheckPod = false;
                    if (iPod != null && iPod.DeviceInfo.IsAirSync)
                    {
                        bCheckPod = CommonTool.CheckAirSyncProcess();
                    }
                    else
                    {
                        bCheckPod = true;
                    }
                    if (bCheckPod)
                    {
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Multiselect = true;
                        // Filter patterns come from the category name and from whether the device
                        // plays video, and are then wrapped in Windows Forms filter syntax
                        // "caption(patterns)|patterns". Example: patterns *.mp3;*.m4a with caption
                        // Music give "Music(*.mp3;*.m4a)|*.mp3;*.m4a", a single entry whose text
                        // shows its own patterns.
                        filter = CommonTools.GetSupportFilterFile(this.MenuResKey.ToString(), iPod.DeviceInfo.IsSupportVideo);
                        filter = LanguageResManager.GetResourceValue(this.MenuResKey.ToString()) + "(" + filter + ")" + "|" + filter;
                        openFileDialog.Filter = filter;
                        DialogResult result = openFileDialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            string[] names = openFileDialog.FileNames;
                            // Cancelling the dialog, or choosing OK with no files, skips the
                            // import.
                            if (names.Length > 0)
                            {
                                if (!CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                                {
                                    ProgressView progressView = new ProgressView();
                                    // Defaults to Routine. In the Filter layout, the media list
                                    // loads its filter data before the import starts.
                                    ViewLayout currentLayout = ViewLayout.Routine;
                                    MainWindow _mwindow = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    if (_mwindow != null)
                                    {
                                        MainWindowViewModel _mwindowVm = _mwindow.DataContext as MainWindowViewModel;
                                        if (_mwindowVm != null)
                                        {
                                            currentLayout = _mwindowVm.CurrViewlayout;
                                        }
                                    }

                                    if (currentLayout == ViewLayout.Filter)
                                    {
                                        MediaListViewModel tmpViewModel = GetMediaViewModel();
                                        if (tmpViewModel != null)
                                        {
                                            tmpViewModel.LoadFilter();

                                        }
                                    }

                                    // Same entity shape as the drop path: paths only, with IsVideo
                                    // false and MediaTypeInt 0.
                                    List<TrackImportEntity> importTracks = names.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
                                    AbstractProgress tmpProgress = null;
                                    string converCachePath = TransferUI.Properties.Settings.Default.ConvertCachePath.Trim();
                                    // AirSync devices use AirSyncImporter and others FileImporter,
                                    // with the category converted from the enum name.
                                    if (iPod.DeviceInfo.IsAirSync)
                                    {
                                        tmpProgress = new AirSyncImporter(this.IdentifyKey, importTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), converCachePath);
                                    }
                                    else
                                    {
                                        tmpProgress = new FileImporter(this.IdentifyKey, importTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), converCachePath);
                                    }
                                    ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, progressView);
                                    progressView.DataContext = progressVm;
                                    progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    progressView.ShowDialog();
                                }
                       }
                        }
                    }
                    break;
                case LeftTreeNodesEnum.Category_iBooks:
                    OpenFileDialog openFileDialogiBooks = new OpenFileDialog();
                    openFileDialogiBooks.Multiselect = true;
                    bool isSupportMovies = false;
                    bool isSupportMusics = false;
                    // The out flags isSupportMovies and isSupportMusics are not read after the
                    // call. C# scopes these locals to the whole switch block, which is why the
                    // Applications section below can pass them again without declaring them.
                    filter = CommonTools.GetSupportFile(this.MenuResKey.ToString(), out isSupportMovies, out isSupportMusics, iPod.DeviceInfo.IsSupportVideo);
                    filter = LanguageResManager.GetResourceValue(this.MenuResKey.ToString()) + "(" + filter + ")" + "|" + filter;
                    openFileDialogiBooks.Filter = filter;
                    DialogResult resultiBooks = openFileDialogiBooks.ShowDialog();
                    if (resultiBooks == System.Windows.Forms.DialogResult.OK)
                    {
                        string[] names = openFileDialogiBooks.FileNames;
                        if (names.Length > 0)
                        {
                            if (!CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                            {
                                ProgressView progressView = new ProgressView();
                                // iBooks pass the chosen paths straight to BookFileImporter;
                                // unlike the media path, no AirSync check runs first.
                                AbstractProgress tmpProgress = new BookFileImporter(this.IdentifyKey, names);
                                ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, progressView);
                                progressView.DataContext = progressVm;
                                progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progressView.ShowDialog();
                            }
                        }
                    }
                    break;
                case LeftTreeNodesEnum.Category_Applications:
                    OpenFileDialog openFileDialogApp = new OpenFileDialog();
                    openFileDialogApp.Multiselect = true;
                    filter = CommonTools.GetSupportFile(this.MenuResKey.ToString(), out isSupportMovies, out isSupportMusics, iPod.DeviceInfo.IsSupportVideo);
                    filter = LanguageResManager.GetResourceValue(this.MenuResKey.ToString()) + "(" + filter + ")" + "|" + filter;
                    openFileDialogApp.Filter = filter;
                    DialogResult resultApp = openFileDialogApp.ShowDialog();
                    if (resultApp == System.Windows.Forms.DialogResult.OK)
                    {
                        string[] names = openFileDialogApp.FileNames;
                        if (names.Length > 0)
                        {
                            if (!CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                            {
                                ApplicationViewModel appViewModel = GetAppViewModel();
                                CalrivioPodLib.IPod tmpiPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                                if (appViewModel != null && tmpiPod != null)
                                {
                                    CalrivioPodLib.ConfigerPlists.AppConfigPlist appConfig = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(tmpiPod);
                                    AppProgressView appProgressView = new AppProgressView();
                                    // Files chosen here install with ArchiveTypeEnum.None, whereas
                                    // the drop path uses the view model's ExportToPCType.
                                    CalrivioPodLib.Transfer.AppOperate.AbstractProgress tmpProgress = new AppInstall(this.IdentifyKey, names.ToList(), IPhoneConnector.ArchiveTypeEnum.None);
                                    AppProgressViewModel appProgressVm = new AppProgressViewModel(tmpProgress, appViewModel, OperatingType.Import, this.IdentifyKey, appProgressView);
                                    appProgressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    appProgressView.DataContext = appProgressVm;
                                    appProgressView.ShowDialog();
                                }
                            }
                        }
                    }
                    break;
                case LeftTreeNodesEnum.Category_Playlist:
                    PlayListViewModel playlistVm = this.GetPlayListViewModel();
                    // CheckIsSmartPlaylist returns the first selected playlist, or null when none
                    // is selected.
                    PlayListDetailViewModel playSelect = this.CheckIsSmartPlaylist();
                    // Import into a playlist needs a selected playlist that is neither smart nor
                    // the purchases list; otherwise the else branch explains why.
                    if (playSelect != null && !playSelect.IsSmartPlaylist && !playSelect.IsPurchases && playlistVm != null)
                    {
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Multiselect = true;
                        // The file filter covers all media types (Category_AllMedia), while the
                        // caption still uses the playlist category's resource.
                        filter = CommonTools.GetSupportFilterFile(LeftTreeNodesEnum.Category_AllMedia.ToString(), iPod.DeviceInfo.IsSupportVideo);
                        filter = LanguageResManager.GetResourceValue(this.MenuResKey.ToString()) + "(" + filter + ")" + "|" + filter;
                        openFileDialog.Filter = filter;
                        DialogResult result = openFileDialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            string[] names = openFileDialog.FileNames;
                            if (names.Length > 0 && !CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                            {
                                List<TrackImportEntity> importTracks = names.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
                                string converCachePath = TransferUI.Properties.Settings.Default.ConvertCachePath.Trim();

                                AbstractProgress tmpProgress = null;
                                if (iPod.DeviceInfo.IsAirSync)
                                {
                                    // The master playlist imports without a playlist id, and any
                                    // other playlist passes its Id to the importer's playlist
                                    // overload. Both importers target Nodes.Root.
                                    if (playSelect.IsMaster)
                                    {
                                        tmpProgress = new AirSyncImporter(this.IdentifyKey, importTracks, Nodes.Root, converCachePath);
                                    }
                                    else
                                    {
                                        tmpProgress = new AirSyncImporter(this.IdentifyKey, importTracks, Nodes.Root, playSelect.Id, converCachePath);
                                    }
                                }
                                else
                                {
                                    if (playSelect.IsMaster)
                                    {
                                        tmpProgress = new FileImporter(this.IdentifyKey, importTracks, Nodes.Root, converCachePath);
                                    }
                                    else
                                    {
                                        tmpProgress = new FileImporter(this.IdentifyKey, importTracks, Nodes.Root, playSelect.Id, converCachePath);
                                    }
                                }

                                ProgressView progressView = new ProgressView();
                                // The PlayListViewModel and the trailing true distinguish this
                                // progress view model from the ones used by the media imports.
                                ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, playlistVm, OperatingType.Import, this.IdentifyKey, progressView,true);
                                progressView.DataContext = progressVm;
                                progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progressView.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        // When the selection is both smart and purchases, the purchases text wins
                        // because it is assigned last. With no playlist selected, no message is
                        // shown.
                        string tips = "";
                        if (playSelect!=null)
                        {
                            if (playSelect.IsSmartPlaylist)
                            {
                                tips = string.Format(LanguageResManager.GetResourceValue("Playlist_SmartPlaylist_Tips"), playSelect.Name);
                            }
                            if (playSelect.IsPurchases)
                            {
                                tips = string.Format(LanguageResManager.GetResourceValue("Playlist_PurchasesPlaylist_Tips"), playSelect.Name);
                            }
                            CommonTool.NoSelectMessage(tips);

                        }
                    }
                    break;
                // The summary page imports into Nodes.Root, with the Root filter and caption, and
                // otherwise follows the media import steps.
                case LeftTreeNodesEnum.Category_Summary:
                    bool bCheck = false;
                    if (iPod != null && iPod.DeviceInfo.IsAirSync)
                    {
                        bCheck = CommonTool.CheckAirSyncProcess();
                    }
                    else
                    {
                        bCheck = true;
                    }
                    if (bCheck)
                    {
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Multiselect = true;
                        filter = CommonTools.GetSupportFilterFile(Nodes.Root.ToString(), iPod.DeviceInfo.IsSupportVideo);
                        filter = LanguageResManager.GetResourceValue(Nodes.Root.ToString()) + "(" + filter + ")" + "|" + filter;
                        openFileDialog.Filter = filter;
                        DialogResult result = openFileDialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            string[] names = openFileDialog.FileNames;
                            if (names.Length > 0)
                            {
                                if (!CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Import))
                                {
                                    ProgressView progressView = new ProgressView();
                                    List<TrackImportEntity> importTracks = names.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
                                    string converCachePath = TransferUI.Properties.Settings.Default.ConvertCachePath.Trim();
                                    AbstractProgress tmpProgress = null;
                                    if (iPod.DeviceInfo.IsAirSync)
                                    {
                                        tmpProgress = new AirSyncImporter(this.IdentifyKey, importTracks, CommonTool.ConvertNodesEnumByName(Nodes.Root.ToString()), converCachePath);
                                    }
                                    else
                                    {
                                        tmpProgress = new FileImporter(this.IdentifyKey, importTracks, CommonTool.ConvertNodesEnumByName(Nodes.Root.ToString()), converCachePath);
                                    }
                                    ProgressViewModel progressVm = new ProgressViewModel(tmpProgress, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, progressView);
                                    progressView.DataContext = progressVm;
                                    progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    progressView.ShowDialog();
                                }
                            }
                        }
                    }
                    break;
            }
            SysLog.LogMessager.WriteInfo(string.Format("-------------------End {0} Device Import-----------------", this.MenuResKey.ToString()));
        }

        /// <summary>
        /// 导出选择
        /// </summary>
        public void Export()
        {
            // Each category exports its selection to a folder picked through
            // CommonTool.folderDialog. An empty folder result stops the export before any limit
            // window appears.
            SysLog.LogMessager.WriteInfo(string.Format("-------------------Start {0} Device Export-----------------", this.MenuResKey.ToString()));
            // Fetched up front for the final media branch. For other categories the as-cast inside
            // GetMediaViewModel leaves it null.
            MediaListViewModel mediaLvModel = this.GetMediaViewModel();
            string folderPath = "";
            AbstractProgress tmpProgress = null;
            ProgressView progressView = new ProgressView();
            MainWindow mainWindow = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
            ProgressViewModel progressVm = null;
            if (this.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos)
            {
                VoiceMemosViewModel voicrMemosViewModel = this.GetVoiceMemosViewModel();
                List<VoiceMemosDetailViewModel> exportVoiceMemos = voicrMemosViewModel.VoiceMemosDetailCollection.Where(v => v.IsSelected == true).ToList();
                if (exportVoiceMemos != null && exportVoiceMemos.Count() > 0)
                {
                    folderPath = CommonTool.folderDialog();
                    if (!String.IsNullOrEmpty(folderPath) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                    {
                        List<RecordingEntry> exportRecords = new List<RecordingEntry>();
                        foreach (VoiceMemosDetailViewModel tmpRomove in exportVoiceMemos)
                        {
                            // A memo with Time -1 cannot be exported. The message is shown, the
                            // list built so far is cleared and the loop stops, so one such memo
                            // cancels the whole export. Example: if three memos are selected and
                            // the second has Time -1, none is exported.
                            if (tmpRomove.Time == -1)
                            {
                                MessageViewModel tmpMsgVm = new MessageViewModel(LanguageResManager.GetResourceValue("MSG_VoiceM_Cannot_Export"), ButtonType.Ok);
                                MessageView msgView = new MessageView();
                                msgView.DataContext = tmpMsgVm;
                                msgView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                msgView.ShowDialog();
                                exportRecords.Clear();
                                break;
                            }
                            exportRecords.Add(tmpRomove._recordEntry);
                        }
                        if (exportRecords != null && exportRecords.Count > 0)
                        {
                            // RecordingExporter writes the collected RecordingEntry objects into
                            // the chosen folder, tagged as a toPC operation.
                            tmpProgress = new RecordingExporter(this.IdentifyKey, exportRecords, folderPath);
                            progressVm = new ProgressViewModel(tmpProgress, OperatingType.toPC, this.IdentifyKey, progressView);
                            progressView.DataContext = progressVm;
                            progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            progressView.ShowDialog();
                        }
                    }
                }
                else
                {
                    CommonTool.NoSelectMessage();
                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Applications)
            {
                ApplicationViewModel appviewModel = this.GetAppViewModel();
                ObservableCollection<ApplicationDetailViewModel> appsCollection = appviewModel.ApplicationCollection;
                List<ApplicationDetailViewModel> exportApps = null;
                IEnumerable<ApplicationDetailViewModel> appsQuery = appsCollection.Where(p => p.IsSelected == true);
                
                if (appsQuery != null)
                {
                    exportApps = appsQuery.ToList();
                }
                if (exportApps != null && exportApps.Count() > 0)
                {
                    folderPath = CommonTool.folderDialog();
                    if (!String.IsNullOrEmpty(folderPath) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                    {
                        List<CalrivioPodLib.Applications.ApplicationEntry> exportAppsEntries = new List<CalrivioPodLib.Applications.ApplicationEntry>();
                        foreach (ApplicationDetailViewModel exportApp in exportApps)
                        {
                            exportAppsEntries.Add(exportApp._applicationEntry);
                        }
                        CalrivioPodLib.IPod tmpiPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                        if (tmpiPod != null)
                        {
                            CalrivioPodLib.ConfigerPlists.AppConfigPlist appConfig = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(tmpiPod);
                            AppProgressView appProgressView = new AppProgressView();
                            // AppBackup writes to the chosen folder using the device's
                            // AppExportToPCType.
                            CalrivioPodLib.Transfer.AppOperate.AbstractProgress appProgress = new AppBackup(this.IdentifyKey, exportAppsEntries, folderPath, appConfig.AppExportToPCType);
                            AppProgressViewModel appProgressVm = new AppProgressViewModel(appProgress, appviewModel, OperatingType.toPC, this.IdentifyKey, appProgressView);
                            appProgressView.DataContext = appProgressVm;
                            appProgressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            appProgressView.ShowDialog();
                        }
                    }
                }
                else
                {
                    CommonTool.NoSelectMessage();
                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Playlist)
            {

                PlayListViewModel playlistVm = this.GetPlayListViewModel();
                List<Track> exportTracks = null;
                IEnumerable<Track> trackQuery = playlistVm.PlaylistMediaTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track);

                if (trackQuery != null)
                {
                    exportTracks = trackQuery.ToList();
                }
                if (exportTracks != null && exportTracks.Count() > 0)
                {
                    folderPath = CommonTool.folderDialog();
                    if (!String.IsNullOrEmpty(folderPath) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                    {
                        // Playlist tracks export with the same FileExporter that the media
                        // categories use.
                        tmpProgress = new FileExporter(this.IdentifyKey, exportTracks, folderPath);
                        progressVm = new ProgressViewModel(tmpProgress, OperatingType.toPC, this.IdentifyKey, progressView);
                        progressView.DataContext = progressVm;
                        progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                        progressView.ShowDialog();
                    }
                }
                else
                {
                    CommonTool.NoSelectMessage();
                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLibPlayList || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLib)
            {
                iTunesLibViewModel _iTunesLibViewModel = this.GetiTunesLibViewModel();
                if (_iTunesLibViewModel != null)
                {
                    IEnumerable<iTunesLibTrackViewModel> exportTracks = _iTunesLibViewModel.ITunesLibMediaTracks.Where(i => i.IsSelected == true);
                    if (exportTracks != null && exportTracks.Count() > 0)
                    {
                        folderPath = CommonTool.folderDialog();
                        // The iTunes library export skips the transfer-limit check, and it passes
                        // an empty device key and a null media list to the progress view model.
                        if (!String.IsNullOrEmpty(folderPath))
                        {
                            List<iTunesAnalyze.Entity.Track> tracks = new List<iTunesAnalyze.Entity.Track>();
                            foreach (iTunesLibTrackViewModel exportTrack in exportTracks)
                            {
                                tracks.Add(exportTrack._track);
                            }

                            // iTunesFileExporter receives the library tracks, the folder and a
                            // trailing true.
                            tmpProgress = new iTunesFileExporter(tracks, folderPath, true);
                            ProgressViewModel itunesProgressVm = new ProgressViewModel(tmpProgress, (MediaListViewModel)null, OperatingType.toPC, "", progressView);
                            progressView.DataContext = itunesProgressVm;
                            progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            progressView.ShowDialog();
                        }
                    }
                    else
                    {
                        CommonTool.NoSelectMessage();
                    }
                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Photos)
            {
                List<CalrivioPodLib.DCIMPhoto.PhotoInfo> exportPhotoinfos = new List<PhotoInfo>();
                PhotosViewModel photoVm = this.GetPhotosViewModel();
                if (photoVm != null && photoVm.PhotoCollection != null)
                {
                    // Unlike the copy to iTunes, every selected photo is exported regardless of
                    // PhotoType, and an empty selection shows no message.
                    exportPhotoinfos = photoVm.PhotoCollection.Where(t => t.IsSelected == true).Select(t => t._photoInfo).ToList();
                    if (exportPhotoinfos != null && exportPhotoinfos.Count > 0)
                    {
                        folderPath = CommonTool.folderDialog();
                        if (!String.IsNullOrEmpty(folderPath) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                        {
                            tmpProgress = new PhotoExporter(this.IdentifyKey, exportPhotoinfos, folderPath);
                            progressVm = new ProgressViewModel(tmpProgress, OperatingType.toPC, this.IdentifyKey, progressView);
                            progressView.DataContext = progressVm;
                            progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            progressView.ShowDialog();
                        }
                    }
                }
            }
            else if (mediaLvModel != null)
            {
                List<Track> exportTracks = null;
                ViewLayout currentLayout = ViewLayout.Routine;
                MainWindow _mwindow = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                if (_mwindow != null)
                {
                    MainWindowViewModel _mwindowVm = _mwindow.DataContext as MainWindowViewModel;
                    if (_mwindowVm != null)
                    {
                        currentLayout = _mwindowVm.CurrViewlayout;
                    }
                }
                // In the Filter layout the selection comes from FilterMediaTracks, otherwise from
                // AllSelectTracks, so the layout decides whose IsSelected flags count.
                if (currentLayout == ViewLayout.Filter)
                {
                    exportTracks = mediaLvModel.FilterMediaTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track).ToList();
                }
                else
                {
                    exportTracks = mediaLvModel.AllSelectTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track).ToList();
                }

                if (exportTracks != null && exportTracks.Count() > 0)
                {
                    folderPath = CommonTool.folderDialog();
                    if (!String.IsNullOrEmpty(folderPath) && !this.CheckOpenInformationWindow(this.IdentifyKey, TransferUI.ViewModel.ShareViewModel.TransferType.Export))
                    {
                        // Media categories use FileExporter and iBooks use BooksExporter; both use
                        // the toPC operating type.
                        switch (this.MenuResKey)
                        {
                            case LeftTreeNodesEnum.Category_Music:
                            case LeftTreeNodesEnum.Category_Movies:
                            case LeftTreeNodesEnum.Category_TVShow:
                            case LeftTreeNodesEnum.Category_MusicVideo:
                            case LeftTreeNodesEnum.Category_PodCasts:
                            case LeftTreeNodesEnum.Category_iTunesU:
                            case LeftTreeNodesEnum.Category_Audiobook:
                            case LeftTreeNodesEnum.Category_Ringtone:
                                tmpProgress = new FileExporter(this.IdentifyKey, exportTracks, folderPath);
                                progressVm = new ProgressViewModel(tmpProgress, OperatingType.toPC, this.IdentifyKey, progressView);
                                progressView.DataContext = progressVm;
                                break;
                            case LeftTreeNodesEnum.Category_iBooks:
                                tmpProgress = new CalrivioPodLib.Transfer.MediaTrans.BooksExporter(this.IdentifyKey, exportTracks, folderPath);
                                progressVm = new ProgressViewModel(tmpProgress, OperatingType.toPC, this.IdentifyKey, progressView);
                                progressView.DataContext = progressVm;
                                break;
                        }
                        progressView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                        progressView.ShowDialog();
                    }
                }
                else
                {
                    CommonTool.NoSelectMessage();
                }
            }
            SysLog.LogMessager.WriteInfo(string.Format("-------------------End {0} Device Export-----------------", this.MenuResKey.ToString()));

        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            // Every path asks for confirmation with the number of selected items before deleting.
            // Voice memos are the exception: they hand the whole job to
            // VoiceMemosViewModel.DeleteVoiceMemos.
            CalrivioPodLib.IPod iPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            AbstractProcedure tmpProcedure = null;
            ProcedureView procedureView = new ProcedureView();
            ProcedureViewModel procedureVM = null;
            SysLog.LogMessager.WriteInfo(string.Format("-------------------Start {0} Device Delete-----------------", this.MenuResKey.ToString()));

            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_iBooks:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    MediaListViewModel mediaLvModel = this.GetMediaViewModel();
                    if (mediaLvModel != null)
                    {
                        List<Track> exportTracks = null;
                        IEnumerable<Track> trackQuery = mediaLvModel.AllSelectTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track);

                        if (trackQuery != null)
                        {
                            exportTracks = trackQuery.ToList();
                        }
                        if (exportTracks != null && exportTracks.Count() > 0)
                        {
                            // ConfirmDelete receives the count, for example 5 for five selected
                            // tracks, and the delete proceeds only when it returns true. The
                            // AirSync check comes after the confirmation.
                            if (CommonTool.ConfirmDelete(exportTracks.Count))
                            {
                                bool bCheckPod=false;
                                if (iPod != null && iPod.DeviceInfo.IsAirSync)
                                {
                                    bCheckPod = CommonTool.CheckAirSyncProcess();
                                }
                                else
                                {
                                    bCheckPod = true;
                                }
                                if (bCheckPod)
                                {
                                    // DeleteTrack removes the tracks from the device under the
                                    // category returned by ConvertNodesEnumByName.
                                    tmpProcedure = new DeleteTrack(this.IdentifyKey, exportTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()));
                                    procedureVM = new ProcedureViewModel(tmpProcedure, mediaLvModel, procedureView);
                                    procedureView.DataContext = procedureVM;
                                    procedureView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    procedureView.ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            CommonTool.NoSelectMessage();
                        }
                    }
                    break;
                case LeftTreeNodesEnum.Category_Applications:
                    ApplicationViewModel appViewModel = this.GetAppViewModel();
                    ObservableCollection<ApplicationDetailViewModel> appsCollection = appViewModel.ApplicationCollection;
                    List<ApplicationDetailViewModel> removeApps = null;
                    IEnumerable<ApplicationDetailViewModel> appsQuery = appsCollection.Where(p => p.IsSelected == true);
                    
                    if (appsQuery != null)
                    {
                        removeApps = appsQuery.ToList();
                    }
                    if (removeApps != null && removeApps.Count() > 0)
                    {
                        if (CommonTool.ConfirmDelete(removeApps.Count))
                        {
                            List<CalrivioPodLib.Applications.ApplicationEntry> removeAppsEntries = new List<CalrivioPodLib.Applications.ApplicationEntry>();
                            foreach (ApplicationDetailViewModel tmpRomove in removeApps)
                            {
                                removeAppsEntries.Add(tmpRomove._applicationEntry);
                            }
                            ProcedureView appprocedureView = new ProcedureView();
                            // AppRemove runs inside a ProcedureView through an
                            // AppProgressViewModel tagged as an Import operation.
                            CalrivioPodLib.Transfer.AppOperate.AbstractProgress removeProcedure = new AppRemove(this.IdentifyKey, removeAppsEntries);
                            AppProgressViewModel appProcedureVm = new AppProgressViewModel(removeProcedure, appViewModel, OperatingType.Import, this.IdentifyKey, appprocedureView);
                            appprocedureView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            appprocedureView.DataContext = appProcedureVm;
                            appprocedureView.ShowDialog();
                        }
                    }
                    else
                    {
                        CommonTool.NoSelectMessage();
                    }
                    break;
                case LeftTreeNodesEnum.Category_VoiceMemos:
                    VoiceMemosViewModel voicrMemosViewModel = this.GetVoiceMemosViewModel();
                    if (voicrMemosViewModel != null)
                    {
                        voicrMemosViewModel.DeleteVoiceMemos();
                    }
                    break;
                case LeftTreeNodesEnum.Category_Playlist:
                    PlayListViewModel playlistVm = this.GetPlayListViewModel();
                    if (playlistVm != null)
                    {
                        PlayListDetailViewModel playSelect = this.CheckIsSmartPlaylist();
                        // Smart playlists are turned away here; the master and purchases playlists
                        // pass this check.
                        if (playSelect != null && !playSelect.IsSmartPlaylist)
                        {
                            List<Track> exportTracks = null;
                            IEnumerable<Track> trackQuery = playlistVm.PlaylistMediaTracks.Where(t => t.IsSelected == true).Select(t => t.TrackEntity.Track);

                            if (trackQuery != null)
                            {
                                exportTracks = trackQuery.ToList();
                            }
                            if (exportTracks != null && exportTracks.Count() > 0)
                            {
                                if (CommonTool.ConfirmDelete(exportTracks.Count))
                                {
                                    bool bCheckPod = false;
                                    if (iPod != null && iPod.DeviceInfo.IsAirSync)
                                    {
                                        bCheckPod = CommonTool.CheckAirSyncProcess();
                                    }
                                    else
                                    {
                                        bCheckPod = true;
                                    }
                                    if (bCheckPod)
                                    {
                                        // For the master or purchases playlist, DeleteTrack
                                        // deletes the tracks from the device. For any other
                                        // playlist, RemoveTrackFromList only takes them off that
                                        // playlist, by its Id.
                                        if (playSelect.IsMaster || playSelect.IsPurchases)
                                        {
                                            tmpProcedure = new DeleteTrack(this.IdentifyKey, exportTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()));
                                            // The true argument is what distinguishes this
                                            // procedure view model from the remove-from-playlist
                                            // one below.
                                            procedureVM = new ProcedureViewModel(tmpProcedure, playlistVm, true, procedureView);
                                            procedureView.DataContext = procedureVM;
                                            procedureView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            procedureView.ShowDialog();
                                        }
                                        else
                                        {
                                            tmpProcedure = new RemoveTrackFromList(this.IdentifyKey, exportTracks, playSelect.Id);
                                            procedureVM = new ProcedureViewModel(tmpProcedure, playlistVm, procedureView);
                                            procedureView.DataContext = procedureVM;
                                            procedureView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            procedureView.ShowDialog();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                CommonTool.NoSelectMessage();
                            }
                        }
                        else if (playSelect != null)
                        {
                            // Reached only for smart playlists. If the playlist is also the
                            // purchases list, the purchases text replaces the smart-playlist text.
                            string tips = "";
                            if (playSelect.IsSmartPlaylist)
                            {
                                tips = string.Format(LanguageResManager.GetResourceValue("Playlist_SmartPlaylist_Tips"), playSelect.Name);
                            }
                            if (playSelect.IsPurchases)
                            {
                                tips = string.Format(LanguageResManager.GetResourceValue("Playlist_PurchasesPlaylist_Tips"), playSelect.Name);
                            }
                            CommonTool.NoSelectMessage(tips);
                        }
                    }
                    break;
            }
            SysLog.LogMessager.WriteInfo(string.Format("-------------------End {0} Device Delete-----------------", this.MenuResKey.ToString()));
        }

        /// <summary>
        /// 转换传输模块, 将左侧菜单分类转为机器设备内部分类
        /// </summary>
        private Nodes GetToNodes()
        {
            // Playlist, Photos, Summary and the iTunes-library categories have no case and map to
            // Nodes.Root.
            Nodes tmpNode;
            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                    tmpNode = Nodes.Music;
                    break;
                case LeftTreeNodesEnum.Category_Movies:
                    tmpNode = Nodes.Movies;
                    break;
                case LeftTreeNodesEnum.Category_TVShow:
                    tmpNode = Nodes.TvShows;
                    break;
                case LeftTreeNodesEnum.Category_MusicVideo:
                    tmpNode = Nodes.MusicVideos;
                    break;
                case LeftTreeNodesEnum.Category_PodCasts:
                    tmpNode = Nodes.PodCasts;
                    break;
                case LeftTreeNodesEnum.Category_iTunesU:
                    tmpNode = Nodes.iTunesU;
                    break;
                case LeftTreeNodesEnum.Category_Audiobook:
                    tmpNode = Nodes.Audiobook;
                    break;
                case LeftTreeNodesEnum.Category_Ringtone:
                    tmpNode = Nodes.Ringtones;
                    break;
                case LeftTreeNodesEnum.Category_Applications:
                    tmpNode = Nodes.Applications;
                    break;
                case LeftTreeNodesEnum.Category_VoiceMemos:
                    tmpNode = Nodes.VoiceMemos;
                    break;
                case LeftTreeNodesEnum.Category_iBooks:
                    tmpNode = Nodes.iBooks;
                    break;
                default:
                    tmpNode = Nodes.Root;
                    break;
            }
            return tmpNode;
        }

        // select devices xmlDB identify
        private string SelectDeviceIdentify(List<string> DevicesIdentityList)
        {
            // Returns an empty string unless the picker view model reports IsTwoDevices, the
            // dialog is shown and the user confirms with IsToDevice; only then is
            // SelectDeviceIdentity returned. Callers treat the empty string as a cancel.
            string didentify = "";
            ToDeviceWindow _toDeviceWindow = new ToDeviceWindow();
            ToDeviceSelectViewModel _toDeviceVM = new ToDeviceSelectViewModel(DevicesIdentityList, _toDeviceWindow);
            _toDeviceWindow.DataContext = _toDeviceVM;
            _toDeviceWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
            if (_toDeviceVM.IsTwoDevices)
            {
                _toDeviceWindow.ShowDialog();
                if (_toDeviceVM.IsToDevice)
                {
                    didentify = _toDeviceVM.SelectDeviceIdentity;
                }
            }
            return didentify;
        }
        /// <summary>
        /// Only gated editions see the window, and they see it before the count is checked, even
        /// when the limit is not reached. Returns true only when the destination has reached its
        /// import limit.
        /// </summary>
        private bool CheckiTunesOpenInformationWindow(string didenify, TransferUI.ViewModel.ShareViewModel.TransferType transfertype)
        {
            RegisterInfo.SoftwareInfo sInfo = SoftwareInfo.getInstence();
            // Gated editions are those that are not the Mac program type, not registered and not
            // split-pro free; all others return false without a window.
            if (sInfo.ProgramBaseInfo.AppType != ProgramType.Mac && (!sInfo.IsRegister) && (!sInfo.IsProSplitFree))
            {
                InformationWindow harassWindow = new InformationWindow();
                harassWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                InformationViewModel informationvm = new InformationViewModel(harassWindow, InformationType.harass, transfertype, didenify);
                harassWindow.DataContext = informationvm;
                harassWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                harassWindow.ShowDialog();
                if (TransLimitManager.IsReachImportLimitedCnt(didenify))
                {
                    return true;
                }
            }
            return false;
        }

        // check device limited number and show limited information
        private bool CheckOpenInformationWindow(string sidentify, string didentify)
        {
            // Uses the same edition gate. After the window closes,
            // TransLimitManager.IsReachToDeviceLimitedCnt decides for the source and destination
            // pair.
            RegisterInfo.SoftwareInfo sInfo = SoftwareInfo.getInstence();
            // not mac version(free program need  import limited) and not register version(free program need import limited), should check import limited
            if (sInfo.ProgramBaseInfo.AppType != ProgramType.Mac && (!sInfo.IsRegister) && (!sInfo.IsProSplitFree))
            {
                InformationWindow harassWindow = new InformationWindow();
                InformationViewModel informationvm = new InformationViewModel(harassWindow, InformationType.harass, sidentify, didentify);
                harassWindow.DataContext = informationvm;
                harassWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                harassWindow.ShowDialog();
                if (TransLimitManager.IsReachToDeviceLimitedCnt(sidentify, didentify))
                {
                    return true;
                }
            }
            return false;
        }
        // check transfer limited number and show limited information
        private bool CheckOpenInformationWindow(string sidentify, TransferUI.ViewModel.ShareViewModel.TransferType transfertype)
        {
            // Same gate. Export checks the export limit and every other transfer type checks the
            // import limit, both counted for this one device key.
            RegisterInfo.SoftwareInfo sInfo = SoftwareInfo.getInstence();
            // not mac version(free program need  import limited) and not register version(free program need import limited), should check import limited
            if (sInfo.ProgramBaseInfo.AppType != ProgramType.Mac && (!sInfo.IsRegister) && (!sInfo.IsProSplitFree))
            {
                InformationWindow harassWindow = new InformationWindow();
                InformationViewModel informationvm = new InformationViewModel(harassWindow, InformationType.harass,transfertype, sidentify);
                harassWindow.DataContext = informationvm;
                harassWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                harassWindow.ShowDialog();
                if (transfertype == TransferUI.ViewModel.ShareViewModel.TransferType.Export)
                {
                    if (TransLimitManager.IsReachExportLimitedCnt(sidentify))
                    {
                        return true;
                    }
                }
                else
                {
                    if (TransLimitManager.IsReachImportLimitedCnt(sidentify))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

       
        /// <summary>
        /// isNoUse true means the free use is already spent, so the window offers Buynow and loads
        /// the used-up content; false offers TryThisFeature. Returns the view model's IsExecute
        /// after the modal window closes; the buy-now callers do not read it.
        /// </summary>
        private bool OpenButtonInformationWindow(UseTypeEnum userType, bool isNoUse)
        {
            FreeHarassWindow freeHarassWindow = new FreeHarassWindow();
            FreeHarassViewModel freeHarassVM = null;
            if (isNoUse)
            {
                freeHarassVM = new FreeHarassViewModel(freeHarassWindow, userType, ShareViewModel.HarassButtonType.Buynow,false);
                freeHarassVM.LoadHarassContent(true);
            }
            else
            {
                 freeHarassVM = new FreeHarassViewModel(freeHarassWindow, userType, ShareViewModel.HarassButtonType.TryThisFeature,false);
                 freeHarassVM.LoadHarassContent(false);
            }
            
            freeHarassWindow.DataContext = freeHarassVM;
            freeHarassWindow.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
            freeHarassWindow.ShowDialog();
            return freeHarassVM.IsExecute;
        }

        //检查是否是SmartPlaylist
        private PlayListDetailViewModel CheckIsSmartPlaylist()
        {
            // The name notwithstanding, nothing here tests smartness. It returns the first
            // selected entry of PlaylistTracks, or null, and callers read IsSmartPlaylist,
            // IsPurchases, IsMaster and Id from it.
            PlayListDetailViewModel tmpPlaySelect = null;
            PlayListViewModel playListVM = GetPlayListViewModel();
            IEnumerable<PlayListDetailViewModel> playSelect = playListVM.PlaylistTracks.Where(p => p.IsSelected == true);
            if (playSelect != null && playSelect.Count() > 0)
            {
                tmpPlaySelect = playSelect.First();
            }
            return tmpPlaySelect;
        }

        #region Get ViewModel

        /// <summary>
        /// 获取Application 左侧菜单VM
        /// </summary>
        private ApplicationViewModel GetAppViewModel()
        {
            // Besides the lookup, each call copies six app settings from the device's
            // AppConfigPlist into the view model, so every caller sees the device's current
            // configuration.
            ApplicationViewModel appViewModel = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> viewModelSDictionary = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (viewModelSDictionary.ContainsKey(this.MenuTitle))
                {
                    appViewModel = viewModelSDictionary[this.MenuTitle] as ApplicationViewModel;
                }
            }
            CalrivioPodLib.IPod xPodPodInfo = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            if (xPodPodInfo != null)
            {
                CalrivioPodLib.ConfigerPlists.AppConfigPlist appConfig = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(xPodPodInfo);
                appViewModel.ExportToiTunesType = appConfig.AppExportToiTunesType;
                appViewModel.ExportToPCType = appConfig.AppExportToPCType;
                appViewModel.ExportToDeviceType = appConfig.AppExportToDeviceType;
                appViewModel.IsImportJustData = appConfig.IsAppImportJustData;
                appViewModel.IsUpgrade = appConfig.IsAppUpgrade;
                appViewModel.IsDowngrade = appConfig.IsAppDowngrade;
            }
            return appViewModel;
        }

        /// <summary>
        /// 获取PlayList 左侧菜单VM
        /// </summary>
        private PlayListViewModel GetPlayListViewModel()
        {
            // Returns null when the device has no entry, when the title has no entry, or when the
            // entry is not a PlayListViewModel, because the as-cast yields null for any other
            // type.
            PlayListViewModel plViewModel = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> viewModelSDictionary = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (viewModelSDictionary.ContainsKey(this.MenuTitle))
                {
                    plViewModel = viewModelSDictionary[this.MenuTitle] as PlayListViewModel;
                }
            }
            return plViewModel;
        }

        /// <summary>
        /// 获取VoiceMemos 左侧菜单VM
        /// </summary>
        private VoiceMemosViewModel GetVoiceMemosViewModel()
        {
            // Same two-key lookup, returning null unless the entry is a VoiceMemosViewModel.
            VoiceMemosViewModel voiceMemoViewModel = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> viewModelSDictionary = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (viewModelSDictionary.ContainsKey(this.MenuTitle))
                {
                    voiceMemoViewModel = viewModelSDictionary[this.MenuTitle] as VoiceMemosViewModel;
                }
            }
            return voiceMemoViewModel;
        }

        /// <summary>
        /// get summaryVM for this.MenuTitle
        /// </summary>
        private DeviceInfoViewModel GetDeviceInfoViewModel()
        {
            // Same two-key lookup, returning null unless the entry is a DeviceInfoViewModel.
            DeviceInfoViewModel deviceInfoViewModel = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> viewModelSDictionary = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (viewModelSDictionary.ContainsKey(this.MenuTitle))
                {
                    deviceInfoViewModel = viewModelSDictionary[this.MenuTitle] as DeviceInfoViewModel;
                }
            }
            return deviceInfoViewModel;
        }

        private iTunesLibViewModel GetiTunesLibViewModel()
        {
            // Not keyed by device or title. The single library view model is the DataContext of
            // the main window's iTuneslibViewControl, and the result is null when the main window
            // view model or that control is absent.
            iTunesLibViewModel tmpiTunesLibViewModel = null;

            MainWindowViewModel main = TransferUI.Utilities.MainViewManager.getInstence().MainWindowVm;
            if (main != null)
            {
                TransferUI.View.iTunesLibView mainiTunesLib = main.iTuneslibViewControl;
                if (mainiTunesLib != null)
                {
                    tmpiTunesLibViewModel = mainiTunesLib.DataContext as iTunesLibViewModel;
                }
            }
            return tmpiTunesLibViewModel;
        }

        private PhotosViewModel GetPhotosViewModel()
        {
            // Same two-key lookup, with extra null checks on DevicesViewModel, its dictionary and
            // the inner dictionary.
            PhotosViewModel photosViewModel = null;

            if (this.DevicesViewModel != null && this.DevicesViewModel.DictionaryDeviceControl != null)
            {
                if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
                {
                    Dictionary<string, ViewModelBase> viewModelSDictionary = this.DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                    if (viewModelSDictionary != null)
                    {
                        if (viewModelSDictionary.ContainsKey(this.MenuTitle))
                        {
                            photosViewModel = viewModelSDictionary[this.MenuTitle] as PhotosViewModel;
                        }
                    }
                }
            }
            return photosViewModel;
        }

        /// <summary>
        /// get left menu mediaviewmodel
        /// </summary>
        private MediaListViewModel GetMediaViewModel()
        {
            // For non-media categories the entry is another view model type and the as-cast
            // returns null. That is why Export can call this before it knows the category.
            MediaListViewModel mediaLvModel = null;
            if (this.DevicesViewModel != null && this.DevicesViewModel.DictionaryDeviceControl != null)
            {
                if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
                {
                    Dictionary<string, ViewModelBase> viewModelSDictionary = this.DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                    if (viewModelSDictionary != null)
                    {
                        if (viewModelSDictionary.ContainsKey(this.MenuTitle))
                        {
                            mediaLvModel = viewModelSDictionary[this.MenuTitle] as MediaListViewModel;
                        }
                    }
                }
            }
            return mediaLvModel;
        }

        private MediaListViewModel GetMediaViewModel(string identifyKey)
        {
            // Same lookup against another device key but with this menu's title, so a destination
            // yields the list of the same category.
            MediaListViewModel mediaLvModel = null;
            if (this.DevicesViewModel != null && this.DevicesViewModel.DictionaryDeviceControl != null)
            {
                if (this.DevicesViewModel.DictionaryDeviceControl.ContainsKey(identifyKey))
                {
                    Dictionary<string, ViewModelBase> viewModelSDictionary = this.DevicesViewModel.DictionaryDeviceControl[identifyKey];
                    if (viewModelSDictionary != null)
                    {
                        if (viewModelSDictionary.ContainsKey(this.MenuTitle))
                        {
                            mediaLvModel = viewModelSDictionary[this.MenuTitle] as MediaListViewModel;
                        }
                    }
                }
            }
            return mediaLvModel;
        }
        #endregion

        #region if user use free version, check and add use number 
        /// <summary>
        /// check func is limite
        /// </summary>
        private bool CheckSplitProIsUse(UseTypeEnum userType,bool isiTunes)
        {
            // Returns whether the free trial of a feature is already spent: true only when the
            // device file, or the shared iTunes file, holds an entry named after userType whose
            // IsUseNum is above zero. Example: {toDevice: {IsUseNum: 1}} gives true for toDevice
            // and false for toiTunes. A missing file, an empty path, an unreadable plist or a
            // missing key all give false.
            bool isUse = false;
            string recordFilePath = "";
            if (isiTunes)
            {
                recordFilePath = GetRecordiTunesFilePath();
            }
            else
            {
                recordFilePath = GetRecordFilePath();
            }
            
            if (File.Exists(recordFilePath))
            {
                object oDatadict = null;
                try
                {
                    // Read errors are swallowed, which leaves oDatadict null and the result false.
                    oDatadict = ToolsHelper.Plist.PListReadWrite.readPlist(recordFilePath);
                }
                catch (Exception exception)
                {
                }
                if (oDatadict != null)
                {
                    // Side effect: datadict now holds this file's content until
                    // CommandRecordMethod or another check reads a file.
                    datadict = oDatadict as Dictionary<string, object>;
                    string tmpType = userType.ToString();
                    if (datadict != null && datadict.ContainsKey(tmpType))
                    {
                        Dictionary<string, object> itemDict = datadict[tmpType] as Dictionary<string, object>;
                        if (itemDict.ContainsKey("IsUseNum"))
                        {
                            // Convert.ToInt32 accepts the numeric type the plist reader returns,
                            // so a stored 0 counts as unused and any positive value as used.
                            int useNumber = Convert.ToInt32(itemDict["IsUseNum"]);
                            if (useNumber > 0)
                            {
                                isUse = true;
                            }
                            else
                            {
                                isUse = false;
                            }
                        }
                        else
                        {
                            isUse = false;
                        }
                    }
                    else
                    {
                        isUse = false;
                    }
                }
                else
                {
                    isUse = false;
                }
            }
            return isUse;
        }

        /// <summary>
        /// check is able to execute
        /// </summary>
        private bool CheckSoftwareIsSqliteFree(UseTypeEnum useTypeEnum)
        {
            // Returns whether the feature may run, and is true by default. For an unregistered
            // split-pro free build it is false once the trial is used (after the buy-now window);
            // otherwise it is the try-this-feature window's IsExecute.
            bool isSqlite = true;
            ToolsHelper.RegisterInfo.SoftwareInfo sInfo = SoftwareInfo.getInstence();
            if (sInfo.IsProSplitFree && (!sInfo.IsRegister))
            {
                if (CheckSplitProIsUse(useTypeEnum,false))
                {
                    OpenButtonInformationWindow(useTypeEnum, true);
                    isSqlite = false;
                }
                else
                {
                    isSqlite=OpenButtonInformationWindow(useTypeEnum, false);
                }
            }
            return isSqlite;
        }

        private string GetRecordFilePath()
        {
            // Builds app-data path / config folder / device SerialNumber / UseConfig.plist. Only
            // the serial-number folder is created. If the device is unknown, or the app-data path
            // or config folder does not exist, the result is an empty string.
            string recordFilePath = "";
            CalrivioPodLib.IPod iPod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            if (iPod != null)
            {
                string appdataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                if (Directory.Exists(appdataPath))
                {
                    string iMobileConfig = Path.Combine(appdataPath, "calriVioConfig");
                    if (Directory.Exists(iMobileConfig))
                    {
                        string serialNumber = iPod.DeviceInfo.SerialNumber;
                        string deviceConfig = Path.Combine(iMobileConfig, serialNumber);
                        if (!Directory.Exists(deviceConfig))
                        {
                            Directory.CreateDirectory(deviceConfig);
                        }
                        recordFilePath = Path.Combine(deviceConfig, "UseConfig.plist");
                    }
                }
            }
            return recordFilePath;
        }

        private string GetRecordiTunesFilePath()
        {
            // One file shared by all devices, UseiTunesConfig.plist, directly in the config
            // folder. Returns an empty string when either folder is missing, and creates nothing.
            string recordFilePath = "";
            string appdataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
            if (Directory.Exists(appdataPath))
            {
                string iMobileConfig = Path.Combine(appdataPath, "calriVioConfig");
                if (Directory.Exists(iMobileConfig))
                {
                    recordFilePath = Path.Combine(iMobileConfig,"UseiTunesConfig.plist");
                }
            }
            return recordFilePath;
        }

        /// <summary>
        /// record user number to use program
        /// </summary>
        private void RecordUseNumber(UseTypeEnum userType)
        {
            // Uses the per-device file path. Even with an empty path CommandRecordMethod still
            // tries to write, and it logs any failure.
            string recordFilePath =  GetRecordFilePath();
            CommandRecordMethod(recordFilePath, userType);
        }

        /// <summary>
        /// record user number to use program
        /// </summary>
        private void RecordiTunesUseNumber(UseTypeEnum userType)
        {
            // Uses the shared iTunes file, so uses of the iTunes wizard and the iTunes copy count
            // for the library as a whole.
            string recordFilePath = GetRecordiTunesFilePath();
            CommandRecordMethod(recordFilePath, userType);
        }

        private void CommandRecordMethod(string filePath, UseTypeEnum userType)
        {
            // Raises the IsUseNum counter for userType in the plist at filePath, stamps LastDate
            // with the current time, and rewrites the whole file.
            object oDatadict = null;
            try
            {
                if (File.Exists(filePath))
                {
                    oDatadict = ToolsHelper.Plist.PListReadWrite.readPlist(filePath);
                    // If the file exists but the reader returns null, datadict is not reset and
                    // keeps whatever the last read in this instance left there.
                    if (oDatadict != null)
                    {
                        datadict = oDatadict as Dictionary<string, object>;
                    }
                }
                else
                {
                    datadict = null;
                }
            }
            catch (Exception exception)
            {
                datadict = null;
            }
            string tmpType = userType.ToString();
            // When the file is missing or the read threw, the new dictionary holds just this
            // feature, with IsUseNum 1 and LastDate now.
            if (datadict == null)
            {
                datadict = new Dictionary<string, object>();
                Dictionary<string, object> itemDict = new Dictionary<string, object>();
                itemDict.Add("IsUseNum", 1);
                itemDict.Add("LastDate", System.DateTime.Now);
                datadict.Add(tmpType, itemDict);
            }
            else if (datadict.Count > 0)
            {
                // An existing entry has IsUseNum raised by one, so 2 becomes 3, and LastDate
                // refreshed; keys missing from the entry are not added. A feature not yet in the
                // file gets its own entry starting at 1. An existing but empty dictionary takes
                // neither branch and is written back unchanged.
                if (datadict.ContainsKey(tmpType))
                {
                    Dictionary<string, object> itemDict = datadict[tmpType] as Dictionary<string, object>;
                    if (itemDict.ContainsKey("IsUseNum"))
                    {
                        int useNumber = Convert.ToInt32(itemDict["IsUseNum"]);
                        itemDict["IsUseNum"] = (useNumber + 1);
                    }
                    if (itemDict.ContainsKey("LastDate"))
                    {
                        itemDict["LastDate"] = System.DateTime.Now;
                    }
                }
                else
                {
                    Dictionary<string, object> itemDict = new Dictionary<string, object>();
                    itemDict.Add("IsUseNum", 1);
                    itemDict.Add("LastDate", System.DateTime.Now);
                    datadict.Add(tmpType, itemDict);
                }
            }
            try
            {
                // The old file is deleted before writeBinary writes the new one. Any failure here
                // is logged as an error with its stack trace, and the count from this call is not
                // saved.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                ToolsHelper.Plist.PListReadWrite.writeBinary(datadict, filePath);
            }
            catch (Exception excpt)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", excpt.StackTrace, excpt.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }
        #endregion
    }
}
