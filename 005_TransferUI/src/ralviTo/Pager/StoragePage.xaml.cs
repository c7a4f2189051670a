/*
 * Browses a folder on a connected device and keeps two views of it in step with the device: a tile
 * ListView of StackPanels and a details DataGrid bound to a List<FileInfoModel>. On load the page
 * resolves its device record from the key passed to the constructor, makes sure the storage folder
 * exists under the drive root, and lists it. Every listing runs on a background thread: it queries
 * the device, updates the status line, and then passes the results to the UI thread through
 * Dispatcher.Invoke, with overlays shown before the read and hidden after it. ShowViewCase decides
 * which view each command reads from and writes to, and UpLevelPath holds the current directory
 * for navigation, creating folders, importing and refreshing. Import, export and delete are handed
 * to modal progress dialogs, and their callbacks update the view in place without a full reload.
 */
using ralviTo.Classes;
using ralviTo.Classes.FileSystemModel;
using ralviTo.Classes.KeyAndMouseHook;
using ralviTo.Classes.ProcedureCtrl;
using ralviTo.Classes.ProgressMessage;
using ralviTo.Classes.ResManager;
using ralviTo.Dialog;
using IPhoneConnector;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.IPodDevice.FileSystems;
using SymeVex.TreeModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using ToolsHelper.SysLog;
using CalrivioPodHelper;
using DragDropLib;
using Microsoft.Windows.Controls;

namespace ralviTo.Pager
{
    /// <summary>
    /// StoragePage.xaml 的交互逻辑
    /// </summary>
    public partial class StoragePage : Page
    {
        #region field

        /// <summary>
        /// Guards Page_Loaded so the device lookup and the first listing run only once, because WPF
        /// can raise Loaded again when the page re-enters the visual tree.
        /// </summary>
        private bool _loadMark = false;
        /// <summary>
        /// Device record resolved from _infinity. It supplies the file system, the temp folder for
        /// image previews, the timezone offset for timestamps, and the object handed to the delete
        /// procedure.
        /// </summary>
        protected CIPod Pod = null;
        /// <summary>
        /// Key given to the constructor. Its ToString() is used for the device lookup and is passed
        /// to the importer and exporter. While it is null, Page_Loaded loads nothing.
        /// </summary>
        protected object _infinity = null;

        #region iphone
        /// <summary>
        /// Passed unchanged to the importer, exporter and delete procedure. Nothing in this class
        /// assigns it, so those calls always receive false.
        /// </summary>
        private bool CurrIsJailbreaked = false;
        /// <summary>
        /// Despite its name, holds the directory currently displayed, not its parent. Both listing
        /// entry points set it, and create-folder, import, refresh and the Back button all work
        /// from it.
        /// </summary>
        private string UpLevelPath = "";//当前目录

        protected ResourceHelper reshelper = null;
        /// <summary>
        /// Folder name read from resources. It is joined to the drive letter at load time, compared
        /// case-insensitively to pick the special folder icon in tile view, and compared against
        /// lowercased names before a delete to ask for an extra confirmation.
        /// </summary>
        string storageName = "";
        /// <summary>
        /// Device provider used by the background readers to enumerate directories. GetIPhone
        /// derives it from _fileSystem.
        /// </summary>
        IPhone _iPhone=null;
        /// <summary>
        /// Device file system used directly for existence checks, folder creation, renames and
        /// copying images to the PC.
        /// </summary>
        DeviceFileSystem _fileSystem=null;

        CallanorHook hook = new CallanorHook();

        Dictionary<StackPanel, TextBox> TbDictionary = new Dictionary<StackPanel, TextBox>();        
        private TextBlock block;
        private TextBox txtrename;

        /// <summary>
        /// Owner for every dialog the page opens. AsWindow takes it from Tag, so it stays null when
        /// the host puts no Window there.
        /// </summary>
        private Window ParentWindow;

        /// <summary>
        /// The most recent background reader. The listing methods check whether it is Running to
        /// decide between reading inline and starting a new thread.
        /// </summary>
        private Thread ReadFileSystemThread;//单独新建线程访问文件系统，以防UI失去响应
        /// <summary>
        /// Shared between the tile-name click handler and the delayed thread it starts. A second
        /// click of a double click clears it, so the pending rename dialog does not open.
        /// </summary>
        bool FirstClick = false;//记录第一次点击

        /// <summary>
        /// 0 means tiles (FsListBox) and 1 means details (DgFileSystem). Export, delete, rename,
        /// select-all, context menus and drag feedback all branch on it.
        /// </summary>
        int ShowViewCase = 0;//显示视图方式,0 图标。1 详细信息
        /// <summary>
        /// Kept in a field so the completion handler, which may run later, can close the delete
        /// dialog.
        /// </summary>
        MessageFrm delFilesDiag = null;//删除文件
        /// <summary>
        /// Holds the tile created by the last successful New Folder in tile view.
        /// </summary>
        StackPanel CreateObject = null;//创建文件

        /// <summary>
        /// Non-null only while a drop-started import dialog is open. OnDrop ignores further drops
        /// until ShowDialog returns and the field is reset.
        /// </summary>
        ProgressFrm ProFrm = null;
        /// <summary>
        /// DataGrid counterpart of FirstClick, used by the delayed rename after a slow click on a
        /// row name.
        /// </summary>
        bool RowFristClick = false;
        #endregion
        #endregion

        /// <summary>
        /// Without a key, Page_Loaded skips the device lookup, so the page stays empty.
        /// </summary>
        public StoragePage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// The key is stored before InitializeComponent. Page_Loaded resolves it later, once Tag
        /// has had a chance to be set.
        /// </summary>
        public StoragePage(object Infinity)
        {
            _infinity = Infinity;
            InitializeComponent();
        }

        /// <summary>
        /// Unwraps the provider behind _fileSystem, so _fileSystem must be set first. The explicit
        /// cast means a provider of another type throws instead of yielding null.
        /// </summary>
        private void GetIPhone()
        {
            object getProvider = _fileSystem.GetProvider();
            if (getProvider != null)
            {
                _iPhone = (IPhone)getProvider;
            }
            else
            {
                _iPhone = null;
            }
        }

        /// <summary>
        /// Order matters here. AsWindow runs first so dialogs have an owner. storageName is read
        /// before it is combined with the drive letter. _fileSystem is assigned before GetIPhone
        /// reads it. The folder is created before it is listed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AsWindow();

            if (_infinity != null && !_loadMark)
            {
                Pod = CIPodManager.getInstence().GetCIPodByKey(_infinity.ToString());
                _loadMark = true;
                ResourceHelper helper = ResourceHelper.getInstence();
                if (helper != null)
                {
                   // If the resource helper is missing, storageName stays empty and the listing
                   // starts at the drive root itself.
                   storageName = helper.GetKeyValues("FileSytem_Storage");
                }

                this._fileSystem = Pod.FileSystem;
                GetIPhone();
                // Path.Combine inserts a backslash unless DriveLetter already ends in a separator.
                // BtnUpLevel_Click later converts backslashes to forward slashes.
                string StoragePath = System.IO.Path.Combine(Pod.FileSystem.DriveLetter, storageName);
                
                //检测Storage目录是否存在
                CheckStorageDirectory(StoragePath);
                GetFileSystemListBox(StoragePath);
            }
        }

        /// <summary>
        ///Storage目录检测,若不存在则创建该目录
        /// </summary>
        /// <param name="StoragePath"></param>
        private void CheckStorageDirectory(string StoragePath)
        {
            // Empty paths are skipped. Any failure while checking or creating the folder is caught
            // and ignored, so loading goes on to list the path either way.
            try
            {
                if (!string.IsNullOrEmpty(StoragePath))
                {
                    if (!_fileSystem.DirectoryExists(StoragePath))
                    {
                        _fileSystem.CreateDirectory(StoragePath);
                    }
                }
            }
            catch(Exception ex)
            {
 
            }
        }

        /// <summary>
        /// The host must place its Window in Tag before Loaded fires. The drag handlers also cast
        /// Tag to Window directly.
        /// </summary>
        private void AsWindow()
        {
            if (this.Tag != null && this.Tag is Window)
            {
                this.ParentWindow = this.Tag as Window;
            }
        }

        /// <summary>
        /// Records the path and updates the address bar, which marshals itself, then lists the
        /// tiles. When ReadFileSystemThread reports Running, as it does when Refrush or a folder
        /// double-click calls this from that thread, the read runs inline on the calling thread.
        /// Otherwise a new reader thread is started.
        /// </summary>
        private void GetFileSystemListBox(string CurrPath)
        {
            if (!string.IsNullOrEmpty(CurrPath))
            {
                UpLevelPath = CurrPath;
                ShowFileDirectory(CurrPath, true);

                if (ReadFileSystemThread != null && ReadFileSystemThread.ThreadState == System.Threading.ThreadState.Running)
                {
                    //直接获取文件
                    GetIosFileSystem(this._iPhone, CurrPath);
                }
                else
                {
                    // Overlays are set directly here, so this branch expects the UI thread.
                    // GetIosFileSystem hides them again when it finishes.
                    this.ShieldedBorder.Visibility = Visibility.Visible;
                    this.BorderLoading.Visibility = System.Windows.Visibility.Visible;
                    //建立一个线程读取文件系统，以防UI失去响应
                    this.ReadFileSystemThread = new Thread(() =>
                    {
                        GetIosFileSystem(this._iPhone, CurrPath);
                    });

                    this.ReadFileSystemThread.Start();
                }
            }
        }

