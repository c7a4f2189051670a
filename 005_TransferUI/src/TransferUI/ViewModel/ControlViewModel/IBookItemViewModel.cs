/*
 * Holds the display state of one book row: the device track it came from, plus its name, author,
 * format, size, paths, visibility flags and thumbnail. Most setters raise property-change
 * notifications for WPF bindings. SongTips builds its tooltip on each read from IsFileExist,
 * BookName and Size using localized resource strings. SongTips raises no notification of its own,
 * so a binding refreshes it only when it reads the property again.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using CalrivioPodLib.Parsers.iTunesDB;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// IBook列表项的显示状态对象
    /// </summary>
    public class IBookItemViewModel : ListItemViewModelBase
    {

        /// <summary>
        /// The source track is kept alongside the copied display fields; setting it raises no
        /// notification and updates none of them.
        /// </summary>
        public CalrivioPodLib.Parsers.iTunesDB.Track BookTrack { get; set; }

        private bool _isFileExist;
        /// <summary>
        /// 是否存在
        /// </summary>
        public bool IsFileExist
        {
            // Changing this alone does not refresh the tooltip, because SongTips reads it only
            // when SongTips itself is read.
            get { return _isFileExist; }
            set
            {
                _isFileExist = value;
                OnPropertyChanged("IsFileExist");
            }
        }

        private bool _bookSelected;
        /// <summary>
        /// 图书是否选中
        /// </summary>
        public bool BookSelected
        {
            get { return _bookSelected; }
            set
            {
                _bookSelected = value;
                OnPropertyChanged("BookSelected");
            }
        }

        private CalrivioPodLib.Parsers.iTunesDB.MediaType _bookType;
        /// <summary>
        /// 图书类型
        /// </summary>
        public CalrivioPodLib.Parsers.iTunesDB.MediaType BookType
        {
            get { return _bookType; }
            set
            {
                _bookType = value;
                OnPropertyChanged("BookType");
            }
        }

        private string _bookName;
        /// <summary>
        /// 图书名称
        /// </summary>
        public string BookName
        {
            get { return _bookName; }
            set
            {
                _bookName = value;
                OnPropertyChanged("BookName");
            }
        }

        private string _bookAlbum = "";
        /// <summary>
        /// 图书专辑
        /// </summary>
        public string BookAlbum
        {
            get { return _bookAlbum; }
            set
            {
                _bookAlbum = value;
                OnPropertyChanged("BookAlbum");
            }
        }

        private string _author;
        /// <summary>
        /// 图书作者
        /// </summary>
        public string Author
        {
            get { return _author; }
            set
            {
                _author = value;
                OnPropertyChanged("Author");
            }
        }

        private string _category;
        /// <summary>
        /// 图书标签
        /// </summary>
        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
                OnPropertyChanged("Category");
            }
        }

        private string _format;
        /// <summary>
        /// 图书格式
        /// </summary>
        public string Format
        {
            get { return _format; }
            set
            {
                _format = value;
                OnPropertyChanged("Format");
            }
        }

        private Visibility _visibleDefault = Visibility.Collapsed;
        /// <summary>
        /// 选中按钮
        /// </summary>
        public Visibility VisibleDefault
        {
            // Starts Collapsed, while VisibleCovert starts at Visibility's default, Visible,
            // because it has no initializer.
            get { return _visibleDefault; }
            set
            {
                _visibleDefault = value;
                OnPropertyChanged("VisibleDefault");
            }
        }

        private Visibility _visibleCovert;
        /// <summary>
        /// 转换显示
        /// </summary>
        public Visibility VisibleCovert
        {
            get { return _visibleCovert; }
            set
            {
                _visibleCovert = value;
                OnPropertyChanged("VisibleCovert");
            }
        }

        /// <summary>
        /// Starts at -1 until a real size is assigned; SetTitleToolTips passes the value unchanged
        /// to the size formatter.
        /// </summary>
        private long _size = -1;
        /// <summary>
        /// 大小
        /// </summary>
        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        private string _persistentID;
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string PersistentID
        {
            // PersistentID, IsPurchased and HiddenPath raise no change notification, so views
            // bound to them will not refresh after later assignments.
            get { return _persistentID; }
            set { _persistentID = value; }
        }

        private bool _isPurchased;
        /// <summary>
        /// 是否购买
        /// </summary>
        public bool IsPurchased
        {
            get { return _isPurchased; }
            set { _isPurchased = value; }
        }

        private string _hiddenPath;
        /// <summary>
        /// 预览地址
        /// </summary>
        public string HiddenPath
        {
            get { return _hiddenPath; }
            set { _hiddenPath = value; }
        }

        private string _filePath;
        /// <summary>
        /// 导出源地址
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        private string _fileType;
        /// <summary>
        /// 文件类型
        /// </summary>
        public string FileType
        {
            get { return _fileType; }
            set
            {
                _fileType = value;
                OnPropertyChanged("FileType");
            }
        }

        private double _artwidth;
        /// <summary>
        /// 图片宽
        /// </summary>
        public double Artwidth
        {
            // Artwidth/ArtHeight and ImgWidth/ImgHeigth are independent pairs; nothing in this
            // class keeps them in step.
            get { return _artwidth; }
            set
            {
                _artwidth = value;
                OnPropertyChanged("Artwidth");
            }
        }
        
        private double _artHeight;
        /// <summary>
        /// 图片高
        /// </summary>
        public double ArtHeight
        {
            get { return _artHeight; }
            set
            {
                _artHeight = value;
                OnPropertyChanged("ArtHeight");
            }
        }


        /// <summary>
        /// Each item starts with the default image, loaded from a relative resource URI when the
        /// item is constructed. Assigning a real thumbnail replaces it and notifies the view.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource _iBookThumbnail = new BitmapImage(new Uri("/Resources/Image/default.png", UriKind.Relative));
        /// <summary>
        /// IBook缩略图
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource iBookThumbnail
        {
            get { return _iBookThumbnail; }
            set
            {
                _iBookThumbnail = value;
                OnPropertyChanged("iBookThumbnail");
            }
        }

        private double _imgHeigth;
        /// <summary>
        /// 图片高
        /// </summary>
        public double ImgHeigth
        {
            get { return _imgHeigth; }
            set
            {
                _imgHeigth = value;
                OnPropertyChanged("ImgHeigth");
            }
        }

        private double _imgWidth;
        /// <summary>
        /// 图片宽
        /// </summary>
        public double ImgWidth
        {
            get { return _imgWidth; }
            set
            {
                _imgWidth = value;
                OnPropertyChanged("ImgWidth");
            }
        }

        private string _bookDetails = "";
        /// <summary>
        /// 图书详细描述
        /// </summary>
        public string BookDetails
        {
            get { return _bookDetails; }
            set
            {
                _bookDetails = value;
                OnPropertyChanged("BookDetails");
            }
        }

        private string _songTips = "";
        public string SongTips
        {
            // Computed on every get rather than stored, so the tooltip reflects the current name,
            // size and existence flag at the moment it is read.
            get
            {
                return SetTitleToolTips();
            }
        }

        #region temp process
        /// <summary>
        /// 返回格式化的Title描述内容
        /// </summary>
        /// <returns></returns>
        private string SetTitleToolTips()
        {
            // For an existing file the tooltip is the name, a newline, then a localized size label
            // and Size formatted by GetFileSizeString. Otherwise the localized missing-file
            // message is used as a format string with BookName as its first argument.
            string titleTips;
            if (IsFileExist)
            {
                titleTips = this.BookName + "\n" +
                    TransferUI.Utilities.LanguageResManager.GetResourceValue("ListView_id_12") + ": " + TransferUI.Utilities.ToolsHelperView.GetFileSizeString(this.Size, 2, true);
                return titleTips;
            }

            string titleString = TransferUI.Utilities.LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist");
            return string.Format(titleString, this.BookName);

        }

        #endregion
    }

}
