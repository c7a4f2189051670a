using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using CalrivioLib.Parsers.iCloud;
using CalrivioPodLib.Parsers.Backup;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using TransferUI.BackupData;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// 备份树的节点：第1级为备份根节点，第2级为一个备份，第3级为备份内的一类数据。
    /// </summary>
    public class TreeViewItemModel : INotifyPropertyChanged
    {
        private string _displayName = "";
        private string _backupFolderPath = "";
        private string _uuid = "";
        private string _iosVersion = "";
        private string _deviceName = "";
        private string _backupDate = "";
        private long _backupSize;
        private int _level;
        private long _snapshotID;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isChecked;
        private bool _isEncrypted;
        private bool _hasDecripted;
        private bool _isModel4;
        private bool _isiCloud;
        private BackupDisplayNode _node = BackupDisplayNode.Other;
        private TreeViewItemModel _parent;
        private ObservableCollection<TreeViewItemModel> _children = new ObservableCollection<TreeViewItemModel>();
        private Decryption _decription;
        private iCloudClient _cloudClient;
        private iCloudBackup _cloudBackup;
        private Dictionary<string, List<ManifestDataModel>> _manifestData;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 节点显示的名称
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// 备份文件夹路径
        /// </summary>
        public string BackupFolderPath
        {
            get { return _backupFolderPath; }
            set { _backupFolderPath = value; }
        }

        /// <summary>
        /// 备份所属设备的UUID
        /// </summary>
        public string UUID
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        public string IosVersion
        {
            get { return _iosVersion; }
            set { _iosVersion = value; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        public string BackupDate
        {
            get { return _backupDate; }
            set
            {
                _backupDate = value;
                OnPropertyChanged("BackupDate");
            }
        }

        public long BackupSize
        {
            get { return _backupSize; }
            set
            {
                _backupSize = value;
                OnPropertyChanged("BackupSize");
            }
        }

        /// <summary>
        /// 节点层级
        /// </summary>
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public long SnapshotID
        {
            get { return _snapshotID; }
            set { _snapshotID = value; }
        }

        public BackupDisplayNode Node
        {
            get { return _node; }
            set { _node = value; }
        }

        public TreeViewItemModel Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public ObservableCollection<TreeViewItemModel> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        public bool HasChilren
        {
            get { return _children != null && _children.Count > 0; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// 备份列表中是否勾选
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsEncrypted
        {
            get { return _isEncrypted; }
            set { _isEncrypted = value; }
        }

        /// <summary>
        /// 加密备份是否已输入密码解开
        /// </summary>
        public bool HasDecripted
        {
            get { return _hasDecripted; }
            set { _hasDecripted = value; }
        }

        /// <summary>
        /// Manifest.plist中有BackupKeyBag（iOS4及以上的备份）
        /// </summary>
        public bool IsModel4
        {
            get { return _isModel4; }
            set { _isModel4 = value; }
        }

        public Decryption Decription
        {
            get { return _decription; }
            set { _decription = value; }
        }

        public bool IsiCloud
        {
            get { return _isiCloud; }
            set { _isiCloud = value; }
        }

        public iCloudClient CloudClient
        {
            get { return _cloudClient; }
            set { _cloudClient = value; }
        }

        public iCloudBackup CloudBackup
        {
            get { return _cloudBackup; }
            set { _cloudBackup = value; }
        }

        /// <summary>
        /// 备份的manifest数据，由第3级节点读取后缓存在父节点上
        /// </summary>
        public Dictionary<string, List<ManifestDataModel>> ManifestData
        {
            get { return _manifestData; }
            set { _manifestData = value; }
        }
    
        /// <summary>
        /// 备份内各类数据节点（第3级），按树中显示的顺序
        /// </summary>
        private static readonly BackupDisplayNode[] BackupNodes = new BackupDisplayNode[]
        {
            BackupDisplayNode.Message,
            BackupDisplayNode.Contacts,
            BackupDisplayNode.Note,
            BackupDisplayNode.Calendar,
            BackupDisplayNode.CallHistory,
            BackupDisplayNode.VoiceMail,
            BackupDisplayNode.SafariHistory,
            BackupDisplayNode.SafariBookmark,
            BackupDisplayNode.Explorer
        };

        /// <summary>
        /// 由备份文件夹生成第2级节点：读取Manifest.plist与Info.plist，并添加各类数据的子节点。
        /// 不是备份（没有可读的Manifest.plist）时返回null。
        /// </summary>
        public static TreeViewItemModel CreateBackupItem(string backupPath)
        {
            if (string.IsNullOrEmpty(backupPath) || !Directory.Exists(backupPath))
            {
                return null;
            }
            Dictionary<string, object> manifestDic = ReadPlist(Path.Combine(backupPath, "Manifest.plist"));
            if (manifestDic == null || !manifestDic.ContainsKey("Lockdown"))
            {
                return null;
            }
            TreeViewItemModel item = new TreeViewItemModel();
            item.BackupFolderPath = backupPath;
            item.Level = 2;
            item.Node = BackupDisplayNode.BackupFunctions;
            item.UUID = Path.GetFileName(backupPath);
            if (manifestDic.ContainsKey("BackupKeyBag"))
            {
                item.IsModel4 = true;
            }
            if (manifestDic.ContainsKey("IsEncrypted") && manifestDic["IsEncrypted"] != null)
            {
                item.IsEncrypted = Convert.ToBoolean(manifestDic["IsEncrypted"]);
            }
            if (item.IsEncrypted)
            {
                if (item.IsModel4)
                {
                    item.Decription = new Decryption.DecriptionAbove4(backupPath);
                }
                else
                {
                    item.Decription = new Decryption.DecriptionBelow4(backupPath);
                }
            }
            Dictionary<string, object> lockdown = manifestDic["Lockdown"] as Dictionary<string, object>;
            if (lockdown != null)
            {
                if (lockdown.ContainsKey("DeviceName") && lockdown["DeviceName"] != null)
                {
                    item.DeviceName = lockdown["DeviceName"].ToString();
                }
                if (lockdown.ContainsKey("ProductVersion") && lockdown["ProductVersion"] != null)
                {
                    item.IosVersion = lockdown["ProductVersion"].ToString();
                }
            }
            Dictionary<string, object> infoDic = ReadPlist(Path.Combine(backupPath, "Info.plist"));
            if (infoDic != null)
            {
                if (infoDic.ContainsKey("Device Name") && infoDic["Device Name"] != null)
                {
                    item.DeviceName = infoDic["Device Name"].ToString();
                }
                if (infoDic.ContainsKey("Product Version") && infoDic["Product Version"] != null)
                {
                    item.IosVersion = infoDic["Product Version"].ToString();
                }
                if (infoDic.ContainsKey("Last Backup Date") && infoDic["Last Backup Date"] is DateTime)
                {
                    item.BackupDate = ((DateTime)infoDic["Last Backup Date"]).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            if (string.IsNullOrEmpty(item.BackupDate) && manifestDic.ContainsKey("Date") && manifestDic["Date"] is DateTime)
            {
                item.BackupDate = ((DateTime)manifestDic["Date"]).ToString("yyyy-MM-dd HH:mm:ss");
            }
            item.DisplayName = string.IsNullOrEmpty(item.DeviceName) ? item.UUID : item.DeviceName;
            try
            {
                long size = 0;
                foreach (FileInfo file in new DirectoryInfo(backupPath).GetFiles())
                {
                    size += file.Length;
                }
                item.BackupSize = size;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get backup size error:" + ex.Message);
            }
            foreach (BackupDisplayNode node in BackupNodes)
            {
                TreeViewItemModel child = new TreeViewItemModel();
                child.Level = 3;
                child.Node = node;
                child.Parent = item;
                child.BackupFolderPath = item.BackupFolderPath;
                child.IosVersion = item.IosVersion;
                child.UUID = item.UUID;
                child.DisplayName = node.ToString();
                item.Children.Add(child);
            }
            return item;
        }

        private static Dictionary<string, object> ReadPlist(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                return PListReadWrite.readPlist(path) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                // 损坏的plist当作没有备份
                LogMessager.WriteInfo(string.Format("read plist error:{0}---Message:{1}", path, ex.Message));
                return null;
            }
        }
    }
}
