/*
 * Exports books from the device to a PC folder, one title per item, after enforcing edition and
 * trial limits. BeforeProgress reads the device's stored export and import counts and may show an
 * upgrade or usage window; it returns false to stop, or otherwise starts a device sync and hooks
 * copy progress. DoProgress checks free space for each book. A book stored as a folder is mirrored
 * into a temporary folder, zipped into Title.epub and the folder deleted; a single-file book is
 * copied as Title plus its extension. Success and failure counts feed the completion message, and
 * the paths of created archives are collected in ExprotiBookPath.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using CalrivioPodLib.CPod;
using System.IO;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes.ResManager;
using System.Diagnostics;
using IPhoneConnector;
using CalrivioPodLib.Exceptions;
using ToolsHelper.SysLog;
using System.Windows;
using ToolsHelper.RegisterInfo;
using ToolsHelper;
using ralviTo.Share;

namespace ralviTo.Classes.ProgressMessage
{
    public class BooksExporter : AbstractProgress
    {
        private string _exportPath = "";

        private string _identify = "";

        /// <summary>
        /// Treated as a list of Track objects in DoProgress; its count is the total reported for
        /// the run.
        /// </summary>
        private IList _exportTrack;

        /// <summary>
        /// Filled during DoProgress with the full path of each .epub archive built from a book
        /// folder; single-file books are not added.
        /// </summary>
        public List<string> ExprotiBookPath;

        /// <summary>
        /// Owner window for the upgrade and usage dialogs shown from BeforeProgress.
        /// </summary>
        private Window _window; 

        public BooksExporter()
        {
           
        }

        public BooksExporter(string exportpath, IList exportTrack, string identify, Window window)
        {
            _exportPath = exportpath;
            _identify = identify;
            _exportTrack = exportTrack;
            _window = window;
            // The pod is looked up by the identify key. A missing pod leaves _pod null, and both
            // progress steps then skip their work.
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
        }

        protected override bool BeforeProgress()
        {
            if (_pod != null)
            {
                //Set export and import number
                DeviceRegInfo DeviceRegister = DeviceRegInfo.getInstence();
                // Reads back the earlier book export and import counts stored for this device's
                // serial number. A value of -1 from either count is treated below as a reason to
                // stop.
                DeviceExportNum = DeviceRegister.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.EXPORT_BOOK_U);
                DeviceImportNum = DeviceRegister.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.IMPORT_BOOK_U);
                // The express edition is checked first: if the check reports iTunes is not
                // supported, an update window is shown and the run ends as completed without
                // exporting anything.
                if (software.ProgramBaseInfo.AppType == ProgramType.EXPRESS)
                {
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        UpdateProduct UpdateWindow = new UpdateProduct();
                        StatisticsTool.SetWindowOwner(UpdateWindow, _window);
                        UpdateWindow.ShowDialog();
                        CompletedEvt(true, "");
                        return false;
                    }
                }
                else if (!SoftwareInfo.IsRegister)
                {
                    Information UseInfoWindow = null;
                    // An unregistered copy stops when earlier successes plus stored exports reach
                    // the allowed export number, for example 0 + 5 against a limit of 5, or when
                    // either stored count is -1. Otherwise the same usage window is shown and the
                    // export continues.
                    if ((this.successcount + DeviceExportNum >= software.ExportNum) || DeviceExportNum == -1 || DeviceImportNum == -1)
                    {                       
                        UseInfoWindow = new Information(_pod);
                        StatisticsTool.SetWindowOwner(UseInfoWindow, _window);
                        UseInfoWindow.ShowDialog();
                        CompletedEvt(true, "");
                        return false;
                    }
                    else
                    {
                        UseInfoWindow = new Information(_pod);
                        StatisticsTool.SetWindowOwner(UseInfoWindow, _window);
                        UseInfoWindow.ShowDialog();
                    }
                }  
                // Starts the sync that DoProgress or WindowCloseToEndSync later ends, then
                // forwards copy progress to OnFileCopyProgress.
                _pod.StartSync();
                _pod.FileSystem.FileCopyProgress += OnFileCopyProgress;
            }
            // Also returns true when no pod was found; DoProgress then skips the export loop.
            return true;
        }

        protected override void DoProgress()
        {
            string sfilePath = "";
            //success count
            int count = 0;
            //total count
            int totalcount = 0;
            if (_pod != null && _exportTrack != null && !string.IsNullOrEmpty(_exportPath))
            {
                totalcount = this._exportTrack.Count;
                TotalItem = totalcount;
                //split good read book file zip
                ExprotiBookPath = new List<string>();
                //select all track size to figure out destfoder space is enough
                DriveInfo info = new DriveInfo(new DirectoryInfo(_exportPath).Root.ToString());
                Int64 availablefreespace = 0;
                // The total byte size of all tracks is computed up front for the overall progress
                // and timing.
                transTotalSize = _exportTrack.Cast<Track>().Select(t => t).Sum(p => (Int64)p.FileSize.ByteCount);
                CalculateTimer.Start();
                int SuccessCount = 0;
                foreach (Track exTrack in _exportTrack)
                {
                    count++;
                    // Free space is read again for every track, so space used by earlier books is
                    // counted. A track is only tried when free space is strictly larger than its
                    // size.
                    availablefreespace = info.AvailableFreeSpace;
                    if (availablefreespace > (long)exTrack.FileSize.ByteCount)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(exTrack.FilePath))
                            {
                                ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
                                this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM013"));
                                // The device path is built from the file system's drive letter and
                                // the track's relative path. The message shows only the part after
                                // the last backslash.
                                sfilePath = Path.Combine(_pod.FileSystem.DriveLetter, exTrack.FilePath);
                                ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("BMTIP011"), exTrack.FilePath.Substring(exTrack.FilePath.LastIndexOf("\\") + 1)));
                                // A non-empty listing at the book path means the book is stored as
                                // a folder on the device and is rebuilt as an epub archive;
                                // otherwise it is copied as one file.
                                List<IPhoneFileInfo> BookFileFolder = GetBookFileDirectory(sfilePath);
                                if (BookFileFolder != null && BookFileFolder.Count > 0)
                                {
                                    this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM010"));
                                    // A title whose path would leave the export folder throws
                                    // here, and the catch below counts that book as one failure.
                                    CheckInsideFolder(_exportPath, Path.Combine(_exportPath, exTrack.Title));
                                    string foldpath = CreateFolder(_exportPath, exTrack.Title);
                                    DriveInfo epubinfo = new DriveInfo(new DirectoryInfo(foldpath).Root.ToString());
                                    // Twice the track size is required here because the unpacked
                                    // folder and the archive both exist on disk until the folder
                                    // is deleted.
                                    availablefreespace = epubinfo.AvailableFreeSpace;
                                    //if the avalibleFreespace bigger than 2 times of trackSize
                                    if (availablefreespace > exTrack.FileSize.ByteCount * 2)
                                    {

                                        CreateDirectory(BookFileFolder, foldpath);
                                        string filename = exTrack.Title + ".epub";
                                        // The file list read from the temporary folder is passed
                                        // to MakeZipFile, which builds Title.epub directly in the
                                        // export folder.
                                        string[] destfiles = ZipClass.GetFiles(foldpath);
                                        string zipfile = _exportPath + "\\" + filename;
                                        CheckInsideFolder(_exportPath, zipfile);
                                        this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ITIP012"));
                                        ZipClass.MakeZipFile(destfiles, zipfile, 1, null, "");

                                        if (destfiles != null && destfiles.Count() > 0)
                                        {
                                            // The temporary folder is removed only when there were
                                            // files to pack.
                                            DeleteForderOrFile(foldpath);
                                        }
                                        ExprotiBookPath.Add(zipfile);
                                    }
                                    else
                                    {
                                        this.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP054"),info.Name));
                                        // With too little space the run stops, and totalcount -
                                        // count is added to the failures; at item 4 of 10, that
                                        // adds 6.
                                        this.faildcount = this.faildcount + totalcount - count;
                                        break;
                                    }
                                }
                                else
                                {
                                    //converB file to path 
                                    if (!string.IsNullOrEmpty(exTrack.FilePath))
                                    {
                                        // The extension is taken from the last dot of the device
                                        // path and kept, so a PDF book is copied as Title.pdf.
                                        int n = exTrack.FilePath.LastIndexOf(".");
                                        if (n > 0)
                                        {
                                            string filesuffix = exTrack.FilePath.Substring(n, exTrack.FilePath.Length - n);
                                            string destfilepath = Path.Combine(_exportPath, exTrack.Title + filesuffix);
                                            CheckInsideFolder(_exportPath, destfilepath);
                                            DriveInfo finfo = new DriveInfo(new DirectoryInfo(destfilepath).Root.ToString());
                                            availablefreespace = finfo.AvailableFreeSpace;
                                            //if the avalibleFreespace bigger than 2 times of trackSize
                                            if (availablefreespace > exTrack.FileSize.ByteCount * 2)
                                            {
                                                this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM010"));
                                                _pod.CopyFileFromDevice(sfilePath, destfilepath);
                                            }
                                            else
                                            {
                                                this.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP054"), info.Name));
                                                this.faildcount = this.faildcount + totalcount - count;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            throw new IOException(string.Format("The file {0} has no extension", exTrack.FilePath));
                                        }
                                    }

                                }
                                string Format = ResourceHelper.getInstence().GetMessage("IIMP001");
                                StringBuilder instructions = new StringBuilder();
                                instructions.Append(string.Format(Format, exTrack.Title, count, totalcount));
                                ProcessMessageEvt(instructions.ToString());
                                // successcount is the running total shown at completion;
                                // SuccessCount is this run's own tally, checked against the trial
                                // limit.
                                successcount++;
                                SuccessCount++;
                                // The express edition exports one book, then shows its upgrade
                                // prompt and stops.
                                if (software.ProgramBaseInfo.AppType == ProgramType.EXPRESS)
                                {
                                    ProductLimitShowEvt(null, "Upgrade");
                                    break;
                                }
                                else if (!SoftwareInfo.IsRegister)
                                {
                                    // An unregistered copy stops once this run's successes plus
                                    // earlier exports reach the limit, for example 3 + 2 against a
                                    // limit of 5.
                                    if ((SuccessCount + DeviceExportNum >= software.ExportNum))
                                    {
                                        ProductLimitShowEvt(_pod, "InformationDuplicate");
                                        break;
                                    }                                    
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            // Any failure for one book, including a path that leaves the export
                            // folder, is logged and counted, and the loop moves on to the next
                            // book.
                            LogMessager.Init();
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                            faildcount++;
                        }
                        // The progress position advances after each attempted book, whether it
                        // succeeded or failed.
                        CurrentItem = count;
                    }
                    else
                    {
                        this.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP030"),info.Name));
                        // This free-space check also stops the run, adding totalcount - count
                        // failures.
                        this.faildcount = faildcount + totalcount - count;
                        break;
                    }
                }
                this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                // The completion message carries the success, already-existing and failure counts;
                // exsitcount is not changed in this method.
                CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), successcount.ToString(), exsitcount.ToString(), faildcount.ToString()));
            }
            if (_pod != null)
            {
                // Ends the sync whether or not the export loop ran.
                _pod.FileSystem.FileCopyProgress -= OnFileCopyProgress;
                _pod.EndSync();
            }
        }

        /// <summary>
        /// Deletes a folder tree bottom-up: files first, then each subfolder recursively, then the
        /// emptied folder itself, because Directory.Delete without the recursive flag needs an
        /// empty folder. A path that is not a directory is deleted as a file.
        /// </summary>
        public void DeleteForderOrFile(string Path)
        { 
            if(Directory.Exists(Path))
            {
                string[] Files = Directory.GetFiles(Path);
                if (Files != null && Files.Count() > 0)
                { 
                    foreach (var file in Files)
                    {
                        File.Delete(file);
                    }
                }
                string[] Folders = Directory.GetDirectories(Path);
                if (Folders != null && Folders.Count() > 0)
                { 
                    foreach(var Folder in Folders)
                    {
                        DeleteForderOrFile(Folder);
                    }
                }
                Directory.Delete(Path);
            }
            else
            {
                File.Delete(Path);
            }
        }

        //Stop Export Thread
        public override bool WindowCloseToEndSync()
        {
            // Ends the device sync started in BeforeProgress when the window closes.
            if (_pod != null)
            {
                _pod.EndSync();
            }
            return base.WindowCloseToEndSync();         
        }
        
        //Copy file dir
        private void CreateDirectory(List<IPhoneFileInfo> FileInfoList,string FolderPath){
            // Mirrors a device listing under FolderPath. Directories are created and then filled
            // by listing them on the device again, and files are copied under their device names.
            // Each target path is checked first and throws if it would leave FolderPath.
            if (FileInfoList != null && FileInfoList.Count > 0)
            {
                foreach (var FileInfo in FileInfoList)
                {
                    if (FileInfo.Type == IPhoneConnector.FileType.Directory)
                    {
                        CheckInsideFolder(FolderPath, Path.Combine(FolderPath, FileInfo.Name));
                        string foldpath = CreateFolder(FolderPath, FileInfo.Name);
                        List<IPhoneFileInfo> NewFileInfolist = GetBookFileDirectory(FileInfo.Path);
                        if (NewFileInfolist != null && NewFileInfolist.Count > 0)
                        {
                            CreateDirectory(NewFileInfolist,foldpath);
                        }
                    }
                    else
                    {
                        ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("BMTIP011"), FileInfo.Name));
                        string sfilePath = FolderPath + "\\" + FileInfo.Name;
                        CheckInsideFolder(FolderPath, sfilePath);
                        _pod.CopyFileFromDevice(FileInfo.Path, sfilePath);
                    }
                }
            }
            
        }
        /// <summary>
        /// get File directory
        /// </summary>
        /// <param name="bookfilepath"></param>
        /// <returns></returns>
        private List<IPhoneFileInfo> GetBookFileDirectory(string bookfilepath)
        {
            // Returns null for an empty path, a missing pod or a missing provider. Otherwise the
            // provider is cast to IPhone, and the returned list holds every item in the directory.
            if (!string.IsNullOrEmpty(bookfilepath))
            {
                if (_pod != null)
                {
                    object provider = _pod.FileSystem.GetProvider();
                    if (provider != null)
                    {
                        IPhone iphone = (IPhone)provider;
                        return iphone.GetItemsInDirectory(bookfilepath, DirectoryItems.AllDirectoryItems);
                    }
                    return null;
                }
                return null;
            }
            return null;
        }

        private string CreateFolder(string FolderPath,string FolderName){
            // Returns the path of the folder FileOperating.CreateFolder creates, and callers use
            // that path as the destination for the folder's contents.
            return FileOperating.CreateFolder(FolderPath, FolderName);
        }

        private static void CheckInsideFolder(string BaseFolder, string TargetPath)
        {
            // The base path gets exactly one trailing separator, so a sibling such as C:\Books2
            // does not pass for C:\Books. Failure throws an IOException, which DoProgress catches
            // and counts.
            string basePath = Path.GetFullPath(BaseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(TargetPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("The path {0} is not inside the folder {1}", TargetPath, BaseFolder));
            }
        }

    }
}
