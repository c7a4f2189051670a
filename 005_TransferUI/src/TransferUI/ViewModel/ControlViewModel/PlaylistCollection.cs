/*
 * Presents one iTunesDB Playlist as a list item for the view layer. Nearly every property reads or
 * writes straight through to the wrapped playlist, so the view sees its current values, and the
 * two icons are the only state kept here. Change notifications are raised only by the
 * PlaylistName, PlaylistIcon and PlaylistIconHover setters.
 */
using System;
using System.Windows.Media;
using CalrivioPodLib.Parsers.iTunesDB;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class PlaylistCollection : ListItemViewModelBase
    {
        private Playlist _playlist;

        /// <summary>
        /// The playlist is held by reference, so edits made through this item change the same
        /// object the caller passed in.
        /// </summary>
        public PlaylistCollection(Playlist playlist)
        {
            this._playlist = playlist;
        }

        public Boolean IsPurchases
        {
            get { return this._playlist.IsPurchases; }
        }

        public Boolean IsSmartPlaylist
        {
            get
            {
                return this._playlist.IsSmartPlaylist;
            }
        }

        private Boolean _isMaster;
        public Boolean IsMaster
        {
            get
            {
                return this._playlist.IsMaster;
            }
        }

        private Int64 _playlistId;
        public Int64 PlaylistId
        {
            get
            {
                return this._playlist.Id;
            }
            // Writing the current id returns early; a different id is stored on the playlist
            // without raising a change notification.
            set
            {
                if (value == this._playlist.Id)
                {
                    return;
                }
                this._playlist.Id = value;
            }
        }

        private String _playlistName = "";
        public String PlaylistName
        {
            get
            {
                return this._playlist.Name;
            }
            set
            {
                this._playlist.Name = value;
                OnPropertyChanged("PlaylistName");
            }
        }

        public Playlist PlaylistItem
        {
            get { return this._playlist; }
        }

        private ImageSource _playlistIcon = null;
        /// <summary>
        /// Both icons start null and are filled in from outside this class.
        /// </summary>
        public ImageSource PlaylistIcon
        {
            get { return this._playlistIcon; }
            set
            {
                this._playlistIcon = value;
                OnPropertyChanged("PlaylistIcon");
            }
        }

        private ImageSource _playlistIconHover = null;
        public ImageSource PlaylistIconHover
        {
            get { return this._playlistIconHover; }
            set
            {
                this._playlistIconHover = value;
                OnPropertyChanged("PlaylistIconHover");
            }
        }

        private int _tracksCount;
        public int TracksCount
        {
            // Reads the playlist's own count on each get.
            get { return this._playlist.TrackCount; }
        }
    }
}
