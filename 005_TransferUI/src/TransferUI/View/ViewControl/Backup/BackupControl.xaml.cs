/*
 * Code-behind for the backup view that forwards user actions to a BackupViewModel read from
 * DataContext with an as-cast on each call. Tree selection and clicks on tree items go to
 * SelectItemChanged. The password box is copied into and out of the view model's PassWord, and
 * pressing Enter in it runs Login. On load it puts keyboard focus on the ID box and, through the
 * MainViewManager singleton, sets either the main window view model's IsFocus or its
 * SearchVisible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.Controls;
using TransferUI.ViewModel;
using TransferUI.Utilities;
namespace TransferUI.View.ViewControl.Backup
{
    /// <summary>
    /// BackupControl.xaml 的交互逻辑
    /// </summary>
    public partial class BackupControl : UserControl
    {
        public BackupControl()
        {
            this.InitializeComponent();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BackupViewModel vm = DataContext as BackupViewModel;
            if (vm != null)
            {
                // Passes the string "false", not a bool, and unchecks the leaf radio button in the
                // view alongside the view model call.
                vm.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = new bool?(false);
            }
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            BackupViewModel vm = DataContext as BackupViewModel;
            vm.BackToDeviceManageViewMethod();
            // Unchecks the sender right after navigating, so the radio button does not stay shown
            // as checked.
            rb.IsChecked = new bool?(false);
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            BackupViewModel vm = DataContext as BackupViewModel;
            if (vm != null)
            {
                // Reads tree.SelectedItem rather than e.NewValue, and a null selection is ignored.
                if (tree.SelectedItem != null)
                {
                    TreeViewItemModel tvim = tree.SelectedItem as TreeViewItemModel;
                    if (tvim != null)
                    {
                        vm.SelectItemChanged(tvim, false);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a press on a tree item's Border or ContentPresenter. WPF raises
        /// SelectedItemChanged only when the selection actually changes, so a click on the
        /// already-selected item is sent to SelectItemChanged from here.
        /// </summary>
        private void Bd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItemModel item = null;
            BackupViewModel vm = DataContext as BackupViewModel;
            if (sender is Border)
            {
                Border bd = sender as Border;
                item = bd.DataContext as TreeViewItemModel;
            }
            else
            {
                if (sender is ContentPresenter)
                {
                    ContentPresenter cp = sender as ContentPresenter;
                    item = cp.DataContext as TreeViewItemModel;
                }
            }
            // This is a preview event, so IsSelected still shows the state before the click. Only
            // an item that was already selected is handled; other items reach the view model
            // through TreeView_SelectedItemChanged.
            if ((item != null) && item.IsSelected)
            {
                TreeViewItemModel selItem = tree.SelectedItem as TreeViewItemModel;
                if (selItem != null)
                {
                    vm.SelectItemChanged(selItem, false);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BackupViewModel vm = DataContext as BackupViewModel;
            if ((vm != null))
            {
                // PasswordBox.Password is not a dependency property and cannot be data-bound, so
                // the stored value is copied in by hand. Setting it raises PasswordChanged, which
                // writes the same value back.
                passwordBox.Password = vm.PassWord;
            }
            idBox.Focus();
            MainViewManager mainPlugManageInstence = MainViewManager.getInstence();
            MainWindowViewModel mainWindowVM = mainPlugManageInstence.MainWindowVM;
            if (mainWindowVM != null)
            {
                // If idBox took focus, only IsFocus is cleared. Otherwise SearchVisible is the
                // opposite of the grid's visibility: a Visible grid gives Collapsed, and a Hidden
                // or Collapsed grid gives Visible.
                if (idBox.IsFocused)
                {
                    mainWindowVM.IsFocus = false;
                }
                else
                {
                    if (grid.Visibility == Visibility.Visible)
                    {
                        mainWindowVM.SearchVisible = Visibility.Collapsed;
                    }
                    else
                    {
                        mainWindowVM.SearchVisible = Visibility.Visible;
                    }
                }
            }
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            BackupViewModel vm = DataContext as BackupViewModel;
            if ((vm != null))
            {
                // Keeps the view model's PassWord in step with every keystroke, the reverse of the
                // copy made on load.
                vm.PassWord = passwordBox.Password;
            }
        }

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            //鍵盤按鍵為[Return]時
            if (e.Key == Key.Return)
            {
                //焦點調至登錄按鈕
                LoginButton.Focus();
                //執行登錄方法
                BackupViewModel vm = DataContext as BackupViewModel;
                // Focus moves to the login button before Login runs; keys other than Return do
                // nothing.
                if ((vm != null))
                {
                    vm.Login();
                }

                return;
            }
        }
    }
}
