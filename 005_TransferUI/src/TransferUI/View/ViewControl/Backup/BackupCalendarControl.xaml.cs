/*
 * Code-behind for a calendar backup list. It copies the list's selection onto each
 * CalendarItemViewModel's IsSelected flag and keeps a select-all checkbox in step with those
 * flags. It also shows a detail area for the current item, hiding the notes, URL and location
 * sections when they are empty. A select-all click sets every item's flag directly and raises
 * isAllChecked during the loop, so selection-change events raised meanwhile return at once. The
 * checkbox reference is captured only when the box loads, and context menu items call Refresh or
 * Export on the data context according to their Tag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.View.ViewControl.Backup
{
    /// <summary>
    /// Interaction logic for BackupCalendarControl.xaml
    /// </summary>
    public partial class BackupCalendarControl : UserControl
    {
        public BackupCalendarControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only while CheckBox_Click is setting every item's flag, so
        /// datalistview_SelectionChanged does not mirror that bulk change back item by item.
        /// </summary>
        private bool isAllChecked = false;
        private void datalistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BackupCalendarViewModel viewModel = this.DataContext as BackupCalendarViewModel;
            // The guard sits before any work, so during a select-all pass nothing is updated,
            // including the detail area.
            if (isAllChecked) return;
            if (e.AddedItems != null)
            {
                if (e.AddedItems.Count > 0)
                {
                    foreach (var item in e.AddedItems)
                    {
                        CalendarItemViewModel book = item as CalendarItemViewModel;
                        // Items added to the list's selection are marked selected on the view
                        // model, and removed ones are unmarked below, so IsSelected follows the
                        // list.
                        book.IsSelected = true;
                    }
                }
            }
            if (e.RemovedItems != null)
            {
                if (e.RemovedItems.Count > 0)
                {
                    foreach (var item in e.RemovedItems)
                    {
                        CalendarItemViewModel book = item as CalendarItemViewModel;
                        book.IsSelected = false;
                    }
                }
            }

            if (viewModel != null)
            {
                CalendarItemViewModel currentItem = datalistview.SelectedItem as CalendarItemViewModel;
                // check stays null until CheckBox_Loaded has run, so the select-all box is synced
                // only after it has loaded.
                if (check != null)
                {
                    if (viewModel.DataItems.Count > 0)
                    {
                        // The box is ticked only when no item has IsSelected false; with 3 items
                        // of which 2 are selected, unSelect finds the third and the box is
                        // cleared. An empty DataItems skips this and leaves the box as it was.
                        CalendarItemViewModel unSelect = viewModel.DataItems.FirstOrDefault<CalendarItemViewModel>(book => book.IsSelected == false);
                        if (unSelect == null)
                        {
                            check.IsChecked = true;
                        }
                        else
                        {
                            check.IsChecked = false;
                        }
                    }
                }

                // The list's SelectedItem drives the detail area; with no current item,
                // DisplayItem is cleared and the area collapsed.
                if (currentItem != null)
                {
                    viewModel.DisplayItem = currentItem;
                    detailArea.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    viewModel.DisplayItem = null;
                    detailArea.Visibility = System.Windows.Visibility.Collapsed;
                }

                SetDetailAreaValue(currentItem);
            }
            else
            {
                SetDetailAreaValue(null);
                detailArea.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows or hides the notes, URL and location sections according to whether the item's
        /// matching string is empty; a null item changes nothing, and in that case the caller
        /// collapses the whole detail area.
        /// </summary>
        private void SetDetailAreaValue(CalendarItemViewModel displayItem)
        {
            if (displayItem == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(displayItem.Description))
            {
                NotesArea.Visibility = Visibility.Collapsed;
            }
            else
            {
                NotesArea.Visibility = Visibility.Visible;
            }

            if (string.IsNullOrEmpty(displayItem.Url))
            {
                UrlArea.Visibility = Visibility.Collapsed;
            }
            else
            {
                UrlArea.Visibility = Visibility.Visible;
            }

            if (string.IsNullOrEmpty(displayItem.Location))
            {
                LoacationArea.Visibility = Visibility.Collapsed;
            }
            else
            {
                LoacationArea.Visibility = Visibility.Visible;
            }

        }


        /// <summary>
        /// 全选click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            BackupCalendarViewModel viewModel = this.DataContext as BackupCalendarViewModel;
            if (viewModel != null && viewModel.DataItems != null && viewModel.DataItems.Count > 0)
            {
                isAllChecked = true;
                CheckBox checkAll = sender as CheckBox;
                foreach (CalendarItemViewModel item in viewModel.DataItems)
                {
                    // Every item takes the box's new checked state, so one click selects or clears
                    // all.
                    item.IsSelected = checkAll.IsChecked.Value;
                }
            }
            // Cleared outside the if so the flag is reset whether or not the loop ran.
            isAllChecked = false;

        }

        /// <summary>
        /// Opens the clicked text block's text as a web page through ToolsHelperView; empty text
        /// does nothing.
        /// </summary>
        private void Url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock url = sender as TextBlock;
            if (url != null)
            {
                if (!String.IsNullOrEmpty(url.Text))
                {
                    ToolsHelperView.OpenWebPage(url.Text);
                }
            }
        }


        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null)
            {
                BackupViewModelBase viewModel = this.DataContext as BackupViewModelBase;
                if (viewModel != null)
                {
                    // Tag "1" refreshes and "2" exports; any other tag does nothing.
                    if (menu.Tag.ToString() == "1")
                    {
                        viewModel.Refresh();
                    }
                    else if (menu.Tag.ToString() == "2")
                    {
                        viewModel.Export();
                    }
                }
            }
        }

        private CheckBox check;
        /// <summary>
        /// Keeps the select-all checkbox so the selection handler can tick or clear it.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            check = sender as CheckBox;
        }


    }
}
