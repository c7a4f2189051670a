/*
 * Loads the voicemail records of the connected device through the information factory, turns each
 * one into a list row, and keeps two lists: the observable VoiceMailList that the view shows, and
 * the VoiceMailDatas copy of all rows that searches filter from. Refresh and search each open a
 * modal loading window, and its LoadDataEvent starts a worker thread. The worker changes the bound
 * collection through the WPF dispatcher and closes the window when it is done. Exports copy each
 * row's file into a chosen folder and report progress, skips and failures to the shared
 * SingleTransfer and result-data singletons. InitVoicemailData must run before any search, because
 * only the load step creates VoiceMailDatas.
 */
using CalrivioPodLib;
using CalrivioPodLib.Parsers.Information.Factory;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ToolsHelper.SysLog;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.ControlViewModel
{

    /// <summary>
    /// 录音视图的ViewModel
    /// </summary>
    public class VoicemailViewModel : DataBaseViewModel
    {
        #region private variable
        /// <summary>
        /// iPod实例对象
        /// </summary>
        IPod _ipod;

        /// <summary>
        /// 声明语音邮件集合
        /// </summary>
        public List<VoiceMail> VoiceMails;

        /// <summary>
        /// Rows bound to the view; clears and additions go through the dispatcher, and after a
        /// search the list holds just the matching rows instead of all of them.
        /// </summary>
        private ObservableCollection<VoiceMailViewModel> _voiceMailList = new ObservableCollection<VoiceMailViewModel>();

        /// <summary>
        /// 所有语音邮件数据集合
        /// </summary>
       private List<VoiceMailViewModel> VoiceMailDatas;

        /// <summary>
        /// 过度提示窗口
        /// </summary>
       private LoadingWindow _loadingWindow;
        #endregion


        #region public variable
        #region property

        /// <summary>
        /// 语音邮件集合模型
        /// </summary>
        public ObservableCollection<VoiceMailViewModel> VoiceMailList
        {
            get { return _voiceMailList; }
            // Replacing the collection raises a change notice so the view rebinds; VoiceMailDatas
            // is not touched by this setter.
            set
            {
                _voiceMailList = value;
                OnPropertyChanged("VoiceMailList");
            }
        }

        #endregion

        #region Delegate
        /// <summary>
        /// Raised by BackToDeviceManageViewMethod with no arguments; nothing happens when no
        /// handler is attached.
        /// </summary>
        public delegate void BackToManagementHandle();
        public event BackToManagementHandle BackToManagementEvent;

        /// <summary>
        /// Carries the flag parsed by LeafContentMenuItemSwitchMethod from the command parameter.
        /// </summary>
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        #endregion 
        #endregion


        #region Constructor
        /// <summary>
        /// 无参构造函数
        /// </summary>
        public VoicemailViewModel() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipod">iPod实例对象</param>
        /// <param name="menuItem">MenuItemModel对象</param>
        public VoicemailViewModel(IPod ipod, MenuItemModel menuItem)
        {
            // The device and menu model are kept for later loads and exports, which read or write
            // menuItemModel's CountNumber, IsBtnEnabled and ItemCategory.
            this._ipod = ipod;
            menuItemModel = menuItem;
            base.ItemName = menuItem.MenuItemName;
        }
        #endregion


        #region public method
        /// <summary>
        /// Init the voicemail data
        /// </summary>
        public void InitVoicemailData()
        {
            // The factory result is checked for null; if it is null, no query runs and VoiceMails
            // keeps what it held before (null on a first load), so the view shows its empty state.
            IVoiceMail vmAccess = InformationFactory.CreateVoiceMail();
            if (vmAccess != null)
            {
                vmAccess.devicePod = this._ipod;
                try
                {
                    // GetVoicemail is called with 0 on every load, refresh included; an exception
                    // is only logged and leaves VoiceMails unchanged.
                    VoiceMails = vmAccess.GetVoicemail(0);
                }
                catch (Exception ex)
                {

                    LogMessager.WriteInfo("Query Device Voicemail Is Error. Exception:" + ex.Message);
                }
            }
            if (VoiceMails != null && VoiceMails.Count > 0)
            {
                LogMessager.WriteInfo(String.Format("there are {0} voicemails", VoiceMails.Count()));
                // The menu count changes only when there is at least one record; with none it
                // keeps its earlier value, which GetExportCount later returns.
                menuItemModel.CountNumber = VoiceMails.Count;
            }
            else
            {
                LogMessager.WriteInfo(String.Format("there are {0} voicemails", 0));
            }
            // Rows are rebuilt even after a failed query, and the menu button is enabled in every
            // case.
            LoadVoicemailData();
            menuItemModel.IsBtnEnabled = true;
        }


        /// <summary>
        /// Load the View Model Data
        /// </summary>
        public override void LoadViewModelData()
        {
            
        }
        #endregion


        #region implementation Method
        /// <summary>
        /// 加载语音邮件数据
        /// </summary>
        private void LoadVoicemailData()
        {
            // WPF needs changes to a bound ObservableCollection on the UI thread, and this method
            // also runs on the refresh worker thread, so clearing and adding go through Invoke.
            Application.Current.Dispatcher.Invoke(new Action(()=>
            {
                if (VoiceMailList.Count > 0)
                {
                    VoiceMailList.Clear();
                }
            }));

            // IsHasData is Visible for a null or empty record list and Collapsed otherwise; it is
            // set again below from the rows actually added.
            if (VoiceMails != null)
            {
                if (VoiceMails.Count == 0)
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
            if (VoiceMails != null && VoiceMails.Count > 0)
            {
                foreach (VoiceMail vm in VoiceMails)
                {
                    VoiceMailViewModel voicemailVM = new VoiceMailViewModel();
                    voicemailVM.Name = vm.Sender;
                    // Date holds seconds since 1970 and is shown in yyyy-MM-dd HH:mm:ss form with
                    // a 24-hour clock.
                    DateTime time = ToolsHelperView.GetDateTimeFromTimeStamp1970(vm.Date);
                    voicemailVM.Date = time.ToString("yyyy-MM-dd HH:mm:ss");
                    voicemailVM.Duration = GetTimeDuration(vm.Duration);
                    voicemailVM.Size = vm.FileSize;
                    // Only the flag values "3" and "2" map to a localized state text; any other
                    // value leaves State as an empty string.
                    if (vm.Flags == "3")
                    {
                        voicemailVM.State = LanguageResManager.GetResourceValue("voicemail_id_1");
                    }
                    if (vm.Flags == "2")
                    {
                        voicemailVM.State = LanguageResManager.GetResourceValue("voicemail_id_2");
                    }
                    voicemailVM.Path = vm.FilePath;
                    // A size of zero or less marks the file as missing, which switches the row's
                    // tooltip to the not-exist message.
                    if (vm.FileSize <= 0)
                    {
                        voicemailVM.IsFileExist = false;
                    }
                    else
                    {
                        voicemailVM.IsFileExist = true;
                    }
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        VoiceMailList.Add(voicemailVM);
                    }));
                }
                if (VoiceMailList != null)
                {
                    if (VoiceMailList.Count == 0)
                    {
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        // Preselecting the first row makes CanExecuteCommand return true, so the
                        // export command is enabled right after loading.
                        VoiceMailList.First().IsSelected = true;
                        IsHasData = Visibility.Collapsed;
                    }
                }
            }
            // A copy of all rows taken before any search; searching filters from it and clearing
            // the search restores from it.
            VoiceMailDatas = new List<VoiceMailViewModel>(VoiceMailList);
            // Totals are taken from the rows now shown.
            StatisticalMail();
        }

        private ICommand _backToDeviceManageViewCommand;
        /// <summary>
        /// 返回设备管理页面指令绑定
        /// </summary>
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                // A new RelayCommand is built on every read of this property.
                return new RelayCommand((param) => { this.BackToDeviceManageViewMethod(); });
            }
            set
            {
                _backToDeviceManageViewCommand = value;
            }
        }
        private ICommand _leafContentMenuItemsVisiableCommand;

        public ICommand LeafContentMenuItemsVisiableCommand
        {
            // The parameter is passed on as a string; a parameter that is not a string becomes
            // null and so means false.
            get { return new RelayCommand((param) => {; this.LeafContentMenuItemSwitchMethod(param as String); });  }
            set { _leafContentMenuItemsVisiableCommand = value; }
        }

        private ICommand _exportToPcCommand;
        /// <summary>
        /// 导出到PC端命令
        /// </summary>
        public ICommand ExportToPcCommand
        {
            // The can-execute check enables export only while at least one shown row is selected.
            get { return new RelayCommand((param) => { ExportSelectedItemsToPC(); }, (param) => { return CanExecuteCommand(param); }); }
            set { _exportToPcCommand = value; }
        }

        private ICommand _refreshCommand;
        /// <summary>
        /// 刷新数据命令
        /// </summary>
        public ICommand RefreshCommand
        {
            get { return new RelayCommand((param) => { this.RefreshVoiceMailCommand(); })
            ; }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        /// <summary>
        /// 刷新列表数据
        /// </summary>
        private void RefreshVoiceMailCommand()
        {
            // ShowDialog blocks this thread until the window is closed, so the LoadDataEvent
            // handler is attached before the window is shown; the worker in OnLoadDataEvent closes
            // it.
            _loadingWindow = new LoadingWindow(TipsType.Refresh);
            MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
            if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
            {
                // Tag gets the current device's serial number only when a device is available;
                // otherwise it stays unset.
                _loadingWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
            }
            MainViewManager viewManager = MainViewManager.getInstence();
            if (viewManager.MainWindowObject != null)
            {
                _loadingWindow.Owner = viewManager.MainWindowObject;
            }
            _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
            _loadingWindow.ShowDialog();
        }

        /// <summary>
        /// 开始刷新
        /// </summary>
        private void OnLoadDataEvent()
        {
            // The query and the row rebuild run off the UI thread so the modal loading window
            // stays responsive.
            System.Threading.Thread th = new Thread(()=>
            {
                IVoiceMail vmAccess = InformationFactory.CreateVoiceMail();
                if (vmAccess != null)
                {
                    vmAccess.devicePod = this._ipod;
                    try
                    {
                        VoiceMails = vmAccess.GetVoicemail(0);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Query Device Voicemail Is Error. Exception:" + ex.Message);
                    }
                }
                LoadVoicemailData();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadingWindow != null)
                    {
                        // Unsubscribing, closing and clearing the shared field happen on the UI
                        // thread, so a later refresh or search starts with a new window.
                        _loadingWindow.LoadDataEvent -= OnLoadDataEvent;
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }
                }));
            });
            th.Name = "refresh_voicemail";
            th.Start();
        }
        #endregion

        #region event handle          
        /// <summary>
        /// 返回设备管理页面执行方法
        /// </summary>
        public  void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }

        public void LeafContentMenuItemSwitchMethod(String para)
        {
            if (this.LeafContentSwitchMenuVisibilityEvent != null)
            {
                // Only the exact lowercase string "true" gives true; null, "True" or any other
                // text gives false.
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
        /// 获取持续时间(秒)
        /// </summary>
        /// <param name="duration"></param>
        public static string GetTimeDuration(double duration)
        {
            // Hours and minutes are taken off in turn and the rest fills the seconds, and the
            // minute part defaults to "00:". For 45 the result is "00:" + "45" = "00:45", for 5 it
            // is "00:05", and for 0 or less only "00:" is returned.
            string hour = "";
            string minue = "00:";
            string sencond = "";
            string time = "";
            if (duration >= 3600)
            {
                hour = Convert.ToString((int)(duration / 3600)) + ":";
                duration = duration % 3600;
            }
            if (duration >= 60)
            {
                minue = ((int)(duration / 60)).ToString("00") + ":";
                duration = duration % 60;
            }
            if (duration >= 10)
            {
                sencond = Convert.ToString(duration / 1);
            }
            else if (duration > 0 || hour != "" || minue != "00:")
            {
                sencond = "0" + Convert.ToString(duration / 1);
            }
            time = hour + minue + sencond;
            return time;
        }
        #endregion

        /// <summary>
        /// 统计
        /// </summary>
        private void StatisticalMail()
        {
            //媒体个数
            int count = VoiceMailList.Count;
            //媒体大小
            long allTime =  VoiceMailList.Sum(v => v.Size);
            // Passes the number of shown rows and the sum of their Size values to the base
            // statistics.
            StatisticalDatas(count, allTime);
        }

        #region Export event
        /// <summary>
        /// 是否可执行命令
        /// </summary>
        /// <param name="par">参数</param>
        /// <returns>true或false</returns>
        bool CanExecuteCommand(Object par)
        {
            // Returns true as soon as one shown row is selected; an empty list or no selection
            // gives false.
            if (this.VoiceMailList != null && this.VoiceMailList.Count > 0)
            {
                foreach (VoiceMailViewModel vmModel in this.VoiceMailList)
                {
                    if (vmModel.IsSelected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 导出到PC
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            if (CanExecuteCommand(null))
            {
                bool isExportContinue = true;

                // Unregistered copies first show the registration window, and its result decides
                // whether the export goes on.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    //授权窗体
                    ProgramValidTools pvtools = ProgramValidTools.getInstance();
                    isExportContinue = pvtools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }

                if (isExportContinue)
                {
                    SingleTransfer transfer = SingleTransfer.GetInstance();
                    transfer.TransferType = OperatingType.toPC;
                    // DoTransfer runs only when the transfer window was prepared, and its worker
                    // thread is started before ShowTransferWindow is called.
                    bool isExportSuccess = transfer.PrepareTransferWindow(IsDragExport);
                    if (isExportSuccess)
                    {
                        DoTransfer();
                        transfer.ShowTransferWindow();
                    }
                }
            }
        } 

        /// <summary>
        /// 导出选择项
        /// </summary>
        private void DoTransfer()
        {
            // The selection is read on the calling thread before the worker starts, so later
            // selection changes do not affect this export.
            List<VoiceMailViewModel> tracks = GetSelectedItems();

            Thread thread = new Thread(()=>
            {
                SingleTransfer transfer = SingleTransfer.GetInstance();

                if (tracks != null && tracks.Count > 0)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools pvtools = ProgramValidTools.getInstance();
                        // Unregistered copies export only the first FreeItems rows: with 8
                        // selected and FreeItems 5, rows 0 to 4 are copied and IsExceedLimit is
                        // set.
                        if (tracks.Count > pvtools.FreeItems)
                        {
                            transfer.IsExceedLimit = true;
                            tracks = tracks.GetRange(0, pvtools.FreeItems);
                        }
                    }
                    //准备数据
                    transfer.PrepareData(tracks.Count());
                    // PrepareData gets the count after the cap, so the progress total matches the
                    // rows actually processed.
                    transfer.PrepareDataComplted();
                    string exportFolder = null;
                    // A drag export uses the drop folder when one was given and otherwise leaves
                    // exportFolder null; a normal export asks the transfer for the folder of this
                    // menu category.
                    if (IsDragExport)
                    {
                        if (!string.IsNullOrEmpty(DragExportFolderPath))
                        {
                            exportFolder = DragExportFolderPath;
                        }
                    }
                    else
                    {
                        exportFolder = transfer.GetExportPath(menuItemModel.ItemCategory);
                    }

                    transfer.OnCurrentState(LanguageResManager.GetResourceValue("voiceMail_id_0"), MenuItemCategory.VoiceMail);
                    transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("voiceMail_id_0"));
                    LogMessager.WriteInfo("export directory:" + exportFolder);
                    LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + ", " + tracks.Count() + " Items-------------------------");
                    foreach (VoiceMailViewModel track in tracks)
                    {
                        transfer.OnprogressMessage(track.Name);
                        // Once IsBreak is set, each remaining row is recorded as skipped and is
                        // not counted as completed.
                        if (transfer.IsBreak)
                        {
                            CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(track.Name);
                            continue;
                        }
                        // A missing file is recorded as failed but is still counted as completed
                        // below.
                        if (System.IO.File.Exists(track.Path))
                        {
                            string srcFile = track.Path;
                            string fileName = System.IO.Path.GetFileName(srcFile);
                            // The file name is passed through CorrectFileName before it is joined
                            // with the export folder.
                            string validFileName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(fileName);
                            string destFile = System.IO.Path.Combine(exportFolder, validFileName);
                            try
                            {
                                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_14") + fileName + "...");
                                // File.Copy without overwrite throws IOException when the
                                // destination exists; that and other IO errors are logged and
                                // recorded as failed, and the row still counts as completed.
                                System.IO.File.Copy(srcFile, destFile);
                            }
                            catch (System.IO.IOException copyError)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo("copy file Error:" + copyError.ToString());
                                CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddFailedToCollection(track.Path);
                            }
                        }
                        else {
                            CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddFailedToCollection(track.Path, "MSG_TranResult_Failed_Not_Existed");
                        }
                        transfer.OneItemCompleted(track.Name);
                        transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + track.Name);
                    }
                    LogMessager.WriteInfo("Step:export selected voice mail to pc over");
                    if (IsDragExport)
                    {
                        string deskTop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        // The drop folder is compared with the desktop path case-insensitively
                        // through ToLower, and only a match refreshes the desktop.
                        if (DragExportFolderPath.ToLower() == deskTop.ToLower())
                        {
                            ToolsHelperView.RefreshDeskTop();
                        }
                    }
                }

                // These steps run even when nothing was selected, so the transfer always completes
                // and the drag state is reset for the next export.
                transfer.TransferCompleted(IsDragExport);
                LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Completed!-------------------------");
                IsDragExport = false;
                DragExportFolderPath = string.Empty;
            });
            thread.Start();
        }

        private List<VoiceMailViewModel> GetSelectedItems()
        {
            List<VoiceMailViewModel> items = new List<VoiceMailViewModel>();
            // Keeps the order of the shown list, which after a search holds only the matching
            // rows.
            foreach (VoiceMailViewModel track in VoiceMailList)
            {
                if (track.IsSelected)
                {
                    items.Add(track);
                }
            }
            return items;
        }

        public override int GetExportCount()
        {
            // Returns the record count stored by InitVoicemailData, not the number of rows now
            // shown.
            return this.menuItemModel.CountNumber;
        }

        /// <summary>
        /// 导出全部项到pc
        /// </summary>
        public override void ExportAllToPc()
        {
            // Runs on the caller's thread and iterates VoiceMailList, so after a search only the
            // shown rows are exported.
            SingleTransfer transfer = SingleTransfer.GetInstance();
            //导出文件夹目录
            string exportFolder = transfer.GetExportPath(this.menuItemModel.ItemCategory);
            if (this.VoiceMailList != null && this.VoiceMailList.Count > 0)
            {
                // If the transfer was already stopped, every row is recorded as skipped and
                // nothing is copied.
                if (transfer.IsBreak)
                {
                    foreach (VoiceMailViewModel track in VoiceMailList)
                    {
                        CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(track.Name);
                    }
                    return;
                }

                transfer.OnCurrentState(LanguageResManager.GetResourceValue("voiceMail_id_0"), MenuItemCategory.VoiceMail);
                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("voiceMail_id_0"));
                LogMessager.WriteInfo("export directory:" + exportFolder);
                LogMessager.WriteInfo("Step:export all voicemail to pc");
                foreach (VoiceMailViewModel vm in this.VoiceMailList)
                {
                    transfer.OnprogressMessage(vm.Name);
                    if (transfer.IsBreak)
                    {
                        CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(vm.Name);
                        continue;
                    }
                    if (System.IO.File.Exists(vm.Path))
                    {
                        string srcFile = vm.Path;
                        string fileName = System.IO.Path.GetFileName(srcFile);
                        string validFileName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(fileName);
                        string destFile = System.IO.Path.Combine(exportFolder, validFileName);
                        try
                        {
                            transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_14") + fileName + "...");
                            System.IO.File.Copy(srcFile, destFile);
                        }
                        catch (System.IO.IOException copyError)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("copy file Error:" + copyError.ToString());
                        }
                    }
                    else
                    {
                        CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddFailedToCollection(vm.Path, "MSG_TranResult_Failed_Not_Existed");
                    }
                    transfer.OneItemCompleted(vm.Name);
                    // The loop stops once the transfer's completed count reaches its total, so no
                    // finished message is sent for that last row.
                    if (transfer.CurrentItems == transfer.TotalItems)
                    {
                        break; ;
                    }
                    transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + vm.Name);
                }

                LogMessager.WriteInfo("Step:export all voice mail succeed");
            }
        }
        /// <summary>
        /// 导出全部项到Itunes
        /// </summary>
        public override void ExportAllToItunes()
        {
        }
        #endregion

        #region search event

        /// <summary>
        /// 按关键字查询数据
        /// </summary>
        /// <param name="searchString"></param>
        public override void SearchData(string searchString)
        {
            // SearchString is stored first because CheckIsSearch and the search worker both read
            // it.
            SearchString = searchString;
            if (CheckIsSearch())
            {
                // The loading window is shown modally with the MSG_Id_3 tip, and OnSearchMediaData
                // runs from its LoadDataEvent.
                _loadingWindow = new LoadingWindow(TipsType.Delete);
                MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                {
                    _loadingWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                string delStr = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadingWindow.SetLoadingTips(delStr);
                _loadingWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSearchMediaData);
                _loadingWindow.ShowDialog();
            }
        }

        /// <summary>
        /// With an empty search string it returns true only when the shown list is filtered, for
        /// example 3 of 10 rows shown; with text it returns true whenever there is any data to
        /// search.
        /// </summary>
        private bool CheckIsSearch()
        {
            bool founded = false;
            int totalCount = VoiceMailDatas.Count;
            if (string.IsNullOrEmpty(this.SearchString))
            {
                if (this.VoiceMailList.Count != totalCount)
                {
                    founded = true;
                }
                else
                {
                    founded = false;
                }
            }
            else
            {
                if (VoiceMailDatas == null || VoiceMailDatas.Count == 0)
                {
                    founded = false;
                }
                else
                {
                    founded = true;
                }
            }
            return founded;
        }

        private void OnSearchMediaData()
        {
            Thread thread = new Thread(()=>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The list is cleared first and then refilled from VoiceMailDatas, with every
                    // change made on the UI thread.
                    this.VoiceMailList.Clear();
                }));
                if (string.IsNullOrEmpty(this.SearchString))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (VoiceMailViewModel media in VoiceMailDatas)
                        {
                            this.VoiceMailList.Add(media);
                        }
                    }));
                }
                else
                {
                    List<VoiceMailViewModel> FindTracks = VoiceMailDatas.FindAll((t) =>
                    {
                        // Both the sender name and the search string are lowercased, so "Ann"
                        // matches "anna".
                        return t.Name.ToLower().Contains(this.SearchString.ToLower());
                    });
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (VoiceMailViewModel media in FindTracks)
                        {
                            this.VoiceMailList.Add(media);
                        }
                    }));
                }
                // IsHasData is set from the result of the search.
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
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadingWindow != null)
                    {
                        // Closing the window ends the ShowDialog call in SearchData.
                        _loadingWindow.Close();
                    }
                }));

            });
            thread.Start();
        }
        #endregion
    }
}
