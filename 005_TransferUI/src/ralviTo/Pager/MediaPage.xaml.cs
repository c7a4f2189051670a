/*
 * Shows one media category of a connected device's tracks in a grid, with genre, artist and album
 * checkbox filters, a text search, an artwork preview, and commands that import, delete, export
 * and copy tracks. The constructor looks the device up by key; the first load waits for the
 * device's music database, then FilterMediaInfo picks the tracks of the category in MediaTypeInfo
 * into NewTrackList. Every search, checkbox filter and side-list statistic reads NewTrackList, or
 * the narrowed lists SaristTrack and SalbumTrack, and only rebinds controls. Operations that
 * change the device run in modal windows owned by ParentWindow, and ReLoadBinding rebuilds the
 * lists once they finish. MediaTypeInfo must be set before the page loads, because ToString is
 * called on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Text;
using System.Windows.Media.TextFormatting;
using Microsoft.Win32;
using System.Windows.Threading;
using System.IO;
using System.Threading;

using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Parsers;
using CalrivioPodLib.Databinding;

using ralviTo.Classes;
using ralviTo.Classes.Entry;
using Nodes = ralviTo.Classes.NodeType.Nodes;
using ralviTo.Classes.ResManager;
using ralviTo.Classes.KeyAndMouseHook;
using ralviTo.Windows;
using ralviTo.Dialog;
using ralviTo.Classes.ProgressMessage;
using ralviTo.Classes.ProcedureCtrl;
using System.Windows.Interop;
using ToolsHelper.Tool;
using Win32API = ralviTo.Classes.KeyAndMouseHook.Win32API;
using DragDropLib;
using ralviTo.Classes.DataGridComparer;
using System.ComponentModel;
using Microsoft.Windows.Controls;
using CalrivioPodLib.Parsers.Artwork;

using Track = CalrivioPodLib.Parsers.iTunesDB.Track;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using DataGridColumn = Microsoft.Windows.Controls.DataGridColumn;
using DataGridSortingEventArgs = Microsoft.Windows.Controls.DataGridSortingEventArgs;

namespace ralviTo.Pager
{
    /// <summary>
    /// MediaPage.xaml 的交互逻辑
    /// </summary>
    public partial class MediaPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Relative path of the placeholder artwork; set on the first load with a device key, which
        /// also builds NotArtWorkImage from it.
        /// </summary>
        String NoImageResource = "";
        /// <summary>
        /// Last track added to the grid selection; the artwork preview is taken from it.
        /// </summary>
        Track TrackItem = null;
        /// <summary>
        /// Device this page works on, looked up from the Infinity key by the constructor that takes
        /// one; the parameterless constructor leaves it null.
        /// </summary>
        CIPod Pod = null;

        /// <summary>
        /// Tracks of the current category, replaced by each FilterMediaInfo call that finds a track
        /// table; the base list for search, the genre filter and the side-list statistics.
        /// </summary>
        List<Track> NewTrackList = null;
        List<Track> SearchTrackList = null;
        List<ImportFileModel> Ns_FileModelList = null;
        int IsLoad = 0;
        private String[] FileNames;
        private double Heigth;
        private Object Infinity = null;
        /// <summary>
        /// Header of the checked search-scope menu item, "All" or a field name; IsContains turns it
        /// into the search predicate.
        /// </summary>
        String ChbMusicSearchStr = "";
        /// <summary>
        /// Result of the last genre filter; the artist filter works within it when it is non-empty,
        /// so the filters chain genre, then artist, then album.
        /// </summary>
        List<Track> SaristTrack = new List<Track>();
        /// <summary>
        /// Result of the last genre or artist filter; the album filter narrows it when it is
        /// non-empty.
        /// </summary>
        List<Track> SalbumTrack = new List<Track>();
        private String _mediaTypeInfo;
        /// <summary>
        /// Open-file dialog filter built by FilterMediaInfo as label(patterns)|patterns; the import
        /// button does nothing while it is empty.
        /// </summary>
        private String _supportImportType;
        private String tips = "";

        /// <summary>
        /// Set after the first full load, so later Loaded events, such as when the page is shown
        /// again, rebuild lists only when ReBindListValueTool reports a need.
        /// </summary>
        bool isLoadPage = false;

        private BitmapImage NotArtWorkImage = null;
        /// <summary>
        /// Non-modal loading window opened by ShowLoadingFrm and closed by CloseLoadingFrm.
        /// </summary>
        private MessageFrm messFrm = null;
        private ResourceHelper resource = null;
        /// <summary>
        /// Owner for every dialog this page opens; AsWindow takes it from Tag, so Tag must hold the
        /// hosting window before Loaded fires.
        /// </summary>
        private Window ParentWindow = null;

        public String MediaTypeInfo
        {
            set { this._mediaTypeInfo = value; }
            get { return this._mediaTypeInfo; }
        }

        /// <summary>
        /// Builds the page without a device key; Pod and Infinity stay null, so neither device
        /// branch of Page_Loaded runs.
        /// </summary>
        public MediaPage()
        {
            InitializeComponent();
            CheckSupport();
        }

        /// <summary>
        /// Infinity is the device key; its string form selects the CIPod from the manager and is
        /// passed to every importer, exporter and copier. CheckSupport follows InitializeComponent
        /// because it resizes named elements.
        /// </summary>
        public MediaPage(Object infinity)
        {
            this.Infinity = infinity;
            InitializeComponent();
            CheckSupport();
            if (Infinity != null)
            {
                Pod = CIPodManager.getInstence().GetCIPodByKey(Infinity.ToString());
            }
        }

        /// <summary>
        /// Hides commands the installed edition does not support by giving the toolbar button zero
        /// width and the matching grid menu item zero height, rather than changing Visibility.
        /// </summary>
        private void CheckSupport()
        {
            ToolsHelper.RegisterInfo.SoftwareInfo SoftInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            if (!SoftInfo.IsSupportiTunesLib)
            {
                BorderToiTunes.Width = 0;
                ExportToiTunes.Height = 0;
            }
            if (!SoftInfo.IsSupportMultiDevice)
            {
                BorderToDevice.Width = 0;
                DeviceList.Height = 0;
            }
        }

        #region Create an instance of databinding layer,and binding datagrid
        /// <summary>
        /// On the first load with a device, shows a loading window, blocks the UI thread until the
        /// device database is ready, then builds the grid, search menu and side lists.
        /// ReCalculateReBindValue is called after each rebind and IsNeedReBindList is asked on
        /// later loads, so a later Loaded event rebuilds the lists only when that pair reports a
        /// need.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first so ParentWindow is set before any dialog below is given an owner.
            AsWindow();

            if (Infinity != null && !isLoadPage)
            {
                this.NoImageResource = "../Resource/Image/ArtWork/NoArtwork.jpg";
                this.NotArtWorkImage = new BitmapImage(new Uri(NoImageResource, UriKind.Relative));
                ShowLoadingFrm();
                // Blocks until the device's music database is ready; Pod.Tracks and Pod.Playlists
                // are read right after this.
                Pod.WaitForMusicDBReady();
                InitDateBinding(Pod);
                isLoadPage = true;
                CalrivioPodLib.CPod.ReBindListValueTool.ReCalculateReBindValue(Pod, this.MediaTypeInfo);
                // Shows a non-modal notice naming the device when its media is flagged as damaged;
                // the load carries on.
                if (Pod.iPod.MediaDamage)
                {
                    MessageFrm messa = new MessageFrm(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), Pod.DeviceInfo.DeviceName), true);
                    StatisticsTool.SetWindowOwner(messa, ParentWindow);
                    messa.Show();
                }
                CloseLoadingFrm();
            }
            else if (Infinity != null && CalrivioPodLib.CPod.ReBindListValueTool.IsNeedReBindList(Pod, MediaTypeInfo))
            {
                ShowLoadingFrm();
                InitDateBinding(Pod);
                CalrivioPodLib.CPod.ReBindListValueTool.ReCalculateReBindValue(Pod, this.MediaTypeInfo);
                CloseLoadingFrm();
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the loading message without blocking, so the caller keeps working on the UI thread
        /// while it is shown.
        /// </summary>
        private void ShowLoadingFrm()
        {
            this.messFrm = new MessageFrm(ResourceHelper.getInstence().GetMessage("IREF002"), false);
            StatisticsTool.SetWindowOwner(this.messFrm, this.ParentWindow);
            this.messFrm.Show();
        }

        private void CloseLoadingFrm()
        {
            // Waits half a second on the calling thread before the loading window is closed; on
            // the UI thread the page does not respond during that time.
            Thread.Sleep(500);
            if (this.messFrm != null)
            {
                this.messFrm.Close();
            }
        }

        /// <summary>
        /// If Tag is not a Window, ParentWindow keeps its current value.
        /// </summary>
        private void AsWindow()
        {
            if (Tag != null && Tag is Window)
            {
                ParentWindow = this.Tag as Window;
            }
        }

        /// <summary>
        /// GenreCheck、ArtistCheck、AlbumCheck传ItemSouce 的三个 List
        /// </summary>
        private void InitDateBinding(CIPod Pod)
        {
            // All three steps run through Dispatcher.Invoke, so they execute on the UI thread
            // whichever thread calls; the category list is built first because the search menu and
            // side lists read it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                FilterMediaInfo(MediaTypeInfo.ToString());
                LoadSearchComboBox();
                LoadWindowBindingComboBox();
            }));
        }

        /// <summary>
        /// Refilters the category and rebuilds the side lists, then clears the search box. Clearing
        /// raises txtSearch_TextChanged; when text had been searched, SearchInfo with empty text
        /// calls ReBindingList again, and that second pass stops because SourceSearchText already
        /// equals the empty box.
        /// </summary>
        private void ReBindingList()
        {
            FilterMediaInfo(MediaTypeInfo.ToString());
            this.Dispatcher.Invoke(new Action(() =>
            {
                LoadWindowBindingComboBox();
                txtSearch.Text = "";
            }));
        }

        #endregion


        #region Export and delete button clicked event
        private void BtnExport_Click(object sender, EventArgs e)
        {
            Image Btn = (Image)sender;
            Playlist CurrentPlaylist = (Playlist)Btn.Tag;
            IList ExportList = null;
            if (CurrentPlaylist != null)
            {
                ExportList = CurrentPlaylist.BindingTrackList;
            }

            AbstractProgress itunesExporter = new iTunesLibExporter(Infinity.ToString(), ExportList, ParentWindow);
            ProgressInfoFrm ExportProgress = new ProgressInfoFrm(itunesExporter);
            StatisticsTool.SetWindowOwner(ExportProgress, ParentWindow);
            ExportProgress.ShowDialog();
        }

        public void FilterMediaInfo(String FilterType)
        {
            // The argument only fills MediaTypeInfo when it is empty; MediaTypeInfo itself must
            // already be non-null, as ToString is called on it.
            if (String.IsNullOrEmpty(MediaTypeInfo.ToString()))
            {
                MediaTypeInfo = FilterType;
            }
            String strMediaTypes = "";
            DataBoundList<Track> TrackList = null;

            ResourceHelper rm = ResourceHelper.getInstence();
            // Without a track table, TrackList stays null and NewTrackList keeps whatever it held
            // before, so the grid is bound to the previous list.
            if (Pod.Tracks != null)
            {
                TrackList = Pod.Tracks.BindingList;
            }
            if (FilterType == Nodes.Category_Music.ToString())
            {
                // Music also covers Audio; likewise Podcasts takes both podcast types, TV shows
                // both TV types and the iTunesU category three types. A name matching no branch
                // leaves NewTrackList unchanged.
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.Music || t.MediaType == MediaType.Audio);

                String key = Nodes.Category_Music.ToString();

                // The supported file patterns depend on the category and on whether the device
                // plays video.
                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
            }
            else if (FilterType == Nodes.Category_Movies.ToString())
            {
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.Movies);

                String key = Nodes.Category_Movies.ToString();

                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
            }
            else if (FilterType == Nodes.Category_MusicVideo.ToString())
            {
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.MusicVideo);

                String key = Nodes.Category_MusicVideo.ToString();

                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
            }
            else if (FilterType == Nodes.Category_PodCasts.ToString())
            {
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.Podcast || t.MediaType == MediaType.PodcastVideo);

                String key = Nodes.Category_PodCasts.ToString();
                if (Pod.DeviceInfo.IsSupportVideo)
                {
                    strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
                }
                else
                {
                    strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
                }
            }
            else if (FilterType == Nodes.Category_Ringtone.ToString())
            {
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.Ringtone);

                String key = Nodes.Category_Ringtone.ToString();
                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);

            }
            else if (FilterType == Nodes.Category_TVShow.ToString())
            {
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.TVShow || t.MediaType == MediaType.TVShowVideo);

                String key = Nodes.Category_TVShow.ToString();

                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
            }
            else if (FilterType == Nodes.Category_Audiobook.ToString())
            {
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.Audiobook);

                String key = Nodes.Category_Audiobook.ToString();

                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
            }
            else if (FilterType == Nodes.Category_iTunesU.ToString())
            {
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType == MediaType.iTunesUMusic || t.MediaType == MediaType.iTunesUVideo || t.MediaType == MediaType.iTunesUAVFormat);

                String key = Nodes.Category_iTunesU.ToString();

                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
            }

            else if (FilterType == Nodes.Category_AllMedia.ToString())
            {
                // All media of the device on one page (AllMediaPage); books and voice memos have
                // pages of their own.
                if (TrackList != null)
                    NewTrackList = TrackList.FindAll(t => t.MediaType != MediaType.Book && t.MediaType != MediaType.Pdf && t.MediaType != MediaType.VoiceMemo);

                strMediaTypes = CommonTools.GetSupportFilterFile(FilterType, Pod.DeviceInfo.IsSupportVideo);
            }

            // Example: label "Music" and pattern "*.mp3" give "Music(*.mp3)|*.mp3", the
            // description|pattern pair an OpenFileDialog filter expects.
            _supportImportType = String.Format("{0}({1})|{2}", rm.GetKeyValues(FilterType), strMediaTypes, strMediaTypes);

            // The playlist submenu is refreshed on every refilter, so new playlists show up after
            // a reload.
            AppendContextMenuPlayList(FilterType);

            // Binds the grid and updates the summary label; a null list empties both.
            BindingDate(NewTrackList);
        }

        /// <summary>
        /// 追加播放列表右键菜单
        /// </summary>
        private void AppendContextMenuPlayList(String FilterType)
        {
            // Ringtones get no playlist submenu. For other categories only ordinary playlists are
            // offered: podcast, audiobook, iTunesU, smart and master playlists are left out. Item
            // height comes from Delete.ActualHeight, which stays 0 until the grid menu has been
            // laid out once.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (FilterType != Nodes.Category_Ringtone.ToString())
                {
                    if (Pod.Playlists != null)
                    {
                        var playlists = Pod.Playlists.BindingList.FindAll(p => !p.IsPodcastPlaylist && !p.IsAudiobookPlaylist && !p.IsiTunesUPlaylist && !p.IsSmartPlaylist && !p.IsMaster);
                        StatisticsTool.AppendPlistMenuItem(playlists, Plist_MenuItem_Click, AddToPlist, Delete.ActualHeight);
                    }
                }
            }));
        }

        /// <summary>
        /// Kept in a field so OnCompleteEvent can close this dialog when the procedure reports
        /// success.
        /// </summary>
        private MessageFrm AddTrackToPlayListDiag = null;

        /// <summary>
        /// Each playlist item's Tag holds the playlist hash as text, parsed to a ulong. Nothing
        /// happens when no rows are selected or when the user declines to end conflicting processes
        /// in CheckAirSyncProcess.
        /// </summary>
        void Plist_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (CheckAirSyncProcess())
            {
                if (sender is System.Windows.Controls.MenuItem)
                {
                    System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
                    ulong plistHash = ulong.Parse(mi.Tag.ToString());

                    IList selectItems = DgPodData.SelectedItems;
                    if (selectItems != null && selectItems.Count > 0)
                    {
                        AbstractProcedure procedure = new AddTrackToList(Pod, plistHash, selectItems);
                        AddTrackToPlayListDiag = new MessageFrm(procedure);
                        AddTrackToPlayListDiag.CompleteSuccessEvent += OnCompleteEvent;
                        StatisticsTool.SetWindowOwner(AddTrackToPlayListDiag, ParentWindow);
                        // Modal, so this handler returns only after the dialog closes.
                        AddTrackToPlayListDiag.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Closes through the dispatcher so the window is touched on the UI thread whatever thread
        /// raises the completion event.
        /// </summary>
        private void OnCompleteEvent()
        {
            this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (AddTrackToPlayListDiag != null)
                            {
                                AddTrackToPlayListDiag.Close();
                            }
                        }));
        }
        #endregion

        #region Media Search funtion,and typeof filter in Gener、Album、Artist events

        /// <summary>
        /// Rebuilds the search-scope menu: an "All" item that starts checked, then one item per
        /// search type from the resources, all sharing OnChbSearchType_Click. The scope is reset to
        /// "All" and any search text is cleared, so the visible check and the active scope agree. A
        /// null resource list leaves the menu empty and the scope unchanged.
        /// </summary>
        private void LoadSearchComboBox()
        {
            List<String> MusicSearchTypes = GetResourceLang.GetMusicSearchType();
            SearchMenu.Items.Clear();
            if (MusicSearchTypes != null)
            {
                {
                    MenuItem allItem = new MenuItem();
                    allItem.Header = "All";
                    allItem.Click += new System.Windows.RoutedEventHandler(OnChbSearchType_Click);
                    allItem.IsChecked = true;
                    SearchMenu.Items.Add(allItem);
                    ChbMusicSearchStr = "All";
                }

                MenuItem item;
                foreach (String ItemString in MusicSearchTypes)
                {
                    item = new MenuItem();
                    item.Header = ItemString;
                    item.Click += new System.Windows.RoutedEventHandler(OnChbSearchType_Click);
                    SearchMenu.Items.Add(item);
                }
                // Clearing raises TextChanged, which runs the empty search and rebinds the whole
                // category.
                if (!String.IsNullOrEmpty(txtSearch.Text))
                {
                    txtSearch.Text = "";
                }
            }
        }

        /// <summary>
        /// Makes the clicked item the only checked one, matching items by header text, and stores
        /// its header as the scope; clicking the current scope leaves the menu alone. The search
        /// always reruns with the current text, so a new scope applies at once.
        /// </summary>
        void OnChbSearchType_Click(object sender, RoutedEventArgs e)
        {
            MenuItem select = (MenuItem)sender;
            Object IsEnable = select.Header;
            if (IsEnable != null && IsEnable.ToString() != ChbMusicSearchStr)
            {
                ChbMusicSearchStr = IsEnable.ToString();

                ItemCollection ItemList = SearchMenu.Items;
                if (ItemList != null)
                {
                    MenuItem sellect;
                    foreach (Object item in ItemList)
                    {
                        sellect = (MenuItem)item;
                        if (sellect.Header.ToString() == ChbMusicSearchStr)
                        {
                            sellect.IsChecked = true;
                        }
                        else
                        {
                            sellect.IsChecked = false;
                        }
                    }
                }
            }
            String searchText = txtSearch.Text;
            SearchInfo(searchText);
        }

        /// <summary>
        /// Wired to both the search icon and the arrow; a left click does not open a context menu
        /// by itself, so the menu is placed under the arrow and opened here.
        /// </summary>
        private void Arrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SearchMenu.PlacementTarget = this.Arrow;
            SearchMenu.Placement = PlacementMode.Bottom;
            SearchMenu.IsOpen = true;
        }

        /// <summary>
        /// Case-insensitive substring test under the current culture; an empty search string
        /// matches at index 0. Example: "beat" in "The Beatles" is found at index 4, so true.
        /// ValidateString must not be null.
        /// </summary>
        private Boolean SearchStringOf(String ValidateString, String SearchString)
        {
            Int32 IsContains = ValidateString.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase);
            if (IsContains >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the scope header to a predicate. Only the exact headers "Title", "Artist", "Album"
        /// and "Genre" pick a single field; "All" and any other header fall to the default, which
        /// matches when any of the four fields contains the text.
        /// </summary>
        Predicate<Track> IsContains(String SearchText, String Type)
        {
            Predicate<Track> SearchItem = null;

            switch (Type)
            {
                case "Title":
                    SearchItem = track => SearchStringOf(track.Title, SearchText);
                    break;
                case "Artist":
                    SearchItem = track => SearchStringOf(track.Artist, SearchText);
                    break;
                case "Album":
                    SearchItem = track => SearchStringOf(track.Album, SearchText);
                    break;
                case "Genre":
                    SearchItem = track => SearchStringOf(track.Genre, SearchText);
                    break;
                default:
                    SearchItem = track =>
                    {
                        Boolean tGenre = SearchStringOf(track.Genre, SearchText);
                        Boolean tArtist = SearchStringOf(track.Artist, SearchText);
                        Boolean tTitle = SearchStringOf(track.Title, SearchText);
                        Boolean tAlbum = SearchStringOf(track.Album, SearchText);
                        if (tGenre || tArtist || tTitle || tAlbum)
                        {
                            return true;
                        }
                        return false;
                    };
                    break;
            }
            return SearchItem;
        }

        /// <summary>
        /// Last text searched; TextChanged events that leave the text the same are ignored.
        /// </summary>
        String SourceSearchText = "";
        /// <summary>
        /// Skipped while IsClearText is set; checkbox_CheckedEvent sets it so clearing the box does
        /// not rebind the grid over its filter result.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SourceSearchText != txtSearch.Text && !IsClearText)
            {
                SourceSearchText = txtSearch.Text;
                SearchInfo(SourceSearchText);
            }
        }

        /// <summary>
        /// Set by the first non-empty search so the side lists are rebuilt once per search rather
        /// than on each keystroke; cleared by an empty search and by the checkbox filter.
        /// </summary>
        private Boolean ChangedComboBox = false;

        /// <summary>
        /// A non-empty text filters NewTrackList with the predicate for the current scope and binds
        /// the result, so searching never starts from a checkbox result. The first such search
        /// rebuilds the side lists from the whole category, which unchecks every filter. An empty
        /// text restores the category through ReBindingList; nothing is bound when the category has
        /// no tracks.
        /// </summary>
        private void SearchInfo(String SearchText)
        {
            SearchTrackList = new List<Track>();

            if (!String.IsNullOrEmpty(SearchText))
            {
                if ((!String.IsNullOrEmpty(ChbMusicSearchStr) && NewTrackList != null && NewTrackList.Count() > 0))
                {
                    Predicate<Track> filter = IsContains(SearchText, ChbMusicSearchStr);
                    List<Track> searchList = NewTrackList.FindAll(filter);
                    BindingDate(searchList);
                    if (!ChangedComboBox)
                    {
                        ChangedComboBox = true;
                        LoadWindowBindingComboBox();
                    }
                }
            }
            else
            {
                ChangedComboBox = false;
                ReBindingList();
            }
        }

        private MediaType CheckMediaType(Object Type)
        {
            MediaType MediaType = MediaType.Music;
            foreach (MediaType type in Enum.GetValues(typeof(MediaType)))
            {
                if (type.ToString() == Type.ToString())
                {
                    MediaType = type;
                    break;
                }
            }
            return MediaType;
        }


        #endregion

        #region Binding datagrid data
        /// <summary>
        /// Set by checkbox_CheckedEvent while it clears the search box, so txtSearch_TextChanged
        /// ignores that change.
        /// </summary>
        Boolean IsClearText = false;

        /// <summary>
        /// 量总数据大小
        /// </summary>
        /// <param name="TrackList"></param>
        private void CalculateTotalSize(IEnumerable<Track> TrackList)
        {
            // The summary text comes from StatisticsTool.StatisticsTrackInfo for the given tracks
            // and is written on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    lblClew.Content = StatisticsTool.StatisticsTrackInfo(TrackList);
                }));
        }

        /// <summary>
        /// 绑定 DataGrid 列表
        /// </summary>
        /// <param name="TrackList"></param>
        private void BindingDate(List<Track> TrackList)
        {
            // A null list clears the summary label and empties the grid; otherwise the summary is
            // computed from the same list the grid shows.
            if (TrackList != null)
            {
                CalculateTotalSize(TrackList);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lblClew.Content = "";
                }));
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                DgPodData.ItemsSource = TrackList;
            }));
        }
        #endregion

        #region call Music Info window in media page
        int selectrows = 0;
        /// <summary>
        /// Previews artwork for the last item added to the selection. Below ArtWorkVersion 5 the
        /// first stored format is loaded from file; version 5 uses GetIos5ArtWork; higher versions
        /// keep the current image. No artwork shows the placeholder, but a first format that loads
        /// as null keeps the previous image. A change that only removes rows shows the placeholder.
        /// Exceptions are logged and the preview is left as it was.
        /// </summary>
        private void DgPodData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectrows = DgPodData.SelectedItems.Count;
            var AddItems = e.AddedItems;
            if (AddItems != null && AddItems.Count > 0)
            {
                // With several rows added at once, the preview shows the last one in AddedItems
                // order.
                foreach (var val in AddItems)
                {
                    TrackItem = val as Track;
                }

                if (TrackItem != null)
                {
                    try
                    {
                        if (TrackItem.ArtWorkVersion < 5)
                        {
                            List<IPodImageFormat> ipodimageformat = TrackItem.Artwork;
                            if (ipodimageformat != null && ipodimageformat.Count > 0)
                            {
                                System.Drawing.Bitmap LastImge = ipodimageformat[0].LoadFromFile();
                                if (LastImge != null)
                                {
                                    this.ImgArtWork.Source = TransBitmapSource.TransForm(LastImge);
                                }
                            }
                            else
                            {
                                this.ImgArtWork.Source = this.NotArtWorkImage;
                            }
                        }
                        else if (TrackItem.ArtWorkVersion == 5)
                        {
                            System.Drawing.Bitmap img = TrackItem.GetIos5ArtWork();
                            if (img != null)
                            {
                                this.ImgArtWork.Source = TransBitmapSource.TransForm(img);
                            }
                            else
                            {
                                this.ImgArtWork.Source = this.NotArtWorkImage;
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        ToolsHelper.SysLog.LogMessager.Init();
                        ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", error.StackTrace, error.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                    }
                }
            }
            else
            {
                this.ImgArtWork.Source = this.NotArtWorkImage;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (TrackItem != null)
            {
                MusicDetailed MusicInfo = new MusicDetailed(TrackItem);
                MusicInfo.Show();
            }
        }
        #endregion

        #region Combox control
        private void BtnShow_Click(object sender, RoutedEventArgs e)
        {
            BindingDate(NewTrackList);
        }

        private Boolean CheckComboxExist(ListBox listbox, String ValidateName)
        {
            Boolean isHave = false;
            if (listbox.Items != null && listbox.Items.Count > 0)
            {
                foreach (Object item in listbox.Items)
                {
                    if (item is CheckBox)
                    {
                        CheckBox cbItem = (CheckBox)item;
                        var name = cbItem.ToolTip.ToString();
                        if (cbItem.Content != null && cbItem.Content.ToString() != "" && name == ValidateName)
                        {
                            isHave = true;
                            break;
                        }
                    }
                }
            }
            return isHave;
        }

        /// <summary>
        /// 加载 Genre Album Artist 统计信息
        /// </summary>
        private void LoadWindowBindingComboBox()
        {
            // Builds the three side lists from NewTrackList: one entry per value that
            // ListBoxDataComparer treats as distinct, sorted by display value. Empty values
            // display as "No Genre", "No Artist" or "No Album", while DisplayText keeps the raw
            // value used for matching. A resource "All" entry goes first in each non-empty list.
            // All entries start unchecked, so rebuilding drops any active filter.
            if (NewTrackList != null)
            {
                // Example: a list 200 wide gives 200 / 19 ≈ 10.53, which Convert.ToInt32 rounds to
                // 11.
                Int32 CharNum = Convert.ToInt32(cboGenreCore.ActualWidth / 19);

                ResourceHelper rm = ResourceHelper.getInstence();
                String AllitemName = rm.GetKeyValues("GenreArtistAlbumListBox");

                List<ListBoxData> GenresCheckList = NewTrackList.Select(t => new ListBoxData
                {
                    IsSelected = false,
                    DisplayText = t.Genre,
                    DisplayValue = (String.IsNullOrEmpty(t.Genre) ? "No Genre" : t.Genre)
                }).Distinct(new ListBoxDataComparer()).OrderBy(d => d.DisplayValue).ToList();

                GenresCheckList = GenresCheckList.Distinct(new ListBoxDataComparer()).ToList();

                ListBoxData AllItem = null;
                if (GenresCheckList != null && GenresCheckList.Count > 0)
                {
                    AllItem = new ListBoxData();
                    AllItem.IsSelected = false;
                    AllItem.DisplayText = AllitemName;
                    AllItem.DisplayValue = AllitemName;
                    GenresCheckList.Insert(0, AllItem);
                }

                List<ListBoxData> AristCheckList = NewTrackList.Select(t => new ListBoxData
                {
                    IsSelected = false,
                    DisplayText = t.Artist,
                    DisplayValue = (String.IsNullOrEmpty(t.Artist) ? "No Artist" : t.Artist)
                }).Distinct(new ListBoxDataComparer()).OrderBy(d => d.DisplayValue).ToList();

                if (AristCheckList != null && AristCheckList.Count > 0)
                {
                    AllItem = new ListBoxData();
                    AllItem.IsSelected = false;
                    AllItem.DisplayText = AllitemName;
                    AllItem.DisplayValue = AllitemName;
                    AristCheckList.Insert(0, AllItem);
                }


                List<ListBoxData> AlbumCheckList = NewTrackList.Select(t => new ListBoxData
                {
                    IsSelected = false,
                    DisplayText = t.Album,
                    DisplayValue = (String.IsNullOrEmpty(t.Album) ? "No Album" : t.Album)
                }).Distinct(new ListBoxDataComparer()).OrderBy(d => d.DisplayValue).ToList();

                if (AlbumCheckList != null && AlbumCheckList.Count > 0)
                {
                    AllItem = new ListBoxData();
                    AllItem.IsSelected = false;
                    AllItem.DisplayText = AllitemName;
                    AllItem.DisplayValue = AllitemName;
                    AlbumCheckList.Insert(0, AllItem);
                }

                // Each side list gets a new List<ListBoxData>; the checkbox handlers cast
                // ItemsSource back to that type.
                cboGenreCore.ItemsSource = GenresCheckList;

                cboArtistCore.ItemsSource = AristCheckList;

                cboAlbumCore.ItemsSource = AlbumCheckList;
            }
        }
        #endregion

        #region Joint Query CheckBox
        /// <summary>
        /// Handles a click on any side-list checkbox; the Tag set in XAML (0 genre, 1 artist, 2
        /// album) picks the list. The "All" entry sets every entry; any other entry updates "All"
        /// to show whether all are checked. The search box is then cleared, the chosen list filters
        /// the tracks, and the lists after it are rebuilt from the result.
        /// </summary>
        void checkbox_CheckedEvent(object sender, RoutedEventArgs e)
        {
            Object item = sender;
            if (item != null)
            {
                if (item is CheckBox)
                {
                    // Reloads the category first if it has no tracks, since every filter below
                    // starts from NewTrackList.
                    if (NewTrackList == null || NewTrackList.Count() <= 0)
                    {
                        FilterMediaInfo(MediaTypeInfo.ToString());
                    }

                    CheckBox checkbox = ((CheckBox)item);

                    ResourceHelper rm = ResourceHelper.getInstence();
                    String AllitemName = rm.GetKeyValues("GenreArtistAlbumListBox");

                    // Convert.ToInt32 turns the string Tag "0", "1" or "2" into the list index;
                    // any other value leaves ControlItem null.
                    int CheckType = Convert.ToInt32(checkbox.Tag);
                    ListBox ControlItem = null;

                    if (CheckType == 0)
                    {
                        ControlItem = cboGenreCore;
                    }
                    else if (CheckType == 1)
                    {
                        ControlItem = cboArtistCore;
                    }
                    else if (CheckType == 2)
                    {
                        ControlItem = cboAlbumCore;
                    }

                    // Click is raised after the toggle, so IsChecked already holds the new state.
                    Boolean IsChecked = checkbox.IsChecked.Value;
                    // The "All" entry is recognised by its tooltip, which is bound to DisplayValue
                    // and so equals the resource text.
                    if (checkbox.Content != null && checkbox.ToolTip.ToString() == AllitemName)
                    {
                        AllSelectCheckBox(ControlItem, IsChecked);
                    }
                    else
                    {
                        CheckIsSelectItem(ControlItem, IsChecked);
                    }

                    // IsClearText stays set through the filtering and rebuilding below so no
                    // search rebind interleaves; it is cleared at the end.
                    IsClearText = true;
                    txtSearch.Text = "";
                    ChangedComboBox = false;

                    SearchTrackInfo(ControlItem, CheckType);
                    ResetListBox(CheckType);
                    IsClearText = false;
                }
            }
        }

        /// <summary>
        /// Returns true when no entry is checked, the "All" entry included, or when the list is
        /// null or empty; the caller then treats that list's filter as off and passes its whole
        /// input through.
        /// </summary>
        private bool CheckResetData(List<ListBoxData> datalist)
        {
            if (datalist != null && datalist.Count > 0)
            {
                var SeleItem = datalist.Where(d => d.IsSelected).ToList();
                if (SeleItem.Count() <= 0)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 统计正在查询查询出来的Item 对象
        /// </summary>
        /// <param name="dependency"></param>
        private void SearchTrackInfo(DependencyObject dependency, int SearchType)
        {
            // Filters tracks by the checked entries of one side list, keeping a track when its
            // field equals a checked entry's DisplayText after IsNoName. Genre always filters
            // NewTrackList; artist and album filter SaristTrack and SalbumTrack when those hold
            // tracks, else NewTrackList. Tracks keep their order, and with distinct entries each
            // appears at most once. Example: Rock and Jazz checked over A(Rock), B(Pop), C(Jazz)
            // gives A, C.
            List<Track> ls = new List<Track>();

            if (dependency != null && dependency is ListBox)
            {
                ListBox listControl = (ListBox)dependency;
                // ItemsSource must be a List<ListBoxData>, which both LoadWindowBindingComboBox
                // and the StatisticsTool rebuilds supply.
                List<ListBoxData> datalist = (List<ListBoxData>)listControl.ItemsSource;

                if (datalist != null && datalist.Count > 0)
                {
                    Boolean IsReset = CheckResetData(datalist);

                    switch (SearchType)
                    {
                        case 0:
                            if (!IsReset)
                            {
                                var TrackItems = NewTrackList.SelectMany(t => datalist, (t, d) => new { t, d }).Where(a => a.d.IsSelected && a.t.Genre == IsNoName(a.d.DisplayText)).Select(a => a.t).ToList();
                                ls = TrackItems.ToList();
                            }
                            else
                            {
                                ls = NewTrackList;
                            }
                            break;
                        case 1:
                            // An empty genre result, or none yet, makes the artist filter fall
                            // back to the whole category.
                            if ((SaristTrack != null && SaristTrack.Count > 0))
                            {
                                if (!IsReset)
                                {
                                    var TrackItems = SaristTrack.SelectMany(t => datalist, (t, d) => new { t, d }).Where(a => a.d.IsSelected && a.t.Artist == IsNoName(a.d.DisplayText)).Select(a => a.t).ToList();
                                    ls = TrackItems.ToList();
                                }
                                else
                                {
                                    ls = SaristTrack;
                                }
                            }
                            else if (!IsReset)
                            {
                                var TrackItems = NewTrackList.SelectMany(t => datalist, (t, d) => new { t, d }).Where(a => a.d.IsSelected && a.t.Artist == IsNoName(a.d.DisplayText)).Select(a => a.t).ToList();
                                ls = TrackItems.ToList();
                            }
                            else
                            {
                                ls = NewTrackList;
                            }
                            break;
                        case 2:
                            if ((SalbumTrack != null && SalbumTrack.Count > 0))
                            {
                                if (!IsReset)
                                {
                                    var TrackItems = SalbumTrack.SelectMany(t => datalist, (t, d) => new { t, d }).Where(a => a.d.IsSelected && a.t.Album == IsNoName(a.d.DisplayText)).Select(a => a.t).ToList();
                                    ls = TrackItems.ToList();
                                }
                                else
                                {
                                    ls = SalbumTrack;
                                }
                            }
                            else if (!IsReset)
                            {
                                var TrackItems = NewTrackList.SelectMany(t => datalist, (t, d) => new { t, d }).Where(a => a.d.IsSelected && a.t.Album == IsNoName(a.d.DisplayText)).Select(a => a.t).ToList();
                                ls = TrackItems.ToList();
                            }
                            else
                            {
                                ls = NewTrackList;
                            }
                            break;
                    }
                }
            }

            // The genre result becomes the base for the artist and album filters, and the artist
            // result the base for the album filter; an album result is bound but not stored.
            // Copies are stored, so clearing them never empties NewTrackList.
            if (SearchType == 0)
            {
                SaristTrack.Clear();
                SaristTrack = new List<Track>(ls);
                SalbumTrack = new List<Track>(ls);
            }
            else if (SearchType == 1)
            {
                SalbumTrack.Clear();
                SalbumTrack = new List<Track>(ls);
            }

            BindingDate(ls);
        }

        /// <summary>
        /// 全选CheckBox操作
        /// </summary>
        /// <param name="dependency"></param>
        /// <param name="IsChecked"></param>
        private void AllSelectCheckBox(DependencyObject dependency, Boolean IsChecked)
        {
            // Sets every entry, "All" included, to the clicked state, then refreshes the items so
            // the checkboxes redraw with the new values.
            if (dependency != null && (dependency is ListBox))
            {
                ListBox listControl = (ListBox)dependency;
                List<ListBoxData> datalist = (List<ListBoxData>)listControl.ItemsSource;
                foreach (ListBoxData data in datalist)
                {
                    data.IsSelected = IsChecked;
                }
                listControl.Items.Refresh();
            }
        }

        /// <summary>
        /// 检查 内容="所有" 的 CheckBox 是否为全选
        /// </summary>
        /// <param name="dependency"></param>
        /// <param name="IsChecked"></param>
        private void CheckIsSelectItem(DependencyObject dependency, Boolean IsChecked)
        {
            // Checks "All" only when every other entry is checked and clears it otherwise; First
            // requires an entry whose DisplayText is the resource text. Example: with All, Jazz
            // and Rock, checking Jazz alone clears All, and then checking Rock sets it.
            if (dependency != null && (dependency is ListBox))
            {
                ResourceHelper rm = ResourceHelper.getInstence();

                String AllitemName = rm.GetKeyValues("GenreArtistAlbumListBox");

                ListBox listControl = (ListBox)dependency;

                List<ListBoxData> datalist = (List<ListBoxData>)listControl.ItemsSource;

                Boolean allSelected = datalist.Where(d => d.DisplayText != AllitemName && !d.IsSelected).Count() > 0 ? false : true;

                datalist.Where(d => d.DisplayText == AllitemName).First().IsSelected = allSelected;

                listControl.Items.Refresh();
            }
        }

        /// <summary>
        /// After a genre change the artist and album lists are rebuilt from the genre result; after
        /// an artist change only the album list is rebuilt from the artist result; an album change
        /// rebuilds nothing, so the album list keeps its checks.
        /// </summary>
        private void ResetListBox(int UpdateType)
        {
            List<ListBoxData> AristCheckList, AlbumCheckList;
            switch (UpdateType)
            {
                case 0:
                    AristCheckList = StatisticsTool.StatisticeAirst(SaristTrack);
                    AlbumCheckList = StatisticsTool.StatisticeAlbum(SaristTrack);
                    StatisticsUpdateValue(AristCheckList, AlbumCheckList);
                    break;
                case 1:
                    AlbumCheckList = StatisticsTool.StatisticeAlbum(SalbumTrack);
                    StatisticsUpdateValue(AlbumCheckList);
                    break;
            }
        }

        /// <summary>
        /// Replaces the artist list, then the album list through the single-list overload.
        /// </summary>
        private void StatisticsUpdateValue(List<ListBoxData> ArtistList, List<ListBoxData> AlbumList)
        {
            ResourceHelper rm = ResourceHelper.getInstence();
            String AllitemName = rm.GetKeyValues("GenreArtistAlbumListBox");

            cboArtistCore.ItemsSource = ArtistList;
            StatisticsUpdateValue(AlbumList);
        }

        private void StatisticsUpdateValue(List<ListBoxData> AlbumList)
        {
            cboAlbumCore.ItemsSource = AlbumList;
        }


        /// <summary>
        /// Turns null and the texts "no Name" and "no Genre" into an empty string so they match
        /// tracks whose field is empty; other texts pass through. The comparison is case-sensitive.
        /// </summary>
        private String IsNoName(Object ValidateText)
        {
            if (ValidateText != null)
            {
                String str = ValidateText.ToString();
                if (str == "no Name" || str == "no Genre")
                {
                    return "";
                }
                return str;
            }
            return "";
        }

        private List<String> ListOrderBy(List<String> ObjectList)
        {
            return ObjectList.OrderBy(a => a.Substring(0, 1)).ToList();
        }
        #endregion

        #region Import local Media event
        /// <summary>
        /// Lets the user pick several files matching the category's filter and imports them.
        /// Nothing happens until FilterMediaInfo has built the filter, or when the user cancels or
        /// declines to end conflicting processes.
        /// </summary>
        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if (CheckAirSyncProcess())
            {
                OpenFileDialog file = new OpenFileDialog();

                if (!String.IsNullOrEmpty(_supportImportType))
                {
                    file.Filter = _supportImportType;
                    file.Multiselect = true;
                    if (file.ShowDialog().Value)
                    {
                        List<String> FileNames = file.FileNames.ToList();
                        ImporterMedia(FileNames);
                    }
                }
            }
        }

        /// <summary>
        /// Every file goes in as a non-video entry without a media type, so the target category,
        /// EnumConvert.GetCategoryKey(MediaTypeInfo), decides it. IsAirSync devices use AirSyncFileImporter,
        /// others FileImporter. The progress window is modal, so the lists reload and
        /// ReCalculateReBindValue runs only after it closes.
        /// </summary>
        private void ImporterMedia(List<String> FileNames)
        {
            AbstractProgress operater = null;

            List<TrackImportEntity> impList = new List<TrackImportEntity>();
            foreach (String fn in FileNames)
            {
                impList.Add(new TrackImportEntity { FilePath = fn, IsVideo = false, MediaTypeInt = 0 });
            }

            if (Pod.DeviceInfo.IsAirSync)
            {
                operater = new AirSyncFileImporter(Infinity.ToString(), impList, EnumConvert.GetCategoryKey(MediaTypeInfo), ParentWindow);
            }
            else
            {
                operater = new FileImporter(Infinity.ToString(), impList, EnumConvert.GetCategoryKey(MediaTypeInfo), ParentWindow);
            }

            ProgressInfoFrm ImportProgress = new ProgressInfoFrm(operater);
            StatisticsTool.SetWindowOwner(ImportProgress, ParentWindow);
            ImportProgress.ShowDialog();

            ReLoadBinding();
            CalrivioPodLib.CPod.ReBindListValueTool.ReCalculateReBindValue(Pod, MediaTypeInfo);
        }

        /// <summary>
        /// Only IsAirSync devices are checked: if WinProcessHelper.GetUsedProcess reports any
        /// process besides ath.exe, the user is asked to end them. Returns true when none conflict,
        /// or after the user confirms and those processes are killed; false when the user cancels.
        /// Example: ath.exe and two others name only the two others in the prompt, and ath.exe is
        /// never killed. Other devices always pass.
        /// </summary>
        private Boolean CheckAirSyncProcess()
        {
            if (Pod.DeviceInfo.IsAirSync)
            {
                var prolist = WinProcessHelper.GetUsedProcess();
                if (prolist != null && prolist.Count > 0)
                {
                    StringBuilder prosb = new StringBuilder();
                    Int32 IsNotGuardsProcess = 0;
                    foreach (ProcessEntry pe in prolist)
                    {
                        // Names are compared in lower case, so ATH.EXE is excluded as well.
                        if (pe.Processname.ToLower() != "ath.exe")
                        {
                            IsNotGuardsProcess++;
                            prosb.Append(pe.Processname + " ");
                        }
                    }
                    if (IsNotGuardsProcess == 0)
                    {
                        return true;
                    }
                    else
                    {
                        ConfirmFrm confirmFrm = new ConfirmFrm(ResourceHelper.getInstence().GetMessage("ESYS003", prosb.ToString().TrimEnd()), "Notify", ConfirmButton.OKCancel, ConfirmIcon.Error);
                        StatisticsTool.SetWindowOwner(confirmFrm, ParentWindow);
                        confirmFrm.ShowDialog();
                        if (confirmFrm.FirmResult)
                        {
                            foreach (ProcessEntry pe in prolist)
                            {
                                if (pe.Processname.ToLower() != "ath.exe")
                                {
                                    WinProcessHelper.KillProc(pe.Pid);
                                }
                            }
                            return true;
                        }
                        return false;
                    }
                }
                return true;
            }
            return true;
        }
        #endregion

        #region 删除 DataGrid 中的 Music 文件
        /// <summary>
        /// Deletion dialog kept so OnCompleteSuccessEvent can close it.
        /// </summary>
        private MessageFrm delTrackDiag = null;

        /// <summary>
        /// 删除datagrid中选中的行对应的对像
        /// </summary>
        private void DeleteTracks()
        {
            // Asks for confirmation, then runs DeleteTrack on the selected rows in a modal message
            // window; the reload comes from the success callback, not from ShowDialog returning.
            // With no selection a nothing-selected notice appears instead.
            IList selectItems = DgPodData.SelectedItems;
            if (selectItems.Count > 0)
            {
                ConfirmFrm frmConfirm = new ConfirmFrm(ResourceHelper.getInstence().GetMessage("ITIP010"), ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.OKCancel, ConfirmIcon.Information);
                StatisticsTool.SetWindowOwner(frmConfirm, ParentWindow);
                frmConfirm.ShowDialog();
                if (frmConfirm.FirmResult)
                {
                    AbstractProcedure procedure = new DeleteTrack(selectItems, MediaTypeInfo, Pod);
                    delTrackDiag = new MessageFrm(procedure, false);
                    delTrackDiag.CompleteSuccessEvent += OnCompleteSuccessEvent;
                    StatisticsTool.SetWindowOwner(delTrackDiag, ParentWindow);
                    delTrackDiag.ShowDialog();
                }
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }
        }

        /// <summary>
        /// Closing the dialog and reloading run on the UI thread; ReCalculateReBindValue runs after
        /// Invoke returns, on whichever thread raised the event.
        /// </summary>
        private void OnCompleteSuccessEvent()
        {
            this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (delTrackDiag != null)
                            {
                                delTrackDiag.Close();
                            }
                            ReLoadBinding();
                        }));
            CalrivioPodLib.CPod.ReBindListValueTool.ReCalculateReBindValue(Pod, this.MediaTypeInfo);
        }

        /// <summary>
        /// Rebuilds the category list, side lists and grid, then resets the search scope to "All"
        /// and clears the search box. FilterMediaInfo runs before and after
        /// LoadWindowBindingComboBox, so the grid ends up bound to a freshly filtered list.
        /// </summary>
        private void ReLoadBinding()
        {
            FilterMediaInfo(MediaTypeInfo);
            LoadWindowBindingComboBox();
            FilterMediaInfo(MediaTypeInfo);
            if (SearchMenu.Items != null && SearchMenu.Items.Count > 0)
            {
                foreach (var item in SearchMenu.Items)
                {
                    MenuItem mi = item as MenuItem;
                    // The header is compared by reference with the literal "All";
                    // LoadSearchComboBox set that header from the same literal, and C# interns
                    // string literals, so the item it created matches.
                    if (mi != null && mi.Header == (Object)"All")
                    {
                        mi.IsChecked = true;
                        ChbMusicSearchStr = "All";
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                }
            }
            txtSearch.Text = "";
        }

        private void RemoveTracks(Track TrackItem)
        {
            Pod.TracksRemove(TrackItem);
        }

        /// <summary>
        /// Grid menu entry; the toolbar button below takes the same path.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            FolderDialogShow(ExportType.ExportPC.ToString());
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            FolderDialogShow(ExportType.ExportPC.ToString());
        }

        /// <summary>
        /// Asks for a destination folder and exports the selected rows there with StandardExporter
        /// in a modal progress window. A cancelled or empty folder choice exports nothing; no
        /// selection or no device key shows the nothing-selected notice.
        /// </summary>
        private void FolderDialogShow(String ExportType)
        {
            IList selectItems = DgPodData.SelectedItems;
            String Path = "";
            if (Infinity != null && selectItems != null && selectItems.Count > 0)
            {
                System.Windows.Forms.FolderBrowserDialog Browserfile = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog result is not checked; SelectedPath alone decides whether to export.
                Browserfile.ShowDialog();
                if (Browserfile.SelectedPath != string.Empty)
                {
                    Path = Browserfile.SelectedPath;
                }
                if (!String.IsNullOrEmpty(Path))
                {
                    AbstractProgress exporter = new StandardExporter(Infinity.ToString(), Path, selectItems, ParentWindow);
                    ProgressInfoFrm ImportProgress = new ProgressInfoFrm(exporter);
                    StatisticsTool.SetWindowOwner(ImportProgress, ParentWindow);
                    ImportProgress.ShowDialog();
                }
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }
        }

        /// <summary>
        /// 根据用户的导出路径及格式得到最后导出的路径
        /// </summary>
        /// <param name="ExportPath"></param>
        /// <param name="MusicName"></param>
        /// <param name="FileOriginalPath"></param>
        /// <returns></returns>
        private String ExportFilePath(String ExportPath, String MusicName, String FileOriginalPath)
        {
            StringBuilder spath = new StringBuilder();
            spath.Append(ExportPath);
            spath.Append("\\");
            spath.Append(MusicName.Replace(".", "").Replace(":", ""));
            if (!String.IsNullOrEmpty(FileOriginalPath))
            {
                Int32 pointIndex = FileOriginalPath.IndexOf(".");
                spath.Append(FileOriginalPath.Substring(pointIndex, FileOriginalPath.Length - pointIndex));
            }
            ExportPath = spath.ToString();
            return ExportPath;
        }

        /// <summary>
        /// Exports the selected rows to the music library through iTunesLibExporter, then refilters
        /// the category and clears the search box, which returns the grid to the whole category.
        /// </summary>
        private void ExportToiTunes_Click(object sender, RoutedEventArgs e)
        {
            IList selectItems = DgPodData.SelectedItems;
            if (selectItems != null && selectItems.Count > 0)
            {
                AbstractProgress itunesExporter = new iTunesLibExporter(Infinity.ToString(), selectItems, ParentWindow);
                ProgressInfoFrm ExportProgress = new ProgressInfoFrm(itunesExporter);
                StatisticsTool.SetWindowOwner(ExportProgress, ParentWindow);
                ExportProgress.ShowDialog();
                FilterMediaInfo(MediaTypeInfo);
                txtSearch.Text = "";
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }
        }

        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            ReloadMediaInfo();
        }

        private MessageFrm msg = null;

        /// <summary>
        /// Runs RefreshIPod on the device inside a modal message window; RefreshDate closes that
        /// window later, not this method.
        /// </summary>
        private void ReloadMediaInfo()
        {
            AbstractProcedure procedure = new RefreshIPod(Pod);
            msg = new MessageFrm(procedure);
            msg.CompleteSuccessEvent += OnRefreshCompleteSuccessEvent;
            StatisticsTool.SetWindowOwner(msg, ParentWindow);
            msg.ShowDialog();
        }

        /// <summary>
        /// On success, schedules RefreshDate one second later on a thread-pool timer, then reports
        /// damaged media in a modal notice. The 5000 ms period never recurs, because RefreshDate
        /// disposes the timer on its first run.
        /// </summary>
        private void OnRefreshCompleteSuccessEvent()
        {
            if (msg != null)
            {
                timerGetAlarms = new System.Threading.Timer(RefreshDate, null, 1000, 5000);
                if (Pod.iPod.MediaDamage)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageFrm messa = new MessageFrm(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), Pod.DeviceInfo.DeviceName), true);
                        StatisticsTool.SetWindowOwner(messa, ParentWindow);
                        messa.ShowDialog();
                    }));
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread: disposes the timer so it fires once, then closes the refresh
        /// window and reloads the lists through the dispatcher, which waits for the UI thread.
        /// </summary>
        private void RefreshDate(object state)
        {
            timerGetAlarms.Dispose();
            timerGetAlarms = null;
            this.Dispatcher.Invoke(new Action(() =>
            {
                msg.Close();
                ReLoadBinding();
            }));
        }

        public enum ExportType
        {
            ExportPC,
            ExportiTunes
        }
        #endregion

        #region Page 重置大小
        /// <summary>
        /// Shared by the toolbar button and the grid's Delete menu item.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (CheckAirSyncProcess())
            {
                DeleteTracks();
            }
        }

        /// <summary>
        /// Gives the grid the page height minus the toolbar and status bar, clamped at zero, and
        /// splits the rest of the right column among the three side lists. Example: a 600-high page
        /// with a 40 toolbar and 26 status bar gives 534; with a 150 artwork panel each list gets
        /// (534 - 81 - 150 + 26) / 3 ≈ 109.67.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double DataGridHeigth = e.NewSize.Height - TopWpMenu.ActualHeight - SpBtmTips.ActualHeight;
            if (DataGridHeigth < 0)
            {
                DataGridHeigth = 0;
            }
            DgPodData.Height = DataGridHeigth;
            CentPage.Height = DataGridHeigth;

            Double combHeight = (DataGridHeigth - 81 - ArtWorkPanel.ActualHeight + SpBtmTips.ActualHeight) / 3;
            cboGenreCore.Height = combHeight;
            cboArtistCore.Height = combHeight;
            cboAlbumCore.Height = combHeight;
            // DgPanel sits under the transparent grid in the same cell, so what is drawn there
            // shows through; example: 534 / 22 ≈ 24.27 rounds to 24 rows.
            StatisticsTool.CreateDataGridCanvas(DgPanel, DgPodData, Convert.ToInt32(DataGridHeigth / 22));
        }
        #endregion

        #region Change windows size event
        private bool CheckThreadClose = false;
        private Thread WatchLoadingThread = null;

        private void ValidateDataGridRow()
        {
            Int32 iCount;
            WatchLoadingThread = Thread.CurrentThread;
            while (true)
            {
                if (CheckThreadClose)
                {
                    break;
                }
                iCount = DgPodData.Items.Count;

                if (NewTrackList == null)
                {
                    Thread.Sleep(1000);
                    this.Dispatcher.Invoke(new Action(() =>
                            {
                                messFrm.Close();
                                CheckThreadClose = true;
                            }));
                }

                if (NewTrackList != null && iCount == NewTrackList.Count)
                {
                    if (this.messFrm != null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            messFrm.Close();
                            CheckThreadClose = true;
                        }));
                    }
                }
                else
                {
                    Thread.Sleep(200);
                }
            }
            WatchLoadingThread.Abort();
        }
        #endregion

        #region 监测设备连接
        /// <summary>
        /// Created in OnRefreshCompleteSuccessEvent and disposed by RefreshDate; null when no
        /// refresh is pending.
        /// </summary>
        System.Threading.Timer timerGetAlarms = null;
        #endregion

        #region Datagrid  列表排序 功能
        /// <summary>
        /// Time and Size sort through TimeComparer instead of the default sort, with 0 for Time and
        /// 1 for Size as its second argument. Each click flips the column's direction, starting
        /// with ascending when the column is unsorted. Other columns keep the grid's own sorting by
        /// SortMemberPath.
        /// </summary>
        private void DgPodData_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column.SortMemberPath == "Time" || e.Column.SortMemberPath == "Size")
            {
                Int32 diff = 0;
                if (e.Column.SortMemberPath == "Size")
                {
                    diff = 1; // Size字段
                }
                DataGridColumn Dgc = e.Column;

                e.Handled = true;
                ListSortDirection direction = (Dgc.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                Dgc.SortDirection = direction;
                // The default view of the List<Track> bound here is a ListCollectionView; an empty
                // list gets no custom sort.
                ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(DgPodData.ItemsSource);
                if (lcv != null && lcv.Count > 0)
                {
                    IComparer customComParer = new TimeComparer(direction, diff);
                    lcv.CustomSort = customComParer;
                }
            }
        }

        #endregion

        #region Support drage and auto installing

        /// <summary>
        /// Blocks a second drop while a dropped import is still running.
        /// </summary>
        private bool IsImporting = false;

        /// <summary>
        /// Always offers a copy and hands the drag to the shell drag-image helper so the dragged
        /// image is drawn over the window; Tag must be the hosting window to supply its handle.
        /// Helper failures here are swallowed so the drag carries on.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
            Win32Point udropPoint;
            var dropPoint = e.GetPosition(this);
            udropPoint.x = (int)dropPoint.X;
            udropPoint.y = (int)dropPoint.Y;
            WindowInteropHelper WIH = new WindowInteropHelper((Window)this.Tag);
            IDropTargetHelper dropHelper = (IDropTargetHelper)new DragDropHelper();
            try
            {
                dropHelper.DragEnter(WIH.Handle, (System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref udropPoint, (int)e.Effects);
            }
            catch { }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            IDropTargetHelper dropHelper = (IDropTargetHelper)new DragDropHelper();
            dropHelper.DragLeave();
        }

        /// <summary>
        /// Keeps the copy effect and moves the drag image with the pointer, measured from the page.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
            Win32Point udropPoint;
            var dropPoint = e.GetPosition(this);
            udropPoint.x = (int)dropPoint.X;
            udropPoint.y = (int)dropPoint.Y;
            IDropTargetHelper dropHelper = (IDropTargetHelper)new DragDropHelper();
            dropHelper.DragOver(ref udropPoint, (int)e.Effects);
        }

        /// <summary>
        /// Reads the dropped file paths, lets the drag-image helper finish, then imports them as
        /// the current category. The new thread only marshals the work back with Dispatcher.Invoke,
        /// so the import and its modal progress window run on the UI thread after OnDrop has
        /// returned. IsImporting is cleared once the lists are rebound.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop, false) as string[]; //得到拖拽进来的所有文件的路径
            e.Effects = DragDropEffects.Copy;
            Win32Point udropPoint;
            // Measured from the hosting window, whereas DragEnter and DragOver measure from the
            // page.
            var dropPoint = e.GetPosition((Window)this.Tag);
            udropPoint.x = (int)dropPoint.X;
            udropPoint.y = (int)dropPoint.Y;
            IDropTargetHelper dropHelper = (IDropTargetHelper)new DragDropHelper();
            dropHelper.Drop((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref udropPoint, (int)e.Effects);

            if (files != null && files.Length > 0 && !IsImporting)
            {
                IsImporting = true;
                ThreadStart state = new ThreadStart(delegate()
                {
                    this.Dispatcher.Invoke(new Action(() =>
                           {
                               var iCount = files.Length;
                               ImporterPart(files, this.MediaTypeInfo);

                               ReBindingList();
                               IsImporting = false;
                           }));
                });
                Thread th = new Thread(state);
                th.Start();
            }
        }

        /// <summary>
        /// Same import path as ImporterMedia, for dropped files and an explicit category, but it
        /// does not reload the lists; OnDrop does that through ReBindingList. A null or empty array
        /// imports nothing.
        /// </summary>
        private void ImporterPart(String[] files, String mediaTypeInfo)
        {
            AbstractProgress operater = null;

            List<TrackImportEntity> filePathLists = null;
            if (files != null && files.Length > 0)
            {
                filePathLists = files.Select(f => new TrackImportEntity { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
                if (Pod.DeviceInfo.IsAirSync)
                {
                    operater = new AirSyncFileImporter(Infinity.ToString(), filePathLists, EnumConvert.GetCategoryKey(mediaTypeInfo), ParentWindow);
                }
                else
                {
                    operater = new FileImporter(Infinity.ToString(), filePathLists, EnumConvert.GetCategoryKey(mediaTypeInfo), ParentWindow);
                }


                ProgressInfoFrm ImportProgress = new ProgressInfoFrm(operater);
                StatisticsTool.SetWindowOwner(ImportProgress, ParentWindow);
                ImportProgress.ShowDialog();
            }
        }
        #endregion

        #region 拖动呼出数据面板
        private void DgPodData_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Point pLocation = e.GetPosition(DgPodData);
                HitTestResult hitTestResults = VisualTreeHelper.HitTest(DgPodData, pLocation);
                if (hitTestResults == null && hitTestResults != null)
                {
                    DataGridRow dgRow = Utils.FindVisualParent<DataGridRow>(hitTestResults.VisualHit);
                    if (dgRow == null)
                    {
                        startPoint = e.GetPosition(null);
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Init();
                ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
            }
        }

        Point startPoint;

        bool IsDrag = false;

        //间接的让 DataGrid 能响应 thumb 的 Drag 事件
        protected void hook_LeftMouseDownEvent(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Boolean mouseLocationErr = false;
            HitTestResult hitTestResults = null;
            try
            {
                Point pLocation = DgPodData.PointFromScreen(new Point(e.X, e.Y));
                hitTestResults = VisualTreeHelper.HitTest(DgPodData, pLocation);
            }
            catch
            {
                mouseLocationErr = true;
            }

            if (!mouseLocationErr)
            {
                if (hitTestResults == null)
                {
                    DgPodData.UnselectAll();
                }
                else
                {
                    DataGridRow dgRow = Utils.FindVisualParent<DataGridRow>(hitTestResults.VisualHit);
                    if (dgRow == null)
                    {
                        DgPodData.UnselectAll();
                    }
                    else
                    {
                        IsDrag = true;
                    }
                }
            }

            startPoint = new Point(e.X, e.Y);
        }

        protected void hook_LeftMouseUpEvent(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (IsDrag)
            {
                IsDrag = false;
                IntPtr mainWindow = new WindowInteropHelper((MainWindow)this.Tag).Handle;
                IntPtr handleUnderMouse = Win32API.WindowFromPoint(e.X, e.Y);
                System.Drawing.Rectangle rectangle;
                Win32API.GetWindowRect(mainWindow, out rectangle);
                System.Drawing.Point point = new System.Drawing.Point(e.X, e.Y);

                System.Boolean isPointInMainWindow = false;
                if (handleUnderMouse != mainWindow)
                {
                    isPointInMainWindow = false;
                }
                else
                {
                    isPointInMainWindow = Win32API.PtInRect(ref rectangle, point);
                }

                if (!isPointInMainWindow)
                {
                    IList selectItems = DgPodData.SelectedItems;
                    if (selectItems.Count > 0 && point.IsEmpty)
                    {
                        AbstractProgress exporter = new StandardExporter(Infinity.ToString(), point, selectItems, ParentWindow);
                        ProgressInfoFrm ImportProgress = new ProgressInfoFrm(exporter);
                        ImportProgress.Tag = false;
                        StatisticsTool.SetWindowOwner(ImportProgress, ParentWindow);
                        ImportProgress.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Starts a drag out of the grid when the left button is held and the pointer is past the
        /// system drag distance from startPoint on both axes. Thumb sources, such as scrollbar and
        /// column-resize thumbs, are ignored. The file-drop format carries only an empty Drag.dat
        /// in the device's temp folder; the device key, selected rows and category travel in a
        /// DragDataArgs entry.
        /// </summary>
        private void DgPodData_MouseMove(object sender, MouseEventArgs e)
        {
            //如果点击的是Thumb  滚动条  右键菜单
            Object source = e.OriginalSource;
            if (source is System.Windows.Controls.Primitives.Thumb)
            {
                return;
            }

            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;
            if (e.LeftButton == MouseButtonState.Pressed && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                IList selectItems = DgPodData.SelectedItems;
                if (selectItems.Count > 0)
                {
                    String tempPath = Path.Combine(Pod.TempFilesPath, "Drag.dat");
                    try
                    {
                        // Creates or truncates the placeholder and closes the handle at once; if
                        // that fails, the existence check below decides whether to drag.
                        File.Create(tempPath).Close();
                    }
                    catch { }
                    if (File.Exists(tempPath))
                    {
                        DragDataArgs tData = new DragDataArgs();
                        tData.DeviceInfinity = this.Infinity;
                        tData.Data = selectItems;
                        tData.MediaTypeInfo = this.MediaTypeInfo;

                        System.Windows.DataObject dataObj = new System.Windows.DataObject(DataFormats.FileDrop, tempPath);
                        dataObj.SetData(typeof(DragDataArgs), tData);
                        // DoDragDrop blocks until the drop completes or is cancelled.
                        DragDrop.DoDragDrop(DgPodData, dataObj, DragDropEffects.Copy);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds a 12x12 video icon to the first grid column when the row's IsVideo binding is true;
        /// Convert.ToBoolean turns a null Tag into false.
        /// </summary>
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is StackPanel)
            {
                StackPanel sP = (StackPanel)sender;
                Boolean isVideo = Convert.ToBoolean(sP.Tag);
                if (isVideo)
                {
                    Image img = new Image();
                    img.Width = 12;
                    img.Height = 12;
                    img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/listimg/list_video.png", UriKind.Relative));
                    sP.Children.Clear();
                    sP.Children.Add(img);   
                }
            }
        }

        private void FileExist_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is StackPanel)
            {
                StackPanel sP = (StackPanel)sender;
                Boolean fileExists = Convert.ToBoolean(sP.Tag);

                Image img = new Image();
                img.Width = 10;
                img.Height = 10;
                if (fileExists)
                {
                    img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/intact.png", UriKind.Relative));
                }
                else
                {
                    img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Resource/Image/damage.png", UriKind.Relative));
                }
                sP.Children.Add(img);
            }
        }

        /// <summary>
        /// 显示 Media 右键菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IpodInfoMenu_Opened(Object sender, RoutedEventArgs e)
        {
            // Rebuilds the Copy to Device and playlist submenus each time the grid menu opens, so
            // they show the devices and playlists present at that moment.
            List<CIPodEntity> pe = AppendItem();
            AppendContextMenuItem(pe);
            AppendContextMenuPlayList(MediaTypeInfo.ToString());
        }

        /// <summary>
        /// Fills the toolbar's device menu as it opens.
        /// </summary>
        private void MenuToDevice_Opened(Object sender, RoutedEventArgs e)
        {
            List<CIPodEntity> pe = AppendItem();
            AppendContextMenuItem(pe);
        }

        /// <summary>
        /// Returns the other devices that are shown in the UI and have their music database ready,
        /// leaving this device out by serial number; a null list from the manager is returned
        /// unchanged.
        /// </summary>
        private List<CIPodEntity> AppendItem()
        {
            List<CIPodEntity> deviceList = CIPodManager.getInstence().GetIPodEntities();
            if (deviceList != null && deviceList.Count > 0)
            {
                deviceList = deviceList.Where(ip => ip.SerialNumber != Pod.DeviceInfo.SerialNumber && ip.IsUIShow && ip.IsMusicDBReady).ToList();
            }
            return deviceList;
        }

        /// <summary>
        /// Fills the grid's Copy to Device submenu and the toolbar device menu with one item per
        /// device, making separate MenuItem objects since a WPF element can have only one parent.
        /// The submenu is disabled and given zero height when no other device qualifies.
        /// </summary>
        private void AppendContextMenuItem(List<CIPodEntity> CIPodList)
        {
            DeviceList.Items.Clear();
            MenuToDevice.Items.Clear();
            if (CIPodList.Count > 0)
            {
                DeviceList.IsEnabled = true;
                DeviceList.Height = Delete.ActualHeight;
            }
            else
            {
                DeviceList.IsEnabled = false;
                DeviceList.Height = 0;
            }
            Style styleMenuItem = (Style)this.FindResource("PopupBorder"); ;

            foreach (CIPodEntity item in CIPodList)
            {
                DeviceList.Items.Add(CreateMenuItem(item));

                MenuToDevice.Items.Add(CreateMenuItem(item));
            }
        }

        /// <summary>
        /// The item's Tag holds the device's Indetify value, which OnNewitem_Click passes on as the
        /// destination key. The icon is chosen in order: wifi connection first, then IsIosDevice,
        /// then the generic image.
        /// </summary>
        private MenuItem CreateMenuItem(CIPodEntity p)
        {
            MenuItem item = new MenuItem();
            item.Header = p.DeviceName;
            item.VerticalContentAlignment = VerticalAlignment.Center;
            item.Click += new RoutedEventHandler(OnNewitem_Click);
            item.Tag = p.Indetify;

            StringBuilder sb = new StringBuilder();
            if (p.IsWifiConnection)
            {
                sb.Append("../Resource/Image/DeviceImg/wifi.png");
            }
            else if (p.IsIosDevice)
            {
                sb.Append("../Resource/Image/DeviceImg/iphone.png");
            }
            else
            {
                sb.Append("../Resource/Image/DeviceImg/pod.png");
            }
            System.Windows.Controls.Image IconImage = new System.Windows.Controls.Image();
            IconImage.Width = 14;
            IconImage.Height = 14;
            IconImage.Source = new BitmapImage(new Uri(sb.ToString(), UriKind.Relative));
            item.Icon = IconImage;
            return item;
        }

        /// <summary>
        /// Opens the device menu under the button on a left click only when another device
        /// qualifies, otherwise collapses it; opening raises MenuToDevice_Opened, which fills it.
        /// </summary>
        private void BorderToDevice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            List<CIPodEntity> deviceList = AppendItem();
            if (deviceList != null && deviceList.Count > 0)
            {
                MenuToDevice.PlacementTarget = this.BorderToDevice;
                MenuToDevice.Placement = PlacementMode.Bottom;
                MenuToDevice.IsOpen = true;
                MenuToDevice.Visibility = Visibility.Visible;
            }
            else
            {
                MenuToDevice.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies the selection to the device whose key the clicked item carries in Tag.
        /// </summary>
        private void OnNewitem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = null;
            if (sender is MenuItem)
            {
                mi = (MenuItem)sender;
                String infin = mi.Tag.ToString().Trim();
                ShowProgress(infin);
            }
        }

        private void OnTextBlockClick(object sender, MouseButtonEventArgs e)
        {
            TextBlock mi = null;
            if (sender is TextBlock)
            {
                mi = (TextBlock)sender;
                String infin = mi.Tag.ToString().Trim();
                ShowProgress(infin);
            }
        }

        /// <summary>
        /// Copies the selected rows from this device to destInfinity with CopyFileBetweenDevices in
        /// a modal progress window, always with the all-media category. A NullReferenceException
        /// while setting up or running the copy shows the ITIP053 message; any other exception is
        /// logged. With no selection the nothing-selected notice appears.
        /// </summary>
        private void ShowProgress(String destInfinity)
        {
            IList selectItems = DgPodData.SelectedItems;
            if (selectItems != null && selectItems.Count > 0)
            {
                try
                {
                    AbstractProgress copyMedia = new CopyFileBetweenDevices(Infinity.ToString(), destInfinity, selectItems, Nodes.Category_AllMedia, ParentWindow);
                    ProgressInfoFrm ImportProgress = new ProgressInfoFrm(copyMedia);
                    StatisticsTool.SetWindowOwner(ImportProgress, ParentWindow);
                    ImportProgress.ShowDialog();
                }
                catch (NullReferenceException)
                {
                    MessageFrm msgBox = new MessageFrm(ResourceHelper.getInstence().GetMessage("ITIP053"), false);
                    StatisticsTool.SetWindowOwner(msgBox, ParentWindow);
                    msgBox.ShowDialog();
                }
                catch (Exception err)
                {
                    ToolsHelper.SysLog.LogMessager.Init();
                    ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", err.StackTrace, err.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                }
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }
        }
    }
}
