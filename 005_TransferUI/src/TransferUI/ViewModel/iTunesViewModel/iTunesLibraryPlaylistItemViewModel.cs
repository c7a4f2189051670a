/*
 * Wraps one Playlist entity for display by copying its values into fields when it is constructed.
 * These fields are snapshots: later changes to the Playlist do not show up here, and the setters
 * change only this view model, never _playList. Every setter except IsMusicPlaylist's stores its
 * value and then passes the property name to OnPropertyChanged. IsSelected and StyleResourceKey
 * hold display state that never comes from the Playlist.
 */
using iTunesAnalyze.Entity;

namespace TransferUI.ViewModel.iTunesViewModel
{
    public class iTunesLibraryPlaylistItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Keeps the source entity that the values were copied from; the parameterless constructor
        /// leaves it null.
        /// </summary>
        public Playlist _playList;

        private bool _isSelected;
        private int _playListMediaCount;
        private string _name;
        private bool _isMaster;
        private int _playlistId;
        private string _playlistPersistentId;
        private int _dstinguishedKind;
        private string _music;
        private bool _isTvShow;
        private bool _isVisible;
        private bool _isMusicPlaylist;
        /// <summary>
        /// Because this is a field initializer, both constructors start with this key.
        /// </summary>
        private string _styleResourceKey = "ItunesLibraryPlaylistStyle";

        /// <summary>
        /// playList must not be null, since the first read below dereferences it.
        /// </summary>
        public iTunesLibraryPlaylistItemViewModel(Playlist playList)
        {
            _playList = playList;
            _name = playList.Name;
            // Items.Count is read only once, so the count goes stale if items are later added or
            // removed, unless PlayListMediaCount is set again.
            _playListMediaCount = playList.Items.Count;
            _isMaster = playList.Master;
            _playlistId = playList.Playlistid;
            _playlistPersistentId = playList.Playlistpersistentid;
            _dstinguishedKind = playList.Distinguishedkind;
            _music = playList.Music;
            _isTvShow = playList.Tvshows;
            _isVisible = playList.Visible;

        }
        /// <summary>
        /// Leaves every field at its default (null, 0 or false) except the style key, so values
        /// must then be supplied through the setters.
        /// </summary>
        public iTunesLibraryPlaylistItemViewModel()
        {
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public int PlayListMediaCount
        {
            get { return _playListMediaCount; }
            set
            {
                _playListMediaCount = value;
                OnPropertyChanged("PlayListMediaCount");
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public bool IsMaster
        {
            get { return _isMaster; }
            set
            {
                _isMaster = value;
                OnPropertyChanged("IsMaster");
            }
        }
        public int PlaylistId
        {
            get { return _playlistId; }
            set
            {
                _playlistId = value;
                OnPropertyChanged("PlaylistId");
            }
        }
        public string PlaylistPersistentId
        {
            get { return _playlistPersistentId; }
            set
            {
                _playlistPersistentId = value;
                OnPropertyChanged("PlaylistPersistentId");
            }
        }
        public int  DistinguishedKind
        {
            get { return _dstinguishedKind; }
            set
            {
                _dstinguishedKind = value;
                OnPropertyChanged("DistinguishedKind");
            }
        }
        public string Music
        {
            get { return _music; }
            set
            {
                _music = value;
                OnPropertyChanged("Music");
            }
        }
        /// <summary>
        /// The default is "ItunesLibraryPlaylistStyle" until a new key is assigned here, which
        /// notifies bindings like the other setters.
        /// </summary>
        public string StyleResourceKey
        {
            get { return _styleResourceKey; }
            set
            {
                _styleResourceKey = value;
                OnPropertyChanged("StyleResourceKey");
            }
        }

        public bool IsTvShow
        {
            get { return _isTvShow; }
            set
            {
                _isTvShow = value;
                OnPropertyChanged("IsTvShow");
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value;
            OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Neither constructor sets this value, so it stays false until assigned, and its setter
        /// stores the value without calling OnPropertyChanged.
        /// </summary>
        public bool IsMusicPlaylist
        {
            get { return _isMusicPlaylist; }
            set { _isMusicPlaylist = value; }
        }
    }
}
