using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CalrivioLib.Parsers.iCloud;
using CalrivioPodLib;
using ToolsHelper.SysLog;
using TransferUI.Model;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// 备份页：左侧为备份树（备份根节点、各个备份、备份内的各类数据），右侧显示所选节点的内容。
    /// icloud页先显示登录页，登录成功后显示云端备份。
    /// </summary>
    public class BackupViewModel : DataBaseViewModel
    {
        #region var
        private IPod _ipod;
        private bool _isiCloud;
        private string _appleID = "";
        private string _passWord = "";
        private Visibility _loginPageVisibility = Visibility.Collapsed;
        private iCloudClient _cloudClient;
        private TreeViewItemModel _rootModel;
        private ObservableCollection<TreeViewItemModel> _treeItems = new ObservableCollection<TreeViewItemModel>();
        private BackupViewModelBase _displayViewModel;
        private BackupListViewModle _backupListVM;
        private BackupFunctionViewModel _backupFunctionVM = new BackupFunctionViewModel();
        private Dictionary<BackupDisplayNode, BackupViewModelBase> _nodeViewModels = new Dictionary<BackupDisplayNode, BackupViewModelBase>();
        #endregion

        #region 构造函数
        public BackupViewModel(IPod ipod, MenuItemModel menuItem)
            : this(ipod, menuItem, false)
        {
        }

        public BackupViewModel(IPod ipod, MenuItemModel menuItem, bool isiCloud)
        {
            _ipod = ipod;
            _isiCloud = isiCloud;
            this.menuItemModel = menuItem;
            if (menuItem != null)
            {
                this.ItemName = menuItem.MenuItemName;
            }
            _backupListVM = new BackupListViewModle(ipod);
            _backupListVM.BackupListChangedEvent += new BackupListViewModle.BackupListChangedHandler(LoadViewModelData);
            if (_isiCloud)
            {
                LoginPageVisibility = Visibility.Visible;
            }
            else
            {
                LoadViewModelData();
            }
        }
        #endregion

        #region Property
        public bool isiCloud
        {
            get { return _isiCloud; }
        }

        public Visibility LoginPageVisibility
        {
            get { return _loginPageVisibility; }
            set
            {
                _loginPageVisibility = value;
                OnPropertyChanged("LoginPageVisibility");
            }
        }

        public string AppleID
        {
            get { return _appleID; }
            set
            {
                _appleID = value;
                OnPropertyChanged("AppleID");
            }
        }

        public string PassWord
        {
            get { return _passWord; }
            set { _passWord = value; }
        }

        /// <summary>
        /// 左侧备份树
        /// </summary>
        public ObservableCollection<TreeViewItemModel> TreeItems
        {
            get { return _treeItems; }
            set
            {
                _treeItems = value;
                OnPropertyChanged("TreeItems");
            }
        }

        /// <summary>
        /// 右侧显示的内容
        /// </summary>
        public BackupViewModelBase DisplayViewModel
        {
            get { return _displayViewModel; }
            set
            {
                _displayViewModel = value;
                OnPropertyChanged("DisplayViewModel");
            }
        }
        #endregion

        #region Delegate
        public delegate void BackToManagementHandl();
        public event BackToManagementHandl BackToManagementEvent;
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        #endregion

        #region command
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.BackToDeviceManageViewMethod();
                });
            }
        }

        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.LeafContentMenuItemSwitchMethod((string)param);
                });
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.ExportSelectedItemsToPC();
                });
            }
        }

        public ICommand LoginCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.Login();
                });
            }
        }
        #endregion

        #region function
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
            {
                LeafContentSwitchMenuVisibilityEvent.Invoke(para == "true");
            }
        }

        public void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent.Invoke();
            }
        }

        /// <summary>
        /// 读取本机备份文件夹，重建备份树，并显示备份列表
        /// </summary>
        public override void LoadViewModelData()
        {
            TreeViewItemModel root = new TreeViewItemModel();
            root.Level = 1;
            root.Node = BackupDisplayNode.BackupList;
            root.DisplayName = LanguageResManager.GetResourceValue("Backup_Root_Name");
            root.BackupFolderPath = ToolsHelperView.GetBackupFolderPath();
            root.IsExpanded = true;
            foreach (TreeViewItemModel item in BackupListViewModle.ReadBackupList(root.BackupFolderPath))
            {
                item.Parent = root;
                foreach (TreeViewItemModel child in item.Children)
                {
                    child.DisplayName = LanguageResManager.GetResourceValue("Backup_Node_" + child.Node.ToString());
                }
                root.Children.Add(item);
            }
            _rootModel = root;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TreeItems.Clear();
                TreeItems.Add(root);
            }));
            SelectItemChanged(root, true);
        }

        /// <summary>
        /// 树中选中项改变：按节点类型切换右侧内容并加载数据
        /// </summary>
        public void SelectItemChanged(TreeViewItemModel item, bool refresh)
        {
            if (item == null)
            {
                return;
            }
            BackupViewModelBase vm = null;
            switch (item.Node)
            {
                case BackupDisplayNode.BackupList:
                    vm = _backupListVM;
                    break;
                case BackupDisplayNode.BackupFunctions:
                    vm = _backupFunctionVM;
                    break;
                default:
                    vm = GetNodeViewModel(item.Node);
                    break;
            }
            if (vm == null)
            {
                return;
            }
            vm.IsICloudView = _isiCloud;
            DisplayViewModel = vm;
            vm.LoadData(item, refresh);
        }

        private BackupViewModelBase GetNodeViewModel(BackupDisplayNode node)
        {
            BackupViewModelBase vm = null;
            if (_nodeViewModels.TryGetValue(node, out vm))
            {
                return vm;
            }
            switch (node)
            {
                case BackupDisplayNode.Message:
                    vm = new BackupMessageViewModel();
                    break;
                case BackupDisplayNode.Contacts:
                    vm = new BackupContactViewModel();
                    break;
                case BackupDisplayNode.Note:
                    vm = new BackupNoteViewModel();
                    break;
                case BackupDisplayNode.Calendar:
                    vm = new BackupCalendarViewModel();
                    break;
                case BackupDisplayNode.CallHistory:
                    vm = new BackupCallHistoryViewModel();
                    break;
                case BackupDisplayNode.VoiceMail:
                    vm = new BackupVoiceMailViewModel();
                    break;
                case BackupDisplayNode.SafariHistory:
                    vm = new BackupSafariHistoryViewModel();
                    break;
                case BackupDisplayNode.SafariBookmark:
                    vm = new BackupBookmarkViewModel();
                    break;
                case BackupDisplayNode.Explorer:
                    vm = new ExplorerViewModel(false);
                    break;
                default:
                    break;
            }
            if (vm != null)
            {
                _nodeViewModels.Add(node, vm);
            }
            return vm;
        }

        /// <summary>
        /// 登录icloud，登录失败时提示
        /// </summary>
        public void Login()
        {
            if (string.IsNullOrEmpty(AppleID) || string.IsNullOrEmpty(PassWord))
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_Login_Empty"));
                return;
            }
            string appleID = AppleID;
            string passWord = PassWord;
            Thread loginThread = new Thread(new ThreadStart(() =>
            {
                bool isLogin = false;
                try
                {
                    _cloudClient = new iCloudClient();
                    isLogin = _cloudClient.Login(appleID, passWord);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("icloud login error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                if (isLogin)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TreeViewItemModel root = new TreeViewItemModel();
                        root.Level = 1;
                        root.Node = BackupDisplayNode.BackupList;
                        root.DisplayName = appleID;
                        root.IsiCloud = true;
                        root.CloudClient = _cloudClient;
                        root.IsExpanded = true;
                        _rootModel = root;
                        TreeItems.Clear();
                        TreeItems.Add(root);
                        LoginPageVisibility = Visibility.Collapsed;
                        SelectItemChanged(root, true);
                    }));
                }
                else
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_Login_Failed"));
                }
            }));
            loginThread.Start();
        }
        #endregion

        #region DataBaseViewModel
        public override int GetExportCount()
        {
            return _rootModel != null ? _rootModel.Children.Count : 0;
        }

        /// <summary>
        /// 导出右侧当前显示的内容
        /// </summary>
        public override void ExportAllToPc()
        {
            ExportSelectedItemsToPC();
        }

        /// <summary>
        /// 备份中没有可导入资料库的媒体，不做处理
        /// </summary>
        public override void ExportAllToItunes()
        {
        }

        public override void ExportSelectedItemsToPC()
        {
            if (DisplayViewModel != null)
            {
                DisplayViewModel.Export();
            }
        }

        public override void SearchData(string searchString)
        {
            if (DisplayViewModel != null)
            {
                DisplayViewModel.SearchData(searchString);
            }
        }
        #endregion
    }
}
