/*
 * Wraps a Playlist entity so a view can bind to it. Most properties read from and write straight
 * into the wrapped _playList and keep no copy here. Selection, media count, icon and play-icon
 * visibility are held only in this view model. Every setter stores the value first and then raises
 * OnPropertyChanged with the property's own name, so bound views re-read the new value.
 */
using iTunesAnalyze.Entity;
using System.Windows.Media;
using System.Windows;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// the viewmodel for iTunesPlaylist.
    /// </summary>
    public class iTunesLibPlayListViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the constructor, which does not check it for null; every forwarding property
        /// dereferences it, so a null playlist fails on the first read of Name or any other
        /// forwarded property.
        /// </summary>
        public Playlist _playList;
        private bool _isSelected = false;
        /// <summary>
        /// Holds the count as text, not as a number; nothing in this class computes it, so it stays
        /// null until a caller sets it.
        /// </summary>
        private  string _playListMediaCount;

        private  ImageSource _playlistIcon;

        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value, Visibility.Visible, until a
        /// caller sets it.
        /// </summary>
        private  Visibility _playIconVisibility;



        /// <summary>
        /// construction
        /// </summary>
        /// <param name="playList"></param>
        public iTunesLibPlayListViewModel( Playlist playList)
        {
            // Only _playList is set here; the view-only fields keep their defaults, so IsSelected
            // starts false.
            this._playList = playList;

        }



        /// <summary>
        /// IsSelected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                this._isSelected = value;
                // Raised after the field changes, so a binding that reacts to the notification
                // reads the new value; it fires even when the value is unchanged.
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// the media count of playlist.
        /// </summary>
        public string PlayListMediaCount
        {

            get
            {
                
                return this._playListMediaCount;
            }
            set
            {
                this._playListMediaCount = value;
                OnPropertyChanged("PlayListMediaCount");
            }
        }


        /// <summary>
        /// Gets or sets the playlist name.
        /// </summary>
        public string Name
        {
            get { 
                // No local field backs this property; the value always comes from the wrapped
                // playlist.
                return this._playList.Name; }
            set {
                // The new name goes into the wrapped playlist before the notification, so the
                // entity and the bound view agree.
                this._playList.Name = value;
                OnPropertyChanged("Name");
            }
        }

      


        /// <summary>
        /// Gets or sets the Master flag of the playlist.
        /// </summary>
        public bool Master
        {
            get { return this._playList.Master; }
            set
            {
                this._playList.Master = value;
                OnPropertyChanged("Master");
            }
        }

        /// <summary>
        /// Gets or sets the playlist id.
        /// </summary>
        public int Playlistid
        {
            get { return this._playList.Playlistid; }
            set
            {
                this._playList.Playlistid = value;
                OnPropertyChanged("Playlistid");
            }
        }

        

        /// <summary>
        /// Gets or sets the playlist persistent id.
        /// </summary>
        public string Playlistpersistentid
        {
            get { return this._playList.Playlistpersistentid; }
            set
            {
                this._playList.Playlistpersistentid = value;
                OnPropertyChanged("Playlistpersistentid");
            }
        }

        /// <summary>
        /// Gets or sets the distinguished kind of the playlist.
        /// </summary>
        public int Distinguishedkind
        {
            get { return this._playList.Distinguishedkind; }
            set
            {
                // Stored as a raw int with no range check here.
                this._playList.Distinguishedkind = value;
                OnPropertyChanged("Distinguishedkind");
            }
        }

        /// <summary>
        /// Gets or sets the Music value of the playlist.
        /// </summary>
        public string Music
        {
            get { return this._playList.Music; }
            set
            {
                this._playList.Music = value;
                OnPropertyChanged("Music");
            }
        }



        /// <summary>
        /// the icon od playlist.
        /// </summary>
        public ImageSource PlaylistIcon
        {
            get { return this._playlistIcon; }
            set
            {
                // Changing the icon notifies bindings; the icon is not stored in the playlist
                // entity.
                this._playlistIcon = value;
                OnPropertyChanged("PlaylistIcon");
            }
        }


        /// <summary>
        /// the visibility of the play icon.
        /// </summary>
        public Visibility PlayIconVisibility
        {
            get { return this._playIconVisibility; }
            set
            {
                this._playIconVisibility = value;
                OnPropertyChanged("PlayIconVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the Tvshows flag of the playlist.
        /// </summary>
        public bool Tvshows
        {
            get { return this._playList.Tvshows; }
            set {
                this._playList.Tvshows = value;
                OnPropertyChanged("Tvshows");
            }
        }
        /// <summary>
        /// Gets or sets the Visible flag of the playlist.
        /// </summary>
        public bool Visible
        {
            get { return this._playList.Visible; }
            set {
                this._playList.Visible = value;
                OnPropertyChanged("Visible");
            }
        }
    }
}
