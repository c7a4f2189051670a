/*
 * Code-behind for a backup list that takes its BackupListViewModle from DataContext and drives it
 * from mouse and context-menu events. A click on blank space unchecks every device entry, a
 * double-click on an item expands its parent and selects it, and the menu items call Refresh or
 * DeleteBackup on the view model. Each handler does nothing when DataContext is not a
 * BackupListViewModle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.Model;

namespace TransferUI.View.ViewControl.Backup
{
    /// <summary>
    /// BackupListControl.xaml 的交互逻辑
    /// </summary>
    public partial class BackupListControl : UserControl
    {
        public BackupListControl()
        {
            InitializeComponent();
        }

        #region  点空白处取消选择项

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                // Only a click whose OriginalSource is the ScrollViewer itself, the blank area
                // around the entries, clears the checks; clicks that land on an entry's own
                // elements have a different source and leave checks alone.
                if (e.OriginalSource is ScrollViewer)
                {
                    BackupListViewModle backupModel = this.DataContext as BackupListViewModle;
                    // Only the top-level entries of DeviceBackupList are unchecked here; the loop
                    // does not descend into child nodes.
                    if (backupModel != null && backupModel.DeviceBackupList != null && backupModel.DeviceBackupList.Count > 0)
                    {
                        foreach (TreeViewItemModel deviceModel in backupModel.DeviceBackupList)
                        {
                            deviceModel.IsChecked = false;
                        }
                    }
                }
            }
        }
        #endregion

        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BackupListViewModle backupModel = this.DataContext as BackupListViewModle;
            if (backupModel != null)
            {
                // ClickCount of 2 limits this to a double-click; a single click reaches this
                // handler but changes nothing.
                if (e.ClickCount == 2)
                {
                    Grid grid = sender as Grid;
                    TreeViewItemModel treeModel = grid.DataContext as TreeViewItemModel;
                    if (treeModel != null)
                    {
                        // The parent is opened before the node is selected so the selected child
                        // sits in an expanded branch; a node with no Parent is just selected.
                        if (treeModel.Parent != null)
                        {
                            treeModel.Parent.IsExpanded = true;
                        }
                        treeModel.IsSelected = true;
                    }
                }
            }
        }

        #region  刷新、删除菜单选项

        /// <summary>
        /// 刷新、删除菜单选项
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                BackupListViewModle backupModel = this.DataContext as BackupListViewModle;
                // The menu's Tag is compared as a string: "1" refreshes, "2" deletes the backup,
                // and any other Tag does nothing.
                if (backupModel != null)
                {
                    //刷新
                    if (menuItem.Tag.ToString() == "1")
                    {
                        backupModel.Refresh();
                    }
                    //删除
                    else if (menuItem.Tag.ToString() == "2")
                    {
                        backupModel.DeleteBackup();
                    }
                }
            }
        }     
        #endregion

    }
}
