/*
 * Drives the media-library page. It loads the library through the shared CommoniTunes instance and
 * splits its playlists into category menu entries and a second list of other playlists. It then
 * fills the bound track collection for whichever entry is chosen. Track rows are added in pages of
 * pageSize, and ChangeLoadTrackItems extends them from the libraryItems/cachesTracks pair; a
 * search swaps cachesTracks for its matches. Counts and sizes are summed on worker threads, and
 * collection changes go through the application dispatcher. Selected rows can be copied to a PC
 * folder or passed to an import window for a chosen device. ToDevicePlaylistMethod sends whole
 * playlists.
 */
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ToolsHelper.SysLog;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Userctl;
using TransferUI.View.Windows;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.WindowViewModel;
using CommoniTunes = TransferUI.Utilities.CommoniTunes;

namespace TransferUI.ViewModel.iTunesViewModel
{
    /// <summary>
    /// Page state: the current category kind (Distinguishedkind), three bound collections for menu
    /// entries, other playlists and track rows, and the paging cache that later pages are read
    /// from. Most work is split between a worker thread and a synchronous dispatcher call.
    /// </summary>
    public class iTunesLibraryViewModel : ViewModelBase
    {
        /// <summary>
        /// Parameterless signature shared by both loading events.
        /// </summary>
        public delegate void LoadingFinishedHandler();

        #region Fields

        /// <summary>
        /// When true, GetSelectedItems and GetSelectedTrackFiles also take cached tracks past the
        /// rows already loaded into ItunesTrackItems, so the selection is not limited to the
        /// visible pages.
        /// </summary>
        public bool IsAllCheck;
        public static bool IsAddedDataToiTunes;
        /// <summary>
        /// Chooses where ExportToPc writes: the drag folder when true, the transfer's export path
        /// when false. ExportToPc resets it to false after every export.
        /// </summary>
        private bool _isDragExport;
        private LoadingWindow _loadWin;
        /// <summary>
        /// Set once in the constructor from CheckItunesITLFile; when false, FirstTimeLoading loads
        /// nothing and leaves InitLibraryStatus false.
        /// </summary>
        private bool isITLFileExist;
        private bool _initLibraryStatus;
        private bool _isRefresh;
        /// <summary>
        /// Last entry passed to SwitchItunesLibraryContentItems. Search finds the playlist to
        /// filter by this entry's kind, and the export and import logs print its name.
        /// </summary>
        private iTunesLibraryPlaylistItemViewModel _currPlaylist;
        private Visibility _itemCountSizeVisible;
        private string _categoryName;
        private int _itemsCount;
        private long _itemsSize;
        private string _itemsTotalSize;
        private bool _toDeviceEnabled;
        private ICommand _refreshCommand;
        private ICommand _exportToPcCommand;
        private ICommand _toDeviceCommand;
        /// <summary>
        /// Number of playlist ids walked by LoadPlaylistTrackItems and ChangeLoadTrackItems, ids
        /// with no matching track included; it decides when the first page stops and where later
        /// pages start.
        /// </summary>
        private int loadCount;
        /// <summary>
        /// True after a search with text. It makes ChangeLoadTrackItems index cachesTracks by
        /// position instead of looking each playlist id up.
        /// </summary>
        private bool isSearch;
        /// <summary>
        /// True while LoadPlaylistTrackItems runs. A LoadFileCount loop that sees it true stops, so
        /// a count still running for an earlier playlist quits when a new switch starts.
        /// </summary>
        private bool isSwitch;
        private CommoniTunes _commoniTunes = CommoniTunes.getInstence();
        private string _searchString = string.Empty;
        private string _dragExportFolderPath = string.Empty;
        /// <summary>
        /// Starts at Music, so the first load preselects the Music category entry.
        /// </summary>
        private int _distinguishedkind = (int)PlaylistKindEnum.Music;
        private Visibility _damageImgVisibility = Visibility.Collapsed;
        private Visibility _isMusicPlaylistVisiable = Visibility.Collapsed;
        private Visibility _loadingCoverVisiable = Visibility.Collapsed;
        private Visibility _isHasData = Visibility.Collapsed;
        private ObservableCollection<iTunesLibraryPlaylistItemViewModel> _itunesMenuItems = new ObservableCollection<iTunesLibraryPlaylistItemViewModel>();
        private ObservableCollection<iTunesLibraryPlaylistItemViewModel> _itunesPlaylistItems = new ObservableCollection<iTunesLibraryPlaylistItemViewModel>();
        private ObservableCollection<iTunesLibraryTrackItemViewModel> _itunesTrackItems = new ObservableCollection<iTunesLibraryTrackItemViewModel>();
        /// <summary>
        /// Rows added per page. LoadPlaylistTrackItems and ChangeLoadTrackItems both page by this
        /// value.
        /// </summary>
        private int pageSize = 1000;
        /// <summary>
        /// Track ids of the playlist being shown, in playlist order. Its Count is the total that
        /// paging fills up to, and membership in it decides which tracks are counted or selected.
        /// </summary>
        private List<int> libraryItems = new List<int>();
        /// <summary>
        /// Tracks that later pages come from: the whole library track list after a switch, or only
        /// the matching tracks after a search.
        /// </summary>
        private List<Track> cachesTracks = new List<Track>();
        /// <summary>
        /// Held by each ChangeLoadTrackItems worker so that two page requests made close together
        /// append one after the other and do not read the same start index.
        /// </summary>
        private object loadLock = new object();

        #endregion

        #region 构造函数

        /// <summary>
        /// Raised on the UI thread at the end of every OnLoadDataEvent, whether or not the library
        /// loaded. The constructor subscribes the page's own reselect handler.
        /// </summary>
        public event LoadingFinishedHandler LoadingFinishedEvent;
        public event LoadingFinishedHandler FirstTimeLoadingFinishedEvent;

        /// <summary>
        /// IsDragExport is to set iTunes library isdrag to export,only ues once
        /// </summary>
        public bool IsDragExport
        {
            // Read by ExportToPcMethod for PrepareTransferWindow and by ExportToPc for choosing
            // the folder.
            get { return _isDragExport; }
            set { _isDragExport = value; }
        }
        /// <summary>
        /// when isdrag is true, need to set export to folder to option and disable change
        /// </summary>
        public string DragExportFolderPath
        {
            get { return _dragExportFolderPath; }
            set { _dragExportFolderPath = value; }
        }

        /// <summary>
        /// FirstTimeLoading sets this true whenever the library file existed and a load was
        /// attempted, even if the library came back null, and false when there was no file.
        /// </summary>
        public bool InitLibraryStatus
        {
            get { return _initLibraryStatus; }
            set { _initLibraryStatus = value; }
        }

        /// <summary>
        /// define if user clicked the refresh button
        /// </summary>
        public bool IsRefresh
        {
            // The backing field is set true by InitiTunesData and stays true; OnLoadDataEvent
            // passes it to LoadiTunesLib.
            get { return _isRefresh; }
            set { _isRefresh = value; }
        }

        /// <summary>
        /// The file check happens only here. A library file created after construction is not seen
        /// by FirstTimeLoading.
        /// </summary>
        public iTunesLibraryViewModel()
        {
            isITLFileExist = CheckItunesITLFile();
            LogMessager.WriteInfo("iTunes Library.itl file:" + isITLFileExist);
            // With this subscription, every refresh ends by reselecting the category that was
            // current before it.
            LoadingFinishedEvent += iTunesLibraryViewModel_LoadingFinishedEvent;

        }

