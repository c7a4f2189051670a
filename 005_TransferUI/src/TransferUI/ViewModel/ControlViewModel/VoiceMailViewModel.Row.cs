/*
 * Holds one voicemail row for the list. Display properties raise change notices, while the path
 * and record fields are kept without notices for export. The tooltip text is built on each read
 * from the name, the size and the file-exists flag.
 */
using CalrivioPodLib.Parsers.Backup;
using BackupLibrary;
using TransferUI.Transfer;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// The voicemail list view model sets Name, Date, Duration, Size, State, Path and IsFileExist
    /// when it builds a row, and reads IsSelected, which is inherited from the base class.
    /// </summary>
    public class VoiceMailViewModel : ListItemViewModelBase
    {
        string _name = "";
        string _date = "";
        string _duration = "";
        string _state = "";
        long _size;
        string _path = "";
        string _fileKey = "";
        string _fileDomain = "";
        MBFileRecord _mBRecord;
        /// <summary>
        /// Starts true, so a row counts as existing until it is told otherwise.
        /// </summary>
        bool _isFileExist = true;
        string _songTips = "";

        /// <summary>
        /// 文件名
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// 日期
        /// </summary>
        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        /// <summary>
        /// 持续时间
        /// </summary>
        public string Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// 媒体大小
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

        /// <summary>
        /// Path, FileKey and FileDomain raise no change notice, so the view is not updated when
        /// they change after binding.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string FileKey
        {
            get { return _fileKey; }
            set { _fileKey = value; }
        }

        public string FileDomain
        {
            get { return _fileDomain; }
            set { _fileDomain = value; }
        }

        /// <summary>
        /// 文件是否存在
        /// </summary>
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
        /// 在ios9及以上系统中使用
        /// 记录音频的File Record
        /// </summary>
        public MBFileRecord MBRecord
        {
            get { return _mBRecord; }
            set { _mBRecord = value; }
        }

        /// <summary>
        /// 歌曲提示
        /// </summary>
        public string SongTips
        {
            // Built on every read and raises no notice of its own, so bindings see name or size
            // changes only when they read it again.
            get { return SetTitleToolTips(); }
        }

        #region meothds

        /// <summary>
        /// 设置歌曲标题提示
        /// </summary>
        /// <returns></returns>
        string SetTitleToolTips()
        {
            // An existing file gives the name, a newline and the localized size label with the
            // size from GetFileSizeString; a missing file formats the not-exist message with the
            // name.
            if (IsFileExist)
            {
                return Name + "\n" + LanguageResManager.GetResourceValue("ListView_id_12") + ": " + ToolsHelperView.GetFileSizeString(Size, 2, true);
            }
            else
            {
                string dataStr = LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist");
                return string.Format(dataStr, Name);
            }
        }
        #endregion
    }
}
