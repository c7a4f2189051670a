/*
 * Imports a batch of EPUB and PDF files onto the device found by its identifier, as a progress
 * task that runs BeforeProgress and then DoProgress. BeforeProgress checks the device's media
 * database and the per-device trial counters, starts a sync session and hooks copy progress.
 * DoProgress sorts the input by extension and unzips each EPUB into the session temp folder.
 * GetUnBookDicToDevices then copies every book into the device's Books folder, adds a database
 * track for it and appends an entry to the Books list read from the device. It writes that list
 * back, and DoProgress commits the database and ends the sync; counters such as currCount,
 * successcount and transTotalSize are shared by all these steps.
 */
using CalrivioPodLib.Exceptions;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes.PageManager;
using ralviTo.Classes.ResManager;
using ralviTo.Share;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Windows;
using CalrivioPodLib.CPod;
using CalrivioPodLib;
using ralviTo.Classes.BooksPlist;
using System.Xml;
namespace ralviTo.Classes.ProgressMessage
{
    /// <summary>
    /// 书籍导入通知
    /// </summary>
    public class BookFileImporter : AbstractProgress
    {

        #region 字段

        /// <summary>
        /// 分析epub的文件列表
        /// </summary>
        private List<ralviTo.Classes.BooksPlist.BookInfo> UnEpubFilePath = new List<ralviTo.Classes.BooksPlist.BookInfo>();

        /// <summary>
        /// 设备标识
        /// </summary>
        private string _identify;
        /// <summary>
        /// 原文件列表
        /// </summary>
        private string[] _fileArray;
        /// <summary>
        /// 仅一个设备PC上Books.plist的路径
        /// </summary>
        private string PcBooksplistPath = "";
        /// <summary>
        /// 设备上Books.plist的路径
        /// </summary>
        private string DevicebookPath = "";
        /// <summary>
        /// 设备上Books.plist所要更改的路径
        /// </summary>
        private string filePath = "";
        /// <summary>
        /// 书所要更改的名字
        /// </summary>
        private string ibookName = "";
        /// <summary>
        /// 导入的文件全路径
        /// </summary>
        private string[] ImportFiles;
        /// <summary>
        /// 文件列表与文件夹列表
        /// </summary>
        private List<string> FileList;
        private List<string> ForderList;
        /// <summary>
        /// pdfbook and epubbook hold the input paths split by extension in DoProgress; a path
        /// containing both '.epub' and '.pdf' lands in both lists.
        /// </summary>
        private List<string> pdfbook;
        private List<string> epubbook;
        /// <summary>
        /// booksCount is the number of unzipped EPUBs plus PDFs, set in GetUnBookDicToDevices;
        /// currCount advances once per book across both write loops, so it runs from 1 to
        /// booksCount in the progress message.
        /// </summary>
        private int booksCount;
        private int currCount;
        /// <summary>
        /// SuccessAnalysisCount counts books added in this run and is reset in BeforeProgress;
        /// added to DeviceImportNum, it is compared with software.ImportNum to stop an unregistered
        /// import early.
        /// </summary>
        private int SuccessAnalysisCount;
        /// <summary>
        /// FilesTotal is summed by GetBooksFileTotal and CurrFilesCount by CopyBookToDevices for
        /// one EPUB at a time; both are reset to zero after each book.
        /// </summary>
        private int FilesTotal;
        private int CurrFilesCount;

        /// <summary>
        /// 窗体父类
        /// The window that opened the job, owner of the upgrade dialog. Kept as an object so the
        /// job itself holds no WPF type; the dialogs are opened by the progress window.
        /// </summary>
        private object _window;
        #endregion

        #region 构造函数
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public BookFileImporter()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ImportFileArray">导入文件列表</param>
        /// <param name="identify">导入IPOD标识</param>
        public BookFileImporter(string[] ImportFileArray, string identify, object windows)
        {
            // _fileArray and ImportFiles both keep the caller's array; DoProgress reads
            // ImportFiles.
            this._fileArray = ImportFileArray;
            _identify = identify;
            // _pod is looked up by identifier in the shared manager; BeforeProgress runs its
            // checks only when this lookup found a device.
            _pod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            _window = windows;
            ImportFiles = ImportFileArray;
        }
        #endregion

        /// <summary>
        /// Opens the upgrade dialog over the window that opened the job. Kept apart from
        /// BeforeProgress so that only this method needs the WPF windows.
        /// </summary>
        private void ShowUpdateProduct()
        {
            var down = new UpdateProduct();
            StatisticsTool.SetWindowOwner(down, this._window as Window);
            down.ShowDialog();
        }

