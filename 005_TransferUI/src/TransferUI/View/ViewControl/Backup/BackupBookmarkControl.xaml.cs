/*
 * Code-behind for the bookmark backup control, connecting mouse, tree, list and menu events to a
 * BackupBookmarkViewModel found through DataContext. Clicking a URL text opens it, expanding a
 * tree node hands that node to the view model's GetChilren, and selecting a tree node swaps in its
 * highlighted icon before calling SelectionChanged. Hovering a node border restyles it, and
 * leaving restores the normal style unless the node is checked. A header select-all checkbox and
 * the list's own selection are kept in step through the items' IsSelected values, with the
 * isAllChecked flag keeping one path from reacting to the other.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.View.ViewControl.Backup
{
    /// <summary>
    /// BackupBookmarkControl.xaml 的交互逻辑
    /// </summary>
    public partial class BackupBookmarkControl : UserControl
    {
        /// <summary>
        /// While true, BookmarkListView_SelectionChanged returns at once; CheckBox_Click raises it
        /// around its loop so that any list selection events the loop causes are ignored.
        /// </summary>
        bool isAllChecked = false;

        public BackupBookmarkControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Header select-all checkbox, captured in CheckBox_Loaded; while it is still null,
        /// BookmarkListView_SelectionChanged skips updating its state.
        /// </summary>
        private CheckBox check;

        /// <summary>
        /// Only a TextBlock sender with non-empty text is opened as a web page.
        /// </summary>
        private void Url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb != null && !string.IsNullOrEmpty(tb.Text))
            {
                ToolsHelperView.OpenWebPage(tb.Text);
            }
        }
        /// <summary>
        /// Expanded is routed, so OriginalSource (not sender) is the TreeViewItem that actually
        /// expanded, possibly a nested one; its bound node is passed to the view model.
        /// </summary>
        private void BookmarkTreeView_Expanded(object sender, RoutedEventArgs e)
        {
            BackupBookmarkViewModel vm = this.DataContext as BackupBookmarkViewModel;
            if (vm != null)
            {
                TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                if (tvi != null)
                {
                    var model = tvi.DataContext as BookmarkItemViewModel;
                    if (model != null)
                    {
                        vm.GetChilren(model);
                    }
                }
            }
        }

        private void BookmarkTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            BackupBookmarkViewModel vm = this.DataContext as BackupBookmarkViewModel;

            if (vm != null)
            {
                if (BookmarkTreeView.SelectedItem != null)
                {
                    BookmarkItemViewModel item = BookmarkTreeView.SelectedItem as BookmarkItemViewModel;
                    if (item != null)
                    {
                        // The highlighted icon is set on the item before the view model is told of
                        // the new selection.
                        item.TreeNodeIcon = item.GetHighLightBtimapSource();
                        vm.SelectionChanged(item);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the header checkbox state to IsSelected on every displayed item; with no view
        /// model or an empty list nothing changes, and the flag is cleared either way.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            BackupBookmarkViewModel vm = this.DataContext as BackupBookmarkViewModel;
            if (vm != null && vm.DisplayItems != null && vm.DisplayItems.Count > 0)
            {
                isAllChecked = true;
                CheckBox checkbox = sender as CheckBox;
                foreach (var item in vm.DisplayItems)
                {
                    item.IsSelected = checkbox.IsChecked.Value;
                }
            }
            isAllChecked = false;
        }

        /// <summary>
        /// Applies the highlight icon and colors to the hovered node's view model.
        /// </summary>
        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border tb = sender as Border;
            BookmarkItemViewModel item = tb.DataContext as BookmarkItemViewModel;
            if (item != null)
            {
                item.TreeNodeIcon = item.GetHighLightBtimapSource();
                item.TreeNodeBackground = "#5ec8f7";
                item.TreeNodeToggleBtnColor = "#5ec8f7";
                item.TreeNodeForeGroundColor = "White";
            }
            e.Handled = true;
        }

        /// <summary>
        /// A checked node keeps its highlight after the mouse leaves; only unchecked nodes go back
        /// to the normal icon and colors.
        /// </summary>
        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border tb = sender as Border;
            BookmarkItemViewModel item = tb.DataContext as BookmarkItemViewModel;
            if (item != null)
            {
                if (!item.IsChecked)
                {
                    item.TreeNodeIcon = item.GetNormalBitmapSource();
                    item.TreeNodeBackground = "transparent";
                    item.TreeNodeToggleBtnColor = "transparent";
                    item.TreeNodeForeGroundColor = "Black";
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// The menu item's Tag picks the action: "1" refreshes and "2" exports; any other tag does
        /// nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                BackupViewModelBase vm = this.DataContext as BackupViewModelBase;
                if (vm != null)
                {
                    switch (mi.Tag.ToString())
                    {
                        case "1":
                            {
                                vm.Refresh();
                            }
                            break;
                        case "2":
                            {
                                vm.Export();
                            }
                            break;
                    }

                }
            }

        }

        /// <summary>
        /// Writes the list's added and removed items into IsSelected, then recomputes the header
        /// checkbox from all displayed items, e.g. with three items and one unselected,
        /// FirstOrDefault finds that item and the header is unchecked.
        /// </summary>
        private void BookmarkListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isAllChecked)
            {
                return;
            }
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var it in e.AddedItems)
                {
                    BookmarkItemViewModel book = it as BookmarkItemViewModel;
                    book.IsSelected = true;
                }

            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var it in e.RemovedItems)
                {
                    BookmarkItemViewModel book = it as BookmarkItemViewModel;
                    book.IsSelected = false;
                }
            }
            {
                BackupBookmarkViewModel vm = this.DataContext as BackupBookmarkViewModel;
                if (vm != null && check != null && vm.DisplayItems.Count > 0)
                {
                    // A null result means no displayed item is unselected, so the header shows as
                    // all checked.
                    BookmarkItemViewModel item = vm.DisplayItems.FirstOrDefault(book => book.IsSelected == false);
                    if (item == null)
                    {
                        check.IsChecked = true;
                    }
                    else
                    {
                        check.IsChecked = false;
                    }
                }
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.check = sender as CheckBox;
        }
    }
}
