/*
 * Handles mouse and context-menu input for a backup file browser and passes it to the bound view
 * model. A double-click on a folder row opens that folder. A click on empty list space clears the
 * selection of every row. Menu items run refresh or export, chosen by their Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.View.Windows;

namespace TransferUI.View.ViewControl.Backup
{
    /// <summary>
    /// ExplorerControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExplorerControl : System.Windows.Controls.UserControl
    {
        public ExplorerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts only on a double-click (ClickCount 2) and only when the DataContext is an
        /// ExplorerViewModel. Main-window focus is cleared before the row is examined, so it is
        /// cleared even when the row is a file. Files are never opened.
        /// </summary>
        private void Folder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ExplorerViewModel explorerVM = this.DataContext as ExplorerViewModel;
            if (explorerVM != null && e.ClickCount == 2)
            {
                Grid grid = sender as Grid;
                //获取当前面板队形
                var mainViewManager = MainViewManager.getInstence();
                //隐藏背景包
                MainWindowViewModel mModel = mainViewManager.MainWindowVM;
                if (mModel != null)
                {
                    mModel.IsFocus = false;
                }

                BackupFileViewModel fileVM = grid.DataContext as BackupFileViewModel;
                if (fileVM != null)
                {
                    if (fileVM.IsFolder)
                    {
                        explorerVM.OpenFolder(fileVM);
                    }
                }
            }
        }

        /// <summary>
        /// OriginalSource is the ScrollViewer itself only when the click lands on blank space
        /// rather than on a row, so clicking beside the items deselects all of them.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ScrollViewer)
            {
                ExplorerViewModel explorerVM = this.DataContext as ExplorerViewModel;
                if (explorerVM != null)
                {
                    if (explorerVM.DataItems != null && explorerVM.DataItems.Count > 0)
                    {
                        foreach (BackupFileViewModel item in explorerVM.DataItems)
                        {
                            item.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tag "1" refreshes and Tag "2" exports; any other tag does nothing. Casting to
        /// BackupViewModelBase lets any derived view model serve as the DataContext.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                BackupViewModelBase explorerVM = this.DataContext as BackupViewModelBase;
                if (explorerVM != null)
                {
                    if (item.Tag.ToString() == "1")
                    {
                        explorerVM.Refresh();
                    }
                    else if (item.Tag.ToString() == "2")
                    {
                        explorerVM.Export();

                    }
                }
            }
        }

        private void BackExplore_fileDroped(object sender, System.Windows.DragEventArgs e)
        {
        }
    }
}
