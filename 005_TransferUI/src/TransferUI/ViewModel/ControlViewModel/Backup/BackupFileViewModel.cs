/*
 * Represents one file or folder entry of a backup as a node in a tree. Each node keeps its paths,
 * title, selection and folder flags, an optional manifest model, a link to its parent and an
 * observable list of child nodes. Most setters call OnPropertyChanged with the property's name;
 * ManifestModel, IsTopFolder and Parent are set without it.
 */
using System.Collections.ObjectModel;
using TransferUI.BackupData;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    public class BackupFileViewModel : ViewModelBase
    {

        private ManifestDataModel _manifestModel;
        public ManifestDataModel ManifestModel
        {
            get { return _manifestModel; }
            set { _manifestModel = value; }
        }

        private bool _isTopFolder;
        public bool IsTopFolder
        {
            get { return _isTopFolder; }
            set { _isTopFolder = value; }
        }

        private string _title = "";
        public string Title
        {
            get { return _title; }
            set { _title = value;
            this.OnPropertyChanged("Title");
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }



        private string _localPath = "";
        public string LocalPath
        {
            get { return _localPath; }
            set
            {
                _localPath = value;
                this.OnPropertyChanged("LocalPath");
            }
        }


        private string _localBackupFolderPath = "";
        public string LocalBackupFolderPath
        {
            get { return _localBackupFolderPath; }
            set
            {
                _localBackupFolderPath = value;
                this.OnPropertyChanged("LocalBackupFolderPath");
            }
        }

        private string _filePath = "";
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                this.OnPropertyChanged("FilePath");
            }
        }

        private string _domainKey = "";
        public string DomainKey
        {
            get { return _domainKey; }
            set
            {
                _domainKey = value;
                this.OnPropertyChanged("DomainKey");
            }
        }


        /// <summary>
        /// A plain back reference: setting it does not add this node to the parent's Children, and
        /// adding a node to Children does not set its Parent.
        /// </summary>
        private BackupFileViewModel _parent;
        public BackupFileViewModel Parent {
            get { return _parent;}
            set { _parent = value; }
        }

        private bool _isFolder;
        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; this.OnPropertyChanged("IsFolder"); }
        }

        /// <summary>
        /// Starts as an empty collection, so HasChildren is false for a new node until items are
        /// added. Replacing the whole collection through the setter raises a Children change.
        /// </summary>
        private ObservableCollection<BackupFileViewModel> _children = new ObservableCollection<BackupFileViewModel>();
        public ObservableCollection<BackupFileViewModel> Children { get { return _children; } set { _children = value; this.OnPropertyChanged("Children"); } }
    
        /// <summary>
        /// Computed on every read rather than stored, and false when Children has been set to null.
        /// Adding or removing items raises no change under this name.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                if (Children != null && Children.Count > 0)
                { 
                    return true;
                }
                return false;
            }
        }

      

        /// <summary>
        /// Only FilePath is set here. The other strings start empty and the flags start false.
        /// </summary>
        public BackupFileViewModel(string path)
        {
            FilePath = path;
        }
              

    }
}
