using System.Windows;
using System.Windows.Media;
using BackupAndRestoreCommon;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// One attachment of a message as the message pages show it: its picture (or file icon),
    /// its file, and on which side of the conversation it stands.
    /// </summary>
    public class AttachmentViewModel : ViewModelBase
    {
        private AttachmentType _attType;
        private ImageSource _attachmentSource;
        private string _duration;
        private string _fileName;
        private string _filePath;
        private HorizontalAlignment _horizontalImage = HorizontalAlignment.Left;
        private Thickness _imageMargin;
        private bool _isFile;

        public AttachmentType AttType
        {
            get { return _attType; }
            set
            {
                _attType = value;
                OnPropertyChanged("AttType");
            }
        }

        public ImageSource AttachmentSource
        {
            get { return _attachmentSource; }
            set
            {
                _attachmentSource = value;
                OnPropertyChanged("AttachmentSource");
            }
        }

        public string Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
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

        public HorizontalAlignment HorizontalImage
        {
            get { return _horizontalImage; }
            set
            {
                _horizontalImage = value;
                OnPropertyChanged("HorizontalImage");
            }
        }

        public Thickness ImageMargin
        {
            get { return _imageMargin; }
            set
            {
                _imageMargin = value;
                OnPropertyChanged("ImageMargin");
            }
        }

        public bool IsFile
        {
            get { return _isFile; }
            set
            {
                _isFile = value;
                OnPropertyChanged("IsFile");
            }
        }
    }
}
