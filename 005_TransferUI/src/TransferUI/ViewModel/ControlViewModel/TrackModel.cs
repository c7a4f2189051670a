/*
 * Wraps an iTunesDB Track so a list row can bind to it. Most properties read and write straight
 * through to the wrapped track, and their setters raise a change notification only when the new
 * value differs. Because edits land on the shared Track object, any other holder of that track
 * sees them. SongTips builds a tooltip on each read from Name, the file size and localized
 * strings. Artwork is kept on this object, and only ArtworkImg notifies.
 */
using CalrivioPodLib.Parsers.iTunesDB;
using System.Drawing;
using System.Windows.Media.Imaging;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class TrackModel:ListItemViewModelBase
    {
        /// <summary>
        /// Set once by the constructor, and every pass-through property dereferences it, so a null
        /// track makes those properties throw.
        /// </summary>
        private Track _track=null;
        public TrackModel(Track track)
        {
            this._track = track;
        }
        private string _name="";
        private string _songTips = "";
        private string _albumName = "";
        private string _artist = "";
        private bool _isFileExist = true;
        private Track _trackItem=null;
        private int _ratingNumber = 0;
        private string _genres = "";
        private byte[] _artworkByte=null;
        private Bitmap _artworkBitmap=null;
        private BitmapSource _artworkImg=null;
        public uint ByteCount
        {
            get { return _track.FileSize.ByteCount; }
        }
        public uint TimeSeconds
        {
            get { return _track.Length.Seconds; }
        }
        public string Genres
        {
            get { return _track.Genre; }
            set
            {
                // The equality check suppresses a notification when a binding writes back the
                // unchanged value.
                if (value != _track.Genre)
                {
                    _track.Genre = value;
                    OnPropertyChanged("Genres");
                }
            }
        }
        public MediaType MediaType
        {
            get { return _track.MediaType; }
            set
            {
                if (value != _track.MediaType)
                {
                    _track.MediaType = value;
                    OnPropertyChanged("MediaType");
                }
            }
        }
        /// <summary>
        /// Computed from the track on each read and has no notification name of its own.
        /// </summary>
        public string MediaTypeText
        {
            get { return _track.MediaType.ToString(); }
        }
        /// <summary>
        /// ArtworkByte and ArtworkBitmap only store a value and raise nothing, so bindings do not
        /// refresh when they are set.
        /// </summary>
        public byte[] ArtworkByte
        {
            get
            {
                return _artworkByte;
            }
            set
            {
                _artworkByte = value;
            }
        }
        public Bitmap ArtworkBitmap
        {
            get { return _artworkBitmap; }
            set
            {
                _artworkBitmap = value;
            }
        }
        public BitmapSource ArtworkImg
        {
            get { return _artworkImg; }
            set
            {
                _artworkImg = value;
                OnPropertyChanged("ArtworkImg");
            }
        }
        /// <summary>
        /// When the file exists, the result is the name, a newline, a localized label, ": " and the
        /// formatted byte count. Otherwise it is a localized message used as a composite format
        /// string with Name as argument {0}.
        /// </summary>
        private string SetTitleToolTips()
        {
            string str;
            if (_track.FileIsExist)
            {
                // The arguments 2 and true are passed unchanged to the size formatter.
                str = this.Name + "\n" + LanguageResManager.GetResourceValue("ListView_id_12") + ": " + ToolsHelperView.GetFileSizeString(this.ByteCount, 2, true);
                return str;
            }
            string fileNotExist= LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist");
            return string.Format(fileNotExist, this.Name);
        }

        public Track TrackItem
        {
            get { return _track; }
        }

        public string Name
        {
            get
            {
                // A null or empty title is shown as "", so bindings never receive null. The setter
                // compares against the raw Title, so writing "" over a null title stores "" and
                // notifies.
                if (string.IsNullOrEmpty(_track.Title)) {
                    return "";
                }
                return _track.Title;
            }
            set
            {
                if (value != _track.Title)
                {
                    _track.Title = value;
                    OnPropertyChanged("Name");
                }
            } 
        }

        /// <summary>
        /// Rebuilt on every read and never notified itself, because changes to Name or IsFileExist
        /// raise only their own property names.
        /// </summary>
        public string SongTips
        {
            get
            {
                string str;
                str = this.SetTitleToolTips();
                return str;
            }
        }

        public string AlbumName
        {
            get
            {
                // Normalizes null to "" in the same way as Name.
                if (string.IsNullOrEmpty(_track.Album))
                {
                    return "";
                }
                return _track.Album;
            }
            set
            {
                if (value != _track.Album)
                {
                    _track.Album = value;
                    OnPropertyChanged("AlbumName");
                }
            }
        }

        public string Artist
        {
            get
            {
                if (string.IsNullOrEmpty(_track.Artist)) {
                    return "";
                }
                return _track.Artist;
            }
            set
            {
                if (value != _track.Artist)
                {
                    _track.Artist = value;
                    OnPropertyChanged("Artist");
                }
            }
        }

        /// <summary>
        /// Reads and writes the track's FileIsExist flag, which also selects the tooltip branch in
        /// SetTitleToolTips.
        /// </summary>
        public bool IsFileExist
        {
            get
            {
                bool flag = _track.FileIsExist;
                return _track.FileIsExist;
            }
            set
            {
                if (value != _track.FileIsExist)
                {
                    _track.FileIsExist = value;
                    OnPropertyChanged("IsFileExist");
                }
            }
        }

        public int RatingNumber
        {
            get { return _track.RatingNumber; }
            set
            {
                // No range check is applied here, so any int reaches the track.
                if (value != _track.RatingNumber)
                {
                    _track.RatingNumber = value;
                    OnPropertyChanged("RatingNumber");
                }
            }
        }
    }
}
