/*
 * Code-behind for the bookmark view, with a folder tree and a list of display items. The tree
 * loads a folder's children when it is expanded and reports the selected node to the view model.
 * The list keeps item IsSelected and a select-all check box in step, in the same way as the
 * voicemail backup view. Right-click builds a per-item context menu whose entries forward insert,
 * edit and delete to BookmarkViewModel. Hover handlers set highlight colours, and a right-clicked
 * item stays highlighted. A radio button is made to act as a toggle through _isMenuArrowChecked,
 * and UserControl_Loaded hands that button to the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.Utilities;
using System.Windows.Controls.Primitives;
using TransferUI.Controls;
using System.Windows.Markup;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// BookmarkControl.xaml 的交互逻辑
    /// </summary>
    public partial class BookmarkControl : UserControl
    {
        /// <summary>
        /// Select-all check box stored by CheckBox_Loaded; it stays null until the check box loads,
        /// and the selection sync skips it while null.
        /// </summary>
        private CheckBox _isAllChecked;
        /// <summary>
        /// True only while CheckBox_Click sets every item, so BookmarkListView_SelectionChanged
        /// ignores the events that bulk change raises.
        /// </summary>
        private bool isAllChecked = false;
        /// <summary>
        /// Last checked state recorded for leafRadioBtn, used to tell a click on an already-checked
        /// button from a first click.
        /// </summary>
        private bool _isMenuArrowChecked = false;

        public BookmarkControl()
        {
            InitializeComponent();
        }

        private void Url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            // Empty or missing text is ignored; otherwise the link text itself is opened as a web
            // page.
            if (textBlock != null && !string.IsNullOrEmpty(textBlock.Text))
            {
                ToolsHelperView.OpenWebPage(textBlock.Text);
            }

        }

        private void BookmarkTreeView_Expanded(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                // Expanded bubbles up through nested items, so OriginalSource, not sender, is the
                // TreeViewItem actually expanded; its data item is what the view model loads
                // children for.
                TreeViewItem item = e.OriginalSource as TreeViewItem;
                if (item != null)
                {
                    BookmarkItemViewModel BookmarkItem = item.DataContext as BookmarkItemViewModel;
                    if (BookmarkItem != null)
                    {
                        viewModel.GetChilren(BookmarkItem);
                    }
                }
            }
        }

        private void BookmarkTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null && BookmarkTreeView.SelectedItem != null)
            {
                BookmarkItemViewModel BookmarkItem = BookmarkTreeView.SelectedItem as BookmarkItemViewModel;
                if (BookmarkItem != null)
                {
                    // Switch the selected node's icon to its highlighted bitmap before the view
                    // model handles the new selection.
                    BookmarkItem.TreeNodeIcon = BookmarkItem.GetHighLightBtimapSource();
                    viewModel.SelectionChanged(BookmarkItem);
                }
            }
        }

        private void BookmarkListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isAllChecked)
                return;

            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;

            // Unlike the voicemail view, AddedItems and RemovedItems are not null-checked here.
            foreach (object add in e.AddedItems)
            {
                BookmarkItemViewModel item = add as BookmarkItemViewModel;
                item.IsSelected = true;
            }

            foreach (object remove in e.RemovedItems)
            {
                BookmarkItemViewModel item = remove as BookmarkItemViewModel;
                item.IsSelected = false;
            }
            // The check box is recomputed only when there are display items: it is checked when
            // Find returns no unselected item, and with zero items it keeps its state.
            if (_isAllChecked != null && viewModel != null && viewModel.DisplayItems.Count > 0)
            {
                var list = viewModel.DisplayItems.ToList();

                var findFirstUnChecked = list.Find(b => !b.IsSelected);
                if (findFirstUnChecked == null)
                {
                    _isAllChecked.IsChecked = true;
                }
                else
                {
                    _isAllChecked.IsChecked = false;
                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;

            // Does nothing when there are no display items, so clicking the check box on an empty
            // list changes no item.
            if (viewModel != null && viewModel.DisplayItems != null && viewModel.DisplayItems.Count > 0)
            {
                isAllChecked = true;
                CheckBox checkAll = sender as CheckBox;
                foreach (BookmarkItemViewModel item in viewModel.DisplayItems)
                {
                    item.IsSelected = checkAll.IsChecked.Value;
                }
                isAllChecked = false;
            }
        }

        private void ListViewItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the right-click from bubbling to parent handlers.
            e.Handled = true;

            Grid grid = sender as Grid;
            if (grid != null)
            {
                var item = grid.DataContext as BookmarkItemViewModel;
                if (item != null)
                {
                    // IsChecked keeps this item highlighted, because border_MouseLeave only resets
                    // items that are not checked.
                    item.IsChecked = true;
                    if (grid.ContextMenu == null)
                        grid.ContextMenu = new ContextMenu();

                    // The same ContextMenu object is reused across right-clicks, so old entries
                    // are cleared before rebuilding.
                    grid.ContextMenu.Items.Clear();
                    // A non-root folder gets four entries: edit, add folder, add bookmark and
                    // delete. The root gets only the two add entries. A non-folder gets edit and
                    // delete.
                    if (item.IsFolder)
                    {
                        MenuItem itemEdit = new MenuItem() { Header = LanguageResManager.GetResourceValue("Bookmark_id_7") };
                        itemEdit.Click += EditItem_Click;
                        MenuItem itemAddFolder = new MenuItem() { Header = LanguageResManager.GetResourceValue("Bookmark_id_5") };
                        itemAddFolder.Click += AddFolder_Click;
                        MenuItem itemAdd = new MenuItem() { Header = LanguageResManager.GetResourceValue("Bookmark_id_6") };
                        itemAdd.Click += AddBookmark_Click;
                        MenuItem itemDel = new MenuItem() { Header = LanguageResManager.GetResourceValue("Common_id_9") };
                        itemDel.Click += DeleteItem_Click;

                        if (!item.IsRoot)
                        {
                            grid.ContextMenu.Items.Add(itemEdit);
                            grid.ContextMenu.Items.Add(itemAddFolder);
                            grid.ContextMenu.Items.Add(itemAdd);
                            grid.ContextMenu.Items.Add(itemDel);
                        }
                        else
                        {
                            grid.ContextMenu.Items.Add(itemAddFolder);
                            grid.ContextMenu.Items.Add(itemAdd);
                        }
                    }
                    else
                    {
                        MenuItem itemEdit = new MenuItem() { Header = LanguageResManager.GetResourceValue("Bookmark_id_7") };
                        itemEdit.Click += EditItem_Click;
                        MenuItem itemDel = new MenuItem() { Header = LanguageResManager.GetResourceValue("Common_id_9") };
                        itemDel.Click += DeleteItem_Click;

                        grid.ContextMenu.Items.Add(itemEdit);
                        grid.ContextMenu.Items.Add(itemDel);
                    }
                }
            }
        }

        /// <summary>
        /// AddFolder_Click passes true to Insert and AddBookmark_Click passes false; both act on
        /// the view model, not on the clicked menu item.
        /// </summary>
        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                viewModel.Insert(true);
            }
        }

        private void AddBookmark_Click(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                viewModel.Insert(false);
            }
        }

        private void EditItem_Click(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                viewModel.Modify();
            }
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                // Delete from the context menu calls DeleteData with true; the Delete key instead
                // goes through DelCommand in UserControl_KeyDown.
                viewModel.DeleteData(true);
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            var buttonSource = sender as Button;

            if (buttonSource != null)
            {
                // Opens the Importchoice popup directly beneath the clicked button, with a minimum
                // width of 80.
                Importchoice.IsOpen = true;
                Importchoice.PlacementTarget = buttonSource;
                Importchoice.Placement = PlacementMode.Bottom;
                Importchoice.MinWidth = 80;
            }
        }

        private void border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var border = sender as Border;
            var item = border.DataContext as BookmarkItemViewModel;

            if (item != null)
            {
                // The highlight is applied by setting string colour values on the item, which its
                // bindings consume.
                item.TreeNodeIcon = item.GetHighLightBtimapSource();
                item.TreeNodeBackground = "#5ec8f7";
                item.TreeNodeToggleBtnColor = "#5ec8f7";
                item.TreeNodeForeGroundColor = "White";
            }
            e.Handled = true;
        }

        private void border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var border = sender as Border;
            var item = border.DataContext as BookmarkItemViewModel;
            if (item != null)
            {
                // A right-clicked item keeps its highlight after the pointer leaves; only items
                // that are not checked return to their normal icon and colours.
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

        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            // A clicked radio button stays checked, so this emulates a toggle. First click:
            // IsChecked true, flag false, so they differ and the flag becomes true. Second click:
            // IsChecked is still true and equals the flag, so the button is unchecked and the flag
            // is reset.
            bool isConflict = leafRadioBtn.IsChecked.Value;
            if (isConflict == _isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !isConflict;
                _isMenuArrowChecked = false;
            }
            else
            {
                _isMenuArrowChecked = isConflict;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                // The view model, the radio button and the flag are reset together so the toggle
                // logic above starts again from unchecked.
                viewModel.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                // Gives the view model direct access to leafRadioBtn once the DataContext is
                // available at load.
                viewModel.switchButton = leafRadioBtn;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            // The Delete key runs DelCommand only when the view model reports selected items.
            if (e.Key == Key.Delete && viewModel != null && viewModel.HasSelectedItems(null))
                {
                viewModel.DelCommand.Execute(null);
            }
        }

        private void AddBookmarkOrFolder_Click(object sender, RoutedEventArgs e)
        {
            BookmarkViewModel viewModel = this.DataContext as BookmarkViewModel;
            if (viewModel != null)
            {
                // Insert is called with no argument here, unlike the folder and bookmark menu
                // entries, which pass true or false.
                viewModel.Insert();
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _isAllChecked = sender as CheckBox;
        }
    }
}
