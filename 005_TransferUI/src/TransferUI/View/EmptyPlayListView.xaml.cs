/*
 * Dialog that lists empty playlists for multi-select and keeps the view model's
 * SelectedEmpytPlayLists equal to the list view's selection. Selection changes and the header
 * check box rebuild that list, and the delete button asks for confirmation through ConfirmWindow.
 * When the window closes, the selection is left in place only if deletion was confirmed, because
 * cancel and the close button empty it first. The title bar is custom, so dragging the header
 * moves the window, and the drop shadow shows whether the window is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TransferUI.Utilities;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.View.Windows;
using CalrivioPodLib.CommonEnum;

namespace TransferUI.View
{
    /// <summary>
    /// EmptyPlayListView.xaml 的交互逻辑
    /// </summary>
    public partial class EmptyPlayListView : Window
    {
        /// <summary>
        /// 初始化EmptyPlaylistView类的新实例
        /// </summary>
        public EmptyPlayListView()
        {
            this.InitializeComponent();

            // The same title fills the header label and Title. With WindowStyle None, only the
            // label shows it inside the window.
            String windowTitle = ToolsHelperView.GetWindowTitle();
            this.lblTitle.Content = windowTitle;
            this.Title = windowTitle;
        }

        #region 控件事件

        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            EmptyPlaylistViewModel emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;
            // Clearing before closing means a caller that reads the view model finds nothing
            // selected.
            emptyPlaylistVM.SelectedEmpytPlayLists.Clear();
            this.Close();
        }

        /// <summary>
        /// 移动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 窗体清空控件选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmptyListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EmptyPlaylistViewModel emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;
            // Invoke runs at once here, since the handler is already on the UI thread. The list is
            // cleared and refilled from SelectedItems so it mirrors the view exactly, removals
            // included.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //清除被选empty列表
                emptyPlaylistVM.SelectedEmpytPlayLists.Clear();
                foreach (var item in EmptyListView.SelectedItems)
                {
                    // Items must be PlaylistCollection objects; any other item type makes
                    // this cast throw.
                    PlaylistCollection selectEmptyItem = (PlaylistCollection)item;
                    emptyPlaylistVM.SelectedEmpytPlayLists.Add(selectEmptyItem);
                }
            }));
        }

        /// <summary>
        /// 当此窗口成为活动窗口时所激发的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            //阴影颜色
            myDropShadowEffect.Color = Colors.Black;
            //阴影边缘大小
            myDropShadowEffect.BlurRadius = 8;
            // Zero depth centres the shadow so it rings all four sides. The active window gets
            // blur 8 and the inactive one blur 5.
            myDropShadowEffect.ShadowDepth = 0;
            myDropShadowEffect.Opacity = 0.5;

            MainPanel.Effect = myDropShadowEffect;
        }

        /// <summary>
        /// 当此窗口不再是活动窗口时所激发的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            //阴影颜色
            myDropShadowEffect.Color = Colors.Black;
            //阴影边缘大小
            myDropShadowEffect.BlurRadius = 5;
            myDropShadowEffect.ShadowDepth = 0;
            myDropShadowEffect.Opacity = 0.5;

            MainPanel.Effect = myDropShadowEffect;
        }

        /// <summary>
        /// 全选和全不选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAllCkb_Click(object sender, RoutedEventArgs e)
        {
            EmptyPlaylistViewModel emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;
            CheckBox selectAllCkb = e.OriginalSource as CheckBox;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //清除被选empty列表
                emptyPlaylistVM.SelectedEmpytPlayLists.Clear();
                // SelectAll and clearing SelectedItems both raise SelectionChanged, which refills
                // the cleared list from the new selection. An unset (null) check state counts as
                // unchecked.
                if (selectAllCkb.IsChecked ?? false)
                {
                    this.EmptyListView.SelectAll();
                }
                else
                {
                    this.EmptyListView.SelectedItems.Clear();
                }
                // SelectAll raises no event when every row is already selected, so rebuild here too.
                emptyPlaylistVM.SelectedEmpytPlayLists.Clear();
                foreach (var item in this.EmptyListView.SelectedItems)
                {
                    emptyPlaylistVM.SelectedEmpytPlayLists.Add((PlaylistCollection)item);
                }
            }));
        }

        #endregion

        /// <summary>
        /// 删除按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            EmptyPlaylistViewModel emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;
            ConfirmWindow messageView = new ConfirmWindow(ButtonType.OkCancel, LanguageResManager.GetResourceValue("PlayList_Confirm_delete_palyList"));
            messageView.Owner = this;
            messageView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the message box closes, and the box then holds the choice
            // in Result.
            messageView.ShowDialog();
            //确定
            if (messageView.Result)
            {
                // On OK the selection stays in the view model, so it can still be read after this
                // window closes.
                this.Close();
            }
            else
            {
                emptyPlaylistVM.SelectedEmpytPlayLists.Clear();
            }
        }
    }
}
