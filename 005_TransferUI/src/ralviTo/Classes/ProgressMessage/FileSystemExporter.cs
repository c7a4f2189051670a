/*
 * Copies a list of selected device items, whether single files or whole folders, from the device
 * file system into one PC export folder. The constructor picks the jailbreak or normal file system
 * of the pod found by its key, and keeps that file system's provider as an IPhone for folder
 * listings. BeforeProgress hooks the file-copy progress event, and DoProgress walks the list, then
 * unhooks the event and ends the device sync when it finishes. Name clashes are resolved by adding
 * or bumping a bracketed number, which NewSuffixFileName passes back through the shared
 * _newFileName field, so callers must read that field right after the call. Every destination path
 * is checked to stay inside its parent folder before anything is written.
 */
#region
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Exceptions;
using CalrivioPodLib.IPodDevice.FileSystems;
using SymeVex.TreeModel;
using IPhoneConnector;
using ralviTo.Classes.ResManager;
using ToolsHelper.SysLog;
using SysLog = ToolsHelper.SysLog;
#endregion

namespace ralviTo.Classes.ProgressMessage
{
    public class FileSystemExporter : AbstractProgress
    {
        #region Fields

        protected DateTime _startTime;

        protected bool _stopFlag;

        /// <summary>
        /// Set from the file system provider in the constructor. It stays null when that provider
        /// is not an IPhone, and in that case folder items are created as empty directories with no
        /// contents copied.
        /// </summary>
        protected IPhone iphone = null;

        /// <summary>
        /// Decides in the constructor whether the jailbreak file system or the normal one serves
        /// all listing and copying for this export.
        /// </summary>
        private bool _isJailbreaked; 

        private DeviceFileSystem _fileSystem;

        #endregion

        #region Properties

        private string _exprtFolder { get; set; }

        private List<PropertyNodeItem> _exTrackList { get; set; }

        #endregion

        /// <summary>
        /// Output slot shared by NewSuffixFileName and GetFilePath: it holds the last candidate
        /// name they built, and callers read it straight after NewSuffixFileName returns.
        /// </summary>
        private string _newFileName = "";

        #region Constructors and Destructors

        public FileSystemExporter(string identify, string ExportFolder, List<PropertyNodeItem> ExTrackList, bool IsJailbreaked)
        {
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            _exprtFolder = ExportFolder;
            _exTrackList = ExTrackList;
            _isJailbreaked = IsJailbreaked;
            if (_isJailbreaked) 
            {
                _fileSystem = _pod != null ? _pod.iPod.JailbreakFileSystem : null;
            }
            else
            {
                _fileSystem = _pod != null ? _pod.FileSystem : null;
            }
            if (_pod != null)
            {
                // The provider is cast with as, so a provider that is not an IPhone leaves iphone
                // null rather than throwing.
                object provider = _fileSystem.GetProvider();
                iphone = provider as IPhone;
            }
        }
        #endregion

        #region Methods

        protected override bool BeforeProgress()
        {
            if (_pod != null)
            {                
                // Paired with the removal at the end of DoProgress, so the file system's copy
                // progress is forwarded to OnFileCopyProgress while the export runs.
                _fileSystem.FileCopyProgress += OnFileCopyProgress;                
                    return true;                
            }
            // Returns true whether or not a pod was found, so the run always goes on; DoProgress
            // then does nothing when there is no pod.
            return true;
        }

