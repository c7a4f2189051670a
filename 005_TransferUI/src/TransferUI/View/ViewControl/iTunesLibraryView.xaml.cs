/*
 * Drives the iTunes library list. It keeps the header select-all checkbox, each track's IsSelected
 * and the view model's IsAllCheck in step, spins a loading image while data loads, and asks for
 * more tracks when the list is scrolled to its end. On load it either reloads data flagged by the
 * static IsAddedDataToiTunes or asks the user to initialize the library. The spinner starts behind
 * a count guard and is stopped by a LoadingFinishedEvent handler that unsubscribes itself.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using TransferUI.Utilities;
using TransferUI.ViewModel;
using TransferUI.ViewModel.iTunesViewModel;
using TransferUI.View.Windows;
using System.Windows.Threading;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// iTunesLibraryView.xaml 的交互逻辑
    /// </summary>
    public partial class iTunesLibraryView : UserControl
    {
        DoubleAnimation _rotateLoadingImageAnimation = new DoubleAnimation(360, TimeSpan.FromSeconds(0.8));
        Storyboard _rotateStoryBoard = new Storyboard();
        /// <summary>
        /// This is 0 while the spinner is stopped and 1 while it runs. The start paths begin the
        /// storyboard only at 0, and the loading-finished handler resets it to 0.
        /// </summary>
        private int _triggerRotateAnimationCount = 0;
        /// <summary>
        /// True only while SelectedAll_Checked loops over the tracks. ListView_SelectionChanged
        /// returns early while it is set, so it does not recompute the header checkbox partway
        /// through the loop.
        /// </summary>
        bool isAllChecked = false;

        public iTunesLibraryView()
        {
            InitializeComponent();
            CreateAnimation();
        }

        /// <summary>
        /// The animation turns 360 degrees every 0.8 seconds, forever, about the image centre
        /// (origin 0.5, 0.5). The property path needs the image's RenderTransform to expose an
        /// Angle property.
        /// </summary>
        private void CreateAnimation()
        {
            _rotateLoadingImageAnimation.RepeatBehavior = RepeatBehavior.Forever;
            LoadingImge.RenderTransformOrigin = new Point(0.5, 0.5);
            Storyboard.SetTarget(_rotateLoadingImageAnimation, LoadingImge);
            Storyboard.SetTargetProperty(_rotateLoadingImageAnimation, new PropertyPath("RenderTransform.Angle"));
            _rotateStoryBoard.Children.Add(_rotateLoadingImageAnimation);
        }

        private void SwitchItunesLibraryContentItems_Check(object sender, RoutedEventArgs e)
        {
            iTunesLibraryViewModel iTunesLibVM = this.DataContext as iTunesLibraryViewModel;
            RadioButton radio = sender as RadioButton;
            iTunesLibraryPlaylistItemViewModel item = radio.DataContext as iTunesLibraryPlaylistItemViewModel;
            if (item != null)
            {
                iTunesLibVM.SwitchItunesLibraryContentItems(item);
            }
        }

        /// <summary>
        /// Copies IsChecked.Value to every track and then to IsAllCheck. It applies the checkbox's
        /// actual state rather than a fixed true.
        /// </summary>
        private void SelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (iTunesLibraryVM != null)
            {
                isAllChecked = true;
                CheckBox ckbox = sender as CheckBox;
                for (int i = 0; i < iTunesLibraryVM.ItunesTrackItems.Count; i++)
                {
                    iTunesLibraryVM.ItunesTrackItems[i].IsSelected = ckbox.IsChecked.Value;
                }
                iTunesLibraryVM.IsAllCheck = ckbox.IsChecked.Value;               
            }
            isAllChecked = false;
        }

        #region initLibrary
        /// <summary>
        /// Reloads only when new data was flagged and the library is already initialized. Otherwise
        /// CheckiTunesLibraryStatus runs, and that does nothing when the library is already
        /// initialized.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (iTunesLibraryViewModel.IsAddedDataToiTunes && iTunesLibraryVM.InitLibraryStatus)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Initi Tunes Datas!");
                InitiTunesDatas(iTunesLibraryVM);
            }
            else
            {
                CheckiTunesLibraryStatus();
            }
        }

        /// <summary>
        /// Clearing the static flag after starting the load stops the next Loaded event from
        /// reloading. The handler attached here stops the spinner when the view model reports
        /// completion.
        /// </summary>
        private void InitiTunesDatas(iTunesLibraryViewModel itunesLibraryVM)
        {
            itunesLibraryVM.InitiTunesData();//开启init数据线程
            iTunesLibraryViewModel.IsAddedDataToiTunes = false;
            itunesLibraryVM.LoadingFinishedEvent += new iTunesLibraryViewModel.LoadingFinishedHandler(itunesLibraryVM_LoadingFinishedEvent);
            if (_triggerRotateAnimationCount == 0)
            {
                // The last argument makes the storyboard controllable, which Stop(LoadingImge) in
                // the finished handler needs in order to halt it.
                LoadingImge.BeginStoryboard(_rotateStoryBoard, HandoffBehavior.SnapshotAndReplace, true);
                _triggerRotateAnimationCount++;
            }
        }


        /// <summary>
        /// Only starts the spinner and arranges for it to stop on LoadingFinishedEvent. The count
        /// guard keeps repeated clicks from starting a second storyboard while one runs.
        /// </summary>
        private void RefreshedBtn_click(object sender, RoutedEventArgs e)
        {
            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (iTunesLibraryVM != null)
            {
                iTunesLibraryVM.LoadingFinishedEvent += new iTunesLibraryViewModel.LoadingFinishedHandler(itunesLibraryVM_LoadingFinishedEvent);
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (_triggerRotateAnimationCount == 0)
                    {
                        LoadingImge.BeginStoryboard(_rotateStoryBoard, HandoffBehavior.SnapshotAndReplace, true);
                        _triggerRotateAnimationCount++;
                    }
                }));
            }
        }

        /// <summary>
        /// Removes itself, so each subscription stops the spinner once. The stop goes through the
        /// control's Dispatcher so it runs on the UI thread, whichever thread raised the event.
        /// </summary>
        void itunesLibraryVM_LoadingFinishedEvent()
        {
            var vm = this.DataContext as iTunesLibraryViewModel;
            vm.LoadingFinishedEvent -= itunesLibraryVM_LoadingFinishedEvent;
            this.Dispatcher.Invoke((Action)(() =>
            {
                _rotateStoryBoard.Stop(LoadingImge);
                _triggerRotateAnimationCount = 0;
            }));
        }

        /// <summary>
        /// Asks only when the library is not yet initialized. InitLibraryStatus becomes true only
        /// after the user confirms and loading has started. Declining leaves it false, so the
        /// prompt returns on the next load.
        /// </summary>
        private void CheckiTunesLibraryStatus()
        {
            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (!iTunesLibraryVM.InitLibraryStatus)
            {
                string message = LanguageResManager.GetResourceValue("MSG_ItunesLib_Confirm_Init");//Do you want to start the initialization process ?
                MainViewManager manager = MainViewManager.getInstence();
                ConfirmWindow confirmWindow = new ConfirmWindow(ButtonType.YesNO, message);
                if (manager.MainWindowObject != null)
                {
                    confirmWindow.Owner = (Window)manager.MainWindowObject;
                    confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                confirmWindow.ShowDialog();
                if (confirmWindow.Result)
                {
                    InitiTunesDatas(iTunesLibraryVM);
                    iTunesLibraryVM.InitLibraryStatus = true;
                }
            }
        }
        #endregion

        #region ContextMenu
        private void menuToPlaylist_Click(object sender, RoutedEventArgs e)
        {
            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (iTunesLibraryVM != null)
            {
                iTunesLibraryVM.ToDevicePlaylistMethod();
            }
        }

        /// <summary>
        /// Shows the to-playlist entry only when CheckToPlaylistState returns true, checked again
        /// each time the menu opens.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (iTunesLibraryVM != null)
            {
                if (iTunesLibraryVM.CheckToPlaylistState())
                {
                    menuToPlaylist.Visibility = Visibility.Visible;
                }
                else
                {
                    menuToPlaylist.Visibility = Visibility.Collapsed;
                }
            }
        }
        #endregion

        //AllSelected
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while a select-all loop runs. Otherwise the list's added and removed items
            // are mirrored into each track's IsSelected before the header box is recomputed.
            if (isAllChecked)
            {
                return;
            }

            var iTunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    iTunesLibraryTrackItemViewModel itemInfo = item as iTunesLibraryTrackItemViewModel;
                    itemInfo.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    iTunesLibraryTrackItemViewModel itemInfo = item as iTunesLibraryTrackItemViewModel;
                    itemInfo.IsSelected = false;
                }
            }
            //尚有选择项为false
            if (iTunesLibraryVM != null && checkbox != null)
            {
                // The header is checked only when no track is unselected. With three tracks and
                // two selected, FirstOrDefault finds the third, so IsAllCheck and the checkbox
                // both become false. An empty track list returns null and so counts as all
                // selected.
                var ck = iTunesLibraryVM.ItunesTrackItems.FirstOrDefault(track => !track.IsSelected);
                if (ck == null)
                {
                    iTunesLibraryVM.IsAllCheck = true;
                    checkbox.IsChecked = true;
                }
                else
                {
                    iTunesLibraryVM.IsAllCheck = false;
                    checkbox.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Header checkbox captured by CheckBox_Loaded. It is null until loaded, and
        /// ListView_SelectionChanged skips syncing it until then.
        /// </summary>
        CheckBox checkbox;
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.checkbox = sender as CheckBox;
        }

        #region add more periodically
        private void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (LibraryListView.Items.Count == 0) return;
            double verticalOffset = e.VerticalOffset;
            double viewportHeight = e.ViewportHeight;
            double extentHeight = e.ExtentHeight;
            // Loads more once the view has left the top and reached the bottom. Offset 300,
            // viewport 200 and extent 500 give 500 >= 500, so ChangeLoadTrackItems is called. A
            // list that fits without scrolling keeps offset 0 and never triggers it.
            if (verticalOffset != 0 && (verticalOffset + viewportHeight) >= extentHeight)
            {
                iTunesLibraryViewModel ITunesLibraryVM = this.DataContext as iTunesLibraryViewModel;
                ITunesLibraryVM.ChangeLoadTrackItems();
            }
        }
        #endregion
    }
}
