/*
 * Holds one lazily created set of icon images taken from resources compiled into the application.
 * getInstence builds the object on its first call, and the constructor immediately loads the two
 * playlist icon pairs, so later calls reuse the same bitmaps. The placeholder, video and damage
 * icons are filled only by their own loaders. Every property has a public setter, so any caller
 * can replace an image for everyone who shares the instance.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TransferUI.Utilities
{
    public class ImageManage
    {
        /// <summary>
        /// Stays null until the first getInstence call; after that, every call returns this same
        /// object.
        /// </summary>
        private static ImageManage _instence;

        public static ImageManage getInstence()
        {
            if(_instence == null)
            {
                _instence = new ImageManage();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// The playlist properties are non-null once construction finishes, while the placeholder,
        /// video and damage properties stay null here.
        /// </summary>
        public ImageManage()
        {
            GetSystemPlayListImage();
            GetUserPlayListImage();
        }
        
        private ImageSource _videoImage;
        public ImageSource VideoImage
        {
            get { return _videoImage; }
            set { _videoImage = value; }
        }
        
        private ImageSource _damageImage;
        public ImageSource DamageImage
        {
            get { return _damageImage; }
            set { _damageImage = value; }
        }

        private ImageSource _systemplaylistIcon;
        public ImageSource SystemplaylistIcon
        {
            get { return _systemplaylistIcon; }
            set { _systemplaylistIcon = value; }
        }
        private ImageSource _systemplaylistIcon2;
        public ImageSource SystemplaylistIcon2
        {
            get { return _systemplaylistIcon2; }
            set { _systemplaylistIcon2 = value; }
        }


        private ImageSource _smartplaylistIcon;
        public ImageSource SmartplaylistIcon
        {
            get { return _smartplaylistIcon; }
            set { _smartplaylistIcon = value; }
        }
        private ImageSource _smartplaylistIcon2;
        public ImageSource SmartplaylistIcon2
        {
            get { return _smartplaylistIcon2; }
            set { _smartplaylistIcon2 = value; }
        }


        private ImageSource _placeholdeIcon;
        public ImageSource PlaceholdeIcon
        {
            get { return _placeholdeIcon; }
            set { _placeholdeIcon = value; }
        }
        private ImageSource _placeholdeIcon2;
        public ImageSource PlaceholdeIcon2
        {
            get { return _placeholdeIcon2; }
            set { _placeholdeIcon2 = value; }
        }



        private void GetSystemPlayListImage()
        {
            SystemplaylistIcon = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Image/Playlist/playlist.png"));
            SystemplaylistIcon2 = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Image/Playlist/playlist2.png"));
        }

        private void GetUserPlayListImage()
        {
            SmartplaylistIcon = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Image/Playlist/news_playlist.png"));
            SmartplaylistIcon2 = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Image/Playlist/news_playlist2.png"));
        }

        private void GetPlaceholdeImage()
        {
            PlaceholdeIcon = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Image/Common/placeholder.png"));
        }

        /// <summary>
        /// Each loader assigns a new BitmapImage on every call, so running one again swaps in a
        /// fresh object instead of reusing the old one.
        /// </summary>
        private void GetVideoImage()
        {
            VideoImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Image/DataGrid/list_video.png"));
        }

        private void GetDamageImage()
        {
            DamageImage = new BitmapImage(new System.Uri("pack://application:,,,/Resources/Image/Common/damage.png"));
        }
    }
}
