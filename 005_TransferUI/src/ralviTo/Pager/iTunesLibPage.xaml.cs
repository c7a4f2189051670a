/*
 * Shows the library's playlists in a side list and the tracks of the chosen playlist in a grid,
 * with a totals label below. Page_Loaded binds the library from the CommoniTunes singleton on the
 * first load and rebinds it on later loads. Choosing a playlist filters the shared TrackList into
 * the grid and tells the host MainWindow through iTunesPlayListReset. The Refresh button reloads
 * the library and shows a message that a one-shot timer closes. Selected tracks can be dragged
 * out, or copied to a device through context menus rebuilt from CIPodManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Windows.Threading;
using Microsoft.Windows.Controls;
using ralviTo.Classes.ProgressMessage;
using ralviTo.Classes.DataGridComparer;
using ComboBox = System.Windows.Controls.ComboBox;
using Clipboard = System.Windows.Clipboard;
using Point = System.Windows.Point;
using System.Collections;
using iTunesAnalyze;
using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using ralviTo.Classes.KeyAndMouseHook;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using ralviTo.Dialog;
using MessageBox = System.Windows.MessageBox;
using ralviTo.Classes.ResManager;
using ralviTo.Classes;
using System.Data;
using ToolsHelper.SysLog;
using DragDropLib;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;

namespace ralviTo.Pager
{
    /// <summary>
    /// Interaction logic for iTunesLibPage.xaml
    /// </summary>
    public partial class iTunesLibPage : System.Windows.Controls.Page
    {
        #region variable
        /// <summary>
        /// Press point in window coordinates, recorded on mouse down and compared on mouse move to
        /// decide when a drag starts.
        /// </summary>
        private Point startPoint;
        private Point mousePos;
        /// <summary>
        /// Every track in the library; FilteriTunesLib narrows it to one playlist for the grid
        /// without changing it.
        /// </summary>
        private List<Track> TrackList;
        /// <summary>
        /// False until the first Page_Loaded has bound the library; later loads rebind instead.
        /// </summary>
        private bool isLoadPage;
        public Library library;
        /// <summary>
        /// Set by the Refresh button and consumed and cleared by InitiTunedsLib, which then resets
        /// the host's playlist tree.
        /// </summary>
        public bool isRefresh = false;
        private int selectrows;
        /// <summary>
        /// Id of the playlist to show; an empty or unknown id makes BindingPlayList fall back to
        /// the playlist with Distinguishedkind 4.
        /// </summary>
        public string PlaylistPersistentId = "";
        /// <summary>
        /// Compared with ItlMediaType.iTunesU.ToString() to decide whether the grid shows only that
        /// media type.
        /// </summary>
        private string iTunesItemName = "";
        /// <summary>
        /// Owner for the dialogs this page opens; stays null unless the page's Tag holds a Window.
        /// </summary>
        private System.Windows.Window ParentWindow = null;
        /// <summary>
        /// Non-modal refresh notice, shown by ThreadFunc and closed by RefreshDate.
        /// </summary>
        private MessageFrm msg = null;
        private System.Threading.Timer timerGetAlarms;
        /// <summary>
        /// Shared device manager that supplies the connected devices for the menus and the copy
        /// target.
        /// </summary>
        private CIPodManager maneger = CIPodManager.getInstence();
        private HocyHook hook = new HocyHook();//key messages filter
        #endregion

        public iTunesLibPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both fields are assigned before InitializeComponent, so they are already set when the
        /// page's events run.
        /// </summary>
        public iTunesLibPage(string playlistPersistentId, string itemname)
        {
            PlaylistPersistentId = playlistPersistentId;
            iTunesItemName = itemname;
            this.InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first so that ParentWindow is set before any dialog can be opened.
            AsWindow();
            //if new user first loading or refresh
            if (!isLoadPage)
            {
                // Reuses a library the singleton already holds; only when none exists is a fresh
                // analysis requested with true.
                if (CommoniTunes.getInstence(false).Library != null)
                {
                    InitiTunedsLib(false);
                }
                else
                {
                    InitiTunedsLib(true);
                }
                isLoadPage = true;
            }
            else
            {
                if (library != null)
                {
                    // Clearing the selection first means the SelectedIndex set in BindingPlayList
                    // is always a change, so SelectionChanged fires and the grid is refiltered.
                    // The handler ignores the null item raised by UnselectAll.
                    PlayList.UnselectAll();
                    BindingTrack(library);
                    BindingPlayList(library);
                }
            }
            //Create iPod List Context
            System.Collections.Generic.List<CIPodEntity> indetifyList = maneger.GetIPodEntities();
            if (indetifyList != null && indetifyList.Count > 0)
            {
                // Type 1 puts the devices under a single "Copy to device" entry in the grid's
                // right-click menu.
                AppendContextMenuItem(indetifyList, 1);
            }

        }
        //Parent Window be used where open the msg frame
        private void AsWindow()
        {
            // The host passes its window through Tag; any other Tag value leaves ParentWindow
            // null.
            if (this.Tag != null&&(this.Tag is System.Windows.Window))
            {               
                ParentWindow = this.Tag as  System.Windows.Window;
            }
        }

        /// <summary>
        /// Inital iTunes Lib and display in window
        /// </summary>
        /// <param name="IsReload">re_analyze file</param>
        public void InitiTunedsLib(bool IsReload)
        {
           // The cast gives null when Tag is not a MainWindow. The isRefresh branch below needs it
           // non-null.
           MainWindow winFrm = this.Tag as MainWindow;
            // With IsReload false and no MainWindow in Tag, neither branch runs and library keeps
            // whatever value it already had.
            if (IsReload)
            {
                library = CommoniTunes.getInstence(IsReload).Library;
            }else if (winFrm != null)
            {
                library = CommoniTunes.getInstence(false).Library;
            }
            if (library != null)
            {
                // Playlists are bound before tracks, so PlaylistPersistentId may already have been
                // replaced by the fallback when BindingTrack looks it up.
                BindingPlayList(library);
                BindingTrack(library);
            }
            if (isRefresh)
            {
                // This is called on the UI thread, so Invoke runs the reset at once, before
                // isRefresh is cleared.
                this.Dispatcher.Invoke((System.Action)(() =>
                {
                    winFrm.iTunesPlayListReset(true, null);
                }), new object[0]);

                isRefresh = false;
            }
        }

        private void BindingTrack(Library Lib)
        {
            // The full track list is stored even when no playlist matches the current id. In that
            // case the grid keeps its previous contents.
            TrackList = Lib.Tracks;
            IEnumerable<Playlist> TrackQuery = from p in library.Playlists
                                               where p.Playlistpersistentid == PlaylistPersistentId
                                               select p;
            if (TrackQuery != null && TrackQuery.Count() > 0)
            {
                Playlist playlist = TrackQuery.First();
                FilteriTunesLib(playlist);
            }
        }

        private void BindingPlayList(Library Lib)
        {
            // Playlists whose Distinguishedkind is in this set are left out of the side list. All
            // other kinds are shown in library order.
            List<Playlist> ListQuery = Lib.Playlists.FindAll(p => (p.Distinguishedkind != 4 && p.Distinguishedkind != 2
                && p.Distinguishedkind != 3 && p.Distinguishedkind != 5 && p.Distinguishedkind != 6 && p.Distinguishedkind != 10 && p.Distinguishedkind != 31
                && p.Distinguishedkind != 18));
            if (ListQuery != null && ListQuery.Count>0)
            {
                PlayList.ItemsSource = ListQuery;
                // The id is looked up in all playlists, not only the listed ones. An id that
                // belongs to a hidden kind counts as found, but nothing gets selected.
                bool hasSelected = Lib.Playlists.Where(p => p.Playlistpersistentid == PlaylistPersistentId).Count() > 0;
                if (!hasSelected)
                {
                    // Needs a playlist with Distinguishedkind 4 to exist. Its id becomes the
                    // current one, and the host is told to select it.
                    PlaylistPersistentId = Lib.Playlists.Find(p=>p.Distinguishedkind==4).Playlistpersistentid;
                    this.Dispatcher.Invoke((System.Action)(() =>
                    {
                        MainWindow winFrm = this.Tag as MainWindow;
                        winFrm.iTunesPlayListReset(true, PlaylistPersistentId);
                    }), new object[0]);
                }
                else
                {
                    List<Playlist> playlist = (List<Playlist>)PlayList.ItemsSource;
                    // The loop does not stop at the first match, so with duplicate ids the last
                    // one found is selected. Setting SelectedIndex raises
                    // PlayList_SelectionChanged, which does the track filtering.
                    for (int i = 0; i < playlist.Count; i++)
                    {
                        if (playlist[i].Playlistpersistentid == this.PlaylistPersistentId)
                        {
                            PlayList.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            // The flag makes InitiTunedsLib reset the host's playlist tree once the reload is
            // done.
            this.isRefresh = true;
            ReloadMediaInfo();
        }

        private void ReloadMediaInfo()
        {
            FuncDicHanlder ftd = ThreadFunc;
            AsyncCallback callback = OnComplete;
            // BeginInvoke runs ThreadFunc on a thread-pool thread, and OnComplete is called on
            // that thread when it returns.
            ftd.BeginInvoke(callback, null);
        }
        //Threading
        private int ThreadFunc()
        {
            // All the work is sent back to the UI thread, and the pool thread waits for it. The
            // notice is shown only after InitiTunedsLib(true) has finished.
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                this.InitiTunedsLib(true);               
                msg = new MessageFrm(ResourceHelper.getInstence().GetMessage("IREF002"), false);
                msg.SetWindowOwner(ParentWindow);
                msg.Show();
            }),new object[0]);
            return 0;
        }

        private void OnComplete(IAsyncResult Result)
        {
            // The AsyncResult cast gives back the delegate that was started, so EndInvoke can
            // finish the call and pass on any exception from ThreadFunc.
            System.Runtime.Remoting.Messaging.AsyncResult ar = (System.Runtime.Remoting.Messaging.AsyncResult)Result;
            FuncDicHanlder fd = (FuncDicHanlder)ar.AsyncDelegate;
            fd.EndInvoke(Result);
            OnRefreshCompleteSuccessEvent();
        }

        private void OnRefreshCompleteSuccessEvent()
        {
            if (msg != null)
            {
                // The first tick is due after 1000 ms. RefreshDate disposes the timer on that
                // tick, so the 5000 ms period never repeats and the notice closes about one second
                // after it appears.
                timerGetAlarms = new System.Threading.Timer(new TimerCallback(RefreshDate), null, 1000, 5000);
            }
        }

        private void RefreshDate(object state)
        {
            // Runs on a timer thread. Closing the window must go through the Dispatcher.
            timerGetAlarms.Dispose();
            timerGetAlarms = null;
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                msg.Close();
            }), new object[0]);
        }
        
        private void PlayList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, for example by UnselectAll, and
            // then nothing happens.
            object selectItem = PlayList.SelectedItem;//first to get it only.
            if (selectItem != null)
            {
                PlaylistPersistentId = ((Playlist)selectItem).Playlistpersistentid;
                //按分类更新页面显示数据
                FilteriTunesLib((Playlist)selectItem);
                // This cast requires the page's Tag to be a MainWindow.
                MainWindow winFrm = ((MainWindow)this.Tag);
                winFrm.iTunesPlayListReset(false, null);
            }
        }

        private void FilteriTunesLib(Playlist playlist)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                if (TrackList != null && TrackList.Count > 0)
                {
                    // Playlist items are track ids. Each branch pairs every track with every id
                    // and keeps the tracks whose Trackid matches and whose Kind is not empty.
                    List<Int32> ids = playlist.Items;
                    List<Track> PlayListTrackList = null;
                    if (iTunesItemName == ItlMediaType.iTunesU.ToString())
                    {
                        // In the iTunesU page, only tracks of that media type are kept.
                        PlayListTrackList = TrackList.SelectMany(t => ids, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType == ItlMediaType.iTunesU).Select(a => a.t).Distinct().ToList();
                    }
                    else if (5 == playlist.Distinguishedkind)
                    {
                        // For a playlist with Distinguishedkind 5, the same match excludes that
                        // media type.
                        PlayListTrackList = TrackList.SelectMany(t => ids, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType != ItlMediaType.iTunesU).Select(a => a.t).Distinct().ToList();
                    }
                    else
                    {
                        // Distinct removes repeats, and the order follows TrackList, not the
                        // playlist. Tracks with ids 1, 2, 3 and items [3, 1, 3] give matches 1, 3,
                        // 3, which become [track 1, track 3].
                        PlayListTrackList = TrackList.SelectMany(t => ids, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind)).Select(a => a.t).Distinct().ToList();
                    }

                    // Totals are computed from the same list the grid then shows.
                    CalculateTotalSize(PlayListTrackList);
                    DgiTunesTrack.ItemsSource = PlayListTrackList;
                }
            }), new object[0]);
        }

        private void Page_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The middle area takes what is left after the top menu and the bottom tips. For
            // example, 600 - 40 - 28 = 532.
            double height = e.NewSize.Height - TopWpMenu.ActualHeight - SpBtmTips.ActualHeight;           
            CentPage.Height = height;
            DgiTunesTrack.Height = height;
            PlayList.Height = height;
            // The row count passed on is the height divided by 22, rounded by Convert. 532 / 22 =
            // 24.18 gives 24.
            StatisticsTool.CreateDataGridCanvas(DgPanel, DgiTunesTrack, Convert.ToInt32(height / 22));
        }

        private void CalculateTotalSize(IEnumerable<Track> TrackList)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {                
                // Called from inside FilteriTunesLib's dispatcher call, so it runs at once on the
                // UI thread.
                lblClew.Content = StatisticsTool.StatisticsiTunesTrackInfo(TrackList);
            }), new object[0]);
        }

        private void DgiTunesTrack_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        private void DgiTunesTrack_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            object source = e.OriginalSource;
            // Presses on a Thumb, such as a column resize grip or scrollbar, never start a file
            // drag.
            if (!(source is System.Windows.Controls.Primitives.Thumb))
            {
                Point mousePos = e.GetPosition(null);
                Vector diffrence = startPoint - mousePos;
                // Both the horizontal and the vertical movement must pass the system drag
                // distances, so a move along one axis alone does not start a drag.
                if (e.LeftButton == MouseButtonState.Pressed &&
                    Math.Abs(diffrence.X) > SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(diffrence.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    List<TrackImportEntity> timportList = null;
                    IList tl = DgiTunesTrack.SelectedItems;
                    if(tl!=null&&tl.Count>0)
                    {
                        // The temporary file is what gets offered as the FileDrop payload. The
                        // drag goes ahead only if the file exists after the create attempt.
                        var path=System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Drag.dat");
                        try { 
                        File.Create(path).Dispose();
                        }catch(System.Exception eu)
                        {
                        }
                        if (File.Exists(path))
                        {
                            // Each selected track becomes an import entity that carries its path,
                            // its video flag and its media type as an int.
                            timportList = (from Track t in tl
                                                   select new TrackImportEntity() { FilePath = t.Location, IsVideo = t.IsVideo, MediaTypeInt = (int)t.MediaType, IsContainMediaType = true }).ToList();
                            var dataObj = new System.Windows.DataObject(System.Windows.DataFormats.FileDrop, path);
                            // The import list is stored under the typeof(List) format, so a drop
                            // target in this program must read that same key to get it.
                            dataObj.SetData(typeof(List), timportList);
                            // DoDragDrop blocks until the drop ends and allows only a copy.
                            System.Windows.DragDrop.DoDragDrop(DgiTunesTrack, dataObj, System.Windows.DragDropEffects.Copy);
                        }
                    }
                }
            }
        }

        private void DgiTunesTrack_Sorting(object sender, Microsoft.Windows.Controls.DataGridSortingEventArgs e)
        {
            // Only these three columns get the custom comparer. Any other column keeps the
            // DataGrid's default sorting, because e.Handled stays false.
            if (e.Column.SortMemberPath == "Time" || e.Column.SortMemberPath == "Size" || e.Column.SortMemberPath == "Title")
            {
                // The comparer's sort type is 0 for Time, 1 for Size and 2 for Title.
                int sortType = 0;
                if (e.Column.SortMemberPath == "Size")
                {
                    sortType = 1;
                }else if (e.Column.SortMemberPath == "Title")
                {
                    sortType = 2;
                }
                DataGridColumn dgc = e.Column;
                // Marking the event handled stops the default sort. The new direction has to be
                // set on the column here, so the header shows it.
                e.Handled = true;
                // Ascending comes first and from either other state; a second click on an
                // ascending column makes it descending.
                System.ComponentModel.ListSortDirection direction = (dgc.SortDirection != System.ComponentModel.ListSortDirection.Ascending) ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending;
                dgc.SortDirection = direction;

                // The cast needs the default view of the grid's List to be a ListCollectionView.
                // An empty view is not sorted.
                ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(DgiTunesTrack.ItemsSource);
                if (lcv != null && lcv.Count > 0)
                {
                    iTunesDateComparer myComparer = new iTunesDateComparer(direction,sortType);
                    lcv.CustomSort = myComparer;
                }
            }
        }

        private void BorderToDevice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Create iPod List Context
            System.Collections.Generic.List<CIPodEntity> indetifyList = maneger.GetIPodEntities();
            if (indetifyList != null && indetifyList.Count > 0)
            {
                // Type 0 lists the devices directly in the button's menu. The menu is rebuilt just
                // before being opened, so it shows the current devices.
                AppendContextMenuItem(indetifyList, 0);
                // Opened by code under the button, because a left click does not open a
                // ContextMenu by itself.
                BorderToDevice.ContextMenu.PlacementTarget = BorderToDevice;
                BorderToDevice.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                BorderToDevice.ContextMenu.IsOpen = true;
            }
        }

        private void MenuToDevice_Opened(object sender, RoutedEventArgs e)
        {
            //Create iPod List Context
            System.Collections.Generic.List<CIPodEntity> indetifyList = maneger.GetIPodEntities();
            if (indetifyList != null && indetifyList.Count > 0)
            {
                // Builds a new menu with the current devices for the next opening. When no device
                // is found, the open menu's entries are cleared.
                AppendContextMenuItem(indetifyList, 0);
            }
            else
            {
                BorderToDevice.ContextMenu.Items.Clear();
            }
        }     

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            //Create iPod List Context
            System.Collections.Generic.List<CIPodEntity> indetifyList = maneger.GetIPodEntities();
            if (indetifyList != null && indetifyList.Count > 0)
            {
                AppendContextMenuItem(indetifyList,1);
            }
            else
            {
                DgiTunesTrack.ContextMenu.Items.Clear();
            }
        }

        /// <summary>将设备添加到右键菜单中</summary>
        /// <param name="CIPodList">可用设备实体列表</param>
        /// <param name="Appendtype">添加到那个节点类型，0：一个菜单，1：子菜单</param>
        private void AppendContextMenuItem(List<CIPodEntity> CIPodList,int Appendtype)
        {
            // A new menu is built on every call and replaces the old one. An empty or null device
            // list leaves the current menu in place.
            System.Windows.Controls.ContextMenu cm = new System.Windows.Controls.ContextMenu();
            System.Windows.Controls.MenuItem mi = null;
            if (CIPodList != null && CIPodList.Count > 0)
            {
                // For type 1, a parent "Copy to device" entry is created. It is still added when
                // no device has IsUIShow set, and then it has no children.
                if (Appendtype == 1)
                {
                    mi = new System.Windows.Controls.MenuItem();
                    mi.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    mi.Header ="Copy to device";
                }
                foreach (CIPodEntity p in CIPodList)
                {
                    // Devices without IsUIShow get no entry.
                    if (p.IsUIShow)
                    {
                        if (Appendtype == 0)
                        {
                            System.Windows.Controls.MenuItem newitem = CreateMenuItem(p);
                            newitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                            cm.Items.Add(newitem);
                        }
                        else
                        {
                            System.Windows.Controls.MenuItem newitem =  CreateMenuItem(p);
                            newitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                            mi.Items.Add(newitem);
                        }
                    }
                }

                if (Appendtype == 1)
                {
                    cm.Items.Add(mi);
                    DgiTunesTrack.ContextMenu = cm;
                    // The Opened handler is attached to each new menu, so every opening asks
                    // CIPodManager for the devices again.
                    DgiTunesTrack.ContextMenu.Opened += new RoutedEventHandler(ContextMenu_Opened);
                }
                else
                {
                    BorderToDevice.ContextMenu = cm;
                    BorderToDevice.ContextMenu.Opened += new RoutedEventHandler(MenuToDevice_Opened);
                }           
            }
        }

        private System.Windows.Controls.MenuItem CreateMenuItem(CIPodEntity p)
        {
            System.Windows.Controls.MenuItem newitem = new System.Windows.Controls.MenuItem();
            newitem.Header = p.DeviceName;
            newitem.Click += new RoutedEventHandler(newitem_Click);
            // The device key in Tag is what newitem_Click reads to choose the copy target.
            newitem.Tag = p.Indetify;
            StringBuilder newImgName = new StringBuilder();
            // The icon is chosen in this order: wifi connection first, then iOS device, then the
            // pod image. A wifi-connected iOS device gets the wifi icon.
            if (p.IsWifiConnection)
            {
                newImgName.Append("../Resource/Image/DeviceImg/wifi.png");
            }
            else if (p.IsIosDevice)
            {
                newImgName.Append("../Resource/Image/DeviceImg/iphone.png");
            }
            else
            {
                newImgName.Append("../Resource/Image/DeviceImg/pod.png");
            }
            System.Windows.Controls.Image icon = new System.Windows.Controls.Image();
            icon.Width = 14;
            icon.Height = 14;
            icon.Source = new BitmapImage(new Uri(newImgName.ToString(), System.UriKind.Relative));
            newitem.Icon = icon;
            return newitem;
        }
        void newitem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = null;
            if (sender is  System.Windows.Controls.MenuItem)
            {              
                mi = (System.Windows.Controls.MenuItem)sender;
                // Tag holds the key set by CreateMenuItem. It is trimmed before the device lookup.
                string Indetify = mi.Tag.ToString().Trim();
                ShowProgress(Indetify);
            }
        }

        private void ShowProgress(string destInfinity)
        {
            // Looked up once here and used by the first two groups. The third group looks the
            // device up again.
            CIPod IPod = maneger.GetCIPodByKey(destInfinity);
            IList list = DgiTunesTrack.SelectedItems;
            if (list != null && list.Count > 0)
            {
                try
                {
                    // The selection is split by _mediaTypeInt into three groups, each copied in
                    // its own modal dialog in turn. Books and PDFBooks tracks go through
                    // BookFileImporter.
                    string[] filePaths = (from Track d in list.Cast<Track>()
                                          where d._mediaTypeInt == (int)ItlMediaType.Books || d._mediaTypeInt == (int)ItlMediaType.PDFBooks
                                          select d.Location).ToArray();
                    if (filePaths != null && filePaths.Count() > 0)
                    {
                        // A device without IsSupportIBook gets a message naming the device
                        // instead, and the other groups are still copied. If IPod is null, this
                        // line throws and the ITIP053 catch shows its message.
                        if (IPod.DeviceInfo.IsSupportIBook)
                        {
                            AbstractProgress progress = new BookFileImporter(filePaths, destInfinity, ParentWindow);
                            ProgressInfoFrm pFrm = new ProgressInfoFrm(progress);
                            pFrm.SetWindowOwner(ParentWindow);
                            pFrm.ShowDialog();
                        }
                        else
                        {
                            MessageFrm MsgFrm = new MessageFrm(string.Format(ResourceHelper.getInstence().GetMessage("ITIP019"), IPod.DeviceInfo.DeviceName, "iBook"), ResourceHelper.getInstence().GetMessage("ITIP004"), true);
                            MsgFrm.SetWindowOwner(ParentWindow);
                            MsgFrm.ShowDialog();
                        }
                    }

                    // Ringtone tracks are copied under the Category_Ringtone
                    // key. This group is skipped when no device was found.
                    List<TrackImportEntity> ringtoneImportList = (from Track d in list.Cast<Track>()
                                                                where d._mediaTypeInt == (int)ItlMediaType.Ringtone
                                                                select new TrackImportEntity() { FilePath = d.Location, IsVideo = d.IsVideo, MediaTypeInt = d._mediaTypeInt, IsContainMediaType = true }).ToList();
                    if (ringtoneImportList != null && ringtoneImportList.Count() > 0 && IPod != null)
                    {
                        ImporterPart(destInfinity, ringtoneImportList, IPod, NodeType.Nodes.Category_Ringtone.ToString());
                    }
                    //GetNewList
                    List<TrackImportEntity> timportList = (from Track d in list.Cast<Track>()
                                                           where d._mediaTypeInt != (int)ItlMediaType.Books && d._mediaTypeInt != (int)ItlMediaType.PDFBooks && d._mediaTypeInt != (int)ItlMediaType.Ringtone
                                                           select new TrackImportEntity() { FilePath = d.Location, IsVideo = d.IsVideo, MediaTypeInt = d._mediaTypeInt, IsContainMediaType = true }).ToList();
                    if (timportList != null && timportList.Count() > 0)
                    {
                        CIPod cip = maneger.GetCIPodByKey(destInfinity);
                        if (cip != null)
                        {
                            ImporterPart(destInfinity, timportList, cip, NodeType.Nodes.Category_AllMedia.ToString());
                        }
                    }
                }
                catch (NullReferenceException nre)
                {
                    MessageFrm MsgFrm = new MessageFrm(ResourceHelper.getInstence().GetMessage("ITIP053"), false);
                    MsgFrm.SetWindowOwner(ParentWindow);
                    MsgFrm.ShowDialog();
                }
                catch (System.Exception e)
                {
                    // Init is called before every write. Other errors are only logged, with no
                    // message to the user.
                    LogMessager.Init();
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                }
            }
            else
            {
                // With nothing selected, no device work is done.
                ParentWindow.NoSelectMessage();
            }
        }

        private void ImporterPart(string destInfinity, string[] files, CIPod Pod, string mediaTypeInfo)
        {
            AbstractProgress progress = null;
            List<TrackImportEntity> list = null;
            // Wraps plain paths as non-video entries with media type 0, then works like the list
            // overload.
            list = (from string f in files
                    select new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
            // Devices with IsAirSync use AirSyncFileImporter; others use FileImporter. Both get
            // the category key converted from the node name.
            if (Pod.DeviceInfo.IsAirSync)
            {
                progress = new AirSyncFileImporter(destInfinity, list, EnumConvert.GetCategoryKey(mediaTypeInfo), this.ParentWindow);
            }
            else
            {
                progress = new FileImporter(destInfinity, list, EnumConvert.GetCategoryKey(mediaTypeInfo), this.ParentWindow);
            }
            ProgressInfoFrm pFrm = new ProgressInfoFrm(progress);
            pFrm.SetWindowOwner(ParentWindow);
            // ShowDialog blocks until the copy dialog closes, so copies started one after another
            // run one at a time.
            pFrm.ShowDialog();
        }

        private void ImporterPart(string destInfinity, List<TrackImportEntity> list, CIPod Pod, string mediaTypeInfo)
        {
            AbstractProgress progress = null;
            // The entities passed in are used as they are, with their own media types.
            if (Pod.DeviceInfo.IsAirSync)
            {
                progress = new AirSyncFileImporter(destInfinity, list, EnumConvert.GetCategoryKey(mediaTypeInfo), this.ParentWindow);
            }
            else
            {
                progress = new FileImporter(destInfinity, list, EnumConvert.GetCategoryKey(mediaTypeInfo), this.ParentWindow);
            }
            ProgressInfoFrm pFrm = new ProgressInfoFrm(progress);
            pFrm.SetWindowOwner(ParentWindow);
            pFrm.ShowDialog();
        }

        private void FileExist_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && (sender is StackPanel))
            {
                StackPanel sp = sender as StackPanel;
                // Tag is bound to the row's flag. A null Tag converts to false and shows the
                // damage icon.
                bool isexist = Convert.ToBoolean(sp.Tag);
                System.Windows.Controls.Image ico = new System.Windows.Controls.Image();
                ico.Width = 10;
                ico.Height = 10;
                if (isexist == true)
                {
                    ico.Source = new BitmapImage(new Uri("../Resource/Image/intact.png", UriKind.Relative));
                }
                else
                {
                    ico.Source = new BitmapImage(new Uri("../Resource/Image/damage.png", UriKind.Relative));
                }
                // The icon is added each time the panel's Loaded event fires.
                sp.Children.Add(ico);
            }
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && (sender is StackPanel))
            {
                StackPanel sp = sender as StackPanel;
                // Tag is bound to IsVideo. Only video rows get an icon; other rows' panels stay
                // empty.
                bool isVedio = Convert.ToBoolean(sp.Tag);
                if (isVedio == true)
                {
                    System.Windows.Controls.Image ico = new System.Windows.Controls.Image();
                    ico.Width = 12;
                    ico.Height = 12;
                    ico.Source = new BitmapImage(new Uri("../Resource/listimg/list_video.png", UriKind.Relative));
                    sp.Children.Clear();
                    sp.Children.Add(ico);
                }
            }
        }

        private void DgiTunesTrack_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores only the count of selected rows. The copy and drag code read
            // DgiTunesTrack.SelectedItems directly.
            selectrows = DgiTunesTrack.SelectedItems.Count;           
        }

        #region 监听
        /// <summary>
        /// Takes no arguments and returns an int, matching ThreadFunc, so ReloadMediaInfo can run
        /// it through BeginInvoke and EndInvoke.
        /// </summary>
        private delegate int FuncDicHanlder();

        #endregion
    }
}
