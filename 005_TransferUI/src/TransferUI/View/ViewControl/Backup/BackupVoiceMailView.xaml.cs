/*
 * Code-behind for a voicemail backup list that keeps the list view sized to the control and keeps
 * three selection states in step: the ListView's own selection, each VoiceMailViewModel's
 * IsSelected, and a select-all check box. The check box is captured when it loads. CheckBox_Click
 * pushes its state onto every item. VoicemailListView_SelectionChanged copies the list's selection
 * onto the items and recomputes the check box. The isAllChecked flag keeps the two handlers from
 * feeding back into each other during a bulk change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.Controls;

namespace TransferUI.View.ViewControl.Backup
{
    public partial class BackupVoiceMailView : UserControl
    {
        /// <summary>
        /// The select-all check box, stored by CheckBox_Loaded; it stays null until then, and the
        /// selection handler skips updating it while it is null.
        /// </summary>
        private CheckBox checkBox;
        /// <summary>
        /// Set only while CheckBox_Click is changing every item, so selection events raised by that
        /// bulk change are ignored rather than re-toggling items or the check box.
        /// </summary>
        private bool isAllChecked = false;


        public BackupVoiceMailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the control's new size onto the list view on every resize, so the list always
        /// fills the control.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double heigth = e.NewSize.Height;
            VoicemailListView.Width = width;
            VoicemailListView.Height = heigth;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkAll = sender as CheckBox;

            BackupVoiceMailViewModel viewModel = this.DataContext as BackupVoiceMailViewModel;
            if (viewModel.VoiceMailList == null)
                return;
            // Raise the guard before the loop, because setting IsSelected can fire
            // VoicemailListView_SelectionChanged for each item.
            isAllChecked = true;
            foreach (VoiceMailViewModel item in viewModel.VoiceMailList)
            {
                item.IsSelected = checkAll.IsChecked.Value;
            }
            isAllChecked = false;
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            checkBox = sender as CheckBox;
        }


        /// <summary>
        /// Tag "1" refreshes the view model and Tag "2" exports. Any other tag, or a DataContext
        /// that is not a BackupViewModelBase, does nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            if (menu != null)
            {
                BackupViewModelBase viewModel = this.DataContext as BackupViewModelBase;
                if (viewModel != null)
                {
                    if (menu.Tag.ToString() == "1")
                    {
                        viewModel.Refresh();
                        return;
                    }
                    if (menu.Tag.ToString() == "2")
                    {
                        viewModel.Export();
                    }
                }
            }
        }

        private void VoicemailListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isAllChecked)
                return;

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object add in e.AddedItems)
                {
                    VoiceMailViewModel item = add as VoiceMailViewModel;
                    item.IsSelected = true;
                }
            }

            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object remove in e.RemovedItems)
                {
                    VoiceMailViewModel item = remove as VoiceMailViewModel;
                    item.IsSelected = false;
                }
            }

            BackupVoiceMailViewModel viewModel = this.DataContext as BackupVoiceMailViewModel;

            // After syncing the items, the check box is checked only when no item is left
            // unselected; for example, 3 of 3 selected checks it, and removing one unchecks it.
            if (viewModel != null && checkBox != null)
            {
                // With an empty list the check box keeps whatever state it had.
                if (viewModel.VoiceMailList.Count > 0)
                {
                    var findFirstUnChecked = viewModel.VoiceMailList.FirstOrDefault(history => !history.IsSelected);
                    if (findFirstUnChecked == null)
                    {
                        checkBox.IsChecked = true;
                    }
                    else
                    {
                        checkBox.IsChecked = false;
                    }
                }
            }
        }
    }
}
