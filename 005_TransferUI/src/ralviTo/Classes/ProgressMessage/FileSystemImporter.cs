/*
 * Copies a list of PC files and folders into one folder on the device, using the jailbroken or the
 * normal file system as chosen at construction. DoProgress first compares the summed local size
 * with the device's free space. It then walks each top-level item: a folder is recreated under a
 * unique name and filled recursively, and a file is copied after the user picks replace or rename
 * if its name is taken. Renaming runs through NewSuffixFileName, GetFilePath and NewFileName,
 * which share the _newFileName and CheckNumber fields. After each device call the IPhone
 * provider's OpertingResult is checked, and copied top-level items are recorded through
 * FilesDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalrivioPodLib.CPod;
using ralviTo.Classes.ResManager;
using CalrivioPodLib.IPodDevice.FileSystems;
using System.IO;
using ralviTo.Dialog;
using IPhoneConnector;

namespace ralviTo.Classes.ProgressMessage
{
    /// <summary>
    /// 文件系统传输类
    /// </summary>
    public class FileSystemImporter : AbstractProgress
    {
        #region Fields
        protected List<string> _copyFiles;
        protected DateTime _startTime;
        protected bool _stopFlag = false;
        protected string _importPath = string.Empty;
        /// <summary>
        /// The rename helpers all write their candidate name here, and callers read it after
        /// NewSuffixFileName returns.
        /// </summary>
        private string _newFileName = "";
        /// <summary>
        /// Set by OnGetResultEvent when the overwrite dialog closes and read right after ShowDialog
        /// to choose between overwriting and renaming.
        /// </summary>
        protected bool IsReplaceFile = false;
        private Page _fileSystemPage;
        private DeviceFileSystem _fileSystem = null;
        private Window _window;
        private bool _isJailbreaken = false;
        /// <summary>
        /// 文件模型
        /// </summary>
        private FileSystemImportModel ImportModel;
        /// <summary>
        /// 传输是否完成
        /// </summary>
        private bool _completed = false;
        /// <summary>
        /// Provider cast from the chosen file system. After each copy or folder creation, an
        /// OpertingResult of 1 makes the importer show an error dialog and skip recording that
        /// item.
        /// </summary>
        private IPhoneConnector.IPhone iphone;
        /// <summary>
        /// Running byte total filled by GetImportFileSize and its recursive helpers. Because it is
        /// a field, each call adds onto what is already there.
        /// </summary>
        private long ImportSize;
        /// <summary>
        /// Counts name collisions found by NewSuffixFileName. Once it reaches 1, NewFileName
        /// appends "(1)" to a name that has no parentheses.
        /// </summary>
        private int CheckNumber;
        #endregion
        /// <summary>
        /// Looks up the device by identify and picks the jailbroken or normal file system, so every
        /// later existence check, copy and folder creation goes to that one file system.
        /// </summary>
        public FileSystemImporter(string identify, List<string> copyFiles, string ImportPath,
                                  Page FilePage, Window window, bool IsJailbreaken)
        {
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            _copyFiles = copyFiles;
            _importPath = ImportPath;
            _fileSystemPage = FilePage;
            _isJailbreaken = IsJailbreaken;
            _window = window;
            if (_pod != null && _isJailbreaken)
            {
                _fileSystem = _pod.iPod.JailbreakFileSystem;
            }
            else if (_pod != null)
            {
                _fileSystem = _pod.FileSystem;
            }
            if (_pod != null)
            {
                var provider = _fileSystem.GetProvider();
                iphone = provider as IPhoneConnector.IPhone;
            }
        }

        /// <summary>
        /// 在传输之前需要执行的方法
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeProgress()
        {
            if (_pod != null)
            {
                // Subscribed here and removed in DoProgress or WindowCloseToEndSync. Removing with
                // a new delegate works because delegates with the same target and method compare
                // equal.
                _fileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
            }
            return true;
        }
        /// <summary>
        /// Sums the byte length of every listed file and, for each listed folder, of every file
        /// beneath it at any depth. If an exception is thrown it is logged and the sum reached so
        /// far is returned.
        /// </summary>
        private long GetImportFileSize(List<string> ImportFiles)
        {
            try
            {
                if (ImportFiles != null && ImportFiles.Count > 0)
                {
                    foreach (string filepath in ImportFiles)
                    {
                        if (File.Exists(filepath))
                        {
                            ImportSize += new FileInfo(filepath).Length;
                        }
                        if (Directory.Exists(filepath))
                        {
                            string[] existfiles = Directory.GetFiles(filepath);
                            string[] Existdirectorys = Directory.GetDirectories(filepath);
                            GetDirectoryFiles(existfiles);
                            GetDirectorysSize(Existdirectorys);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Init();
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            
            return ImportSize;
        }
        /// <summary>
        /// 文件大小
        /// </summary>
        /// <param name="Files"></param>
        private void GetDirectoryFiles(string[] Files)
        {
            if (Files != null && Files.Count() > 0)
            {
                foreach (string fi in Files)
                {
                    ImportSize += new FileInfo(fi).Length;
                }
            }
        }
        /// <summary>
        /// 文件夹大小
        /// </summary>
        /// <param name="Directorys"></param>
        private void GetDirectorysSize(string[] Directorys)
        {
            if (Directorys != null && Directorys.Count() > 0)
            {
                foreach (string fd in Directorys)
                {
                    string[] existfiles = Directory.GetFiles(fd);
                    string[] Existdirectorys = Directory.GetDirectories(fd);
                    GetDirectoryFiles(existfiles);
                    GetDirectorysSize(Existdirectorys);
                }
            }
        }
        /// <summary>
        /// 传输文件内容
        /// </summary>
        protected override void DoProgress()
        {
            // Nothing runs without a file list, a device and a target folder.
            if (_copyFiles != null && _pod != null && !string.IsNullOrEmpty(_importPath))
            {
                int i = 0;
                int count = _copyFiles.Count;
                ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
                long DeviceAvaliableSize = _pod.iPod.RefreshTotalDataAvailable();
                long ImportFileSize = GetImportFileSize(_copyFiles);
                // Equal sizes also abort. With 500 bytes to copy and 500 free, the error is shown,
                // the handler is removed and CompletedEvt is never raised.
                if (ImportFileSize >= DeviceAvaliableSize)
                {
                    string message = string.Format(ResourceHelper.getInstence().GetMessage("E512001"),_pod.DeviceInfo.DeviceName);
                    FileProgressMessageEvt(message);
                    _fileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                    return;
                }
                foreach (string file in _copyFiles)
                {
                    // Stopping only takes effect here, between top-level items, so a folder
                    // already being copied is finished first.
                    if (_stopFlag)
                    {
                        break;
                    }
                    i++;
                    ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("IIMP001"), file, i, count));
                    // A folder gets a unique device name first. An empty returned path means
                    // creation failed, and the folder's contents are then skipped.
                    if (CheckImporterFolder(file))
                    {
                        string folderpath = CreateFolder(file, _importPath, true, false);
                        if (!string.IsNullOrEmpty(folderpath))
                        {
                            ForImporterFile(file, i, count, folderpath);
                        }
                    }
                    else
                    {
                        ImportFile(i, count, file, _importPath, true);
                    }
                }
                // Setting _completed afterwards tells WindowCloseToEndSync that the handler is
                // already gone.
                _fileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                CompletedEvt(true,"Completed!");
                _completed = true;
            }
        }
        /// <summary>
        /// Copies one local file t into importpath on the device. IsCreateFile is true only for
        /// top-level files, and only those build an ImportModel and are recorded after a successful
        /// copy.
        /// </summary>
        private void ImportFile(int currCount, int totalCount, string t, string importpath, bool IsCreateFile)
        {
            string fileName = System.IO.Path.GetFileName(t);
            string filePath = CreateFilePath(fileName, importpath);
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            bool fileExists = false;
            fileExists = _fileSystem.FileExists(filePath);
            if (fileExists)
            {
                ImportModel = null;
                if (_fileSystemPage != null)
                {
                    System.Windows.Threading.Dispatcher dispatcher = _fileSystemPage.Dispatcher;
                    // Invoke blocks this worker until the dialog closes, so IsReplaceFile is
                    // already set when it is read below.
                    dispatcher.Invoke(new System.Action(() =>
                    {
                        string Tips = ResourceHelper.getInstence().GetMessage("ITIP013");
                        string ConfirmTitle = ResourceHelper.getInstence().GetMessage("ITIP004");
                        ConfirmFrm frmcf = new ConfirmFrm(string.Format(Tips, fileName),
                                                          ConfirmTitle,
                                                           ConfirmButton.YesNo, ConfirmIcon.Question);
                        frmcf.GetResultEvent += new ConfirmFrm.GetResultHandle(OnGetResultEvent);
                        StatisticsTool.SetWindowOwner(frmcf, _window);
                        frmcf.ShowDialog();
                        if (!IsReplaceFile)
                        {
                            // Declining replacement finds a free name such as a(1).txt. For a
                            // top-level file, the copy below then goes to that new path.
                            NewSuffixFileName(fileName, true, importpath);
                            if (!string.IsNullOrEmpty(_newFileName))
                            {
                                if (IsCreateFile)
                                {
                                    filePath = CreateFilePath(_newFileName, importpath);
                                    ImportModel = new FileSystemImportModel();
                                    ImportModel.ImportName = _newFileName;
                                    ImportModel.ImportPath = filePath;
                                    ImportModel.Type = FileType.File;
                                }
                            }
                        }
                    }));
                }
            }
            else
            {
                if (IsCreateFile)
                {
                    ImportModel = new FileSystemImportModel();
                    ImportModel.ImportName = fileName;
                    ImportModel.ImportPath = filePath;
                    ImportModel.Type = FileType.File;
                }
            }
            // When replacement was chosen, filePath is unchanged and the existing device file is
            // the copy target.
            _fileSystem.CopyFileToDevice(t, filePath);
            // An OpertingResult of 1 means the copy failed: an error dialog is shown and the file
            // is not recorded.
            if (iphone.OpertingResult == 1)
            {
                string TipsMeg = ResourceHelper.getInstence().GetMessage("ITIP067"); ;
                string TipsName = ResourceHelper.getInstence().GetMessage("ITIP004");
                _fileSystemPage.Dispatcher.Invoke(new System.Action(() =>
                {
                    ConfirmFrm frmcfProcess = new ConfirmFrm(TipsMeg, TipsName, ConfirmButton.OK, ConfirmIcon.Question);
                    frmcfProcess.GetResultEvent += new ConfirmFrm.GetResultHandle(OnGetResultEvent);
                    StatisticsTool.SetWindowOwner(frmcfProcess, _window);
                    frmcfProcess.ShowDialog();
                }));
                return;
            }
            else
            {
                if (IsCreateFile)
                {
                    FileInfo fi = new FileInfo(t);
                    if (ImportModel != null)
                    {
                        ImportModel.ImportFileSize = fi.Length;
                        FilesDictionary(ImportModel);
                    }
                }
            }
        }
        /// <summary>
        /// True only for an existing local folder; any other path is handled as a file.
        /// </summary>
        private bool CheckImporterFolder(string FilePath)
        {
            bool IsImporterFolder = false;
            if (Directory.Exists(FilePath))
            {
                IsImporterFolder = true;
            }
            return IsImporterFolder;
        }
        /// <summary>
        /// Mirrors one local folder into DeviceFolderPath: its files come first, then each
        /// subfolder, which is created and filled by recursion.
        /// </summary>
        private void ForImporterFile(string FolderPath, int currCount, int totalCount, string DeviceFolderPath)
        {
            string[] files = Directory.GetFiles(FolderPath);
            string[] dirctrorys = Directory.GetDirectories(FolderPath);
            ResourceHelper rh = ResourceHelper.getInstence();
            if (files != null && files.Length > 0)
            {
                foreach (string fileitem in files)
                {
                    string fileName = Path.GetFileName(fileitem);
                    string fileMessage = string.Format(rh.GetMessage("BMTIP012"), fileName);
                    FileProgressMessageEvt(fileMessage);
                    ImportFile(currCount, totalCount, fileitem, DeviceFolderPath, false);
                }
            }
            if (dirctrorys != null && dirctrorys.Length > 0)
            {
                foreach (string directoryitem in dirctrorys)
                {
                    string DirectoryName = Path.GetDirectoryName(directoryitem);
                    string DirectoryMessage = string.Format(rh.GetMessage("BMTIP013"), DirectoryName);
                    
                    // With CheckFolderName false and ChildFolder true, a subfolder is created
                    // under its parent without renaming or recording.
                    string folderpath = CreateFolder(directoryitem, DeviceFolderPath, false, true);
                    if (!string.IsNullOrEmpty(folderpath))
                    {
                        ForImporterFile(directoryitem, currCount, totalCount, folderpath);
                    }
                }
            }
            
        }
        /// <summary>
        /// Creates the device folder matching local FolderPath inside ImportFolderPath and returns
        /// its device path, or an empty string on failure. The name is the path with its parent
        /// part and separators removed: C:\data\Photos has parent C:\data and gives Photos.
        /// </summary>
        private string CreateFolder(string FolderPath, string ImportFolderPath, bool CheckFolderName, bool ChildFolder)
        {
            // A root such as C:\ has no parent, so nothing is created and an empty string is
            // returned.
            string FileName = Path.GetDirectoryName(FolderPath);
            if (!string.IsNullOrEmpty(FileName))
            {
                FileName = FolderPath.Replace(FileName, "").Replace("\\", "").Replace("//", "");
                if (CheckFolderName)
                {
                    // Only top-level folders are renamed, and their names are checked against
                    // folders in the import root.
                    NewSuffixFileName(FileName, false, _importPath);
                    if (!string.IsNullOrEmpty(_newFileName))
                    {
                        FileName = _newFileName;
                    }
                }
                string filrPath = Path.Combine(ImportFolderPath, FileName);
                _fileSystem.CreateDirectory(filrPath);
                if (iphone.OpertingResult == 1)
                {
                    string TipsMeg = ResourceHelper.getInstence().GetMessage("ITIP067"); ;
                    string TipsName = ResourceHelper.getInstence().GetMessage("ITIP004");
                    _fileSystemPage.Dispatcher.Invoke(new System.Action(() =>
                    {
                        ConfirmFrm frmcfProcess = new ConfirmFrm(TipsMeg, TipsName, ConfirmButton.OK, ConfirmIcon.Question);
                        frmcfProcess.GetResultEvent += new ConfirmFrm.GetResultHandle(OnGetResultEvent);
                        StatisticsTool.SetWindowOwner(frmcfProcess, _window);
                        frmcfProcess.ShowDialog();
                    }));
                    return "";
                }
                // Only top-level folders are recorded, each with a size of 0.
                if (!ChildFolder)
                {
                    ImportModel = new FileSystemImportModel();
                    ImportModel.ImportName = FileName;
                    ImportModel.ImportPath = filrPath;
                    ImportModel.Type = FileType.Directory;
                    ImportModel.ImportFileSize = 0;
                    FilesDictionary(ImportModel);
                }
                return filrPath;
            }
            return "";
        }
        /// <summary>
        /// Ends device sync. The handler is removed here only when DoProgress did not finish and
        /// remove it itself.
        /// </summary>
        public override bool WindowCloseToEndSync()
        {
            _pod.EndSync();
            if (!_completed)
            {
                _fileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            }
            return base.WindowCloseToEndSync();
        }
        /// <summary>
        /// Any result other than OnOk means rename rather than replace.
        /// </summary>
        private void OnGetResultEvent(ralviTo.Classes.CustomDialogResult result)
        {
            if (result == CustomDialogResult.OnOk)
            {
                IsReplaceFile = true;
            }
            else
            {
                IsReplaceFile = false;
            }
        }
        /// <summary>
        /// Loops until GetFilePath yields a path that is free on the device, checking files when
        /// IsFileAlsoFolder is true and folders otherwise. For a.txt with CheckNumber 0: a.txt is
        /// taken, so CheckNumber becomes 1; the next pass tries a(1).txt, and if that is taken too,
        /// a(2).txt.
        /// </summary>
        private void NewSuffixFileName(string FileName, bool IsFileAlsoFolder, string importpath)
        {
            string FilePath = "";
            _newFileName = FileName;
            CheckNumber = 0;
            while (true)
            {
                if (!string.IsNullOrEmpty(_newFileName))
                {
                    FilePath = GetFilePath(_newFileName, IsFileAlsoFolder, importpath);
                    if (IsFileAlsoFolder)
                    {
                        //检查要导入的文件在手机中有没有和它相同的文件名
                        if (!_fileSystem.FileExists(FilePath))
                        {
                            break;
                        }
                    }
                    else
                    {
                        //检查要导入文件夹在手机中有没有和它相同的文件夹名
                        if (!_fileSystem.DirectoryExists(FilePath))
                        {
                            break;
                        }
                    }
                }
                CheckNumber++;
            }
        }
        /// <summary>
        /// For files, only the part before the last dot goes through NewFileName, so a.b.txt keeps
        /// .txt and a.b is numbered. Folder names are passed whole.
        /// </summary>
        private string GetFilePath(string FileName, bool IsFileAlsoFolder, string importpath)
        {
            string FilePath = "";
            if (IsFileAlsoFolder)
            {
                if (FileName.Contains("."))
                {
                    string name = FileName.Substring(0, FileName.LastIndexOf("."));
                    string suffix = FileName.Substring(FileName.LastIndexOf("."), FileName.Length - FileName.LastIndexOf("."));
                    _newFileName = NewFileName(name) + suffix;
                }
                else
                {
                    _newFileName = NewFileName(FileName);
                }
            }
            else
            {
                _newFileName = NewFileName(FileName);
            }
            FilePath = CreateFilePath(_newFileName, importpath);
            return FilePath;
        }
        /// <summary>
        /// If the name has a span from a "(" to the last ")" with no "]" inside, that span is
        /// renumbered through myEvaluator, even on the first pass. Otherwise, or when that span is
        /// not a number, "(1)" is appended once a collision has been counted.
        /// </summary>
        private string NewFileName(string FileName)
        {
            string filename = "";
            if (!string.IsNullOrEmpty(FileName))
            {
                System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"\(([^\]]*)\)");
                System.Text.RegularExpressions.MatchCollection collection = rg.Matches(FileName);
                if (collection != null && collection.Count > 0)
                {
                    filename = System.Text.RegularExpressions.Regex.Replace(FileName, @"\(([^\]]*)\)",
            new System.Text.RegularExpressions.MatchEvaluator(myEvaluator));
                    if (filename == FileName && CheckNumber >= 1)
                    {
                        filename = FileName + "(1)";
                    }
                }
                else
                {
                    if (CheckNumber >= 1)
                    {
                        filename = FileName + "(1)";
                    }
                    else
                    {
                        filename = FileName;
                    }

                }
            }
            return filename;
        }
        /// <summary>
        /// Turns (n) into (n+1), so (2) becomes (3), and an empty () becomes (0); text that is not
        /// a number, such as (live), is left as it is.
        /// </summary>
        private string myEvaluator(System.Text.RegularExpressions.Match m)
        {
            int number = 0;
            string val = m.Groups[1].Value;
            if (!string.IsNullOrEmpty(val))
            {
                if (!int.TryParse(val, out number))
                {
                    return m.Value;
                }
                number = number + 1;
            }
            return "(" + number + ")";
        }
        /// <summary>
        /// Returns an empty path when _importPath or filename is empty, which makes ImportFile skip
        /// the item.
        /// </summary>
        private string CreateFilePath(string filename,string ImportPath)
        {
            string filepath = "";
            if (!string.IsNullOrEmpty(_importPath) && !string.IsNullOrEmpty(filename))
            {
                filepath = Path.Combine(ImportPath, filename);
            }
            else
            {
                filepath = "";
            }
            return filepath;
        }
        /// <summary>
        /// 停止复制
        /// </summary>
        public void StopCopying()
        {
            _stopFlag = true;
        }
    }
}
