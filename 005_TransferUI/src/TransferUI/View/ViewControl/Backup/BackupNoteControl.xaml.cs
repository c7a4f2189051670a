/*
 * Keeps the note list's selection, each note's IsSelected flag and a select-all header checkbox in
 * step, and shows the chosen note's text in a flow document. Selection changes copy added and
 * removed items into IsSelected, then set the header checkbox to checked only when no note is left
 * unselected. Clicking the header checkbox writes its state to every note while a flag makes the
 * selection handler return at once. The header checkbox reference is only captured in its Loaded
 * event, so the header sync is skipped until that has fired. Context menu items call Refresh or
 * Export on the data context according to their Tag.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.View.ViewControl.Backup
{
    /// <summary>
    /// BackupNoteControl.xaml 的交互逻辑
    /// </summary>
    public partial class BackupNoteControl : UserControl
    {
        public BackupNoteControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only while CheckBox_Click is writing IsSelected on every note; the selection
        /// handler returns at once while it is set.
        /// </summary>
        private bool isAllChecked;
        /// <summary>
        /// Header checkbox captured in CheckBox_Loaded; null until then, which makes the selection
        /// handler skip the header update.
        /// </summary>
        private CheckBox checkbox;
        /// <summary>
        /// Mirrors the ListView's added and removed items into IsSelected, then recomputes the
        /// header checkbox and redraws the content pane.
        /// </summary>
        private void NoteListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isAllChecked)
                return;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    var note = item as NoteItemViewModel;
                    note.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    var note = item as NoteItemViewModel;
                    note.IsSelected = false;
                }
            }

            var viewModel = DataContext as BackupNoteViewModel;
            if (viewModel != null)
            {
                var selectedItem = NoteListView.SelectedItem as NoteItemViewModel;
                if (checkbox != null && viewModel.NoteItems.Count > 0)
                {
                    // Example: with three notes of which two are selected, FirstOrDefault returns
                    // the third, so the header becomes unchecked; once all three are selected it
                    // returns null and the header becomes checked.
                    var noValidityItem = viewModel.NoteItems.FirstOrDefault(history => !history.IsSelected);
                    if (noValidityItem == null)
                    {
                        checkbox.IsChecked = true;
                    }
                    else
                    {
                        checkbox.IsChecked = false;
                    }
                }

                // Only the primary SelectedItem is shown; its text replaces every earlier block,
                // and with no selected item the previous content stays on screen.
                if (selectedItem != null)
                {
                    Paragraph para = new Paragraph();
                    Run run = new Run(selectedItem.NoteContent);
                    para.Inlines.Add(run);

                    contentDocument.Blocks.Clear();
                    contentDocument.Blocks.Add(new Section(para));
                }
            }
        }

        /// <summary>
        /// Applies the header checkbox's new state to all notes; nothing is written when the list
        /// is null or empty.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as BackupNoteViewModel;
            if (viewModel != null && viewModel.NoteItems!=null && viewModel.NoteItems.Count>0)
            {
                isAllChecked = true; 
                var check = sender as CheckBox;
                foreach (var item in viewModel.NoteItems)
                {
                    item.IsSelected = check.IsChecked.Value;
                }
            }
            // Cleared outside the if so the flag is false again even when no notes were updated.
            isAllChecked = false;
        }

        /// <summary>
        /// Tag is compared as a string: "1" refreshes, "2" exports, and any other value does
        /// nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu != null)
            {
                var viewmodel = DataContext as BackupViewModelBase;
                if (viewmodel != null)
                {
                    if (menu.Tag.ToString() == "1")
                    {
                        viewmodel.Refresh();
                    }
                    else if (menu.Tag.ToString() == "2")
                    {
                        viewmodel.Export();
                    } 
                }
            }
        }

        /// <summary>
        /// Stores the header checkbox so the selection handler can update it.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
        }
    }
}
