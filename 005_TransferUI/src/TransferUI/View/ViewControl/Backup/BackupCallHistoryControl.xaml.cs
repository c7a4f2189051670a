/*
 * Code-behind for a call-history backup list that keeps each item's IsSelected flag in step with
 * the list view's selection and with a header select-all check box. Clicking the header box pushes
 * its state to every item while a guard flag makes the selection handler ignore any events raised
 * meanwhile. Other selection changes mark added and removed items, then recompute the header box.
 * A context menu runs refresh or export by the clicked item's Tag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.View.ViewControl.Backup
{
	/// <summary>
	/// Interaction logic for BackupCallHistoryControl.xaml
	/// </summary>
	public partial class BackupCallHistoryControl : UserControl
    {
        /// <summary>
        /// Header check box, captured when it loads; while still null, the header is never
        /// recomputed.
        /// </summary>
        CheckBox checkbox = null;
        /// <summary>
        /// True only while CheckBox_Click is rewriting every item's flag.
        /// </summary>
        bool isAllChecked = false;
		public BackupCallHistoryControl()
		{
			this.InitializeComponent();
		}

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            BackupCallHistoryViewModel viewModel = this.DataContext as BackupCallHistoryViewModel;
            if (viewModel == null)
            {
                return;
            }
            CheckBox checkBox = sender as CheckBox;
            if (viewModel.DataItems != null)
            {
                // Raised before the loop so selection events caused by the item updates are
                // skipped.
                this.isAllChecked = true;
                foreach (CallHistoryItemViewModel item in viewModel.DataItems)
                {
                    // An indeterminate (null) IsChecked counts as unchecked.
                    item.IsSelected = (checkBox.IsChecked == true);
                }
            }
            // Cleared even when DataItems is null, so selection handling resumes.
            this.isAllChecked = false;
          
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list view follows the control's size.
            this.listview.Width = e.NewSize.Width;
            this.listview.Height = e.NewSize.Height;
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.checkbox = sender as CheckBox;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                BackupViewModelBase viewModel = this.DataContext as BackupViewModelBase;
                if (viewModel != null)
                {
                    // Tag "1" refreshes and "2" exports; any other tag does nothing.
                    switch (menuItem.Tag.ToString())
                    {
                        case "1":
                            viewModel.Refresh();
                            break;
                        case "2":
                            viewModel.Export();
                            break;
                    }
               }
            }
        }

        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.isAllChecked)
            {
                return;
            }
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object item in e.AddedItems)
                {
                    CallHistoryItemViewModel callhistoryItem = item as CallHistoryItemViewModel;
                    callhistoryItem.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object item in e.RemovedItems)
                {
                    CallHistoryItemViewModel callhistoryItem = item as CallHistoryItemViewModel;
                    callhistoryItem.IsSelected = false;
                }
            }
            BackupCallHistoryViewModel viewModel = this.DataContext as BackupCallHistoryViewModel;
            // With no items the header box keeps its state.
            if (viewModel != null && this.checkbox != null &&  viewModel.DataItems.Count > 0)
            {
                // With three items and one unselected, that item is found and the header is
                // unchecked; with all three selected the result is null and the header is checked.
                CallHistoryItemViewModel unCheckedMember = viewModel.DataItems.FirstOrDefault(history => !history.IsSelected);
                if (unCheckedMember == null)
                {
                    checkbox.IsChecked = true;
                }
                else
                {
                    checkbox.IsChecked = false;
                }
                
            }
        }
    }
}
