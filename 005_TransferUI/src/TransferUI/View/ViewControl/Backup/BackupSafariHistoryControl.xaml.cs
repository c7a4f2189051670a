/*
 * Handles a backup view's list of browser history entries: clicking a URL's text opens it, a
 * header checkbox sets IsSelected on every item, list selection changes are copied into each
 * item's IsSelected, and a context menu calls refresh or export on the data context. The header
 * checkbox is stored when it loads. The selection handler then shows it checked only when no item
 * is left unselected. While the checkbox loop runs, isAllChecked is raised so that
 * selection-change events arriving during the loop return early.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.Utilities;
namespace TransferUI.View.ViewControl.Backup
{
    /// <summary>
    /// Interaction logic for BackupSafariHistoryControl.xaml
    /// </summary>
    public partial class BackupSafariHistoryControl : UserControl
    {
        /// <summary>
        /// True only while CheckBox_Click copies the header state into the items;
        /// listview_SelectionChanged returns at once while it is set.
        /// </summary>
        private bool isAllChecked = false;
        /// <summary>
        /// Header checkbox stored by CheckBox_Loaded; while it is null the selection handler skips
        /// updating it.
        /// </summary>
        private CheckBox checkbox;

        public BackupSafariHistoryControl()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Opens the clicked TextBlock's text as a web page; a sender that is not a TextBlock, or
        /// empty text, does nothing.
        /// </summary>
        private void Url_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBlock url = sender as TextBlock;
            if (url != null && !string.IsNullOrEmpty(url.Text))
            {
                ToolsHelperView.OpenWebPage(url.Text);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            BackupSafariHistoryViewModel vModel = this.DataContext as BackupSafariHistoryViewModel;
            if (vModel != null)
            {
                if (vModel.DataItems != null && vModel.DataItems.Count > 0)
                {
                    isAllChecked = true;
                    CheckBox checkbox = sender as CheckBox;
                    foreach (SafariHistoryItemViewModel item in vModel.DataItems)
                    {
                        item.IsSelected = checkbox.IsChecked.Value;
                    }
                }
            }
            // Cleared outside the checks, so the flag is reset even when the list is empty or the
            // data context is of another type.
            isAllChecked = false;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                BackupViewModelBase basevModel = this.DataContext as BackupViewModelBase;
                if (basevModel != null)
                {
                    // Tag "1" refreshes and "2" exports; any other tag does nothing.
                    if (item.Tag.ToString() == "1")
                        basevModel.Refresh();
                    else if (item.Tag.ToString() == "2")
                        basevModel.Export();
                }
            }
        }

        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isAllChecked)
                return;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object item in e.AddedItems)
                {
                    SafariHistoryItemViewModel history = item as SafariHistoryItemViewModel;
                    history.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object item in e.RemovedItems)
                {
                    SafariHistoryItemViewModel history = item as SafariHistoryItemViewModel;
                    history.IsSelected = false;
                }
            }
            // With 3 items all selected the header becomes checked; with one unselected it becomes
            // unchecked; an empty list leaves it as it was.
            BackupSafariHistoryViewModel vModel = this.DataContext as BackupSafariHistoryViewModel;
            if (vModel != null && checkbox != null)
            {
                if (vModel.DataItems.Count > 0)
                {
                    SafariHistoryItemViewModel bookmark = vModel.DataItems.FirstOrDefault(history => !history.IsSelected);
                    if (bookmark == null)
                        checkbox.IsChecked = true;
                    else
                        checkbox.IsChecked = false;
                }
            }
        }
        #region Load
        private void CheckBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
        }
        #endregion
    }
}
