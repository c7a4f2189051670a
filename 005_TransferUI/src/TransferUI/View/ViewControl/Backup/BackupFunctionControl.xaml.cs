/*
 * Lets a click on a button inside the backup tree select that button's tree item, opening the
 * item's parent first.
 */
using System.Windows;
using System.Windows.Controls;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.View.ViewControl.Backup
{
    public partial class BackupFunctionControl : UserControl
    {
        public BackupFunctionControl()
        {
            InitializeComponent();
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            TreeViewItemModel item = button.DataContext as TreeViewItemModel;

            if (item != null)
            {
                // Only the direct parent is expanded; a top-level item has no parent and is just
                // selected.
                if (item.Parent != null)
                {
                    item.Parent.IsExpanded = true;
                }

                item.IsSelected = true;
            }
        }
    }
}
