/*
 * Holds one collection entry in the book list's side panel: its selection state, key, name and the
 * two icon paths used when unselected and when selected. The setters raise property-change
 * notifications so bound views update, with one exception noted below.
 */
using CalrivioPodLib.Parsers.Books;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// IBook列表项左侧样式ViewMode
    /// </summary>
    public class BookTypeViewModel : ViewModelBase
    {
        private bool _isSelected;
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value;
            OnPropertyChanged("IsSelected");}
        }

        private int _collectionKey;
        /// <summary>
        /// key
        /// </summary>
        public int CollectionKey
        {
            get { return _collectionKey; }
            set { _collectionKey = value;
            OnPropertyChanged("CollectionKey");}
        }

        /// <summary>
        /// Both icon paths default to "" rather than null until an image path is assigned.
        /// </summary>
        private string _collectionIcon = "";
        /// <summary>
        /// 默认图片
        /// </summary>
        public string CollectionIcon
        {
            get { return _collectionIcon; }
            set { _collectionIcon = value;
            OnPropertyChanged("CollectionIcon");}
        }

        private string _collectionIconHover = "";
        /// <summary>
        /// 选中时图片
        /// </summary>
        public string CollectionIconHover
        {
            get { return _collectionIconHover; }
            set { _collectionIconHover = value;
            OnPropertyChanged("CollectionIconHover");}
        }

        private CalrivioPodLib.Parsers.Books.CollectionEnum collectionType;
        /// <summary>
        /// 属性
        /// </summary>
        public CalrivioPodLib.Parsers.Books.CollectionEnum CollectionType
        {
            // CollectionType is the only property here that raises no change notification, so a
            // binding will not pick up later assignments.
            get { return collectionType; }
            set { collectionType = value; }
        }

        private string _collectionName;
        /// <summary>
        /// 名称
        /// </summary>
        public string CollectionName
        {
            get { return _collectionName; }
            set { _collectionName = value;
            OnPropertyChanged("CollectionName");}
        }

    }
}
