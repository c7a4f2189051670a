using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// One photo or video of a photo page or album: what the tile, list and date views and the preview show.
    /// </summary>
    public class PhotoItemViewModel : ListItemViewModelBase
    {
        private static readonly string[] VideoExtensions = { ".mov", ".mp4", ".m4v" };

        private int _photoID;
        /// <summary>
        /// Key of the photo on the device
        /// </summary>
        public int PhotoID
        {
            get { return _photoID; }
            set { _photoID = value; }
        }

        private string _fileName = "";
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        private string _originalName = "";
        public string OriginalName
        {
            get { return _originalName; }
            set { _originalName = value; }
        }

        private string _filePath = "";
        /// <summary>
        /// Path of the file on the device
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        private long _fileSize;
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        private string _createDate = "";
        /// <summary>
        /// Time the photo was taken, as text
        /// </summary>
        public string CreateDate
        {
            get { return _createDate; }
            set
            {
                _createDate = value;
                OnPropertyChanged("CreateDate");
            }
        }

        private int _originalWidth;
        public int OriginalWidth
        {
            get { return _originalWidth; }
            set { _originalWidth = value; }
        }

        private int _originalHeigth;
        public int OriginalHeigth
        {
            get { return _originalHeigth; }
            set { _originalHeigth = value; }
        }

        private string _photoThumbnailDirectory = "";
        /// <summary>
        /// Device folder of the photo's thumbnail
        /// </summary>
        public string PhotoThumbnailDirectory
        {
            get { return _photoThumbnailDirectory; }
            set { _photoThumbnailDirectory = value; }
        }

        private byte[] _imgDataByte;
        /// <summary>
        /// Thumbnail data once read from the device
        /// </summary>
        public byte[] ImgDataByte
        {
            get { return _imgDataByte; }
            set { _imgDataByte = value; }
        }

        private BitmapSource _photoThumbnail;
        public BitmapSource PhotoThumbnail
        {
            get { return _photoThumbnail; }
            set
            {
                _photoThumbnail = value;
                OnPropertyChanged("PhotoThumbnail");
            }
        }

        /// <summary>
        /// Whether the file is a video
        /// </summary>
        public bool PhotoIsVideo
        {
            get { return IsVideoFile(_filePath); }
        }

        internal static bool IsVideoFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            return Array.IndexOf(VideoExtensions, Path.GetExtension(filePath).ToLower()) >= 0;
        }

        private bool _isExpanded = true;
        /// <summary>
        /// Whether the photos of this photo's day are shown (date view; the first photo of a day heads it)
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        private Visibility _isGroupContent = Visibility.Visible;
        /// <summary>
        /// Shown in the date view while its day is expanded
        /// </summary>
        public Visibility IsGroupContent
        {
            get { return _isGroupContent; }
            set
            {
                _isGroupContent = value;
                OnPropertyChanged("IsGroupContent");
            }
        }
    }
}