        #region Befor
        /// <summary>
        /// 预处理经过
        /// </summary>
        /// <returns></returns>
        protected override bool BeforeProgress()
        {
            // With no device found, every check is skipped, completion is reported and the method
            // returns false.
            if (this._pod != null)
            {
                SuccessAnalysisCount = 0;
                #region 设备完整性检查
                // A device flagged with a damaged media database stops the task before anything is
                // copied, with an error naming the device.
                if (this._pod.iPod.MediaDamage)
                {
                    this.ProgressErrorEvt(String.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), _pod.DeviceInfo.DeviceName), false);
                    return false;
                }
                #endregion

                ToolsHelper.RegisterInfo.DeviceRegInfo devReg = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                // The export and import counts are kept per device serial number; a result of -1
                // from either lookup is treated below as a reason to refuse an unregistered copy.
                this.DeviceExportNum = devReg.CheckUsedTime(_pod.DeviceInfo.SerialNumber, ToolsHelper.RegisterInfo.RegKeyEnum.ExportNum);
                this.DeviceImportNum = devReg.CheckUsedTime(_pod.DeviceInfo.SerialNumber, ToolsHelper.RegisterInfo.RegKeyEnum.ImportNum);
                // For this program type, only software support is checked; if it fails, the update
                // dialog is shown, completion is reported and the import is cancelled.
                if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.TapNaviiMobie)
                {
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        ShowUpdateProduct();
                        this.CompletedEvt(true, "");
                        return false;
                    }
                }
                else if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    // Unregistered use is refused when successcount plus the device's earlier
                    // imports has reached software.ImportNum, or when either counter lookup gave
                    // -1; e.g. with ImportNum 20 and 18 earlier imports, successcount 2 gives 20
                    // and stops. Both branches show the Information dialog modally, but only the
                    // first ends the task. The progress window shows the dialog for the job's device
                    // and returns when it is closed.
                    if (successcount + DeviceImportNum >= software.ImportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                    {
                        base.ProductLimitShowEvt(_pod, "Information");
                        this.CompletedEvt(true, "");
                        return false;
                    }
                    base.ProductLimitShowEvt(_pod, "Information");
                }

                // StartSync opens the device session that DoProgress closes with EndSync, or that
                // WindowCloseToEndSync closes if the window is shut.
                _pod.StartSync();

                // Copy progress from the device file system goes to OnFileCopyProgress for the
                // whole run; DoProgress removes this handler after saving.
                _pod.FileSystem.FileCopyProgress +=
                    new FileCopyProgressHandler(OnFileCopyProgress);
            }
            else
            {
                this.CompletedEvt(true, "");
            }
            return this._pod != null;
        }
        #endregion

        #region Do

        protected override void DoProgress()
        {
            this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
            FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM013"));
            // TotalItem is the number of selected files; it is compared below with the matched
            // count to find files that are neither EPUB nor PDF.
            this.TotalItem = ImportFiles.Length;
            if (ImportFiles != null && ImportFiles.Length > 0)
            {
                #region 分析文件类型

                // Selection is by substring, so '.epub' anywhere in the path counts; matching is
                // case-sensitive, so a name ending in '.EPUB' falls into neither list.
                epubbook = (from f in ImportFiles.ToList()
                            where f.Contains(".epub")
                            select f).ToList();

                pdfbook = (from f in ImportFiles.ToList()
                           where f.Contains(".pdf")
                           select f).ToList();
                //判断是否存在不是指定文件
                if (epubbook.Count() + pdfbook.Count() < TotalItem)
                {
                    // When some files match neither extension, a popup names the category (the
                    // enum text after its underscore) and the accepted extensions; those files are
                    // not imported.
                    string enumToString = NodeType.Nodes.Category_iBooks.ToString();
                    string str = string.Format(ResourceHelper.getInstence().GetMessage("ITIP018"), enumToString.Substring(enumToString.IndexOf('_') + 1), ".epub,.pdf");

                    this.ProgressPopupEvt(str);
                }

                #endregion

                #region 分析和解压epub文件
                ////解压所有的epub文件
                if (epubbook != null && epubbook.Count > 0)
                {
                    // Every EPUB is unzipped first, so its metadata plist and file tree can be
                    // read from the temp folder later.
                    this.UnepubFile(epubbook);
                }
                #endregion
                // The timer started here drives the time estimate while books are copied.
                this.CalculateTimer.Start();
                ////开始时间
                this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM010"));
                this.GetUnBookDicToDevices();
                this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
                // If committing the database fails, the device is reported as damaged,
                // successcount is zeroed so no imports are recorded, the copy-progress handler is
                // removed, the sync is ended and the method returns.
                try
                {
                    this._pod.iPod.SaveChanges();
                }
                catch (SQLiteOperationException)
                {
                    //数据库写入错误
                    this.ProgressErrorEvt(String.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), _pod.DeviceInfo.DeviceName), false);
                    //设备拔出时候将总文件数清0
                    this.successcount = 0;
                    this._pod.FileSystem.FileCopyProgress -=
                        new FileCopyProgressHandler(OnFileCopyProgress);
                    _pod.EndSync();
                    return;
                }


                this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                // The completion message reports the counts of books added, books already on the
                // device and failures.
                this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), this.successcount.ToString(), this.exsitcount.ToString(), this.faildcount.ToString()));

                this._pod.FileSystem.FileCopyProgress -=
                    new FileCopyProgressHandler(OnFileCopyProgress);
                // Book lists in the UI are rebuilt only when at least one book was added.
                if (this.successcount > 0)
                {
                    ReBindListValueTool.ResetReBindListValue(_pod, CalrivioPodLib.Parsers.iTunesDB.MediaType.Book);
                }

                // For an unregistered copy, the number added in this run is written to the
                // device's import counter, which BeforeProgress reads on the next import.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo dev = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    dev.WriteImportNumByKey(_pod.DeviceInfo.SerialNumber, this.successcount);

                }
            }
            else
            {
                this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM005"));
            }

            if (this._pod != null)
            {
                _pod.EndSync();
            }
        }
        /// <summary>
        /// Closing the window ends the device sync session before the base handling runs.
        /// </summary>
        public override bool WindowCloseToEndSync()
        {
            this._pod.EndSync();
            return base.WindowCloseToEndSync();
        }
        #endregion

        #region Algorithm

        /// <summary>
        /// 解压所有的epub文件
        /// </summary>
        /// <param name="GetFiles"></param>
        private void UnepubFile(List<string> GetFiles)
        {
            ResourceHelper res = ResourceHelper.getInstence();
            if (GetFiles != null && GetFiles.Count > 0)
            {
                this.ProcessMessageEvt(res.GetMessage("BMTIP010"));
                foreach (string file in GetFiles)
                {
                    // The slice between the last backslash and the last dot keeps the backslash,
                    // e.g. C:\b\Novel.epub gives \Novel; the backslash is removed only for the
                    // message.
                    int lastPos = file.LastIndexOf(@"\");
                    int lastdotPos = file.LastIndexOf(".");
                    string str = file.Substring(lastPos, lastdotPos - lastPos);
                    this.ProcessMessageEvt(res.GetMessage("BMTIP001") + " " + str.Replace("\\", ""));
                    // Each book unpacks into a folder of that name under the session temp path
                    // plus a trailing backslash; two inputs with the same file name share one
                    // folder.
                    string UnPath = _pod.iPod.Session.TempFilesPath + str + "\\";
                    // UnMakeZipFile returning 0 counts as success; a book whose unzip returns
                    // anything else stays out of UnEpubFilePath and is never imported, with no
                    // message.
                    int UnzipSucessed = ToolsHelper.ZipClass.UnMakeZipFile(file, UnPath, null);
                    if (UnzipSucessed == 0)
                    {
                        #region 获取解压的书籍信息
                        // BookInfo pairs the unzip folder with the source path and file name,
                        // which WriteEpubBooks needs later.
                        ralviTo.Classes.BooksPlist.BookInfo bookinfo = new ralviTo.Classes.BooksPlist.BookInfo();
                        bookinfo.UnFilePath = UnPath;
                        bookinfo.SourceFilePath = file;
                        System.IO.FileInfo finfo = new System.IO.FileInfo(file);
                        bookinfo.BooksName = finfo.Name;
                        UnEpubFilePath.Add(bookinfo);
                        #endregion
                    }
                }

            }
            this.ProcessMessageEvt(res.GetMessage("BMTIP002"));
        }

        /// <summary>
        /// 新建Track
        /// </summary>
        /// <param name="BookDic"></param>
        /// <returns></returns>
        private NewTrack CreateBookTrack(Dictionary<string, object> BookDic, string path, string bookName)
        {
            // Missing metadata keys come through CheckKeyExistDic as the text 'unknown'; the title
            // fills both AlbumArtist and Title, FilePath points at the source EPUB, and
            // BookFileName is the random device file name.
            NewTrack tr = new NewTrack
                 {
                     Artist = CheckKeyExistDic(BookDic, "artistName").ToString(),
                     Genre = CheckKeyExistDic(BookDic, "genre").ToString(),
                     AlbumArtist = CheckKeyExistDic(BookDic, "title").ToString(),
                     Title = CheckKeyExistDic(BookDic, "title").ToString(),
                     FilePath = path,
                     IsVideo = false,
                     DBMediaType = CalrivioPodLib.Parsers.iTunesDB.MediaType.Book,
                     BookFileName = bookName
                 };
            return tr;

        }

        /// <summary>
        /// 初始化Track
        /// </summary>
        /// <param name="nt"></param>
        /// <param name="CopyPath"></param>
        private void GetDirtyTrackBy(NewTrack nt, string CopyPath)
        {
            //从IPOD数据库中获取Track
            CalrivioPodLib.Parsers.iTunesDB.TrackList tl = _pod.Tracks;
            if (tl != null && tl.Count > 0)
            {
                foreach (Track tr in tl)
                {
                    // Every track whose title equals the new track's title gets FilePath set to
                    // CopyPath; the match is exact and can change several tracks.
                    if (tr.Title.Equals(nt.Title))
                    {
                        tr.FilePath = CopyPath;
                    }
                }
            }
        }

        /// <summary>
        /// 通过路径获取BookPlist
        /// </summary>
        /// <param name="plistpath"></param>
        /// <returns></returns>
        private Dictionary<string, object> GetBookPlist(string plistpath)
        {
            // The metadata plist sits at the root of the unzipped folder; if it is absent the
            // method returns null, and WriteEpubBooks skips the book.
            plistpath += "\\iTunesMetadata.plist";
            if (System.IO.File.Exists(plistpath))
            {
                var readDic = ToolsHelper.Plist.PListReadWrite.readPlist(plistpath);
                // The cast expects the plist root to be a dictionary.
                Dictionary<string, object> BookDic = (Dictionary<string, object>)readDic;

                return BookDic;
            }
            return null;
        }
        /// <summary>
        ///获取新的Ibook名字并在最后加上后缀名
        /// </summary>
        /// <param name="FileSuffix">后缀名</param>
        private string IbookRandomName(string FileSuffix)
        {
            // A random ID from the device library plus the suffix gives names of the form
            // <id>.epub or <id>.pdf.
            string newbookName = CalrivioPodLib.IPod.GetRandomID();
            return newbookName + FileSuffix;
        }

        /// <summary>
        /// 检查设备上是否存在书名
        /// </summary>
        /// <param name="ibooksName"></param>
        private void CheckIbookNameExist(string ibooksName)
        {
            StringBuilder sBuilder = new StringBuilder();
            // The candidate path is the drive letter, then Books/, then the name.
            sBuilder.Append(_pod.FileSystem.DriveLetter);
            sBuilder.Append("Books/");
            sBuilder.Append(ibooksName);
            string path = sBuilder.ToString();
            bool booksIsExit = _pod.FileSystem.FileExists(path);
            // A free name is stored in filePath and the search stops.
            if (!booksIsExit)
            {
                filePath = path;
                return;
            }
            else
            {
                // On a clash, a new random ID is put in front of the clashing name itself, so
                // A.epub becomes BA.epub, and that name is checked again; ibookName keeps the last
                // name tried.
                ibookName = IbookRandomName(ibooksName);
                CheckIbookNameExist(ibookName);
            }

        }
        #endregion

        #region 写入书籍

        private void GetUnBookDicToDevices()
        {
            //读取书籍Plist
            Dictionary<string, object> Plist_Dic = readPlist();
            // Only EPUBs that unzipped count here; pdfbook is always set by DoProgress before this
            // runs.
            booksCount = UnEpubFilePath.Count + pdfbook.Count;
            if (UnEpubFilePath != null && UnEpubFilePath.Count > 0)
            {
                // EPUBs are written before PDFs, so currCount numbers them first.
                WriteEpubBooks(Plist_Dic);
            }
            if (pdfbook != null && pdfbook.Count > 0)
            {
                // The handler is added again around the PDF copy and removed afterwards, leaving
                // the subscription made in BeforeProgress in place.
                _pod.FileSystem.FileCopyProgress +=
                       new FileCopyProgressHandler(OnFileCopyProgress);
                WritePDF(Plist_Dic);
                _pod.FileSystem.FileCopyProgress -=
                    new FileCopyProgressHandler(OnFileCopyProgress);
            }

            //将更细了的plist写入
            if (Plist_Dic != null && Plist_Dic.Count > 0)
            {
                // The updated list is saved as Books1.plist in the temp folder and sent to the
                // device only when a list was read or created; after an XML error readPlist
                // returns null and the device list is left alone.
                ResourceHelper res = ResourceHelper.getInstence();
                this.ProcessMessageEvt(res.GetMessage("BMTIP003"));
                // Double forward slashes become a backslash and one trailing backslash is dropped,
                // e.g. C:\temp\ becomes C:\temp, so the file name joins with exactly one
                // separator.
                string pcPath = _pod.iPod.Session.TempFilesPath.Replace("//", "\\");
                int lastdotPos = pcPath.LastIndexOf(@"\");
                if (lastdotPos == pcPath.Length - 1)
                {
                    pcPath = pcPath.Remove(lastdotPos, 1);
                }
                string filepath = pcPath + "\\Books1.plist";
                //修改Plist路径
                BookPlistReadWrite.getInstence().CopyPlistToDevice(_pod, filepath, Plist_Dic);

            }

        }

        /// <summary>
        /// 将所有的书籍写入Ibooks
        /// </summary>
        /// <param name="plistDic"></param>
        private void WriteEpubBooks(Dictionary<string, object> plistDic)
        {
            ResourceHelper res = ResourceHelper.getInstence();
            ///书籍转移
            foreach (ralviTo.Classes.BooksPlist.BookInfo bkinfo in UnEpubFilePath)
            {
                // currCount is shared with WritePDF and advances even for books that are skipped.
                currCount++;
                this.FileProgressMessageEvt(res.GetMessage("BMTIP005", currCount.ToString(), booksCount.ToString(), bkinfo.BooksName));
                //获取此书所有文件
                DirectoryInfo dinfo = new DirectoryInfo(bkinfo.UnFilePath);
                // A book whose unzip folder is gone only counts toward progress.
                if (dinfo.Exists)
                {
                    // A fresh random .epub name is picked per book, and CheckIbookNameExist sets
                    // filePath to its free device path.
                    this.ibookName = IbookRandomName(".epub");
                    this.CheckIbookNameExist(ibookName);

                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // A book without a readable metadata plist is skipped, but its unzip
                        // folder is still deleted.
                        Dictionary<string, object> BookDic = GetBookPlist(bkinfo.UnFilePath);
                        if (BookDic != null && BookDic.Count > 0)
                        {

                            //构建新的Track数据,没有存有iPOD，到最后执行保存进iPod
                            NewTrack nt = CreateBookTrack(BookDic, bkinfo.SourceFilePath, this.ibookName);
                            // CalculateFileSize adds the source EPUB's size to the running totals
                            // before the track is added.
                            CalculateFileSize(bkinfo.SourceFilePath);
                            this.ProcessMessageEvt(res.GetMessage("ICOM002"));
                            Track tr = null;
                            // Add receives the running transfer size, and FileIsExist marks the
                            // book file as present on the device.
                            try
                            {
                                //为了实现取消操作，直接将数据库信息写入
                                tr = this._pod.Tracks.Add(nt, false, this.transTotalSize);
                                tr.FileIsExist = true;

                            }
                            catch (TrackAlreadyExistsException tae)
                            {
                                // A duplicate adds to exsitcount, its size comes back off
                                // transTotalSize, and the error is logged and shown; continue then
                                // moves on without copying or deleting the unzip folder.
                                exsitcount++;
                                transTotalSize = transTotalSize - currentFileSize;
                                ToolsHelper.SysLog.LogMessager.Init();
                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", tae.StackTrace, tae.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                                // 已存在此歌曲
                                this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage(tae.MessageId), tae.MsgParas));
                                continue;
                            }
                            catch (OutOfDiskSpaceException oode)
                            {
                                // Running out of space removes the size from the total and shows a
                                // popup, and continue then moves on to the next book.
                                transTotalSize = transTotalSize - currentFileSize;
                                ToolsHelper.SysLog.LogMessager.Init();
                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", oode.StackTrace, oode.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                                //设备剩余空间不够
                                this.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage(oode.MessageId), oode.MsgParas));
                                continue;
                            }

                            ////增加ITrack文件夹
                            this.ProcessMessageEvt(res.GetMessage("BMTIP004") + filePath);
                            // The book folder is created at filePath; its files are then counted
                            // and copied into it recursively.
                            this._pod.FileSystem.CreateDirectory(filePath);

                            this.ProcessMessageEvt(res.GetMessage("BMTIP006"));
                            //获取书籍拷进设备的总文件数
                            this.GetBooksFileTotal(dinfo, filePath);

                            this.ProcessMessageEvt(res.GetMessage("BMTIP007"));
                            ///拷贝书到设备
                            this.CopyBookToDevices(dinfo, filePath);

                            // The entry is added to the Books array, and the book counted as a
                            // success, only when a Books list is available.
                            if (plistDic != null && plistDic.Count > 0)
                            {
                                //将书籍写入数据库
                                object booklist = plistDic["Books"];//将XML写入进去
                                // Books must be a List<object>, or the cast throws.
                                List<object> books = (List<object>)booklist;
                                this.ProcessMessageEvt(res.GetMessage("BMTIP008"));
                                //生成epub的字典文件
                                AddDictionary(books, BookDic, tr.DBId, this.ibookName);
                                successcount++;
                                SuccessAnalysisCount++;
                            }
                            // Resetting both file counters keeps per-book counts from carrying
                            // into the next book.
                            CurrFilesCount = 0;
                            FilesTotal = 0;
                        }
                    }
                    //删除解压的文件
                    System.IO.Directory.Delete(bkinfo.UnFilePath, true);
                }
                // CurrentItem follows currCount, so overall progress moves once per book.
                this.CurrentItem = currCount;
                // This program type stops after the last book with an upgrade prompt. Otherwise an
                // unregistered copy stops as soon as this run's successes plus earlier device
                // imports reach software.ImportNum; e.g. with ImportNum 10 and 7 earlier imports,
                // it stops after the 3rd success.
                if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.TapNaviiMobie)
                {
                    if (this.CurrentItem == booksCount)
                    {
                        base.ProductLimitShowEvt(null, "Upgrade");
                        break;
                    }
                }
                else
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && SuccessAnalysisCount + DeviceImportNum >= software.ImportNum)
                    {

                        base.ProductLimitShowEvt(_pod, "InformationDuplicate");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 将所有的PDF写入
        /// </summary>
        /// <param name="plistDic"></param>
        private void WritePDF(Dictionary<string, object> plistDic)
        {
            ResourceHelper res = ResourceHelper.getInstence();
            //分析文件名进行处理
            foreach (string filepath in pdfbook)
            {
                currCount++;
                FileInfo finfo = new FileInfo(filepath);
                this.FileProgressMessageEvt(res.GetMessage("BMTIP005", currCount.ToString(), booksCount.ToString(), finfo.Name));
                // Each PDF gets a random device name ending in .pdf.
                string bookName = this.IbookRandomName(".pdf");
                CheckIbookNameExist(bookName);
                // The title is the file name without its last four characters, e.g. Report.pdf
                // gives Report.
                string TrackTitle = finfo.Name.Substring(0, finfo.Name.Length - 4);
                #region 写入
                this.ProcessMessageEvt(res.GetMessage("BMTIP009"));
                // PDF tracks carry empty artist fields, the Pdf media type and the source path as
                // FilePath.
                NewTrack nt = new NewTrack
                           {
                               Artist = "",
                               AlbumArtist = "",
                               Title = TrackTitle,
                               FilePath = filepath,
                               IsVideo = false,
                               DBMediaType = CalrivioPodLib.Parsers.iTunesDB.MediaType.Pdf,
                               BookFileName = bookName
                           };
                //获取大小
                CalculateFileSize(filepath);
                Track tr = null;
                try
                {
                    // As with EPUBs, the track is added with the running transfer size and marked
                    // as present.
                    tr = this._pod.Tracks.Add(nt, false, this.transTotalSize);
                    tr.FileIsExist = true;

                }
                catch (TrackAlreadyExistsException tae)
                {
                    // A duplicate is counted, its size is backed out of the total, and the loop
                    // moves on without copying.
                    exsitcount++;
                    transTotalSize = transTotalSize - currentFileSize;
                    ToolsHelper.SysLog.LogMessager.Init();
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", tae.StackTrace, tae.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Exception);
                    // 已存在此歌曲
                    this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage(tae.MessageId), tae.MsgParas));
                    continue;
                }
                catch (OutOfDiskSpaceException oode)
                {
                    transTotalSize = transTotalSize - currentFileSize;
                    ToolsHelper.SysLog.LogMessager.Init();
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", oode.StackTrace, oode.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    //设备剩余空间不够
                    this.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage(oode.MessageId), oode.MsgParas));
                    continue;
                }
                #endregion
                #region 将文件转移到设备
                this.ProcessMessageEvt(res.GetMessage("BMTIP007"));
                // The PDF goes straight to Books/<name> under the drive letter; PDFs are never
                // unzipped.
                string PdfPath = Path.Combine(_pod.FileSystem.DriveLetter, @"Books/" + bookName);
                try
                {
                    _pod.FileSystem.CopyFileToDevice(filepath, PdfPath);
                }
                catch (Exception e)
                {
                    // A failed copy subtracts only the part not yet copied, currentFileSize minus
                    // currentFileCopidSize (10 MB with 4 MB done removes 6 MB); the error is
                    // reported and the loop continues.
                    transTotalSize = transTotalSize - (currentFileSize - currentFileCopidSize);
                    this.ProgressErrorEvt(e.Message, false);
                }

                #endregion
                #region 往字典添加数据
                if (plistDic != null && plistDic.Count > 0)
                {
                    //g构建pdfDic
                    this.ProcessMessageEvt(res.GetMessage("BMTIP008"));
                    object booklist = plistDic["Books"];//将XML写入进去
                    List<object> books = (List<object>)booklist;
                    // The PDF entry uses the track's database ID in hex as its Persistent ID, e.g.
                    // 255 becomes FF, and the random file name as Path.
                    Dictionary<string, object> bookXmlDic = new Dictionary<string, object>();
                    bookXmlDic.Add("Name", TrackTitle);
                    bookXmlDic.Add("Persistent ID", tr.DBId.ToString("X"));
                    bookXmlDic.Add("Has Artwork", false);
                    bookXmlDic.Add("Kind", "unknown");
                    bookXmlDic.Add("Is Protected", false);
                    bookXmlDic.Add("Path", bookName);
                    bookXmlDic.Add("Extension", "pdf");
                    bookXmlDic.Add("MIME Type", "application/pdf");
                    books.Add(bookXmlDic);
                    successcount++;
                    SuccessAnalysisCount++;
                }
                #endregion
                // The same stop rules as the EPUB loop are applied after each PDF.
                if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.TapNaviiMobie)
                {
                    if (this.CurrentItem == booksCount)
                    {
                        base.ProductLimitShowEvt(null, "Upgrade");
                        break;
                    }
                }
                else
                {
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && SuccessAnalysisCount + DeviceImportNum >= software.ImportNum)
                    {
                        base.ProductLimitShowEvt(_pod, "InformationDuplicate");
                        break;
                    }
                }
            }
            // CurrentItem is set once, after the PDF loop.
            this.CurrentItem = currCount;
        }

        /// <summary>
        ///读取导入的Epub文件字典并处理
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> readPlist()
        {
            BookPlistReadWrite readplist = BookPlistReadWrite.getInstence();
            // The device's Books/Books.plist is copied to Books.plist in the session temp folder.
            PcBooksplistPath = Path.Combine(_pod.iPod.Session.TempFilesPath, "Books.plist");
            DevicebookPath = Path.Combine(_pod.FileSystem.DriveLetter, @"Books/Books.plist");
            bool rInt = readplist.CopyPlistFromDevice(_pod, PcBooksplistPath, DevicebookPath);
            Dictionary<string, object> dict_return = null;
            try
            {
                // If the copy fails, a new list with an empty Books array is used instead, so a
                // device without a list gets one.
                if (!string.IsNullOrEmpty(PcBooksplistPath) && rInt != false)
                {
                    dict_return = readplist.ReadPlist(PcBooksplistPath);
                }
                else
                {
                    dict_return = new Dictionary<string, object>();
                    List<object> newPlst = new List<object>();
                    dict_return.Add("Books", newPlst);
                }
            }

            catch (XmlException)
            {
                // An unreadable XML list only raises a message, and the method returns null.
                this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ITIP060"));
            }

            return dict_return;
        }
        #endregion

        #region Delete

        /// <summary>
        /// 删除导入时候创建的文件夹临时文件
        /// </summary>
        /// <param name="path"></param>
        private void DeleteUnepubDirectory(string path)
        {
            //先遍历删除文件
            foreach (string str in Directory.GetFileSystemEntries(path))
            {
                if (File.Exists(str))
                {
                    FileInfo finfo = new FileInfo(str);
                    // The test reads the attribute text, so any attribute set that includes
                    // ReadOnly is reset to Normal, which File.Delete needs to remove the file.
                    if (finfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                    {
                        finfo.Attributes = FileAttributes.Normal;
                    }
                    File.Delete(str);
                }
                else
                {
                    // Entries that are not files are treated as folders and emptied recursively;
                    // the folder itself is removed last.
                    DeleteUnepubDirectory(str);
                }
            }
            Directory.Delete(path);
        }

        #endregion

        #region Dic
        /// <summary>
        /// name:配置文件中的Books
        /// </summary>
        /// <param name="booklist"></param>
        /// <param name="BookDic"></param>
        /// <param name="PerID"></param>
        /// <param name="BookName"></param>
        private void AddDictionary(List<object> booklist, Dictionary<string, object> BookDic, long PerID, string BookName)
        {
            //构建初始化数据
            Dictionary<string, object> bookXmlDic = new Dictionary<string, object>();

            // EPUB entries take Name and Album from the title and Artist and Genre from the
            // metadata, with 'unknown' for a missing key, and are marked as having artwork with
            // Kind ebook.
            bookXmlDic.Add("Name", CheckKeyExistDic(BookDic, "title"));
            bookXmlDic.Add("Artist", CheckKeyExistDic(BookDic, "artistName"));
            bookXmlDic.Add("Album", CheckKeyExistDic(BookDic, "title"));
            bookXmlDic.Add("Genre", CheckKeyExistDic(BookDic, "genre"));
            bookXmlDic.Add("Has Artwork", true);
            bookXmlDic.Add("Kind", "ebook");
            bookXmlDic.Add("Path", BookName);
            // Persistent ID is the database ID in uppercase hex.
            bookXmlDic.Add("Persistent ID", PerID.ToString("X"));
            booklist.Add(bookXmlDic);
        }



        /// <summary>
        /// name:检查Key是否存在字典中
        /// </summary>
        /// <param name="BookDic"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        private object CheckKeyExistDic(Dictionary<string, object> BookDic, string Key)
        {
            object obj = null;
            // Three keys are read from the nested book-info dictionary; only package-file-hash
            // first checks that book-info exists, while the other two go to GetBookinfoElement
            // without that check.
            switch (Key)
            {
                case "package-file-hash":
                    if (BookDic.ContainsKey("book-info"))
                    {
                        obj = GetBookinfoElement(BookDic, "package-file-hash");
                    }
                    break;
                case "publisher-unique-id":
                    obj = GetBookinfoElement(BookDic, "publisher-unique-id");
                    break;
                case "unique-id":
                    obj = GetBookinfoElement(BookDic, "unique-id");
                    break;
                default:
                    if (BookDic.ContainsKey(Key))
                    {
                        obj = BookDic[Key];
                    }
                    else
                    {
                        // A missing top-level key yields the text 'unknown', so callers can call
                        // ToString on the result.
                        obj = "unknown";
                    }
                    break;
            }
            return obj;
        }

        /// <summary>
        /// 检测Key是否在Item里存在
        /// </summary>
        /// <param name="BookDic"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        private object GetBookinfoElement(Dictionary<string, object> BookDic, string Key)
        {
            // book-info must be present and be a dictionary; a missing inner key gives null.
            object bookinfolist = BookDic["book-info"];
            object element = null;
            Dictionary<string, object> arrayDic = (Dictionary<string, object>)bookinfolist;
            if (arrayDic.ContainsKey(Key))
            {
                element = arrayDic[Key];
            }
            return element;
        }

        #endregion

        #region Copy

        /// <summary>
        /// name:拷贝书籍到设备上
        /// </summary>
        /// <param name="Dir"></param>
        /// <param name="Path"></param>
        private void CopyBookToDevices(DirectoryInfo Dir, string Path)
        {

            // Files in this folder are copied first; then each subfolder is created on the device
            // and copied recursively, with paths joined by forward slashes.
            FileInfo[] FileLists = Dir.GetFiles();
            DirectoryInfo[] ForderLists = Dir.GetDirectories();
            FileList = new List<string>();
            ForderList = new List<string>();
            foreach (FileInfo fi in FileLists)
            {
                // CurrFilesCount counts every file attempted, whether or not its copy succeeds.
                CurrFilesCount++;
                this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("BMTIP011", fi.Name));
                try
                {
                    _pod.FileSystem.CopyFileToDevice(fi.FullName, Path + "/" + fi.Name);
                }
                catch (Exception e)
                {
                    // A failed file copy takes the uncopied remainder off transTotalSize and
                    // reports the error without stopping; the next file is still tried.
                    transTotalSize = transTotalSize - (currentFileSize - currentFileCopidSize);
                    this.ProgressErrorEvt(e.Message, false);
                }

            }

            foreach (DirectoryInfo info in ForderLists)
            {
                string desPath = Path + "/" + info.Name;
                _pod.FileSystem.CreateDirectory(desPath);
                this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("BMTIP004") + info.Name);
                CopyBookToDevices(info, desPath);
            }
        }




        /// <summary>
        /// 统计所有文件
        /// </summary>
        /// <param name="Dir"></param>
        /// <param name="Path"></param>
        private void GetBooksFileTotal(DirectoryInfo Dir, string Path)
        {
            // Walks the same tree as CopyBookToDevices and counts every file into FilesTotal; the
            // device path is only passed down the recursion.
            FileInfo[] FileLists = Dir.GetFiles();
            DirectoryInfo[] ForderLists = Dir.GetDirectories();
            foreach (FileInfo fi in FileLists)
            {
                FilesTotal++;
            }
            foreach (DirectoryInfo info in ForderLists)
            {
                string desPath = Path + "/" + info.Name;
                GetBooksFileTotal(info, desPath);
            }
        }
        #endregion
    }
}
