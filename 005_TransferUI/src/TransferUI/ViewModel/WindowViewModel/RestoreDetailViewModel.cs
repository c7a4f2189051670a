/*
 * Holds one row of the backup list: the bound title, path and selection flag, plus the backup
 * entity that RestoreViewModel passes to the restore call for the selected row.
 */
using CalrivioPodLib.Entity;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// Restore备份详细信息ModelView引用
    /// </summary>
    public class RestoreDetailViewModel : ViewModelBase
    {
        public RestoreDetailViewModel()
        {

        }
        /// <summary>
        /// Raises no change notification; it is set once when GetBackUpList builds the row and read
        /// back when restoring.
        /// </summary>
        private FileInfoEntity _fileInfoItem;
        public FileInfoEntity FileInfoItem
        {
            get { return _fileInfoItem; }
            set { _fileInfoItem = value; }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                OnPropertyChanged("FilePath");
            }
        }
    }
}
