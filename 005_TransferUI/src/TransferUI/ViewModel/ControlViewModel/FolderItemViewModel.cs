/*
 * Holds one node of a file and folder tree for display: its name, path, date, type, size and icon,
 * with Children forming the subtree below it and Parent pointing back up. Most setters raise a
 * property-change notification so that bound views refresh, but IsTopFolder and Parent do not.
 * Setting IsFolder also overwrites ItemType with a localized string. An ItemType assigned before
 * IsFolder is therefore replaced, while one assigned after it is kept.
 */
#region Using Directives
using System.Collections.ObjectModel;
using System.Windows.Media;
using TransferUI.Utilities;

#endregion

namespace TransferUI.ViewModel.ControlViewModel
{
    public class FolderItemViewModel : ListItemViewModelBase
    {
        #region Field
        /// <summary>
        /// Title and FilePath start as empty strings, while the other string fields stay null until
        /// they are set.
        /// </summary>
        private string _title = "";
        private string _filePath = "";
        private bool _isTopFolder;
        private bool _isFolder;
        private string _modifyDate;
        private string _itemType;
        private string _itemSize;
        private bool _isJailbreak;
        private FolderItemViewModel _parent;
        private ImageSource _folderItemIcon;
        
        /// <summary>
        /// Starts as an empty collection, so a new node reports no children instead of null. The
        /// Children setter can still replace it with another collection or with null.
        /// </summary>
        private ObservableCollection<FolderItemViewModel> _children = new ObservableCollection<FolderItemViewModel>();
        #endregion

        #region Property
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }
        public bool IsTopFolder
        {
            get { return _isTopFolder; }
            set
            { 
                // Unlike most setters in this class, this one raises no property-change
                // notification.
                _isTopFolder = value;
            }
        }

        public bool IsFolder
        {
            get { return _isFolder; }
            set 
            {
                _isFolder = value;
                // True maps to the resource "System_id_4" and false to "System_id_5". ItemType's
                // own setter raises its notification before the IsFolder notification below.
                ItemType = value == true? LanguageResManager.GetResourceValue("System_id_4"): LanguageResManager.GetResourceValue("System_id_5");
                OnPropertyChanged("IsFolder");
            }
        }

        public string ModifyDate
        {
            get { return _modifyDate; }
            set
            {
                _modifyDate = value;
                OnPropertyChanged("ModifyDate");
            }
        }

        public string ItemType
        {
            get { return _itemType; }
            set
            {
                _itemType = value;
                OnPropertyChanged("ItemType");
            }
        }

        public string ItemSize
        {
            get { return _itemSize; }
            set
            {
                _itemSize = value;
                OnPropertyChanged("ItemSize");
            }
        }

        public bool IsJailbreak
        {
            get { return _isJailbreak; }
            set 
            {
                _isJailbreak = value;
                OnPropertyChanged("IsJailbreak");
            }
        }

        public FolderItemViewModel Parent
        {
            get { return _parent; }
            // A plain back-reference with no notification. Adding a node to Children does not set
            // it, so the code that builds the tree must assign it.
            set { _parent = value; }
        }

        public ImageSource FolderItemIcon
        {
            get { return _folderItemIcon; }
            set
            {
                _folderItemIcon = value;
                OnPropertyChanged("FolderItemIcon");
            }
        }

        public ObservableCollection<FolderItemViewModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        public bool HasChildren
        {
            get
            {
                // Evaluated on every read: a null or empty Children gives false, and a node with 3
                // children gives true.
                if (this.Children != null && this.Children.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

    }
}
