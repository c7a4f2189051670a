/*
 * Backs the device playlist page: it builds a sidebar list of playlists from the device and a
 * track list for the playlist picked, and runs every edit and export on them. Edits (create,
 * rename or delete a playlist, delete tracks, add tracks to another playlist) all take the same
 * path: a modal LoadingWindow raises LoadDataEvent, a worker thread starts an operation stored in
 * the shared procedure field, that operation's events write status text into the window, and its
 * completion closes the window and runs a full refresh. Exports to a folder or to iTunes copy
 * files off the device on worker threads and report progress through the shared SingleTransfer
 * instance. Which items a command touches is decided by the IsSelected flags on
 * PlayListCollections and PlaylistTracks. Bound collections are only changed through the
 * application dispatcher, because refreshes and searches run off the UI thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Threading;
using System.IO;
using CalrivioPodLib.Databinding;
using CalrivioPodLib.Parsers.iTunesDB;
using System.Windows.Threading;
using TransferUI.View.Windows;
using TransferUI.Utilities;
using TransferUI.Model;
using TransferUI.View.Dialog;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.View.ViewControl;
using System.ComponentModel;
using ToolsHelper.Tool;
using TransferUI.Transfer;
using ToolsHelper.SysLog;
using CalrivioPodLib.Transfer.MediaOperate;
using CalrivioPodLib;
using CalrivioPodLib.IPodDevice.FileSystems;
using TransferUI.ViewModel.iTunesViewModel;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// View model for one device's playlists; it overrides the base loading, statistics, search and
    /// export hooks, and raises two events for the hosting control.
    /// </summary>
    public class PlaylistViewModel : DataBaseViewModel
    {
        #region#Var
        /// <summary>
        /// Device whose database and file system every operation reads; most methods use it without
        /// a null check, so it must be set for anything past construction.
        /// </summary>
        private IPod _ipod;
        /// <summary>
        /// Raw playlist list that LoadPlaylistCollections turns into sidebar entries; it comes from
        /// the repository at start-up and from the device's own Playlists list after a refresh.
        /// </summary>
        private DataBoundList<Playlist> _playlistData;
        /// <summary>
        /// Id of the playlist last opened or renamed; a refresh uses it to select the same playlist
        /// again, and the rename worker uses it as the playlist to change.
        /// </summary>
        private long _currPlID;
        /// <summary>
        /// Target playlist id for adding tracks; it is set on the UI thread before the loading
        /// window opens and read later by the worker that OnAddTrackToPlaylistEvent starts.
        /// </summary>
        private long _selPid;
        /// <summary>
        /// The one modal loading window that is open at a time; completion handlers close it and
        /// set it to null, and getMessageText writes status text into it while it is set.
        /// </summary>
        private LoadingWindow _loadWin;
        /// <summary>
        /// Name typed in the create or rename dialog, kept in a field because the worker thread
        /// that runs the operation reads it after the dialog has closed.
        /// </summary>
        private string addName = "";
        private string tipsMessage = "";
        /// <summary>
        /// The device operation now running; the completion handler removes its four handlers from
        /// whatever object this field holds, so only one operation may run at a time.
        /// </summary>
        private AbstractProcedure procedure;
        /// <summary>
        /// Placeholder cover that is created on first use and given to every TrackModel when a list
        /// is built, until GetMediaItemArtWork replaces it with real artwork.
        /// </summary>
        public BitmapImage DefaultArtworkImage;
        /// <summary>
        /// Playlist behind the last SwitchPlaylist call; search filters its BindingTrackList, and
        /// an empty search reloads it in full.
        /// </summary>
        private Playlist _currentPlaylist;
        /// <summary>
        /// Control whose MediaTileViewListView_ScrollChanged handler RefreshMediaArtwork calls
        /// after artwork has been reread from the device.
        /// </summary>
        public PlaylistControl playlistControl;

        #endregion

        #region #Event
        /// <summary>
        /// Raised by BackToDeviceManageViewMethod with no arguments; nothing happens when no
        /// handler is attached.
        /// </summary>
        public event BackToManagementHandl BackToManagementEvent;
        /// <summary>
        /// Raised with true or false, parsed from the string parameter of
        /// LeafContentMenuItemsVisiableCommand.
        /// </summary>
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        #endregion

        #region #Property

        /// <summary>
        /// Sidebar playlist entries in a fixed order: the master first, then smart playlists, then
        /// user playlists, with podcast, audiobook, iTunes U and voice memo playlists left out.
        /// </summary>
        private ObservableCollection<PlaylistCollection> _playListCollections = new ObservableCollection<PlaylistCollection>();
        public ObservableCollection<PlaylistCollection> PlayListCollections
        {
            get { return _playListCollections; }
            set
            {
                _playListCollections = value;
                OnPropertyChanged("PlayListCollections");
            }
        }

        /// <summary>
        /// Track rows of the playlist shown; the IsSelected flag on each row is the selection used
        /// by every track command and by the CanExecute checks.
        /// </summary>
        private ObservableCollection<TrackModel> _playlistTracks = new ObservableCollection<TrackModel>();
        public ObservableCollection<TrackModel> PlaylistTracks
        {
            get { return _playlistTracks; }
            set
            {
                _playlistTracks = value;
                OnPropertyChanged("PlaylistTracks");
            }
        }

        /// <summary>
        /// Entry whose PlaylistName names the export subfolder in DoTransfer, so it must be set
        /// before a folder export that is not a drag export.
        /// </summary>
        private PlaylistCollection _currentSelectedPlaylist;
        public PlaylistCollection CurrentSelectedPlaylist
        {
            get { return _currentSelectedPlaylist; }
            set
            {
                _currentSelectedPlaylist = value;
                OnPropertyChanged("CurrentSelectedPlaylist");
            }
        }

        private ICommand _backToDeviceManageViewCommand;
        /// <summary>
        /// Like the other command properties here, the getter builds a new RelayCommand on every
        /// read and binds it to the matching method.
        /// </summary>
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                return new RelayCommand(param => this.BackToDeviceManageViewMethod());
            }
            set
            {
                this._backToDeviceManageViewCommand = value;
            }
        }

        private ICommand _leafContentMenuItemsVisiableCommand;
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                return new RelayCommand(param => this.LeafContentMenuItemSwitchMethod((string)param));
            }
            set
            {
                this._leafContentMenuItemsVisiableCommand = value;
            }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(param => this.RefreshMethod());
            }
            set
            {
                this._refreshCommand = value;
            }
        }

        private ICommand _addPlaylistCommand;
        public ICommand AddPlaylistCommand
        {
            get
            {
                return new RelayCommand(param => this.AddPlaylistCommandMethod());
            }
            set
            {
                this._addPlaylistCommand = value;
            }
        }

        private ICommand _delPlaylistCommand;
        public ICommand DelPlaylistCommand
        {
            get
            {
                return new RelayCommand(param => this.DelPlaylistCommandMethod());
            }
            set
            {
                this._delPlaylistCommand = value;
            }
        }

        private ICommand _updatePlaylistCommand;
        public ICommand UpdatePlaylistCommand
        {
            get
            {
                return new RelayCommand(param => this.UpdatePlaylistCommandMethod());
            }
            set
            {
                this._updatePlaylistCommand = value;
            }
        }

        private ICommand _addTrackCommand;
        public ICommand AddTrackCommand
        {
            get
            {
                return new RelayCommand(param => this.AddTrackCommandMethod());
            }
            set
            {
                this._addTrackCommand = value;
            }
        }

        private ICommand _AddTrackToPlaylistCommand;
        public ICommand AddTrackToPlaylistCommand
        {
            get
            {
                return new RelayCommand(param => this.AddTrackToPlaylistCommandMethod());
            }
            set
            {
                this._AddTrackToPlaylistCommand = value;
            }
        }

        private ICommand _exportToPcCommand;
        /// <summary>
        /// Enabled only while at least one row in PlaylistTracks is selected, as CanExecuteCommand
        /// checks.
        /// </summary>
        public ICommand ExportToPcCommand
        {
            get
            {
                return new RelayCommand(param => ExportSelectedItemsToPC(), param => this.CanExecuteCommand(param));
            }
            set
            {
                _exportToPcCommand = value;
            }
        }

        private ICommand _exportToItunesCommand;
        /// <summary>
        /// Passes two nulls, so the selected tracks go into the iTunes library without being added
        /// to any iTunes playlist.
        /// </summary>
        public ICommand ExportToItunesCommand
        {
            get
            {
                return new RelayCommand(param => ExportToItunesMethod(null, null));
            }
            set
            {
                this._exportToItunesCommand = value;
            }
        }


        private ICommand _delCommand;
        /// <summary>
        /// Deletes the selected tracks, not the selected playlist; DelPlaylistCommand does that.
        /// </summary>
        public ICommand DelCommand
        {
            get
            {
                return new RelayCommand(param => this.DelCommandMethod());
            }
            set
            {
                _delCommand = value;
                OnPropertyChanged("DelCommand");
            }
        }

        private ICommand _switchMediaViewToGridViewCommand;

        public ICommand SwitchMediaViewToGridViewCommand
        {
            get
            {
                return new RelayCommand(param => this.SwitchMediaViewToGrieViewMethod());
            }
            set
            {
                this._switchMediaViewToGridViewCommand = value;
            }
        }

        private ICommand _switchMeidaViewToTileViewCommand;

        public ICommand SwitchMeidaViewToTileViewCommand
        {
            get
            {
                return new RelayCommand(param => this.SwitchMediaViewToTileViewMethod());
            }
            set
            {
                this._switchMeidaViewToTileViewCommand = value;
            }
        }

        private ICommand _toDeviceCommand;
        /// <summary>
        /// Enabled only when a track is selected and the device manager reports more than one
        /// connected device.
        /// </summary>
        public ICommand ToDeviceCommand
        {
            get
            {
                return new RelayCommand(param => this.ToDeviceMethod(), param => this.CanExportBetweenDevice());
            }
            set
            {
                this._toDeviceCommand = value;
            }
        }

        private ICommand _openDetailsWindowCommand;
        public ICommand OpenDetailsWindowCommand
        {
            get
            {
                return new RelayCommand(param => this.OpenDetailsWindow(), param => this.CanExecuteCommand(param));
            }
            set
            {
                this._openDetailsWindowCommand = value;
            }
        }

        private ICommand _exportSinglePlaylistToiTunesCommand;
        /// <summary>
        /// Enabled only when a playlist that is neither the master nor a smart playlist is selected
        /// in the sidebar.
        /// </summary>
        public ICommand ExportSinglePlaylistToiTunesCommand
        {
            get
            {
                return new RelayCommand(param => ExportSinglePlaylistToiTunes(), param => this.HasCustomerPlaylistSelected());
            }
            set
            {
                this._exportSinglePlaylistToiTunesCommand = value;
            }
        }

        private bool _isDelEnabled;
        /// <summary>
        /// Bound enable state for deleting a playlist; SwitchPlaylist sets it false for the master
        /// and the purchases playlist.
        /// </summary>
        public bool IsDelEnabled
        {
            get { return _isDelEnabled; }
            set
            {
                _isDelEnabled = value;
                OnPropertyChanged("IsDelEnabled");
            }
        }

        private bool _isDropImport;

        /// <summary>
        /// Set when files are dropped on the page; AddTrackCommandMethod then imports
        /// DropFilePathes instead of opening a file chooser, and clears both afterwards.
        /// </summary>
        public bool IsDropImport
        {
            get { return _isDropImport; }
            set { _isDropImport = value; }
        }

        private string[] _dropFilePathes;

        public string[] DropFilePathes
        {
            get { return _dropFilePathes; }
            set { _dropFilePathes = value; }
        }


        private bool _addIsEnabled = true;
        /// <summary>
        /// Set false by InitDevicePlaylistData when the device reports a damaged media database.
        /// </summary>
        public bool AddIsEnabled
        {
            get { return _addIsEnabled; }
            set
            {
                _addIsEnabled = value;
                OnPropertyChanged("AddIsEnabled");
            }
        }

        private Visibility _damageImgVisibility = Visibility.Collapsed;

        public Visibility DamageImgVisibility
        {
            get { return _damageImgVisibility; }
            set
            {
                _damageImgVisibility = value;
                OnPropertyChanged("DamageImgVisibility");
            }
        }

        private Visibility _isGridViewVisiable;

        /// <summary>
        /// Grid and tile views are shown one at a time; the two switch methods always set one of
        /// them Visible and the other Collapsed.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set
            {
                _isGridViewVisiable = value;
                OnPropertyChanged("IsGridViewVisiable");
            }
        }

        private Visibility _isTileViewVisiable;

        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set
            {
                _isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }

        private bool _isAllowDrop;

        /// <summary>
        /// Bound drop permission; exports clear it while they run and set it back when they finish
        /// or when the register check fails.
        /// </summary>
        public bool IsAllowDrop
        {
            get { return _isAllowDrop; }
            set
            {
                _isAllowDrop = value;
                OnPropertyChanged("IsAllowDrop");
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Loads the device's playlists right away, so the sidebar is filled once construction
        /// returns; the view visibilities are written to the fields because no binding exists yet
        /// to be notified.
        /// </summary>
        public PlaylistViewModel(IPod ipod, MenuItemModel menuItem)
        {
            _ipod = ipod;
            this.menuItemModel = menuItem;
            ItemName = menuItem.MenuItemName;
            tipsMessage = LanguageResManager.GetResourceValue("MSG_wait");
            InitDevicePlaylistData();
            _isGridViewVisiable = System.Windows.Visibility.Visible;
            _isTileViewVisiable = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region #Methond

        /// <summary>
        /// True only with a track selected and at least two connected devices, e.g. one connected
        /// device gives false even with tracks selected.
        /// </summary>
        private bool CanExportBetweenDevice()
        {
            bool isSelected = CanExecuteCommand(null);
            if (isSelected)
            {
                CalrivioPodLib.CPod.CIPodManager manager = CalrivioPodLib.CPod.CIPodManager.getInstence();
                List<IPod> iPodDevices = manager.GetAllCIPod();
                if (iPodDevices != null && iPodDevices.Count > 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The parameter is ignored; it scans the rows and returns on the first selected one, so an
        /// empty list gives false.
        /// </summary>
        public bool CanExecuteCommand(object obj)
        {
            if (this.PlaylistTracks != null && this.PlaylistTracks.Count > 0)
            {
                foreach (TrackModel track in this.PlaylistTracks)
                {
                    if (track.IsSelected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// initialize playlist datas
        /// </summary>
        private void InitDevicePlaylistData()
        {
            if (_ipod == null)
            {
                return;
            }
            // The repository is set up for this device and its PlaylistData is used as the
            // playlist source.
            DataAccess.PlaylistRepository rep = DataAccess.PlaylistRepository.CreateInstence();
            rep.InitPlaylistRepository(_ipod);
            // A damaged media database turns off adding; the list is still loaded so it can be
            // viewed.
            if (_ipod.MediaDamage)
            {
                AddIsEnabled = false;
            }
            else
            {
                AddIsEnabled = true;
            }
            rep.InitPlaylistRepository(_ipod);
            _playlistData = rep.PlaylistData;
            LoadInitPlaylistData();
            // The menu button is enabled only after the collections are built, so it cannot be
            // used on a half-loaded list.
            this.menuItemModel.IsBtnEnabled = true;
        }

        /// <summary>
        /// With no device this reports no damage, so CheckOpenDamageTips shows nothing.
        /// </summary>
        public bool CheckedMediaDamage()
        {
            if (_ipod != null)
            {
                return _ipod.MediaDamage;
            }
            return false;
        }

        /// <summary>
        /// Builds the file chooser filter for music, widened when the device supports video; empty
        /// when no device is set.
        /// </summary>
        public string GetPlaylistFilter()
        {
            if (_ipod == null)
            {
                return string.Empty;

            }
            bool isSupportVideo = _ipod.DeviceInfo.IsSupportVideo;
            return ToolsHelperView.GetMediaFilter(MenuItemCategory.Music, isSupportVideo);
        }

        /// <summary>
        /// Left empty: the data is loaded by the constructor and by refreshes instead.
        /// </summary>
        public override void LoadViewModelData()
        {
        }

        /// <summary>
        /// switch media view to grie view
        /// </summary>
        private void SwitchMediaViewToGrieViewMethod()
        {
            if (this.IsGridViewVisiable == Visibility.Collapsed)
            {
                this.IsGridViewVisiable = Visibility.Visible;
                this.IsTileViewVisiable = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// switch media view to tile view
        /// </summary>
        private void SwitchMediaViewToTileViewMethod()
        {
            if (this.IsTileViewVisiable == Visibility.Collapsed)
            {
                this.IsGridViewVisiable = Visibility.Collapsed;
                this.IsTileViewVisiable = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears both lists, reloads the sidebar and marks the first master playlist as selected;
        /// it sets only the flag, and the track rows are filled by SwitchPlaylist.
        /// </summary>
        private void LoadInitPlaylistData()
        {
            CleanCollectionData();
            if (LoadPlaylistCollections())
            {
                IEnumerable<PlaylistCollection> masters = PlayListCollections.Where(p => p.IsMaster == true);
                if (masters != null && masters.Count() > 0)
                {
                    masters.First().IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Builds the sidebar entries from _playlistData in the order master, smart, user, and
        /// returns true whenever there is any playlist data, even if every entry is filtered out.
        /// </summary>
        private bool LoadPlaylistCollections()
        {
            if (_playlistData != null && _playlistData.Count > 0)
            {
                Playlist masterPlaylist = _playlistData.Find(p => p.IsMaster == true);
                if (masterPlaylist != null)
                {
                    // Each Add runs through Dispatcher.Invoke because this method also runs on the
                    // refresh worker thread, and the bound collection must be changed on the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PlaylistCollection master = new PlaylistCollection(masterPlaylist);
                        CreatePlayListIcon(master);
                        PlayListCollections.Add(master);

                    }));
                }

                // Only the first master is taken above; smart playlists come next, minus the four
                // special kinds.
                List<Playlist> smartPlaylists = _playlistData.FindAll(p => p.IsSmartPlaylist == true);
                if (smartPlaylists != null && smartPlaylists.Count > 0)
                {
                    foreach (Playlist item in smartPlaylists)
                    {
                        if (item.IsPodcastPlaylist || item.IsAudiobookPlaylist || item.IsiTunesUPlaylist ||item.IsVoiceMemoPlaylist)
                        {
                            continue;
                        }
                        // Invoke blocks until the delegate has run, so the captured loop variable
                        // is read before the loop moves on to the next playlist.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            PlaylistCollection smart = new PlaylistCollection(item);
                            CreatePlayListIcon(smart);
                            PlayListCollections.Add(smart);

                        }));
                    }
                }

                // User playlists are those that are neither smart nor master; they get the same
                // special-kind filter.
                List<Playlist> userPlaylists = _playlistData.FindAll(p => p.IsSmartPlaylist == false && p.IsMaster == false);
                if (userPlaylists != null && userPlaylists.Count > 0)
                {
                    foreach (Playlist item in userPlaylists)
                    {
                        if (item.IsPodcastPlaylist || item.IsAudiobookPlaylist || item.IsiTunesUPlaylist || item.IsVoiceMemoPlaylist)
                        {
                            continue;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            PlaylistCollection user = new PlaylistCollection(item);
                            CreatePlayListIcon(user);
                            PlayListCollections.Add(user);

                        }));
                    }
                }
                // The menu item shows how many entries were added, e.g. a master, two smart
                // playlists of which one is a podcast list, and three user playlists give 1 + 1 +
                // 3 = 5.
                menuItemModel.CountNumber = PlayListCollections.Count;

                return true;
            }
            menuItemModel.CountNumber = 0;
            return false;
        }

        /// <summary>
        /// create play list icon
        /// </summary>
        /// <param name="playlistItem"></param>
        private void CreatePlayListIcon(PlaylistCollection playlistItem)
        {
            if (playlistItem == null)
            {
                return;
            }

            if (playlistItem.IsMaster)
            {

                // Nano and classic devices get one master image pair, iOS devices another, and any
                // other type the third.
                if (_ipod.DeviceInfo.DeviceType == CalrivioPodLib.IPodDevice.FileSystems.DeviceTypeEnum.nano ||
                    _ipod.DeviceInfo.DeviceType == CalrivioPodLib.IPodDevice.FileSystems.DeviceTypeEnum.classic)
                {
                    playlistItem.PlaylistIcon = new BitmapImage(
                        new Uri("pack://application:,,,/Resources/Image/Playlist/playlist_iphone.png"));
                    playlistItem.PlaylistIconHover = new BitmapImage(
                        new Uri("pack://application:,,,/Resources/Image/Playlist/playlist_iphone2.png"));
                }
                else if (_ipod.DeviceInfo.DeviceType == CalrivioPodLib.IPodDevice.FileSystems.DeviceTypeEnum.ios)
                {
                    playlistItem.PlaylistIcon = new BitmapImage(
                        new Uri("pack://application:,,,/Resources/Image/Playlist/playlist_ipad.png"));
                    playlistItem.PlaylistIconHover = new BitmapImage(
                        new Uri("pack://application:,,,/Resources/Image/Playlist/playlist_ipad2.png"));
                }
                else
                {
                    playlistItem.PlaylistIcon = new BitmapImage(
                        new Uri("pack://application:,,,/Resources/Image/Playlist/playlist_ipod.png"));
                    playlistItem.PlaylistIconHover = new BitmapImage(
                        new Uri("pack://application:,,,/Resources/Image/Playlist/playlist_ipod2.png"));
                }

            }
            else
            {
                // Purchases and smart playlists share the system icon pair; all remaining user
                // playlists get the SmartplaylistIcon pair from ImageManage.
                if (playlistItem.IsPurchases || playlistItem.IsSmartPlaylist)
                {
                    playlistItem.PlaylistIcon = ImageManage.getInstence().SystemplaylistIcon;
                    playlistItem.PlaylistIconHover = ImageManage.getInstence().SystemplaylistIcon2;
                }
                else
                {
                    playlistItem.PlaylistIcon = ImageManage.getInstence().SmartplaylistIcon;
                    playlistItem.PlaylistIconHover = ImageManage.getInstence().SmartplaylistIcon2;
                }

            }

        }

        /// <summary>
        /// is switch the playlist self
        /// </summary>
        /// <param name="playlist"></param>
        public void SwitchPlaylist(PlaylistCollection playlist)
        {
            if (playlist == null || playlist.PlaylistItem == null)
            {
                return;
            }
            if (this.PlaylistTracks.Count > 0)
            {
                this.PlaylistTracks.Clear();
            }
            // The master and purchases playlists cannot be deleted, so the bound delete button is
            // turned off for them.
            if (playlist.IsMaster || playlist.IsPurchases)
            {
                IsDelEnabled = false;
            }
            else
            {

                IsDelEnabled = true;
            }
            playlist.IsSelected = true;
            // Both are kept: the id lets a refresh select this playlist again, and the Playlist
            // object is what search filters.
            _currPlID = playlist.PlaylistItem.Id;
            _currentPlaylist = playlist.PlaylistItem;
            LoadPlaylistTrcks(playlist.PlaylistItem);
        }

        /// <summary>
        /// load playlist tracks datas
        /// </summary>
        /// <param name="playlistItem"></param>
        private void LoadPlaylistTrcks(Playlist playlistItem)
        {
            // Queued with BeginInvoke before the fill below, so the dispatcher runs the clear and
            // the placeholder set-up before any row is added.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                PlaylistTracks.Clear();
                if (DefaultArtworkImage == null)
                {
                    DefaultArtworkImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Media/album_show.png"));
                }
            }));
            // IsHasData is set on the calling thread: Visible for a null or empty list, otherwise
            // Collapsed.
            IEnumerable<Track> TackList = playlistItem.BindingTrackList;
            if (TackList != null)
            {
                if (TackList.Count() == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
            if (TackList != null && TackList.Count() > 0)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (Track item in TackList)
                    {
                        bool isVideoMusicVideo = false;
                        // Movies and music videos are not listed on this page.
                        if (item.MediaType == MediaType.Movie || item.MediaType == MediaType.MusicVideo)
                        {
                            isVideoMusicVideo = true;
                        }
                        bool isiTunesU = false;
                        // Tracks whose MediaType has one of these three numeric values are marked
                        // as iTunes U and left out as well.
                        if (((int)item.MediaType == 2097153) || ((int)item.MediaType == 2097152) || ((int)item.MediaType == 2097154))
                        {
                            isiTunesU = true;
                        }
                        // A row is added only when the type is none of the four other listed
                        // values and neither flag above is set; each row starts with the
                        // placeholder cover.
                        if ((int)item.MediaType != 4194304 && (int)item.MediaType != 1048578 && (int)item.MediaType != 8388608 && (int)item.MediaType != 16384 && !isVideoMusicVideo && !isiTunesU)
                        {
                            TrackModel track = new TrackModel(item);
                            track.ArtworkImg = DefaultArtworkImage;
                            PlaylistTracks.Add(track);
                        }
                    }
                    if (PlaylistTracks.Count > 0)
                    {
                        // Selecting the first row right away enables the selection-based commands
                        // as soon as the list appears.
                        PlaylistTracks.First().IsSelected = true;
                    }
                }));
            }
            // Sends the row count and byte total to the base statistics; it runs right after the
            // fill has been queued.
            ComputeMusicInfo();
        }


        /// <summary>
        /// get Media track item artwork
        /// </summary>
        /// <param name="track"></param>
        public void GetMediaItemArtWork(TrackModel track)
        {
            if (track.TrackItem.MediaType == MediaType.Podcast || track.TrackItem.MediaType == MediaType.AudioBook)
            {
                return;
            }
            // When CheckIos5below is false the cover is read as bytes with the iOS call; otherwise
            // it is read as a bitmap with the older call.
            if (!ToolsHelperView.CheckIos5below(_ipod))
            {
                if (track.ArtworkByte == null)
                {
                    track.TrackItem.GetIosMediaAlbumArtwork(_ipod, ArtworkFormat.Small);
                    track.ArtworkByte = track.TrackItem.ArtworkByteData;
                }
            }
            else
            {
                if (track.ArtworkBitmap == null)
                {
                    track.TrackItem.GetPodMediaAlbumArtwork(ArtworkFormat.Small);
                    track.ArtworkBitmap = track.TrackItem.ArtworkBitmap;
                }
            }
            // The image conversion runs on the UI thread; when it yields null the row keeps its
            // placeholder.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BitmapSource bitmap = ConvertTrackArtwork(track);
                if (bitmap != null)
                {
                    track.ArtworkImg = bitmap;
                }
            }));
        }

        /// <summary>
        /// call back to parents playlistcontrol user item click
        /// </summary>
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
            {
                if (para == "true")
                {
                    LeafContentSwitchMenuVisibilityEvent(true);
                }
                else
                {
                    LeafContentSwitchMenuVisibilityEvent(false);
                }
            }
        }

        /// <summary>
        /// call back DeviceManagelControl
        /// </summary>
        public void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }

        /// <summary>
        /// refresh Method
        /// </summary>
        private void RefreshMethod()
        {
            if (_ipod == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("iPod is null.");
                return;
            }
            _loadWin = new LoadingWindow(TipsType.Refresh);
            // Each loading window is tagged with the device serial number, as all the dialogs
            // opened here are.
            _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            MainViewManager manager = MainViewManager.getInstence();
            if (manager.MainWindowObject != null)
            {
                _loadWin.Owner = manager.MainWindowObject;
            }
            _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
            _loadWin.ShowDialog();
        }

        /// <summary>
        /// getting Media data
        /// </summary>
        private void OnLoadDataEvent()
        {
            Thread mythread = new Thread(() =>
            {
                DataAccess.PlaylistRepository.CreateInstence().InitPlaylistRepository(_ipod);
                DataAccess.TrackRepository rep = new DataAccess.TrackRepository();
                rep.RefreshData(_ipod);
                if (_ipod.Playlists != null)
                {
                    // After a refresh the source becomes the device's own Playlists list rather
                    // than the repository's.
                    _playlistData = _ipod.Playlists.BindingList;
                }
                CleanCollectionData();
                if (LoadPlaylistCollections())
                {
                    // Reselects the playlist with _currPlID, falling back to the master, and loads
                    // its rows.
                    Playlist currentPlaylist = QuerySelPlaylistTrack();
                    LoadPlaylistTrcks(currentPlaylist);
                }
                // Keeps the loading window up for at least one more second after the reload.
                Thread.Sleep(1000);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        // Removing a new delegate instance works because delegates compare equal
                        // when they have the same target and method.
                        _loadWin.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                        _loadWin.Close();
                        _loadWin = null;
                    }
                    // The damage prompt is checked after every refresh, so a damaged database is
                    // reported again each time.
                    CheckOpenDamageTips();
                }));
            });
            mythread.Name = "refresh_thread";
            mythread.Start();

        }


        /// <summary>
        /// check need pop artwork damage tips 
        /// </summary>
        public void CheckOpenDamageTips()
        {
            if (CheckedMediaDamage())
            {
                DataBaesDamageMessage();
            }
        }

        /// <summary>
        /// query selected playlist track data
        /// </summary>
        /// <returns></returns>
        private Playlist QuerySelPlaylistTrack()
        {
            PlaylistCollection currentPlaylist = null;
            IEnumerable<PlaylistCollection> playlistCollection = PlayListCollections.Where(p => p.PlaylistId == _currPlID);

            if (playlistCollection != null && playlistCollection.Count() > 0)
            {
                currentPlaylist = playlistCollection.First();
            }
            else
            {
                playlistCollection = PlayListCollections.Where(p => p.IsMaster == true);
                if (playlistCollection != null)
                {
                    currentPlaylist = playlistCollection.First();
                }
            }
            if (currentPlaylist != null)
            {
                currentPlaylist.IsSelected = true;
                return currentPlaylist.PlaylistItem;
            }
            return null;
        }

        /// <summary>
        /// create playlist
        /// </summary>
        public void AddPlaylistCommandMethod()
        {
            AddTextWindow window = new AddTextWindow(MenuItemCategory.Playlists);
            window.Owner = MainViewManager.getInstence().MainWindowObject;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
            if (!window.IsCancel)
            {
                addName = window.InputValue;
                _loadWin = new LoadingWindow(TipsType.Insert);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                MainViewManager manager = MainViewManager.getInstence();
                if (manager.MainWindowObject != null)
                {
                    _loadWin.Owner = manager.MainWindowObject;
                }
                _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnAddPlaylistEvent);
                _loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// Builds the operation from the device and the typed name on a worker thread, attaches the
        /// four shared handlers and starts it; completion refreshes the page.
        /// </summary>
        private void OnAddPlaylistEvent()
        {
            Thread mythread = new Thread(() =>
            {
                procedure = new CalrivioPodLib.Transfer.MediaOperate.PlaylistOperate(_ipod, addName);
                procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
                procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                procedure.StartProcedure();
            });
            mythread.Name = "AddPlaylistThread";
            mythread.Start();
        }


        /// <summary>
        /// delete playlist
        /// </summary>
        public void DelPlaylistCommandMethod()
        {
            if (PlayListCollections == null || PlayListCollections.Count == 0)
            {
                return;
            }
            string note = "";
            // With nothing selected a notice is shown and no window opens.
            IEnumerable<PlaylistCollection> selplaylist = PlayListCollections.Where(p => p.IsSelected == true);
            if (selplaylist != null && selplaylist.Count() > 0)
            {
                PlaylistCollection playlist = selplaylist.First();
                bool result = false;
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(string.Format(LanguageResManager.GetResourceValue("Playlist_id_4"),playlist.PlaylistName));
                result = ToolsHelperView.OpenConfirmWindow(strBuilder.ToString(), ButtonType.YesNO);
                if (result)
                {
                    _loadWin = new LoadingWindow(TipsType.Delete);
                    _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                    MainViewManager manager = MainViewManager.getInstence();
                    if (manager.MainWindowObject != null)
                    {
                        _loadWin.Owner = manager.MainWindowObject;
                    }
                    _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDelPlaylistEvent);
                    _loadWin.ShowDialog();
                }
            }
            else
            {
                note = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(note);
            }
        }

        /// <summary>
        /// The ids are gathered on the thread that raises LoadDataEvent, before the worker starts,
        /// so the worker never walks the bound collection.
        /// </summary>
        private void OnDelPlaylistEvent()
        {
            List<PlaylistCollection> selplaylist = PlayListCollections.Where(p => p.IsSelected == true).ToList();
            if (selplaylist != null && selplaylist.Count() > 0)
            {
                List<long> DelPlaylist = new List<long>();
                foreach (PlaylistCollection item in selplaylist)
                {
                    DelPlaylist.Add(item.PlaylistId);
                }
                Thread mythread = new Thread(() =>
                {
                    procedure = new CalrivioPodLib.Transfer.MediaOperate.PlaylistOperate(_ipod, DelPlaylist, false);
                    procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
                    procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                    procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                    procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                    procedure.StartProcedure();
                });
                mythread.Name = "DelPlaylistThread";
                mythread.Start();
            }

        }

        /// <summary>
        /// Operate rename playlist
        /// </summary>
        public void UpdatePlaylistCommandMethod()
        {
            IEnumerable<PlaylistCollection> selplaylist = PlayListCollections.Where(p => p.IsSelected == true);
            if (selplaylist != null && selplaylist.Count() > 0)
            {
                PlaylistCollection playlist = selplaylist.First();
                if (playlist != null)
                {
                    string PlaylistName = playlist.PlaylistName;
                    AddTextWindow window = new AddTextWindow(PlaylistName, MenuItemCategory.Playlists);
                    window.ShowDialog();
                    if (!window.IsCancel)
                    {
                        // _currPlID serves both as the rename target and as the playlist that the
                        // refresh after completion selects again.
                        _currPlID = playlist.PlaylistId;
                        addName = window.InputValue;
                        _loadWin = new LoadingWindow(TipsType.Modify);
                        _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                        MainViewManager manager = MainViewManager.getInstence();
                        if (manager.MainWindowObject != null)
                        {
                            _loadWin.Owner = manager.MainWindowObject;
                        }
                        _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnUpdateDataEvent);
                        _loadWin.ShowDialog();
                        // Runs after the loading window has closed; it writes the typed name into
                        // this local entry.
                        playlist.PlaylistName = addName;
                    }
                }
            }
            else
            {
                string note = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(note);
            }
        }

        /// <summary>
        /// Builds the rename operation from the device, _currPlID and addName on a worker thread
        /// and starts it with the shared handlers.
        /// </summary>
        private void OnUpdateDataEvent()
        {
            Thread mythread = new Thread(() =>
            {
                procedure = new CalrivioPodLib.Transfer.MediaOperate.PlaylistOperate(_ipod, _currPlID, addName);
                procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
                procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                procedure.StartProcedure();
            });
            mythread.Name = "UpdatePlaylistThread";
            mythread.Start();
        }

        /// <summary>
        /// Folder export of the selected rows: an unregistered copy must pass the register window
        /// first, then the transfer window is prepared, DoTransfer starts its worker and the window
        /// is shown while it runs.
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            if (this.CanExecuteCommand(null))
            {
                bool result = true;
                IsAllowDrop = false;
                // If the register window returns false nothing is exported and drop is allowed
                // again right away.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools tool = ProgramValidTools.getInstance();
                    result = tool.OpenRegisterWindow(TimingEnum.PrepareT);
                }
                if (result)
                {
                    SingleTransfer transfer = SingleTransfer.GetInstance();
                    transfer.TransferType = OperatingType.toPC;
                    if (transfer.PrepareTransferWindow(IsDragExport))
                    {
                        DoTransfer();
                        transfer.ShowTransferWindow();
                    }
                    else
                    {
                        IsAllowDrop = true;
                    }
                }
                else
                {
                    IsAllowDrop = true;
                }
            }
        }

        /// <summary>
        /// DoTransfer
        /// </summary>
        private void DoTransfer()
        {
            List<TrackModel> selectedTracks = GetSelectedItems();
            Thread thread = new Thread(() =>
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    if (selectedTracks != null && selectedTracks.Count > 0)
                    {
                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            ProgramValidTools tool = ProgramValidTools.getInstance();
                            // An unregistered copy exports only the first FreeItems rows, e.g.
                            // with FreeItems 10 and 25 rows selected, rows 0 to 9 are copied and
                            // IsExceedLimit is set.
                            if (selectedTracks.Count > tool.FreeItems)
                            {
                                singleT.IsExceedLimit = true;
                                int free = tool.FreeItems;
                                selectedTracks = selectedTracks.GetRange(0, free);
                            }
                        }
                        singleT.PrepareData(selectedTracks.Count());
                        singleT.PrepareDataComplted();
                        string defaultPah = null;
                        // A drag export writes straight into the drop folder; otherwise
                        // CreatFolder makes a subfolder, named after the current playlist, under
                        // the default export path for the category.
                        if (IsDragExport)
                        {
                            if (!string.IsNullOrEmpty(this.DragExportFolderPath))
                            {
                                defaultPah = this.DragExportFolderPath;
                            }
                        }
                        else
                        {
                            defaultPah = singleT.GetExportPath(this.menuItemModel.ItemCategory);
                        }
                        string exportFolder = null;
                        if (IsDragExport)
                        {
                            exportFolder = defaultPah;
                        }
                        else
                        {
                            exportFolder = singleT.CreatFolder(defaultPah, this.CurrentSelectedPlaylist.PlaylistName); ;
                        }
                        singleT.OnCurrentState(LanguageResManager.GetResourceValue("playlistView_id_0"), MenuItemCategory.Music);
                        singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("playlistView_id_0"));
                        DriveInfo info = new DriveInfo(Path.GetPathRoot(exportFolder));
                        long freespace = info.AvailableFreeSpace;
                        // The drive's free bytes must exceed the total ByteCount of the rows;
                        // otherwise a message is shown, nothing is copied, and the completion
                        // steps below still run.
                        if (freespace > selectedTracks.Sum(p => p.ByteCount))
                        {
                            //**** Added for Logging ***
                            ToolsHelper.SysLog.LogMessager.WriteInfo("export directory:" + exportFolder);
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export selected playlist to pc ");
                            //*************************
                            foreach (TrackModel item in selectedTracks)
                            {
                                singleT.OnprogressMessage(item.Name);
                                // Once the transfer is cancelled, each remaining row is recorded
                                // as skipped but still counted as done.
                                if (singleT.IsBreak)
                                {
                                 CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Name);
                                }
                                else
                                {
                                    // The device path uses forward slashes, e.g. a FilePath of
                                    // a\b.mp3 becomes a/b.mp3 under the drive letter.
                                    string sourceFilePath = Path.Combine(_ipod.DriveLetter, item.TrackItem.FilePath.Replace("\\", "/"));
                                    if (_ipod.FileSystem.FileExists(sourceFilePath))
                                    {
                                        string extensionName = Path.GetExtension(sourceFilePath);
                                        string targetName = DirectoryNameValidater.CorrectFileName(item.Name);
                                        // A name that is empty after correction is saved as unknow
                                        // plus the source extension.
                                        if (string.IsNullOrEmpty(targetName))
                                        {
                                            targetName = "unknow";
                                        }
                                        string targetFilePath = null;
                                        if (extensionName!=null)
                                        {
                                            targetFilePath = Path.Combine(exportFolder, targetName + extensionName);
                                        }
                                        else
                                        {
                                            targetFilePath = Path.Combine(exportFolder, targetName);
                                        }
                                        currTransfer = LanguageResManager.GetResourceValue("Common_id_14") + item.Name;
                                        singleT.OnprogressMessage(currTransfer);
                                        // An existing file is never overwritten; GetNewFileName
                                        // picks another name in the same folder.
                                        if (File.Exists(targetFilePath))
                                        {
                                            targetFilePath = ToolsHelperView.GetNewFileName(exportFolder, targetName, extensionName);
                                        }
                                        // The progress handler is attached only around this copy,
                                        // so FileSystem_FileCopyProgress reports on the current
                                        // file alone.
                                        _ipod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                        _ipod.FileSystem.CopyFileFromDevice(sourceFilePath, targetFilePath);
                                        _ipod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                    }
                                    else
                                    {
                                        //**** Added for Logging ***
                                        CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddFailedToCollection(sourceFilePath, "MSG_TranResult_Failed_Not_Existed");
                                        ToolsHelper.SysLog.LogMessager.WriteInfo("music not found:" + sourceFilePath);
                                        //*************************
                                    }
                                }
                                singleT.OneItemCompleted(item.Name);
                                singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + item.Name);
                            }
                            //**** Added for Logging ***
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export selected playlist to pc" );
                            //*************************
                            if (IsDragExport)
                            {
                                string desk = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                                if (this.DragExportFolderPath.ToLower() == desk.ToLower())
                                {
                                    ToolsHelperView.RefreshDeskTop();
                                }
                            }
                        }
                        else
                        {
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                        }
                    }
                    // These steps always run, even with nothing copied, so the transfer window
                    // finishes and the drag state and drop permission are reset.
                    singleT.TransferCompleted(IsDragExport);
                    ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + this.menuItemModel.MenuItemName + " Completed!-------------------------");
                    this.IsAllowDrop = true;
                    this.IsDragExport = false;
                    this.DragExportFolderPath = string.Empty;
                });
            thread.Start();
        }

        /// <summary>
        /// Turns copy progress into a whole percentage; the + 0.0 forces floating division, e.g.
        /// 2,500,000 of 10,000,000 bytes gives 25, and a zero length gives NaN or infinity text
        /// instead of an exception.
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long bytesTransferred, int byteCopy)
        {
            string percent = Math.Round(bytesTransferred * 100 / (fileLength + 0.0), 0).ToString();
            SingleTransfer singleT = SingleTransfer.GetInstance();
            string msg = this.currTransfer + " (" + percent + "%)";
            singleT.OnprogressMessage(msg);

        }

        /// <summary>
        /// Entry for iTunes export: it needs a non-empty track list, passes the register check,
        /// prepares the iTunes transfer window and starts ExportToItunes; the worker copies only
        /// the selected rows.
        /// </summary>
        private void ExportToItunesMethod(iTunesAnalyze.iTunesLibCom.PlaylistCOM playlistCOM, iTunesAnalyze.iTunesLibCom.Model.PlaylistModel currentPlaylistModel)
        {
            if (PlaylistTracks != null && PlaylistTracks.Count > 0)
            {
                bool result = true;
                IsAllowDrop = false;
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools tool = ProgramValidTools.getInstance();
                    result = tool.OpenRegisterWindow(TimingEnum.PrepareT);
                }
                if (result)
                {
                    SingleTransfer transfer = SingleTransfer.GetInstance();
                    transfer.TransferType = OperatingType.toiTunes;
                    if (transfer.PrepareTransferWindow(false))
                    {
                        // The tracks are also added to an iTunes playlist only when both the
                        // playlist object and its model are given.
                        if (playlistCOM != null && currentPlaylistModel!=null)
                        {
                            ExportToItunes(playlistCOM, currentPlaylistModel);
                        }
                        else
                        {
                            ExportToItunes(null, null);
                        }
                        transfer.ShowTransferWindow();
                    }
                    else
                    {
                        IsAllowDrop = true;
                    }
                }
                else
                {
                    IsAllowDrop = true;
                }
            }
        }

        /// <summary>
        /// Copies the selected rows into an artist and album tree under the iTunes music folder and
        /// adds each one to the library, and to the given iTunes playlist when there is one.
        /// </summary>
        private void ExportToItunes(iTunesAnalyze.iTunesLibCom.PlaylistCOM playlistCOM, iTunesAnalyze.iTunesLibCom.Model.PlaylistModel currentPlaylistModel)
        {
            List<TrackModel> selectedTracks = GetSelectedItems();
            Thread thread = new Thread(() =>
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                if (selectedTracks != null && selectedTracks.Count > 0)
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools tool = ProgramValidTools.getInstance();
                        if (selectedTracks.Count > tool.FreeItems)
                        {
                            singleT.IsExceedLimit = true;
                            int free = tool.FreeItems;
                            selectedTracks = selectedTracks.GetRange(0, free);
                        }
                    }
                    singleT.PrepareData(selectedTracks.Count());
                    singleT.PrepareDataComplted();
                    singleT.OnCurrentState(LanguageResManager.GetResourceValue("playlistView_id_0"), MenuItemCategory.Music);
                    singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("playlistView_id_0"));
                    // The target root is the Music folder under the default iTunes path, created
                    // when missing.
                    string defaultPath = ToolsHelperView.ExportDefaultiTunesPath();
                    string mediaDefaultFolder = Path.Combine(defaultPath, "Music");
                    if (!Directory.Exists(mediaDefaultFolder))
                    {
                        Directory.CreateDirectory(mediaDefaultFolder);
                    }

                    string title = string.Format(LanguageResManager.GetResourceValue("Common_id_17"), this.menuItemModel.MenuItemName);
                    singleT.OnCurrentState(title, MenuItemCategory.Music);

                    iTunesAnalyze.iTunesLibCom.TrackCOM trackCOM = new iTunesAnalyze.iTunesLibCom.TrackCOM();
                    // Everything below depends on SetiTunesWindowMinmized returning true; when it
                    // returns false nothing is copied, but the transfer is still marked complete.
                    if (trackCOM.SetiTunesWindowMinmized())
                    {
                        DriveInfo info = new DriveInfo(Path.GetPathRoot(mediaDefaultFolder));
                        long freespace = info.AvailableFreeSpace;
                        if (freespace > selectedTracks.Sum(p => p.ByteCount))
                        {
                            // This static flag is set before copying starts, whether or not any
                            // file is then added.
                            ViewModel.iTunesViewModel.iTunesLibraryViewModel.IsAddedDataToiTunes = true;
                            foreach (TrackModel item in selectedTracks)
                            {
                                singleT.OnprogressMessage(item.Name);
                                if (singleT.IsBreak)
                                {
                                    CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Name);
                                }
                                else
                                {
                                    string sourceFilePath = Path.Combine(_ipod.DriveLetter, item.TrackItem.FilePath.Replace("\\", "/"));
                                    if (_ipod.FileSystem.FileExists(sourceFilePath))
                                    {
                                        // The returned path is empty when the track was already in
                                        // the library and null when the copy failed early, and it
                                        // is passed to the playlist call as it is.
                                        string targetFilePath = ExportItemToiTunes(singleT, mediaDefaultFolder, trackCOM, item, sourceFilePath);
                                        if (playlistCOM != null)
                                        {
                                            playlistCOM.AddTrackToPlaylist(targetFilePath, currentPlaylistModel);
                                        }
                                    }
                                    else
                                    {
                                        //**** Added for Logging ***
                                        CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddFailedToCollection(sourceFilePath, "MSG_TranResult_Failed_Not_Existed");
                                        ToolsHelper.SysLog.LogMessager.WriteInfo("music not found:" + sourceFilePath);
                                        //*************************
                                    }
                                }
                                singleT.OneItemCompleted(item.Name);
                                singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + item.Name);
                            }
                        }
                        else
                        {
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                        }
                    }
                }
                this.IsAllowDrop = true;
                singleT.TransferCompleted(true);
            });
            thread.Start();
        }

        /// <summary>
        /// Copies one track and adds it to the iTunes library unless a library track with the same
        /// name exists; in that case it records a skipped result and returns an empty string.
        /// </summary>
        private string ExportItemToiTunes(SingleTransfer singleT, string mediaDefaultFolder, iTunesAnalyze.iTunesLibCom.TrackCOM trackCOM, TrackModel item, string sourceFilePath)
        {
            string targetFilePath = null;
            try
            {
                if (!trackCOM.CheckTrackIsExistiTunesLib(item.Name))
                {
                    targetFilePath = GetUniqueiTunesTargetFilePath(mediaDefaultFolder,item,sourceFilePath);
                    currTransfer = LanguageResManager.GetResourceValue("Common_id_14") + item.Name;
                    singleT.OnprogressMessage(currTransfer);
                    _ipod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(FileSystem_FileCopyProgress);
                    try
                    {
                        _ipod.FileSystem.CopyFileFromDevice(sourceFilePath, targetFilePath);
                    }
                    finally
                    {
                        _ipod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(FileSystem_FileCopyProgress);
                    }
                    // The library entry gets the row's album and artist names along with the
                    // copied file path.
                    trackCOM.AddFileToiTunesLib(targetFilePath, item.AlbumName, item.Artist,0);
                }
                else
                {
                    string itemName = item != null ? item.Name : "Unkonw";
                    CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddFailedToCollection(itemName, "MSG_TranResult_Skiped_Existed");
                    targetFilePath = "";
                }
            }
            catch (System.IO.IOException ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("export to itunes fail:" + ex.ToString());
                CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddFailedToCollection(sourceFilePath);
                targetFilePath = null;
            }
            return targetFilePath;
        }

        /// <summary>
        /// Builds a collision-free target path inside the artist and album folder, with the
        /// corrected name cut to 30 characters, e.g. a 35-character title keeps its first 30
        /// characters, followed by the source extension.
        /// </summary>
        private static string GetUniqueiTunesTargetFilePath(string mediaDefaultFolder, TrackModel item, string sourceFilePath)
        {
            //Create itunes music item folder
            string itemFolder = CreateiTunesMusicItemFolder(mediaDefaultFolder, item);
            //Combine item file path
            string fileExtension = Path.GetExtension(sourceFilePath);

            string targetName = DirectoryNameValidater.CorrectFileName(item.Name);
            if (string.IsNullOrEmpty(targetName))
            {
                targetName = "unknow";
            }
            if (targetName.Length > 30)
            {
                targetName = targetName.Substring(0, 30);
            }

            string targetFilePath = Path.Combine(itemFolder, targetName + fileExtension);
            // If that file already exists, GetNewFileName picks another name in the same folder.
            if (File.Exists(targetFilePath))
            {
                targetFilePath = ToolsHelperView.GetNewFileName(itemFolder, targetName, fileExtension);
            }
            return targetFilePath;
        }

        /// <summary>
        /// Makes sure the folder Music root, artist, album exists and returns it; empty artist or
        /// album names fall back to localized defaults, and each part is corrected and cut to 30
        /// characters.
        /// </summary>
        private static string CreateiTunesMusicItemFolder(string mediaDefaultFolder, TrackModel item)
        {
            // -----Create Album Artist Folder-------
            string folderName = string.IsNullOrEmpty(item.Artist) ? LanguageResManager.GetResourceValue("mediaView_id_3") : item.Artist;
            folderName = DirectoryNameValidater.CorrectFileName(folderName);
            if (folderName.Length > 30)
            {
                folderName = folderName.Substring(0, 30);
            }
            string artistDir = Path.Combine(mediaDefaultFolder, folderName);
            // -----Create Album Folder-------
            string aName = string.IsNullOrEmpty(item.AlbumName) ? LanguageResManager.GetResourceValue("mediaView_id_4") : item.AlbumName;
            aName = DirectoryNameValidater.CorrectFileName(aName);
            if (aName.Length > 30)
            {
                aName = aName.Substring(0, 30);
            }
            string itemFolder;
            //Create itunes music item folder
            itemFolder = Path.Combine(artistDir, aName);
            if (!System.IO.Directory.Exists(itemFolder))
            {
                System.IO.Directory.CreateDirectory(itemFolder);
            }
            return itemFolder;
        }

        /// <summary>
        /// copy to device command
        /// </summary>
        private void ToDeviceMethod()
        {
            if (_ipod != null)
            {
                this.IsAllowDrop = false;
                //**** Added for Logging ***
                ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 1--------------");
                //*************************
                TransferHelper.OpenToDeviceWindow(this, _ipod);
                //**** Added for Logging ***
                ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 2--------------");
                //*************************
                this.IsAllowDrop = true;
            }

        }

        /// <summary>
        /// Returns the selected rows in display order, as a new list that is empty rather than null
        /// when none are selected.
        /// </summary>
        private List<TrackModel> GetSelectedItems()
        {
            List<TrackModel> selectedTracks = new List<TrackModel>();
            if (PlaylistTracks != null && PlaylistTracks.Count > 0)
            {
                foreach (TrackModel item in PlaylistTracks)
                {
                    if (item.IsSelected)
                    {
                        selectedTracks.Add(item);
                    }
                }
            }
            return selectedTracks;
        }

        /// <summary>
        /// Open Details Window
        /// </summary>
        public void OpenDetailsWindow()
        {
            TrackModel item = PlaylistTracks.ToList().Find(p => p.IsSelected == true);
            DetailWindow window = new DetailWindow(_ipod, item);
            window.Owner = MainViewManager.getInstence().MainWindowObject;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        /// <summary>
        /// Imports files into the selected playlist: the files come from the drop or from a
        /// multi-select file chooser, run through ImportViewModel in a modal transfer window, and
        /// then artwork is refreshed and results shown.
        /// </summary>
        public void AddTrackCommandMethod()
        {
            string note = "";
            IEnumerable<PlaylistCollection> playlists = PlayListCollections.Where(p => p.IsSelected == true);
            if (playlists != null && playlists.Count() > 0)
            {
                PlaylistCollection playlist = playlists.First();
                long playlistID = playlist.PlaylistId;
                bool isSupportVideo = _ipod.DeviceInfo.IsSupportVideo;
                // Unlike GetPlaylistFilter this asks for the Playlists category filter; an empty
                // filter is logged and ends the call.
                string mediaFilter = ToolsHelperView.GetMediaFilter(MenuItemCategory.Playlists, isSupportVideo);
                if (string.IsNullOrEmpty(mediaFilter))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                string[] mediaPath = null;
                if (IsDropImport)
                {
                    if (DropFilePathes != null)
                    {
                        mediaPath = DropFilePathes;
                    }
                }
                else
                {
                    mediaPath = ToolsHelperView.FileChooseDialog(mediaFilter, true);
                }
                // Choosing nothing, or dropping nothing, resets the drop state and ends the call.
                if (mediaPath == null || mediaPath.Count() == 0)
                {
                    IsAllowDrop = true;
                    IsDropImport = false;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                    return;
                }

                ProgramValidTools tool = ProgramValidTools.getInstance();
                // The import goes ahead only when OpenRegisterWindow returns true.
                if (tool.OpenRegisterWindow(TimingEnum.PrepareT))
                {
                    ImportViewModel transferVM = new ImportViewModel(mediaPath, MenuItemCategory.Playlists, _ipod, playlistID);
                    // Each imported track is appended to the rows through
                    // transferVM_ImportTrackCompletedEvent while the transfer window is open.
                    transferVM.ImportTrackCompletedEvent += new TransferUI.ViewModel.WindowViewModel.ImportViewModel.ImportTrackCompletedHandler(transferVM_ImportTrackCompletedEvent);
                    TransferUI.View.Windows.TransferWindow window = new TransferUI.View.Windows.TransferWindow();
                    MainWindowViewModel viewModel = MainViewManager.getInstence().MainWindowVM;
                    if (viewModel != null && viewModel.CurrDeviceVM != null && viewModel.CurrDeviceVM.iPod != null)
                    {
                        window.Tag = viewModel.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                    }
                    window.DataContext = transferVM;
                    if (MainViewManager.getInstence().MainWindowObject != null)
                    {
                        window.Owner = MainViewManager.getInstence().MainWindowObject;
                    }
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.ShowDialog();
                    // After the modal window closes, the handler is removed, artwork is reread on
                    // a worker thread and the result window opens.
                    transferVM.ImportTrackCompletedEvent -= new TransferUI.ViewModel.WindowViewModel.ImportViewModel.ImportTrackCompletedHandler(this.transferVM_ImportTrackCompletedEvent);
                    RefreshMediaArtwork(false);
                    TransferHelper.OpenResultWindow(false);
                    if (IsDropImport)
                    {
                        IsDropImport = false;
                        DropFilePathes = null;
                    }
                }
                mediaPath = null;
            }
            else
            {
                note = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(note);
            }
        }

        /// <summary>
        /// Rereads device artwork on a worker thread and then asks the control to reload the
        /// artwork of the visible tiles by calling its scroll handler with null arguments.
        /// </summary>
        private void RefreshMediaArtwork(bool isNotReadDB)
        {
            Thread thre = new Thread(() =>
            {
                if (_ipod != null)
                {
                    _ipod.RefreshArtWork(isNotReadDB);
                    if (playlistControl != null)
                    {
                        playlistControl.MediaTileViewListView_ScrollChanged(null, null);
                    }
                }
            });
            thre.Start();
        }

        /// <summary>
        /// Deletes the selected rows after a confirmation whose wording differs between one row and
        /// several; with nothing selected it shows a notice.
        /// </summary>
        public void DelCommandMethod()
        {
            if (PlaylistTracks == null || PlaylistTracks.Count == 0)
            {
                return;
            }
            IEnumerable<TrackModel> seltracks = PlaylistTracks.Where(p => p.IsSelected == true);
            string messageInf = "";
            if (seltracks.Count() == 0)
            {
                messageInf = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(messageInf);
                return;
            }
            if (seltracks.Count() == 1)
            {
                messageInf = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
            }
            else
            {
                messageInf = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }
            bool result = ToolsHelperView.OpenConfirmWindow(messageInf, ButtonType.YesNO);
            if (result)
            {
                _loadWin = new LoadingWindow(TipsType.Delete);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                MainViewManager manager = MainViewManager.getInstence();
                if (manager.MainWindowObject != null)
                {
                    _loadWin.Owner = manager.MainWindowObject;
                }
                _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
                _loadWin.ShowDialog();
            }
        }


        /// <summary>
        /// Takes a snapshot of the selected rows on a worker thread, drops rows without a device
        /// track, and starts DeleteTrack with the Playlists node name.
        /// </summary>
        private void OnDeleteDataEvent()
        {
            Thread mythread = new Thread(() =>
            {
                List<TrackModel> seltracks = PlaylistTracks.ToList().FindAll(p => p.IsSelected == true);
                if (seltracks != null && seltracks.Count > 0)
                {
                    List<Track> tracks = new List<Track>();
                    foreach (TrackModel track in seltracks)
                    {
                        if (track.TrackItem != null)
                        {
                            tracks.Add(track.TrackItem);
                        }
                    }
                    procedure = new CalrivioPodLib.Transfer.MediaOperate.DeleteTrack(_ipod, tracks, CalrivioPodLib.CommonEnum.Nodes.Playlists.ToString());
                    procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                    procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                    procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
                    procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                    procedure.StartProcedure();
                }
            });
            mythread.Name = "Delete Thread";
            mythread.Start();
        }

        /// <summary>
        /// Add track to playlist
        /// </summary>
        public void AddTrackToPlaylistCommandMethod()
        {
            IEnumerable<TrackModel> seltracks = PlaylistTracks.Where(p => p.IsSelected == true);
            if (seltracks != null && seltracks.Count() > 0)
            {
                UserPlaylistViewModel viewmodel = new UserPlaylistViewModel(_ipod);
                UserPlaylistWindow window = new UserPlaylistWindow();
                window.DataContext = viewmodel;
                window.ShowDialog();
                if (window.SelPlaylistID != -1)
                {
                    _selPid = window.SelPlaylistID;
                    _loadWin = new LoadingWindow(TipsType.Insert);
                    _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                    MainViewManager manager = MainViewManager.getInstence();
                    if (manager.MainWindowObject != null)
                    {
                        _loadWin.Owner = manager.MainWindowObject;
                    }
                    _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnAddTrackToPlaylistEvent);
                    _loadWin.ShowDialog();
                }
            }
            else
            {
                string note = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(note);
            }
        }

        /// <summary>
        /// Adds the selected rows to a given playlist id with no picker; an id of 0 or an empty
        /// selection returns at once.
        /// </summary>
        public void AddTrackToPlaylistCommondMethod(long playlistID)
        {
            _selPid = playlistID;
            if (_selPid == 0)
            {
                return;
            }
            IEnumerable<TrackModel> seltracks = PlaylistTracks.Where(p => p.IsSelected == true);
            if (seltracks == null || seltracks.Count() == 0)
            {
                return;
            }
            tipsMessage = LanguageResManager.GetResourceValue("Playlist_id_9");
            _loadWin = new LoadingWindow(TipsType.Insert);
            _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            MainViewManager manager = MainViewManager.getInstence();
            if (manager.MainWindowObject != null)
            {
                _loadWin.Owner = manager.MainWindowObject;
            }
            _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnAddTrackToPlaylistEvent);
            _loadWin.ShowDialog();
        }

        /// <summary>
        /// add track to playlist
        /// </summary>
        private void OnAddTrackToPlaylistEvent()
        {
            Thread mythead = new Thread(() =>
            {
                List<Track> tracks = new List<Track>();
                IEnumerable<TrackModel> seltracks = PlaylistTracks.Where(p => p.IsSelected == true);
                if (seltracks != null && seltracks.Count() > 0)
                {
                    foreach (TrackModel track in seltracks)
                    {
                        tracks.Add(track.TrackItem);
                    }
                }
                procedure = new CalrivioPodLib.Transfer.MediaOperate.PlaylistOperate(_ipod, tracks, _selPid);
                procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
                procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                procedure.StartProcedure();

            });
            mythead.Name = "AddTrackToPlThread";
            mythead.Start();
        }

        /// <summary>
        /// Does nothing; operations that raise this event get no visible response on this page.
        /// </summary>
        private void procedure_ProductLimitShowEvent(IPod pod, string shareDialogName)
        {

        }

        /// <summary>
        /// Status and error messages both end up as loading window text through getMessageText.
        /// </summary>
        private void procedure_ProcedureMessageEvent(string messID, params object[] parms)
        {
            getMessageText(messID, parms);

        }

        private void procedure_ProcedureErrorEvent(string messID, params object[] parms)
        {
            getMessageText(messID, parms);
        }

        /// <summary>
        /// Runs on the operation's thread: it shows the final message, removes all four handlers
        /// from procedure, then on the UI thread closes the loading window and starts a refresh.
        /// </summary>
        private void procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            getMessageText(messID, parms);
            procedure.ProductLimitShowEvent -= new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
            procedure.ProcedureMessageEvent -= new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            procedure.ProcedureErrorEvent -= new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            procedure.ProcedureCompeleteEvent -= new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_loadWin != null)
                {
                    _loadWin.Close();
                    _loadWin = null;
                }
                // RefreshMethod opens a modal window inside Invoke, so the operation thread waits
                // here until the refresh window closes.
                RefreshMethod();
            }));
        }

        /// <summary>
        /// Removes the first row whose DBId matches, on the UI thread.
        /// </summary>
        private void procedure_RemoveCollectionEvent(long trackDBId)
        {
            TrackModel trackModel = PlaylistTracks.First(m => m.TrackItem.DBId == trackDBId);
            if (trackModel != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    PlaylistTracks.Remove(trackModel);
                }));
            }
        }

        /// <summary>
        /// Appends the imported track as a new row on the UI thread; the row starts with no
        /// placeholder cover, and after the add the count is at least one, so IsHasData ends up
        /// Collapsed.
        /// </summary>
        public void transferVM_ImportTrackCompletedEvent(Track track)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TrackModel trackmodel = new TrackModel(track);
                PlaylistTracks.Add(trackmodel);

                if (PlaylistTracks != null)
                {
                    if (PlaylistTracks.Count == 0)
                    {
                        IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        IsHasData = Visibility.Collapsed;
                    }
                }
            }));
        }

        /// <summary>
        /// Returns the device tracks behind the selected rows in display order, skipping rows
        /// without one; the id argument does not take part.
        /// </summary>
        public List<Track> GetPlaylistSelect(int playlistID)
        {
            IEnumerable<TrackModel> selTracks = PlaylistTracks.Where(p => p.IsSelected == true);
            List<Track> tracks = new List<Track>();
            foreach (TrackModel track in selTracks)
            {
                if (track.TrackItem != null)
                {
                    tracks.Add(track.TrackItem);
                }
            }
            return tracks;
        }

        /// <summary>
        /// Clean collection data
        /// </summary>
        private void CleanCollectionData()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (PlayListCollections != null)
                {
                    PlayListCollections.Clear();
                }
                if (PlaylistTracks != null)
                {
                    PlaylistTracks.Clear();
                }
            }));
        }

        /// <summary>
        /// Looks up the localized text for messID, falls back to the id itself, formats in any
        /// parameters and shows it in the open loading window.
        /// </summary>
        private void getMessageText(string messID, params object[] parms)
        {
            string messageText = "";

            string message = LanguageResManager.GetResourceValue(messID);
            if (string.IsNullOrEmpty(message))
            {
                message = messID;
            }
            // E.g. if the resource text were Deleted {0} of {1}, the parameters 3 and 5 would give
            // Deleted 3 of 5.
            if (parms != null && parms.Count() > 0)
            {
                messageText = string.Format(message, parms);
            }
            else
            {
                messageText = message;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_loadWin != null)
                {
                    _loadWin.SetLoadingTips(messageText);
                }
            }));
        }


        #region ComputeMusicInfo
        /// <summary>
        /// Sends the row count and total bytes to the base statistics, e.g. rows of 4,000,000,
        /// 5,000,000 and 1,000,000 bytes give 3 and 10,000,000.
        /// </summary>
        private void ComputeMusicInfo()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                int itemCount = 0;
                long byteCount = 0;
                itemCount = this.PlaylistTracks.Count;
                byteCount = this.PlaylistTracks.Sum(t => t.ByteCount);
                base.StatisticalDatas(itemCount, byteCount);
            }));
        }

        #endregion



        #region ConvertByteToImage


        /// <summary>
        /// Prefers the iOS byte artwork, then the bitmap; null means the row keeps its placeholder.
        /// </summary>
        private BitmapSource ConvertTrackArtwork(TrackModel trackModel)
        {
            if (trackModel.ArtworkByte != null && trackModel.ArtworkByte.Length > 0)
            {
                return ImageHelper.ConvertBytesToBitmapSource(trackModel.ArtworkByte);
            }
            else if (trackModel.ArtworkBitmap != null)
            {
                return ImageHelper.ConvertBitmapToBitmapSource(trackModel.ArtworkBitmap);
            }
            return null;

        }

        #endregion

        /// <summary>
        /// Counts tracks over all playlists that are neither master nor smart, purchases included;
        /// a track in two such playlists counts twice, e.g. lists of 5 and 3 tracks give 8.
        /// </summary>
        public override int GetExportCount()
        {
            int exCount = 0;
            if (PlayListCollections != null && PlayListCollections.Count > 0)
            {
                foreach (PlaylistCollection playItem in PlayListCollections)
                {
                    if (!playItem.IsMaster && !playItem.IsSmartPlaylist)
                    {
                        exCount = exCount + playItem.PlaylistItem.BindingTrackList.Count;
                    }
                }
            }
            return exCount;
        }
        /// <summary>
        /// Exports every user playlist into its own folder under the default export path; when the
        /// transfer is already cancelled it records every track of those playlists as skipped
        /// instead.
        /// </summary>
        public override void ExportAllToPc()
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            if (singleT.IsBreak)
            {
                if (PlayListCollections != null && PlayListCollections.Count > 0)
                {
                    foreach (PlaylistCollection playItem in PlayListCollections)
                    {
                        if (!playItem.IsMaster && !playItem.IsSmartPlaylist && playItem.PlaylistItem.BindingTrackList != null && playItem.PlaylistItem.BindingTrackList.Count > 0)
                        {
                            foreach (Track item in playItem.PlaylistItem.BindingTrackList)
                            {
                                CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Title);
                            }
                        }
                    }
                }
            }
            else
            {
                string defaultPah = singleT.GetExportPath(this.menuItemModel.ItemCategory);
                if (PlayListCollections != null && PlayListCollections.Count > 0)
                {
                    singleT.OnCurrentState(LanguageResManager.GetResourceValue("playlistView_id_0"), MenuItemCategory.Music);
                    singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("playlistView_id_0"));
                    //**** Added for Logging ***
                    ToolsHelper.SysLog.LogMessager.WriteInfo("export directory:" + defaultPah);
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export all playlist to pc ");
                    //*************************
                    foreach (PlaylistCollection playItem in PlayListCollections)
                    {
                        if (!playItem.IsMaster && !playItem.IsSmartPlaylist)
                        {
                            string folderPath = singleT.CreatFolder(defaultPah, playItem.PlaylistName); ;
                            IEnumerable<Track> tracks = playItem.PlaylistItem.BindingTrackList;
                            // Free space is checked per playlist; a playlist that does not fit
                            // shows a message and is skipped, and the next one is tried.
                            DriveInfo info = new DriveInfo(Path.GetPathRoot(folderPath));
                            long freespace = info.AvailableFreeSpace;
                            if (freespace > tracks.Sum(p => p.FileSize.ByteCount))
                            {
                                foreach (Track track in tracks)
                                {
                                singleT.OnprogressMessage(track.Title);
                                    if (singleT.IsBreak)
                                    {
                                        CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(track.Title);
                                    }
                                    else
                                    {
                                        // Same copy rules as DoTransfer, but the name comes from
                                        // the track title and a missing file is only logged.
                                        string soucePath = System.IO.Path.Combine(_ipod.DriveLetter, track.FilePath.Replace("\\", "/"));
                                        if ( _ipod.FileSystem.FileExists(soucePath))
                                        {
                                            string extensionName = Path.GetExtension(soucePath);
                                            string targetName = DirectoryNameValidater.CorrectFileName(track.Title);
                                            if (string.IsNullOrEmpty(targetName))
                                            {
                                                targetName = "unknow";
                                            }
                                            string targetPath = null;
                                            if (extensionName!=null)
                                            {
                                                targetPath = Path.Combine(folderPath, targetName + extensionName);
                                            }
                                            else
                                            {
                                                targetPath = Path.Combine(folderPath, targetName);
                                            }
                                            if (File.Exists(targetPath))
                                            {
                                                targetPath = ToolsHelperView.GetNewFileName(folderPath, targetName, extensionName);
                                            }
                                            currTransfer = LanguageResManager.GetResourceValue("Common_id_14") + track.Title;
                                            singleT.OnprogressMessage(currTransfer);
                                            _ipod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                            _ipod.FileSystem.CopyFileFromDevice(soucePath, targetPath);
                                            _ipod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                        }
                                        else
                                        {
                                            //**** Added for Logging ***
                                            ToolsHelper.SysLog.LogMessager.WriteInfo("music not found:" + soucePath);
                                            //*************************
                                        }
                                    }

                                    singleT.OneItemCompleted(track.Title);
                                    // Leaves this playlist's loop as soon as the transfer's done
                                    // count reaches its total.
                                    if (singleT.CurrentItems == singleT.TotalItems)
                                    {
                                        break;
                                    }
                                    singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + track.Title);
                                }
                            }
                            else
                            {
                                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                                continue;
                            }
                        }
                    }
                    //**** Added for Logging ***
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export all playlist to pc over");
                    //*************************
                }
            }
        }

        /// <summary>
        /// Exports every user playlist to iTunes: for each it creates or reuses an iTunes playlist
        /// with the same name, copies each track through ExportItemToiTunes and adds it to that
        /// playlist.
        /// </summary>
        public override void ExportAllToItunes()
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            if (singleT.IsBreak)
            {
                if (PlayListCollections != null && PlayListCollections.Count > 0)
                {
                    foreach (PlaylistCollection playItem in PlayListCollections)
                    {
                        if (!playItem.IsMaster && !playItem.IsSmartPlaylist && playItem.PlaylistItem.BindingTrackList != null && playItem.PlaylistItem.BindingTrackList.Count > 0)
                        {
                            foreach (Track item in playItem.PlaylistItem.BindingTrackList)
                            {
                                CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(item.Title);
                            }
                        }
                    }
                }
            }
            else
            {
                List<PlaylistCollection> allplaylist = new List<PlaylistCollection>();
                if (PlayListCollections != null && PlayListCollections.Count > 0)
                {
                    foreach (PlaylistCollection item in PlayListCollections)
                    {
                        if (!item.IsMaster && !item.IsSmartPlaylist)
                        {
                            allplaylist.Add(item);
                        }
                    }
                }
                string defaultPath = ToolsHelperView.ExportDefaultiTunesPath();
                string mediaDefaultFolder = Path.Combine(defaultPath, "Music");
                if (!Directory.Exists(mediaDefaultFolder))
                {
                    Directory.CreateDirectory(mediaDefaultFolder);
                }
                singleT.OnCurrentState(LanguageResManager.GetResourceValue("playlistView_id_0"), MenuItemCategory.Music);
                singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("playlistView_id_0"));

                iTunesAnalyze.iTunesLibCom.TrackCOM trackCOM = new iTunesAnalyze.iTunesLibCom.TrackCOM();
                if (trackCOM.SetiTunesWindowMinmized())
                {
                    iTunesAnalyze.iTunesLibCom.PlaylistCOM adder = new iTunesAnalyze.iTunesLibCom.PlaylistCOM();
                    if (allplaylist != null && allplaylist.Count > 0)
                    {
                        foreach (PlaylistCollection colll in allplaylist)
                        {
                            iTunesAnalyze.iTunesLibCom.Model.PlaylistModel pli = new iTunesAnalyze.iTunesLibCom.Model.PlaylistModel();
                            // The iTunes playlist is created or found before its tracks are
                            // checked, so a playlist with no tracks still appears in iTunes.
                            if (!adder.CheckPlayListIsExist(colll.PlaylistName))
                            {
                                pli = adder.CreatePlayList(colll.PlaylistName);
                            }
                            else
                            {
                                pli = adder.FindPlaylist(colll.PlaylistName);
                            }

                            IEnumerable<Track> tracks = colll.PlaylistItem.BindingTrackList;
                            if (tracks != null && tracks.Count() > 0)
                            {
                                DriveInfo info = new DriveInfo(Path.GetPathRoot(mediaDefaultFolder));
                                long freespace = info.AvailableFreeSpace;
                                // Free space is checked per playlist against the iTunes music
                                // folder; a playlist that does not fit shows a message and is
                                // skipped.
                                if (freespace > tracks.Sum(p => p.FileSize.ByteCount))//***has free space****//
                                {
                                    foreach (Track track in tracks)
                                    {
                                    singleT.OnprogressMessage(track.Title);
                                        if (singleT.IsBreak)
                                        {
                                            CalrivioPodLib.Transfer.ResultData.ResultDataManager.getInstence().AddSkipToCollection(track.Title);
                                        }
                                        else
                                        {
                                            string sourceFilePath = Path.Combine(_ipod.DriveLetter, track.FilePath.Replace("\\", "/"));
                                            if (_ipod.FileSystem.FileExists(sourceFilePath))
                                            {
                                                TrackModel trackModel = new TrackModel(track);
                                                string targetFilePath = ExportItemToiTunes(singleT, mediaDefaultFolder, trackCOM, trackModel, sourceFilePath);
                                                if (adder != null)
                                                {
                                                    adder.AddTrackToPlaylist(targetFilePath, pli);
                                                }
                                            }
                                            else
                                            {
                                                ToolsHelper.SysLog.LogMessager.WriteInfo("track file is not exist :" + sourceFilePath);
                                            }
                                        }
                                        singleT.OneItemCompleted(track.Title);
                                        // Leaves this playlist's loop once the transfer's done
                                        // count reaches its total.
                                        if (singleT.CurrentItems == singleT.TotalItems)
                                        {
                                            break;
                                        }
                                        singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + track.Title);
                                    }
                                }
                                else
                                {
                                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates or finds an iTunes playlist named after the selected sidebar entry, selects
        /// every shown row and runs the normal iTunes export into that playlist.
        /// </summary>
        private void ExportSinglePlaylistToiTunes()
        {
            PlaylistCollection sourcePlaylist = PlayListCollections.ToList().Find(p => p.IsSelected == true);
            if (sourcePlaylist != null)
            {
                iTunesAnalyze.iTunesLibCom.Model.PlaylistModel inserted = new iTunesAnalyze.iTunesLibCom.Model.PlaylistModel();
                iTunesAnalyze.iTunesLibCom.PlaylistCOM adder = new iTunesAnalyze.iTunesLibCom.PlaylistCOM();
                // The iTunes playlist is made before the register check in ExportToItunesMethod,
                // so it exists even if that check stops the export.
                if (!adder.CheckPlayListIsExist(sourcePlaylist.PlaylistName))
                {
                    inserted = adder.CreatePlayList(sourcePlaylist.PlaylistName);
                }
                else
                {
                    inserted = adder.FindPlaylist(sourcePlaylist.PlaylistName);
                }
                //******* export all musics within selected customer playlist ************
                SelectCustomerPlaylistMusics();
                this.ExportToItunesMethod(adder, inserted);
            }
        }

        /// <summary>
        /// Selects every row shown; with a search active, only the matching rows are included.
        /// </summary>
        private void SelectCustomerPlaylistMusics()
        {
            foreach (TrackModel track in PlaylistTracks)
            {
                track.IsSelected = true;
            }
        }

        /// <summary>
        /// True when a playlist that is neither master nor smart is selected; it backs the
        /// single-playlist iTunes command.
        /// </summary>
        private bool HasCustomerPlaylistSelected()
        {
            foreach (PlaylistCollection playItem in PlayListCollections)
            {
                if (!playItem.IsMaster && !playItem.IsSmartPlaylist && playItem.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the search text and shows a modal loading window whose LoadDataEvent runs
        /// OnSearchPlaylist.
        /// </summary>
        public override void SearchData(string searchString)
        {
            this.SearchString = searchString;
            _loadWin = new LoadingWindow(TipsType.Delete);
            _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            string strInfo = LanguageResManager.GetResourceValue("MSG_Id_3");
            _loadWin.SetLoadingTips(strInfo);
            _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
            _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSearchPlaylist);
            _loadWin.ShowDialog();
        }


        /// <summary>
        /// Check it's track search or LoadTrack
        /// </summary>
        /// <returns></returns>
        private bool CheckIsSearch()
        {
            bool result = false;
            int allItem = _currentPlaylist.BindingTrackList.Count;
            if (string.IsNullOrEmpty(this.SearchString))
            {
                if (this.PlaylistTracks.Count != allItem)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                if (_currentPlaylist.BindingTrackList == null || _currentPlaylist.BindingTrackList.Count == 0)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// On a worker thread, an empty search reloads the full playlist through LoadPlaylistTrcks;
        /// otherwise it shows matching tracks and closes the loading window.
        /// </summary>
        private void OnSearchPlaylist()
        {
            Thread myThread = new Thread(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    PlaylistTracks.Clear();
                }));
                if (string.IsNullOrEmpty(this.SearchString))
                {
                    LoadPlaylistTrcks(_currentPlaylist);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        PlaylistTracks.Clear();
                        if (DefaultArtworkImage == null)
                        {
                            DefaultArtworkImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Media/album_show.png"));
                        }
                    }));
                    
                    // The track fields and SearchString are lowercased, so love and Love both
                    // match the title Love Song. The media-type filter used by LoadPlaylistTrcks
                    // is not applied here.
                    IEnumerable<Track> TackList = _currentPlaylist.BindingTrackList.FindAll(t => t.Title.ToLower().Contains(this.SearchString.ToLower()) || t.Artist.ToLower().Contains(this.SearchString.ToLower()) || t.Album.ToLower().Contains(this.SearchString.ToLower()));
                    if (TackList != null)
                    {
                        if (TackList.Count() == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                    }
                    if (TackList != null && TackList.Count() > 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            foreach (Track item in TackList)
                            {
                                TrackModel track = new TrackModel(item);
                                track.ArtworkImg = DefaultArtworkImage;
                                PlaylistTracks.Add(track);
                            }
                        }));
                    }
                    ComputeMusicInfo();
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        _loadWin.Close();
                    }
                }));
            });
            myThread.Start();
        }

        /// <summary>
        /// Picks the playlists to copy to another device. With isAll, isClone includes the master
        /// and otherwise leaves it out; purchases and smart playlists are always left out. Without
        /// isAll it takes the selected entries.
        /// </summary>
        public List<CalrivioPodLib.Parsers.iTunesDB.Playlist> CollectPlaylistDatas(List<PlaylistCollection> targetPlaylists, bool isAll, bool isClone)
        {
            List<CalrivioPodLib.Parsers.iTunesDB.Playlist> sourcelist = new List<CalrivioPodLib.Parsers.iTunesDB.Playlist>();
            IEnumerable<PlaylistCollection> allplaylist=null;
            if (isAll)
            {
                if (isClone)//All Playlist
                {
                    allplaylist = this.PlayListCollections.Where(p => p.IsSmartPlaylist == false && p.IsPurchases==false);
                }
                else// All Playlist except master,Purchases
                {
                    allplaylist = this.PlayListCollections.Where(p => p.IsSmartPlaylist == false && p.IsMaster == false && p.IsPurchases == false);
                }
            }
            else//selected playlist
            {
                allplaylist = this.PlayListCollections.Where(p => p.IsSelected == true);
            }
            if (allplaylist != null && allplaylist.Count() > 0)
            {
                // With no target list every candidate is returned; otherwise candidates whose name
                // exactly equals a target name are dropped, e.g. Run and Chill against a target
                // holding Run leave only Chill.
                if (targetPlaylists == null || targetPlaylists.Count == 0)//Don't choose target ,send all selected playlist
                {
                    foreach (PlaylistCollection item in allplaylist)
                    {
                        if (item.PlaylistItem != null)
                        {
                            sourcelist.Add(item.PlaylistItem);
                        }
                    }
                }
                else//***Compare with target,filter the same name playlist
                {
                    foreach (PlaylistCollection itm in allplaylist)
                    {
                        PlaylistCollection result = targetPlaylists.Find(t => t.PlaylistName == itm.PlaylistName);
                        if (result == null && itm.PlaylistItem != null)
                        {
                            sourcelist.Add(itm.PlaylistItem);
                        }
                    }
                }
            }
            return sourcelist;
        }

        /// <summary>
        /// To device playlist
        /// </summary>
        public void ToDevicePlaylistMethod()
        {
            MainViewManager manager = MainViewManager.getInstence();
            string serialNumber = _ipod.DeviceInfo.SerialNumber;

            // Other devices are those whose serial differs from this one; with none, a notice is
            // shown instead.
            List<IPod> CIPods = CalrivioPodLib.CPod.CIPodManager.getInstence().GetOthersCIPod(serialNumber);
            if (CIPods != null && CIPods.Count > 0)
            {
                //device collection
                IPod desTarget = null;
                if (CIPods.Count > 1)
                {
                    DeviceSelViewModel deviceSelMemu = new DeviceSelViewModel(_ipod);
                    DeviceSelWindow deviceSelWin = new DeviceSelWindow();
                    deviceSelWin.Tag = serialNumber;
                    deviceSelWin.DataContext = deviceSelMemu;
                    deviceSelWin.Owner = manager.MainWindowObject;
                    deviceSelWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    deviceSelWin.ShowDialog();
                    if (deviceSelWin.Result)
                    {
                        desTarget = deviceSelMemu.GetSelectDeviceIPod();
                    }
                    else
                    {
                        desTarget = null;
                    }
                }
                else if(CIPods.Count == 1)
                {
                    desTarget = CIPods.First();
                }
                //show playlist select window
                if (desTarget != null)
                {
                    // Only playlists that are not master, purchases or smart are offered; with
                    // none, no window opens.
                    List<PlaylistCollection> playlist = GetPlaylistItems();
                    if (playlist != null && playlist.Count > 0)
                    {
                        playlistSelViewModel vm = new playlistSelViewModel(playlist);
                        PlaylistSelWindow playSelw = new PlaylistSelWindow();
                        playSelw.Tag = _ipod.DeviceInfo.SerialNumber;
                        playSelw.DataContext = vm;
                        if (manager.MainWindowObject != null)
                        {
                            playSelw.Owner = manager.MainWindowObject;
                        }
                        playSelw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        playSelw.ShowDialog();
                        if (playSelw.Result)
                        {
                            List<Playlist> selectedlist = new List<Playlist>();
                            List<UserPlaylistModel> playits = vm.SelPlaylist;
                            if (playits != null && playits.Count > 0)
                            {
                                foreach (UserPlaylistModel item in playits)
                                {
                                    Playlist pl = item.DevicePlaylist;
                                    if (pl != null)
                                    {
                                        selectedlist.Add(pl);
                                    }
                                }
                            }
                            // Only the chosen entries that carry a device Playlist are sent.
                            if (selectedlist != null && selectedlist.Count > 0)
                            {
                                ToDeviceViewModel transviewmodel = new ToDeviceViewModel(selectedlist, _ipod, desTarget);
                                TransferUI.View.Windows.TransferWindow transferWin = new TransferUI.View.Windows.TransferWindow();
                                MainWindowViewModel viewModel = MainViewManager.getInstence().MainWindowVM;
                                if (viewModel != null && viewModel.CurrDeviceVM != null && viewModel.CurrDeviceVM.iPod != null)
                                {
                                    transferWin.Tag = viewModel.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                                }
                                transferWin.DataContext = transviewmodel;
                                if (MainViewManager.getInstence().MainWindowObject != null)
                                {
                                    transferWin.Owner = MainViewManager.getInstence().MainWindowObject;
                                }
                                transferWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                transferWin.ShowDialog();
                                TransferHelper.OpenResultWindow(false);
                            }
                        }
                    }
                }
            }
            else
            {
                string note = LanguageResManager.GetResourceValue("NoticeMessage_id_1");
                ToolsHelperView.OpenConfirmWindow(note, ButtonType.Ok);
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no user playlists.
        /// </summary>
        private List<PlaylistCollection> GetPlaylistItems()
        {
            IEnumerable<PlaylistCollection> useritem = this.PlayListCollections.Where(p => p.IsMaster == false && p.IsPurchases == false && p.IsSmartPlaylist==false);
            if (useritem != null && useritem.Count() > 0)
            {
                return useritem.ToList();
            }
            return null;
        }

        /// <summary>
        /// Shows the damage dialog on the UI thread, only once the main window is loaded, and if
        /// the user asks for it, calls the main window's log-sending method.
        /// </summary>
        public void DataBaesDamageMessage()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainViewManager manager = MainViewManager.getInstence();
                if (manager.MainWindowObject != null && manager.MainWindowObject.IsLoaded)
                {
                    DamageWindow window = new DamageWindow();
                    if (manager.MainWindowObject != null)
                    {
                        window.Owner = manager.MainWindowObject;
                    }
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.ShowDialog();
                    if (window.IsSendLog)
                    {
                        if (manager.MainWindowObject != null)
                        {
                            manager.MainWindowObject.SendLogToiMobie();
                        }
                    }
                }
            }));
        }

        #endregion

        #region#Delegate

        /// <summary>
        /// Handler type for BackToManagementEvent.
        /// </summary>
        public delegate void BackToManagementHandl();

        /// <summary>
        /// Handler type for LeafContentSwitchMenuVisibilityEvent; the flag is the parsed command
        /// parameter.
        /// </summary>
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);

        #endregion
    }
}
