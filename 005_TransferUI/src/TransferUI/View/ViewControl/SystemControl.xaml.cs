/*
 * Code-behind for a file-browser view bound to a SystemViewModel. Mouse, keyboard and drag-drop
 * events become calls on that view model: open a folder, clear the selection, delete, rename,
 * refresh, import dropped files, or move back and forward. Two presentations, fsBorder and
 * listview, are swapped by visibility. After back or forward navigation the list is scrolled to
 * the top. The arrow radio button uses a click toggle tracked in _isMenuArrowChecked, and a click
 * on the surrounding grid resets it.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TransferUI.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// SystemControl.xaml 的交互逻辑
    /// </summary>
    public partial class SystemControl : UserControl
    {
        /// <summary>
        /// Checked state of leafRadioBtn after the last click, compared in leafRadioBtn_Click to
        /// spot a click on an already-checked button.
        /// </summary>
        private bool _isMenuArrowChecked = false;

        public SystemControl()
        {
            InitializeComponent();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ControlViewModel.SystemViewModel vm = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
            if (vm != null)
            {
                // The button is handed to the view model on each grid click, before the menu is
                // switched off.
                vm.switchButton = leafRadioBtn;
                vm.LeafContentMenuItemSwitchMethod("false");
            }
            leafRadioBtn.IsChecked = false;
            _isMenuArrowChecked = false;
        }

        private void Folder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ControlViewModel.SystemViewModel vm = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
            if (vm != null)//gridfolder双击进入目录
            {
                // Single clicks are ignored here; a double click clears the main window's IsFocus
                // before opening the folder.
                if (e.ClickCount == 2)
                {
                    Grid g = sender as Grid;
                    MainViewManager mainVM = MainViewManager.getInstence();
                    if (mainVM.MainWindowVM != null)
                        mainVM.MainWindowVM.IsFocus = false;
                    // The clicked grid's DataContext is the item; a file item does nothing.
                    ViewModel.ControlViewModel.FolderItemViewModel itemvm = g.DataContext as ViewModel.ControlViewModel.FolderItemViewModel;
                    if (itemvm != null && itemvm.IsFolder)
                        vm.OpenFolder(itemvm);
                }
            }

        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a mouse-up whose source is the ScrollViewer itself, meaning empty space rather
            // than an item, clears every item's selection.
            if (e.OriginalSource as ScrollViewer != null)
            {
                ViewModel.ControlViewModel.SystemViewModel vm = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
                if (vm != null && vm.DataItems != null && vm.DataItems.Count > 0)//点击空白全不选
                {
                    foreach (ViewModel.ControlViewModel.FolderItemViewModel item in vm.DataItems)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                // The import choice popup opens directly below the clicked button, at least 80
                // wide.
                Importchoice.IsOpen = true;
 
                Importchoice.PlacementTarget = btn ;
                Importchoice.Placement = PlacementMode.Bottom;
                Importchoice.MinWidth = 80;
              

            }
        }

        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {

            bool ischecked = leafRadioBtn.IsChecked.Value;//v型按钮的状态

            // A RadioButton stays checked when clicked again. Equal states mean a repeat click, so
            // the button is unchecked and the memory cleared; otherwise the new state is
            // remembered.
            if (ischecked == this._isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !ischecked;
                _isMenuArrowChecked = false;
            }
            else
            {
                _isMenuArrowChecked = ischecked;
            }

        }

        private void FileSystem_fileDroped(object sender, DragEventArgs e)
        {
            //添加文件到当前Folder中
            ViewModel.ControlViewModel.SystemViewModel systemVM = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] fileFullPath = (String[])e.Data.GetData(DataFormats.FileDrop,true);
                if (systemVM != null && fileFullPath != null)
                {
                    // GetTempPath ends in a separator, so GetDirectoryName yields the temp folder
                    // itself. A single dropped file from that folder whose name has the marker
                    // prefix is ignored.
                    if (fileFullPath.Length ==1 && Path.GetDirectoryName(fileFullPath[0]) == Path.GetDirectoryName(Path.GetTempPath()))
                    {
                        String _fileFullName = Path.GetFileName(fileFullPath[0]);
                        if (_fileFullName.StartsWith("__DragNDrop__Temp__"))
                            return;
                    }
                    systemVM.IsDropImport = true;
                    systemVM.DropFilePathes = fileFullPath;
                    // The new thread only marshals Import back with Invoke. Import runs on the UI
                    // thread, after the drop handler has returned.
                    ThreadStart threadStart = new ThreadStart(delegate
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { systemVM.Import(true); }));
                    });
                    Thread t = new Thread(threadStart);
                    t.Start();
                }
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            ViewModel.ControlViewModel.SystemViewModel vm = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
            if (vm != null)
            {
                //判断有没有选择文件夹或者文件
                if (vm.HasSelectedItems(null))
                {
                    if (e.Key == Key.Delete)
                        vm.DeleteCommand.Execute(null);
                    if (e.Key == Key.F2)
                        vm.RenameCommand.Execute(null);
                }
                if (e.Key == Key.F5)
                    vm.RefreshCommand.Execute(null);
            }
        }

        private void ShowGridView_Click(object sender, RoutedEventArgs e)
        {
            // Hidden keeps each view's layout space, so switching does not resize the control;
            // ShowTileView_Click is the reverse.
            this.fsBorder.Visibility = System.Windows.Visibility.Visible;
            this.listview.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowTileView_Click(object sender, RoutedEventArgs e)
        {
            this.fsBorder.Visibility = System.Windows.Visibility.Hidden;
            this.listview.Visibility = System.Windows.Visibility.Visible;
        }

        private void FileGridView_MouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ControlViewModel.SystemViewModel vm = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
            if (vm != null)//gridView双击进入目录
            {
                ListView lv = sender as ListView;
                MainViewManager mainVM = MainViewManager.getInstence();
                if (mainVM.MainWindowVM != null)
                    mainVM.MainWindowVM.IsFocus = false;
                // The double-clicked entry is taken from SelectedItem, and only folders are
                // opened.
                if (lv != null && lv.SelectedItem != null)
                {
                    ViewModel.ControlViewModel.FolderItemViewModel itemvm = lv.SelectedItem as ViewModel.ControlViewModel.FolderItemViewModel;
                    if (itemvm != null && itemvm.IsFolder)
                        vm.OpenFolder(itemvm);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {


        }

        private void Backward_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ControlViewModel.SystemViewModel vm = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
            if (vm != null)
            {
                vm.Backward();
                // The ListView's inner ScrollViewer is reached through its automation peer's
                // scroll pattern, then reset to the top so the new folder's listing starts at its
                // first row.
                ListViewAutomationPeer readerPeer = new ListViewAutomationPeer(listview);
                ScrollViewerAutomationPeer scrollPeer = readerPeer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
                ScrollViewer scrollviewer = scrollPeer.Owner as ScrollViewer;
                scrollviewer.ScrollToVerticalOffset(0);
            }

        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ControlViewModel.SystemViewModel vm = this.DataContext as ViewModel.ControlViewModel.SystemViewModel;
            if (vm != null)
            {
                vm.Forward();
                // Same top-of-list reset as Backward_Click, after moving forward.
                ListViewAutomationPeer readerPeer = new ListViewAutomationPeer(listview);
                ScrollViewerAutomationPeer scrollPeer = readerPeer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
                ScrollViewer scrollviewer = scrollPeer.Owner as ScrollViewer;
                scrollviewer.ScrollToVerticalOffset(0);
            }
        }



    }
}
