/*
 * Holds one node of a bookmark tree for WPF binding: its ID and key, its parent and children
 * links, its name and address, the source bookmark object, and its display state. Each node loads
 * its own folder and bookmark images in the constructor. The icon it shows is picked from those
 * images according to IsFolder. Setting IsFolder replaces the icon. Clearing IsChecked replaces
 * the icon and also restores the default background, toggle and text colours. Most setters raise
 * change notices so bound views refresh, but ID, Key, IsRoot, Parent and ChildrenCount are plain
 * fields the caller fills in.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TransferUI.ViewModel.ControlViewModel {
	public class BookmarkItemViewModel : ListItemViewModelBase {
		/// <summary>
		/// Starts at -1 until the caller sets ID.
		/// </summary>
		private int _id = -1;
		private string _key = string.Empty;
		private bool _isRoot;
		private BookmarkItemViewModel _parent;
		private ObservableCollection<BookmarkItemViewModel> _children = new ObservableCollection<BookmarkItemViewModel>();
		private string _name = string.Empty;
		private string _url = string.Empty;
		CalrivioPodLib.Parsers.Information.Model.Bookmark _bookmark;
		/// <summary>
		/// The caller sets this value; it is not computed from Children and does not change when
		/// Children changes.
		/// </summary>
		private int _childrenCount;
		private bool _isFolder;
		private BitmapSource _normalFolder;
		private BitmapSource _normalBookmark;
		private BitmapSource _highlightFolder;
		private BitmapSource _highlightBookmark;
		private BitmapSource _treeNodeIcon;
		/// <summary>
		/// These three colour strings are what clearing IsChecked puts back: Transparent,
		/// Transparent and Black.
		/// </summary>
		private string _treeNodeBackground = "transparent";
		private string _treeNodeToggleBtnColor = "transparent";
		private string _treeNodeForegroundColor = "Black";
		private bool _isChecked = false;
		private bool _isExpanded;
		private bool _isSelected;
		public BookmarkItemViewModel() {
			// A BitmapImage belongs to the thread that creates it, so the images are built on the
			// UI dispatcher where bound views can use them. Invoke waits, so all four fields are
			// set before the constructor returns. This requires Application.Current to exist.
			Application.Current.Dispatcher.Invoke(new Action(() => {
				_normalFolder = new BitmapImage(new Uri("/Resources/Image/Bookmark/nav_folder2.png", UriKind.Relative));
				_normalBookmark = new BitmapImage(new Uri("/Resources/Image/Bookmark/nav_bookmark2.png", UriKind.Relative));
				_highlightFolder = new BitmapImage(new Uri("/Resources/Image/Bookmark/folder.png", UriKind.Relative));
				_highlightBookmark = new BitmapImage(new Uri("/Resources/Image/Bookmark/bookmark.png", UriKind.Relative));
			}));
		}
		public CalrivioPodLib.Parsers.Information.Model.Bookmark bookmark {
			get => _bookmark;
			set => _bookmark = value;
		}
		public int ID {
			get => _id;
			set => _id = value;
		}
		public string Key {
			get => _key;
			set => _key = value;
		}
		public bool IsRoot {
			get => _isRoot;
			set => _isRoot = value;
		}
		public BookmarkItemViewModel Parent {
			get => _parent;
			set => _parent = value;
		}
		/// <summary>
		/// Replacing the whole collection raises a notice here; adding or removing items is
		/// reported by the ObservableCollection itself.
		/// </summary>
		public ObservableCollection<BookmarkItemViewModel> Children {
			get => _children;
			set {
				_children = value;
				OnPropertyChanged("Children");
			}
		}
		public int ChildrenCount {
			get => _childrenCount;
			set => _childrenCount = value;
		}
		public bool IsFolder {
			get => _isFolder;
			set {
				_isFolder = value;
				// This reads IsFolder, so it must come after the assignment above, or the icon
				// would match the old value.
				TreeNodeIcon = GetNormalBitmapSource();
				OnPropertyChanged("IsFolder");
			}
		}
		public string Name {
			get => _name;
			set {
				_name = value;
				OnPropertyChanged("Name");
			}
		}
		public string Url {
			get => _url;
			set {
				_url = value;
				OnPropertyChanged("Url");
			}
		}
		public BitmapSource TreeNodeIcon {
			get {
				return _treeNodeIcon;
			}
			set {
				_treeNodeIcon = value;
				OnPropertyChanged("TreeNodeIcon");
			}
		}
		public string TreeNodeBackground {
			get => _treeNodeBackground;
			set {
				_treeNodeBackground = value;
				OnPropertyChanged("TreeNodeBackground");
			}
		}
		public string TreeNodeToggleBtnColor {
			get => _treeNodeToggleBtnColor;
			set {
				_treeNodeToggleBtnColor = value;
				OnPropertyChanged("TreeNodeToggleBtnColor");
			}
		}
		public string TreeNodeForeGroundColor {
			get => _treeNodeForegroundColor;
			set {
				_treeNodeForegroundColor = value;
				OnPropertyChanged("TreeNodeForeGroundColor");
			}
		}
		/// <summary>
		/// Picks one of the images loaded in the constructor according to IsFolder, so it never
		/// returns null.
		/// </summary>
		public BitmapSource GetHighLightBtimapSource() {
			BitmapSource bitmapSource = null;
			if (IsFolder) {
				bitmapSource = _normalFolder;
			}
			else {
				bitmapSource = _normalBookmark;
			}
			return bitmapSource;
		}
		/// <summary>
		/// Picks from the other pair of images according to IsFolder. IsFolder and IsChecked use
		/// this result as the displayed icon.
		/// </summary>
		public BitmapSource GetNormalBitmapSource() {
			BitmapSource bitmapSource = null;
			if (IsFolder) {
				bitmapSource = _highlightFolder;
			}
			else {
				bitmapSource = _highlightBookmark;
			}
			return bitmapSource;
		}
		public bool IsChecked {
			get => _isChecked;
			set {
				_isChecked = value;
				// Only unchecking restores the default look; setting true leaves the icon and
				// colours as they are.
				if (value == false) {
					TreeNodeIcon = GetNormalBitmapSource();
					TreeNodeBackground = "Transparent";
					TreeNodeToggleBtnColor = "Transparent";
					TreeNodeForeGroundColor = "Black";
				}
				OnPropertyChanged("IsChecked");
			}
		}
		public bool IsExpanded {
			get {
				return _isExpanded;
			}
			set {
				_isExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}
		public bool IsSelected {
			get {
				return _isSelected;
			}
			set {
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}
	}
}
