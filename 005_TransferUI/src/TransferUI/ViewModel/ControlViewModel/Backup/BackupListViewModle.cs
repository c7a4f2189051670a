using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.Backup;
using ToolsHelper.SysLog;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// 备份列表：显示备份文件夹中的所有备份，可新建备份、删除、刷新。
    /// </summary>
    public class BackupListViewModle : BackupViewModelBase
    {
        private IPod _ipod;
        private TreeViewItemModel _rootModel;
        private ObservableCollection<TreeViewItemModel> _deviceBackupList = new ObservableCollection<TreeViewItemModel>();

        public BackupListViewModle(IPod ipod)
        {
            _ipod = ipod;
        }

        /// <summary>
        /// 备份列表变化后通知备份页重建左侧树
        /// </summary>
        public delegate void BackupListChangedHandler();
        public event BackupListChangedHandler BackupListChangedEvent;

        public ObservableCollection<TreeViewItemModel> DeviceBackupList
        {
            get { return _deviceBackupList; }
            set
            {
                _deviceBackupList = value;
                OnPropertyChanged("DeviceBackupList");
            }
        }

        public ICommand BackupCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    BackupDevice();
                });
            }
        }

        /// <summary>
        /// 读取备份文件夹下的所有备份，按备份时间从新到旧排列
        /// </summary>
        public static List<TreeViewItemModel> ReadBackupList(string backupRoot)
        {
            List<TreeViewItemModel> list = new List<TreeViewItemModel>();
            if (!string.IsNullOrEmpty(backupRoot) && Directory.Exists(backupRoot))
            {
                foreach (string folder in Directory.GetDirectories(backupRoot))
                {
                    TreeViewItemModel item = TreeViewItemModel.CreateBackupItem(folder);
                    if (item != null)
                    {
                        list.Add(item);
                    }
                    else
                    {
                        LogMessager.WriteInfo("not a backup or damaged backup:" + folder);
                    }
                }
            }
            return list.OrderByDescending(item => item.BackupDate).ToList();
        }

        public override void LoadData(TreeViewItemModel model, bool refresh)
        {
            if (model == null)
            {
                return;
            }
            _rootModel = model;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DeviceBackupList.Clear();
                foreach (TreeViewItemModel item in model.Children)
                {
                    DeviceBackupList.Add(item);
                }
                IsHasData = DeviceBackupList.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        public override void Refresh()
        {
            if (BackupListChangedEvent != null)
            {
                BackupListChangedEvent();
            }
        }

        /// <summary>
        /// 删除勾选的备份
        /// </summary>
        public void DeleteBackup()
        {
            List<TreeViewItemModel> checkedItems = DeviceBackupList.Where(item => item.IsChecked).ToList();
            if (checkedItems.Count == 0)
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                return;
            }
            if (!ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Backup_Delete_Confirm"), ButtonType.YesNO))
            {
                return;
            }
            foreach (TreeViewItemModel item in checkedItems)
            {
                try
                {
                    Directory.Delete(item.BackupFolderPath, true);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("delete backup error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
            }
            Refresh();
        }

        /// <summary>
        /// 备份当前设备，进度窗口关闭后刷新列表
        /// </summary>
        private void BackupDevice()
        {
            if (_ipod == null)
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Backup_No_Device"));
                return;
            }
            string uuid = _ipod.DeviceInfo.SerialNumberForHashing;
            DeviceBackUp backup = new DeviceBackUp(uuid, PipeType.BackUp);
            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
            progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            progressWindow.DataContext = new BackupProgressViewModel(_ipod, uuid, progressWindow, backup, this);
            progressWindow.ShowDialog();
        }

        public void BackupCompleted()
        {
            Refresh();
            Thread td = new Thread(new ThreadStart(() =>
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Backup_Completed"));
            }));
            td.Start();
        }

        public void BackupError(string messID)
        {
            Thread td = new Thread(new ThreadStart(() =>
            {
                ToolsHelperView.OpenMessageWindow(TransferHelper.GetResourceMessage(messID));
            }));
            td.Start();
        }
    }
}
