

/*
 * Holds the data of one photo album as a list item: its key, title, photo count, kind, icons and
 * two sharing-related strings. Every property except IsDeviceAlbum passes its own name to the
 * inherited OnPropertyChanged when set, so code listening for changes can see the new values.
 */
namespace TransferUI.ViewModel.ControlViewModel
{
    public class PhotoAlbumModel :ListItemViewModelBase
    {

        #region Fields

        /// <summary>
        /// The property over this field is the only one here whose setter makes no
        /// OnPropertyChanged call.
        /// </summary>
        private bool _isDeviceAlbum;
        /// <summary>
        /// The title and the last two strings start as empty text, while both icon fields start as
        /// null until assigned.
        /// </summary>
        private string _albumTitle="";
        private int _albumKey;
        private int _photoCount;
        private string _deviceIcon;
        private string _deviceHoverIcon;
        private int _albumKind;
        private string _iCloudShareOwner = "";
        private string _photoBurstsAlbumID = "";
        #endregion

        #region Properties

        public bool IsDeviceAlbum
        {
            get { return _isDeviceAlbum; }
            set { _isDeviceAlbum = value; }
        }

        public int AlbumKey
        {
            get { return _albumKey; }
            // Each setter passes its name as a string literal, so renaming a property means
            // changing that string too.
            set { _albumKey = value; OnPropertyChanged("AlbumKey"); }
        }

        public string AlbumTitle
        {
            get { return _albumTitle; }
            set { _albumTitle = value; OnPropertyChanged("AlbumTitle"); }
        }

        public int PhotoCount
        {
            get { return _photoCount; }
            set { _photoCount = value; OnPropertyChanged("PhotoCount"); }
        }

        public string DeviceIcon
        {
            get { return _deviceIcon; }
            set { _deviceIcon = value; OnPropertyChanged("DeviceIcon"); }
        }
        public string DeviceHoverIcon
        {
            get { return _deviceHoverIcon; }
            set { _deviceHoverIcon = value; OnPropertyChanged("DeviceHoverIcon"); }
        }
        public int AlbumKind
        {
            get { return _albumKind; }
            set { _albumKind = value; OnPropertyChanged("AlbumKind"); }
        }
        /// <summary>
        /// These lower-case names are passed exactly as spelled, so bindings must use the same
        /// casing.
        /// </summary>
        public string iCloudShareOwner
        {
            get { return _iCloudShareOwner; }
            set { _iCloudShareOwner = value; OnPropertyChanged("iCloudShareOwner"); }
        }

        public string photoBurstsAlbumID
        {
            get { return _photoBurstsAlbumID; }
            set { _photoBurstsAlbumID = value; OnPropertyChanged("photoBurstsAlbumID"); }
        }

        #endregion

    }
    }