        /// <summary>
        /// Finds the rebuilt menu entry whose kind equals Distinguishedkind, marks it selected and
        /// reloads its tracks. When no entry matches, nothing is selected and the track rows stay
        /// cleared from the refresh.
        /// </summary>
        void iTunesLibraryViewModel_LoadingFinishedEvent()
        {
            //when right down  return come back to this page 
            for (int i = 0; i < ItunesMenuItems.Count; i++)
            {
                // Matching is by kind rather than by reference because a refresh replaces every
                // entry object.
                if (ItunesMenuItems[i].DistinguishedKind == Distinguishedkind)
                {
                    ItunesMenuItems[i].IsSelected = true;
                    SwitchItunesLibraryContentItems(ItunesMenuItems[i]);
                    return;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Visible only when LoadFileCount or a search found at least one track or a non-zero size.
        /// </summary>
        public Visibility ItemCountSizeVisible
        {
            get { return _itemCountSizeVisible; }
            set
            {
                _itemCountSizeVisible = value;
                base.OnPropertyChanged("ItemCountSizeVisible");
            }
        }

        /// <summary>
        /// Raises no change notification. It records the kind of the chosen menu entry and drives
        /// reselection after refresh, the device category in GetToDeviceMenuCategory and the tip in
        /// GetNotSupportTipMessage.
        /// </summary>
        public int Distinguishedkind
        {
            get { return _distinguishedkind; }
            set { _distinguishedkind = value; }
        }

        /// <summary>
        /// Shown when the library could not be loaded and CommoniTunes reports IsDamage.
        /// </summary>
        public Visibility DamageImgVisibility
        {
            get { return _damageImgVisibility; }
            set
            {
                _damageImgVisibility = value;
                base.OnPropertyChanged("DamageImgVisibility");
            }
        }

        /// <summary>
        /// Visible for the synthetic playlist entry. Other categories collapse it unless the entry
        /// passed in is itself a music playlist.
        /// </summary>
        public Visibility IsMusicPlaylistVisiable
        {
            get { return _isMusicPlaylistVisiable; }
            set
            {
                _isMusicPlaylistVisiable = value;
                base.OnPropertyChanged("IsMusicPlaylistVisiable");
            }
        }

        /// <summary>
        /// Covers the page from InitiTunesData until OnLoadDataEvent has rebuilt the collections.
        /// </summary>
        public Visibility LoadingCoverVisiable
        {
            get { return _loadingCoverVisiable; }
            set
            {
                _loadingCoverVisiable = value;
                base.OnPropertyChanged("LoadingCoverVisiable");
            }
        }

        /// <summary>
        /// Visible when a load or search produced no tracks, collapsed when there is at least one.
        /// </summary>
        public Visibility IsHasData
        {
            get { return _isHasData; }
            set
            {
                _isHasData = value;
                base.OnPropertyChanged("IsHasData");
            }
        }

        /// <summary>
        /// The setter replaces the whole collection and notifies. LoadItunesMenuItems only appends
        /// to the existing one, so callers clear it first.
        /// </summary>
        public ObservableCollection<iTunesLibraryPlaylistItemViewModel> ItunesMenuItems
        {
            get { return _itunesMenuItems; }
            set
            {
                _itunesMenuItems = value;
                base.OnPropertyChanged("ItunesMenuItems");
            }
        }

        /// <summary>
        /// LoadMusicPlaylist assigns a new collection through this setter instead of adding to the
        /// old one.
        /// </summary>
        public ObservableCollection<iTunesLibraryPlaylistItemViewModel> ItunesPlaylistItems
        {
            get { return _itunesPlaylistItems; }
            set
            {
                _itunesPlaylistItems = value;
                base.OnPropertyChanged("ItunesPlaylistItems");
            }
        }

        /// <summary>
        /// Bound track rows. Selection is read from these rows, so only loaded pages can be
        /// selected one by one.
        /// </summary>
        public ObservableCollection<iTunesLibraryTrackItemViewModel> ItunesTrackItems
        {
            get { return _itunesTrackItems; }
            set
            {
                _itunesTrackItems = value;
                base.OnPropertyChanged("ItunesTrackItems");
            }
        }

        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                _categoryName = value;
                base.OnPropertyChanged("CategoryName");
            }
        }

        public int ItemsCount
        {
            get { return _itemsCount; }
            set
            {
                _itemsCount = value;
                base.OnPropertyChanged("ItemsCount");
            }
        }

        /// <summary>
        /// Sum of Track.Size over the counted tracks. ItemsTotalSize is its formatted text,
        /// recomputed at every addition.
        /// </summary>
        public long ItemsSize
        {
            get { return _itemsSize; }
            set
            {
                _itemsSize = value;
                base.OnPropertyChanged("ItemsSize");
            }
        }

        /// <summary>
        /// Formatted with two decimals by GetFileSizeString; ClearContent sets it to the plain text
        /// "0".
        /// </summary>
        public string ItemsTotalSize
        {
            get { return _itemsTotalSize; }
            set
            {
                _itemsTotalSize = value;
                base.OnPropertyChanged("ItemsTotalSize");
            }
        }

        /// <summary>
        /// Gates CheckToPlaylistState: when false, that method reports false without looking at
        /// playlists.
        /// </summary>
        public bool ToDeviceEnabled
        {
            get { return _toDeviceEnabled; }
            set
            {
                _toDeviceEnabled = value;
                base.OnPropertyChanged("ToDeviceEnabled");
            }
        }

        #endregion

        #region Commands

        public ICommand RefreshCommand
        {
            get
            {
                // Each read of the getter creates a new RelayCommand wrapping
                // RefreshCommandMethod.
                return new RelayCommand(param => RefreshCommandMethod());
            }
            set { _refreshCommand = value; }
        }

        public ICommand ExportToPcCommand
        {
            get
            {
                // Can-execute uses HasSelectedItem, so export is available only while at least one
                // loaded row is selected.
                return new RelayCommand(param => ExportToPcMethod(), param => HasSelectedItem(param));
            }
            set { _exportToPcCommand = value; }
        }

        public ICommand ToDeviceCommand
        {
            get
            {
                // Can-execute re-enumerates connected devices through CanImportToDevice every time
                // the command is queried.
                return new RelayCommand(param => ToDeviceiTunesMethod(), param => CanImportToDevice());
            }
            set { _toDeviceCommand = value; }
        }

        /// <summary>
        /// True only when the pod manager exists, lists at least one device, and a loaded row is
        /// selected; any other case is false.
        /// </summary>
        private bool CanImportToDevice()
        {
            CIPodManager podManager = CIPodManager.getInstence();
            if (podManager != null)
            {
                List<IPod> iPodList = podManager.GetAllCIPod();
                // A null device list counts the same as an empty one.
                if (iPodList != null && iPodList.Count > 0 && HasSelectedItem(null))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region First Time Loading

        /// <summary>
        /// First Time Loading
        /// </summary>
        public void FirstTimeLoading()
        {
            // With no library file nothing is loaded and the status stays false.
            if (isITLFileExist)
            {
                // Passes true, the same value a user refresh passes through _isRefresh.
                _commoniTunes.LoadiTunesLib(true);

                LogMessager.WriteInfo("Load iTunes library succeed");

                // The Library object is read back from the shared instance after loading.
                // Everything below works on this snapshot.
                Library itl = _commoniTunes.Library;
                if (itl != null)
                {
                    // Category entries: playlists whose kind is one of the nine media kinds
                    // listed, HomeVideo included.
                    List<Playlist> playListMenuItems = itl.Playlists.FindAll(p=> 
                        p.Distinguishedkind == (int)PlaylistKindEnum.Music ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Movie ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.HomeVideo ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.TVShow ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Book ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Ringtone ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Podcast ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.iTunesU ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Application                           
                        );
                    // All remaining playlists go to the second list. HomeVideo is excluded
                    // too, so a HomeVideo playlist appears only as a category.
                    List<Playlist> musicPlaylistItems = itl.Playlists.FindAll(p =>
                      p.Distinguishedkind != (int)PlaylistKindEnum.Music &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.HomeVideo &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Movie &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.TVShow &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Book &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Ringtone &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Podcast &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.iTunesU &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Application
                      );
                    // With no WPF Application object there is no dispatcher, so the collections
                    // are filled directly on the calling thread. Any exception is logged and
                    // dropped.
                    if (System.Windows.Application.Current == null)
                    {
                        LogMessager.WriteInfo("Application.Current is Null");
                        try
                        {
                            LogMessager.WriteInfo("Load iTunes Menu items !");
                            LoadItunesMenuItems(playListMenuItems);
                            LoadMusicPlaylist(musicPlaylistItems);
                            // Loads the entry for the current kind right away so tracks are shown
                            // without a click.
                            if (ItunesMenuItems != null && ItunesMenuItems.Count > 0)
                            {
                                iTunesLibraryPlaylistItemViewModel selectItem = ItunesMenuItems.ToList().Find(p => p.DistinguishedKind == Distinguishedkind);
                                LogMessager.WriteInfo("SwitchItunesLibraryContentItems Method." + "parameter :" + (selectItem != null ? selectItem.Name : ""));
                                if (selectItem != null)
                                {
                                    SwitchItunesLibraryContentItems(selectItem);
                                }
                            }
                            LogMessager.WriteInfo("---Step---:load itunes library over.");
                        }
                        catch
                        {
                            LogMessager.WriteInfo("Init iTunes Library Error, Application.Current Is Null.");
                        }
                        
                    }
                    else
                    {
                        // Dispatcher.Invoke is synchronous, so FirstTimeLoading returns only after
                        // the collections are rebuilt. Clearing first matters because
                        // LoadItunesMenuItems appends.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            //Clear content,,then reload content
                            ItunesMenuItems.Clear();
                            ItunesPlaylistItems.Clear();
                            ItunesTrackItems.Clear();
                            LoadItunesMenuItems(playListMenuItems);
                            LoadMusicPlaylist(musicPlaylistItems);
                            if (ItunesMenuItems != null && ItunesMenuItems.Count > 0)
                            {
                                iTunesLibraryPlaylistItemViewModel selectItem = ItunesMenuItems.ToList().Find(p => p.DistinguishedKind == Distinguishedkind);
                                if (selectItem != null)
                                {
                                    SwitchItunesLibraryContentItems(selectItem);
                                }
                            }
                        }));
                    }
                }
                else
                {
                    // A null library leaves the collections as they were and only switches the
                    // damage image.
                    if (_commoniTunes.IsDamage)
                    {
                        DamageImgVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        DamageImgVisibility = System.Windows.Visibility.Collapsed;
                    }
                    LogMessager.WriteInfo("----Error----:Load iTunesload itunes Library empty library is null");
                }

                // Set after either branch, so true means a load was attempted, not that it
                // succeeded.
                InitLibraryStatus = true;
            }
            else
            {
                InitLibraryStatus = false;
            }
        }
        #endregion

