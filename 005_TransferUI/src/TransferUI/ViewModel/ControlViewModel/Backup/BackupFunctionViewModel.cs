/*
 * Fills BackupFunctionList with the child nodes of a device node, working on a separate thread and
 * applying each change through the UI dispatcher. A version counter makes UI work posted by an
 * older LoadData call skip itself once a newer call has started. ClearData empties the list
 * synchronously on the UI thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Management;

using CalrivioPodLib;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;


namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// description: 备份功能ViewModel
    /// </summary>
    public class BackupFunctionViewModel : BackupViewModelBase
    {
        private ObservableCollection<TreeViewItemModel> _backupFunctionList = new ObservableCollection<TreeViewItemModel>();
        /// <summary>
        /// Counter bumped by each LoadData call; every queued UI action compares it with the
        /// version it captured.
        /// </summary>
        private int _loadVersion;
        /// <summary>
        /// 备份的功能列表
        /// </summary>
        public ObservableCollection<TreeViewItemModel> BackupFunctionList
        {
            get
            {
                return _backupFunctionList;
            }
            set
            {
                _backupFunctionList = value;
                OnPropertyChanged("BackupFunctionList");
            }
        }

        /// <summary>
        /// 【加载数据】
        /// </summary>
        /// <param name="DeviceModel">设备实体对象</param>
        /// <param name="refresh">是否刷新</param>
        public override void LoadData(TreeViewItemModel DeviceModel, bool refresh)
        {
            //验证输入项 
            if (DeviceModel == null)
            {
                return;
            }

            // Example: call A gets version 1, then call B gets 2. A's pending Clear and Add
            // actions see 2 instead of 1 and return, so only B fills the list.
            int version = Interlocked.Increment(ref _loadVersion);
            Thread t = new Thread(() =>
            {
                // Invoke blocks the worker until the UI thread has run the action, so the clear
                // finishes before any Add.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (version != Thread.VolatileRead(ref _loadVersion)) return;
                    //清除操作
                    this.BackupFunctionList.Clear();
                }));

                // The Children collection is enumerated on the worker thread, not the UI thread.
                if (DeviceModel.HasChilren)
                {
                    foreach (TreeViewItemModel item in DeviceModel.Children)
                    {
                        //生成功能列表数据！
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (version != Thread.VolatileRead(ref _loadVersion)) return;
                            this.BackupFunctionList.Add(item);
                        }));
                    }
                }
            });
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // its loop ends.
            t.Start();
        }

        /// <summary>
        /// 【清空数据】
        /// </summary>
        public override void ClearData()
        {
            // Runs synchronously on the UI thread and does not change _loadVersion.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.BackupFunctionList.Clear();
            }));
        }

    }

}
