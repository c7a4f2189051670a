/*
 * Drives the later steps of the transfer wizard: it builds a fixed list of page view models, moves
 * between them on Back and Next, and on Start hands the chosen items to a transfer object shown in
 * a modal progress dialog. WinzardStepManager.getInstence() holds the shared state: step, wizard
 * type, radio type and the source and target identities. Every navigation and transfer method
 * reads that state, and most of them write to it, so it must be current when a command fires.
 * CreatePages must run first, then InitFinishData, because navigation and transfer both read Pages
 * by fixed index and CreateNavigation needs MenuList. Before most transfers an unregistered copy
 * sees the information window, and the transfer-limit check may stop the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.ConfigerPlists;
using System.Collections.ObjectModel;
using CalrivioPodLib.Transfer.MultipleTypeTrans;
using TransferUI.View.Dialog;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Applications;
using CalrivioPodLib.Parsers;
using ToolsHelper.RegisterInfo;
using CalrivioPodLib.CPod;
using System.Windows;
using ToolsHelper.SysLog;

namespace TransferUI.ViewModel.WizardViewModel
{
    public class FinishViewModel : ViewModelBase
    {

        /// <summary>
        /// Owning wizard view model. This class uses it in three ways: it closes the owner's
        /// WintestObject before a transfer, sets IsExecutResult after a progress dialog returns,
        /// and switches the owner's CurrentView back to its first page from BackStartView.
        /// </summary>
        private WizardViewModel _winzardvm;
        /// <summary>
        /// Set by CreatePages from its isiTunesLib argument. StartTransfer reads it to choose
        /// between StartiTunesTransfer and StartDevicesTransfer, and BackWizardPage reads it to
        /// pick which media list to reload.
        /// </summary>
        public bool _isiTunes;

        #region 命令按钮

        private System.Windows.Input.ICommand _backBtnCommand;
        private System.Windows.Input.ICommand _nextBtnCommand;
        private System.Windows.Input.ICommand _startTransferCommand;
        private System.Windows.Input.ICommand _oKBtnCommand;
        private System.Windows.Input.ICommand _cancelBtnCommand;
        /// <summary>
        /// Each read returns a new RelayCommand that runs BackWizardPage; whether Back can be
        /// pressed is controlled through BackButtonVisibility rather than through the command.
        /// </summary>
        public System.Windows.Input.ICommand BackBtnCommand
        {
            get
            {
                return new RelayCommand((param) => { BackWizardPage(); });

            }
            set
            {
                _backBtnCommand = value;
            }
        }
        /// <summary>
        /// Each read returns a new RelayCommand that runs NextWizardPage; OkCommandMethod reaches
        /// the same method, so both buttons share one forward path.
        /// </summary>
        public System.Windows.Input.ICommand NextBtnCommand
        {
            get
            {
                return new RelayCommand((param) => { NextWizardPage(); });

            }
            set
            {
                _nextBtnCommand = value;
                this.OnPropertyChanged("NextBtnCommand");
            }
        }
        /// <summary>
        /// 开始传输命令
        /// </summary>
        public System.Windows.Input.ICommand StartTransferCommand
        {
            // The command calls StartTransfer, which picks the library or the device transfer path
            // from _isiTunes.
            get
            {
                return new RelayCommand((param) => { StartTransfer(); });

            }
            set
            {
                _startTransferCommand = value;
                this.OnPropertyChanged("StartTransferCommand");
            }
        }
        /// <summary>
        /// 限制 OK 按钮
        /// </summary>
        public System.Windows.Input.ICommand OKBtnCommand
        {
            // Runs OkCommandMethod, which advances one step and then hides the OK and Cancel
            // buttons.
            get
            {
                return new RelayCommand((param) => { OkCommandMethod(); });

            }
            set
            {
                _oKBtnCommand = value;
                this.OnPropertyChanged("OKBtnCommand");
            }
        }

        /// <summary>
        /// 限制 cancel 按钮
        /// </summary>
        public System.Windows.Input.ICommand CancelBtnCommand
        {
            // Runs CancelCommadnMethod, which hides OK and Cancel and closes the wizard's
            // WintestObject.
            get
            {
                return new RelayCommand((param) => { CancelCommadnMethod(); });

            }
            set
            {
                _cancelBtnCommand = value;
                this.OnPropertyChanged("CancelBtnCommand");
            }
        }

        #endregion

        #region 按钮属性

        /// <summary>
        /// BackButton可用否
        /// </summary>
        private System.Windows.Visibility _backButtonVisibility;
        /// <summary>
        /// Set by CheckToDevice, BackWizardPage and ShowMenuCrumbsAndButton. BackStartView
        /// collapses it when control returns to the owner's start view.
        /// </summary>
        public System.Windows.Visibility BackButtonVisibility
        {
            get { return _backButtonVisibility; }
            set
            {
                _backButtonVisibility = value;
                this.OnPropertyChanged("BackButtonVisibility");
            }
        }
        /// <summary>
        /// NextButton可用否
        /// </summary>
        private System.Windows.Visibility _nextButtonVisibility;
        /// <summary>
        /// The methods in this class set Next and Start as a pair: when one is shown the other is
        /// collapsed. The exception is BackStartView, which collapses both.
        /// </summary>
        public System.Windows.Visibility NextButtonVisibility
        {
            get { return _nextButtonVisibility; }
            set
            {
                _nextButtonVisibility = value;
                this.OnPropertyChanged("NextButtonVisibility");
            }
        }
        /// <summary>
        /// 开始按钮可用否
        /// </summary>
        private System.Windows.Visibility _transButtonVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Starts collapsed. LoadWinzardFinishContent makes it visible, and so does CheckToDevice
        /// on the Other_Device wizard, whose selection pages are its last step.
        /// </summary>
        public System.Windows.Visibility TransButtonVisibility
        {
            get { return _transButtonVisibility; }
            set
            {
                _transButtonVisibility = value;
                this.OnPropertyChanged("TransButtonVisibility");
            }
        }
        /// <summary>
        /// OK 按钮可用否
        /// </summary>
        private System.Windows.Visibility _oKButtonVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Starts collapsed. Back, OK and Cancel each collapse it again together with
        /// CancelButtonVisibility.
        /// </summary>
        public System.Windows.Visibility OKButtonVisibility
        {
            get { return _oKButtonVisibility; }
            set
            {
                _oKButtonVisibility = value;
                this.OnPropertyChanged("OKButtonVisibility");
            }
        }
        /// <summary>
        /// Cancel 按钮可用否
        /// </summary>
        private System.Windows.Visibility _cancelButtonVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Collapsed on every Back press and by both the OK and Cancel handlers.
        /// </summary>
        public System.Windows.Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set
            {
                _cancelButtonVisibility = value;
                this.OnPropertyChanged("CancelButtonVisibility");
            }
        }
        /// <summary>
        /// Next按钮是否可用 - 选中相应页面，Next按钮可用，否则不可用
        /// </summary>
        private bool _isNextEnabled = true;
        /// <summary>
        /// BackWizardPage sets this true whenever it returns to the transfer-type page, so Next is
        /// usable again on that page.
        /// </summary>
        public bool IsNextEnabled
        {
            get { return _isNextEnabled; }
            set
            {
                _isNextEnabled = value;
                this.OnPropertyChanged("IsNextEnabled");
            }
        }
        /// <summary>
        /// checkBox是否可见
        /// </summary>
        private System.Windows.Visibility _checkBoxVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Shown together with Start, on the finish content or on an Other_Device selection page.
        /// Collapsed whenever Next is shown again.
        /// </summary>
        public System.Windows.Visibility CheckBoxVisibility
        {
            get { return _checkBoxVisibility; }
            set
            {
                _checkBoxVisibility = value;
                this.OnPropertyChanged("CheckBoxVisibility");
            }
        }

        public bool IsRatingPlaycounts
        {
            get { return _isRatingPlaycounts; }
            set { _isRatingPlaycounts = value; this.OnPropertyChanged("IsRatingPlaycounts"); }
        }

        private bool _isRatingPlaycounts;


        #endregion

        /// <summary>
        /// 显示到界面上的Page
        /// </summary>
        private ViewModelBase _currentPage;
        /// <summary>
        /// Every navigation method ends by assigning one of the Pages entries here, and the change
        /// notification swaps the view shown in the wizard body.
        /// </summary>
        public ViewModelBase CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; this.OnPropertyChanged("CurrentPage"); }
        }

        /// <summary>
        /// MenuList用ToggleButton
        /// </summary>
        ObservableCollection<MenuCrumbsViewModel> _menuList;
        /// <summary>
        /// Breadcrumb entries across the top of the wizard. The list stays null until
        /// InitFinishData creates it, and CreateNavigation clears it without a null check, so
        /// InitFinishData must run before any navigation.
        /// </summary>
        public ObservableCollection<MenuCrumbsViewModel> MenuList
        {
            get { return _menuList; }
            set { _menuList = value; this.OnPropertyChanged("MenuList"); }
        }

        private List<ViewModelBase> _pages;
        /// <summary>
        /// Fixed-position page list filled by CreatePages: 0 SelectTransTypeViewModel, 1
        /// TransPlayListViewModel, 2 TransMediaTypeViewModel, 3 WinzardFinishContentViewModel, 4
        /// SelectDeviceViewModel, 5 TransiTunesMediaViewModel, 6 TransMediaTypeToDeviceViewModel.
        /// Navigation and transfer code read these by index, so the order in CreatePages must not
        /// change.
        /// </summary>
        public List<ViewModelBase> Pages
        {
            get { return _pages; }
            set { _pages = value; }
        }

        /// <summary>
        /// Only stores the owning wizard. Pages and MenuList stay null until CreatePages and
        /// InitFinishData run.
        /// </summary>
        public FinishViewModel(WizardViewModel winzardvm)
        {
            _winzardvm = winzardvm;
        }

        #region 开始和创建页面
        /// <summary>
        /// 开始
        /// </summary>
        public void InitFinishData()
        {
            // Seeds the breadcrumb list and chooses the first page. MenuList is created only if
            // absent, so a repeated call appends another first crumb to the existing list.
            if (MenuList == null)
            {
                MenuList = new System.Collections.ObjectModel.ObservableCollection<MenuCrumbsViewModel>();

            }

            // The wizard type was set on the shared manager before this call. Its raw enum name
            // becomes the first crumb's title until CreateNavigation clears and rebuilds the list.
            TransferUI.Utilities.WinzardType winzardType = TransferUI.Utilities.WinzardStepManager.getInstence().WinzardType;
            MenuCrumbsViewModel firstmenuCrumbsViewModel = new MenuCrumbsViewModel();
            firstmenuCrumbsViewModel.MenuTitle = winzardType.ToString();
            MenuList.Add(firstmenuCrumbsViewModel);
            //归到其它设备的向导
            if (winzardType == TransferUI.Utilities.WinzardType.Other_Device)
            {
                // The device-to-device wizard first asks for the target device, so it opens on the
                // SelectDeviceViewModel at index 4 and leaves the transfer-type page untouched.
                CurrentPage = Pages[4];

                return;
            }
            // Every other wizard type opens on the transfer-type page with AllMedia preselected.
            // The as-cast relies on index 0 holding a SelectTransTypeViewModel; any other type
            // there would leave the variable null and throw on the next line.
            SelectTransTypeViewModel selectTransTypeViewModel = Pages[0] as SelectTransTypeViewModel;
            selectTransTypeViewModel.SetTransType(TransferUI.Utilities.RadioType.AllMedia);
            CurrentPage = selectTransTypeViewModel;

        }

        /// <summary>
        /// 创建传输向导中的所有页面
        /// </summary>
        public void CreatePages(bool isiTunesLib)
        {
            // Records the source kind for later dispatch. New pages are appended, so Pages must be
            // empty on entry for them to land at indexes 0 to 6; after a second call the indexes
            // would still point at the first set.
            _isiTunes = isiTunesLib;
            if (Pages == null)
            {
                Pages = new List<ViewModelBase>();

            }
            // The flag goes to both the transfer-type page and the playlist page. NextWizardPage
            // later reads it back from the playlist page as IsiTunesLib to choose between device
            // and library playlists.
            if (!isiTunesLib)
            {

                Pages.Add(new SelectTransTypeViewModel(this));

            }
            else
            {
                Pages.Add(new SelectTransTypeViewModel(this, true));

            }

            //创建PlayList页面
            Pages.Add(new TransPlayListViewModel(this, isiTunesLib));

            //创建MedialType页面
            Pages.Add(new TransMediaTypeViewModel(this));

            // The finish-content page at index 3 needs no back-reference; LoadWinzardFinishContent
            // refreshes it through LoadShowContent each time it is shown.
            Pages.Add(new WinzardFinishContentViewModel());

            // The device selector is built with the owning wizard rather than with this view
            // model.
            Pages.Add(new SelectDeviceViewModel(_winzardvm));


            // Index 5 holds the library media selector and index 6 the selector for the
            // Other_Device wizard. Appending them last keeps the earlier indexes unchanged.
            Pages.Add(new TransiTunesMediaViewModel(this));

            Pages.Add(new TransMediaTypeToDeviceViewModel(this));

            // Starts on the transfer-type page; InitFinishData may move to a different page
            // afterward.
            CurrentPage = Pages[0];
        }
        /// <summary>
        /// 显示菜单和下一步按钮
        /// </summary>
        public void ShowMenuCrumbsAndButton()
        {
            // Shows Back and Next, then rebuilds the breadcrumbs for whatever step
            // WinzardStepManager currently records. Start and the checkbox keep their current
            // visibility.
            BackButtonVisibility = System.Windows.Visibility.Visible;
            NextButtonVisibility = System.Windows.Visibility.Visible;
            CreateNavigation();
        }
        #endregion

        #region 方法函数

        /// <summary>
        /// 下一步
        /// </summary>
        private void NextWizardPage()
        {
            // Reads the shared step, radio type and wizard type once at the start. The branches
            // below rewrite RecordWinzardStep so that the next Back or Next press sees the new
            // step, and CreateNavigation at the end rebuilds the breadcrumbs from it.
            TransferUI.Utilities.WinzardStep winzardStep = TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep;
            TransferUI.Utilities.RadioType radioType = TransferUI.Utilities.WinzardStepManager.getInstence().RadioType;
            TransferUI.Utilities.WinzardType winzardType = TransferUI.Utilities.WinzardStepManager.getInstence().WinzardType;

            // CanContinue gates the whole move. It becomes true for every wizard type except
            // Other_Device, where a target device must be selected and, for a device with
            // IsAirSync set, CheckAirSyncProcess must also succeed.
            bool CanContinue = false;//是否可以继续执行
            //归到其它设备,判断设备是否是AirSync设备
            if (winzardType == TransferUI.Utilities.WinzardType.Other_Device)
            {
                // For example, with no device chosen the identity is empty, so CanContinue stays
                // false and the press does nothing, not even a breadcrumb refresh.
                string deviceidentity = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;
                if (!string.IsNullOrEmpty(deviceidentity))
                {
                    // When the selected identity no longer resolves in CIPodManager, the move is
                    // refused.
                    CalrivioPodLib.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(deviceidentity);

                    if (ipod == null)
                    {
                        CanContinue = false;
                    }
                    else if (ipod.DeviceInfo.IsAirSync)
                    {
                        // For devices flagged IsAirSync the move goes ahead only when
                        // CommonTool.CheckAirSyncProcess returns true; a false result returns
                        // before any page change.
                        bool isairsynccorrect = Utilities.CommonTool.CheckAirSyncProcess();
                        if (isairsynccorrect)
                        {
                            CanContinue = true;
                        }
                        else
                        {
                            CanContinue = false;
                        }
                    }
                    else
                    {
                        CanContinue = true;
                    }
                }

            }
            else
            {
                CanContinue = true;
            }

            if (CanContinue == false)
            {
                return;
            }

            // From a selection page, Next goes to the finish content. From the device selector it
            // goes to the transfer-type page. From a transfer-type page, the chosen radio type
            // decides which selection page follows.
            switch (winzardStep)
            {
                case TransferUI.Utilities.WinzardStep.PlayListView:
                case TransferUI.Utilities.WinzardStep.MediaTypeView:
                    LoadWinzardFinishContent();
                    break;
                case TransferUI.Utilities.WinzardStep.DeviceSelect:
                    // Once the target device is chosen, the transfer-type page is reset to
                    // AllMedia and the step becomes DeviceTransTypeView, which marks that page as
                    // part of the Other_Device path for later Back and Next presses.
                    SelectTransTypeViewModel _selectTransTypeViewModel = Pages[0] as SelectTransTypeViewModel;
                    _selectTransTypeViewModel.SetTransType(TransferUI.Utilities.RadioType.AllMedia);

                    CurrentPage = _selectTransTypeViewModel;
                    TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.DeviceTransTypeView;
                    break;
                case TransferUI.Utilities.WinzardStep.TransTypeView:
                case TransferUI.Utilities.WinzardStep.DeviceTransTypeView:
                    //Next页面跳转
                    if (radioType == TransferUI.Utilities.RadioType.AllMedia && winzardStep == TransferUI.Utilities.WinzardStep.TransTypeView)
                    {
                        // AllMedia needs no item selection, so from the ordinary transfer-type
                        // page it skips straight to the finish content.
                        LoadWinzardFinishContent();

                    }
                    else if (radioType == TransferUI.Utilities.RadioType.MediaType) //所有iPod媒体类型的传输
                    {
                        // The Other_Device path uses TransMediaTypeToDeviceViewModel at index 6,
                        // and the other paths use TransMediaTypeViewModel at index 2. Both are
                        // reloaded with ReLoadMediaList before being shown.
                        if (winzardStep == TransferUI.Utilities.WinzardStep.DeviceTransTypeView)//归到其它设备
                        {
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.MediaTypeView;
                            TransMediaTypeToDeviceViewModel transMediaTypeToDeviceViewModel = Pages[6] as TransMediaTypeToDeviceViewModel;
                            transMediaTypeToDeviceViewModel.ReLoadMediaList();
                            // CheckToDevice then sets the buttons: Start on the Other_Device path,
                            // where this page is the last step, and Next otherwise.
                            CheckToDevice(winzardType);
                            CurrentPage = transMediaTypeToDeviceViewModel;
                        }
                        else
                        {
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.MediaTypeView;
                            TransMediaTypeViewModel transMediaTypeViewModel = Pages[2] as TransMediaTypeViewModel;
                            transMediaTypeViewModel.ReLoadMediaList();
                            CheckToDevice(winzardType);
                            CurrentPage = transMediaTypeViewModel;
                        }

                    }
                    else if (radioType == TransferUI.Utilities.RadioType.iTunesMediaType)//iTunes媒体类型的传输
                    {
                        TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.MediaTypeView;
                        // Library media types are chosen on the page at index 5, which
                        // ReLoadiTunesMediaList refreshes before display.
                        TransiTunesMediaViewModel transiTunesMediaViewModel = Pages[5] as TransiTunesMediaViewModel;
                        transiTunesMediaViewModel.ReLoadiTunesMediaList();
                        CheckToDevice(winzardType);
                        CurrentPage = transiTunesMediaViewModel;
                    }
                    else //Paylist传输
                    {
                        // Every radio type not matched above reaches this playlist branch.
                        TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.PlayListView;
                        TransPlayListViewModel transPlayListViewModel = Pages[1] as TransPlayListViewModel;
                        // Playlists are fetched only while PlaylistTracks is still null, so
                        // returning to this page keeps the earlier checkbox choices. The page's
                        // own IsiTunesLib flag picks device or library playlists, and each source
                        // is followed by its matching CheckSelect call.
                        if (transPlayListViewModel.PlaylistTracks == null)
                        {
                            if (transPlayListViewModel.IsiTunesLib == false)
                            {
                                transPlayListViewModel.GetPlayListInfo();
                                transPlayListViewModel.CheckSelectPlaylist();
                            }
                            else
                            {
                                transPlayListViewModel.GetiTunesPlayListInfo();
                                transPlayListViewModel.CheckSelectiTunesPlayList();

                            }
                        }
                        CheckToDevice(winzardType);
                        CurrentPage = transPlayListViewModel;
                    }
                    break;
            }
            // Rebuilds the breadcrumbs from the step just recorded. Every move that passed the
            // device check ends here.
            CreateNavigation();
        }

        /// <summary>
        /// 设置相关按钮的状态
        /// </summary>
        private void CheckToDevice(TransferUI.Utilities.WinzardType winzardtype)
        {
            // Shared by all selection pages. The Other_Device wizard has no finish-content step
            // after them, so Start and the checkbox appear at once and Next is hidden. Other
            // wizard types keep Next so they can reach the finish content. Back stays visible in
            // both cases.
            if (winzardtype == TransferUI.Utilities.WinzardType.Other_Device)
            {
                CheckBoxVisibility = System.Windows.Visibility.Visible;
                NextButtonVisibility = System.Windows.Visibility.Collapsed;
                TransButtonVisibility = System.Windows.Visibility.Visible;
                BackButtonVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                CheckBoxVisibility = System.Windows.Visibility.Collapsed;
                NextButtonVisibility = System.Windows.Visibility.Visible;
                TransButtonVisibility = System.Windows.Visibility.Collapsed;
                BackButtonVisibility = System.Windows.Visibility.Visible;

            }
        }

        /// <summary>
        /// 加载向导 - 完成界面显示要传输的内容。
        /// </summary>
        private void LoadWinzardFinishContent()
        {
            // Switches to the final review page. Start and the checkbox replace Next, and the step
            // becomes WinzardFinishView so Back knows where it is. The finish view model then
            // rebuilds its summary through LoadShowContent before it is shown.
            CheckBoxVisibility = System.Windows.Visibility.Visible;
            NextButtonVisibility = System.Windows.Visibility.Collapsed;
            TransButtonVisibility = System.Windows.Visibility.Visible;
            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.WinzardFinishView;
            WinzardFinishContentViewModel wfvm = Pages[3] as WinzardFinishContentViewModel;
            wfvm.LoadShowContent();
            CurrentPage = wfvm;
        }
        /// <summary>
        /// 后退
        /// </summary>
        private void BackWizardPage()
        {
            // The three selection pages are fetched up front by index because several branches
            // below reload or show them. OK and Cancel are hidden on every Back press, whatever
            // the step.
            TransferUI.Utilities.WinzardStep winzardStep = TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep;
            TransferUI.Utilities.WinzardType winzardType = TransferUI.Utilities.WinzardStepManager.getInstence().WinzardType;
            TransPlayListViewModel transPlayListViewModel = Pages[1] as TransPlayListViewModel;
            TransMediaTypeViewModel transMediaTypeViewModel = Pages[2] as TransMediaTypeViewModel;
            TransiTunesMediaViewModel transiTunesMediaViewModel = Pages[5] as TransiTunesMediaViewModel;

            OKButtonVisibility = System.Windows.Visibility.Collapsed;
            CancelButtonVisibility = System.Windows.Visibility.Collapsed;
            if (Pages != null && Pages.Count > 0)
            {
                switch (winzardStep)
                {
                    case TransferUI.Utilities.WinzardStep.PlayListView:
                    case TransferUI.Utilities.WinzardStep.MediaTypeView:
                        // Leaving a selection page returns to the transfer-type page. It is
                        // recorded as DeviceTransTypeView on the Other_Device path and
                        // TransTypeView otherwise, so the next Next press takes the matching
                        // branch.
                        if (TransferUI.Utilities.WinzardStepManager.getInstence().WinzardType == TransferUI.Utilities.WinzardType.Other_Device)
                        {
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.DeviceTransTypeView;
                        }
                        else
                        {
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.TransTypeView;
                        }
                        IsNextEnabled = true;

                        //切换界面时刷新界面列表
                        transPlayListViewModel.ReLoadPlayListItem();
                        // The playlist items are always reloaded. _isiTunes selects which media
                        // list is refreshed with them: the library list at index 5 or the device
                        // list at index 2.
                        if (_isiTunes)
                        {
                            transiTunesMediaViewModel.ReLoadiTunesMediaList();
                        }
                        else
                        {
                            transMediaTypeViewModel.ReLoadMediaList();
                        }
                        // Back from a selection page always shows Next and hides Start and the
                        // checkbox, undoing what CheckToDevice set.
                        IsNextEnabled = true;
                        TransButtonVisibility = System.Windows.Visibility.Collapsed;
                        CheckBoxVisibility = System.Windows.Visibility.Collapsed;
                        NextButtonVisibility = System.Windows.Visibility.Visible;
                        BackButtonVisibility = System.Windows.Visibility.Visible;
                        SelectTransTypeViewModel transTypeViewModel = Pages[0] as SelectTransTypeViewModel;
                        CurrentPage = transTypeViewModel;
                        break;
                    case TransferUI.Utilities.WinzardStep.WinzardFinishView:
                        // From the finish content, Back returns to the selection page matching the
                        // radio type and records that page's step.
                        Utilities.RadioType transType = TransferUI.Utilities.WinzardStepManager.getInstence().RadioType;
                        if (transType == Utilities.RadioType.MediaType)//所有iPod媒体类型的传输
                        {
                            CheckBoxVisibility = System.Windows.Visibility.Collapsed;
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.MediaTypeView;
                            CurrentPage = transMediaTypeViewModel;
                        }
                        else if (transType == Utilities.RadioType.iTunesMediaType)//iTunes媒体类型的传输
                        {
                            CheckBoxVisibility = System.Windows.Visibility.Collapsed;
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.MediaTypeView;
                            CurrentPage = transiTunesMediaViewModel;
                        }
                        else if (transType == Utilities.RadioType.Playlist)//Paylist传输
                        {
                            CheckBoxVisibility = System.Windows.Visibility.Collapsed;
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.PlayListView;
                            CurrentPage = transPlayListViewModel;
                        }
                        else //选择传输类型的视图,同时 allmediatype 的情况
                        {
                            // AllMedia had no selection page, so the step returns to
                            // TransTypeView, Next is re-enabled and the transfer-type page is
                            // shown.
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.TransTypeView;
                            IsNextEnabled = true;

                            if (NextButtonVisibility == System.Windows.Visibility.Collapsed && TransButtonVisibility == System.Windows.Visibility.Visible)
                            {
                                NextButtonVisibility = System.Windows.Visibility.Visible;
                                TransButtonVisibility = System.Windows.Visibility.Collapsed;
                                CheckBoxVisibility = System.Windows.Visibility.Collapsed;
                            }
                            CurrentPage = Pages[0];
                        }

                        // Whatever branch ran, Next ends visible and Start collapsed, because
                        // every destination page here is followed by another step.
                        NextButtonVisibility = System.Windows.Visibility.Visible;
                        TransButtonVisibility = System.Windows.Visibility.Collapsed;
                        break;
                    case TransferUI.Utilities.WinzardStep.TransTypeView:
                    case TransferUI.Utilities.WinzardStep.DeviceTransTypeView:
                        // Back from the transfer-type page: the Other_Device path returns to the
                        // device selector at index 4 with Next shown, and other wizard types leave
                        // this view model through BackStartView.
                        if (winzardType == TransferUI.Utilities.WinzardType.Other_Device)
                        {
                            BackButtonVisibility = System.Windows.Visibility.Visible;
                            NextButtonVisibility = System.Windows.Visibility.Visible;
                            TransButtonVisibility = System.Windows.Visibility.Collapsed;
                            CheckBoxVisibility = System.Windows.Visibility.Collapsed;
                            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.DeviceSelect;
                            SelectDeviceViewModel selectDeviceViewModel = Pages[4] as SelectDeviceViewModel;
                            CurrentPage = selectDeviceViewModel;
                        }
                        else
                        {
                            BackStartView();

                        }
                        // In both cases the transfer-type page and the shared RadioType are reset
                        // to AllMedia, so a later return starts from the default choice.
                        SelectTransTypeViewModel transTypeViewModel2 = Pages[0] as SelectTransTypeViewModel;
                        transTypeViewModel2.IsCheckAllMedia = true;
                        TransferUI.Utilities.WinzardStepManager.getInstence().RadioType = TransferUI.Utilities.RadioType.AllMedia;
                        break;
                    case TransferUI.Utilities.WinzardStep.DeviceSelect:
                        // Back from the device selector leaves this view model entirely.
                        BackStartView();
                        break;
                    default:
                        break;
                }

            }

            // Runs for every step, including steps the switch ignores. After BackStartView the
            // step is WinzardStartView, for which CreateNavigation leaves the menu empty.
            CreateNavigation();
        }

        /// <summary>
        /// 回退到开始界面
        /// </summary>
        private void BackStartView()
        {

            // Hands control back to the owning wizard. All four controls are hidden, the step
            // becomes WinzardStartView, and the transfer type is reset to AllMedia on both the
            // page and the shared manager. Finally the owner's CurrentView is switched to the
            // owner's own first page, not to this object's Pages[0].
            BackButtonVisibility = System.Windows.Visibility.Collapsed;
            NextButtonVisibility = System.Windows.Visibility.Collapsed;
            TransButtonVisibility = System.Windows.Visibility.Collapsed;
            CheckBoxVisibility = System.Windows.Visibility.Collapsed;

            SelectTransTypeViewModel transTypeViewModel = Pages[0] as SelectTransTypeViewModel;
            TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep = TransferUI.Utilities.WinzardStep.WinzardStartView;
            TransferUI.Utilities.WinzardStepManager.getInstence().RadioType = TransferUI.Utilities.RadioType.AllMedia;
            transTypeViewModel.IsCheckAllMedia = true;
            _winzardvm.CurrentView = _winzardvm.Pages[0];
        }
        /// <summary>
        /// 开始传输
        /// </summary>
        private void StartTransfer()
        {
            // _isiTunes was fixed when the pages were built and decides the source: the library,
            // through StartiTunesTransfer, or a connected device, through StartDevicesTransfer.
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start Devices Transfer, is iTunes:" + _isiTunes);

            if (_isiTunes)//ituneslib
            {

                StartiTunesTransfer();
            }
            else
            {
                StartDevicesTransfer();
            }

        }

        #region 开始所有外部设备传输

        /// <summary>
        /// 设备到设备的传输
        /// </summary>
        private void StartDevicesTransfer()
        {
            // One ProgressView is created per call for whichever branch needs it. Branches that
            // copy applications or mixed types show AppProgressView instead, and the book path in
            // ToDeviceMedia builds its own.
            ProgressView progress = new ProgressView();
            TransferUI.Utilities.WinzardStepManager winzardStep = TransferUI.Utilities.WinzardStepManager.getInstence();
            TransferUI.Utilities.RadioType radioType = TransferUI.Utilities.WinzardStepManager.getInstence().RadioType;
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start Devices Transfer:" + radioType.ToString());
            // Three destinations follow: Other_Device copies device to device, iTunes copies from
            // the device into the desktop library, and any other wizard type exports to a PC
            // folder.
            if (winzardStep.WinzardType == TransferUI.Utilities.WinzardType.Other_Device)
            {

                //判定输入是否达到限制数量
                if (CheckOpenInformationWindow(winzardStep))
                {
                    // On the device-to-device path the limit check comes first, before any
                    // selection is read. When it reports the limit reached, the wizard has already
                    // been closed and nothing is copied.
                    return;
                }

                switch (radioType)
                {
                    case TransferUI.Utilities.RadioType.AllMedia://选中AllIPhone Media传输
                        //判断要传输的媒体类型
                        TransMediaTypeViewModel transMediaTypeViewModel = Pages[2] as TransMediaTypeViewModel;
                        // AllMedia takes every track from GetAllMediaTypeTrack. A null or empty
                        // list does nothing at all, not even a message.
                        List<Track> exporttracklist = transMediaTypeViewModel.GetAllMediaTypeTrack();
                        if (exporttracklist != null && exporttracklist.Count > 0)
                        {
                            // The final true sends ToDeviceMedia down its AllMedia path, where the
                            // transfer-type checkboxes choose between playlist-aware and plain
                            // copying.
                            ToDeviceMedia(progress, transMediaTypeViewModel, exporttracklist, true);
                        }
                        break;
                    case TransferUI.Utilities.RadioType.MediaType:
                        // Media-type choices on the Other_Device path live on the page at index 6.
                        // GetTransData returns one TransInfo per selected MultipleTransType.
                        TransMediaTypeToDeviceViewModel tmtdvm = Pages[6] as TransMediaTypeToDeviceViewModel; //所有iPod媒体的结果保存在transMediaTypeViewModel中
                        if (tmtdvm == null)
                        {
                            return;
                        }

                        Dictionary<MultipleTransType, TransInfo> dic_multypefiletrans = tmtdvm.GetTransData(); //mediatype数据传输
                        // Throughout this class, DeviceIdentity is the source device and
                        // SelectDeviceIdentity is the chosen target.
                        string fromdevices = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                        string todevice = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;

                        if (dic_multypefiletrans != null && dic_multypefiletrans.Count > 0)
                        {
                            // The WintestObject is closed before the modal progress window opens,
                            // and the progress window's Owner is set to the main window.
                            _winzardvm.WintestObject.Close();


                            // Applications need one extra setting: the archive type is read from
                            // the target device's AppConfigPlist (AppExportToDeviceType) and
                            // written into the APPLICATIONS entry before the copy. If the target
                            // is not found in CIPodManager, the entry keeps its existing value.
                            if (dic_multypefiletrans.ContainsKey(MultipleTransType.APPLICATIONS))
                            {
                                CalrivioPodLib.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(todevice);
                                if (ipod != null)
                                {
                                    CalrivioPodLib.ConfigerPlists.AppConfigPlist appConfigPlist = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(ipod);
                                    dic_multypefiletrans[MultipleTransType.APPLICATIONS].AppArchiveType = appConfigPlist.AppExportToDeviceType;
                                }
                            }


                            // MultipelProgress carries out the mixed-type copy and is shown
                            // through AppProgressView with MultipleTypeProgressViewModel.
                            // ShowDialog blocks until that window closes, and only then is
                            // IsExecutResult set true on the owner.
                            MultipelProgress betweenDeviceMProgress = new MultipelProgress(fromdevices, todevice, dic_multypefiletrans);
                            var mProgress = new AppProgressView();
                            MultipleTypeProgressViewModel multipleProgressViewModel = new MultipleTypeProgressViewModel(fromdevices, todevice, betweenDeviceMProgress, mProgress, TransferUI.Utilities.OperatingType.toDevice);
                            mProgress.DataContext = multipleProgressViewModel;
                            mProgress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            mProgress.ShowDialog();

                            if (_winzardvm != null)
                            {
                                _winzardvm.IsExecutResult = true;
                            }

                        }
                        else
                        {
                            // An empty selection only shows a message; the wizard stays open.
                            TransferUI.Utilities.CommonTool.NoSelectMessage("No item has been selected!");
                        }


                        break;
                    case TransferUI.Utilities.RadioType.Playlist://选中Playlist传输
                        // Any exception in the playlist branch is logged with its stack trace and
                        // swallowed, so the user sees no error. That includes the one the query
                        // throws when PlaylistTracks is null.
                        try
                        {
                            TransPlayListViewModel transPlayListViewModel = Pages[1] as TransPlayListViewModel;//所有的播放列表的打包结果保存在transPlayListViewModel中
                            // The query is deferred: Count() and the foreach below each enumerate
                            // PlaylistTracks again.
                            IEnumerable<WizardPlayListViewModel> SelectPlaylistItems = from p in transPlayListViewModel.PlaylistTracks
                                                                                       where p.IsSelected == true
                                                                                       select p;
                            if (SelectPlaylistItems != null && SelectPlaylistItems.Count() > 0)
                            {
                                string fromdevice = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                                string todevices = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;
                                // Without both a source and a target identity, the branch ends
                                // without a message.
                                if (!string.IsNullOrEmpty(fromdevice) && !string.IsNullOrEmpty(todevices))
                                {
                                    //建立要转移的Playlist集合
                                    List<Track> playListTrackList = new List<Track>();
                                    List<Playlist> playList = new List<Playlist>();
                                    //播放列表里面的Track拿出来作为转换的'音乐'
                                    foreach (WizardPlayListViewModel wplvm in SelectPlaylistItems)
                                    {
                                        // For each checked playlist, GetPlayListTrackList appends
                                        // into both lists, so they accumulate across all selected
                                        // playlists.
                                        transPlayListViewModel.GetPlayListTrackList(wplvm, playListTrackList, playList);
                                    }

                                    // The copy goes ahead when at least one of the two lists has
                                    // entries. Otherwise "No media!" is shown and the wizard stays
                                    // open.
                                    if ((playListTrackList != null && playListTrackList.Count > 0) || (playList != null && playList.Count > 0))
                                    {
                                        _winzardvm.WintestObject.Close();
                                        AbstractProgress betweenDeviceProgress = null;

                                        var selectTranTypeVm = Pages[0] as SelectTransTypeViewModel;
                                        // IsCheckPlaylistRating on the transfer-type page selects
                                        // the BetweenDevicesWithPlaylist constructor that takes a
                                        // trailing true.
                                        if (selectTranTypeVm.IsCheckPlaylistRating)
                                        {
                                            betweenDeviceProgress = new BetweenDevicesWithPlaylist(fromdevice, todevices, playListTrackList, playList, true);
                                        }
                                        else
                                        {
                                            betweenDeviceProgress = new BetweenDevicesWithPlaylist(fromdevice, todevices, playListTrackList, playList);
                                        }

                                        // No media list view model is passed here (null), unlike
                                        // OpenProgressWindow, which passes the target's music list
                                        // view model.
                                        ProgressViewModel playListViewModel = new ProgressViewModel(betweenDeviceProgress, null, TransferUI.Utilities.OperatingType.toDevice, fromdevice, todevices, progress);
                                        progress.DataContext = playListViewModel;
                                        progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                        progress.ShowDialog();

                                        if (_winzardvm != null)
                                        {
                                            _winzardvm.IsExecutResult = true;
                                        }
                                    }
                                    else
                                    {
                                        TransferUI.Utilities.CommonTool.NoSelectMessage("No media!");
                                    }
                                }//如果不存在，则传输不成功

                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        }
                        break;
                    default:
                        break;

                }
            }
            else if (winzardStep.WinzardType == TransferUI.Utilities.WinzardType.iTunes)
            {

                //判定输入是否达到限制数量
                if (CheckOpenInformationWindow(winzardStep))
                {
                    // Device-to-library transfers also run the limit check first. For wizard types
                    // other than Other_Device, the check counts exports from the source device.
                    return;
                }

                // The finish page supplies toiTunesType, which chooses between the default and the
                // alternate library path stored in user settings.
                WinzardFinishContentViewModel wfvm = Pages[3] as WinzardFinishContentViewModel;
                SelectTransTypeViewModel transTypeVm = Pages[0] as SelectTransTypeViewModel;
                switch (radioType)
                {
                    case TransferUI.Utilities.RadioType.AllMedia://选中AllIPhone Media传输
                        TransMediaTypeViewModel transMediaTypeViewModel = Pages[2] as TransMediaTypeViewModel;
                        List<Track> exporttracklist = transMediaTypeViewModel.GetAllMediaTypeTrack();
                        if (exporttracklist != null && exporttracklist.Count > 0)
                        {
                            string sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                            string toiTunesPath = "";
                            // Only the exact string "default" selects WinzardToiTunesPath. Any
                            // other value, including null, selects WinzardToiTunesOtherPath.
                            if (wfvm.toiTunesType == "default")
                            {
                                toiTunesPath = TransferUI.Properties.Settings.Default.WinzardToiTunesPath;
                            }
                            else
                            {
                                toiTunesPath = TransferUI.Properties.Settings.Default.WinzardToiTunesOtherPath;
                            }

                            if (string.IsNullOrEmpty(toiTunesPath))
                            {
                                // An empty path ends the transfer without a message, after the
                                // limit check has already run and the information window may have
                                // been shown.
                                return;
                            }
                            _winzardvm.WintestObject.Close();
                            AbstractProgress alliPodMedia = null;

                            // Two transfer-type checkboxes choose the exporter form. Both checked
                            // passes the source playlists with true; playlist only passes the
                            // playlists; rating only passes the track list with true; neither
                            // passes the track list alone. For example, IsCheckPlayList false and
                            // IsCheckRatingList true gives iTunesLibExporter(sidentify,
                            // exporttracklist, toiTunesPath, true).
                            if (transTypeVm.IsCheckPlayList && transTypeVm.IsCheckRatingList)
                            {
                                // GetPlayList reads the source device's user-defined and master
                                // playlists. When a playlist form is chosen, the exporter is given
                                // those playlists instead of the GetAllMediaTypeTrack list.
                                List<Playlist> playList = GetPlayList(transMediaTypeViewModel);
                                alliPodMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesLibExporter(sidentify, playList, toiTunesPath, true);

                            }
                            else if (transTypeVm.IsCheckPlayList)
                            {
                                List<Playlist> playList = GetPlayList(transMediaTypeViewModel);
                                alliPodMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesLibExporter(sidentify, playList, toiTunesPath);
                            }
                            else if (transTypeVm.IsCheckRatingList)
                            {
                                alliPodMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesLibExporter(sidentify, exporttracklist, toiTunesPath, true);
                            }
                            else
                            {
                                alliPodMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesLibExporter(sidentify, exporttracklist, toiTunesPath);
                            }

                            // This ProgressViewModel form takes only the source identity, because
                            // the destination is the library rather than a device.
                            ProgressViewModel alliPodViewModel = new ProgressViewModel(alliPodMedia, null, Utilities.OperatingType.toiTunes, sidentify, progress);
                            progress.DataContext = alliPodViewModel;
                            progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            progress.ShowDialog();

                            if (_winzardvm == null)
                            {
                                return;
                            }
                            _winzardvm.IsExecutResult = true;

                        }
                        break;
                    case TransferUI.Utilities.RadioType.MediaType://选中Media Type传输
                        TransMediaTypeViewModel transMediaTypeViewModel2 = Pages[2] as TransMediaTypeViewModel;
                        // Media types for the library path come from the page at index 2; if it is
                        // missing, the method returns without a message.
                        if (transMediaTypeViewModel2 == null)
                        {
                            return;
                        }
                        string sidentify2 = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                        string toiTunesPath2 = "";
                        if (wfvm.toiTunesType == "default")
                        {
                            toiTunesPath2 = TransferUI.Properties.Settings.Default.WinzardToiTunesPath;
                        }
                        else
                        {
                            toiTunesPath2 = TransferUI.Properties.Settings.Default.WinzardToiTunesOtherPath;
                        }
                        if (transMediaTypeViewModel2.MediaTypeSelectEnum == Utilities.LeftTreeNodesEnum.Category_Applications)
                        {
                            // The application branch closes the wizard before it checks the app
                            // list, so an empty list returns with no dialog and the wizard already
                            // closed.
                            _winzardvm.WintestObject.Close();
                            GetAppViewModel(sidentify2);
                            List<ApplicationEntry> appdownload = transMediaTypeViewModel2.GetAppInfoList();
                            if (appdownload == null || appdownload.Count <= 0)
                            {
                                return;
                            }

                            CalrivioPodLib.IPod ipod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(sidentify2);
                            if (ipod == null) return;

                            // The app export mode comes from the source device's
                            // AppExportToiTunesType setting, and ExportAppToiTunes runs in its own
                            // AppProgressView.
                            CalrivioPodLib.ConfigerPlists.AppConfigPlist acpList = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(ipod);
                            CalrivioPodLib.Transfer.AppOperate.AbstractProgress appProgress = new CalrivioPodLib.Transfer.AppOperate.ExportAppToiTunes(sidentify2, appdownload, toiTunesPath2, acpList.AppExportToiTunesType);
                            var appview = new AppProgressView();
                            AppProgressViewModel vm = new AppProgressViewModel(appProgress, null, Utilities.OperatingType.toiTunes, sidentify2, appview);

                            appview.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            appview.DataContext = vm;
                            appview.ShowDialog();

                            if (_winzardvm == null)
                            {
                                return;
                            }

                            _winzardvm.IsExecutResult = true;

                        }
                        else
                        {
                            // Other media types export the tracks checked on the page. An empty
                            // path ends silently; an empty selection shows a message and leaves
                            // the wizard open.
                            List<Track> exporttracklist2 = transMediaTypeViewModel2.GetSelectTrackList();
                            if (exporttracklist2 != null && exporttracklist2.Count > 0)
                            {
                                if (string.IsNullOrEmpty(toiTunesPath2))
                                {
                                    return;
                                }
                                _winzardvm.WintestObject.Close();
                                AbstractProgress transProgress = null;
                                // Books use ExportiBookToiTunes. For other types, the page's
                                // IsCheck flag decides whether iTunesLibExporter gets the trailing
                                // true.
                                if (transMediaTypeViewModel2.MediaTypeSelectEnum == Utilities.LeftTreeNodesEnum.Category_iBooks)
                                {
                                    transProgress = new ExportiBookToiTunes(sidentify2, exporttracklist2, toiTunesPath2);
                                }
                                else if (transMediaTypeViewModel2.IsCheck)
                                {

                                    transProgress = new iTunesLibExporter(sidentify2, exporttracklist2, toiTunesPath2, true);
                                }
                                else
                                {
                                    transProgress = new iTunesLibExporter(sidentify2, exporttracklist2, toiTunesPath2);
                                }
                                ProgressViewModel vm = new ProgressViewModel(transProgress, null, TransferUI.Utilities.OperatingType.toiTunes, sidentify2, progress);
                                progress.DataContext = vm;
                                progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progress.ShowDialog();


                                if (_winzardvm == null)
                                {
                                    return;
                                }
                                _winzardvm.IsExecutResult = true;
                            }
                            else
                            {
                                TransferUI.Utilities.CommonTool.NoSelectMessage("Select MediaType, please!");
                            }
                        }
                        break;
                    case TransferUI.Utilities.RadioType.Playlist:
                        try
                        {
                            TransPlayListViewModel transPlayListViewModel2 = Pages[1] as TransPlayListViewModel;
                            // As on the device path, the deferred query is enumerated once by
                            // Count() and again by the foreach.
                            IEnumerable<WizardPlayListViewModel> SelectPlaylistItems = from p in transPlayListViewModel2.PlaylistTracks
                                                                                       where p.IsSelected == true
                                                                                       select p;
                            if (SelectPlaylistItems != null && SelectPlaylistItems.Count() > 0)
                            {
                                string sidentify3 = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;

                                string toiTunesPath3 = "";
                                if (wfvm.toiTunesType == "default")
                                {
                                    toiTunesPath3 = TransferUI.Properties.Settings.Default.WinzardToiTunesPath;
                                }
                                else
                                {
                                    toiTunesPath3 = TransferUI.Properties.Settings.Default.WinzardToiTunesOtherPath;

                                }
                                if (string.IsNullOrEmpty(toiTunesPath3))
                                {
                                    return;
                                }
                                //建立要转移的Playlist集合
                                List<Track> playListTrackList = new List<Track>();
                                List<Playlist> playList = new List<Playlist>();
                                //播放列表里面的Track拿出来作为转换的'音乐'
                                foreach (WizardPlayListViewModel wplvm in SelectPlaylistItems)
                                {
                                    transPlayListViewModel2.GetPlayListTrackList(wplvm, playListTrackList, playList);
                                }

                                // When either list has content the copy starts, and the exporter
                                // is given the playlists together with the IsCheckPlaylistRating
                                // choice.
                                if ((playListTrackList != null && playListTrackList.Count > 0) || (playList != null && playList.Count > 0))
                                {
                                    _winzardvm.WintestObject.Close();
                                    AbstractProgress transProgress = null;

                                    if (transTypeVm.IsCheckPlaylistRating)
                                    {
                                        transProgress = new CalrivioPodLib.Transfer.MediaTrans.iTunesLibExporter(sidentify3, playList, toiTunesPath3, true);
                                    }
                                    else
                                    {
                                        transProgress = new CalrivioPodLib.Transfer.MediaTrans.iTunesLibExporter(sidentify3, playList, toiTunesPath3);
                                    }

                                    ProgressViewModel vm = new ProgressViewModel(transProgress, null, TransferUI.Utilities.OperatingType.toiTunes, sidentify3, progress);
                                    progress.DataContext = vm;
                                    progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();

                                    if (_winzardvm != null)
                                    {
                                        _winzardvm.IsExecutResult = true;
                                    }
                                }
                                else
                                {
                                    // Both an empty result and a selection with no checked
                                    // playlist show the same localized MSG_Select_Playlist
                                    // message.
                                    TransferUI.Utilities.CommonTool.NoSelectMessage(TransferUI.Utilities.LanguageResManager.GetResourceValue("MSG_Select_Playlist"));
                                }
                            }
                            else
                            {
                                TransferUI.Utilities.CommonTool.NoSelectMessage(TransferUI.Utilities.LanguageResManager.GetResourceValue("MSG_Select_Playlist"));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {

                // PC folder path. Each radio type checks its own page, item list and export path.
                // Where this path runs the limit check, it does so only after the items and path
                // are confirmed, so the information window is not shown for an empty selection.
                switch (radioType)
                {
                    case TransferUI.Utilities.RadioType.AllMedia://选中AllIPhone Media传输
                        TransMediaTypeViewModel transMediaTypeViewModel = null;
                        // The try wraps the index into Pages, so a null or too-short list is
                        // logged and ends in the retry message instead of an exception. The
                        // as-cast itself yields null rather than throwing when the type does not
                        // match.
                        try
                        {
                            transMediaTypeViewModel = Pages[2] as TransMediaTypeViewModel;
                        }
                        catch (Exception)
                        {
                            LogMessager.WriteInfo("Trans MediaType ViewModel Is Null. All Media.");
                            transMediaTypeViewModel = null;
                        }
                        if (transMediaTypeViewModel == null)
                        {
                            Utilities.CommonTool.NoSelectMessage("Get media data failed! Please try again.");
                            return;
                        }
                        //判断要传输的媒体类型
                        List<Track> exporttracklist = transMediaTypeViewModel.GetAllMediaTypeTrack();
                        if (exporttracklist != null && exporttracklist.Count > 0)
                        {
                            // Every PC export writes to the single folder setting WinzardToPcPath.
                            // An empty setting only writes a log line.
                            string exportpath = TransferUI.Properties.Settings.Default.WinzardToPcPath;
                            if (!string.IsNullOrEmpty(exportpath))
                            {
                                // This runs only after both the track list and the folder are
                                // known to be non-empty.
                                if (CheckOpenInformationWindow(winzardStep))
                                {
                                    LogMessager.WriteInfo("Limit Export. export playlist");
                                    return;
                                }
                                LogMessager.WriteInfo("--------------Start Export AllMedia--------------");
                                string sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                                _winzardvm.WintestObject.Close();
                                // FileExporter receives the whole AllMedia track list with the
                                // flag set to true.
                                AbstractProgress alliPodMedia = new CalrivioPodLib.Transfer.MediaTrans.FileExporter(sidentify, exporttracklist, exportpath, true);
                                ProgressViewModel alliPodViewModel = new ProgressViewModel(alliPodMedia, null, TransferUI.Utilities.OperatingType.toPC, sidentify, progress);
                                progress.DataContext = alliPodViewModel;
                                progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progress.ShowDialog();

                                if (_winzardvm != null)
                                {
                                    _winzardvm.IsExecutResult = true;
                                }
                                LogMessager.WriteInfo("--------------Export AllMedia End--------------");
                            }
                            else
                            {
                                LogMessager.WriteInfo("Export Path Is Null.  All Media.");
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Export track List Is Null.  All Media.");
                        }
                        break;
                    case TransferUI.Utilities.RadioType.MediaType://选中Media Type传输
                        // The source identity is required up front: without it, the user gets the
                        // retry message before any page is read.
                        string transsidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                        if (string.IsNullOrEmpty(transsidentify))
                        {
                            LogMessager.WriteInfo("Device identity Lose.");
                            Utilities.CommonTool.NoSelectMessage("Get media data failed! Please try again.");

                            return;
                        }

                        TransMediaTypeViewModel transMediaTypeViewModel2 = null;
                        try
                        {
                            transMediaTypeViewModel2 = Pages[2] as TransMediaTypeViewModel;
                        }
                        catch (Exception)
                        {
                            LogMessager.WriteInfo("Trans MediaType ViewModel Is Null.");
                            transMediaTypeViewModel2 = null;
                        }

                        if (transMediaTypeViewModel2 != null)
                        {
                            // Applications are backed up with AppBackup, using the source device's
                            // AppExportToPCType, in an AppProgressView. Every other media type
                            // takes the else branch below.
                            if (transMediaTypeViewModel2.MediaTypeSelectEnum == Utilities.LeftTreeNodesEnum.Category_Applications)
                            {
                                GetAppViewModel(transsidentify);
                                List<ApplicationEntry> appdownload = transMediaTypeViewModel2.GetAppInfoList();
                                if (appdownload != null && appdownload.Count > 0)
                                {
                                    string exportpath = TransferUI.Properties.Settings.Default.WinzardToPcPath;
                                    if (!string.IsNullOrEmpty(exportpath))
                                    {
                                        if (CheckOpenInformationWindow(winzardStep))
                                        {
                                            LogMessager.WriteInfo("Limit Export -  Media Type");
                                            return;
                                        }
                                        CalrivioPodLib.IPod ipod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(transsidentify);
                                        if (ipod != null)
                                        {
                                            LogMessager.WriteInfo("--------------Start Export Media Type App--------------");
                                            CalrivioPodLib.ConfigerPlists.AppConfigPlist acpList = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(ipod);
                                            // The wizard is closed only once the limit check has
                                            // passed and the source device has been found.
                                            _winzardvm.WintestObject.Close();
                                            CalrivioPodLib.Transfer.AppOperate.AbstractProgress appProgress = new CalrivioPodLib.Transfer.AppOperate.AppBackup(transsidentify, appdownload, exportpath, acpList.AppExportToPCType);
                                            var appview = new AppProgressView();
                                            AppProgressViewModel vm = new AppProgressViewModel(appProgress, null, TransferUI.Utilities.OperatingType.toPC, transsidentify, appview);

                                            appview.DataContext = vm;
                                            appview.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            appview.ShowDialog();


                                            if (_winzardvm != null)
                                            {
                                                _winzardvm.IsExecutResult = true;
                                            }

                                            LogMessager.WriteInfo("--------------Export Media Type App End--------------");
                                        }
                                        else
                                        {
                                            LogMessager.WriteInfo("Device IPod Is Null.");
                                        }
                                    }
                                    else
                                    {
                                        LogMessager.WriteInfo("Export Path is Null - Media Type.");
                                    }
                                }
                                else
                                {
                                    LogMessager.WriteInfo("Get ApplicationEntry List Is Null");
                                }
                            }
                            else
                            {
                                List<Track> exporttracklist2 = transMediaTypeViewModel2.GetSelectTrackList();
                                if (exporttracklist2 != null && exporttracklist2.Count > 0)
                                {
                                    string exportpath = TransferUI.Properties.Settings.Default.WinzardToPcPath;
                                    if (!string.IsNullOrEmpty(exportpath))
                                    {
                                        // For non-application media the wizard is closed as soon
                                        // as a track list and folder are present.
                                        _winzardvm.WintestObject.Close();
                                        LogMessager.WriteInfo("--------------Start Export Media Type media--------------");
                                        AbstractProgress transProgress = null;
                                        // Books use BooksExporter; every other type uses
                                        // FileExporter with the flag set to true.
                                        if (transMediaTypeViewModel2.MediaTypeSelectEnum == Utilities.LeftTreeNodesEnum.Category_iBooks)
                                        {
                                            transProgress = new CalrivioPodLib.Transfer.MediaTrans.BooksExporter(transsidentify, exporttracklist2, exportpath);
                                        }
                                        else
                                        {
                                            transProgress = new CalrivioPodLib.Transfer.MediaTrans.FileExporter(transsidentify, exporttracklist2, exportpath, true);
                                        }
                                        ProgressViewModel vm = new ProgressViewModel(transProgress, null, TransferUI.Utilities.OperatingType.toPC, transsidentify, progress);
                                        progress.DataContext = vm;
                                        progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                        progress.ShowDialog();

                                        if (_winzardvm != null)
                                        {
                                            _winzardvm.IsExecutResult = true;
                                        }
                                        LogMessager.WriteInfo("--------------Export Media Type media end--------------");
                                    }
                                    else
                                    {
                                        LogMessager.WriteInfo("Export Path Is Null. Media Type export media.");
                                    }
                                }
                                else
                                {
                                    TransferUI.Utilities.CommonTool.NoSelectMessage("Select MediaType, please!");
                                }
                            }
                        }
                        break;
                    case TransferUI.Utilities.RadioType.Playlist:
                        // Same guarded index read as the AllMedia case, ending in a
                        // playlist-specific retry message.
                        TransPlayListViewModel transPlayListViewModel = null;
                        try
                        {
                            transPlayListViewModel = Pages[1] as TransPlayListViewModel;
                        }
                        catch (Exception)
                        {
                            LogMessager.WriteInfo("Trans Playlist ViewModel Is Null.");
                            transPlayListViewModel = null;
                        }

                        if (transPlayListViewModel == null)
                        {
                            Utilities.CommonTool.NoSelectMessage("Get playlist data failed! Please try again.");
                            return;
                        }

                        IEnumerable<WizardPlayListViewModel> SelectPlaylistItems = from p in transPlayListViewModel.PlaylistTracks
                                                                                   where p.IsSelected == true
                                                                                   select p;
                        if (SelectPlaylistItems != null && SelectPlaylistItems.Count() > 0)
                        {
                            string exportpath = TransferUI.Properties.Settings.Default.WinzardToPcPath;
                            if (!string.IsNullOrEmpty(exportpath))
                            {
                                if (CheckOpenInformationWindow(winzardStep))
                                {
                                    LogMessager.WriteInfo("Limit Export. export playlist");
                                    return;
                                }

                                // 1.根据勾选的播放列表名称来计算最终所要放到UDisk播放列表中的Tacks。
                                List<Track> exportList = new List<Track>();
                                // The two-argument GetPlayListTrackList overload gathers tracks
                                // only; the tracks of all checked playlists are merged into
                                // exportList for a plain file export.
                                foreach (WizardPlayListViewModel wplvm in SelectPlaylistItems)
                                {
                                    transPlayListViewModel.GetPlayListTrackList(wplvm, exportList);
                                }

                                _winzardvm.WintestObject.Close();
                                // An empty merge is only logged. The exporter is still built with
                                // the empty list and the progress dialog still opens.
                                if (exportList.Count == 0)
                                {
                                    LogMessager.WriteInfo("Export Playlist Track Is Null.");
                                }

                                LogMessager.WriteInfo("--------------Start Export Playlist Track--------------");
                                // 传输上面打包出来的Tracks
                                string sidentify2 = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                                // Same FileExporter form as AllMedia, so playlist tracks land in
                                // the export folder the same way as a full export.
                                AbstractProgress alliPodMedia = new CalrivioPodLib.Transfer.MediaTrans.FileExporter(sidentify2, exportList, exportpath, true);
                                ProgressViewModel alliPodViewModel = new ProgressViewModel(alliPodMedia, null, TransferUI.Utilities.OperatingType.toPC, sidentify2, progress);
                                progress.DataContext = alliPodViewModel;
                                progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progress.ShowDialog();

                                if (_winzardvm != null)
                                {
                                    _winzardvm.IsExecutResult = true;
                                }
                                LogMessager.WriteInfo("--------------Export Playlist Track End--------------");
                            }
                            else
                            {
                                LogMessager.WriteInfo("Export Path Not Exist! export playlist");
                            }
                        }
                        else
                        {
                            Utilities.CommonTool.NoSelectMessage("No select playlists! export playlist");
                        }

                        break;
                    default:
                        break;

                }
            }
        }
        #endregion

        #region 开始所有ITunes传输

        /// <summary>
        /// 开始iTunesLib传输
        /// </summary>
        private void StartiTunesTransfer()
        {
            // Library transfers read only the wizard type here; the radio type is read inside the
            // two worker methods.
            TransferUI.Utilities.WinzardStepManager winzardStep = TransferUI.Utilities.WinzardStepManager.getInstence();
            //当向导类型是ItunesLib到某设备
            if (winzardStep.WinzardType == TransferUI.Utilities.WinzardType.Other_Device)
            {
                SoftwareInfo sq = SoftwareInfo.getInstence();

                // The library-to-device path does its own registration check. For a non-Android
                // build that is not registered, the information window is always shown for the
                // selected target, and the import count is tested only afterwards. This test looks
                // at AppType and IsRegister only.
                if (sq.ProgramBaseInfo.AppType != ProgramType.Android && !sq.IsRegister)
                {
                    TransferUI.View.Windows.InformationWindow information = new TransferUI.View.Windows.InformationWindow();
                    ViewModel.ShareViewModel.InformationViewModel informationViewModel = new ViewModel.ShareViewModel.InformationViewModel(information, ViewModel.ShareViewModel.InformationType.harass, ViewModel.ShareViewModel.TransferType.Import, winzardStep.SelectDeviceIdentity);
                    information.DataContext = informationViewModel;
                    information.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                    information.ShowDialog();

                    bool r = false;
                    // When the import limit for the target is reached, the wizard is closed and
                    // nothing is copied; otherwise the copy proceeds.
                    r = Utilities.TransLimitManager.IsReachImportLimitedCnt(winzardStep.SelectDeviceIdentity);
                    if (r)
                    {
                        _winzardvm.WintestObject.Close();
                        return;
                    }
                }

                // Reached either when registered or when below the import limit.
                iTuneslibToDevice();
            }
            else if (winzardStep.WinzardType == TransferUI.Utilities.WinzardType.PC_Folder)//当向导类型是ItunesLib到PC
            {
                // The PC folder path runs without the information window. Any other wizard type
                // falls through with no action.
                iTuneslibToPc();
            }

        }

        private void iTuneslibToDevice()
        {
            // The trimmed ConvertCachePath setting is passed as the last argument to the
            // iTunesToDevice constructors. All work runs inside one try, so any failure is logged
            // and swallowed.
            TransferUI.Utilities.RadioType radioType = TransferUI.Utilities.WinzardStepManager.getInstence().RadioType;
            string tmpcachepath = "";
            tmpcachepath = tmpcachepath = TransferUI.Properties.Settings.Default.ConvertCachePath.Trim();
            // Library media comes from the page at index 5. If the cast yields null, the AllMedia
            // and media-type branches do nothing.
            TransiTunesMediaViewModel transiTunesMediaViewModel = Pages[5] as TransiTunesMediaViewModel;  //数据源
            try
            {
                switch (radioType)
                {
                    case TransferUI.Utilities.RadioType.AllMedia://选中AllIPhone Media传输
                        if (transiTunesMediaViewModel != null)
                        {
                            // AllMedia sends every library track. UserDefinedPlaylists is read up
                            // front but passed on only when IsCheckPlayList is set.
                            List<iTunesAnalyze.Entity.Track> exporttracklist = transiTunesMediaViewModel.AllMediaTrackInfoList();
                            List<iTunesAnalyze.Entity.Playlist> playlist = transiTunesMediaViewModel.UserDefinedPlaylists();
                            if (exporttracklist != null && exporttracklist.Count > 0)
                            {
                                _winzardvm.WintestObject.Close();

                                SelectTransTypeViewModel transTypeVm = Pages[0] as SelectTransTypeViewModel;
                                string todevice = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;
                                ProgressView progress = new ProgressView();
                                AbstractProgress alliTunesMedia = null;

                                // Same two-checkbox grid as the library export: the playlist
                                // argument is null unless IsCheckPlayList is set, and the trailing
                                // bool is true only with IsCheckRatingList. For example, both
                                // unchecked gives iTunesToDevice(todevice, exporttracklist, null,
                                // false, tmpcachepath).
                                if (transTypeVm.IsCheckPlayList && transTypeVm.IsCheckRatingList)
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, exporttracklist, playlist, true, tmpcachepath);
                                }
                                else if (transTypeVm.IsCheckPlayList)
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, exporttracklist, playlist, false, tmpcachepath);
                                }
                                else if (transTypeVm.IsCheckRatingList)
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, exporttracklist, null, true, tmpcachepath);
                                }
                                else
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, exporttracklist, null, false, tmpcachepath);
                                }
                                ProgressViewModel alliTunesViewModel = new ProgressViewModel(alliTunesMedia, null, TransferUI.Utilities.OperatingType.toDevice, "", todevice, progress);
                                progress.DataContext = alliTunesViewModel;
                                progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progress.ShowDialog();

                                if (_winzardvm != null)
                                {
                                    _winzardvm.IsExecutResult = true;
                                }
                            }
                        }
                        break;
                    case TransferUI.Utilities.RadioType.iTunesMediaType://选中iTunes Media Type传输
                        if (transiTunesMediaViewModel != null)
                        {
                            List<iTunesAnalyze.Entity.Track> exporttracklist = null;
                            // SelectDistinguishedkind 18 takes its list from GetAppInfoList; every
                            // other kind uses GetSelectTrackList.
                            if (transiTunesMediaViewModel.SelectDistinguishedkind != 18)
                            {
                                exporttracklist = transiTunesMediaViewModel.GetSelectTrackList();
                            }
                            else
                            {
                                exporttracklist = transiTunesMediaViewModel.GetAppInfoList();
                            }
                            if (exporttracklist != null && exporttracklist.Count > 0)
                            {
                                _winzardvm.WintestObject.Close();
                                string todevice = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;
                                AbstractProgress alliTunesMedia = null;
                                // Each selected entry's Location is copied into transFile in
                                // order; for example, three entries give a three-element array of
                                // their locations. AppInstall and BookFileImporter take this
                                // array, while iTunesToDevice takes the track objects.
                                string[] transFile = new string[exporttracklist.Count()];
                                for (int i = 0; i < exporttracklist.Count(); i++)
                                {
                                    transFile[i] = exporttracklist[i].Location;
                                }

                                if (transiTunesMediaViewModel.SelectDistinguishedkind == 18)
                                {
                                    // For kind 18, installing needs the target in CIPodManager and
                                    // an ApplicationViewModel registered for it in
                                    // DeviceViewModel. If either is missing, no AppInstall runs.
                                    CalrivioPodLib.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(todevice);

                                    if (ipod != null)
                                    {
                                        CalrivioPodLib.ConfigerPlists.AppConfigPlist acpList = new AppConfigPlist(ipod); //archive默认归到WIFI
                                        ApplicationViewModel appvm = GetAppViewModel(todevice);
                                        if (appvm != null)
                                        {
                                            var appview = new AppProgressView();
                                            // AppInstall gets the paths as a list and shows its
                                            // own AppProgressView, owned by the main window.
                                            CalrivioPodLib.Transfer.AppOperate.AbstractProgress appProgress = new CalrivioPodLib.Transfer.AppOperate.AppInstall(todevice, transFile.ToList(), IPhoneConnector.ArchiveTypeEnum.WiFi);
                                            AppProgressViewModel vm = new AppProgressViewModel(appProgress, null, TransferUI.Utilities.OperatingType.toDevice, "", todevice, appview);

                                            appview.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                            appview.DataContext = vm;
                                            appview.ShowDialog();
                                            if (_winzardvm != null)
                                            {
                                                _winzardvm.IsExecutResult = true;
                                            }
                                        }
                                    }
                                }
                                else if (transiTunesMediaViewModel.SelectDistinguishedkind == 5)
                                {
                                    // Kind 5 sends the file paths to BookFileImporter. Other kinds
                                    // use iTunesToDevice, with true as the fourth argument when
                                    // the page's IsCheck is set.
                                    if (transFile != null && transFile.Count() > 0)
                                    {
                                        alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.BookFileImporter(todevice, transFile);
                                    }
                                }
                                else if (transiTunesMediaViewModel.IsCheck)
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, exporttracklist, null, true, tmpcachepath);
                                }
                                else
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, exporttracklist, tmpcachepath);
                                }
                                
                                if (alliTunesMedia == null)
                                {
                                    break;
                                }
                                // A fresh ProgressView is created per branch on this path, because
                                // no shared instance exists in this method.
                                ProgressView progress = new ProgressView();
                                ProgressViewModel alliTunesViewModel = new ProgressViewModel(alliTunesMedia, null, TransferUI.Utilities.OperatingType.toDevice, "", todevice, progress);
                                progress.DataContext = alliTunesViewModel;
                                progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progress.ShowDialog();

                                if (_winzardvm != null)
                                {
                                    _winzardvm.IsExecutResult = true;
                                }
                            }
                        }
                        break;
                    case TransferUI.Utilities.RadioType.Playlist://选中Playlist传输
                        TransPlayListViewModel transPlayListViewModel = Pages[1] as TransPlayListViewModel;
                        if (transPlayListViewModel != null)
                        {
                            // The wizard is closed before the playlist count is tested, so an
                            // empty playlist selection ends the wizard with no progress dialog.
                            _winzardvm.WintestObject.Close();
                            // GetPlayList returns the checked library playlists and
                            // GetiTunesPlayListTrack returns their tracks. Both go to
                            // iTunesToDevice, and IsCheckPlaylistRating decides the trailing bool.
                            List<iTunesAnalyze.Entity.Playlist> playlist = transPlayListViewModel.GetPlayList();
                            List<iTunesAnalyze.Entity.Track> trackList = transPlayListViewModel.GetiTunesPlayListTrack();
                            if (playlist != null && playlist.Count > 0)
                            {
                                string todevice = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;
                                SelectTransTypeViewModel transTypeVm = Pages[0] as SelectTransTypeViewModel;
                                AbstractProgress alliTunesMedia = null;
                                if (transTypeVm.IsCheckPlaylistRating)
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, trackList, playlist, true, tmpcachepath);
                                }
                                else
                                {
                                    alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesToDevice(todevice, trackList, playlist, false, tmpcachepath);
                                }

                                ProgressView progress = new ProgressView();
                                ProgressViewModel alliTunesViewModel = new ProgressViewModel(alliTunesMedia, null, TransferUI.Utilities.OperatingType.toDevice, "", todevice, progress);
                                progress.DataContext = alliTunesViewModel;
                                progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                progress.ShowDialog();

                                if (_winzardvm != null)
                                {
                                    _winzardvm.IsExecutResult = true;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        private void iTuneslibToPc()
        {
            // Library to PC: every radio type exports into WinzardToPcPath with iTunesFileExporter
            // and the flag set to true. Failures are logged and swallowed by the surrounding try.
            TransferUI.Utilities.RadioType radioType = TransferUI.Utilities.WinzardStepManager.getInstence().RadioType;
            TransiTunesMediaViewModel transiTunesMediaViewModel = Pages[5] as TransiTunesMediaViewModel;  //数据源
            try
            {
                switch (radioType)
                {
                    case TransferUI.Utilities.RadioType.AllMedia://选中AllIPhone Media传输
                        if (transiTunesMediaViewModel != null)
                        {
                            // AllMedia exports AllMediaTrackInfoList. An empty list or an empty
                            // path returns without closing the wizard.
                            List<iTunesAnalyze.Entity.Track> exporttracklist = transiTunesMediaViewModel.AllMediaTrackInfoList();
                            if (exporttracklist != null && exporttracklist.Count > 0)
                            {
                                string exportpath = TransferUI.Properties.Settings.Default.WinzardToPcPath;
                                if (!string.IsNullOrEmpty(exportpath))
                                {
                                    _winzardvm.WintestObject.Close();

                                    AbstractProgress alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesFileExporter(exporttracklist, exportpath, true);
                                    ProgressView progress = new ProgressView();
                                    ProgressViewModel alliTunesViewModel = new ProgressViewModel(alliTunesMedia, null, TransferUI.Utilities.OperatingType.toPC, "", progress);
                                    progress.DataContext = alliTunesViewModel;
                                    progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();

                                    if (_winzardvm != null)
                                    {
                                        _winzardvm.IsExecutResult = true;
                                    }
                                }
                            }
                        }

                        break;
                    case TransferUI.Utilities.RadioType.iTunesMediaType://选中iTunesT Media Type传输
                        if (transiTunesMediaViewModel != null)
                        {
                            // The media-type export uses GetSelectTrackList for every kind; the
                            // separate application list used on the device path is not read here.
                            List<iTunesAnalyze.Entity.Track> exporttracklist = transiTunesMediaViewModel.GetSelectTrackList();
                            if (exporttracklist != null && exporttracklist.Count > 0)
                            {
                                string exportpath = TransferUI.Properties.Settings.Default.WinzardToPcPath;
                                if (!string.IsNullOrEmpty(exportpath))
                                {
                                    _winzardvm.WintestObject.Close();
                                    AbstractProgress alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesFileExporter(exporttracklist, exportpath, true);
                                    ProgressView progress = new ProgressView();
                                    ProgressViewModel alliTunesViewModel = new ProgressViewModel(alliTunesMedia, null, TransferUI.Utilities.OperatingType.toPC, "", progress);
                                    progress.DataContext = alliTunesViewModel;
                                    progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();

                                    if (_winzardvm != null)
                                    {
                                        _winzardvm.IsExecutResult = true;
                                    }
                                }
                            }
                        }
                        break;
                    case TransferUI.Utilities.RadioType.Playlist://选中Playlist传输
                        TransPlayListViewModel transPlayListViewModel = Pages[1] as TransPlayListViewModel;
                        if (transPlayListViewModel != null)
                        {
                            string exportpath = TransferUI.Properties.Settings.Default.WinzardToPcPath;
                            if (!string.IsNullOrEmpty(exportpath))
                            {
                                // Here the wizard is closed as soon as the path is known, before
                                // the track list is checked.
                                _winzardvm.WintestObject.Close();
                                List<iTunesAnalyze.Entity.Track> trackList = transPlayListViewModel.GetiTunesPlayListTrack();
                                if (trackList != null && trackList.Count > 0)
                                {
                                    AbstractProgress alliTunesMedia = new CalrivioPodLib.Transfer.MediaTrans.iTunesFileExporter(trackList, exportpath, true);
                                    ProgressView progress = new ProgressView();
                                    ProgressViewModel alliTunesViewModel = new ProgressViewModel(alliTunesMedia, null, TransferUI.Utilities.OperatingType.toPC, "", progress);
                                    progress.DataContext = alliTunesViewModel;
                                    progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();

                                    if (_winzardvm != null)
                                    {
                                        _winzardvm.IsExecutResult = true;
                                    }
                                }
                            }

                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }
        #endregion

        #region 通用方法

        /// <summary>
        /// 检查是否打开介绍遏止窗口
        /// </summary>
        /// <returns>是否已经达到传输限制</returns>
        private bool CheckOpenInformationWindow(TransferUI.Utilities.WinzardStepManager winzardStep)
        {
            // Returns true only when the copy is unregistered and the limit has been reached;
            // callers then return at once. Non-Android builds that are neither registered nor
            // IsProSplitFree always see the information window, even below the limit.
            bool isreachmaxcounttotransfer = false; //是否已经达到限制数量

            //1.判断不是ProversionFree, 不是注册
            SoftwareInfo sq = SoftwareInfo.getInstence();

            if (sq.ProgramBaseInfo.AppType != ProgramType.Android && !sq.IsRegister && !sq.IsProSplitFree)
            {
                TransferUI.View.Windows.InformationWindow information = new TransferUI.View.Windows.InformationWindow();
                ViewModel.ShareViewModel.InformationViewModel informationViewModel;
                information.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;

                bool r = false;

                if (winzardStep.WinzardType == TransferUI.Utilities.WinzardType.Other_Device)
                {
                    // The device-to-device count is keyed by the source and target pair, and the
                    // window is given both identities. Any other wizard type counts exports from
                    // the source device alone and uses TransferType.Export.
                    r = Utilities.TransLimitManager.IsReachToDeviceLimitedCnt(winzardStep.DeviceIdentity, winzardStep.SelectDeviceIdentity);
                    informationViewModel = new ViewModel.ShareViewModel.InformationViewModel(information, ViewModel.ShareViewModel.InformationType.harass, winzardStep.DeviceIdentity, winzardStep.SelectDeviceIdentity);
                }
                else
                {
                    r = Utilities.TransLimitManager.IsReachExportLimitedCnt(winzardStep.DeviceIdentity);
                    informationViewModel = new ViewModel.ShareViewModel.InformationViewModel(information, ViewModel.ShareViewModel.InformationType.harass, ViewModel.ShareViewModel.TransferType.Export, winzardStep.DeviceIdentity);
                }

                information.DataContext = informationViewModel;
                // ShowDialog blocks until the window closes, so the limit result computed above
                // takes effect only afterwards.
                information.ShowDialog();
                if (r) //表示已经基本不能继续转移了
                {
                    // The wizard is closed here, which is why callers can simply return when this
                    // method reports true.
                    _winzardvm.WintestObject.Close();
                    isreachmaxcounttotransfer = true;
                }
            }
            return isreachmaxcounttotransfer;
        }


        /// <summary>
        /// 将相关文件传到目标设备中
        /// </summary>
        private void ToDeviceMedia(ProgressView progress, TransMediaTypeViewModel MediaTypeVm, List<Track> ExportTrackList, bool IsAllMedia)
        {
            // Copies from the source (DeviceIdentity) to the target (SelectDeviceIdentity),
            // closing the wizard first. With IsAllMedia true the transfer-type checkboxes decide
            // the form; with false, the media type chosen on MediaTypeVm decides.
            string sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
            string didentify = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;

            _winzardvm.WintestObject.Close();

            AbstractProgress toDeviceProgress = null;
            if (IsAllMedia == true)
            {
                var selectTranTypeVm = Pages[0] as SelectTransTypeViewModel;
                // With playlist checked, the copy uses BetweenDevicesWithPlaylist with the source
                // playlists from GetPlayList, adding true when rating is also checked. Otherwise
                // it uses BetweenDevices with Nodes.Music, adding true when only rating is
                // checked.
                if (selectTranTypeVm.IsCheckPlayList && selectTranTypeVm.IsCheckRatingList)
                {
                    List<Playlist> exporttrackplaylist = GetPlayList(MediaTypeVm);
                    toDeviceProgress = new BetweenDevicesWithPlaylist(sidentify, didentify, ExportTrackList, exporttrackplaylist, true);
                }
                else if (selectTranTypeVm.IsCheckPlayList)
                {
                    List<Playlist> exporttrackplaylist = GetPlayList(MediaTypeVm);
                    toDeviceProgress = new BetweenDevicesWithPlaylist(sidentify, didentify, ExportTrackList, exporttrackplaylist);
                }
                else if (selectTranTypeVm.IsCheckRatingList)
                {
                    toDeviceProgress = new BetweenDevices(sidentify, didentify, ExportTrackList, CalrivioPodLib.CommonEnum.Nodes.Music, true);
                }
                else
                {
                    toDeviceProgress = new BetweenDevices(sidentify, didentify, ExportTrackList, CalrivioPodLib.CommonEnum.Nodes.Music);
                }

                // Both forms end in OpenProgressWindow, which also supplies the target's music
                // list view model.
                OpenProgressWindow(progress, sidentify, didentify, toDeviceProgress);
            }
            else
            {
                // Applications go through AppBetweenPodInstall using the target device's
                // AppExportToDeviceType. Nothing opens if the app list is empty or the target is
                // not in CIPodManager.
                if (MediaTypeVm.MediaTypeSelectEnum == Utilities.LeftTreeNodesEnum.Category_Applications)
                {
                    GetAppViewModel(sidentify);
                    List<ApplicationEntry> appdownload = MediaTypeVm.GetAppInfoList();
                    if (appdownload != null && appdownload.Count > 0)
                    {
                        CalrivioPodLib.IPod pod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(didentify);
                        CalrivioPodLib.IPod ipod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(sidentify);
                        if (pod != null)
                        {
                            CalrivioPodLib.ConfigerPlists.AppConfigPlist acpList = new CalrivioPodLib.ConfigerPlists.AppConfigPlist(pod);


                            // 目前所有设备之间的传输是针对iPod的！
                            CalrivioPodLib.Transfer.AppOperate.AbstractProgress appProgress = new CalrivioPodLib.Transfer.AppOperate.AppBetweenPodInstall(sidentify, didentify, appdownload, acpList.AppExportToDeviceType);
                            var appview = new AppProgressView();
                            AppProgressViewModel vm = new AppProgressViewModel(appProgress, null, TransferUI.Utilities.OperatingType.toDevice, sidentify, didentify, appview);

                            appview.DataContext = vm;
                            appview.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            appview.ShowDialog();
                        }
                    }
                }
                else if (MediaTypeVm.MediaTypeSelectEnum == Utilities.LeftTreeNodesEnum.Category_iBooks)
                {
                    // Books use BookBetweenDevice with Nodes.iBooks, in a ProgressView of their
                    // own rather than the one passed in, and need a target identity. An empty
                    // track list shows the default no-selection message.
                    if (ExportTrackList != null && ExportTrackList.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(didentify))
                        {
                            AbstractProgress transProgress = null;
                            var pView = new ProgressView();

                            transProgress = new CalrivioPodLib.Transfer.MediaTrans.BookBetweenDevice(sidentify, didentify, ExportTrackList, CalrivioPodLib.CommonEnum.Nodes.iBooks);

                            // The book progress view model gets no media list view model (null)
                            // and is shown directly, so IsExecutResult is not set on this path.
                            ProgressViewModel vm = new ProgressViewModel(transProgress, null, TransferUI.Utilities.OperatingType.toDevice, sidentify, didentify, pView);
                            pView.DataContext = vm;
                            pView.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                            pView.ShowDialog();
                        }
                    }
                    else
                    {
                        TransferUI.Utilities.CommonTool.NoSelectMessage();
                    }
                }
                else
                {
                    // 其余的媒体类型
                    SelectTransTypeViewModel transTypeVm = Pages[0] as SelectTransTypeViewModel;
                    // Other types default to Nodes.Music; only Category_Ringtone switches to
                    // Nodes.Tones. IsCheck adds the trailing true argument to BetweenDevices.
                    CalrivioPodLib.CommonEnum.Nodes transNode = CalrivioPodLib.CommonEnum.Nodes.Music;
                    if (MediaTypeVm.MediaTypeSelectEnum == Utilities.LeftTreeNodesEnum.Category_Ringtone)
                    {
                        transNode = CalrivioPodLib.CommonEnum.Nodes.Tones;
                    }

                    if (MediaTypeVm.IsCheck) //MusicVideo媒体类型
                    {
                        toDeviceProgress = new CalrivioPodLib.Transfer.MediaTrans.BetweenDevices(sidentify, didentify, ExportTrackList, transNode, true);
                    }
                    else
                    {
                        toDeviceProgress = new CalrivioPodLib.Transfer.MediaTrans.BetweenDevices(sidentify, didentify, ExportTrackList, transNode);
                    }


                    OpenProgressWindow(progress, sidentify, didentify, toDeviceProgress);
                }

            }
        }


        /// <summary>
        /// 打开进度条
        /// </summary>
        /// <param name="progress">进度条窗口对象</param>
        /// <param name="sidentify">源iPod标识符</param>
        /// <param name="didentify">目的iPod对象</param>
        /// <param name="toDeviceProgress">传输相关参数信息</param>
        private void OpenProgressWindow(ProgressView progress, string sidentify, string didentify, AbstractProgress toDeviceProgress)
        {
            // Fetches the target device's music list view model and hands it to the progress view
            // model; it is null when DeviceViewModel has no music entry for that identity.
            MediaListViewModel medialistVM = GetMediaViewModel(didentify); //获取ViewModel
            ProgressViewModel beMediaViewModel = new ProgressViewModel(toDeviceProgress, medialistVM, TransferUI.Utilities.OperatingType.toDevice, sidentify, didentify, progress);
            progress.DataContext = beMediaViewModel;

            progress.Owner = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
            // ShowDialog blocks until the copy window closes, and only then is IsExecutResult set
            // on the owner.
            progress.ShowDialog();
            if (_winzardvm != null)
            {
                _winzardvm.IsExecutResult = true;
            }
        }


        /// <summary>
        /// 获取Application ViewModel  
        /// </summary>
        /// <param name="sidentify">设备唯一标识符</param>
        /// <returns>ViewModel</returns>
        private ApplicationViewModel GetAppViewModel(string sidentify)
        {
            // Looks up the per-device view models kept by DeviceViewModel. The inner dictionary is
            // keyed by the localized display name of Category_Applications, so the lookup follows
            // the current language resources. Returns null when the device or its entry is absent.
            ApplicationViewModel vm = null;
            DeviceViewModel deviceVM = DeviceViewModel.getInstence();
            if (deviceVM.DictionaryDeviceControl.ContainsKey(sidentify))
            {
                // Indexing is safe here because ContainsKey was checked first.
                Dictionary<string, ViewModelBase> dic = deviceVM.DictionaryDeviceControl[sidentify];
                string appString = TransferUI.Utilities.LanguageResManager.GetResourceValue(Utilities.LeftTreeNodesEnum.Category_Applications.ToString());
                if (dic.ContainsKey(appString))
                {
                    vm = dic[appString] as ApplicationViewModel;
                }
            }
            return vm;
        }
        /// <summary>
        /// 获取媒体 ViewModel
        /// </summary>
        /// <param name="identify">设备唯一标识符</param>
        /// <returns>MediaListViewModel</returns>
        private MediaListViewModel GetMediaViewModel(string identify)
        {
            // Same lookup as GetAppViewModel, but keyed by the localized name of Category_Music
            // and cast to MediaListViewModel.
            MediaListViewModel vmList = null;

            DeviceViewModel deviceVM = DeviceViewModel.getInstence();
            if (deviceVM.DictionaryDeviceControl.ContainsKey(identify))
            {
                Dictionary<string, ViewModelBase> dic = deviceVM.DictionaryDeviceControl[identify];
                string musicstr = TransferUI.Utilities.LanguageResManager.GetResourceValue(TransferUI.Utilities.LeftTreeNodesEnum.Category_Music.ToString());
                if (dic.ContainsKey(musicstr))
                {
                    vmList = dic[musicstr] as MediaListViewModel;
                }
            }
            return vmList;
        }

        /// <summary>
        /// 获取Playlist列表
        /// </summary>
        private List<Playlist> GetPlayList(TransMediaTypeViewModel MediaTypeVm)
        {
            // Queries the TrackRepository for the source device's playlists and keeps only the
            // user-defined and master ones. Returns an empty list when the source identity is
            // empty. On any exception it returns whatever was collected before the failure.
            List<Playlist> exportplaylist = new List<Playlist>();

            try
            {
                var trackRepository = DataAccess.TrackRepository.CreateInstence(); //获取track数据
                var sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
                List<Model.Entity.PlayListEntity> playlistEntity = null;
                if (!string.IsNullOrEmpty(sidentify))
                {
                    // QueryMediaOrPlayList fills PlayEntityList on the repository, so the property
                    // must be read after the query.
                    trackRepository.QueryMediaOrPlayList(sidentify, TransferUI.Utilities.LeftTreeNodesEnum.Category_Playlist, false);
                    playlistEntity = trackRepository.PlayEntityList;
                }

                //将播放列表包装起来
                if (playlistEntity != null)
                {
                    foreach (var playwrapper in playlistEntity)
                    {
                        // Each wrapper contributes its inner _playlist object when it is either
                        // user-defined or the master playlist.
                        if (playwrapper.IsUserDefinedPlaylist || playwrapper.IsMaster)//播放列表和Master播放列表
                        {
                            exportplaylist.Add(playwrapper._playlist);//获取播放列表对象
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return exportplaylist;
        }

        #endregion
        /// <summary>
        /// 创建菜单
        /// </summary>
        private void CreateNavigation()
        {
            // Rebuilds the breadcrumbs from scratch for the recorded step: first the direction
            // crumb from CreateSelectExportMenu, then the step-specific crumbs. For example, the
            // Other_Device wizard on WinzardFinishView with Playlist gives four crumbs: to-device,
            // to-device-name, playlist, output.
            MenuList.Clear();
            TransferUI.Utilities.WinzardStep winzardStep = TransferUI.Utilities.WinzardStepManager.getInstence().RecordWinzardStep;
            TransferUI.Utilities.WinzardType winzardType = TransferUI.Utilities.WinzardStepManager.getInstence().WinzardType;

            if (winzardStep == TransferUI.Utilities.WinzardStep.TransTypeView
                   || winzardStep == TransferUI.Utilities.WinzardStep.DeviceTransTypeView)
            {
                CreateSelectExportMenu(winzardType);

                //在设备对设备传输的情况下，添加要归到的设备的Name
                if (winzardType == TransferUI.Utilities.WinzardType.Other_Device)
                {
                    MenuCrumbsViewModel firstmenuCrumbsViewModel = new MenuCrumbsViewModel();
                    // The crumb is added even without a selected device, in which case its title
                    // stays unset. When the identity no longer resolves in CIPodManager, the
                    // device name is left empty.
                    string sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;
                    if (!string.IsNullOrEmpty(sidentify))
                    {
                        CalrivioPodLib.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(sidentify);
                        string devicename = ipod != null ? ipod.DeviceInfo.DeviceName : "";
                        if (!string.IsNullOrEmpty(devicename))
                        {
                            //为了兼容重定义DeviceName
                            devicename = devicename.Replace("\"", "").Replace("“", "");
                        }
                        // The cleaned device name fills the placeholder in the localized
                        // iWizard_Menu_toOtherDevice format string.
                        firstmenuCrumbsViewModel.MenuTitle = string.Format(TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_toOtherDevice"), devicename);
                    }
                    MenuList.Add(firstmenuCrumbsViewModel);

                }
                SelectTransTypeViewModel transTypeViewModel = Pages[0] as SelectTransTypeViewModel;
                // LoadTipsMessage refreshes the hint text on the transfer-type page whenever that
                // page is the current step.
                transTypeViewModel.LoadTipsMessage();
            }
            else if (winzardStep == TransferUI.Utilities.WinzardStep.DeviceSelect)
            {
                // The device selector step shows only the direction crumb.
                CreateSelectExportMenu(winzardType);
            }
            else if (winzardStep == TransferUI.Utilities.WinzardStep.PlayListView || winzardStep == TransferUI.Utilities.WinzardStep.MediaTypeView)
            {
                CreateSelectExportMenu(winzardType);

                MenuCrumbsViewModel mediaTypeviewmodel = new MenuCrumbsViewModel();
                // A single second crumb names the selection page: the playlist title for
                // PlayListView and the select-item title for MediaTypeView.
                if (winzardStep == TransferUI.Utilities.WinzardStep.PlayListView)
                {
                    mediaTypeviewmodel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_Playlist");
                }
                else
                {
                    mediaTypeviewmodel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_SelectItem");
                }
                MenuList.Add(mediaTypeviewmodel);


            }
            else if (winzardStep == TransferUI.Utilities.WinzardStep.WinzardFinishView)
            {
                // The finish step repeats the same leading crumbs as the transfer-type step before
                // adding its own.
                CreateSelectExportMenu(winzardType);

                if (winzardType == TransferUI.Utilities.WinzardType.Other_Device)
                {
                    MenuCrumbsViewModel firstmenuCrumbsViewModel = new MenuCrumbsViewModel();
                    string sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().SelectDeviceIdentity;
                    if (!string.IsNullOrEmpty(sidentify))
                    {
                        CalrivioPodLib.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(sidentify);
                        string devicename = ipod != null ? ipod.DeviceInfo.DeviceName : "";
                        if (!string.IsNullOrEmpty(devicename))
                        {
                            //为了兼容重定义DeviceName
                            devicename = devicename.Replace("\"", "").Replace("“", "");
                        }
                        firstmenuCrumbsViewModel.MenuTitle = string.Format(TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_toOtherDevice"), devicename);
                    }
                    MenuList.Add(firstmenuCrumbsViewModel);

                }
                TransferUI.Utilities.RadioType radioType = TransferUI.Utilities.WinzardStepManager.getInstence().RadioType;
                // Both media-type radios share the select-item crumb. AllMedia skipped selection,
                // so it adds no middle crumb and its breadcrumb goes straight to output.
                if (radioType == TransferUI.Utilities.RadioType.MediaType || radioType == TransferUI.Utilities.RadioType.iTunesMediaType)
                {
                    MenuCrumbsViewModel mediaTypeviewmodel = new MenuCrumbsViewModel();
                    mediaTypeviewmodel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_SelectItem");
                    MenuList.Add(mediaTypeviewmodel);
                }
                else if (radioType == TransferUI.Utilities.RadioType.Playlist)
                {
                    MenuCrumbsViewModel playlistviewmodel = new MenuCrumbsViewModel();
                    playlistviewmodel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_Playlist");
                    MenuList.Add(playlistviewmodel);
                }

                // The output crumb is always last on the finish step.
                MenuCrumbsViewModel finishviewmodel = new MenuCrumbsViewModel();
                finishviewmodel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_Output");
                MenuList.Add(finishviewmodel);
            }
            else if (winzardStep == TransferUI.Utilities.WinzardStep.WinzardStartView)
            {
                //不创建菜单列表
                MenuList.Clear();
            }
        }
        /// <summary>
        /// 创建传输方向菜单
        /// </summary>
        private void CreateSelectExportMenu(TransferUI.Utilities.WinzardType winzardType)
        {
            //创建第一层目录
            MenuCrumbsViewModel menuCrumbsViewModel = new MenuCrumbsViewModel();
            // The first crumb names the transfer direction from localized resources.
            if (winzardType == TransferUI.Utilities.WinzardType.iTunes)
            {
                menuCrumbsViewModel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_iTunesLibrary");
            }
            else if (winzardType == TransferUI.Utilities.WinzardType.PC_Folder)
            {
                menuCrumbsViewModel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_toPc");
            }
            else if (winzardType == TransferUI.Utilities.WinzardType.Other_Device)
            {
                menuCrumbsViewModel.MenuTitle = TransferUI.Utilities.LanguageResManager.GetResourceValue("iWizard_Menu_toDevice");
            }
            else
            {
                // Any other wizard type falls back to its enum name with underscores replaced by
                // spaces.
                menuCrumbsViewModel.MenuTitle = winzardType.ToString().Replace("_", " ");
            }

            MenuList.Add(menuCrumbsViewModel);
        }

        /// <summary>
        /// 点击OK提交事件
        /// </summary>
        private void OkCommandMethod()
        {
            // NextWizardPage runs first, so its checks, such as the device check on Other_Device,
            // still apply; the buttons are hidden even if that move was refused.
            NextWizardPage();
            OKButtonVisibility = System.Windows.Visibility.Collapsed;
            CancelButtonVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 点击cancel取消提交事件
        /// </summary>
        private void CancelCommadnMethod()
        {
            // Hides OK and Cancel, then closes the WintestObject if one is present, which ends the
            // wizard without a transfer.
            OKButtonVisibility = System.Windows.Visibility.Collapsed;
            CancelButtonVisibility = System.Windows.Visibility.Collapsed;
            if (_winzardvm.WintestObject != null)
            {
                _winzardvm.WintestObject.Close();
            }
        }
        #endregion
    }
}
