/*
 * Holds one entry of a device backup: an MBFileRecord plus its names, paths, size, domain and
 * modification time. The name and path appear twice, as working values and as separate versions
 * for the layout. It is a plain property bag with no logic. Every string starts empty except
 * FileDomain, which starts null. MBRecord is null until a caller assigns it, and setting one
 * property never updates another.
 */
using BackupLibrary;


namespace TransferUI.BackupData
{
    public class ManifestDataModel
    {
        //纯文件名称
        private string _filekey = "";
        public string Filekey
        {
            get { return _filekey; }
            set { _filekey = value; }
        }

        /// <summary>
        /// Null until assigned, so readers of MBRecord must check for null.
        /// </summary>
        private MBFileRecord _mBRecord;
        public MBFileRecord MBRecord
        {
            get { return _mBRecord; }
            set { _mBRecord = value; }
        }

        private string _fileName = "";
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// This working path is independent of DisplayFilePath, so changing the text shown in the
        /// layout does not change this value.
        /// </summary>
        private string _filePath = "";
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// 显示layOut时使用得FilePath
        /// </summary>
        private string _displayFilePath = "";
        public string DisplayFilePath
        {
            get { return _displayFilePath; }
            set { _displayFilePath = value; }
        }

        /// <summary>
        /// 显示layOut时使用得FileName
        /// </summary>
        private string _displayFileName = "";
        public string DisplayFileName
        {
            get { return _displayFileName; }
            set { _displayFileName = value; }
        }

        //文件备份路径
        private string _fileBackUpPath = "";
        public string FileBackUpPath
        {
            get { return _fileBackUpPath; }
            set { _fileBackUpPath = value; }
        }

        //是否是文件 
        private bool _isFile;
        public bool IsFile
        {
            get { return _isFile; }
            set { _isFile = value; }
        }

        //文件大小
        private long _fileSize;
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        //文件属性
        private string _fileDomain;
        public string FileDomain
        {
            get { return _fileDomain; }
            set { _fileDomain = value; }
        }


        /// <summary>
        /// 设备中文件得修改时间
        /// </summary>
        private string _editTime = "";
        /// <summary>
        /// Kept as text rather than DateTime, so any sorting or comparison by time needs parsing
        /// first.
        /// </summary>
        public string EditTime
        {
            get { return _editTime; }
            set { _editTime = value; }
        }
    }
}