        /// <summary>
        /// 获取DataGrid
        /// </summary>
        /// <param name="FilePath"></param>
        private void GetFileSystemDataGrid(string FilePath)
        {
            // Same pattern as GetFileSystemListBox, but fills the details grid through
            // GetIosFileSystemList.
            if (!string.IsNullOrEmpty(FilePath))
            {
               
                UpLevelPath = FilePath;
                if (!string.IsNullOrEmpty(FilePath))
                {
                    ShowFileDirectory(FilePath, true);
                    
                    // True when called from the reader thread itself, for example from Refrush or
                    // a row double-click, so no second thread is spawned.
                    if (ReadFileSystemThread != null && ReadFileSystemThread.ThreadState == System.Threading.ThreadState.Running)
                    {
                        //直接获取文件
                        this.GetIosFileSystemList(this._iPhone, FilePath);
                    }
                    else
                    {
                        this.BorderLoading.Visibility = System.Windows.Visibility.Visible;
                        this.ShieldedBorder.Visibility = Visibility.Visible;
                        //建立一个线程读取文件系统，以防UI失去响应
                        this.ReadFileSystemThread = new Thread(() =>
                        {
                            GetIosFileSystemList(this._iPhone, FilePath);
                        });

                        this.ReadFileSystemThread.Start();
                    }
                }
            }  
        }

        /// <summary>
        /// 获取文件系统
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="path"></param>
        private void GetIosFileSystem(IPhone iphone, string path)
        {
            // Runs on the reader thread. The status line is updated before the empty check, so an
            // empty or unreadable folder still shows "0 files, 0 folders". Only the UI work is
            // marshalled, and Dispatcher.Invoke blocks this thread until the tiles are built.
            List<IPhoneFileInfo> FileList = null;
            try
            {
                FileList = iphone.GetItemsInDirectory(path, DirectoryItems.Default);
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            //统计当前目录文件夹个数、文件个数及总大小
            StatisticsFiles(FileList);

            if (FileList != null && FileList.Count > 0)
            {
                // Sorting by descending on a bool puts folders first, and LINQ ordering is stable,
                // so each group keeps the device's order. Example: [a.txt, B/, c/] becomes [B/,
                // c/, a.txt].
                FileList = FileList.OrderByDescending(p => p.Type == FileType.Folder).ToList();//文件夹排在前面

                this.Dispatcher.Invoke((Action)(() =>
                {
                    //清空关联文件列表
                    this.FsListBox.Items.Clear();
                    StackPanel CreateStack = null;
                    foreach (IPhoneFileInfo file in FileList)
                    {
                        CreateStack = null;
                        // Both sides are lowercased, so the storage folder gets its special icon
                        // whatever its case on the device.
                        if (file.Name.ToLower() == this.storageName.ToLower())
                        {
                            // IsNewFolder is false, so CreateContentView does not add the tile
                            // itself; the Add call below does. The IPhoneFileInfo in DataContext
                            // is what export and delete later read.
                            CreateStack = CreateContentView(file.Name, file.Type, file.Path, false, true);
                            CreateStack.DataContext = file;
                        }
                        else
                        {
                            CreateStack = CreateContentView(file.Name, file.Type, file.Path, false, false);
                            CreateStack.DataContext = file;
                        }
                        //增加到视图中
                        this.FsListBox.Items.Add(CreateStack);
                    }
                    this.BorderLoading.Visibility = System.Windows.Visibility.Hidden;
                    this.ShieldedBorder.Visibility = Visibility.Hidden;

                }));
            }
            else
            {
                // A null or empty result clears the old tiles, so the previous folder's contents
                // do not stay on screen.
                this.Dispatcher.Invoke((Action)(() =>
                {
                    this.BorderLoading.Visibility = System.Windows.Visibility.Hidden;
                    this.ShieldedBorder.Visibility = Visibility.Hidden;

                    this.FsListBox.Items.Clear();
                }));
            }
        }

        /// <summary>
        /// 统计文件夹、文件数
        /// </summary>
        /// <param name="FileList"></param>
        private void StatisticsFiles(List<IPhoneFileInfo> FileList)
        {
            // Anything that is not a folder counts as a file, and only file sizes are summed.
            // Example: two folders plus files of 100, 200 and 300 bytes give "3 files, 2 folders,
            // files size: " followed by GetFileSizeString(600, 2). Counting runs on the caller's
            // thread and only the TextBlock is built on the UI thread, replacing the previous
            // status each time.
            int FolderCount = 0;
            int FileCount = 0;
            long FileSize = 0;
            if (FileList != null && FileList.Count > 0)
            {
                FolderCount = FileList.FindAll(f => f.Type == FileType.Folder).Count;
                FileCount = FileList.FindAll(f => f.Type != FileType.Folder).Count;
                FileSize = FileList.FindAll(f => f.Type != FileType.Folder).Sum(f => f.Size);
            }
            this.Dispatcher.Invoke((Action)(() =>
            {
                TextBlock txtTip = new TextBlock();
                txtTip.Margin = new Thickness(15, 0, 15, 0);
                txtTip.VerticalAlignment = VerticalAlignment.Center;
                txtTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                txtTip.Text = FileCount + " files, " + FolderCount + " folders, files size: " + ToolsHelper.Tool.CommonTools.GetFileSizeString(FileSize, 2);
                this.TipsText.Child = txtTip;
            }));
        }

        /// <summary>
        /// 删除文件、创建文件时获取文件系统
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="path"></param>
        private void GetIosFileSystemList(IPhone iphone, string path)
        {
            // Details-view counterpart of GetIosFileSystem, also run on the reader thread. Any
            // exception, including one from the device query, is written to the log.
            try
            {
                List<IPhoneFileInfo> FileList = iphone.GetItemsInDirectory(path, DirectoryItems.Default);
                //统计当前目录文件夹个数、文件个数及总大小
                StatisticsFiles(FileList);

                if (FileList != null && FileList.Count > 0)
                {
                    FileList = FileList.OrderByDescending(p => p.Type == FileType.Folder).ToList();//文件夹排在前面
                    // The model list is filled inside the Invoke because CreateFileModel creates
                    // ImageSource icons, which belong to the UI thread.
                    List<FileInfoModel> FileModelList = new List<FileInfoModel>();
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        if (FileList != null && FileList.Count > 0)
                        {
                            FileInfoModel FileModel; 
                            foreach (IPhoneFileInfo file in FileList)
                            {
                                FileModel = CreateFileModel(file);
                                FileModelList.Add(FileModel);
                            }
                        }
                        //增加到视图中
                        this.DgFileSystem.ItemsSource = null;
                        // A plain List is bound, which does not notify the grid of changes.
                        // CreateFileToPanel, rename and delete therefore edit this same list and
                        // call Items.Refresh.
                        this.DgFileSystem.ItemsSource = FileModelList;
                        this.BorderLoading.Visibility = System.Windows.Visibility.Hidden;
                        this.ShieldedBorder.Visibility = Visibility.Hidden;

                    }));
                }
                else
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        this.BorderLoading.Visibility = System.Windows.Visibility.Hidden;
                        this.ShieldedBorder.Visibility = Visibility.Hidden;

