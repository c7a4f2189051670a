/*
 * Code-behind for a media track view that keeps a header "select all" checkbox in step with each
 * track's IsSelected flag and loads artwork for the tiles the wrap panel currently holds. It also
 * routes dropped files and the Delete and plus keys to MediaViewModel commands, and rebuilds an
 * "add to playlist" submenu each time the context menu opens. The isAllCheck flag lets the header
 * checkbox push a selection to every track without ListView_SelectionChanged recomputing the
 * header state mid-loop. On Loaded it hands itself and its switch radio button to the view model,
 * then checks for database damage and for a missing device media library, offering to reboot the
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TransferUI.ViewModel.ControlViewModel;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using TransferUI.VirutalPanel;
using TransferUI.Controls;
using TransferUI.Utilities;
using CalrivioPodLib.Util;
using CalrivioPodLib.Parsers.iTunesDB;
using TransferUI.DataAccess;
using Microsoft.Win32;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// MediaControl.xaml 的交互逻辑
    /// </summary>
    public partial class MediaControl : UserControl
    {
        public MediaControl()
        {
            InitializeComponent();
        }

        #region 更新ListView的全选或全非选

        /// <summary>
        /// Header checkbox captured in CheckBox_Loaded; until it loads, ListView_SelectionChanged
        /// still updates track flags but leaves the header untouched.
        /// </summary>
        CheckBox _baseCheck;
        //是否有箭头选中状态
        private bool _isMenuArrowChecked= false;

        /// <summary>
        /// 设置全部选中或不选中
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // Raised before the loop so that any ListView_SelectionChanged fired while flags are
            // being changed returns early; ListViewChecked clears it again afterwards.
            isAllCheck = true;
            ListViewChecked(checkBox.IsChecked.Value);
        }

        /// <summary>
        /// 改变所有Track选中方法
        /// </summary>
        /// <param name="isChecked"></param>
        private void ListViewChecked(bool isChecked)
        {
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;
            if (mediaVM != null && mediaVM.MediaTrackList != null)
            {
                for (int i = 0; i < mediaVM.MediaTrackList.Count; i++)
                {
                    mediaVM.MediaTrackList[i].IsSelected = isChecked;
                }
                isAllCheck = false;
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _baseCheck = sender as CheckBox;
        }

        List<TrackModel> tempTrackModelList = new List<TrackModel>();

        bool isAllCheck = false;
        /// <summary>
        /// 根据数据源的项改变全选状态
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the header checkbox is pushing a value to all tracks, selection events are
            // ignored so they do not reset the header.
            if (isAllCheck)
            {
                return;
            }
            // The ListView's added and removed items are mirrored onto each TrackModel's
            // IsSelected flag, which the header check below then reads.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (Object item in e.AddedItems)
                {
                    TrackModel trackModel = item as TrackModel;
                    trackModel.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (Object item in e.RemovedItems)
                {
                    TrackModel trackModel = item as TrackModel;
                    trackModel.IsSelected = false;
                }
            }
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;
            if (mediaVM != null && _baseCheck != null)
            {
                // The header is checked only when the list is non-empty and no track has
                // IsSelected false. For example, three tracks with two selected make Find return
                // the third, so the header is unchecked; an empty list also leaves it unchecked.
                if (mediaVM.MediaTrackList.Count > 0)
                {
                    TrackModel tempModel = mediaVM.MediaTrackList.ToList().Find(p => p.IsSelected == false);
                    if (tempModel == null)
                    {
                        _baseCheck.IsChecked = true;
                    }
                    else
                    {
                        _baseCheck.IsChecked = false;
                    }
                }
                else
                {
                    _baseCheck.IsChecked = false;
                }
            }
        }
        #endregion

        #region Switch按钮状态选中 Click


        /// <summary>
        /// switch切换按钮点击
        /// </summary>
        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;
            // The view model is sent back to the device view and the radio button is unchecked
            // straight away, so the button never stays in a checked state.
            mediaVM.BackToDeviceManageViewMethod();
            radioButton.IsChecked = false;
        }

        /// <summary>
        /// MediaTileView滚动
        /// ScrollChanged
        /// </summary>
        public void MediaTileView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (MediaTileViewListView.Items.Count == 0)
            {
                return;
            }
            VirtualWrapPanel VWPanel = null;
            MediaViewModel mediaVM = null; 
            // Reading DataContext and finding the panel is done on the UI thread. A return inside
            // this lambda exits only the lambda; VWPanel then stays null and the check below ends
            // the method, so no artwork is loaded while the view model is in MOVE mode.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    mediaVM = this.DataContext as MediaViewModel;
                    if (mediaVM.OperateType == ConstantManager.MediaOperateType.MOVE)
                    {
                        return;
                    }
                    VWPanel = UITools.FindVisualChild<VirtualWrapPanel>(MediaTileViewListView);
                }));

            if (VWPanel == null)
            {
                return;
            }
            List<TrackModel> panelTrackVM = new List<TrackModel>();

            // The worker thread first marshals back to the UI thread to copy the DataContext of
            // each container the panel currently holds, so only tracks with a container in the
            // panel get artwork; the artwork calls then run on the worker thread.
            Thread thd = new Thread(delegate()
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        //添加到新的列表
                        for (int i = 0; i < VWPanel.Children.Count; i++)
                        {
                            ListViewItem listItem = VWPanel.Children[i] as ListViewItem;
                            TrackModel trackVM = listItem.DataContext as TrackModel;
                            panelTrackVM.Add(trackVM);
                        }
                    }));
                
              //添加专辑图片
                for (int i = 0; i < panelTrackVM.Count; i++)
                {
                    // Each track is given the view model's default image before
                    // GetMediaItemArtWork is asked for its own artwork.
                    panelTrackVM[i].ArtworkImg = mediaVM.DefaultArtworkImage;
                    mediaVM.GetMediaItemArtWork(panelTrackVM[i]);
                }
                panelTrackVM.Clear();
            });
            thd.Start();
            
        }
        #endregion

        #region 窗体大小改变

        /// <summary>
        /// Both list views take the full new width and the new height less the header border; for
        /// example, an 800 by 600 control with a 40-high header gives each list 800 by 560.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;
            DataContainerListView.Width = width;
            MediaTileViewListView.Width = width;
            DataContainerListView.Height = height - HeadBorder.ActualHeight;
            MediaTileViewListView.Height = height - HeadBorder.ActualHeight;
        }
        #endregion

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;
            if (mediaVM != null)
            {
                // The string "false" is passed to switch the leaf menu content off, and the leaf
                // radio button and arrow flag are cleared to match.
                mediaVM.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
        }

        /// <summary>
        /// When a new view model arrives, the leaf button is unchecked and the grid and tile radio
        /// buttons are set from IsGridViewVisiable; the tile button is only touched when
        /// CheckTileButtonState returns true.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (leafRadioBtn.IsChecked ?? false)
            {
                this.leafRadioBtn.IsChecked = false;
            }
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;
            if (mediaVM != null)
            {
                bool isHeadTileButton = mediaVM.CheckTileButtonState();
                if (mediaVM.IsGridViewVisiable == Visibility.Visible)
                {
                    this.gridRadio.IsChecked = true;
                    if (isHeadTileButton)
                    {
                        this.tileRadio.IsChecked = false;
                    }
                }
                else
                {
                    this.gridRadio.IsChecked = false;
                    if (isHeadTileButton)
                    {
                        //设置Tiel按钮选中
                        this.tileRadio.IsChecked = true;
                    }
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;
            if (mediaVM != null)
            {
                // The view model receives references to this control and the leaf radio button
                // before SwitchMediaDataContent runs.
                mediaVM.mediaControl = this;
                mediaVM.switchButton = leafRadioBtn;
                mediaVM.SwitchMediaDataContent();

                // A damaged database is reported first and ends the handler, so the media-library
                // check below runs only for an undamaged database.
                if (mediaVM.CheckedMediaDamage())
                {
                    mediaVM.DataBaesDamageMessage();
                    return;
                }
                // Looked up by the device's serial number; when it is false and a main window
                // exists, a yes/no confirmation is shown and a Yes answer reboots the device.
                if (ExtractDeviceDBFiles.IsDeviceMediaLibraryExist[mediaVM.GetIpod().DeviceInfo.SerialNumber] == false)
                {
                    object mainWindow = MainViewManager.getInstence().MainWindowObject;
                    if (mainWindow != null)
                    { 
                        
                        bool isConfirmWindow = ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("DevcieView_id_28"), ButtonType.YesNO);
                        if (isConfirmWindow)
                        {
                            mediaVM.RebootDevice();
                        }
                    }
                }
            }
        }


        #region 拖动释放事件
        /// <summary>
        /// 拖动Item并释放
        /// </summary>
        private void MediaView_DragEntered(object sender, DragEventArgs e)
        {
            // Both drag entry and drag over always offer Copy, whatever the dragged data is; the
            // data is only checked on Drop.
            e.Effects = DragDropEffects.Copy;
        }

        private void MediaView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        private void MediaView_Drop(object sender, DragEventArgs e)
        {
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;   
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
                //arg:判断所有文件将释放到临时目录，将进入提示状态
                if (mediaVM != null && filenames != null)
                {
                    // A single dropped file is ignored when it sits directly in the temp folder
                    // and its name starts with "__DragNDrop__Temp__". GetDirectoryName on the temp
                    // path, which ends with a separator, yields the temp folder itself, so both
                    // sides name the same folder.
                    if (filenames.Length == 1)
                    {
                        string tempPath = Path.GetTempPath();
                        if (Path.GetDirectoryName(filenames[0]) == Path.GetDirectoryName(tempPath))
                        {
                            string fileName = Path.GetFileName(filenames[0]);
                            if (fileName.StartsWith("__DragNDrop__Temp__"))
                            {
                                return;
                            }
                        }
                    }

                    // The drop flag is set and DropFilePathes is filled with only the files that
                    // pass the view model's media filter before AddCommandMethod runs.
                    mediaVM.IsDropImport = true;
                    //arg:过滤可添加的文件类型
                    string filter= mediaVM.GetMediaFilter();
                    mediaVM.DropFilePathes = ToolsHelperView.FilterLegalImportFiles(filenames, filter);

                    // The new thread only calls back into the UI thread, so AddCommandMethod runs
                    // on the UI thread once the dispatcher picks up the call, after this Drop
                    // handler has returned.
                    ThreadStart threadStar = new ThreadStart(delegate()
                         {
                             Application.Current.Dispatcher.Invoke(new Action(() =>
                             {
                                 //arg:执行添加文件命令
                                 mediaVM.AddCommandMethod();
                             }));
                         });
                    Thread thd = new Thread(threadStar);
                    thd.Start();
                }
            }
        }

        #endregion

        /// <summary>
        /// Each opening first removes the playlist submenu and separator left from the last
        /// opening, then adds a fresh submenu of user playlists when tracks are selected,
        /// CanAddToPlaylist is true and the program is not the free edition.
        /// </summary>
        private void MediaContextMenu_Opned(object sender, RoutedEventArgs e)
        {
            MediaViewModel mediaVM = this.DataContext as MediaViewModel;
            ContextMenu contextMenu= sender as ContextMenu;
            if (mediaVM != null)
            {

                #region 删除Playlist父级选择菜单
                List<TrackModel> selectedItemsList = new List<TrackModel>();
                if (mediaVM.MediaTrackList != null)
                {
                    selectedItemsList.AddRange(mediaVM.MediaTrackList.ToList().FindAll(p => p.IsSelected == true));
                }
                // QueryPlaylistAt returns 0 both for "not found" and for position 0, so only a
                // submenu found above position 0 is removed.
                int playlistIdx = QueryPlaylistAt(contextMenu);
                if(playlistIdx > 0 && playlistIdx < contextMenu.Items.Count)
                {
                    // The separator is always inserted right after the submenu, so two removals at
                    // the same index take out the submenu and then its separator. For example,
                    // items A, B, C become A, B, P, S, C after the inserts below, and removing at
                    // 2 twice restores A, B, C.
                    contextMenu.Items.RemoveAt(playlistIdx); 
                    if(playlistIdx < contextMenu.Items.Count)
                    {
                        contextMenu.Items.RemoveAt(playlistIdx);
                    }
                }
                #endregion
                //arg:免费版不添加播放列表菜单
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    return;
                }

                // The submenu is built only when at least one track is selected and the view model
                // allows adding to playlists.
                if (selectedItemsList != null && selectedItemsList.Count > 0 && mediaVM.CanAddToPlaylist)
                {
                    //添加Playlists列表
                    mediaVM.RefreshPlaylist();
                    PlaylistRepository playlists = PlaylistRepository.CreateInstence();
                    List<Playlist> userPlaylist = playlists.GetUserAddPlaylist();
                    if (userPlaylist != null && userPlaylist.Count > 0)
                    {
                        // Inserting at Count - 1 places the submenu just before the menu's last
                        // item.
                        int index = contextMenu.Items.Count - 1;
                        MenuItem parentItem = new MenuItem();
                        parentItem.Header = LanguageResManager.GetResourceValue("playlistView_id_1");
                        parentItem.Tag = "user_playlist";
                        foreach (Playlist pList in userPlaylist)
                        {
                            MenuItem item = new MenuItem();
                            item.Header = pList.Name;
                            // The playlist Id is kept in Tag and cast back to long in
                            // AddToPlaylistMenuItem_Click.
                            item.Tag = pList.Id;
                            //绑定点击事件
                            parentItem.Click += AddToPlaylistMenuItem_Click;
                            parentItem.Items.Add(item);
                        }
                        contextMenu.Items.Insert(index, parentItem);

                        //添加分割线 ， 菜单样式
                        index = contextMenu.Items.Count - 1;
                        Separator separator = new Separator();
                        separator.Tag = "separator_playlist";
                        // TryFindResource returns null when no "menuSeparator" resource is found,
                        // and the separator then keeps its default style.
                        object menuSeparator = base.TryFindResource("menuSeparator");
                        if (menuSeparator != null)
                        {
                            separator.Style = (Style)menuSeparator;
                        }
                       contextMenu.Items.Insert(index, separator);
                    }
                }
            }
        }

        /// <summary>
        /// 查找Playlist父级菜单所在的记录
        /// </summary>
        /// <param name="contextMenu"></param>
        /// <returns></returns>
        private int QueryPlaylistAt(ContextMenu contextMenu)
        {
            // Returns the position of the first MenuItem tagged "user_playlist", or 0 when the
            // menu is empty or has no such item.
            int index = 0;
            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                for (int i = 0; i < contextMenu.Items.Count; i++)
                {
                    if(contextMenu.Items[i] is MenuItem)
                    {
                        MenuItem menuItem = contextMenu.Items[i] as MenuItem;
                        if(menuItem.Tag != null && menuItem.Tag.ToString() == "user_playlist")
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// 点击MenuItem Item的事件
        /// </summary>
        private void AddToPlaylistMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on the child items bubble up to the handler on the parent submenu, so
            // OriginalSource identifies the clicked playlist item; marking the event handled stops
            // it from bubbling further.
            if (e.OriginalSource != null && e.OriginalSource is MenuItem)
            {
                MenuItem menuItem = e.OriginalSource as MenuItem;
                long playlistId = (long)menuItem.Tag;

                MediaViewModel mediaVM = this.DataContext as MediaViewModel;
                if (mediaVM != null)
                {
                    mediaVM.AddTracksToPlaylist(playlistId);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        ///  添加删除快捷键方法
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete runs the delete command only when the view model reports a selected item;
            // OemPlus, the main keyboard's plus key, runs the add command with no selection
            // needed.
            if (e.Key == Key.Delete)
            {
                MediaViewModel mediaVM = this.DataContext as MediaViewModel;
                if (mediaVM != null && mediaVM.ExistSelectedItem())
                {
                    mediaVM.DelCommandMethod();
                }
            }
            //Add +
            else if (e.Key == Key.OemPlus)
            {
                MediaViewModel mediaVM = this.DataContext as MediaViewModel;
                if (mediaVM != null)
                {
                    mediaVM.AddCommandMethod();
                }
            }
        }

        private void tileRadio_Click(object sender, RoutedEventArgs e)
        {

        }
   }
}
