/*
 * Indexes the files of a device backup by domain and extracts single databases from it into
 * temporary files. A backup is either local, read from a folder whose manifest is parsed into
 * MBFileRecord entries, or cloud, listed and downloaded through the cloud client and backup taken
 * from the tree node. ReadManifestDataBase builds a domain-to-entries dictionary from either
 * source, and GetMatchedManifest searches that dictionary by path suffix. GetDatabasePath or
 * GetiCloudDataPath then turn a match into a usable file by copying it, by decrypting it after a
 * dialog, or by downloading it into a cache. The GetDatabasePathByNode overloads map a display
 * node to a fixed backup-relative path and pick the local or cloud branch from the isiCloud flag
 * set at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackupLibrary;
using CalrivioPodLib;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;
using CalrivioLib.Parsers.iCloud;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using System.Windows;
using System.IO;

namespace TransferUI.BackupData
{
    /// <summary>
    /// Holds the state for one tree node or one connected device: the backup folder, the cloud
    /// handles and the most recently loaded file lists. Each read replaces those lists, so later
    /// lookups see only the latest read.
    /// </summary>
    public class ManifestDataManage
    {
        #region =====Ui Property

        /// <summary>
        /// Root folder of a local backup. GetTempOfLocalPath also names its temp folder after the
        /// last segment of this path, so two backups whose folders share a last name share one temp
        /// folder.
        /// </summary>
        private string backupDir = "";

        /// <summary>
        /// Selected tree node. It supplies the display node, UUID, snapshot ID, level, and the
        /// parent that caches the manifest dictionary.
        /// </summary>
        private TreeViewItemModel treeViewModel;

        /// <summary>
        /// Decides whose encryption state GetDatabasePath checks: true uses the node's Parent,
        /// false uses the node itself.
        /// </summary>
        private bool fromBackupSystem = true;

        /// <summary>
        /// Set only from the tree node. When true, every read and extraction goes to the cloud
        /// branch; the device constructor leaves it false.
        /// </summary>
        private bool isiCloud = false;

        /// <summary>
        /// Copied from the node at construction. GetiCloudDataPath and GetTempOfiCloud use this
        /// copy, while ReadCloudData reads the node's own client and backup.
        /// </summary>
        private iCloudClient cloudClient;

        private iCloudBackup cloudBackup;

        /// <summary>
        /// Filled only by the device constructor.
        /// </summary>
        private string _deviceUUID = "";
        private string _manifestPath = "";

        public string _backUpFolder = "";

        /// <summary>
        /// Raw lists from the last read, one for cloud entries and one for local manifest records.
        /// ReadManifestDataBase resets both to null before reading, and GetAppDomainMBFile filters
        /// MbFileList.
        /// </summary>
        public List<iCloudFileInfo> iCloudFileList = null;
        public List<MBFileRecord> MbFileList = null;

        #endregion

        #region ----iPod Property
        private IPod _ipod;
        #endregion

        #region ===Ui Constructor

        /// <summary>
        /// Tree-node constructor. It copies the folder path, the cloud flag and the cloud handles
        /// from the node when the node is not null; with a null node they keep their defaults,
        /// meaning local with an empty folder.
        /// </summary>
        public ManifestDataManage(TreeViewItemModel model,bool fromBackupSystem)
        {
            this.fromBackupSystem = fromBackupSystem;
            treeViewModel = model;
            if (treeViewModel != null)
            {
                backupDir = treeViewModel.BackupFolderPath;
                isiCloud = treeViewModel.IsiCloud;

                cloudClient = treeViewModel.CloudClient;
                cloudBackup = treeViewModel.CloudBackup;
            }
        }

        #endregion

        #region ---iPod Constructor
        /// <summary>
        /// Device constructor. No tree node is kept, so the GetDatabasePathByNode overloads without
        /// a folder and the cloud helpers return null. ReadManifestDataBase and ReadManifestData
        /// still work from backupPath.
        /// </summary>
        public ManifestDataManage(IPod ipod,string backupPath)
        {
            _ipod = ipod;
            if(_ipod!=null)
            {
                _deviceUUID = _ipod.DeviceInfo.SerialNumberForHashing;
            }

            backupDir = backupPath;
        }
        #endregion

        #region =====中间公共方法

        #region ---实体化ManifetData数据

        /// <summary>
        /// 读取manifest表 
        /// </summary>
        public Dictionary<string, List<ManifestDataModel>> ReadManifestDataBase()
        {
            // Clearing both lists first ensures that a failed or empty read never leaves entries
            // from an earlier read visible.
            this.MbFileList = null;
            iCloudFileList = null;
            if (!isiCloud)
            {
                return ReadBackupData();
            }
            else 
            {
                // The cloud branch needs the node for its client and backup. Without a node it
                // returns null, whereas the local branch returns an empty dictionary.
                if (treeViewModel != null) 
                {
                    return ReadCloudData();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取manifest.mdbd表
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, List<ManifestDataModel>> ReadBackupData()
        {
            LogMessager.WriteInfo("try to get manifest dic");
            Dictionary<string, List<ManifestDataModel>> dic = new Dictionary<string, List<ManifestDataModel>>();
            // A missing or empty folder yields an empty dictionary rather than null, and
            // MbFileList then stays null.
            if (!string.IsNullOrEmpty(backupDir) && Directory.Exists(backupDir))
            {
                // Parses the backup's manifest into one record per backed-up item. Each record's
                // key is the name of its stored file in the backup folder, as GetBackUpFileInfo
                // shows.
                MbFileList = mbdb.ReadMBDB(backupDir);
                if (MbFileList != null && MbFileList.Count > 0)
                {
                    foreach (MBFileRecord item in MbFileList)
                    {
                        ManifestDataModel model = new ManifestDataModel();
                        model.Filekey = item.key;
                        model.FilePath = item.Path;
                        model.DisplayFilePath = model.FilePath;
                        model.FileDomain = item.Domain;
                        model.MBRecord = item;

                        // Fills in the stored path, file name, size and time from the file on disk
                        // before the entry is grouped.
                        GetBackUpFileInfo(backupDir, item, model);
                        // Groups entries by domain and keeps manifest order within each domain.
                        // For example, two records in domain A and one in B give {A: [r1, r2], B:
                        // [r3]}.
                        if (!dic.ContainsKey(item.Domain))
                        {
                            List<ManifestDataModel> modelList = new List<ManifestDataModel>();
                            modelList.Add(model);
                            dic.Add(item.Domain, modelList);
                        }
                        else
                        {
                            List<ManifestDataModel> modelList = dic[item.Domain];
                            modelList.Add(model);
                        }
                    }
                    LogMessager.WriteInfo("manifestDic ok");
                }
            }
            return dic;
        }

        /// <summary>
        /// Loads only MbFileList and builds no dictionary. GetAppDomainMBFile returns nothing until
        /// some read has set MbFileList.
        /// </summary>
        public void ReadManifestData()
        {
            LogMessager.WriteInfo("try to get manifest.mdbd");
            if (!string.IsNullOrEmpty(backupDir) && Directory.Exists(backupDir))
            {
                MbFileList = mbdb.ReadMBDB(backupDir);
            }
        }

        /// <summary>
        /// 从icloud云端获取
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, List<ManifestDataModel>> ReadCloudData()
        {
            LogMessager.WriteInfo("try to get manifest dic from icloud backup");
            Dictionary<string, List<ManifestDataModel>> dic= new Dictionary<string,List<ManifestDataModel>>();
            // Reads the client and backup from the node directly, not from the cloudClient and
            // cloudBackup fields.
            if (treeViewModel != null && treeViewModel.CloudClient != null && treeViewModel.CloudBackup != null)
            {
                LogMessager.WriteInfo("ready to get icloud fileinfo list.");
                try
                {
                    // Lists every file of the cloud backup in one call. On failure the list stays
                    // null, as cleared in ReadManifestDataBase, and an empty dictionary is
                    // returned.
                    iCloudFileList = treeViewModel.CloudClient.GetBackupFiles(treeViewModel.CloudBackup);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("get icloud fifileinfoleinfos error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    // A timeout is recognised only by this message text. The notice is shown from
                    // a new thread that is never joined, so this method does not wait for it.
                    if (ex.Message.Contains("The operation has timed out"))
                    {
                        System.Threading.Thread thread = new System.Threading.Thread(() =>
                        {
                            ToolsHelperView.OpenMessageWindow("The request has timed out");
                        });
                        thread.Start();
                    }
                }
                LogMessager.WriteInfo(string.Format("complete to get icloud fileinfo list. items count is {0}", iCloudFileList == null ? "null" : iCloudFileList.Count.ToString()));
                if (iCloudFileList != null && iCloudFileList.Count > 0)
                {
                    foreach (iCloudFileInfo iCloudFile in iCloudFileList)
                    {
                        ManifestDataModel model = new ManifestDataModel();
                        // Keeps only files and directories; any other entry type is skipped before
                        // anything is added.
                        if (iCloudFile.FileTypeMode == FileTypeMode.File)
                        {
                            model.IsFile = true;
                        }
                        else if (iCloudFile.FileTypeMode == FileTypeMode.Directory)
                        {
                            model.IsFile = false;
                        }
                        else
                        {
                            continue;
                        }
                        // For cloud entries the key is the entry's file name, and
                        // GetiCloudDataPath later uses it as the cache file name.
                        model.Filekey = iCloudFile.FileName;
                        model.FilePath = iCloudFile.Path;
                        model.FileDomain = iCloudFile.Domain;
                        model.FileSize = iCloudFile.FileSize;
                        try
                        {
                            // Path.GetFileName throws on invalid path characters. In that case the
                            // name is left unset, and the display name copies the unset value.
                            model.FileName = Path.GetFileName(model.FilePath);
                        }
                        catch
                        {
                        }
                        model.DisplayFileName = model.FileName;
                        model.DisplayFilePath = model.FilePath;
                        if (!dic.ContainsKey(iCloudFile.Domain))
                        {
                            List<ManifestDataModel> modelList = new List<ManifestDataModel>();
                            modelList.Add(model);
                            dic.Add(iCloudFile.Domain, modelList);
                        }
                        else
                        {
                            List<ManifestDataModel> modelList = dic[iCloudFile.Domain];
                            modelList.Add(model);
                        }
                    }
                    LogMessager.WriteInfo("manifestDic ok");
                }
            }
            return dic;
        }
        /// <summary>
        /// 获取备份文件的实际大小
        /// </summary>
        /// <param name="BackUpFolder"></param>
        /// <param name="item"></param>
        /// <param name="ManifestDataItem"></param>
        private void GetBackUpFileInfo(string BackUpFolder, MBFileRecord item, ManifestDataModel ManifestDataItem)
        {
            // A local backup stores each item as a file named by its key, directly inside the
            // backup folder.
            string filebackPath = Path.Combine(BackUpFolder, item.key);
            if (File.Exists(filebackPath))
            {
                ManifestDataItem.FileBackUpPath = filebackPath;
                // Manifest paths use '/' separators, so the last segment is the file name. For
                // example, Library/SMS/sms.db gives sms.db.
                string[] arry = item.Path.Split('/');
                if (arry != null && arry.Length > 0)
                {
                    ManifestDataItem.FileName = arry[arry.Length - 1];
                    ManifestDataItem.DisplayFileName = ManifestDataItem.FileName;
                }
                // Failures reading size or time are ignored. Those fields stay unset while the
                // stored path and name remain filled.
                try
                {
                    FileInfo fileInfo = new FileInfo(filebackPath);
                    ManifestDataItem.FileSize = fileInfo.Length;
                    ManifestDataItem.EditTime = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception)
                {

                }
            }
            else
            {
                // When the item has no stored file, only the edit time is set, taken from a
                // FileInfo on the backup folder. FileBackUpPath stays unset, and GetDatabasePath
                // checks it before copying.
                FileInfo di = new FileInfo(BackUpFolder);
                ManifestDataItem.EditTime = di.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// 根据所选择节点返回解开的临时数据库路径
        /// </summary>
        /// <param name="iosVersion"></param>
        /// <returns></returns>
        public string GetDatabasePathByNode(string iosVersion)
        {
            // Uses the node held by the tree model. In the local branch the version string chooses
            // between the two notes layouts and the two call-history layouts; the cloud branch
            // ignores it.
            if (treeViewModel == null)
            {
                return null;
            }
            if (isiCloud)
            {
                string iCloudDataPath = "";
                try
                {
                    iCloudDataPath = GetiCloudDataPath();
                }
                catch (Exception ex)
                {
                    // Exceptions become an empty string here. Null still comes back when no entry
                    // matches, and "-1" when a download leaves no file.
                    iCloudDataPath = "";
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace + "\r\n Message:" + ex.Message);
                }
                return iCloudDataPath;
            }
            else
            {
                // Only reachable with a tree node, so an instance built by the device constructor
                // never gets here.
                return GetDatabasePathByNode(backupDir, treeViewModel.Node, iosVersion);
            }
        }

        /// <summary>
        /// 根据所选择节点返回解开的临时数据库路径
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public string GetDatabasePathByNode(BackupDisplayNode node)
        {
            // Takes the node as an argument instead of reading it from the tree model.
            if (treeViewModel == null)
            {
                return null;
            }
            if (isiCloud)
            {
                string iCloudDataPath = "";
                try
                {
                    iCloudDataPath = GetiCloudDataPath(node);
                }
                catch (Exception ex)
                {
                    iCloudDataPath = "";
                    LogMessager.WriteInfo("StackTrace:" + ex.StackTrace + "\r\n Message:" + ex.Message);
                }
                return iCloudDataPath;
            }
            else
            {
                // No version is passed, so in the local branch Note and CallHistory always give an
                // empty string.
                return GetDatabasePathByNode(backupDir, node,null);
            }
        }

        /// <summary>
        /// 根据所选择节点返回解开的临时数据库路径
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public string GetDatabasePathByNode(string BackupFolder,BackupDisplayNode node,string iosVersion)
        {
            // Returns null only for a missing folder. An unknown node or a missing version gives
            // an empty string, and a failed extraction gives null from GetDatabasePath.
            if (string.IsNullOrEmpty(BackupFolder))
            {
                return null;
            }
            string dataBasePath = "";
            switch (node)
            {
                case BackupDisplayNode.Message:
                    dataBasePath = GetDatabasePath(BackupFolder, "SMS/sms.db", "sms.db");
                    break;
                case BackupDisplayNode.Contacts:
                    dataBasePath = GetDatabasePath(BackupFolder, "Library/AddressBook/AddressBook.sqlitedb", "AddressBook.sqlitedb");
                    break;
                case BackupDisplayNode.Note:
                    // Without a version string no notes database is looked up. The string must
                    // parse as a Version with at least two parts, such as "9.3", or the
                    // constructor throws out of this method.
                    if (!string.IsNullOrEmpty(iosVersion))
                    {
                        if (new Version(iosVersion)>=new Version("9.0"))
                        {
                            // The bare name is matched as a path suffix, so it finds
                            // NoteStore.sqlite in whatever folder holds it. For example, "9.3"
                            // selects this file and "8.4" selects notes.sqlite.
                            dataBasePath = GetDatabasePath(BackupFolder, "NoteStore.sqlite", "NoteStore.sqlite");
                        }
                        else
                        {
                            dataBasePath = GetDatabasePath(BackupFolder, "Library/Notes/notes.sqlite", "notes.sqlite");
                        }
                    }
                    break;
                case BackupDisplayNode.SafariBookmark:
                    dataBasePath = GetDatabasePath(BackupFolder, "Library/Safari/Bookmarks.db", "Bookmarks.db");
                    break;
                case BackupDisplayNode.Calendar:
                    dataBasePath = GetDatabasePath(BackupFolder, "Library/Calendar/Calendar.sqlitedb", "Calendar.sqlitedb");
                    break;
                case BackupDisplayNode.VoiceMail:
                    dataBasePath = GetDatabasePath(BackupFolder, "Library/Voicemail/voicemail.db", "voicemail.db");
                    break;
                case BackupDisplayNode.CallHistory:
                    if (!string.IsNullOrEmpty(iosVersion))
                    {
                        // For example, "8.0" or later picks CallHistory.storedata, while "7.1"
                        // picks the call_history.db path.
                        if (new Version(iosVersion) >= new Version("8.0"))
                        {
                            dataBasePath = GetDatabasePath(BackupFolder, "Library/CallHistoryDB/CallHistory.storedata", "CallHistory.storedata");
                        }
                        else
                        {
                            dataBasePath = GetDatabasePath(BackupFolder, "Library/CallHistory/call_history.db", "call_history.db");
                        }
                    }
                    break;
                case BackupDisplayNode.SafariHistory:
                    dataBasePath = GetDatabasePath(BackupFolder, "Safari/History.plist", "History.plist");
                    break;
                default:
                    break;
            }
            return dataBasePath;
        }

        #endregion

        #region ---获取离线备份下的路径文件
        /// <summary>
        /// 获取数据库地址
        /// </summary>
        /// <param name="backupFolder">离线备份文件夹路径</param>
        /// <param name="path">路径</param>
        /// <param name="name">离线备份文件名称</param>
        /// <returns></returns>
        public string GetDatabasePath(string backupFolder, string path, string name)
        {
            // The temp path is prepared, deleting any old file there, before the manifest lookup.
            // So when nothing matches or extraction fails, null is returned and no stale copy is
            // left at that path.
            string tempFilePath = "";
            if (string.IsNullOrEmpty(path)) return null;
            if (string.IsNullOrEmpty(backupFolder)) return null;
            if (string.IsNullOrEmpty(name)) return null;

            //临时文件路径
            tempFilePath = GetTempOfLocalPath(name);
            if (string.IsNullOrEmpty(tempFilePath)) return null;

            // Searches the loaded entries by path suffix. This can trigger a full manifest read
            // when the parent node has no dictionary cached.
            ManifestDataModel model = GetMatchedManifest(path);
            bool written = false;
            if (model != null)
            {
                try
                {
                    TreeViewItemModel backupModel = null;
                    // For nodes from the backup list, the encryption flag and decryptor live on
                    // the parent node; otherwise they live on the node itself.
                    if (fromBackupSystem)
                    {
                        backupModel = treeViewModel != null ? treeViewModel.Parent : null;
                    }
                    else
                    {
                        backupModel = treeViewModel;
                    }

                    if (backupModel != null && backupModel.IsEncrypted)
                    {
                        // The dialog must run on the UI thread, so it is invoked synchronously
                        // through the dispatcher and this call blocks until the dialog closes.
                        // HasDecripted is set only on a successful result, so later extractions
                        // skip the prompt.
                        if (!backupModel.HasDecripted)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DecriptionWindow decriptionWin = new DecriptionWindow(backupModel.Decription);
                                decriptionWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                                decriptionWin.ShowDialog();
                                if (decriptionWin.Result)
                                {
                                    backupModel.HasDecripted = true;
                                }
                            }));
                        }
                        // When the dialog did not succeed, nothing is written to the temp path,
                        // and null is returned below.
                        if (backupModel.HasDecripted)
                        {
                            if (backupModel.Decription != null)
                            {
                                // Writes the decrypted copy straight to the temp path.
                                backupModel.Decription.DecryptSingleFile(model.MBRecord, model.FileBackUpPath, tempFilePath);
                                written = File.Exists(tempFilePath);
                            }
                        }
                    }
                    else
                    {
                        // Unencrypted backups are copied as they are, overwriting any existing
                        // file. Entries without a stored file produce no copy.
                        if (!string.IsNullOrEmpty(model.FileBackUpPath) && File.Exists(model.FileBackUpPath))
                        {
                            File.Copy(model.FileBackUpPath, tempFilePath, true);
                            written = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in prompting, decrypting or copying is logged and turned into
                    // null.
                    LogMessager.WriteInfo(string.Format("copy file from backupfiles error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    return null;
                }
                GC.Collect();
                if (!written) return null;
                return tempFilePath;
            }
            return null;
        }
        /// <summary>
        /// Returns the loaded manifest records of one domain. The list is empty when no folder is
        /// set or no read has loaded MbFileList.
        /// </summary>
        public List<MBFileRecord> GetAppDomainMBFile(string domain)
        {
            List<MBFileRecord> list = new List<MBFileRecord>();
            if (!string.IsNullOrEmpty(backupDir) && MbFileList != null)
            {
                if (MbFileList.Count == 0)
                {
                    MbFileList = mbdb.ReadMBDB(backupDir);
                }
                if (MbFileList != null && MbFileList.Count > 0)
                {
                    // The domain comparison is exact and case-sensitive.
                    var mbFileLis = MbFileList.Where(mbfile => mbfile.Domain == domain);
                    list = mbFileLis.ToList();
                }
            }
            return list;
        }
        #endregion

        #region  ---获取icloud云端数据
        /// <summary>
        /// 根据所选择节点返回解开的临时数据库路径icloud云端数据
        /// </summary>
        /// <returns></returns>
        private string GetiCloudDataPath()
        {
            if (treeViewModel == null)
            {
                return null;
            }
            // Uses the node currently held by the tree model.
            return GetiCloudDataPath(treeViewModel.Node);
        }


        /// <summary>
        /// 根据所选择节点返回解开的临时数据库路径icloud云端数据
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private string GetiCloudDataPath(BackupDisplayNode node)
        {
            if (treeViewModel == null)
            {
                return null;
            }
            string dataBasePath = "";
            // Cloud lookups always use the older notes and call-history paths, because no version
            // reaches this method.
            switch (node)
            {
                case BackupDisplayNode.Message:
                    dataBasePath = GetiCloudDataPath("SMS/sms.db");
                    break;
                case BackupDisplayNode.Contacts:
                    dataBasePath = GetiCloudDataPath("Library/AddressBook/AddressBook.sqlitedb");
                    break;
                case BackupDisplayNode.Note:
                    dataBasePath = GetiCloudDataPath("Library/Notes/notes.sqlite");
                    break;
                case BackupDisplayNode.SafariBookmark:
                    dataBasePath = GetiCloudDataPath("Library/Safari/Bookmarks.db");
                    break;
                case BackupDisplayNode.Calendar:
                    dataBasePath = GetiCloudDataPath("Library/Calendar/Calendar.sqlitedb");
                    break;
                case BackupDisplayNode.VoiceMail:
                    dataBasePath = GetiCloudDataPath("Library/Voicemail/voicemail.db");
                    break;
                case BackupDisplayNode.CallHistory:
                    dataBasePath = GetiCloudDataPath("Library/CallHistory/call_history.db");
                    break;
                case BackupDisplayNode.SafariHistory:
                    dataBasePath = GetiCloudDataPath("Safari/History.plist");
                    break;
                default:
                    break;
            }
            return dataBasePath;
        }

        /// <summary>
        /// 通过文件路径查询相应的解开后的文件
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns></returns>
        public string GetiCloudDataPath(string path)
        {
            // The cache folder is the account folder from GetTempOfiCloud, then the node's UUID,
            // then its snapshot ID, and the file itself is named by the entry key.
            string dbCacheFolder = GetTempOfiCloud();
            if (string.IsNullOrEmpty(dbCacheFolder))
            {
                return null;
            }
            dbCacheFolder = Path.Combine(dbCacheFolder, treeViewModel.UUID);
            dbCacheFolder = Path.Combine(dbCacheFolder, treeViewModel.SnapshotID.ToString());
            if (string.IsNullOrEmpty(dbCacheFolder))
            {
                return null;
            }
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            ManifestDataModel model = GetMatchedManifest(path);
            if (model != null)
            {
                //临时文件存储的目录
                string cacheFilePath = Path.Combine(dbCacheFolder, model.Filekey);
                // A file that was downloaded earlier is reused, so each cloud file is fetched only
                // once for as long as the cache holds it.
                if (File.Exists(cacheFilePath))
                {
                    return cacheFilePath;
                }
                else
                {
                    if (cloudClient != null && cloudBackup != null)
                    {
                        List<string> fileNames = new List<string> { model.FilePath };
                        // Requests only this one file, given as a map from its domain to a list
                        // holding its path.
                        Dictionary<string, object> pathkvs = new Dictionary<string, object>
                        {
                            { model.FileDomain,fileNames}
                        };
                        try
                        {

                            LogMessager.WriteInfo(string.Format("ready to dowload icloud file \"{0}\"", path));
                            // Downloads into the account folder. Success is judged only by whether
                            // the expected cache file exists afterwards, because errors are logged
                            // and swallowed.
                            cloudClient.DownloadBackup(cloudBackup, pathkvs, GetTempOfiCloud());
                            LogMessager.WriteInfo(string.Format("download success."));
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo(string.Format("dowload icloud error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }
                        if (File.Exists(cacheFilePath))
                        {
                            return cacheFilePath;
                        }
                        else
                        {
                            // "-1" marks a download that left no file, distinct from null, which
                            // means no matching entry or no cloud client.
                            return "-1";
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region ---私有方法
        /// <summary>
        /// 获取filekey
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private ManifestDataModel GetMatchedManifest(string path)
        {
            // Returns the first entry whose full path ends with the given path, scanning domains
            // in dictionary order. For example, "SMS/sms.db" matches "Library/SMS/sms.db". When a
            // suffix fits several entries, the first one found wins.
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            ManifestDataModel matchedItem = null;
            Dictionary<string, List<ManifestDataModel>> manifestDic = null;
            // For a level-3 node the parent's cached dictionary is reused, so the manifest is read
            // only once per parent. Otherwise it is read again here.
            if (treeViewModel != null && treeViewModel.Level == 3 && treeViewModel.Parent != null && treeViewModel.Parent.ManifestData != null && treeViewModel.Parent.ManifestData.Count > 0)
            {
                manifestDic = treeViewModel.Parent.ManifestData;
            }
            else
            {
                // This read replaces MbFileList and iCloudFileList as a side effect. For a level-3
                // node the result is then cached on the parent.
                manifestDic = ReadManifestDataBase();
                if (treeViewModel != null && treeViewModel.Level == 3 && treeViewModel.Parent != null)
                {
                    treeViewModel.Parent.ManifestData = manifestDic;
                }
            }
            if (manifestDic != null && manifestDic.Count > 0)
            {
                // The flag stops the outer loop once the inner loop has broken on a match.
                bool isStopLoop = false;
                foreach (var model in manifestDic)
                {
                    if (isStopLoop == true) break;
                    if (model.Value != null && model.Value.Count > 0)
                    {
                        foreach (var item in model.Value)
                        {
                            // EndsWith here is case-sensitive and culture-aware, and every entry
                            // must have a non-null FilePath.
                            if (item.FilePath.EndsWith(path))
                            {
                                matchedItem = item;
                                isStopLoop = true;
                                break;
                            }
                        }
                    }
                }
            }
            return matchedItem;
        }


        /// <summary>
        /// 本地临时修改过文件存储地址
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string GetTempOfLocalPath(string name)
        {

            // Builds the temp file path for an extracted database inside a program temp folder
            // named after the backup folder's last segment. It creates that folder when needed and
            // returns null when the folder cannot be resolved.
            string tmpFolderPath = "";
            try
            {
                //根据打开备份文件的时间名称和表名称来生产临时文件名称
                string tableName = System.IO.Path.GetFileName(backupDir);
                tmpFolderPath = CommonTools.GetProgramTempPath(tableName);
            }
            catch
            {
                tmpFolderPath = "";
            }
            if (string.IsNullOrEmpty(tmpFolderPath)) return null;
            // Create the temp folder if necessary
            if (!System.IO.Directory.Exists(tmpFolderPath))
            {
                System.IO.Directory.CreateDirectory(tmpFolderPath);
            }

            // Compute the file path to where we are saving this one
            string path = System.IO.Path.Combine(tmpFolderPath, name);
            // Destroy any existing one
            if (System.IO.File.Exists(path))
            {
                // A failed delete is ignored, and the path is still returned.
                try
                {
                    System.IO.File.Delete(path);
                }
                catch
                {
                }
            }
            return path;
        }

        /// <summary>
        /// 获取当前icloud缓存地址
        /// </summary>
        /// <returns></returns>
        public string GetTempOfiCloud()
        {
            // Returns the program temp folder for this cloud account. It returns null when there
            // is no client, no account ID, or no resolvable temp path, and unlike the local helper
            // it does not create the folder.
            if (cloudClient == null)
            {
                return null;
            }
            if (String.IsNullOrEmpty(cloudClient.LoginInfo.AppleID))
            {
                return null;
            }
            // The account ID becomes a subfolder under iCloudBackup.
            string tmpFolderPath = Path.Combine("iCloudBackup", cloudClient.LoginInfo.AppleID);
            try
            {
                tmpFolderPath = CommonTools.GetProgramTempPath(tmpFolderPath);
            }
            catch
            {
                tmpFolderPath = "";
            }
            if (string.IsNullOrEmpty(tmpFolderPath)) return null;
            return tmpFolderPath;
        }

        #endregion
        #endregion
    }

}