                        // An empty folder leaves ItemsSource null. CreateFileToPanel binds a new
                        // list when none is bound.
                        this.DgFileSystem.ItemsSource = null;
                    }));
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                this.Dispatcher.Invoke((Action)(() =>
                {
                    this.BorderLoading.Visibility = System.Windows.Visibility.Hidden;
                    this.ShieldedBorder.Visibility = Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// 生成FileInfoModel
        /// </summary>
        /// <param name="FileItem"></param>
        /// <returns></returns>
        private FileInfoModel CreateFileModel(IPhoneFileInfo FileItem)
        {
            // Turns a device entry into the row model. Size stays unset for folders, so their Size
            // cell is blank. Type holds the enum name, which later checks compare against
            // FileType.Folder.ToString().
            FileInfoModel FileModel = new FileInfoModel();
            FileModel.Name = FileItem.Name;
            if (FileItem.Type != FileType.Folder)
            {
                FileModel.Size = ToolsHelper.Tool.CommonTools.GetFileSizeString(FileItem.Size, 2);
            }
            FileModel.Type = FileItem.Type.ToString();
            string strLastEdited=FileItem.LastEdited.ToString();
            string strBirthTime=FileItem.BirthTime.ToString();
            // The timestamp is kept as at most its first 10 digits and converted as seconds since
            // 1970 with the device's UTC offset. Example: 1600000000123 is cut to 1600000000. An
            // empty or "0" value shows the PC's current time instead.
            if (!string.IsNullOrEmpty(strLastEdited) && strLastEdited != "0")
            {
                strLastEdited = strLastEdited.Length > 10 ? strLastEdited.Substring(0, 10) : strLastEdited;
                DateTime edited = CalrivioPodLib.Parsers.Helpers.GetDateTimeFromTimeStamp1970(long.Parse(strLastEdited), Pod.DeviceInfo.TimeZoneOffsetFromUTC);
                FileModel.LastEdited = edited.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                FileModel.LastEdited = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            if (!string.IsNullOrEmpty(strBirthTime) && strBirthTime != "0")
            {
                strBirthTime = strBirthTime.Length > 10 ? strBirthTime.Substring(0, 10) : strBirthTime;
                DateTime edited = CalrivioPodLib.Parsers.Helpers.GetDateTimeFromTimeStamp1970(long.Parse(strBirthTime), Pod.DeviceInfo.TimeZoneOffsetFromUTC);
                FileModel.BirthTime = edited.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                FileModel.BirthTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            FileModel.Path = FileItem.Path;
            FileModel.IsEdit = false;
            // Folders use the generic icon lookup without the storage flag. Files try the small
            // per-name icon first and fall back to the generic lookup.
            if (FileItem.Type == FileType.Folder)
            {
                FileModel.IconPath = ralviTo.Classes.FileOperating.GetIconImage(FileItem.Type, FileItem.Name, false);
            }
            else
            {
                 ImageSource ImageSour = ralviTo.Classes.FileOperating.GetSmallIconImage(FileItem.Name);
                 if (ImageSour != null)
                 {
                     FileModel.IconPath = ImageSour;
                 }
                 else
                 {
                     FileModel.IconPath = ralviTo.Classes.FileOperating.GetIconImage(FileItem.Type, FileItem.Name, false);
                 }
            }
            return FileModel;
        }

        /// <summary>
        /// 创建视图值
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="filetype"></param>
        private StackPanel CreateContentView(string filename, FileType filetype,string path,bool IsNewFolder,bool Isstorage)
        {
            //文件名
            string truefilename = filename;

            ////StackPanel主面板
            StackPanel sp = new StackPanel();
            sp.ToolTip = filename;
            sp.Tag = filetype;
            sp.Width = 70;
            sp.Height = 63;     
            
            // This handler only acts on ClickCount 2, so single clicks fall through to selection
            // and the name TextBlock's rename logic.
            sp.MouseLeftButtonDown += new MouseButtonEventHandler(FileSystemItem_MouseLeftButtonDown);

            ////创建图标
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Height = 32;
            img.Width = 32;
            img.Margin = new Thickness(0,7, 0, 0);
            // Nearest-neighbour scaling keeps the 32-pixel icons sharp instead of blurred when
            // resized.
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.NearestNeighbor);
            img.SnapsToDevicePixels = true;
            if (filetype == FileType.Folder)
            {
                img.Source = ralviTo.Classes.FileOperating.GetIconImage(filetype, filename, Isstorage);
            }
            else
            {
                // A file with no icon is left without a Source, so its tile shows only the name.
                ImageSource ImageSour = ralviTo.Classes.FileOperating.GetIconImage(filename);
                if (ImageSour != null)
                {
                    img.Source = ImageSour;
                }
            }
            sp.Children.Add(img);

            //文件名
            TextBlock tb = CreateTextBlock(truefilename, false);
            // The device path stored here is the key every later operation uses. RenameFile
            // rewrites it after a rename.
            tb.Tag = path;
            tb.Margin = new Thickness(0, 0, 0, 4);
            sp.Children.Add(tb);
           
            if (IsNewFolder)
            {
                this.FsListBox.Items.Add(sp);
            }
            
            return sp;
        }

        /// <summary>
        /// 创建Text
        /// </summary>
        /// <param name="showfilename"></param>
        /// <param name="IsSelect"></param>
        /// <returns></returns>
        private TextBlock CreateTextBlock(string showfilename, bool IsSelect)
        {
            // The width of 66 fits inside the 70-wide tile. MaxHeight 30 with CharacterEllipsis
            // trims long names, and the full name stays in the tile's ToolTip.
            TextBlock txt = new TextBlock();
            txt.Text = string.Format("{0}", showfilename);
            txt.TextAlignment = TextAlignment.Center;
            txt.MaxHeight = 30;
            txt.Width = 66;
            txt.TextTrimming = TextTrimming.CharacterEllipsis;
            // Every name gets the slow-click rename handler, which only acts when the clicked name
            // belongs to the selected tile.
            txt.MouseLeftButtonDown += new MouseButtonEventHandler(textBlock_MouseLeftButtonDown);
            return txt;
        }

        /// <summary>
        /// 双击事件-打开文件夹或图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileSystemItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens an item on double click. It reads the tile's first TextBlock for the path and
            // name and the panel Tag for the type. Folders start a new reader thread that calls
            // GetFileSystemListBox; that thread is already stored and Running, so the listing runs
            // inline on it. Other items go to ClickFiles. The wait cursor covers only the
            // synchronous part, such as copying an image, because a folder load returns as soon as
            // the thread starts.
            try
            {
                if (e.ClickCount == 2 && sender is StackPanel)
                {
                    StackPanel sp = sender as StackPanel;
                    sp.Cursor = System.Windows.Input.Cursors.Wait;
                    foreach (var item in sp.Children)
                    {
                        if (item is TextBlock)
                        {
                            TextBlock TxtFileName = item as TextBlock;
                            FileType filetype = (FileType)sp.Tag;
                            string filepath = TxtFileName.Tag.ToString();
                            if (!string.IsNullOrEmpty(filepath) && filetype == FileType.Folder)
                            {
                                this.ShieldedBorder.Visibility = Visibility.Visible;
                                this.BorderLoading.Visibility = System.Windows.Visibility.Visible;
                                // Both branches create and store a new reader before Start. That
                                // order is what lets GetFileSystemListBox see the thread as
                                // Running.
                                if (ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == System.Threading.ThreadState.Stopped)
                                {
                                    ReadFileSystemThread = new Thread(() =>
                                    {
                                        //直接获取文件
                                        GetFileSystemListBox(filepath);
                                    });

                                    ReadFileSystemThread.Start();
                                }
                                else if (ReadFileSystemThread.ThreadState != System.Threading.ThreadState.Running)
                                {
                                    //建立一个线程读取文件系统，以防UI失去响应
                                    this.ReadFileSystemThread = new Thread(() =>
                                    {
                                        GetFileSystemListBox(filepath);
                                    });

                                    this.ReadFileSystemThread.Start();
                                }
                            }
                            else
                            {
                                string checkpath = filepath.ToLower();
                                ClickFiles(checkpath, filepath, TxtFileName.Text);
                            }
                            // Only the first TextBlock, the name, is used, even though the loop
                            // walks all children.
                            break;
                        }
                    }
                    sp.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 点击打开文件(图片)
        /// </summary>
        /// <param name="checkpath"></param>
        /// <param name="filepath"></param>
        /// <param name="filename"></param>
        private void ClickFiles(string checkpath, string filepath, string filename)
        {
            // Matching is on the lowercased path, so "/d/Photo.JPG" matches ".jpg". Other
            // extensions do nothing. The image is copied into Pod.TempFilesPath under its display
            // name and opened only if the copy produced a local file.
            if ((checkpath.EndsWith(".gif")) || (checkpath.EndsWith(".png")) || (checkpath.EndsWith(".jpg")) || (checkpath.EndsWith(".bmp")) || (checkpath.EndsWith(".ico")))
            {
                string imagepath = System.IO.Path.Combine(Pod.TempFilesPath, filename);
                this._fileSystem.CopyFileFromDevice(filepath, imagepath);
                if (File.Exists(imagepath))
                {
                    StatisticsTool.OpenImageViewer(imagepath);//调用图形查看器(进行数据统计)
                }
            }
        }

        #region KeyDown事件

        /// <summary>
        /// 快捷键Ctrl+A全选，F2重命名，Delete删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the preview phase on the page, so the keys work whichever child has
            // focus. F2 and Delete act on the active view. Ctrl+A needs Control alone, so
            // Ctrl+Shift+A does nothing.
            object selectitem = this.FsListBox.SelectedItem;
            StackPanel selectpanel = selectitem as StackPanel;
            if (selectpanel != null)
            {
                UIElementCollection uiCollection = selectpanel.Children;
            }
            if (e.Key == Key.F2)
            {
                //重命名
                RenameSelectItem();

            }
            else if (e.Key == Key.Delete)
            {
                //删除文件
                DeleteItems();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                if (this.ShowViewCase == 0)
                {
                    //全选
                    this.FsListBox.SelectAll();
                }
                else
                {
                    this.DgFileSystem.SelectAll();
                }
            }
        }

        #endregion

        #region 文件重命名
        /// <summary>
        /// 重命名一项
        /// </summary>
        private void RenameSelectItem()
        {
            // Finds the current name and the object to update in the active view, asks for a new
            // name, and dispatches to the matching RenameFile overload. In tile view the loop
            // keeps the last TextBlock of the selected panel. In details view the row container is
            // also fetched, because that overload needs it.
            string SelectItemValue = "";
            TextBlock TxtBlock = null;
            FileInfoModel FileInfo = null;
            Microsoft.Windows.Controls.DataGridRow GridRow = null;
            if (this.ShowViewCase == 0)
            {
                object selectitem = this.FsListBox.SelectedItem;
                if (selectitem != null)
                {
                    if (selectitem is StackPanel)
                    {
                        StackPanel selectpanel = selectitem as StackPanel;
                        foreach (object item in selectpanel.Children)
                        {
                            if (item is TextBlock)
                            {
                                TxtBlock = item as TextBlock;
                                if (TxtBlock != null)
                                {
                                    SelectItemValue = TxtBlock.Text;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                object selectitem = this.DgFileSystem.SelectedItem;
                if (selectitem != null)
                {
                    if (selectitem is FileInfoModel)
                    {
                        FileInfo = selectitem as FileInfoModel;
                        SelectItemValue = FileInfo.Name;
                        // ContainerFromItem returns null for a row that has no generated
                        // container. RenameFile(FileInfoModel, …) then does nothing.
                        GridRow = this.DgFileSystem.ItemContainerGenerator.ContainerFromItem(FileInfo) as Microsoft.Windows.Controls.DataGridRow;  
                    }
                }   
            }

            if (!string.IsNullOrEmpty(SelectItemValue))
            {
                TextAddFrm textAdd = new TextAddFrm("Rename", SelectItemValue);
                StatisticsTool.SetWindowOwner(textAdd, this.ParentWindow);
                textAdd.ShowDialog();
                string FolderName = textAdd.AddValue;
                // A cancelled or empty dialog leaves AddValue empty, so no rename is sent to the
                // device.
                if (!string.IsNullOrEmpty(FolderName))
                {
                    if (this.ShowViewCase == 0)
                    {
                        RenameFile(FolderName, TxtBlock);
                    }
                    else
                    {
                        RenameFile(FileInfo, GridRow, FolderName);
                    }
                }
            }
        }

        /// <summary>
        /// 重命名文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Slow-click rename in tile view. It only acts when the clicked name has the same text
            // as the selected tile's name. A single click raises FirstClick and starts a thread
            // that waits 500 ms. If no second click has cleared the flag by then, the rename
            // dialog opens on the UI thread. A double click clears the flag, so only the open
            // action in FileSystemItem_MouseLeftButtonDown takes effect.
            object selectitem = this.FsListBox.SelectedItem;
            if (selectitem != null)
            {
                if (selectitem is StackPanel)
                {
                    StackPanel selectpanel = selectitem as StackPanel;
                    if (selectpanel != null && selectpanel.Children != null && selectpanel.Children.Count > 0)
                    {
                        foreach (object item in selectpanel.Children)
                        {
                            if (item is TextBlock)
                            {
                                TextBlock textblock = sender as TextBlock;
                                TextBlock itemtext = item as TextBlock;
                                if (e.ClickCount == 1 && textblock.Text == itemtext.Text)
                                {
                                    FirstClick = true;
                                    ThreadStart threadstart = new ThreadStart(delegate()
                                    {
                                        Thread.Sleep(500);
                                        if (FirstClick)
                                        {
                                            this.Dispatcher.Invoke((Action)(() =>
                                            {
                                                TextAddFrm textAdd = new TextAddFrm("Rename", textblock.Text);
                                                StatisticsTool.SetWindowOwner(textAdd, this.ParentWindow);
                                                textAdd.ShowDialog();
                                                string FolderName = textAdd.AddValue;
                                                // An empty AddValue from a cancelled dialog is
                                                // rejected by RenameFile's first check.
                                                RenameFile(FolderName, textblock);
                                            }));
                                        }
                                    });
                                    Thread td = new Thread(threadstart);
                                    td.Start();
                                }
                                else if (e.ClickCount == 2)
                                {
                                    FirstClick = false;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="FolderName"></param>
        /// <param name="textblock"></param>
        private void RenameFile(string FolderName, TextBlock textblock)
        {
            // Builds the target by replacing the last occurrence of the old name in the stored
            // path. Example: path "/S/docs/a.txt", name "a.txt", new "b.txt" gives index 8 and
            // "/S/docs/b.txt". If the name is not found, the path maps to itself. After the device
            // rename, the tile text, ToolTip and Tag are updated so later actions use the new
            // path.
            if (!string.IsNullOrEmpty(FolderName) && textblock != null)
            {
                string ItemPath = textblock.Tag != null ? textblock.Tag.ToString() : "";
                int NameIndex = ItemPath.LastIndexOf(textblock.Text);
                string DestPath = NameIndex != -1 ? ItemPath.Substring(0, NameIndex) + FolderName + ItemPath.Substring(NameIndex + textblock.Text.Length) : ItemPath;
                if (!string.IsNullOrEmpty(ItemPath)&&!string.IsNullOrEmpty(DestPath))
                {
                    this._fileSystem.Rename(ItemPath, DestPath);
                    textblock.Text = FolderName;
                    textblock.ToolTip = FolderName;
                    textblock.Tag = DestPath;
                    StackPanel ItemPanel = textblock.Parent as StackPanel;
                    if (ItemPanel != null)
                    {
                        ItemPanel.ToolTip = FolderName;
                        IPhoneFileInfo ItemInfo = ItemPanel.DataContext as IPhoneFileInfo;
                        if (ItemInfo != null)
                        {
                            ItemInfo.Name = FolderName;
                            ItemInfo.Path = DestPath;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 重命名文件2
        /// </summary>
        /// <param name="FileInfo"></param>
        /// <param name="GridRow"></param>
        /// <param name="FolderName"></param>
        private void RenameFile(FileInfoModel FileInfo, Microsoft.Windows.Controls.DataGridRow GridRow, string FolderName)
        {
            // Same path rewrite as the tile overload. Example: "/S/x/old" with name "old" renamed
            // to "new" gives "/S/x/new". The bound model is changed in place and Items.Refresh
            // makes the grid re-read it, because the bound List sends no notifications.
            if (FileInfo != null && GridRow != null)
            {
                string ItemPath = FileInfo.Path != null ? FileInfo.Path : "";
                int NameIndex = ItemPath.LastIndexOf(FileInfo.Name);
                string DestPath = NameIndex != -1 ? ItemPath.Substring(0, NameIndex) + FolderName + ItemPath.Substring(NameIndex + FileInfo.Name.Length) : ItemPath;
                if (!string.IsNullOrEmpty(ItemPath) && !string.IsNullOrEmpty(DestPath))
                {
                    this._fileSystem.Rename(ItemPath, DestPath);

                    FileInfoModel FileModel = GridRow.Item as FileInfoModel;
                    FileModel.Name = FolderName;
                    FileModel.Path = DestPath;
                    GridRow.UpdateLayout();
                    this.DgFileSystem.Items.Refresh();
                }
            }
        }

        #endregion

        #region 目录管理 
        /// <summary>
        /// 显示文件目录 
        /// </summary>
        /// <param name="CurrPath"></param>
        /// <param name="IsIos"></param>
        private void ShowFileDirectory(string CurrPath, bool IsIos)
        {
            // Marshals through the dispatcher, so the listing methods may call it from the reader
            // thread. Tag keeps the raw path next to the displayed text.
            StringBuilder RootDirectory = new StringBuilder();
            RootDirectory.Append(CurrPath);
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.TxtAddressName.Text = RootDirectory.ToString();
                this.TxtAddressName.Tag = CurrPath;
            }));
        }

        /// <summary>
        /// 获取上一级目录
        /// </summary>
        /// <param name="UpLevelPath"></param>
        /// <returns></returns>
        private string GetPrantPath(string UpLevelPath)
        {
            // Removes one trailing "/" and keeps everything up to and including the last remaining
            // "/". Example: "/S/docs/" becomes "/S/docs" and then "/S/", while "/S" becomes "/". A
            // path with no "/" comes back unchanged.
            string UpPath = "";
            UpPath = CheckLast(UpLevelPath, "/");
            int index = UpPath.LastIndexOf("/");
            if (index != -1)
            {
                UpPath = UpPath.Substring(0, index + 1);
            }
            return UpPath;
        }

        /// <summary>
        /// 返回上一级目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUpLevel_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to go up when the current path, with every "/" removed, equals
            // "general_storage" in any case, so "/General_Storage/" stays put. At "/" it reloads
            // the root. Backslashes from the initial Path.Combine are turned into forward slashes
            // before the reload.
            string RefrushPath = "";
            if (!string.IsNullOrEmpty(this.UpLevelPath) && this.UpLevelPath.ToLower().Replace("/", "")!="general_storage")
            {
                if (this.UpLevelPath != "/")
                {
                    RefrushPath = GetPrantPath(this.UpLevelPath);
                }
                else
                {
                    RefrushPath = this.UpLevelPath;
                }
                
                if (!string.IsNullOrEmpty(RefrushPath))
                {
                    RefrushPath = RefrushPath.Replace("\\","/");
                    this.ShieldedBorder.Visibility = System.Windows.Visibility.Visible;
                    this.BorderLoading.Visibility = System.Windows.Visibility.Visible;
                    // Either branch reaches Refrush, which starts a fresh reader for the parent
                    // path in the active view.
                    if (ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == System.Threading.ThreadState.Stopped)
                    {
                        Refrush(RefrushPath);
                    }
                    else if (ReadFileSystemThread.ThreadState != System.Threading.ThreadState.Running)
                    {
                        Refrush(RefrushPath);
                    }
                }
            }
        }

        /// <summary>
        /// 去掉末尾的分隔符
        /// </summary>
        /// <param name="path"></param>
        /// <param name="checkobject"></param>
        /// <returns></returns>
        private string CheckLast(string path, string checkobject)
        {
            // Removes only a single trailing separator. Example: "a/b//" becomes "a/b/", and a
            // path with no separator comes back unchanged.
            int index = path.LastIndexOf(checkobject);
            if (index != -1)
            {
                if (index == path.Length - 1)
                {
                    return path.Substring(0, index);
                }
                else
                {
                    return path;
                }
            }
            else
            {
                return path;
            }
        }

        #endregion

        #region 视图

        /// <summary>
        /// 视图方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click opens the View context menu under the button. Visibility is set back to
            // Visible because a right click hides it.
            this.MenuView.Visibility = System.Windows.Visibility.Visible;
            this.MenuView.PlacementTarget = this.BorderView;
            this.MenuView.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.MenuView.IsOpen = true;   
        }

        private void BorderView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hiding the menu on right click stops the Border's own context menu from popping up,
            // so the menu opens only from a left click.
            this.MenuView.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// 图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Tiles_Click(object sender, RoutedEventArgs e)
        {
            // Each switch reloads the current folder, because the view that was hidden was not
            // updated while the other one was in use. ShowViewCase is set first so commands issued
            // during the load target the new view.
            this.FsListBox.Visibility = System.Windows.Visibility.Visible;
            this.DgFileSystem.Visibility = System.Windows.Visibility.Hidden;
            ShowViewCase = 0;
            GetFileSystemListBox(this.UpLevelPath);
        }

        /// <summary>
        /// 详细信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Detils_Click(object sender, RoutedEventArgs e)
        {
            this.FsListBox.Visibility = System.Windows.Visibility.Hidden;
            this.DgFileSystem.Visibility = System.Windows.Visibility.Visible;
            ShowViewCase = 1;
            GetFileSystemDataGrid(this.UpLevelPath);
        }
        #endregion

        #region 导入到ios设备
        /// <summary>
        /// 显示菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Import_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same left-click menu pattern as BorderView, used for the Files/Folders choice.
            this.MenuImport.Visibility = System.Windows.Visibility.Visible;
            this.MenuImport.PlacementTarget = this.Import;
            this.MenuImport.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.MenuImport.IsOpen = true;
        }

        /// <summary>
        /// 菜单隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Import_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.MenuImport.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// 导入文件菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Files_Click(object sender, RoutedEventArgs e)
        {
            // Imports one or more local files into the current device folder. The modal progress
            // dialog runs a FileSystemImporter that is given this page along with the key and
            // target path. Nothing happens if the dialog is cancelled or no folder is loaded.
            try
            {
                OpenFileDialog FileDialog = new OpenFileDialog();
                FileDialog.Multiselect = true;
                if (FileDialog.ShowDialog().Value && !string.IsNullOrEmpty(UpLevelPath))
                {
                    AbstractProgress StatusObj = new FileSystemImporter(this._infinity.ToString(), FileDialog.FileNames.ToList(), UpLevelPath, this, this.ParentWindow, CurrIsJailbreaked);
                    ProgressFrm progress = new ProgressFrm(StatusObj, this);
                    StatisticsTool.SetWindowOwner(progress, this.ParentWindow);
                    progress.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 导入文件夹菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Folders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Windows Forms folder picker returns a single folder, which is wrapped in a
                // list so it takes the same importer path as a file selection.
                System.Windows.Forms.FolderBrowserDialog FolderDialog = new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult result = FolderDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(UpLevelPath))
                {
                    List<string> SelectFolders = new List<string>();
                    SelectFolders.Add(FolderDialog.SelectedPath);
                    AbstractProgress StatusObj = new FileSystemImporter(this._infinity.ToString(), SelectFolders, UpLevelPath, this, this.ParentWindow, CurrIsJailbreaked);
                    ProgressFrm progress = new ProgressFrm(StatusObj, this);
                    StatisticsTool.SetWindowOwner(progress, this.ParentWindow);
                    progress.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 创建文件到面板
        /// </summary>
        public void CreateFileToPanel(string FileName,FileType fileType,string FilePath,long FileSize)
        {
            // Public so the import code can add entries as they arrive. The Invoke lets it be
            // called from any thread. In tile view the tile is appended at the end, not in
            // folder-first order, and its DataContext is set so export and delete can use it. In
            // details view the model is appended to the bound list and the grid refreshed.
            this.Dispatcher.Invoke((Action)(() =>
           {
               IPhoneFileInfo FileInfo = new IPhoneFileInfo();
               FileInfo.Name = FileName;
               FileInfo.Path = FilePath;
               FileInfo.Size = FileSize;
               FileInfo.Type = fileType;
               if (this.ShowViewCase == 0)
               {
                   //创建文件视图
                   StackPanel Fspanel = CreateContentView(FileName, fileType, FilePath, true, false);
                   Fspanel.DataContext = FileInfo;
               }
               else
               {
                   FileInfoModel FileModel = CreateFileModel(FileInfo);
                   if (this.DgFileSystem.ItemsSource != null)
                   {
                       List<FileInfoModel> FileItems = this.DgFileSystem.ItemsSource as List<FileInfoModel>;
                       FileItems.Add(FileModel);
                   }
                   else
                   {
                       this.DgFileSystem.ItemsSource = new List<FileInfoModel> { FileModel };
                   }
                   this.DgFileSystem.Items.Refresh();
               }
           }));
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void RefrushDate(string RefrushPath,bool IsRead)
        {
            // Shows the overlays on the calling thread and then starts a reader through Refrush.
            // Both branches of the thread-state check end in the same call. With no folder loaded
            // there is nothing to reread.
            if (string.IsNullOrEmpty(RefrushPath))
            {
                return;
            }
            this.ShieldedBorder.Visibility = System.Windows.Visibility.Visible;
            this.BorderLoading.Visibility = System.Windows.Visibility.Visible;
            if (ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                Refrush(RefrushPath);
            }
            else if (ReadFileSystemThread.ThreadState != System.Threading.ThreadState.Running)
            {
                Refrush(RefrushPath);
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="RefrushPath"></param>
        private void Refrush(string RefrushPath)
        {
            // The new thread is stored before Start, so the listing method it calls finds it
            // Running and reads inline. ShowViewCase is read when the thread runs, not when
            // Refrush is called.
            ReadFileSystemThread = new Thread(() =>
            {
                if (ShowViewCase == 0) 
                {
                    GetFileSystemListBox(RefrushPath);
                }
                else
                {
                    GetFileSystemDataGrid(RefrushPath);
                }
            });
            ReadFileSystemThread.Start();
        }

        /// <summary>
        /// 导出文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderExport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExportFile();
        }

        /// <summary>
        /// Exports the selection of the active view. With nothing selected, or no device key, it
        /// shows the no-selection message. The picker's result is not checked; an empty
        /// SelectedPath is treated as cancel. The selected items become PropertyNodeItem entries
        /// for the modal exporter.
        /// </summary>
        private void ExportFile()
        {
            try
            {
                IList selectitem = null;
                if (this.ShowViewCase == 0)
                {
                    selectitem = this.FsListBox.SelectedItems;
                }
                else
                {
                    selectitem = this.DgFileSystem.SelectedItems;
                }
                string folderpath = "";
                if (this._infinity != null && selectitem != null && selectitem.Count > 0)
                {
                    System.Windows.Forms.FolderBrowserDialog openfolderdialog = new System.Windows.Forms.FolderBrowserDialog();
                    openfolderdialog.ShowDialog();
                    if (openfolderdialog.SelectedPath != string.Empty)
                    {
                        folderpath = openfolderdialog.SelectedPath;
                    }

                    if (!string.IsNullOrEmpty(folderpath))
                    {
                        List<PropertyNodeItem> filepath = GetSelectFileSystemInfo(selectitem);
                        AbstractProgress StatusObj = new FileSystemExporter(this._infinity.ToString(), folderpath, filepath, CurrIsJailbreaked);
                        ProgressFrm progress = new ProgressFrm(StatusObj);
                        StatisticsTool.SetWindowOwner(progress, this.ParentWindow);
                        progress.ShowDialog();
                    }
                }
                else
                {
                    StatisticsTool.NoSelectMessage(this.ParentWindow);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 获取选中文件系统信息
        /// </summary>
        /// <param name="SelectList"></param>
        /// <returns></returns>
        private List<PropertyNodeItem> GetSelectFileSystemInfo(IList SelectList)
        {
            // The typed foreach casts each selected item: StackPanels with an IPhoneFileInfo
            // DataContext in tile view, FileInfoModel rows in details view. Details rows are
            // recognised as folders by comparing the stored enum name, and IsFolder keeps its
            // default for everything else.
            List<PropertyNodeItem> FileSystemList = new List<PropertyNodeItem>();
            if (this.ShowViewCase == 0)
            {
                foreach (StackPanel item in SelectList)
                {   
                    IPhoneFileInfo FileInfo = item.DataContext as IPhoneFileInfo;
                    PropertyNodeItem FileSystemInfo = new PropertyNodeItem();
                    FileSystemInfo.Path = FileInfo.Path;
                    FileSystemInfo.Name = FileInfo.Name;
                    if (FileInfo.Type == FileType.Folder)
                    {
                        FileSystemInfo.IsFolder = true;
                    }
                    FileSystemList.Add(FileSystemInfo);
                }
            }
            else
            {
                foreach (FileInfoModel item in SelectList)
                {
                    PropertyNodeItem FileSystemInfo = new PropertyNodeItem();  
                    FileSystemInfo.Path = item.Path;
                    FileSystemInfo.Name = item.Name;
                    if (item.Type == FileType.Folder.ToString())
                    {
                        FileSystemInfo.IsFolder = true;
                    }
                    FileSystemList.Add(FileSystemInfo);
                }
            }   
            return FileSystemList;
        }
        #endregion

        #region 删除

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeleteItems();
        }

        /// <summary>
        /// Asks for confirmation once for the whole selection, then builds and runs the delete. The
        /// live SelectedItems collection is passed on, so it is read before any item leaves the
        /// view.
        /// </summary>
        private void DeleteItems()
        {
            try
            {
                IList DeleteItems = null;
                if (this.ShowViewCase == 0)
                {
                    DeleteItems = this.FsListBox.SelectedItems;
                }
                else
                {
                    DeleteItems = this.DgFileSystem.SelectedItems;
                }
                if (DeleteItems != null && DeleteItems.Count > 0)
                {
                    ResourceHelper reshelper = ResourceHelper.getInstence();
                    string DeleteMessage = reshelper.GetMessage("ITIP010");
                    string DeleteTitle = reshelper.GetMessage("ITIP004");
                    ConfirmFrm confirmFrm = new ConfirmFrm(DeleteMessage, DeleteTitle, ConfirmButton.OKCancel, ConfirmIcon.Information);
                    StatisticsTool.SetWindowOwner(confirmFrm, this.ParentWindow);
                    confirmFrm.ShowDialog();
                    if (confirmFrm.FirmResult)
                    {
                        DeleteFileData(DeleteItems, reshelper);
                    }
                }
                else
                {
                    StatisticsTool.NoSelectMessage(this.ParentWindow);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 删除文件数据
        /// </summary>
        /// <param name="FileSystemList"></param>
        private void DeleteFileData(IList FileSystemList, ResourceHelper reshelper)
        {
            // Builds three lists for the delete procedure: DeletePath with device paths and types,
            // the UI items to remove once it succeeds, and DeleteFolder with the folders involved.
            // A folder whose lowercased name equals the lowercased storageName needs a second
            // confirmation. Declining clears DeleteNext, which keeps that folder and every later
            // item out of the queue.
            try
            {
                bool DeleteNext = true;
                List<DeleteFiles> DeletePath = new List<DeleteFiles>();
                List<IPhoneFileInfo> DeleteFolder = new List<IPhoneFileInfo>();
                if (this.ShowViewCase == 0)
                {
                    List<StackPanel> DeleteStackPanel = new List<StackPanel>();
                    foreach (StackPanel panel in FileSystemList)
                    {
                        if (panel.Tag is FileType)
                        {
                            foreach (var item in panel.Children)
                            {
                                if (item is TextBlock)
                                {
                                    TextBlock ContextStackPanel = item as TextBlock;
                                    if (ContextStackPanel != null)
                                    {
                                        DeleteFiles FilesPath = new DeleteFiles();
                                        FileType type = (FileType)panel.Tag;
                                        // Matches a folder by comparing enum names, which gives
                                        // the same result as comparing the FileType values
                                        // directly.
                                        if (type.ToString() == Enum.GetName(typeof(FileType), FileType.Folder))
                                        {
                                            string path = ContextStackPanel.Tag.ToString();
                                            if (ContextStackPanel.Text.ToLower() == this.storageName.ToLower())
                                            {
                                                string StorageTrueMessage = reshelper.GetMessage("ITIP059");
                                                ConfirmFrm confirm = new ConfirmFrm(StorageTrueMessage, "Tips", ConfirmButton.OKCancel);
                                                StatisticsTool.SetWindowOwner(confirm, this.ParentWindow);
                                                confirm.ShowDialog();
                                                if (confirm.FirmResult)
                                                {
                                                    FilesPath.Filespath = path;
                                                    FilesPath.Filetype = FileType.Folder;

                                                    DeletePath.Add(FilesPath);
                                                }
                                                else
                                                {
                                                    //取消删除操作
                                                    DeleteNext = false;
                                                    break;
                                                }
                                            }
                                            if (DeleteNext)
                                            {
                                            FilesPath.Filespath = path;
                                            FilesPath.Filetype = FileType.Folder;
                                            if (!DeletePath.Contains(FilesPath))
                                            {
                                                DeletePath.Add(FilesPath);
                                            }
                                            IPhoneFileInfo FileInfo = panel.DataContext as IPhoneFileInfo;
                                            DeleteFolder.Add(FileInfo);
                                            }
                                        }
                                        else
                                        {
                                            FilesPath.Filespath = ContextStackPanel.Tag.ToString();
                                            FilesPath.Filetype = FileType.File;
                                            DeletePath.Add(FilesPath);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        if (DeleteNext)
                        {
                            DeleteStackPanel.Add(panel);
                        }
                        else
                        {
                            break;
                        }
                    }
                    // DeleteObject.ListBox tells the completion handler that the removal list
                    // holds StackPanels, not models.
                    DeleteFoldersOrFiles(DeletePath, this.CurrIsJailbreaked, DeleteStackPanel, null,DeleteObject.ListBox, DeleteFolder);
                }
                else
                {
                    // Only runs when a list is bound, since an empty folder leaves ItemsSource
                    // null.
                    if (this.DgFileSystem.ItemsSource != null)
                    {
                        DeleteFolder.Clear();
                        List<FileInfoModel> DeleteStackPanel = new List<FileInfoModel>();
                        foreach (FileInfoModel FileInfoModel in FileSystemList)
                        {
                            DeleteFiles FilesPath = new DeleteFiles();
                            if (FileInfoModel.Type == FileType.Folder.ToString())
                            {
                                if (FileInfoModel.Name.ToLower() == this.storageName.ToLower())
                                {
                                    string StorageTrueMessage = reshelper.GetMessage("ITIP059");
                                    ConfirmFrm confirm = new ConfirmFrm(StorageTrueMessage, "Tips", ConfirmButton.OKCancel);
                                    StatisticsTool.SetWindowOwner(confirm, this.ParentWindow);
                                    confirm.ShowDialog();
                                    if (confirm.FirmResult)
                                    {
                                        FilesPath.Filespath = FileInfoModel.Path;
                                        FilesPath.Filetype = FileType.Folder;

                                        DeletePath.Add(FilesPath);
                                    }
                                    else
                                    {
                                        //取消删除操作
                                        DeleteNext = false;
                                        break;
                                    }
                                }

                                if (DeleteNext)
                                {
                                    FilesPath.Filespath = FileInfoModel.Path;
                                    FilesPath.Filetype = FileType.Folder;
                                    if (!DeletePath.Contains(FilesPath))
                                    {
                                        DeletePath.Add(FilesPath);
                                    }
                                    // Rows keep no IPhoneFileInfo, so a minimal one with just name
                                    // and path is built for the folder list.
                                    IPhoneFileInfo Folderinfo = new IPhoneFileInfo();
                                    Folderinfo.Name = FileInfoModel.Name;
                                    Folderinfo.Path = FileInfoModel.Path;
                                    DeleteFolder.Add(Folderinfo);
                                }
                            }
                            else
                            {
                                FilesPath.Filespath = FileInfoModel.Path;
                                FilesPath.Filetype = FileType.File;
                                DeletePath.Add(FilesPath);
                            }
                            if (DeleteNext)
                            {
                                DeleteStackPanel.Add(FileInfoModel);
                            }
                        }
                        // Same call as in tile view, but with the model list and
                        // DeleteObject.DataGrid.
                        DeleteFoldersOrFiles(DeletePath, this.CurrIsJailbreaked, null, DeleteStackPanel, DeleteObject.DataGrid, DeleteFolder);
                    }

                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 删除文件夹或文件
        /// </summary>
        /// <param name="DeletePath"></param>
        /// <param name="IsJailbreaked"></param>
        private void DeleteFoldersOrFiles(List<DeleteFiles> DeletePath, bool IsJailbreaked, List<StackPanel> DeletePanel, List<FileInfoModel> DeleteModel, DeleteObject deleteobj, List<IPhoneFileInfo> DeleteFolder)
        {
            // Wraps the paths and UI lists in a DeleteFileSystem procedure and runs it in a modal
            // MessageFrm. The completion handler is subscribed before ShowDialog so it can remove
            // the deleted items and close the dialog.
            AbstractProcedure DeleteProcx = new DeleteFileSystem(this.Pod, DeletePath, IsJailbreaked, deleteobj, DeletePanel, DeleteModel, DeleteFolder);  
            delFilesDiag = new MessageFrm(DeleteProcx, false);
            delFilesDiag.CompleteFsSuccessEvent += new MessageFrm.CompleteFsSuccessHandle(delFilesDiag_CompleteFsSuccessEvent);
            StatisticsTool.SetWindowOwner(delFilesDiag, this.ParentWindow);
            delFilesDiag.ShowDialog();
        }

        /// <summary>
        /// 删除成功事件
        /// </summary>
        private void delFilesDiag_CompleteFsSuccessEvent(object UpdateDate, DeleteObject DeleteObject, List<IPhoneFileInfo> DeleteFolder)
        {
            // Marshalled because the event may arrive from the procedure's worker. UpdateDate must
            // be List<StackPanel> for ListBox deletes and List<FileInfoModel> otherwise; any other
            // type removes nothing. Models are removed by reference, which works because the
            // selected rows are the bound objects. The dialog is closed in every case.
            this.Dispatcher.Invoke((Action)(() =>
            {
               
                if (UpdateDate != null)
                {
                    if (DeleteObject == DeleteObject.ListBox)
                    {
                        List<StackPanel> DeletePanel = UpdateDate as List<StackPanel>;
                        if (DeletePanel != null && DeletePanel.Count > 0)
                        {
                            foreach (StackPanel item in DeletePanel)
                            {
                                this.FsListBox.Items.Remove(item);
                            }
                        }
                    }
                    else
                    {
                        List<FileInfoModel> FileInfoModel = UpdateDate as List<FileInfoModel>;
                        if (FileInfoModel != null && FileInfoModel.Count > 0)
                        {
                            List<FileInfoModel> FileModelList = this.DgFileSystem.ItemsSource as List<FileInfoModel>;
                            if (FileModelList != null && FileModelList.Count > 0)
                            {
                                foreach (FileInfoModel item in FileInfoModel)
                                {
                                    FileModelList.Remove(item);
                                }
                                this.DgFileSystem.Items.Refresh();
                            }
                        }
                    }
                }

                if (this.delFilesDiag != null)
                {
                    delFilesDiag.Close();
                }
            }));
        }
        #endregion

        #region 创建文件夹
        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CreateFolder();
        }

        /// <summary>
        /// Asks for a name and creates the folder in the current directory. In tile view the unique
        /// name returned through ref is used for the new tile, so it shows what was actually
        /// created. In details view the grid is reloaded instead. An empty name or no loaded folder
        /// does nothing.
        /// </summary>
        private void CreateFolder()
        {
            try
            {
                string FolderName = "";
                if (!string.IsNullOrEmpty(UpLevelPath))
                {
                    TextAddFrm textAdd = new TextAddFrm("Create Folder");
                    StatisticsTool.SetWindowOwner(textAdd, this.ParentWindow);
                    textAdd.ShowDialog();
                    FolderName = textAdd.AddValue;
                    string CreatePath = "";
                    if (!string.IsNullOrEmpty(FolderName))
                    {
                        if (this.ShowViewCase == 0)
                        {
                            CreatePath = CreateFolder(ref FolderName);
                            //若文件夹建立成功，则增加的文件搜索列表中
                            if (!string.IsNullOrEmpty(CreatePath))
                            {
                                CreateObject = CreateContentView(FolderName, FileType.Folder, CreatePath, true, false);
                                IPhoneFileInfo FileInfo = new IPhoneFileInfo();
                                FileInfo.Name = FolderName;
                                FileInfo.Path = CreatePath;
                                FileInfo.Size = 0;
                                FileInfo.Type = FileType.Folder;
                                CreateObject.DataContext = FileInfo;
                            }
                        }
                        else
                        {
                            CreatePath = CreateFolder(ref FolderName);
                            //重新加载视图
                            ReloadMethod();   
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 刷新视图
        /// </summary>
        private void ReloadMethod()
        {
            // Called on the UI thread. Since no reader is normally Running, this starts a new
            // reader for the current folder in the active view.
            if (ShowViewCase == 0)
            {
                GetFileSystemListBox(UpLevelPath);
            }
            else
            {
                GetFileSystemDataGrid(UpLevelPath); 
            }
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="FolderName"></param>
        private string CreateFolder(ref string FolderName)
        {
            // Keeps renaming until no directory with that name exists, then creates it. Example:
            // if "New" and "New[1]" exist, the result is "New[2]". The ref parameter passes the
            // final name back to the caller.
            string CreatePath = "";
            while (true)
            {
                CreatePath = this.UpLevelPath + "/" + FolderName;
                if (!_fileSystem.DirectoryExists(CreatePath))
                {
                    break;
                }
                else
                {
                    FolderName = NewFileName(FolderName);
                }
            }
            _fileSystem.CreateDirectory(CreatePath);
            return CreatePath;
        }

        /// <summary>
        /// 更新文件名数字
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        private string NewFileName(string FileName)
        {
            // If the name has any bracket group, every group is incremented; otherwise "[1]" is
            // appended. Examples: "a" becomes "a[1]", "a[3]" becomes "a[4]", and "a[1][2]" becomes
            // "a[2][3]".
            if (!string.IsNullOrEmpty(FileName))
            {
                Regex Rg=new Regex(@"\[([^\]]*)\]");
                 MatchCollection Matchs= Rg.Matches(FileName);
                 if (Matchs != null && Matchs.Count > 0)
                 {
                     FileName = System.Text.RegularExpressions.Regex.Replace(FileName, @"\[([^\]]*)\]", new MatchEvaluator(myEvaluator));
                 }
                 else
                 {
                     FileName = FileName + "[1]";
                 }
            }
            return FileName;
        }

        /// <summary>
        /// 累加文件名括号内数字
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private string myEvaluator(Match m)
        {
           // An empty group becomes 0, so "a[]" turns into "a[0]". Other contents go through
           // Convert.ToInt32; a non-number such as "a[x]" throws FormatException, which
           // CreateFolder's catch logs.
           int nextNumber=0;
           string bufferValue = m.Groups[1].Value;
           if (!string.IsNullOrEmpty(bufferValue))
           {
               nextNumber = Convert.ToInt32(bufferValue) + 1;  
           }
           return "[" + nextNumber +"]";
        }
        #endregion

        #region 刷新
        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReload_Click(object sender, MouseButtonEventArgs e)
        {
           // Same refresh as the context-menu Reload: overlays, then a new reader for the current
           // folder.
           RefrushDate(this.UpLevelPath, true);
        }

        #endregion

        #region 拖放文件到面板事件
        protected override void OnDragEnter(DragEventArgs e)
        {
            // Drag feedback is given only while the active view has a selection. It then sets Copy
            // and tells the shell drop-target helper about the drag so it can draw the drag image
            // over the host Window's handle. Errors from the helper are ignored.
            IList FluentScrollItems = GetSelectedItems();
            if (FluentScrollItems != null && FluentScrollItems.Count > 0)
            {
                e.Effects = DragDropEffects.Copy;
                Win32Point wpt;
                Point pt = e.GetPosition(this);
                wpt.x = (int)pt.X;
                wpt.y = (int)pt.Y;
                WindowInteropHelper wih = new WindowInteropHelper((Window)this.Tag);
                IDropTargetHelper dth = (IDropTargetHelper)new DragDropHelper();
                try
                {
                    dth.DragEnter(wih.Handle, (System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref wpt, (int)e.Effects);
                }
                catch (Exception ex)
                {
                }
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            // The helper is told about the leave only under the same selection condition that set
            // up DragEnter.
            IList FluentScrollItems = GetSelectedItems();
            if (FluentScrollItems != null && FluentScrollItems.Count > 0)
            {
                IDropTargetHelper dth = (IDropTargetHelper)new DragDropHelper();
                dth.DragLeave();
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // Keeps the Copy effect and the helper's drag image tracking the pointer, measured
            // relative to the page.
            IList FluentScrollItems = GetSelectedItems();
            if (FluentScrollItems != null && FluentScrollItems.Count > 0)
            {
                e.Effects = DragDropEffects.Copy;
                Win32Point wpt;
                Point pt = e.GetPosition(this);
                wpt.x = (int)pt.X;
                wpt.y = (int)pt.Y;
                IDropTargetHelper dth = (IDropTargetHelper)new DragDropHelper();
                dth.DragOver(ref wpt, (int)e.Effects);
            }
        }

        /// <summary>
        /// Takes the dropped local paths and always tells the helper about the drop, measured
        /// relative to the host Window. The import runs through a new thread that Invokes back to
        /// the UI thread, so OnDrop returns before the modal progress dialog opens. ProFrm blocks a
        /// second drop while a drop import is running.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            try
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop, false) as string[];
                e.Effects = DragDropEffects.Copy;
                var p = e.GetPosition((Window)this.Tag);
                Win32Point ppt;
                ppt.x = (int)p.X;
                ppt.y = (int)p.Y;
                IDropTargetHelper dth = (IDropTargetHelper)new DragDropHelper();
                dth.Drop((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref ppt, (int)e.Effects);
                if (files != null && files.Length > 0 && !string.IsNullOrEmpty(this.UpLevelPath))
                {
                    ThreadStart importStart = new ThreadStart(delegate()
                        {
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                if (ProFrm == null)
                                {
                                    AbstractProgress StatusObj = new FileSystemImporter(this._infinity.ToString(), files.ToList(), this.UpLevelPath, this, this.ParentWindow, CurrIsJailbreaked);
                                    ProFrm = new ProgressFrm(StatusObj, this);
                                    StatisticsTool.SetWindowOwner(ProFrm, this.ParentWindow);
                                    ProFrm.ShowDialog();
                                    ProFrm = null;
                                }
                            }));
                        });
                    Thread importThread = new Thread(importStart);
                    importThread.Start();
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 获取选择项
        /// </summary>
        /// <returns></returns>
        private IList GetSelectedItems()
        {
            // Returns the live selection of the view chosen by ShowViewCase. The drag handlers use
            // only its count.
            IList FluentScrollItems = null;
            if (this.ShowViewCase == 0)
            {
                FluentScrollItems = this.FsListBox.SelectedItems;
            }
            else
            {
                FluentScrollItems = this.DgFileSystem.SelectedItems;
            }
            return FluentScrollItems;
        }
        #endregion

        #region 事件
        /// <summary>
        /// 调整大小事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The shield always covers the whole page. A width or height change recomputes the list
            // height (page height minus address bar, toolbar and status bar, floored at 0) and the
            // address width (AddPanel width minus 70 minus 10). Example: 600 - 30 - 30 - 25 gives
            // 515, and a 500-wide AddPanel gives 420.
            this.ShieldedBorder.Width = e.NewSize.Width; 
            this.ShieldedBorder.Height = e.NewSize.Height;
            if (e.WidthChanged || e.HeightChanged)
            {
                double FileHeight = e.NewSize.Height - this.AddPanel.ActualHeight - this.toolBotton.ActualHeight - this.TipsText.ActualHeight;
                if (FileHeight < 0)
                {
                    FileHeight = 0;
                }
                this.DgFileSystem.Height = FileHeight;
                this.FsListBox.Height = FileHeight;
                double dresX = this.AddPanel.ActualWidth - this.Directory.Width-10;
                if (dresX < 0)
                {
                    dresX = 0;
                }
                this.TxtAddressName.Width = dresX;
            }
        }

        /// <summary>
        /// 刷新菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuReload_Click(object sender, RoutedEventArgs e)
        {
            this.RefrushDate(this.UpLevelPath, true);
        }

        /// <summary>
        /// 导出文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuExport_Click(object sender, RoutedEventArgs e)
        {
            ExportFile();
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteItems();
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuRename_Click(object sender, RoutedEventArgs e)
        {
            RenameSelectItem();
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuCreateFolder_Click(object sender, RoutedEventArgs e)
        {
            CreateFolder();
        }

        /// <summary>
        /// 取消选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FsListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the selection when a left press reaches the ListView itself.
            FsListBox.UnselectAll();
        }

        /// <summary>
        /// 菜单被打开时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Both context menus share this handler, and it picks the menu from ShowViewCase, not
            // the sender. Commands that need a selection collapse to height 0 when nothing is
            // selected and return to the Reload item's height otherwise.
            object selectitem =null; 
            if (this.ShowViewCase == 0)
            {
                selectitem= this.FsListBox.SelectedItem;
            }
            else
            {
                 selectitem= this.DgFileSystem.SelectedItem;
            }
            if (selectitem == null)
            {
                if (this.ShowViewCase == 0)
                {
                    MenuExport.Height = 0;
                    MenuDelete.Height = 0;
                    MenuRename.Height = 0;
                }
                else
                {
                    DgMenuExport.Height = 0;
                    DgMenuDelete.Height = 0;
                    DgMenuRename.Height = 0;
                }
            }
            else
            {
                if (this.ShowViewCase == 0)
                {
                    MenuExport.Height = MenuReload.ActualHeight;
                    MenuDelete.Height = MenuReload.ActualHeight;
                    MenuRename.Height = MenuReload.ActualHeight;
                }
                else
                {
                    DgMenuExport.Height = DgMenuReload.ActualHeight;
                    DgMenuDelete.Height = DgMenuReload.ActualHeight;
                    DgMenuRename.Height = DgMenuReload.ActualHeight;
                }
            }
           
        }

        /// <summary>
        /// 聚焦时重命名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgFileSystem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Slow-click rename in details view. Being a preview event, it sees the row selected
            // before this press, and the name check makes sure the press landed on that row's name
            // cell. After 500 ms with no second click, RenameSelectItem runs on the UI thread. A
            // double click clears RowFristClick, so only the open action happens.
            object selectitem = this.DgFileSystem.SelectedItem;
            if (selectitem != null)
            {
                FileInfoModel model = selectitem as FileInfoModel;
                if (model != null)
                {
                    //重命名
                    if (e.ClickCount == 1 && e.OriginalSource is TextBlock && ((TextBlock)e.OriginalSource).Name == "txtFileName" && model.Name == ((TextBlock)e.OriginalSource).Text)
                    {
                        RowFristClick = true;
                        ThreadStart threadstart = new ThreadStart(delegate()
                        {
                            Thread.Sleep(500);
                            if (RowFristClick)
                            {
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    RenameSelectItem();
                                }));
                            }
                        });
                        Thread td = new Thread(threadstart);
                        td.Start();
                    }
                    else if (e.ClickCount == 2)
                    {
                        RowFristClick = false;
                    }
                }
            }
        }

        /// <summary>
        /// 打开文件夹或打开图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DgFileSystem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Uses the grid's current selection. Folders start a stored reader thread whose
            // GetFileSystemDataGrid call then reads inline because the thread is Running. Other
            // rows go to ClickFiles, with the row name used as the temp file name.
            try
            {
                if (sender is Microsoft.Windows.Controls.DataGrid)
                {
                    Microsoft.Windows.Controls.DataGrid DgFiles = sender as Microsoft.Windows.Controls.DataGrid;
                    object selectitem = DgFiles.SelectedItem;
                    if (selectitem != null && selectitem is FileInfoModel)
                    {
                        FileInfoModel filemodel = selectitem as FileInfoModel;
                        if (filemodel != null && !string.IsNullOrEmpty(filemodel.Path) && filemodel.Type == FileType.Folder.ToString())
                        {
                            this.ShieldedBorder.Visibility = Visibility.Visible;
                            this.BorderLoading.Visibility = System.Windows.Visibility.Visible;
                            if (ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == System.Threading.ThreadState.Stopped)
                            {
                                ReadFileSystemThread = new Thread(() =>
                                {
                                    //直接获取文件
                                    this.GetFileSystemDataGrid(filemodel.Path);
                                });

                                ReadFileSystemThread.Start();
                            }
                            else if (ReadFileSystemThread.ThreadState != System.Threading.ThreadState.Running)
                            {
                                //建立一个线程读取文件系统，以防UI失去响应
                                this.ReadFileSystemThread = new Thread(() =>
                                {
                                    this.GetFileSystemDataGrid(filemodel.Path);
                                });
                                this.ReadFileSystemThread.Start();
                            }
                        }
                        else
                        {
                            string checkpath = filemodel.Path.ToLower();
                            this.ClickFiles(checkpath, filemodel.Path, filemodel.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }
        #endregion
    }

}
