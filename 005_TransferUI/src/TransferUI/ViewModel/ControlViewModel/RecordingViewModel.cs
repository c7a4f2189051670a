/*
 * Holds one recording's list-row data as bindable properties, and every setter except DbID raises
 * OnPropertyChanged from the base class so bound views refresh. SongTips has no field of its own
 * to bind to; each read rebuilds its text from Name, Size and IsFileExist.
 */
using TransferUI.Utilities;
using System.Windows.Interop;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class RecordingViewModel : ListItemViewModelBase
    {
        #region Variables
        private long _dbID;
        private string _name="";
        private decimal _date;
        private string _recordDate="";
        private uint _tiemDate;
        private long _size;
        private string _filePath;
        /// <summary>
        /// Starts true, so a new item shows the size tooltip until IsFileExist is set to false.
        /// </summary>
        private bool _isFileExist = true;
        private string _songTips="";
        #endregion

        #region Propertys

        /// <summary>
        /// Its setter raises no change notification, so views bound to DbID will not see later
        /// changes.
        /// </summary>
        public long DbID
        {
            get { return _dbID; }
            set { _dbID = value; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public decimal Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        public string RecordDate
        {
            get { return _recordDate; }
            set { _recordDate = value; OnPropertyChanged("RecordDate"); }
        }

        public uint TiemDate
        {
            get { return _tiemDate; }
            set
            {
                _tiemDate = value;
                OnPropertyChanged("TiemDate");
            }
        }

        public long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged("Size");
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

        public bool IsFileExist
        {
            get { return _isFileExist; }
            set
            {
                _isFileExist = value;
                OnPropertyChanged("IsFileExist");
            }
        }

        /// <summary>
        /// No setter raises a change notification for SongTips, so a binding picks up new text only
        /// when it reads the property again.
        /// </summary>
        public string SongTips { get { return SetTitleToolTips(); } }
        #endregion

        #region Methods
        private string SetTitleToolTips()
        {
            if (IsFileExist)
            {
                // Two lines: the name, then a localized label with the size formatted by
                // GetFileSizeString(Size, 2, true).
                _songTips = this.Name + '\n' + LanguageResManager.GetResourceValue("ListView_id_12") + ": " + ToolsHelperView.GetFileSizeString(this.Size, 2, true);
            }
            else
            {
                string ss = LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist");
                // The localized text is used as a format string, with Name filling its first
                // placeholder.
                _songTips = string.Format(ss, this.Name);
            }
            return _songTips;
        } 
        #endregion
    }
}
