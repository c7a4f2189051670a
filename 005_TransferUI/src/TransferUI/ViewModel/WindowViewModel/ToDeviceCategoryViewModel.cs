/*
 * Moves data from a connected source device (_ipod) to another connected device in two steps: the
 * user picks a target from the other devices CIPodManager reports, then picks which categories to
 * transfer. InitSelectDevicesPanel is the entry point. It fills DeviceList through
 * QueryOtherDevices, preselects the first device, and then either jumps straight to the category
 * page or shows the device list, setting the Visibility properties that swap panels and buttons.
 * NextCommand builds AllExportMenuItems for the selected target through InitMenuItems, and
 * BackCommand rebuilds the device list. StartToDeviceMethod runs the pre-transfer checks and
 * leaves the chosen items in SelectMenuItems. Plain transfer, clone and merge share this path; the
 * constructor used picks the mode, and several methods reset the shared targetPod.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CalrivioPodLib;

using TransferUI.Model;
using System;
using TransferUI.Utilities;
using CalrivioPodLib.Parsers.Information.Factory;
using CalrivioPodLib.Parsers.Information.Interface;

using CalrivioPodLib.CPod;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// The fields below hold the mode flags and the source and target devices. Each public
    /// Visibility or text property raises PropertyChanged, so the bound view can switch between the
    /// device page and the category page.
    /// </summary>
    public class ToDeviceCategoryViewModel : ViewModelBase
    {
        #region 全局变量

        /// <summary>
        /// Set to true only by the (ipod, menuItems) constructor. It lets InitSelectDevicesPanel
        /// open the category page directly when a single other device is found, and it shows Next
        /// rather than Start on the device page.
        /// </summary>
        bool _initMenu;

        /// <summary>
        /// The source device. Its serial number keeps it out of the device list, and its version
        /// and family are compared with the target's.
        /// </summary>
        IPod _ipod;

        /// <summary>
        /// 是否为克隆
        /// </summary>
        bool _isClone;
        /// <summary>
        /// Set only by the merge/clone constructor when isClone is false, so _isClone and _isMerge
        /// are never both true. With neither set, the view model runs a plain transfer.
        /// </summary>
        bool _isMerge;
        /// <summary>
        /// The target device. QueryOtherDevices sets it to the first listed device, InitMenuItems
        /// sets it to the selected one when that device supports menus, and StartToDeviceMethod
        /// sets it again from the selection. It is not assigned when no other device is found.
        /// </summary>
        public IPod targetPod;
        /// <summary>
        /// Candidate categories from the caller. InitMenuItems filters them into AllExportMenuItems
        /// and returns false while this is null, which is the case after the single-argument
        /// constructor.
        /// </summary>
        private List<MenuItemModel> _menuItems;
        private List<MenuItemModel> _selectMenuItems;
        /// <summary>
        /// Output of StartToDeviceMethod: the checked entries of AllExportMenuItems, with any
        /// playlist entry moved to the end.
        /// </summary>
        public List<MenuItemModel> SelectMenuItems
        {
            get { return _selectMenuItems; }
            set { _selectMenuItems = value; }
        }
        #endregion

        #region 通知属性

        /// <summary>
        /// 选择设备面板
        /// </summary>
        private Visibility _selectDevicePanel;
        public Visibility SelectDevicePanel
        {
            get { return _selectDevicePanel; }
            set
            {
                _selectDevicePanel = value;
                OnPropertyChanged("SelectDevicePanel");
            }
        }
        /// <summary>
        /// 选择导出项面板
        /// </summary>
        private Visibility _selectItemPanel = Visibility.Collapsed;
        /// <summary>
        /// Starts collapsed, so the device page is what shows until a method switches to the
        /// category page.
        /// </summary>
        public Visibility SelectItemPanel
        {
            get { return _selectItemPanel; }
            set
            {
                _selectItemPanel = value;
                OnPropertyChanged("SelectItemPanel");
            }
        }
        /// <summary>
        /// 返回
        /// </summary>
        private Visibility _backVisible;
        public Visibility BackVisible
        {
            get { return _backVisible; }
            set
            {
                _backVisible = value;
                OnPropertyChanged("BackVisible");
            }
        }
        /// <summary>
        /// 下一步
        /// </summary>
        private Visibility _nextVisible;
        public Visibility NextVisible
        {
            get { return _nextVisible; }
            set
            {
                _nextVisible = value;
                OnPropertyChanged("NextVisible");
            }
        }
        /// <summary>
        /// 克隆提示
        /// </summary>
        private Visibility _clonePromptVisible = Visibility.Collapsed;
        public Visibility ClonePromptVisible
        {
            get { return _clonePromptVisible; }
            set
            {
                _clonePromptVisible = value;
                OnPropertyChanged("ClonePromptVisible");
            }
        }
        /// <summary>
        /// 克隆提示
        /// </summary>
        private string _cloneTips;
        public string CloneTips
        {
            get { return _cloneTips; }
            set
            {
                _cloneTips = value;
                OnPropertyChanged("CloneTips");
            }
        }
        /// <summary>
        /// 克隆提示View
        /// </summary>
        private Visibility _cloneTipsVisiable = Visibility.Collapsed;
        public Visibility CloneTipsVisiable
        {
            get { return _cloneTipsVisiable; }
            set
            {
                _cloneTipsVisiable = value;
                OnPropertyChanged("CloneTipsVisiable");
            }
        }
        /// <summary>
        /// 标题
        /// </summary>
        private string _title = "";
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        /// <summary>
        /// 标题View
        /// </summary>
        private Visibility _titleVisiable;
        public Visibility TitleVisiable
        {
            get { return _titleVisiable; }
            set
            {
                _titleVisiable = value;
                OnPropertyChanged("TitleVisiable");
            }
        }
        /// <summary>
        /// 开始同步
        /// </summary>
        private Visibility _startVisiable;
        public Visibility StartVisiable
        {
            get { return _startVisiable; }
            set
            {
                _startVisiable = value;
                OnPropertyChanged("StartVisiable");
            }
        }
        /// <summary>
        /// 当前设备
        /// </summary>
        private DeviceItemViewModel _selectedDeviceItemVM;
        public DeviceItemViewModel SelectedDeviceItemVM
        {
            get { return _selectedDeviceItemVM; }
            set
            {
                _selectedDeviceItemVM = value;
                OnPropertyChanged("SelectedDeviceItemVM");
            }
        }
        /// <summary>
        /// 设备图片
        /// </summary>
        private string _exportToImage;
        public string ExportToImage
        {
            get { return _exportToImage; }
            set
            {
                _exportToImage = value;
                OnPropertyChanged("ExportToImage");
            }
        }
        /// <summary>
        /// 设备列表
        /// </summary>
        private ObservableCollection<DeviceItemViewModel> _deviceList
            = new ObservableCollection<DeviceItemViewModel>();
        /// <summary>
        /// QueryOtherDevices clears and refills the existing instance rather than assigning a new
        /// one, so the setter's notification is not raised by that path.
        /// </summary>
        public ObservableCollection<DeviceItemViewModel> DeviceList
        {
            get { return _deviceList; }
            set
            {
                _deviceList = value;
                OnPropertyChanged("DeviceList");
            }
        }

        /// <summary>
        /// 导出项选项信息
        /// </summary>
        private ObservableCollection<MenuItemModel> _allExportMenuItems
            = new ObservableCollection<MenuItemModel>();
        /// <summary>
        /// Rebuilt by InitMenuItems for each selected target. Each entry's IsSelected decides
        /// whether StartToDeviceMethod includes it.
        /// </summary>
        public ObservableCollection<MenuItemModel> AllExportMenuItems
        {
            get { return _allExportMenuItems; }
            set
            {
                _allExportMenuItems = value;
                OnPropertyChanged("AllExportMenuItems");
            }
        }
        #endregion

        #region 命令属性
        /// <summary>
        /// 下一步
        /// </summary>
        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get
            {
                // Each read builds a new RelayCommand that runs NextCommandMethod. The command is
                // enabled only while CanExecuteCommand finds a checked device in DeviceList.
                return new RelayCommand(
                param => NextCommandMethod(),
                para => CanExecuteCommand(para));
            }
            set
            {
                _nextCommand = value;
                OnPropertyChanged("NextCommand");
            }
        }
        /// <summary>
        /// 返回
        /// </summary>
        private ICommand _backCommand;
        public ICommand BackCommand
        {
            get
            {
                // Each read builds a new RelayCommand that runs BackCommandMethod. It has no
                // CanExecute predicate, so it is always enabled.
                return new RelayCommand(
                param => BackCommandMethod());
            }
            set
            {
                _backCommand = value;
                OnPropertyChanged("BackCommand");
            }
        }

        #endregion
        #region 构造

        public ToDeviceCategoryViewModel(IPod ipod)
        {
            // This constructor sets no menu list and neither clone nor merge. InitMenuItems will
            // therefore return false, and InitSelectDevicesPanel returns false when exactly one
            // other device exists.
            _ipod = ipod;
            _initMenu = false;
            _exportToImage = "/Resources/Image/ExportSelection/qt_to_device.png";
        }

        //merge/clone
        public ToDeviceCategoryViewModel(IPod ipod, bool isClone, List<MenuItemModel> menuItems)
        {
            // isClone true selects clone mode and false selects merge mode. _initMenu stays false,
            // so a single found device makes InitSelectDevicesPanel return false, and with several
            // devices the device page shows Start instead of Next.
            _ipod = ipod;
            _initMenu = false;
            _exportToImage = "/Resources/Image/ExportSelection/qt_to_device.png";
            _isClone = isClone;
            if (!isClone)
            {
                _isMerge = true;
            }
            _menuItems = menuItems;
        }

        /// <summary>
        /// 转移到当前设备
        /// </summary>
        /// <param name="menuItems">所有菜单项</param>
        /// <param name="ipod">已连接的Ipod类</param>
        public ToDeviceCategoryViewModel(IPod ipod, List<MenuItemModel> menuItems)
        {
            _ipod = ipod;
            // _initMenu true lets a single found device skip the device page and go straight to
            // the category list.
            _initMenu = true;
            this._menuItems = menuItems;
            _exportToImage = "/Resources/Image/ExportSelection/qt_to_device.png";
        }

        #endregion
        #region 方法
        /// <summary>
        /// 初始化选择设备
        /// </summary>
        public bool InitSelectDevicesPanel()
        {
            // r starts true and turns false only when DeviceList is empty. The single-device
            // branch returns false directly when _initMenu is off. It still returns true when
            // InitMenuItems fails, after the notice has been shown.
            bool r = true;
            //如果当前设备对应多个设备(通过家族名)则显示选择设备列表
            QueryOtherDevices();
            #region 没有找到其他设备
            //如果没有找到其他设备
            if (DeviceList.Count == 1)
            {
                // Exactly one other device. With _initMenu set, QueryOtherDevices has already
                // checked that device, so its categories can be built at once.
                if (_initMenu)
                {
                    //如果菜单项初始化失败(找不到设备或无可导出的菜单项)
                    if (!InitMenuItems())
                    {
                        // InitMenuItems returned false: the menu list is null, no device is
                        // checked, the target is missing or lists no menus, or no category
                        // matched. The localized notice under this key is shown with an Ok button
                        // only.
                        string info = LanguageResManager.GetResourceValue("ToDeviceCategory_id_1");
                        ToolsHelperView.OpenConfirmWindow(info, ButtonType.Ok);
                    }
                    else
                    {
                        //直接显示选择导出项页面
                        SelectDevicePanel = Visibility.Collapsed;
                        // The category page is shown directly, with Start and without Back,
                        // because there is no other device to return to.
                        SelectItemPanel = Visibility.Visible;
                        NextVisible = Visibility.Collapsed;
                        BackVisible = Visibility.Collapsed;
                        StartVisiable = Visibility.Visible;
                    }
                }
                else
                {
                    return false;
                }
            }
            #region 找到其他设备
            else if (DeviceList.Count >= 1)
            {
                //标题
                this.Title = LanguageResManager.GetResourceValue("ToDeviceCategory_id_2");

                // This branch is reached only with two or more devices, since a count of one is
                // handled above. The device page is shown with the localized heading.
                SelectDevicePanel = Visibility.Visible;
                SelectItemPanel = Visibility.Collapsed;
                BackVisible = Visibility.Collapsed;

                #region 从"SelectExportCategoryWindow"界面进入
                if (_initMenu)
                {
                    // Entry from the export-category window: Next leads to InitMenuItems through
                    // NextCommand, so Start stays hidden until then.
                    NextVisible = Visibility.Visible;
                    ClonePromptVisible = Visibility.Collapsed;
                    StartVisiable = Visibility.Collapsed;
                }
                #endregion
                else
                {
                    //今日教程(克隆/合并)进入
                    NextVisible = Visibility.Collapsed;
                    // Clone or merge entry: Start is offered on the device page itself, and the
                    // clone prompt is shown only in clone mode.
                    StartVisiable = Visibility.Visible;
                    if (_isClone)
                    {
                        ClonePromptVisible = Visibility.Visible;
                    }
                    else
                    {
                        ClonePromptVisible = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // DeviceList is empty, for example when no other device is connected or, in clone
                // mode, none passes the iOS version filter.
                r = false;
            }
            #endregion

            #endregion

            return r;
        }
        /// <summary>
        /// 初始化菜单项
        /// </summary>
        private bool InitMenuItems()
        {
            // Builds AllExportMenuItems for the first checked device in DeviceList and sets Title.
            // It returns true only when at least one entry results. The early returns leave
            // AllExportMenuItems untouched, because Clear comes after them.
            if (_menuItems == null)
            {
                return false;
            }
            var selectedItem = this.DeviceList.ToList().Find(d => d.IsSelected);
            if (selectedItem == null)
            {
                return false;
            }

            AllExportMenuItems.Clear();
            // This writes the backing field, so no SelectedDeviceItemVM change notification is
            // raised here. NextCommandMethod sets the property afterwards.
            _selectedDeviceItemVM = selectedItem;
            string deviceKey = selectedItem.SerialNo;
            // The serial number serves as the CIPodManager key. A null result makes the method
            // return false at the end.
            IPod targetCIPod = CIPodManager.getInstence().GetCIPodByKey(deviceKey);
            if (targetCIPod != null)
            {
                //获取目标设备支持的菜单项(菜单项对应的Quickxxx.xml是否存在)
                List<string> supportItems = targetCIPod.SupportMenus;
                // SupportMenus holds category names. An empty or missing list means nothing can be
                // transferred, and targetPod then keeps its previous value.
                if (supportItems == null || supportItems.Count == 0)
                {
                    return false;
                }
                else
                {
                    targetPod = targetCIPod;
                }
                string element;
                foreach (MenuItemModel item in this._menuItems)
                {
                    // Clone and merge skip the caller's photo and playlist entries. Clone adds its
                    // own camera-roll entry further down.
                    if (_isClone || _isMerge)
                    {
                        //"所有图片"/"播放列表"
                        if (item.IsPhotos || item.ItemCategory == MenuItemCategory.Playlists)
                        {
                            continue;
                        }
                    }
                    // An entry is kept only when its category's enum name appears in SupportMenus.
                    // Calendar never matches here, so a calendar entry appears only through the
                    // clone and merge blocks below. For example, a Notes entry is kept when
                    // SupportMenus contains "Notes".
                    element = supportItems.Find(m => m == item.ItemCategory.ToString() 
                        && m != MenuItemCategory.Calendar.ToString());
                    if (!string.IsNullOrEmpty(element))
                    {
                        AllExportMenuItems.Add(item);
                    }

                }
                #region 克隆/合并 菜单

                if (_isClone)
                {
                    // Compares major versions: "12.4.1" gives 12. Convert.ToInt32 throws a
                    // FormatException if the text before the first dot is not an integer.
                    string sourceVer = _ipod.DeviceInfo.Version;
                    string targetVer = targetPod.DeviceInfo.Version;
                    int source = Convert.ToInt32(sourceVer.Split('.')[0]);
                    int target = Convert.ToInt32(targetVer.Split('.')[0]);
                    // The camera-roll entry is offered only when the target's major version is not
                    // older than the source's. A source of 11 with a target of 12 adds it; a
                    // source of 13 with a target of 12 does not.
                    if (source <= target)
                    {

                        MenuItemModel menuPhoto = new MenuItemModel();
                        menuPhoto.ItemType = MenuItemType.item;
                        menuPhoto.IsPhotos = true;
                        menuPhoto.IsSelected = true;
                        menuPhoto.ItemCategory = MenuItemCategory.CameraRoll;
                        menuPhoto.MenuItemName = LanguageResManager.GetResourceValue("MenuItem_id_9");
                        menuPhoto.ResourceName = "MenuItem_id_10";
                        menuPhoto.ImagePath = "/Resources/Image/DeviceManageView/CommandIcon/photos.png";
                        // With more than three entries, the photo entry goes to index 3, the
                        // fourth position. With three or fewer it is appended, which for exactly
                        // three is also index 3.
                        if (AllExportMenuItems.Count > 3)
                        {
                            AllExportMenuItems.Insert(3, menuPhoto);
                        }
                        else
                        {
                            AllExportMenuItems.Add(menuPhoto);
                        }
                    }
                    // Calendar and Message entries are taken from the caller's list and appended
                    // after the filtered ones, independent of the SupportMenus check.
                    MenuItemModel menuCalendar = this._menuItems.Find(p => p.ItemCategory == MenuItemCategory.Calendar);
                    if (menuCalendar != null)
                    {
                        AllExportMenuItems.Add(menuCalendar);
                    }
                    MenuItemModel menuMessage = this._menuItems.Find(p => p.ItemCategory == MenuItemCategory.Message);
                    if (menuMessage != null)
                    {
                        AllExportMenuItems.Add(menuMessage);
                    }
                    //phone->phone增加通话记录迁移
                    if (CheckSourceTargetIsPhone(_ipod, targetPod))
                    {
                        // A call-history entry, checked by default, is built here only when
                        // CheckSourceTargetIsPhone accepts the source and target pair.
                        MenuItemModel menuCallHistory = new MenuItemModel();
                        menuCallHistory.ItemType = MenuItemType.item;
                        menuCallHistory.IsSelected = true;
                        menuCallHistory.ItemCategory = MenuItemCategory.CallHistory;
                        menuCallHistory.MenuItemName = LanguageResManager.GetResourceValue("MenuItem_id_18");
                        menuCallHistory.ResourceName = "MenuItem_id_18";
                        menuCallHistory.ImagePath = "/Resources/Image/DeviceManageView/CommandIcon/nav_phone.png";
                        if (menuCallHistory != null)
                        {
                            AllExportMenuItems.Add(menuCallHistory);
                        }
                    }
                }
                //phone->phone增加通话记录迁移
                if (_isMerge)
                {
                    // Merge appends the same Calendar, Message and call-history entries as clone,
                    // but no camera-roll entry.
                    MenuItemModel menuCalendar = this._menuItems.Find(p => p.ItemCategory == MenuItemCategory.Calendar);
                    if (menuCalendar != null)
                    {
                        AllExportMenuItems.Add(menuCalendar);
                    }
                    MenuItemModel menuMessage = this._menuItems.Find(p => p.ItemCategory == MenuItemCategory.Message);
                    if (menuMessage != null)
                    {
                        AllExportMenuItems.Add(menuMessage);
                    }
                    if (CheckSourceTargetIsPhone(_ipod, targetPod))
                    {
                        MenuItemModel menuCallHistory = new MenuItemModel();
                        menuCallHistory.ItemType = MenuItemType.item;
                        menuCallHistory.IsSelected = true;
                        menuCallHistory.ItemCategory = MenuItemCategory.CallHistory;
                        menuCallHistory.MenuItemName = LanguageResManager.GetResourceValue("MenuItem_id_18");
                        menuCallHistory.ResourceName = "MenuItem_id_18";
                        menuCallHistory.ImagePath = "/Resources/Image/DeviceManageView/CommandIcon/nav_phone.png";
                        if (menuCallHistory != null)
                        {
                            AllExportMenuItems.Add(menuCallHistory);
                        }
                    }
                }
                #endregion
                // The resource key depends on the mode, and plain transfer uses the export-window
                // key. The device name and family are passed as the first and second format
                // arguments.
                if (AllExportMenuItems.Count > 0)
                {
                    string deviceInfo = LanguageResManager.GetResourceValue("SelectExportCategoryWindow_id_1");
                    if(_isClone)
                    {
                        deviceInfo = LanguageResManager.GetResourceValue("ToDeviceCategory_id_3");
                    }
                    if(_isMerge)
                    {
                        deviceInfo = LanguageResManager.GetResourceValue("ToDeviceCategory_id_4");
                    }
                    this.Title = string.Format(deviceInfo,selectedItem.DeviceName,selectedItem.DeviceFamily);
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// 获取当前iPod其他设备
        /// </summary>
        void QueryOtherDevices()
        {
            // DeviceList is bound to the view, so it is cleared on the UI thread through the
            // dispatcher. Invoke waits until the clear has run.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.DeviceList.Clear();
            }));
            string sourceKey = this._ipod.DeviceInfo.SerialNumber;
            // CIPodManager returns the connected devices other than the one with the source serial
            // number.
            List<IPod> iPods = CIPodManager.getInstence().GetOthersCIPod(sourceKey);
            if (_isClone)
            {
                // Clone keeps only iOS devices whose major version is above 5: "6.1.3" passes and
                // "5.1.1" does not.
                iPods = iPods.FindAll(p => p.DeviceInfo.IsIosDevice == true 
                    && Convert.ToInt32(p.DeviceInfo.Version.Split('.')[0]) > 5);
            }
            foreach (IPod iPod in iPods)
            {
                // Devices without DeviceInfo are not added to the list.
                if (iPod.DeviceInfo != null)
                {
                    DeviceItemViewModel deviceVM = new DeviceItemViewModel();
                    deviceVM.DeviceName = iPod.DeviceInfo.DeviceName;
                    deviceVM.SerialNo = iPod.DeviceInfo.SerialNumber;
                    // The family enum name is lowercased and matched by substring in this order. A
                    // family that matches none keeps the empty image and family defaults.
                    string family = iPod.DeviceInfo.Family.ToString().ToLower();
                    if (family.Contains("iphone"))
                    {
                        deviceVM.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/iphone.png";
                        deviceVM.DeviceFamily = "iPhone";
                    }
                    else if (family.Contains("ipad"))
                    {
                        deviceVM.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipad.png";
                        deviceVM.DeviceFamily = "iPad";
                    }
                    else if (family.Contains("ipod_touch"))
                    {
                        deviceVM.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod.png";
                        deviceVM.DeviceFamily = "iPod Touch";
                    }
                    else if (family.Contains("ipod_classic"))
                    {
                        deviceVM.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod_classic.png";
                        deviceVM.DeviceFamily = "iPod Classic";
                    }
                    else if (family.Contains("ipod_nano"))
                    {
                        deviceVM.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod_nano.png";
                        deviceVM.DeviceFamily = "iPod Nano";
                    }
                    else if (family.Contains("ipod_shuffle"))
                    {
                        deviceVM.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod_shuffle.png";
                        deviceVM.DeviceFamily = "iPod Shuffle";

                    }
                    deviceVM.FreeSize = iPod.DeviceInfo.TotalDataAvailable;
                    this.DeviceList.Add(deviceVM);
                }
            }

            #region 设置默认选择设备


            // The first device is preselected so that Next is enabled at once and targetPod has a
            // value before InitMenuItems runs.
            if (this.DeviceList.Count > 0)
            {
                this.DeviceList.First().IsSelected = true;
                string key = this.DeviceList.First().SerialNo;
                targetPod = CIPodManager.getInstence().GetCIPodByKey(key);
            }
            #endregion

        }
        private bool CheckSourceTargetIsPhone(IPod sourceIPod, IPod targetIPod)
        {
            // Returns true only when both family names contain "iphone", ignoring case, and the
            // target's version does not start with the character '9'. For example, target "9.3.5"
            // gives false, while "10.2" gives true because only its first character "1" is
            // compared.
            bool isPhone = false;
            string tFamily = targetIPod.DeviceInfo.Family.ToString() != null ? targetIPod.DeviceInfo.Family.ToString() : "";
            string sFamily = sourceIPod.DeviceInfo.Family.ToString() != null ? sourceIPod.DeviceInfo.Family.ToString() : "";
            if (!string.IsNullOrEmpty(tFamily) && !string.IsNullOrEmpty(sFamily))
            {
                if (tFamily.ToLower().Contains("iphone") && sFamily.ToLower().Contains("iphone"))
                {
                    if (targetIPod.DeviceInfo.Version.Substring(0, 1) == "9")
                        isPhone = false;
                    else
                        isPhone = true;
                }
            }
            return isPhone;
        }

        /// <summary>
        /// 返回命令
        /// </summary>
        private void BackCommandMethod()
        {
            // Rebuilds the device list, which resets the selection to the first device and
            // replaces targetPod, then restores the device page with Next visible.
            QueryOtherDevices();
            SelectDevicePanel = Visibility.Visible;
            CloneTipsVisiable = Visibility.Visible;
            TitleVisiable = Visibility.Collapsed;
            SelectItemPanel = Visibility.Collapsed;
            NextVisible = Visibility.Visible;
            BackVisible = Visibility.Collapsed;
            StartVisiable = Visibility.Collapsed;
            ClonePromptVisible = Visibility.Collapsed;

        }
        /// <summary>
        /// 下一步命令
        /// </summary>
        private void NextCommandMethod()
        {
            // Nothing changes when InitMenuItems fails, so the user stays on the device page and
            // no message is shown.
            if (InitMenuItems())
            {
                // Reads the checked device again through the property, so the view is notified of
                // the selection.
                SelectedDeviceItemVM = DeviceList.ToList().Find(d => d.IsSelected);
                if (_isClone && SelectedDeviceItemVM != null)
                {
                    IPod iOldPod = CIPodManager.getInstence().GetCIPodByKey(SelectedDeviceItemVM.SerialNo);
                    if (iOldPod != null)
                    {
                        string titleName = iOldPod.DeviceInfo.DeviceName;
                    }
                }
                // Switches to the category page with Back and Start visible. The clone prompt
                // shows only in clone mode.
                SelectDevicePanel = Visibility.Collapsed;
                CloneTipsVisiable = Visibility.Collapsed;
                TitleVisiable = Visibility.Visible;
                SelectItemPanel = Visibility.Visible;
                NextVisible = Visibility.Collapsed;
                BackVisible = Visibility.Visible;
                StartVisiable = Visibility.Visible;

                if (_isClone)
                {
                    ClonePromptVisible = Visibility.Visible;
                }
                else
                {
                    ClonePromptVisible = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// 开始同步
        /// </summary>
        public bool StartToDeviceMethod()
        {
            // Returns false to stop the transfer whenever a check fails or the user declines a
            // prompt, and true otherwise, including when nothing is selected. targetPod is first
            // refreshed from the current selection, so the checks look at the device the user
            // picked.
            SelectedDeviceItemVM = DeviceList.ToList().Find(d => d.IsSelected);
            if (SelectedDeviceItemVM != null)
            {
                targetPod = CIPodManager.getInstence().GetCIPodByKey(SelectedDeviceItemVM.SerialNo);
            }

            // Clone and merge run the same checks in this order: Find My Device on the target,
            // backup encryption on the source, then backup encryption on the target. The first hit
            // ends the method, and the encryption tips receive the mode through ResultEnum.
            if (_isClone)
            {
                //查看查找我的设备是否打开
                if (iCloudHelper.CheckDeviceOpenFindMyDevice(targetPod))
                    return false;
                if (iCloudHelper.CheckDeviceBackupIsEncryption(_ipod))
                {
                    iCloudHelper.OpenBackupEncryptionTips(_ipod, ResultEnum.Clone);
                    return false;
                }
                if (iCloudHelper.CheckDeviceBackupIsEncryption(targetPod))
                {
                    iCloudHelper.OpenBackupEncryptionTips(targetPod, ResultEnum.Clone);
                    return false;
                }
            }
            if(_isMerge)
            {
                if (iCloudHelper.CheckDeviceOpenFindMyDevice(targetPod))
                    return false;
                if (iCloudHelper.CheckDeviceBackupIsEncryption(_ipod))
                {
                    iCloudHelper.OpenBackupEncryptionTips(_ipod, ResultEnum.Merge);
                    return false;
                }
                if (iCloudHelper.CheckDeviceBackupIsEncryption(targetPod))
                {
                    iCloudHelper.OpenBackupEncryptionTips(targetPod, ResultEnum.Merge);
                    return false;
                }
            }
            #region 获取绑定数据

            // Builds a new list from the checked entries of AllExportMenuItems.
            this.SelectMenuItems = this.AllExportMenuItems.ToList().FindAll(p => p.IsSelected == true);

            if (this.SelectMenuItems != null && this.SelectMenuItems.Count > 0)
            {
                #region 合并,开始迁移时提示 -聊天优先级更高
                // In merge mode the message check runs before the notes check. Either prompt that
                // ends with a declined dialog stops the transfer.
                if ( _isMerge )
                {
                    var message = SelectMenuItems.Find(m => m.ItemCategory == MenuItemCategory.Message);
                    if (message != null )
                    {
                        if(CheckiPodTouch(targetPod))
                        {
                            return false;
                        }
                    }
                    var notes = SelectMenuItems.Find(m => m.ItemCategory == MenuItemCategory.Notes);
                    if(notes != null)
                    {
                        if(CheckNoteiCloudOpen(targetPod))
                        {
                            return false;
                        }
                    }
                }
                #endregion

                //将播放列表放至最后
                MenuItemModel tempPlaylist = SelectMenuItems.Find(p => p.ItemCategory == MenuItemCategory.Playlists);
                // Moves the playlist entry to the end of SelectMenuItems. For example, [Playlists,
                // Notes, Message] becomes [Notes, Message, Playlists].
                if (tempPlaylist != null)
                {
                    SelectMenuItems.Remove(tempPlaylist);
                    SelectMenuItems.Add(tempPlaylist);
                }
            }
            #endregion
            return true;
        }

        /// <summary>
        /// 获取目标设备icloud是否登录
        /// </summary>
        /// <param name="ipod"></param>
        /// <returns></returns>
        private bool IsNoteIcloudOpen(IPod ipod)
        {
            // Asks a contact service from InformationFactory whether iCloud is open on the given
            // device. The result is false when the factory returns null.
            IServiceContact serviceContact = InformationFactory.CreateServiceContact();
            bool isOpen = false;
            if (serviceContact != null)
            {
                serviceContact.devicePod = ipod;
                isOpen = serviceContact.CheckIsIcloudOpen();
            }
            return isOpen;
        }
        /// <summary>
        /// 判断“目标设备icloud登录时提示暂时不要操作”条件
        /// </summary>
        /// <returns></returns>
        private bool CheckNoteiCloudOpen(IPod ipod)
        {
            // Returns true, which blocks the transfer, only when iCloud is reported open, the
            // Merge_id_14 text exists, and the user does not confirm the OkCancel dialog. The
            // message is formatted with targetPod's DeviceType.
            bool isOpen = false;
            if (this.IsNoteIcloudOpen(ipod))
            {
                string info = LanguageResManager.GetResourceValue("Merge_id_14");
                if (!string.IsNullOrEmpty(info))
                {
                    if (!ToolsHelperView.OpenConfirmWindow(string.Format(info, targetPod.DeviceInfo.DeviceType.ToString()), ButtonType.OkCancel))
                    {
                        isOpen = true;
                    }
                }
            }
            return isOpen;
        }
        /// <summary>
        /// 判断“源设备ios8 目标设备低于8.0 并且有短信类型迁移时提示升级聊天信息提示”条件
        /// </summary>
        /// <returns></returns>
        private bool CheckiPodTouch(IPod ipod)
        {
            // Works on targetPod and _ipod. Returns true, which blocks the transfer, only when the
            // target family name contains "iPod_Touch" (case-sensitive), its version is below 8.0
            // by System.Version comparison, and the user does not confirm the dialog naming both
            // devices. For example, "7.1.2" prompts and "8.0" does not.
            bool isipodTouch = false;
            var tDevice = targetPod.DeviceInfo;
            var sDevice = _ipod.DeviceInfo;
            if (tDevice != null)
            {
                if (tDevice.Family.ToString().Contains("iPod_Touch"))
                {
                    Version tVersion = new System.Version(tDevice.Version);
                    Version tVersionDes = new Version("8.0");
                    if (tVersion < tVersionDes)
                    {

                        string info = LanguageResManager.GetResourceValue("Merge_id_13");
                        if (!string.IsNullOrEmpty(info))
                        {
                            if (!ToolsHelperView.OpenConfirmWindow(string.Format(info, sDevice.DeviceName.ToString(), tDevice.DeviceName.ToString()), ButtonType.OkCancel))
                            {
                                isipodTouch = true;
                            }
                        }
                    }
                }
            }
            return isipodTouch;
        }
        /// <summary>
        /// 指示命令是否可以执行
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecuteCommand(object obj)
        {
            // True when at least one device is checked. Where never returns null, so the count
            // alone decides.
            var v = this.DeviceList.Where(d => d.IsSelected);
            if (v != null && v.Count() > 0)
                return true;
            else
                return false;
        }
        #endregion


    }
    /// <summary>
    /// One row of DeviceList, filled by QueryOtherDevices. SerialNo is the key used to look the
    /// device up again in CIPodManager.
    /// </summary>
    public class DeviceItemViewModel : ViewModelBase
    {
        /// <summary>
        /// 设备图标
        /// </summary>
        private string _deviceImage = "";
        /// <summary>
        /// 设备家族
        /// </summary>
        private string _deviceFamily = "";
        /// <summary>
        /// 设备名称
        /// </summary>
        private string _deviceName = "";
        /// <summary>
        /// 可用空间
        /// </summary>
        private long _freeSize;
        /// <summary>
        /// 序列号
        /// </summary>
        private string _serialNo="";
        /// <summary>
        /// 是否选中
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// 选择项改变
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Several rows could be true at once, and each lookup in the view model takes the
                // first checked row through Find or First.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// 设备图标
        /// </summary>
        public string DeviceImage
        {
            get { return _deviceImage; }
            set
            {
                _deviceImage = value;
                OnPropertyChanged("DeviceImage");
            }
        }
        /// <summary>
        /// 设备家族
        /// </summary>
        public string DeviceFamily
        {
            get { return _deviceFamily; }
            set
            {
                // This setter raises no change notification. QueryOtherDevices sets the value
                // before adding the row to DeviceList, and InitMenuItems reads it for the title.
                _deviceFamily = value;
            }
        }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }
        /// <summary>
        /// 可用空间
        /// </summary>
        public long FreeSize
        {
            get { return _freeSize; }
            set
            {
                _freeSize = value;
                // Filled from DeviceInfo.TotalDataAvailable when the row is built.
                OnPropertyChanged("FreeSize");
            }
        }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set
            {
                _serialNo = value;
                // The text here is passed directly to CIPodManager.GetCIPodByKey by InitMenuItems,
                // NextCommandMethod and StartToDeviceMethod.
                OnPropertyChanged("SerialNo");
            }
        }
    }
}