        /// <summary>
        /// Progress exprot track
        /// </summary>
        protected override void DoProgress()
        {
            try
            {
            // Nothing is reported, not even completion, unless there is a pod, a track list and a
            // non-empty export folder.
            if (_pod != null && _exTrackList != null && !string.IsNullOrEmpty(_exprtFolder))
            {
                if (_exTrackList.Count > 0)
                {
                    ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
                    string sourPath = "";
                    int count = _exTrackList.Count;
                    int index = 0;
                    foreach (PropertyNodeItem item in _exTrackList)
                    {
                        // index is 1-based, so the message reads as item 1 of 3 rather than item
                        // 0.
                        index++;
                        ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM006", item.Path, index.ToString(), count.ToString()));
                            string filepath = item.Path;
                            string filename = item.Name;
                            //create dir if not exist
                            if (!Directory.Exists(_exprtFolder))
                            {
                                // The export folder is checked again for every item, so it is
                                // recreated if it disappears during the run.
                                Directory.CreateDirectory(_exprtFolder);
                            }
                            if (item.IsFolder)
                            {
                                //if folder copy foldfile to folder
                                string exportfolderpath = Path.Combine(_exprtFolder, item.Name);
                                ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("IIMP001"), item.Name, index, count));
                                // A folder item goes to a subfolder of the same name;
                                // CopyFolderFile renames that subfolder if it already exists and
                                // then copies the folder's contents recursively.
                                this.CopyFolderFile(item, exportfolderpath, _exprtFolder);
                            }
                            else
                            {
                                string filFullName = Path.Combine(_exprtFolder, filename);
                                if (File.Exists(filFullName))
                                {
                                    // An existing file is never overwritten. For song.mp3, the
                                    // first free name among song[1].mp3, song[2].mp3 and so on is
                                    // taken from _newFileName.
                                    NewSuffixFileName(filename, _exprtFolder);
                                    filename = _newFileName;
                                }
                                if (!string.IsNullOrEmpty(filename))
                                {
                                    sourPath = Path.Combine(_exprtFolder, filename);
                                    // Rejects names such as ..\x.mp3 whose full path would leave
                                    // the export folder. Such an item is reported as an error and
                                    // skipped, and the loop goes on to the next item.
                                    if (!IsInsideFolder(_exprtFolder, sourPath))
                                    {
                                        ProgressErrorEvt(string.Format("The file name {0} is not valid", filename), false);
                                        continue;
                                    }
                                    ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("IIMP001"), filename, index, count));
                                    // Clears the per-file message line before the copy starts.
                                    FileProgressMessageEvt("");
                                    CopyFile(filepath, sourPath, filename);
                                }
                                else
                                {
                                    ProgressErrorEvt("The file name can not be empty", false);
                                }
                            }
                    }
                }
                // Completion is reported once after all items, including when some were skipped
                // with errors.
                CompletedEvt(true, ResourceHelper.getInstence().GetMessage("ICOM004"));
            }
            }
            finally
            {
                if (_pod != null)
                {
                    _fileSystem.FileCopyProgress -= OnFileCopyProgress;
                    _pod.EndSync();
                }
            }
        }

        public override bool WindowCloseToEndSync()
        {
            // Ends the device sync when the window closes, before the base handling runs.
            _pod.EndSync();
            return base.WindowCloseToEndSync();         
        }

        #region
        /// <summary>
        /// copy file to pc location
        /// </summary>
        /// <param name="Sourcepath"></param>
        /// <param name="DestFilePath"></param>
        /// <param name="FileName"></param>
        private void CopyFile(string Sourcepath, string DestFilePath, string FileName)
        {
            //Destfile include suffix
            _fileSystem.CopyFileFromDevice(Sourcepath, DestFilePath);
        }

        /// <summary>
        /// whether the path lies inside the base folder
        /// </summary>
        /// <param name="BaseFolder"></param>
        /// <param name="TargetPath"></param>
        /// <returns></returns>
        private static bool IsInsideFolder(string BaseFolder, string TargetPath)
        {
            // The trailing separator is trimmed and exactly one is added back, so C:\Out matches
            // C:\Out\a.mp3 but not C:\Output\a.mp3. GetFullPath resolves .. segments first, and
            // the comparison ignores case, as Windows paths do.
            string basePath = Path.GetFullPath(BaseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(TargetPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// new file name with suffix
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ParentPath"></param>
        private void NewSuffixFileName(string FileName, string ParentPath)
        {
            string DestPath = "";
            // Starts from the original name. The first pass through GetFilePath already adds [1],
            // so the original name itself is never returned.
            _newFileName = FileName;
            while (true)
            {
                // Each pass replaces _newFileName with the next numbered candidate and stops at
                // the first one that has no file in ParentPath. For example, song.mp3 leads to
                // song[1].mp3, then song[2].mp3.
                if (!string.IsNullOrEmpty(_newFileName))
                {
                    DestPath = GetFilePath(_newFileName, ParentPath);
                    if (!File.Exists(DestPath))
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// get the file path combine with the destfolder label and filename
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ParentPath"></param>
        /// <returns></returns>
        private string GetFilePath(string FileName, string ParentPath)
        {
            string FileOnlyName = "";
            string FileSuffix = "";
            // Only the text before the last dot gets numbered, so archive.tar.gz becomes
            // archive.tar[1].gz. A name with no dot, or whose only dot leads it, is numbered as a
            // whole, so readme becomes readme[1] and .profile becomes .profile[1].
            if (FileName.LastIndexOf(".") > 0)
            {
                FileOnlyName = FileName.Substring(0, FileName.LastIndexOf("."));
                FileSuffix = FileName.Substring(FileName.LastIndexOf("."), FileName.Length - FileName.LastIndexOf("."));
                // Writes the candidate into the shared _newFileName as well as returning its full
                // path.
                _newFileName = NewFileName(FileOnlyName) + FileSuffix;
            }
            else
            {
                _newFileName = NewFileName(FileName);
            }
            return Path.Combine(ParentPath, _newFileName);
        }
        /// <summary>
        /// auto for filename add [1] after [n+1]
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private string NewFileName(string FileName)
        {
            if (!string.IsNullOrEmpty(FileName))
            {
                // Matches every bracketed group in the name, including empty ones.
                Regex reg = new Regex(@"\[([^\]]*)\]");
                MatchCollection mc = reg.Matches(FileName);
                if (mc != null && mc.Count > 0)
                {
                    // Every numeric bracketed group is bumped, not just the last one: a[2] b[5]
                    // becomes a[3] b[6]. With none, [1] is appended, so a[live] becomes
                    // a[live][1].
                    string replaced = Regex.Replace(FileName, @"\[([^\]]*)\]", myEvaluator);
                    FileName = replaced == FileName ? FileName + "[1]" : replaced;
                }
                else
                {
                    // A name with no brackets gets [1] appended.
                    FileName += "[1]";
                }
            }
            // Empty or null input is returned unchanged.
            return FileName;
        }
        /// <summary>
        /// delegate set for [n]
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private string myEvaluator(Match m)
        {
            int currentnum = 0;
            string GroupNum = m.Groups[1].Value;
            if (!string.IsNullOrEmpty(GroupNum))
            {
                // The group text is parsed as an integer and increased by one, so [7] becomes [8].
                // An empty group [] leaves currentnum at 0 and becomes [0]; text that is no
                // number, such as [live], is left as it is.
                int parsed;
                if (!int.TryParse(GroupNum, out parsed))
                {
                    return m.Value;
                }
                currentnum = parsed + 1;
            }
            return "[" + currentnum + "]";
        }

        /// <summary>
        /// copy folder file to export folder
        /// </summary>
        /// <param name="FileItem">a PropertyNodeItem class</param>
        /// <param name="FolderPath">destination folder path</param>
        /// <param name="ParentPath">parent path</param>
        private void CopyFolderFile(PropertyNodeItem FileItem, string FolderPath, string ParentPath)
        {
            if (FileItem != null)
            {
                // Checked before anything is created, so a folder name that climbs out of
                // ParentPath is reported and the whole folder is skipped.
                if (!IsInsideFolder(ParentPath, FolderPath))
                {
                    ProgressErrorEvt(string.Format("The folder name {0} is not valid", FileItem.Name), false);
                    return;
                }
                if (Directory.Exists(FolderPath))
                {
                    // For an existing Photos folder, the candidates run Photos[1], Photos[2] and
                    // so on until one does not exist as a directory.
                    string newfilename = NewFileName(FileItem.Name);
                    string tempPath = "";
                    while (true)
                    {
                        tempPath = Path.Combine(ParentPath, newfilename);
                        if (!Directory.Exists(tempPath))
                        {
                            break;
                        }
                        newfilename = NewFileName(newfilename);
                    }
                    // The renamed path is checked again before it is created.
                    if (!IsInsideFolder(ParentPath, tempPath))
                    {
                        ProgressErrorEvt(string.Format("The folder name {0} is not valid", FileItem.Name), false);
                        return;
                    }
                    FolderPath = tempPath;
                    Directory.CreateDirectory(FolderPath);
                }
                else
                {
                    Directory.CreateDirectory(FolderPath);
                }
                //message on the UI
                FileProgressMessageEvt(string.Format("Create Directory {0}", FolderPath));
                //get the folder file by IPhone dll
                if (iphone != null)
                {
                    // Lists the folder's entries on the device. Subfolders recurse with the new
                    // destination folder as their parent, so the nesting is reproduced under a
                    // renamed root.
                    List<IPhoneFileInfo> folderfilelist = iphone.GetItemsInDirectory(FileItem.Path, DirectoryItems.AllDirectoryItems);
                    if (folderfilelist != null)
                    {
                        foreach (var filetem in folderfilelist)
                        {
                            if (filetem.Type == FileType.Directory)
                            {
                                // A fresh node is built for each subfolder, so the recursive call
                                // gets the same Path, Name and IsFolder data as a top-level item.
                                PropertyNodeItem newnode = new PropertyNodeItem();
                                newnode.Path = filetem.Path;
                                newnode.Name = filetem.Name;
                                if (filetem.Type == FileType.Directory)
                                {
                                    newnode.IsFolder = true;
                                }
                                string dirpath = Path.Combine(FolderPath, filetem.Name);
                                CopyFolderFile(newnode, dirpath, FolderPath);
                            }
                            else
                            {
                                string tempfilename = filetem.Name;
                                //destpath include file name
                                string tempDestPath = Path.Combine(FolderPath, tempfilename);
                                //same filename
                                if (File.Exists(tempDestPath))
                                {
                                    //get the new filename have consider suffix
                                    NewSuffixFileName(filetem.Name, FolderPath);
                                    // Reads the name that NewSuffixFileName just left in
                                    // _newFileName.
                                    tempfilename = _newFileName;
                                }
                                if (!string.IsNullOrEmpty(tempfilename))
                                {
                                    //combine the whole file path with the new filename
                                    string destfilepath = Path.Combine(FolderPath, tempfilename);
                                    // An entry whose name leaves the folder is reported and
                                    // skipped, while the rest of the folder is still copied.
                                    if (!IsInsideFolder(FolderPath, destfilepath))
                                    {
                                        ProgressErrorEvt(string.Format("The file name {0} is not valid", tempfilename), false);
                                        continue;
                                    }

                                    FileProgressMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("BMTIP011"), tempfilename));

                                    CopyFile(filetem.Path, destfilepath, tempfilename);
                                }
                                else
                                {
                                    ProgressErrorEvt("The file name can not be empty", false);
                                }
                            }
                        }
                    }
                }

            }
        }
        #endregion

        #endregion
    }
}