        #region Refresh The iTunes Library
        /// <summary>
        /// Refresh The iTunes Library
        /// </summary>
        public void InitiTunesData()
        {
            // The flag is never reset here, so every later OnLoadDataEvent also passes true.
            _isRefresh = true;
            // The cover is shown synchronously before the worker starts, so it is visible before
            // any reload begins. This needs a running Application, since Application.Current is
            // dereferenced.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                LoadingCoverVisiable = System.Windows.Visibility.Visible;
            }));
            OnLoadDataEvent();
        }
        /// <summary>
        /// Loads and filters the library on a named worker thread. It then rebuilds the
        /// collections, raises LoadingFinishedEvent and hides the cover in one synchronous
        /// dispatcher call. The thread is not marked as background, so it keeps the process alive
        /// until it ends.
        /// </summary>
        private void OnLoadDataEvent()
        {
            Thread t1 = new Thread(new ThreadStart(() =>
            {
                // Runs off the UI thread so a slow library read does not freeze the window.
                _commoniTunes.LoadiTunesLib(_isRefresh);//reload iTunes library

                Library itl = _commoniTunes.Library;
                if (itl != null)
                {
                    // Same filter as FirstTimeLoading, so on refresh HomeVideo playlists
                    // appear only as a category.
                    List<Playlist> playListMenuItems = itl.Playlists.FindAll(p =>
                        p.Distinguishedkind == (int)PlaylistKindEnum.Music ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Movie ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.HomeVideo ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.TVShow ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Book ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Ringtone ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Podcast ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.iTunesU ||
                        p.Distinguishedkind == (int)PlaylistKindEnum.Application
                        );
                    List<Playlist> musicPlaylistItems = itl.Playlists.FindAll(p =>
                      p.Distinguishedkind != (int)PlaylistKindEnum.Music &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.HomeVideo &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Movie &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.TVShow &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Book &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Ringtone &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Podcast &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.iTunesU &&
                      p.Distinguishedkind != (int)PlaylistKindEnum.Application
                      );
                    // One synchronous call does clear, rebuild and reselect, so the UI never shows
                    // a half-built menu between them.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        //Clear content,,then reload content
                        ItunesMenuItems.Clear();
                        ItunesPlaylistItems.Clear();
                        ItunesTrackItems.Clear();
                        LoadItunesMenuItems(playListMenuItems);
                        LoadMusicPlaylist(musicPlaylistItems);
                        // Raised before the cover is hidden, so the reselect handler loads tracks
                        // while the cover is still up.
                        if (LoadingFinishedEvent != null)
                        {
                            LoadingFinishedEvent();
                        }
                        // Hidden last, after the selected category's first page has been added.
                        LoadingCoverVisiable = Visibility.Collapsed;
                    }));
                }
                else
                {
                    // No library: only the damage image changes; the menu and track collections
                    // are left as they were.
                    if (_commoniTunes.IsDamage)
                    {
                        DamageImgVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        DamageImgVisibility = System.Windows.Visibility.Collapsed;
                    }
                    // Listeners still get the finished event on this path, so the cover is always
                    // removed.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (LoadingFinishedEvent != null)
                        {
                            LoadingFinishedEvent();
                        }
                        // Calling Invoke from the dispatcher's own thread runs the action inline,
                        // so this nested call does not wait on itself.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            LoadingCoverVisiable = Visibility.Collapsed;
                        }));
                    }));
                }
            })) { Name = "iTunes_LibView" };
            // Returns at once; callers must not assume the collections are rebuilt when this
            // method returns.
            t1.Start();
        }
        #endregion

        #region Load iTunes Library items method:  LoadItunesMenuItems()/LoadMusicPlaylist()/LoadPlaylistTrackItems()
        //Load All tracks in itunes library 
        private void LoadAllTracks(List<Track> list)
        {
            // Adds a row for every library track in one pass, with no paging and no count, size or
            // IsHasData update, unlike LoadPlaylistTrackItems.
            foreach (Track item in list)
            {
                iTunesLibraryTrackItemViewModel music = new iTunesLibraryTrackItemViewModel(item);
                ItunesTrackItems.Add(music);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no rows of kind 0 that are not master
        /// playlists; callers test for null.
        /// </summary>
        public List<iTunesLibraryPlaylistItemViewModel> GetUserPlaylist()
        {
            List<iTunesLibraryPlaylistItemViewModel> retList = null;
            if (ItunesPlaylistItems != null && ItunesPlaylistItems.Count > 0)
            {
                // Kind 0 entries are the ones LoadMusicPlaylist gives the new-playlist style;
                // master playlists are left out.
                IEnumerable<iTunesLibraryPlaylistItemViewModel> selectedList = ItunesPlaylistItems.Where(p => p.IsMaster == false && p.DistinguishedKind == 0);
                if (selectedList != null && selectedList.Count() > 0)
                {
                    retList = selectedList.ToList();
                }
            }
            return retList;
        }

        #region LoadMusicPlaylist
        //Load all user playlist in itunes library in iTunes music category
        private void LoadMusicPlaylist(List<Playlist> musicPlaylistItems)
        {
            LogMessager.WriteInfo("load itunes music playlist");
            // Null or empty input leaves ItunesPlaylistItems untouched; the dispatcher paths
            // cleared it beforehand.
            if (musicPlaylistItems != null && musicPlaylistItems.Count > 0)
            {
                List<iTunesLibraryPlaylistItemViewModel> tempItems = new List<iTunesLibraryPlaylistItemViewModel>();
                foreach (Playlist item in musicPlaylistItems)
                {
                    iTunesLibraryPlaylistItemViewModel playlistite = new iTunesLibraryPlaylistItemViewModel(item);
                    // The style key tells kind 0 entries apart from other playlists in the view.
                    if (item.Distinguishedkind == 0)
                    {
                        playlistite.StyleResourceKey = "ItunesLibraryNewPlaylistStyle";
                    }
                    else
                    {
                        playlistite.StyleResourceKey = "ItunesLibraryDeviceMusicPlaylistStyle";
                    }
                    // SwitchItunesLibraryContentItems reads this to keep the playlist panel
                    // visible when such an entry is opened.
                    playlistite.IsMusicPlaylist = true;
                    tempItems.Add(playlistite);
                }
                // OrderByDescending is stable, so entries of equal kind keep library order: kinds
                // 0, 3, 0 become 3, 0, 0. The first entry after sorting is then preselected.
                ItunesPlaylistItems = new ObservableCollection<iTunesLibraryPlaylistItemViewModel>(tempItems.OrderByDescending(p => p.DistinguishedKind).ToList());

                //select the first type library playlist, but not music
                ItunesPlaylistItems[0].IsSelected = true;
            }
        }
        #endregion
        #region LoadItunesMenuItems
        private void LoadItunesMenuItems(List<Playlist> playListMenuItems)
        {
            // Null or empty input adds nothing, including the synthetic Playlist entry.
            if (playListMenuItems != null && playListMenuItems.Count > 0)
            {
                // Sums the number of track ids across the category playlists. The sum feeds the
                // synthetic entry's count below.
                int playCount = 0;  
                foreach (var menuItem in playListMenuItems)
                {
                    playCount += menuItem.Items.Count;
                }
                // Entries are appended in library order; the switch only sets style keys and the
                // Music preselect.
                foreach (var item in playListMenuItems)
                {
                    iTunesLibraryPlaylistItemViewModel playlistitem = new iTunesLibraryPlaylistItemViewModel(item);

                    switch (item.Distinguishedkind)
                    {
                        case (int)PlaylistKindEnum.Music:
                            // The Music entry is preselected only while the current kind is still
                            // Music, so a reload does not select it over another category.
                            if (Distinguishedkind == (int)PlaylistKindEnum.Music)
                            {
                                playlistitem.IsSelected = true;
                            }
                            playlistitem.StyleResourceKey = "ItunesLibraryMusicStyle";
                            break;
                        case (int)PlaylistKindEnum.Movie:
                            playlistitem.StyleResourceKey = "ItunesLibraryMovieStyle";
                            break;
                        case (int)PlaylistKindEnum.HomeVideo:
                            playlistitem.StyleResourceKey = "ItunesLibraryHomeVideoStyle";
                            break;
                        case (int)PlaylistKindEnum.TVShow:
                            playlistitem.StyleResourceKey = "ItunesLibraryTvShowStyle";
                            break;
                        case (int)PlaylistKindEnum.Book:
                            playlistitem.StyleResourceKey = "ItunesLibraryBooksStyle";
                            break;
                        case (int)PlaylistKindEnum.Ringtone:
                            playlistitem.StyleResourceKey = "ItunesLibraryRingTonePlaylistStyle";   
                            break;
                        case (int)PlaylistKindEnum.Podcast:
                            playlistitem.StyleResourceKey = "ItunesLibraryPodcastStyle";
                            break;
                        case (int)PlaylistKindEnum.iTunesU:
                            playlistitem.StyleResourceKey = "ItunesLibraryItunesUStyle";
                            break;
                        case (int)PlaylistKindEnum.Application:
                            playlistitem.StyleResourceKey = "ItunesLibraryAppsStyle";
                            break;
                    }
                    // Appends to whatever the collection already holds, so callers must clear it
                    // before a reload.
                    ItunesMenuItems.Add(playlistitem);
                }
                //Insert Playlist  to ItunesMenuItems               
                iTunesLibraryPlaylistItemViewModel playlistviewItem = new iTunesLibraryPlaylistItemViewModel();
                // A view model made with the parameterless constructor, filled by hand below,
                // stands for the playlist panel rather than a single library playlist.
                playlistviewItem.IsSelected = false;
                int playFactCount = 0;
                CommoniTunes comon = CommoniTunes.getInstence();
                // PlayListMediaCount is the library's playlist count minus playCount. For example,
                // 20 playlists and category playlists holding 5 and 3 ids give 20 - 8 = 12.
                // Library is read without a null check; both callers reach here only after finding
                // the library non-null.
                playFactCount = comon.Library.Playlists.Count - playCount;
                
                playlistviewItem.PlayListMediaCount = playFactCount;
                // The display name is looked up by resource key.
                playlistviewItem.Name = LanguageResManager.GetResourceValue("ItunesLibrary_id_2");
                playlistviewItem.PlaylistId = 0;
                playlistviewItem.PlaylistPersistentId = "-2";
                // SwitchItunesLibraryContentItems recognises this entry by its Playlist kind and
                // then loads the selected entry of ItunesPlaylistItems.
                playlistviewItem.DistinguishedKind = (int)PlaylistKindEnum.Playlist;
                playlistviewItem.Music = "";
                playlistviewItem.StyleResourceKey = "ItunesLibraryPlaylistStyle";
                playlistviewItem.IsTvShow = false;
                playlistviewItem.IsVisible = false;
                // Index 1 is always valid here because the guard above ensures at least one
                // category entry was added. The synthetic entry sits second, after the first
                // category from the library.
                ItunesMenuItems.Insert(1, playlistviewItem);
            }
        }
        #endregion

        /// <summary>
        /// Central loader for a menu or playlist entry. It records the entry, clears the track
        /// rows, sets CategoryName and the current kind, then loads by kind. It is called on the UI
        /// thread by the refresh handler and the view, and directly by FirstTimeLoading.
        /// </summary>
        public void SwitchItunesLibraryContentItems(iTunesLibraryPlaylistItemViewModel playlistItemVM)
        {
            LogMessager.WriteInfo("Loading iTunes contents");
            // Stored before anything can fail, so search and export logging see the new entry even
            // if loading throws below.
            _currPlaylist = playlistItemVM;
            CommoniTunes commiTunes = CommoniTunes.getInstence();
            Library lib = commiTunes.Library;
            // A null library is only logged; the dereferences further down happen inside the try
            // block and are caught there.
            if (lib == null)
            {
                LogMessager.WriteInfo("-----error----:load itunes library error while switch itunes library page.");
            }
            // Rows are cleared through the dispatcher when one exists, and directly on the calling
            // thread otherwise.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ItunesTrackItems != null && ItunesTrackItems.Count > 0)
                    {
                        // Each row is deselected before the collection is cleared.
                        for (int i = 0; i < ItunesTrackItems.Count; i++)
                        {
                            ItunesTrackItems[i].IsSelected = false;
                        }
                        ItunesTrackItems.Clear();
                    }
                }));
            }
            else
            {
                // Without an Application object the same deselect-and-clear runs directly; here it
                // also runs on an empty collection, which is harmless.
                if (ItunesTrackItems != null)
                {
                    for (int i = 0; i < ItunesTrackItems.Count; i++)
                    {
                        ItunesTrackItems[i].IsSelected = false;
                    }
                    ItunesTrackItems.Clear();
                }
            }           
            // May be overwritten below by the name of the selected playlist when the synthetic
            // entry is chosen.
            CategoryName = playlistItemVM.Name;
            // The kind changes only when the argument is one of the menu entries themselves
            // (reference equality). A playlist entry from ItunesPlaylistItems leaves
            // Distinguishedkind unchanged.
            foreach (var item in ItunesMenuItems)
            {
                if (item == playlistItemVM)
                {
                    Distinguishedkind = playlistItemVM.DistinguishedKind;
                }
            }
            try
            {
                //PlaylistKindEnum.LibraryTracks == -1: (int)PlaylistKindEnum.Playlist == -2
                if (playlistItemVM.DistinguishedKind == (int)PlaylistKindEnum.LibraryTracks)
                {
                    // All-tracks view: the playlist panel is hidden and every library track is
                    // added at once through LoadAllTracks.
                    IsMusicPlaylistVisiable = Visibility.Collapsed;
                    LogMessager.WriteInfo("Load iTunes All Tracks!Track Count:" + lib.Tracks.Count);
                    LoadAllTracks(lib.Tracks);
                }
                else if (playlistItemVM.DistinguishedKind == (int)PlaylistKindEnum.Playlist)
                {
                    // Every selected playlist entry is loaded in turn. LoadPlaylistTrackItems
                    // clears first, so the last selected entry is what remains.
                    IsMusicPlaylistVisiable = Visibility.Visible;
                    foreach (var item in ItunesPlaylistItems)
                    {
                        if (item.IsSelected)
                        {
                            CategoryName = item.Name;
                            ItemsCount = item.PlayListMediaCount;
                            Playlist selectedPlaylist = item._playList;
                            LoadPlaylistTrackItems(lib.Tracks, selectedPlaylist);
                        }
                    }
                }
                else
                {
                    // Only entries that are not music playlists hide the panel; a music playlist
                    // entry leaves its state unchanged.
                    if (playlistItemVM.IsMusicPlaylist == false)
                    {
                        IsMusicPlaylistVisiable = Visibility.Collapsed;
                    }
                    // Matched on kind and name. With no match the playlist is null, and
                    // LoadPlaylistTrackItems only clears counts and rows.
                    Playlist selectedPlaylist = lib.Playlists.Find(p => p.Distinguishedkind == playlistItemVM.DistinguishedKind 
                                                                    && p.Name == playlistItemVM.Name);
                    LoadPlaylistTrackItems(lib.Tracks, selectedPlaylist);
                }
                LogMessager.WriteInfo("Loading iTunes contents end!");
            }catch(Exception ex)
            {
                LogMessager.WriteInfo("Stack:" + ex.StackTrace + ",Message:" + ex.Message);
            }
        }

        /// <summary>
        /// Resets counts and rows, stores the playlist ids and the track list as the paging cache,
        /// and adds the first page on the UI thread. It then starts LoadFileCount to total the
        /// whole playlist.
        /// </summary>
        private void LoadPlaylistTrackItems(List<Track> TrackList, Playlist selectedPlaylist)
        {
            // Setting this first makes any LoadFileCount loop still running for the previous
            // playlist stop.
            isSwitch = true; //need to refresh count size
            isSearch = false; //from switch,not from search
            // Runs even when selectedPlaylist is null, so a missing playlist still leaves an
            // empty, zeroed view.
            ClearContent();
            LogMessager.WriteInfo("Load iTunes Playlist Tracks!");
            if (selectedPlaylist != null)
            {
                // Reset here so the first page starts at the playlist's first id.
                loadCount = 0;
                // Holds a reference to the playlist's own id list, not a copy; search later
                // reassigns the same list.
                libraryItems = selectedPlaylist.Items;
                cachesTracks = TrackList;
                // Made visible early when there is anything to count; LoadFileCount sets the final
                // state when it finishes.
                if (libraryItems.Count > 0 && TrackList.Count > 0)
                {
                    ItemCountSizeVisible = Visibility.Visible;
                }
                // With no Application object no rows are added, but the count below still runs.
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var item in selectedPlaylist.Items)
                        {
                            // Each id is looked up by a linear scan of TrackList, so the first
                            // page costs up to ids × tracks comparisons.
                            Track trackItem = TrackList.Find(p => p.Trackid == item);
                            if (trackItem != null)
                            {
                                // The check runs before the add and before the counter increases,
                                // so ids at positions 0 through pageSize - 1 are added. With
                                // pageSize 1000 that is up to 1000 rows. Ids without a track still
                                // advance the counter.
                                if (loadCount >= pageSize)
                                {
                                    break;
                                }
                                iTunesLibraryTrackItemViewModel trackitem = new iTunesLibraryTrackItemViewModel(trackItem);
                                ItunesTrackItems.Add(trackitem);
                            }
                            // Missing ids also count, so a playlist with many dangling ids shows
                            // fewer rows on the first page.
                            loadCount++;
                        }
                        // IsHasData is set only here, after the first page, and only on the
                        // dispatcher path.
                        if (ItunesTrackItems != null)
                        {
                            if (ItunesTrackItems.Count == 0)
                            {
                                IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                // Preselecting the first row enables the export and to-device
                                // commands straight away.
                                ItunesTrackItems.First().IsSelected = true;
                                IsHasData = Visibility.Collapsed;
                            }
                        }

                    }));
                }
                // Cleared before starting the count thread so that its loop does not exit on its
                // first check.
                isSwitch = false;
                // Counts the whole playlist, not just the loaded page, so the totals shown cover
                // rows not added yet.
                LoadFileCount(TrackList);
            }
        }
        #endregion

        #region LoadFileCount

        /// <summary>
        /// Counts the tracks whose id is in libraryItems and sums their sizes on a new thread.
        /// Property setters raise change events from that thread. Contains is a linear search, so
        /// cost is tracks × ids.
        /// </summary>
        private void LoadFileCount(List<Track> TrackList)
        {
            Thread t1 = new Thread(new ThreadStart(() =>
            {
                // Both totals restart at zero for each count.
                ItemsCount = 0;
                ItemsSize = 0;

                if (TrackList != null && TrackList.Count > 0)
                {
                    foreach (var item in TrackList)
                    {
                        // Stops early when a newer switch has begun, leaving partial totals that
                        // the new count resets.
                        if (isSwitch == true)
                        {
                            break;
                        }
                        // With ids {4, 9} and tracks 4 and 9 of 3,000,000 and 5,000,000 bytes,
                        // ItemsCount ends at 2 and ItemsSize at 8,000,000.
                        if (libraryItems.Contains(item.Trackid))
                        {
                            ItemsCount += 1;
                            ItemsSize += item.Size;
                            // The text is recomputed at every match, so it updates while counting
                            // runs.
                            ItemsTotalSize = ToolsHelperView.GetFileSizeString(ItemsSize, 2, true);
                        }
                    }
                }
                // Hidden only when nothing was counted; a single zero-byte track still counts and
                // shows the line.
                if (ItemsCount == 0 && ItemsSize == 0)
                {
                    ItemCountSizeVisible = Visibility.Collapsed;
                }
                else
                {
                    ItemCountSizeVisible = Visibility.Visible;
                }
            }));
            t1.Start();
        }

        #endregion

        #region ChangeLoadTrackItems

        /// <summary>
        /// change load track items / 
        /// </summary>
        public void ChangeLoadTrackItems()
        {
            // An empty or null cache means there is nothing to page through.
            if (cachesTracks == null || cachesTracks.Count == 0)
            {
                return;
            }
            // Works on a new thread and adds each row through a synchronous dispatcher call, so
            // the UI stays responsive during long pages.
            Thread t1 = new Thread(new ThreadStart(() =>
            {
                // Stops once the rows reach the playlist's id count. That count is the bound in
                // both normal and search mode.
                if (ItunesTrackItems.Count >= libraryItems.Count)
                {
                    return;
                }
                // The lock covers the whole page, so a second request waits and then starts from
                // the new row count.
                lock (loadLock) //avoid multi thread operate on the same resource
                {
                    // The end index is fixed at the start while rows are added during the loop.
                    // For example, with 1001 rows and pageSize 1000, indexes 1001 through 2000 are
                    // tried.
                    int totalCount = ItunesTrackItems.Count + pageSize;
                    for (int i = ItunesTrackItems.Count; i < totalCount; i++)
                    {
                        if (i < libraryItems.Count)
                        {
                            // In search mode cachesTracks already holds only the matches in order,
                            // so position i is the i-th match. Adding stops at the match count
                            // even though the loop bound is the playlist size.
                            if (isSearch == true)
                            {
                                // With 3 matches in a 500-id playlist, only indexes 0, 1 and 2 add
                                // rows; the rest are skipped.
                                if (i < cachesTracks.Count)
                                {
                                    // Invoke blocks until the action has run, so the captured i is
                                    // read before the loop moves on.
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        Track trackItem = cachesTracks[i];
                                        iTunesLibraryTrackItemViewModel trackitem = new iTunesLibraryTrackItemViewModel(trackItem);
                                        ItunesTrackItems.Add(trackitem);
                                    }));
                                }
                            }
                            else
                            {
                                // Normal mode: the next id not yet walked (at loadCount) is looked
                                // up in the library track list, and ids with no track are skipped.
                                if (loadCount >= libraryItems.Count)
                                {
                                    break;
                                }
                                int trackId = libraryItems[loadCount];
                                loadCount++;
                                Track track = cachesTracks.Find(p => p.Trackid == trackId);
                                if (track != null)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        iTunesLibraryTrackItemViewModel trackitem = new iTunesLibraryTrackItemViewModel(track);
                                        ItunesTrackItems.Add(trackitem);
                                    }));
                                }
                            }
                        }
                    }
                }
            }));
            t1.Start();
        }
        #endregion
        /// <summary>
        /// Zeroes the totals and removes all rows. Callers then refill both, so the view never
        /// mixes old and new content.
        /// </summary>
        private void ClearContent()
        {
            ItemsCount = 0;
            ItemsSize = 0;
            // Plain text, not passed through the size formatter.
            ItemsTotalSize = "0";
            if (ItunesTrackItems != null)
            {
                // Rows are cleared on the dispatcher when an Application exists, so this may be
                // called from a worker thread.
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ItunesTrackItems.Clear();
                    }));
                }
                else
                {
                    ItunesTrackItems.Clear();
                }
            }
        }

        /// <summary>
        /// Returns whether the library file at UtilTool's path exists, and logs the path when it
        /// does not.
        /// </summary>
        private bool CheckItunesITLFile()
        {
            bool returnVal = false;
            string itunesPath = UtilTool.GetiTunesLibraryItlFilePath();
            if (!System.IO.File.Exists(itunesPath))
            {
                LogMessager.WriteInfo("itunes itl file not exist:" + itunesPath);
                if (System.IO.File.Exists(itunesPath))
                {
                    returnVal = true;
                }
                
            }
            else
            {
                returnVal = true;
            }
            return returnVal;
        }

         #region 搜索音乐数据

        /// <summary>
        /// 搜索音乐数据
        /// </summary>
        public void SearchData(string searchText)
        {
            // The query is lowered once here. Search compares it against lowered track fields,
            // which makes matching case-insensitive. A null argument throws here.
            _searchString = searchText.ToLower();
            // The modal loading window opens only when CheckIsSearch reports there is something to
            // load.
            if (CheckIsSearch())
            {
                // OnSearchiTunesLibrary is subscribed to the window's LoadDataEvent. Its worker
                // closes _loadWin when it finishes, which ends ShowDialog.
                _loadWin = new LoadingWindow(TipsType.Delete);
                MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                {
                    // The window is tagged with the current device's serial number when one is
                    // known.
                    _loadWin.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                string tipTitle = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadWin.SetLoadingTips(tipTitle);
                _loadWin.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSearchiTunesLibrary);
                // Blocks the caller until the search worker closes the window.
                _loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// Decides whether a search pass is needed. The answer is always true for a non-empty
        /// query, and true for an empty query only when the shown row count differs from the
        /// playlist's id count.
        /// </summary>
        private bool CheckIsSearch()
        {
            CommoniTunes commiTunes = CommoniTunes.getInstence();
            Library lib = commiTunes.Library;
            if (lib != null && lib.Playlists != null && _currPlaylist != null)
            {
                // The playlist is found by kind and name, so the playlist on screen is the one
                // checked.
                Playlist currPlaylist = lib.Playlists.Find(p => p.Distinguishedkind == _currPlaylist.DistinguishedKind
                                                             && p.Name == _currPlaylist.Name);
                if (currPlaylist != null)
                {
                    if (currPlaylist.Items != null)
                    {
                        int dataCount = currPlaylist.Items.Count;
                        if (dataCount > 0)
                        {
                            if (string.IsNullOrEmpty(_searchString))
                            {
                                // With an empty query, a 2500-id playlist showing 1001 rows
                                // returns true, so the search pass restores the unfiltered first
                                // page.
                                if (dataCount != ItunesTrackItems.Count)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return false;
            
        }
        private void OnSearchiTunesLibrary()
        {
            // The search runs on its own thread while the modal loading window is open.
            Thread t1 = new Thread(new ThreadStart(() =>
            {
                // Rows are cleared first, so the count comparison below always sees zero rows.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ItunesTrackItems.Clear();
                }));
                CommoniTunes commiTunes = CommoniTunes.getInstence();
                Library lib = commiTunes.Library;
                // Matched on kind and name, as SwitchItunesLibraryContentItems does, so the
                // playlist on screen is the one filtered.
                Playlist selectedPlaylist = lib.Playlists.Find(p => p.Distinguishedkind == _currPlaylist.DistinguishedKind
                                                                && p.Name == _currPlaylist.Name);
                // Empty query: any non-empty playlist is reloaded through LoadPlaylistTrackItems,
                // which does its own dispatching from this thread.
                if (string.IsNullOrEmpty(_searchString))
                {
                    if (selectedPlaylist != null && selectedPlaylist.Items != null && selectedPlaylist.Items.Count != ItunesTrackItems.Count)
                    {
                        LoadPlaylistTrackItems(lib.Tracks, selectedPlaylist);
                    }
                }
                else
                {
                    // Totals restart before counting matches, since each match adds to them.
                    ItemsCount = 0;
                    ItemsSize = 0;
                    if (selectedPlaylist != null && selectedPlaylist.Items != null)
                    {
                        // Switches ChangeLoadTrackItems to position-based reads of the match list.
                        isSearch = true;
                        // Reassigned to the full playlist ids, so the page-filling loop keeps the
                        // playlist size as its bound while reading only matches.
                        libraryItems = selectedPlaylist.Items;
                        List<Track> searchlist = new List<Track>();
                        foreach (var item in lib.Tracks)
                        {
                            // Only tracks in the playlist are tested; the loop follows library
                            // track order, not playlist order.
                            if (selectedPlaylist.Items.Contains(item.Trackid))
                            {
                                // A track matches when its album, artist or name contains the
                                // query. For example, "love" matches a name of "Lovesong" after
                                // both are lowered.
                                if (item.Album.ToLower().Contains(_searchString) || item.Artist.ToLower().Contains(_searchString)
                                    || item.Name.ToLower().Contains(_searchString))
                                {
                                    ItemsCount += 1;
                                    ItemsSize += item.Size;
                                    ItemsTotalSize = ToolsHelperView.GetFileSizeString(ItemsSize, 2, true);
                                    searchlist.Add(item);
                                }
                            }
                        }
                        // The match list becomes the paging cache, so GetSelectedItems with
                        // IsAllCheck reads matches too.
                        cachesTracks = searchlist;
                        if (cachesTracks != null)
                        {
                            if (cachesTracks.Count == 0)
                            {
                                IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                IsHasData = Visibility.Collapsed;
                            }
                        }
                        // Hidden when nothing matched, shown otherwise, just as LoadFileCount
                        // does.
                        if (ItemsCount == 0 && ItemsSize == 0)
                        {
                            ItemCountSizeVisible = Visibility.Collapsed;
                        }
                        else
                        {
                            ItemCountSizeVisible = Visibility.Visible;
                        }
                        // Adds the first page of matches through the normal paging method.
                        ChangeLoadTrackItems();

                    }
                }
                // The loading window closes on every path, including when nothing was reloaded.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        _loadWin.Close();
                    }
                }));
            }));
            t1.Start();
        }
        #endregion

        #region Transfer functions: ExportToPC/ToDeviceiTunesMethod/ToDevicePlaylistMethod

        /// <summary>
        /// Export iTunes Library Music to PC
        /// </summary>
        public void ExportToPcMethod()
        {
            // Re-checks the selection because this public method can be called without the
            // command's can-execute check.
            bool hasSelectedItem = this.HasSelectedItem(null);
            if (!hasSelectedItem)
            {
                return;
            }
            SingleTransfer transfer = SingleTransfer.GetInstance();
            transfer.TransferType = OperatingType.toPC;
            // Copying starts only when PrepareTransferWindow returns true.
            bool prepareStatus = transfer.PrepareTransferWindow(this.IsDragExport);

            if (prepareStatus)
            {
                // The copy worker starts before the transfer window is shown, so progress calls
                // can arrive while it opens.
                this.ExportToPc();
                transfer.ShowTransferWindow();
            }

        }

        private void ExportToPc()
        {
            // On a new thread it gathers the selection, reports the item count, picks the folder,
            // checks free space and copies each file. It then completes the transfer and resets
            // the drag state.
            Thread t1 = new Thread(new ThreadStart(() =>
            {
                SingleTransfer transfer = SingleTransfer.GetInstance();

                // Taken once at the start; rows selected after this point are not exported.
                List<iTunesLibraryTrackItemViewModel> tempItems = GetSelectedItems();
                // The item count is reported before any copying so the transfer window can size
                // its progress.
                transfer.PrepareData(tempItems.Count());
                transfer.PrepareDataComplted();

                //change windown : wait
                transfer.OnCurrentState(LanguageResManager.GetResourceValue("ItunesLibrary_id_4"), MenuItemCategory.Music);
                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("ItunesLibrary_id_4"));

                // Stays null for a drag export with no folder set; the copy loop is then skipped,
                // but the transfer is still completed.
                string exportPath = null;
                if (_isDragExport)
                {
                    if (!string.IsNullOrEmpty(_dragExportFolderPath))
                    {
                        exportPath = _dragExportFolderPath;
                    }
                }
                else
                {
                    exportPath = transfer.GetExportPath(MenuItemCategory.ItunesLibrary);
                }

                if (tempItems != null && tempItems.Count > 0)
                {
                    bool pcExistSpace = true;

                    //CheckDriveFreeSpace
                    LogMessager.WriteInfo("Check drive free space!");
                    // Compares free space on the target drive against the total Size of all
                    // selected items.
                    pcExistSpace = ToolsHelperView.CheckDriveFreeSpace(exportPath, tempItems.Sum(p => p.Size));

                    if (pcExistSpace)
                    {
                        LogMessager.WriteInfo("iTunesLibraryViewModel Export directory:" + exportPath);
                        LogMessager.WriteInfo(string.Format("--------------Export selected {0} to pc ,SelectedCount:{1}",
                            _currPlaylist !=null?_currPlaylist.Name:"" ,tempItems.Count() + "-------------------------"));

                        // With no folder, files are not copied, yet the transfer is still marked
                        // complete below.
                        if (!string.IsNullOrEmpty(exportPath))
                        {
                            foreach (var item in tempItems)
                            {
                                transfer.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_14") + item.Name + "...");

                                // The target starts as the source file's own name in the export
                                // folder.
                                string exportFullPath = System.IO.Path.Combine(exportPath, System.IO.Path.GetFileName(item.Location));
                                //make sure there is no same name
                                string nameItem = System.IO.Path.GetFileNameWithoutExtension(item.Location);
                                string extentionItem = System.IO.Path.GetExtension(item.Location);
                                int j = 1;
                                // Appends a counter until the name is free: if "song.mp3" exists
                                // it tries "song(1).mp3", then "song(2).mp3", so existing files
                                // are never overwritten.
                                while(System.IO.File.Exists(exportFullPath))
                                {
                                    string temName = nameItem + string.Format("({0})", j);
                                    exportFullPath = System.IO.Path.Combine(exportPath, temName + extentionItem);
                                    j++;                                    
                                }
                                try
                                {
                                    // A missing source file is only logged; the item is still
                                    // reported completed below.
                                    if (System.IO.File.Exists(item.Location))
                                    {
                                        System.IO.File.Copy(item.Location, exportFullPath);
                                    }
                                    else
                                    {
                                        LogMessager.WriteInfo(string.Format("File {0} notExist!", item.Location));
                                    }
                                    
                                }catch(System.IO.IOException ioexp)
                                {
                                    LogMessager.WriteInfo("copy file from itunes to pc failed:" + ioexp.ToString());
                                }catch(Exception exp)
                                {
                                    LogMessager.WriteInfo("Stack:" + exp.StackTrace + ",message:" + exp.Message);
                                }
                               
                                // Reported for every item, failed or not, so the progress always
                                // reaches the item count.
                                transfer.OneItemCompleted(item.Name);
                            }
                            // The desktop is refreshed only when the drag folder is the desktop. A
                            // non-drag export has an empty drag path and never triggers it.
                            if (_dragExportFolderPath == System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))
                            {
                                ToolsHelperView.RefreshDeskTop();
                            }
                        }
                    }
                    else
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                        LogMessager.WriteInfo(LanguageResManager.GetResourceValue("Common_id_16"));
                    }
                }
                // Called even when nothing was selected or the drive was full, so the transfer
                // window always finishes.
                transfer.TransferCompleted(_isDragExport);
                //reset values
                LogMessager.WriteInfo("iTunesLibraryViewModel Export to pc compelted!");
                // Cleared so the next export defaults to the transfer's own path unless a drag
                // sets these again.
                _isDragExport = false;
                _dragExportFolderPath = string.Empty;
            }));
            t1.Start();
        }
        /// <summary>
        /// Sends whole user playlists to a device. It picks the device (a selector when several are
        /// connected, the first one when one is), lets the user pick playlists, maps each to
        /// existing file paths, and opens the import window.
        /// </summary>
        public void ToDevicePlaylistMethod()
        {
            MainViewManager mainViewManager = MainViewManager.getInstence();
            // Zero devices skips everything and only shows the no-device message.
            int iPodCount = mainViewManager.CheckConnectionDevices();
            if (iPodCount > 0)
            {
                IPod targetiPod = null;
                // With several devices the user picks one; cancelling leaves no target and the
                // method ends.
                if (iPodCount > 1)
                {
                    DeviceSelViewModel devicesel4VM = new DeviceSelViewModel(null);
                    DeviceSelWindow devicesel4Win = new DeviceSelWindow();
                    devicesel4Win.DataContext = devicesel4VM;
                    devicesel4Win.Owner = mainViewManager.MainWindowObject as Window;
                    devicesel4Win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    devicesel4Win.ShowDialog();
                    if (devicesel4Win.Result)
                    {
                        targetiPod = devicesel4VM.GetSelectDeviceIPod();
                    }
                    else
                    {
                        targetiPod = null;
                    }
                }
                else if (iPodCount == 1)
                {
                    // The connection count said one device, but the target is taken from the pod
                    // manager's list, and an empty list ends the method.
                    List<IPod> iPodList = CIPodManager.getInstence().GetAllCIPod();
                    if (iPodList != null && iPodList.Count > 0)
                    {
                        targetiPod = iPodList.First();
                    }
                    else
                    {
                        targetiPod = null;
                    }
                }

                // Every step below needs a chosen device.
                if (targetiPod != null)
                {
                    // Null or empty means no kind-0 user playlists, and the method ends without a
                    // message.
                    List<iTunesLibraryPlaylistItemViewModel> userPlaylist = GetUserPlaylist();
                    LogMessager.WriteInfo(string.Format("ToDevicePlaylistMethod (),userPlaylist Count:{0}", userPlaylist != null ? userPlaylist.Count : 0));
                    // Only the non-master kind-0 playlists are offered in the selection window.
                    if (userPlaylist != null && userPlaylist.Count > 0)
                    {
                        LogMessager.WriteInfo(string.Format("--------------iTunesLibraryViewModel Export selected {0} to {1}",
                            _currPlaylist.Name, (targetiPod.DeviceInfo.DeviceName + "-------------------------")));

                        // The selection window gets the user playlists; its Result tells whether
                        // to continue.
                        playlistSelViewModel playlistselVM = new playlistSelViewModel(userPlaylist);
                        PlaylistSelWindow playlistselWin = new PlaylistSelWindow();
                        MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                        if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                        {
                            playlistselWin.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        playlistselWin.DataContext = playlistselVM;
                        if (mainViewManager.MainWindowObject != null)
                        {
                            playlistselWin.Owner = mainViewManager.MainWindowObject as Window;
                        }
                        playlistselWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        playlistselWin.ShowDialog();
                        // Cancelling the selection window ends the method without importing.
                        if (playlistselWin.Result)
                        {
                            // Maps playlist name to the local paths of its tracks.
                            Dictionary<string, List<string>> playlistToExport = new Dictionary<string, List<string>>();
                            List<UserPlaylistModel> selplaylist = playlistselVM.SelPlaylist;
                            if (selplaylist != null && selplaylist.Count > 0)
                            {
                                //get local path string
                                CommoniTunes commiTunes = CommoniTunes.getInstence();
                                Library lib = commiTunes.Library;
                                try
                                {
                                    // Tracks that are missing from the library, lack a path or
                                    // have no file on disk are skipped, so a playlist can map to
                                    // an empty list.
                                    foreach (var playlistItem in selplaylist)
                                    {
                                        List<string> localPaths = new List<string>();
                                        Playlist selectedPlaylist = playlistItem.ITunesPlaylist;
                                        // A selected playlist with no library object or items
                                        // still gets an entry with an empty path list.
                                        if (selectedPlaylist != null && selectedPlaylist.Items != null)
                                        {
                                            foreach (var item in selectedPlaylist.Items)
                                            {
                                                Track trackItem = lib.Tracks.Find(p => p.Trackid == item);
                                                if (trackItem != null)
                                                {
                                                    string localPath = trackItem.Location;
                                                    // Only files present on disk are sent to the import.
                                                    if (!string.IsNullOrEmpty(localPath) && System.IO.File.Exists(localPath))
                                                    {
                                                        localPaths.Add(localPath);
                                                    }
                                                }
                                            }
                                        }
                                        // A repeated playlist name adds its paths to the entry
                                        // already made for that name.
                                        if (playlistToExport.ContainsKey(playlistItem.PlaylistName))
                                        {
                                            playlistToExport[playlistItem.PlaylistName].AddRange(localPaths);
                                        }
                                        else
                                        {
                                            playlistToExport.Add(playlistItem.PlaylistName, localPaths);
                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    LogMessager.WriteInfo(string.Format("Message:{0}",exp.Message));
                                }
                            }
                            // Import happens only when at least one playlist made it into the map.
                            if (playlistToExport != null && playlistToExport.Count > 0)
                            {
                                ProgramValidTools validTools = ProgramValidTools.getInstance();
                                // The import window opens only when OpenRegisterWindow returns
                                // true.
                                bool registerWindow = validTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                                if (registerWindow)
                                {                                    
                                    ImportViewModel importVM = new ImportViewModel(playlistToExport, MenuItemCategory.Playlists, targetiPod);
                                    TransferWindow importWindow = new TransferWindow();
                                    if (mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                                    {
                                        importWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                                    }
                                    importWindow.DataContext = importVM;
                                    if (MainViewManager.getInstence().MainWindowObject != null)
                                    {
                                        importWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                                    }
                                    importWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    importWindow.ShowDialog();
                                    // Shown after the modal import window closes, so it follows
                                    // the whole import.
                                    TransferHelper.OpenResultWindow(false);
                                }
                            }
                            LogMessager.WriteInfo(string.Format("ToDevicePlaylistMethod (),Export to {0} Completed!", targetiPod.DeviceInfo.DeviceName));
                            playlistToExport = null;
                        }
                    }
                }
            }
            else
            {
                string nodeviceMsg = LanguageResManager.GetResourceValue("Message_iTunes_nothave_toDevices");
                ToolsHelperView.OpenConfirmWindow(nodeviceMsg, ButtonType.Ok);
            }
        }
        /// <summary>
        /// Export iTunesLibrary Music to Devices
        /// </summary>
        private void ToDeviceiTunesMethod()
        {
            // Built from loaded selected rows whose files exist, plus cached tracks when
            // IsAllCheck is set. An empty result shows a message before any device check.
            List<ImportAppleFileModel> selrecordings = GetSelectedTrackFiles();
            if (selrecordings == null || selrecordings.Count() == 0)
            {
                string okMsg = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenConfirmWindow(okMsg, ButtonType.Ok);
                return;
            }
            MainViewManager mainViewManager = MainViewManager.getInstence();
            // Device choice works as in ToDevicePlaylistMethod: zero shows a message, one takes
            // the first listed, several open the selector.
            int iPodCount = mainViewManager.CheckConnectionDevices();
            if (iPodCount > 0)
            {
                IPod targetiPod = null;
                if (iPodCount > 1)
                {
                    DeviceSelViewModel devicesel4VM = new DeviceSelViewModel(null);
                    DeviceSelWindow devicesel4Win = new DeviceSelWindow();
                    devicesel4Win.DataContext = devicesel4VM;
                    devicesel4Win.Owner = mainViewManager.MainWindowObject as Window;
                    devicesel4Win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    devicesel4Win.ShowDialog();
                    if (devicesel4Win.Result)
                    {
                        targetiPod = devicesel4VM.GetSelectDeviceIPod();
                    }
                    else
                    {
                        targetiPod = null;
                    }
                }
                else if (iPodCount == 1)
                {
                    List<IPod> iPodList = CIPodManager.getInstence().GetAllCIPod();
                    if (iPodList != null && iPodList.Count > 0)
                    {
                        targetiPod = iPodList.First();
                    }
                    else
                    {
                        targetiPod = null;
                    }
                }

                // A cancelled selector or an empty device list ends the method without a message.
                if (targetiPod != null)
                {
                    // The category comes from Distinguishedkind, so it follows the menu entry last
                    // chosen, not the playlist shown.
                    MenuItemCategory txCategory = GetToDeviceMenuCategory();
                    // Supported when the target device's menu list has an entry of the same
                    // category.
                    bool enabledTX = CheckDeviceSupportImportItem(targetiPod, txCategory);
                    if (enabledTX)
                    {
                        LogMessager.WriteInfo(string.Format("--------------iTunesLibraryViewModel Export selected {0} to {1}", 
                            _currPlaylist != null?_currPlaylist.Name :"" ,(targetiPod !=null? targetiPod.DeviceInfo.DeviceName :"-------------------------")));

                        //do export work
                        ProgramValidTools validTools = ProgramValidTools.getInstance();
                        // Import proceeds only when OpenRegisterWindow returns true; otherwise the
                        // list is still cleared below.
                        bool registerWindow = validTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                        if (registerWindow)
                        {                           
                            ImportViewModel importVM = new ImportViewModel(selrecordings, txCategory, targetiPod);
                            TransferWindow importWindow = new TransferWindow();
                            MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                            if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                            {
                                importWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                            }
                            importWindow.DataContext = importVM;
                            if (MainViewManager.getInstence().MainWindowObject != null)
                            {
                                importWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                            }
                            importWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            importWindow.ShowDialog();
                            TransferHelper.OpenResultWindow(false);
                        }
                        LogMessager.WriteInfo(string.Format("--------------iTunesLibraryViewModel Export to {0} Completed!", (targetiPod != null ? targetiPod.DeviceInfo.DeviceName : "")));
                        // Cleared after the modal import window closes.
                        selrecordings.Clear();
                        selrecordings = null;
                    }
                    else
                    {
                        //not support
                        string deviceName = targetiPod.DeviceInfo.DeviceName;
                        // The device name and the category's display name fill the resource
                        // message for the unsupported case.
                        string mediaType = GetNotSupportTipMessage();
                        string tipMsg = string.Format(LanguageResManager.GetResourceValue("MSG_IMP_iTunes_Device_Supported_Media"), deviceName, mediaType);
                        ToolsHelperView.OpenConfirmWindow(tipMsg, ButtonType.Ok);
                    }
                }
            }
            else
            {
                string nodeviceMsg = LanguageResManager.GetResourceValue("Message_iTunes_nothave_toDevices");
                ToolsHelperView.OpenConfirmWindow(nodeviceMsg, ButtonType.Ok);
            }           
        }
        #endregion

        #region private methods:about transfer

        private void RefreshCommandMethod()
        {
            // The Refresh button reloads the whole library through InitiTunesData.
            InitiTunesData();
        }

        /// <summary>
        /// check if device support the iTunes Library item to import
        /// </summary>
        /// <param name="targetiPod"></param>
        /// <param name="menuCategory"></param>
        /// <returns></returns>
        private bool CheckDeviceSupportImportItem(IPod targetiPod, MenuItemCategory menuCategory)
        {
            // Supported means the device's view model lists a menu entry of the same category. No
            // view model, or no menu list, means unsupported.
            MainViewManager mainManager = MainViewManager.getInstence();
            DeviceManageViewModel deviceVM = mainManager.GetDeviceViewModel(targetiPod);
            if (deviceVM != null && deviceVM.AllMenuItemsList != null)
            {
                // Only category equality is compared; no other device property is consulted.
                MenuItemModel assignItem = deviceVM.AllMenuItemsList.Find(m => m.ItemCategory == menuCategory);
                if (assignItem == null)
                {
                    return false;
                }
                else
                {
                    return true; //now support import music from itunes library to device;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the display name of the current kind for the unsupported-device tip. Its branch
        /// order must stay aligned with GetToDeviceMenuCategory so that both describe the same
        /// category.
        /// </summary>
        private string GetNotSupportTipMessage()
        {
            string typename = "";

            // Each test compares the kind with both a MenuItemCategory and a PlaylistKindEnum
            // value, so a kind matches when it equals either cast value. The first matching branch
            // wins.
            if (Distinguishedkind == (int)MenuItemCategory.Music || Distinguishedkind == (int)PlaylistKindEnum.Music)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_1");
            }
            else if (Distinguishedkind == (int)MenuItemCategory.MusicVideos || Distinguishedkind == (int)PlaylistKindEnum.Movie || 
                     Distinguishedkind == (int)PlaylistKindEnum.TVShow)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_29");
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Podcast)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_15");
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Book)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_13");
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Ringtone)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_2");
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Application)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_14");
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.VoiceMemo)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_5");
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Playlist)
            {
                typename = LanguageResManager.GetResourceValue("MenuItem_id_4");
            }
            // Kinds matched by no branch yield an empty name in the message.
            return typename;
        }

        private MenuItemCategory GetToDeviceMenuCategory()
        {
            // Kinds that no branch below matches fall back to AllMedia.
            MenuItemCategory returnItem = MenuItemCategory.AllMedia;
            if (Distinguishedkind == (int)MenuItemCategory.Music || Distinguishedkind == (int)PlaylistKindEnum.Music)
            {
                returnItem = MenuItemCategory.Music;
            }
            else if (Distinguishedkind == (int)MenuItemCategory.MusicVideos || Distinguishedkind == (int)PlaylistKindEnum.Movie
                || Distinguishedkind == (int)PlaylistKindEnum.TVShow)
            {
                returnItem = MenuItemCategory.MusicVideos;
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Podcast)
            {
                returnItem = MenuItemCategory.Podcasts;
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Book)
            {
                returnItem = MenuItemCategory.iBooks;
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Ringtone)
            {
                returnItem = MenuItemCategory.RingTones;
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Application)
            {
                returnItem = MenuItemCategory.Apps;
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.VoiceMemo)
            {
                returnItem = MenuItemCategory.VoiceMemos;
            }
            else if (Distinguishedkind == (int)PlaylistKindEnum.Playlist)
            {
                returnItem = MenuItemCategory.Playlists;
            }
            // The result both selects the import category and is checked against the device's menu
            // in CheckDeviceSupportImportItem.
            return returnItem;
        }

        /// <summary>
        /// Looks only at loaded rows and returns on the first selected one; the argument is
        /// ignored.
        /// </summary>
        private bool HasSelectedItem(object obj)
        {
            if (ItunesTrackItems != null && ItunesTrackItems.Count > 0)
            {
                foreach (var item in ItunesTrackItems)
                {
                    if (item.IsSelected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// get all selected iTunes Library items
        /// </summary>
        /// <returns></returns>
        private List<iTunesLibraryTrackItemViewModel> GetSelectedItems()
        {
            // Loaded rows come first, in row order, and only selected ones are taken.
            List<iTunesLibraryTrackItemViewModel> retrunItems = new List<iTunesLibraryTrackItemViewModel>();
            if (ItunesTrackItems != null && ItunesTrackItems.Count > 0)
            {
                foreach (var item in ItunesTrackItems)
                {
                    if (item.IsSelected)
                    {
                        retrunItems.Add(item);
                    }
                }
            }

            //all
            if (IsAllCheck)
            {
                // With IsAllCheck after a search, positions from the loaded row count to the end
                // of cachesTracks are added when their id is in libraryItems. For example, with
                // 1001 rows and 5000 cached tracks, positions 1001 to 4999 are tested. Otherwise
                // the playlist ids not yet walked (from loadCount) are looked up in cachesTracks.
                if (isSearch)
                {
                    for (int i = ItunesTrackItems.Count; i < cachesTracks.Count; i++)
                    {
                        Track track = cachesTracks[i];
                        if (libraryItems.Contains(track.Trackid))
                        {
                            iTunesLibraryTrackItemViewModel celllist = new iTunesLibraryTrackItemViewModel(track);
                            retrunItems.Add(celllist);
                        }
                    }
                }
                else
                {
                    for (int i = loadCount; i < libraryItems.Count; i++)
                    {
                        int trackId = libraryItems[i];
                        Track track = cachesTracks.Find(p => p.Trackid == trackId);
                        if (track != null)
                        {
                            iTunesLibraryTrackItemViewModel celllist = new iTunesLibraryTrackItemViewModel(track);
                            retrunItems.Add(celllist);
                        }
                    }
                }
            }
            return retrunItems;
        }

        /// <summary>
        /// get the selected iTunes track files
        /// </summary>
        /// <returns></returns>
        private List<ImportAppleFileModel> GetSelectedTrackFiles()
        {
            // Builds import records, not row view models, and keeps only rows whose file exists on
            // disk.
            List<ImportAppleFileModel> imveiwmodel = new List<ImportAppleFileModel>();

            // Counted and then enumerated again, so the Where filter runs twice over the rows.
            IEnumerable<iTunesLibraryTrackItemViewModel> items = ItunesTrackItems.Where(t => t.IsSelected == true);
            if (items != null && items.Count() > 0)
            {
                foreach (iTunesLibraryTrackItemViewModel item in items)
                {
                    // Rows whose file is missing are dropped without a message; the empty-list
                    // check in ToDeviceiTunesMethod then catches a fully missing selection.
                    if (System.IO.File.Exists(item.Location))
                    {
                        ImportAppleFileModel importplayrecordmodel = new ImportAppleFileModel();
                        importplayrecordmodel.FilePath = item.Location;
                        importplayrecordmodel.PlayCount = item.Playcount;
                        importplayrecordmodel.Rating = item.Rating;
                        // Play count, rating and last-played value travel with each file so the
                        // import can carry them to the device.
                        importplayrecordmodel.LastPlayedInt = (uint)item.Lastplaydate;
                        imveiwmodel.Add(importplayrecordmodel);
                    }
                }
            }

            //all
            if (IsAllCheck)
            {
                // Same cached-track range as GetSelectedItems, with the extra rule that the file
                // must exist.
                if (isSearch)
                {
                    for (int i = ItunesTrackItems.Count; i < cachesTracks.Count; i++)
                    {
                        Track track = cachesTracks[i];
                        if (libraryItems.Contains(track.Trackid) && System.IO.File.Exists(track.Location))
                        {
                            ImportAppleFileModel importplayrecordmodel = new ImportAppleFileModel();
                            importplayrecordmodel.FilePath = track.Location;
                            importplayrecordmodel.PlayCount = track.Playcount;
                            importplayrecordmodel.Rating = track.Rating;
                            importplayrecordmodel.LastPlayedInt = (uint)track.Lastplaydate;
                            imveiwmodel.Add(importplayrecordmodel);
                        }
                    }
                }
                else
                {
                    for (int i = loadCount; i < libraryItems.Count; i++)
                    {
                        int trackId = libraryItems[i];
                        Track track = cachesTracks.Find(p => p.Trackid == trackId);
                        if (track != null && System.IO.File.Exists(track.Location))
                        {
                            ImportAppleFileModel importplayrecordmodel = new ImportAppleFileModel();
                            importplayrecordmodel.FilePath = track.Location;
                            importplayrecordmodel.PlayCount = track.Playcount;
                            importplayrecordmodel.Rating = track.Rating;
                            importplayrecordmodel.LastPlayedInt = (uint)track.Lastplaydate;
                            imveiwmodel.Add(importplayrecordmodel);
                        }
                    }
                }
            }

            return imveiwmodel;
        }

        /// <summary>
        /// check if the to playlist button enable 
        /// </summary>
        /// <returns></returns>
        public bool CheckToPlaylistState()
        {
            // False while the device button is disabled, otherwise true only when GetUserPlaylist
            // returns at least one playlist.
            if (ToDeviceEnabled == false)
            {
                return false;
            }
            else
            {
                List<iTunesLibraryPlaylistItemViewModel> userPlaylist = GetUserPlaylist();
                if (userPlaylist != null && userPlaylist.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public void UpdateSizeLang()
        {
            // Re-formats the current ItemsSize without recounting, so only the text changes.
            ItemsTotalSize = ToolsHelperView.GetFileSizeString(ItemsSize, 2, true);
        }

        #endregion
    }
}
