/*
 * Code-behind for the playlist view that forwards WPF events (playlist and track selection,
 * context menus, keys, file drops, resizing, scrolling) to the PlaylistViewModel taken from
 * DataContext. Track selection is mirrored into each TrackModel.IsSelected and summarised on the
 * header select-all checkbox; the isAllCheck flag keeps the selection handler out of the way while
 * SelectAll_Click sets every track. Each time the track context menu opens, its add-to-playlist
 * submenu is rebuilt from the user playlists. In tile view, artwork is loaded on a background
 * thread for the items the virtualizing panel has realized. On load, the control passes itself and
 * its leaf button to the view model.
 */
using CalrivioPodLib.Parsers.iTunesDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using TransferUI.Controls;
using TransferUI.DataAccess;
using TransferUI.Utilities;
using TransferUI.VirutalPanel;
using TransferUI.ViewModel.ControlViewModel;
using DragDrop = System.Windows.DragDrop;
using System.IO;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// PlaylistControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlaylistControl : UserControl
    {
        public PlaylistControl()
        {
            InitializeComponent();
            // Applied after InitializeComponent because playlistDataList only exists once the XAML
            // has been loaded.
            GetTrackListStyle();
        }
        
        /// <summary>
        /// Get track list Item style.
        /// </summary>
        private void GetTrackListStyle()
        {
            // When the resource is missing, ItemContainerStyle becomes null and the ListView falls
            // back to its default container style.
            this.playlistDataList.ItemContainerStyle = this.TryFindResource("listItemStyle") != null
                                                ? (this.TryFindResource("listItemStyle") as Style) : null;
        }
        
        /// <summary>
        /// Set ListView Show Style.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridViewBtn_Click(object sender, RoutedEventArgs e)
        {
            this.playlistDataList.View = (ViewBase)this.TryFindResource("GridDataView");
            // The list item style is applied again because imageViewBtn_Click replaces it with the
            // tile style.
            GetTrackListStyle();
        }

        private void imageViewBtn_Click(object sender, RoutedEventArgs e)
        {
            // The tile container style replaces listItemStyle; GridViewBtn_Click restores it when
            // switching back.
            this.playlistDataList.ItemContainerStyle = this.TryFindResource("TileViewItem") != null
                                                       ? (this.TryFindResource("TileViewItem") as Style) : null;
            this.playlistDataList.View = (ViewBase)this.TryFindResource("ImageView");
        }

        private void collectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var playlistVM = this.DataContext as PlaylistViewModel;
            if (playlistVM != null)
            {
                // Only a PlaylistCollection switches the playlist; a cleared selection or any
                // other item type leaves the current playlist shown.
                var playlist = this.collectionList.SelectedItem;
                if (playlist != null && playlist is PlaylistCollection)
                {
                    var playlistCollection = playlist as PlaylistCollection;
                    playlistVM.SwitchPlaylist(playlistCollection);
                }
            }
        }

        private void playlistDataList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // isAllCheck is true while SelectAll_Click writes IsSelected on every track, so
            // selection events raised during that loop are ignored here.
            if (isAllCheck)
            {
                return;
            }
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    // ListView selection is copied into IsSelected, which playlistMenu_Opened
                    // later uses to find the selected tracks.
                    var model = item as TrackModel;
                    model.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    var model = item as TrackModel;
                    model.IsSelected = false;
                }
            }

            var playlistVM = this.DataContext as PlaylistViewModel;
            // _checkbox is set only after CheckAll_Loaded has run, so the header checkbox is not
            // touched before that.
            if (playlistVM != null && _checkbox != null)
            {
                if (playlistVM.PlaylistTracks.Count > 0)
                {
                    // The box is checked only if no track is unselected: with 3 tracks all
                    // selected, Find returns null and the box is checked; one unselected track
                    // unchecks it, and an empty playlist also unchecks it.
                    var result = playlistVM.PlaylistTracks.ToList().Find(p => !p.IsSelected);
                    if (result == null)
                    {
                        _checkbox.IsChecked = true;
                    }
                    else
                    {
                        _checkbox.IsChecked = false;
                    }
                }
                else
                {
                    _checkbox.IsChecked = false;
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var playlistVM = this.DataContext as PlaylistViewModel;
            if (playlistVM != null)
            {
                // Clicking the grid closes the leaf menu and resets _isMenuArrowChecked, so the
                // next leafRadioBtn click is handled as a fresh open.
                playlistVM.LeafContentMenuItemSwitchMethod("false");
                this.leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton leafBtn = sender as RadioButton;
            PlaylistViewModel playlistVM = this.DataContext as PlaylistViewModel;
            playlistVM.BackToDeviceManageViewMethod();
            // Unchecked so the radio button does not stay selected after navigating back to device
            // management.
            leafBtn.IsChecked = false;
        }

        private void ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            PlaylistViewModel playlistVM = this.DataContext as PlaylistViewModel;

            if (playlistVM != null)
            {
                int menuTag = -1;
                // Tag 0 adds tracks, 1 deletes and 2 exports the selection to the PC; delete and
                // export run only when CanExecuteCommand(null) allows, and any other tag does
                // nothing.
                menuTag = Convert.ToInt32(menuItem.Tag);

                if (menuTag == 0)
                {
                    playlistVM.AddTrackCommandMethod();
                }
                else if (menuTag == 1)
                {
                    if (playlistVM.CanExecuteCommand(null))
                    {
                        playlistVM.DelCommandMethod();
                    }
                }
                else if (menuTag == 2)
                {
                    if (playlistVM.CanExecuteCommand(null))
                    {
                        playlistVM.ExportSelectedItemsToPC();
                    }
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            PlaylistViewModel playlistVM = this.DataContext as PlaylistViewModel;

            if (playlistVM != null)
            {
                // Tag "add" adds a playlist and "del" deletes one; any other tag falls through to
                // updating the playlist.
                if (menuItem.Tag.ToString() == "add")
                {
                    playlistVM.AddPlaylistCommandMethod();
                }
                else if (menuItem.Tag.ToString() == "del")
                {
                    playlistVM.DelPlaylistCommandMethod();
                }
                else
                {
                    playlistVM.UpdatePlaylistCommandMethod();
                }
            }
        }


        private void playlistMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Runs on every opening so the submenu reflects the current selection and the current
            // set of user playlists.
            var playlistVM = this.DataContext as PlaylistViewModel;
            
            var menu = sender as ContextMenu;

            if (playlistVM == null)
            {
                return;
            }
            
            var selectedList = new List<TrackModel>();
            if (playlistVM.PlaylistTracks != null)
            {
                selectedList.AddRange(playlistVM.PlaylistTracks.ToList().FindAll(p => p.IsSelected));
            }

            //remove user-defined playlist menuitem then re-add user playlists
            int playlistMenuIndex = QueryPlaylistAt(menu);

            // QueryPlaylistAt returns 0 when nothing is found, so 0 means absent. The submenu is
            // removed first, and the separator then shifts into the same index, which is why
            // RemoveAt is called twice with one index.
            if (playlistMenuIndex > 0 && playlistMenuIndex < menu.Items.Count)
            {
                menu.Items.RemoveAt(playlistMenuIndex);//user_playlist menuitem
                if (playlistMenuIndex < menu.Items.Count)
                {
                    menu.Items.RemoveAt(playlistMenuIndex);//menuitem separator
                }
            }

            // The submenu is added back only when at least one track is selected and at least one
            // user playlist exists.
            if (selectedList != null && selectedList.Count > 0)
            {
                PlaylistRepository repository = PlaylistRepository.CreateInstence();
                List<Playlist> userPlaylists = repository.GetUserAddPlaylist();
                if (userPlaylists != null && userPlaylists.Count > 0)
                {
                    // Both inserts go before the last item. A menu [A, B, C] becomes [A, B,
                    // submenu, C] and then [A, B, submenu, separator, C], which is the layout the
                    // removal above expects.
                    int index = menu.Items.Count - 1;

                    MenuItem itTop = new MenuItem();
                    itTop.Header = LanguageResManager.GetResourceValue("playlistView_id_1");
                    itTop.Tag = "user_playlist";
                    // The handler sits on the parent item; clicks on child items bubble up to it,
                    // so AddToPlaylistMenuClick reads the clicked child from e.OriginalSource.
                    itTop.Click += new RoutedEventHandler(AddToPlaylistMenuClick);
                    
                    foreach (var p in userPlaylists)
                    {
                        MenuItem menuItem = new MenuItem();
                        menuItem.Header = p.Name;
                        // AddToPlaylistMenuClick unboxes this Tag as a long to get the playlist
                        // id.
                        menuItem.Tag = p.Id;
                        itTop.Items.Add(menuItem);
                    }
                    menu.Items.Insert(index, itTop);

                    index = menu.Items.Count - 1;
                    Separator separator = new Separator();
                    separator.Tag = "separator_playlist";
                    var seperatorStyle = this.TryFindResource("menuSeparator");
                    if (seperatorStyle != null)
                    {
                        separator.Style = seperatorStyle as Style;
                    }
                    menu.Items.Insert(index, separator);
                }
            }
        }

        /// <summary>
        /// Query menu index that playlist menuitem placed
        /// </summary>
        /// <param name="contextMenu"></param>
        /// <returns></returns>
        private int QueryPlaylistAt(ContextMenu contextMenu)
        {
            // Returns the index of the first MenuItem tagged "user_playlist", or 0 when there is
            // none or the menu is empty.
            int  res = 0;

            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                for (int i = 0; i < contextMenu.Items.Count; i++)
                {
                    if (contextMenu.Items[i] is MenuItem)
                    {
                        MenuItem  item = contextMenu.Items[i] as MenuItem;
                        if (item.Tag != null && item.Tag.ToString() == "user_playlist")
                        {
                            res = i;
                            break;
                        }
                    }
                }
            }
            return res;
        }

        private void AddToPlaylistMenuClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null &&  e.OriginalSource is MenuItem)
            {
                MenuItem menu = e.OriginalSource as MenuItem;
                // The child item's Tag holds the playlist id that playlistMenu_Opened stored from
                // the user playlist.
                long playlistId = (long)menu.Tag;
                
                PlaylistViewModel playlistVM = this.DataContext as PlaylistViewModel;
                if (playlistVM != null)
                {
                    playlistVM.AddTrackToPlaylistCommondMethod(playlistId);
                }
            }
        }

        /// <summary>
        /// Change the width or height of listview when it changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var size = e.NewSize;
            double sizeWidth = size.Width;
            // Example: a new size of 800x600 with collectionList 200 wide gives both track lists
            // 600 wide and 560 high, and collectionList 538 high.
            double sizeHeight = e.NewSize.Height - 40;

            this.playlistDataList.Width = sizeWidth - this.collectionList.ActualWidth;
            this.MediaTileViewListView.Width = sizeWidth - this.collectionList.ActualWidth;
            this.collectionList.Height = sizeHeight - 22;
            this.playlistDataList.Height = sizeHeight;
            this.MediaTileViewListView.Height = sizeHeight;
        }

        /// <summary>
        /// When scroll bar changed,change artwork image of items by virtualize.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        List<TrackModel> tempTrackModelList = new List<TrackModel>();

        /// <summary>
        /// tempTrackModelList holds the tracks whose artwork was requested on the previous scroll.
        /// It is also the lock object, so overlapping scroll threads run one at a time.
        /// </summary>
        public void MediaTileViewListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (MediaTileViewListView.Items.Count == 0)
            {
                return;
            }

            PlaylistViewModel playlistVM = null;
            VirtualWrapPanel panel = null;
            
            // DataContext and the visual tree are read through the dispatcher, which runs the
            // action on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                playlistVM = this.DataContext as PlaylistViewModel;
                panel = UITools.FindVisualChild<VirtualWrapPanel>(this.MediaTileViewListView);
            }));
            if (panel != null)
            {
                // Each scroll event starts its own thread. The lock keeps one pass from clearing
                // or refilling tempTrackModelList while another is using it.
                var thread = new System.Threading.Thread(delegate()
                {
                    lock (this.tempTrackModelList)
                    {
                    List<TrackModel> panelTrackVM = new List<TrackModel>();
                    // The panel's children are the realized item containers, so this collects the
                    // tracks currently laid out in the tile view.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                   {
                       for (int i = 0; i < panel.Children.Count; i++)
                       {
                           ListViewItem listViewItem = panel.Children[i] as ListViewItem;
                           var viewModel = listViewItem.DataContext as TrackModel;
                           panelTrackVM.Add(viewModel);
                       }
                   }));
                    for (int i = 0; i < this.tempTrackModelList.Count; i++)
                    {
                        // Entries from index 1 onward that are no longer among the realized items
                        // get the default artwork. Entry 0 is not checked.
                        if (i > 0)
                        {
                            var result = panelTrackVM.Find(p => p.TrackItem.DBId == this.tempTrackModelList[i].TrackItem.DBId);
                            if (result == null)
                            {
                                this.tempTrackModelList[i].ArtworkImg = playlistVM.DefaultArtworkImage;
                            }
                        }
                    }
                    int start = 0;
                    int length = 0;
                    if (panelTrackVM != null && panelTrackVM.Count > 0)
                    {
                        // The visible range is located by the first realized track's index in
                        // PlaylistTracks. Example: 20 realized items starting at track 40 give the
                        // range 40 to 59.
                        start = playlistVM.PlaylistTracks.IndexOf(panelTrackVM[0]);
                        length = panelTrackVM.Count;
                    }
                    this.tempTrackModelList.Clear();
                    // If the range runs past the end, it is cut off: start 90 and length 20 in a
                    // 100-track list copies only tracks 90 to 99.
                    if (length + start <= playlistVM.PlaylistTracks.Count)
                    {
                        for (int i = start; i < length + start; i++)
                        {
                            this.tempTrackModelList.Add(playlistVM.PlaylistTracks[i]);
                        }
                    }
                    else
                    {
                        for (int i = start; i < playlistVM.PlaylistTracks.Count; i++)
                        {
                            this.tempTrackModelList.Add(playlistVM.PlaylistTracks[i]);
                        }
                    }

                    for (int i = 0; i < this.tempTrackModelList.Count; i++)
                    {
                        // Artwork is requested only for the tracks just recorded, still on this
                        // background thread.
                        playlistVM.GetMediaItemArtWork(this.tempTrackModelList[i]);
                    }
                    }
                });
                thread.Start();
            }
        }

        /// <summary>
        /// select all
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            var selectAllBox = sender as CheckBox;
            // Suppresses playlistDataList_SelectionChanged while each track's IsSelected is set to
            // the checkbox's new value.
            isAllCheck = true;
            PlaylistViewModel playlistVM = this.DataContext as PlaylistViewModel;
            if (playlistVM != null)
            {
                for (int i = 0; i < playlistVM.PlaylistTracks.Count; i++)
                {
                    playlistVM.PlaylistTracks[i].IsSelected = selectAllBox.IsChecked.Value;
                }
                isAllCheck = false;
            }
        }

        /// <summary>
        /// Remembers whether the leaf menu was open before the current click, because a RadioButton
        /// cannot uncheck itself when clicked.
        /// </summary>
        bool _isMenuArrowChecked = false;
        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isBtnChecked = (bool)leafRadioBtn.IsChecked;
            // Example: the first click checks the button while the stored value is false, so the
            // stored value becomes true. A second click leaves it checked, which matches the
            // stored value, so the button is unchecked and the state reset.
            if (isBtnChecked == _isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !isBtnChecked;
                _isMenuArrowChecked = false;
            }
            else
            {
                _isMenuArrowChecked = isBtnChecked;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var playlistVM = this.DataContext as PlaylistViewModel;
            if (playlistVM != null)
            {
                // Hands the view model references to this control and to the leaf button, so it
                // can work with them directly.
                playlistVM.playlistControl = this;
                playlistVM.switchButton = this.leafRadioBtn;
                playlistVM.CheckOpenDamageTips();
            }
        }

        CheckBox _checkbox;
        private void CheckAll_Loaded(object sender, RoutedEventArgs e)
        {
            // Captures the header select-all checkbox when it loads, for use by
            // playlistDataList_SelectionChanged.
            _checkbox = sender as CheckBox;
        }

        /// <summary>
        /// True only while SelectAll_Click is updating every track.
        /// </summary>
        bool isAllCheck = false;
        private void PlistView_fileDroped(object sender, DragEventArgs e)
        {
            var playlistVM = this.DataContext as PlaylistViewModel;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filepaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (playlistVM != null && filepaths != null)
                {
                    // A single file dropped from the temp directory whose name starts with
                    // "__DragNDrop__Temp__" is ignored. GetDirectoryName strips the temp path's
                    // trailing separator, so the two directory strings can match.
                    if (filepaths.Length == 0x01) //可能拖拽的是临时提取出来的图片文件
                    {
                        string tempPath = System.IO.Path.GetTempPath();
                        if (System.IO.Path.GetDirectoryName(filepaths[0]) == System.IO.Path.GetDirectoryName(tempPath))
                        {
                            string fileName = System.IO.Path.GetFileName(filepaths[0]);
                            if (fileName.StartsWith("__DragNDrop__Temp__"))
                            {
                                //此文件是播放器临时生成的图片文件，无需导入
                                return;
                            }
                        }
                    }

                    // IsDropImport and DropFilePathes are set before the add, so
                    // AddTrackCommandMethod can pick up the dropped, filter-checked files.
                    playlistVM.IsDropImport = true;
                    var playlistFilter = playlistVM.GetPlaylistFilter();
                    playlistVM.DropFilePathes = ToolsHelperView.FilterLegalImportFiles(filepaths, playlistFilter);

                    var thread = new System.Threading.Thread(delegate()
                    {
                        // The worker queues the add back onto the UI thread. Because that thread
                        // is still running this handler, the import starts only after the drop
                        // handler has returned.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                       {
                           playlistVM.AddTrackCommandMethod();
                       }));
                    });
                    thread.Start();
                }
            }
        }

        private void menuToPlaylist_Click(object sender, RoutedEventArgs e)
        {
            var playlistVM = this.DataContext as PlaylistViewModel;
            if (playlistVM != null)
            {
                playlistVM.ToDevicePlaylistMethod();
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            PlaylistViewModel playlistVM = this.DataContext as PlaylistViewModel;
            if (playlistVM != null)
            {
                // Delete runs DelCommand only when CanExecuteCommand(null) allows it; the OemPlus
                // key runs AddTrackCommand unconditionally.
                if (e.Key == Key.Delete)
                {
                    if (playlistVM.CanExecuteCommand(null))
                    {
                        playlistVM.DelCommand.Execute(null);
                    }
                }
                else if (e.Key == Key.OemPlus)
                {
                    playlistVM.AddTrackCommand.Execute(null);
                }
            }
        }

    }
}
