/*
 * Drives a device file browser: a folder tree on the left and, on the right, the current folder's
 * contents shown either as icon tiles in FsListBox (ShowViewCase 0) or as FileInfoModel rows in
 * DgFileSystem (ShowViewCase 1). Page_Loaded builds the regular root and, on jailbroken devices, a
 * second root at "/". Choosing a folder sets UpLevelPath and CurrIsJailbreaked and reads the
 * listing on ReadFileSystemThread, which hands results back through Dispatcher.Invoke. Import,
 * export, delete, rename and new-folder actions all act on UpLevelPath and CurrIsJailbreaked, then
 * patch the visible list and the tree in place instead of rereading the device. Tree lookups
 * compare paths with every "/" removed, and ShieldedBorder plus BorderLoading cover the page while
 * a read runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using DragDropLib;
using IPhoneConnector;
using ralviTo.Classes;
using ralviTo.Classes.FileSystemModel;
using ralviTo.Classes.GifControl;
using ralviTo.Classes.KeyAndMouseHook;
using ralviTo.Classes.ProcedureCtrl;
using ralviTo.Classes.ProgressMessage;
using ralviTo.Classes.ResManager;
using ralviTo.Dialog;
using SymeVex.TreeModel;
using Microsoft.Win32;
using Microsoft.Windows.Controls;
using CalrivioPodLib.CPod;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using System.Windows.Controls.Primitives;

namespace ralviTo.Pager
{
    public partial class FileSystemPage : Page
    {
        /// <summary>
        /// Set once the file-system roots have been built, so a second Loaded event on the page
        /// does not add the roots again.
        /// </summary>
        private bool _loadMark;
        /// <summary>
        /// Tree node handed in by the constructor; Page_Loaded builds the file-system roots only
        /// when this is non-null as well as the device key.
        /// </summary>
        protected PropertyNodeItem _nodeItem;
        /// <summary>
        /// Device path of the folder currently listed. Up, reload, import, new folder and the view
        /// switch all read it, and GetFileSystemListBox and GetFileSystemDataGrid overwrite it
        /// whenever they are given a non-empty path.
        /// </summary>
        private string UpLevelPath = "";
        /// <summary>
        /// Tree node last chosen through ExpandedOrSelectNode or ThreadFunc.
        /// </summary>
        private PropertyNodeItem CurrSelectNodeItem;

        /// <summary>
        /// Device wrapper looked up in Page_Loaded from CIPodManager by the string form of
        /// _infinity; every device call in this page goes through it, so nothing device-related
        /// works before the page has loaded.
        /// </summary>
        protected CIPod Pod = null;
        /// <summary>
        /// Device key: its ToString() selects the device in CIPodManager, is stamped on every tree
        /// node as DeviceIndentify and is passed to the importer and exporter.
        /// </summary>
        protected Object _infinity = null;
        /// <summary>
        /// Resource lookup for display names, icons and messages; filled in Page_Loaded, and
        /// fetched again by CreateFolder's warning path if it is still null there.
        /// </summary>
        protected ResourceHelper reshelper = null;
        /// <summary>
        /// Text of the FileSytem_Storage resource. Listing entries whose lower-cased name equals
        /// its lower-cased form are left out of both views, and deleting a folder whose lower-cased
        /// name equals it asks for an extra confirmation.
        /// </summary>
        private string storageName = "";
        /// <summary>
        /// When true, the depth-taking ReadFileSystemNode refreshes the tree without relisting the
        /// folder; ThreadFunc sets it back to false before loading a node.
        /// </summary>
        private bool IsDelete = false;

        /// <summary>
        /// Whether UpLevelPath belongs to the jailbroken root or the regular file system. It
        /// chooses JailbreakFileSystem or FileSystem for every read, copy, rename, create and
        /// delete, and which tree root the lookups search.
        /// </summary>
        private bool CurrIsJailbreaked = false;

        private TextBlock block = null;

        /// <summary>
        /// Rename Filename TextBox    
        /// </summary>
        private TextBox txtrename = null;

        /// <summary>
        /// Dictionary 
        /// </summary>
        private Dictionary<StackPanel, TextBox> TbDictionary = new Dictionary<StackPanel, TextBox>();

        /// <summary>
        /// Hook installed while a tree folder is read asynchronously through ReadFileSytem and
        /// removed again in OnComplete.
        /// </summary>
        private HocyHook hook = new HocyHook();


        /// <summary>
        /// read file system thread.
        /// </summary>
        private Thread ReadFileSystemThread = null;

        /// <summary>
        /// Owner window taken from Tag in AsWindow; every dialog this page opens is owned by it,
        /// and it stays null when Tag is not a Window.
        /// </summary>
        private Window ParentWindow = null;

        /// <summary>
        /// Armed by a single click on the selected tile's name and cleared by a double click; the
        /// delayed rename thread opens the dialog only if it is still true after 500 ms.
        /// </summary>
        private bool FirstClick = false;

        /// <summary>
        /// Tile panel of the folder most recently created through CreateFolder in tile view.
        /// </summary>
        private StackPanel CreateObject = null;

        /// <summary>
        /// Initializes a new instance of the FileSystemPage class.
        /// </summary>
        public FileSystemPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the FileSystemPage class.
        /// </summary>
        /// <param name="Infinity"></param>
        /// <param name="NodeItem"></param>
        public FileSystemPage(Object Infinity, PropertyNodeItem NodeItem)
        {
            // Page_Loaded builds the tree only when both values are non-null; the parameterless
            // constructor leaves them null, so that page shows an empty tree.
            this._infinity = Infinity;
            this._nodeItem = NodeItem;
            InitializeComponent();
        }

        /// <summary>
        /// Active view: 0 shows FsListBox tiles, 1 shows DgFileSystem rows. Selection, export,
        /// delete, rename, select-all and relisting all branch on it to pick which control to read
        /// and update.
        /// </summary>
        private int ShowViewCase = 0;
        /// <summary>
        /// 获取文件系统提供者转换成IPhone
        /// </summary>
        /// <param name="IsJailBroken"></param>
        /// <returns></returns>
        private IPhone GetIPhone(bool IsJailBroken)
        {
            // Takes the provider of the jailbroken or regular file system and casts it to IPhone;
            // a null provider gives null, and a provider of another type makes the cast throw
            // InvalidCastException.
            object provider = null;

            if (IsJailBroken)
            {
                provider = Pod.iPod.JailbreakFileSystem.GetProvider();
            }
            else
            {
                provider = Pod.FileSystem.GetProvider();
            }

            if (provider != null)
            {
                return (IPhone)provider;
            }
            return null;
        }

        /// <summary>
        /// Page load event.
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // ParentWindow is resolved first so that any message dialog raised while the tree is
            // built already has an owner.
            this.AsWindow();

            // Runs once per page: the device key must be present and _loadMark still false.
            if (this._infinity != null && !_loadMark)
            {
                this.Pod = CIPodManager.getInstence().GetCIPodByKey(this._infinity.ToString());

                if (this._nodeItem != null)
                {
                    this._loadMark = true;

                    reshelper = ResourceHelper.getInstence();

                    if (reshelper != null)
                    {
                        storageName = reshelper.GetKeyValues("FileSytem_Storage");                      
                    }

                    // Both roots share the file-system category key as KeyName; they differ only
                    // by Path, icon, display name and the IsJailbroken flag.
                    string nodeKey = NodeType.Nodes.Category_FileSystem.ToString();
                    //add no Jail broked item
                    PropertyNodeItem noItem = null;
                    string noname = reshelper.GetKeyValues("FileSytem_NoJailbroken");
                    // Regular root: its Path is the file system's drive letter, which
                    // ShowFileDirectory later rewrites to "/" for the address bar, and Up treats
                    // that drive letter as the top.
                    noItem = new PropertyNodeItem
                    {

                        DisplayName = noname,
                        Name = noname,
                        Icon = NodeType.ReturnIconAllPath(reshelper.GetIconKeyValues("FileSystem_NoJailbroken"), "NoDevice"),
                        DeviceIndentify = this._infinity.ToString(),
                        KeyName = nodeKey,
                        IsExpanded = false,
                        Path = Pod.FileSystem.DriveLetter,
                        IsJailbroken = false
                    };

                    List<PropertyNodeItem> noItems = new List<PropertyNodeItem>();

                    noItems.Add(noItem);

                    // The tree binds straight to this List, which raises no change notifications,
                    // so later additions to it must be followed by Items.Refresh().
                    this.TreeFileSystem.ItemsSource = noItems;

                    // Depth 1 loads the root's children and then each child's children, and lists
                    // the root in the active view, so the page opens showing the regular root's
                    // contents.
                    ReadFileSystemNode(noItem, 1);
                   
                    //add jailbroked item
                    if (Pod.iPod.IsJailbreaked)
                    {
                        // The default view's SourceCollection is the very noItems list, so adding
                        // to it places the jailbroken root after the regular one without replacing
                        // ItemsSource.
                        ICollectionView view = CollectionViewSource.GetDefaultView(this.TreeFileSystem.ItemsSource);

                        List<PropertyNodeItem> nodeList = new List<PropertyNodeItem>();

                        nodeList = (List<PropertyNodeItem>)view.SourceCollection;

                        PropertyNodeItem yesItem = AddJailbreakedNode(nodeKey);

                        nodeList.Add(yesItem);

                        this.TreeFileSystem.Items.Refresh();
                    }
                }
            }

        }
    

        /// <summary>
        /// Takes the parent window from the Tag
        /// </summary>
        private void AsWindow()
        {
            // Only a Window in Tag is taken; any other value leaves ParentWindow null and dialogs
            // then open without an owner.
            if (this.Tag != null)
            {
                if (this.Tag is Window)
                {
                    this.ParentWindow = this.Tag as Window;
                }
            }
        }

        private PropertyNodeItem AddJailbreakedNode(string keyName)
        {
            // Jailbroken root at "/", created already expanded; nothing is loaded for it here, its
            // contents are read once it is selected.
            string jailbreakname = reshelper.GetKeyValues("FileSystem_Jailbroken");

            PropertyNodeItem yesItem = new PropertyNodeItem
            {
                DisplayName = jailbreakname,
                Name = jailbreakname,
                Icon = NodeType.ReturnIconAllPath(reshelper.GetIconKeyValues("FileSystem_Jailbroken"), "NoDevice"),
                DeviceIndentify = this._infinity.ToString(),
                KeyName = keyName,
                IsExpanded = true,
                Path = "/",
                IsJailbroken = true
            };

            return yesItem;
        }

        #region 子节点选择点击,根据当前节点检索其子节点

        /// <summary>
        /// GetFileSystemListBox
        /// </summary>
        /// <param name="CurrPath"></param>
        /// <param name="IsJailbreaked"></param>
        private void GetFileSystemListBox(String CurrPath, bool IsJailbreaked)
        {
            // Empty paths are ignored entirely, so UpLevelPath, CurrIsJailbreaked and the view
            // keep their previous state.
            if (!string.IsNullOrEmpty(CurrPath))
            {
                UpLevelPath = CurrPath;

                CurrIsJailbreaked = IsJailbreaked;

                // The address bar is updated before the read starts, so it already shows the
                // target folder while the listing loads.
                ShowFileDirectory(CurrPath, true, IsJailbreaked);

                // While the reader thread is running, including when this method is itself called
                // from inside that thread as the navigation lambdas do, the listing is read on the
                // calling thread and the overlay lines below, which touch controls directly, are
                // skipped.
                if (ReadFileSystemThread != null && ReadFileSystemThread.ThreadState == ThreadState.Running)
                {
                    GetIosFileSystem(GetIPhone(IsJailbreaked), CurrPath);
                    return;
                }

                // The overlay blocks clicks and shows the loading animation until GetIosFileSystem
                // hides both on the UI thread.
                ShieldedBorder.Visibility = Visibility.Visible;
                BorderLoading.Visibility = Visibility.Visible;

                // The lambda captures the parameters, not the fields, so a later change to
                // UpLevelPath does not alter the folder this thread reads.
                ReadFileSystemThread = new Thread(() => { GetIosFileSystem(GetIPhone(IsJailbreaked), CurrPath); });
                ReadFileSystemThread.Start();
            }
        }
        /// <summary>
        /// GetFileSystemDataGrid
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="IsJailbreaked"></param>
        private void GetFileSystemDataGrid(String FilePath, bool IsJailbreaked)
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                UpLevelPath = FilePath;

                this.CurrIsJailbreaked = IsJailbreaked;

                if (!string.IsNullOrEmpty(FilePath))
                {
                    ShowFileDirectory(FilePath, true, IsJailbreaked);

                    // Same rule as the tile path: a running reader thread means the rows are read
                    // on the caller's thread and no new thread is started.
                    if (ReadFileSystemThread != null && ReadFileSystemThread.ThreadState == ThreadState.Running)
                    {
                        GetIosFileSystemList(GetIPhone(IsJailbreaked), FilePath);
                        return;
                    }

                    this.BorderLoading.Visibility = System.Windows.Visibility.Visible;
                    ShieldedBorder.Visibility = Visibility.Visible;

                    // The grid read runs on its own thread; GetIosFileSystemList hides the overlay
                    // through the dispatcher when it finishes or finds nothing.
                    ReadFileSystemThread = new Thread(() => { GetIosFileSystemList(GetIPhone(IsJailbreaked), FilePath); });
                    ReadFileSystemThread.Start();
                }
            }
        }
        /// <summary>
        /// GetIosFileSystem
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="path"></param>
        private void GetIosFileSystem(IPhone iphone, string path)
        {
            // Runs on the reader thread or on whichever thread called GetFileSystemListBox; every
            // control access below goes through Dispatcher.Invoke. Statistics are posted before
            // the tiles so the status line updates even for an empty folder.
            try
            {
                List<IPhoneFileInfo> FileList = iphone.GetItemsInDirectory(path, DirectoryItems.Both);

                //Statistics Files
                StatisticsFiles(FileList);

                if (FileList != null && FileList.Count > 0)
                {
                    // OrderByDescending on a bool puts directories (true) before everything else, and
                    // LINQ's ordering is stable, so each group keeps the device's order. Example:
                    // [a.txt, Docs, b.png, Music] becomes [Docs, Music, a.txt, b.png].
                    FileList = FileList.OrderByDescending(p => p.Type == FileType.Directory).ToList();

                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        // Tiles are rebuilt from scratch on every read; each is a plain StackPanel
                        // whose DataContext holds its IPhoneFileInfo, which export and delete read
                        // back later.
                        this.FsListBox.Items.Clear();

                        foreach (var item in FileList)
                        {
                            // Entries named like storageName, compared case-insensitively by
                            // lower-casing both sides, are not shown as tiles.
                            if (item.Name.ToLower() != storageName.ToLower())
                            {
                                StackPanel contentView = CreateContentView(item.Name, item.Type, item.Path, false, false);

                                contentView.DataContext = item;

                                FsListBox.Items.Add(contentView);
                            }
                        }

                        this.BorderLoading.Visibility = System.Windows.Visibility.Hidden;
                        ShieldedBorder.Visibility = Visibility.Hidden;
                    }));
                }
                else
                {
                    // A null or empty listing still clears the tiles and the overlay, so the previous
                    // folder's items do not stay on screen.
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        BorderLoading.Visibility = Visibility.Hidden;
                        ShieldedBorder.Visibility = Visibility.Hidden;
                        this.FsListBox.Items.Clear();
                    }));
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);

                this.Dispatcher.Invoke(new Action(delegate
                {
                    BorderLoading.Visibility = Visibility.Hidden;
                    ShieldedBorder.Visibility = Visibility.Hidden;
                }));
            }
        }
        /// <summary>
        /// Statistics Files
        /// </summary>
        /// <param name="FileList"></param>
        private void StatisticsFiles(List<IPhoneFileInfo> FileList)
        {
            // Counts directories as folders and every other entry as a file, and sums sizes over
            // files only; a null or empty list reports zeros. Example: two folders plus files of
            // 1024 and 2048 bytes give "2 files, 2 folders" and a size text made by
            // CommonTools.GetFileSizeString from 3072 with 2 decimals.
            int FolderCount = 0;

            int FileCount = 0;

            long FileSize = 0;

            if (FileList != null && FileList.Count > 0)
            {
                FolderCount = FileList.FindAll(f => f.Type == FileType.Directory).Count;

                FileCount = FileList.FindAll(f => f.Type != FileType.Directory).Count;

                FileSize = FileList.FindAll(f => f.Type != FileType.Directory).Sum(f => f.Size);
            }

            this.Dispatcher.Invoke(new Action(delegate
            {
                // A new TextBlock replaces TipsText's child on every listing, right-aligned with a
                // 15-unit margin on each side.
                TextBlock tipsText = new TextBlock() { Margin = new Thickness(15, 0, 15, 0), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };

                tipsText.Text = FileCount + " files, " + FolderCount + " folders, files size: " + CommonTools.GetFileSizeString(FileSize, 2);

                TipsText.Child = tipsText;
            }));
        }
        /// <summary>
        /// GetIosFileSystemList
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="path"></param>
        private void GetIosFileSystemList(IPhone iphone, string path)
        {
            // Any exception during the grid read or model building is written to the error log and
            // not rethrown, so the reader thread ends quietly with the overlay hidden.
            try
            {
                List<IPhoneFileInfo> FileList = iphone.GetItemsInDirectory(path, DirectoryItems.Both);

                //Statistics Files
                StatisticsFiles(FileList);

                if (FileList != null && FileList.Count > 0)
                {
                    FileList = FileList.OrderByDescending(p => p.Type == FileType.Directory).ToList();

                    // The models are built inside the dispatcher call, so the ImageSource icons
                    // they hold are created on the UI thread that displays them.
                    List<FileInfoModel> FileModelList = new List<FileInfoModel>();

                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        if (FileList != null && FileList.Count > 0)
                        {
                            foreach (var item in FileList)
                            {
                                if (item.Name.ToLower() != storageName.ToLower())
                                {
                                    FileInfoModel FileModel = CreateFileModel(item);
                                    FileModelList.Add(FileModel);
                                }
                            }
                        }
                        // The grid is detached before the new list is attached; later code adds to
                        // and removes from this same List and then calls Items.Refresh() because
                        // the List raises no notifications.
                        DgFileSystem.ItemsSource = null;

                        DgFileSystem.ItemsSource = FileModelList;

                        this.BorderLoading.Visibility = Visibility.Hidden;
                        ShieldedBorder.Visibility = Visibility.Hidden;
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        this.BorderLoading.Visibility = Visibility.Hidden;
                        ShieldedBorder.Visibility = Visibility.Hidden;
                        DgFileSystem.ItemsSource = null;
                    }));
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);

                this.Dispatcher.Invoke(new Action(delegate
                {
                    this.BorderLoading.Visibility = Visibility.Hidden;
                    ShieldedBorder.Visibility = Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// Create File Info
        /// </summary>
        /// <param name="FileItem"></param>
        /// <returns></returns>
        private FileInfoModel CreateFileModel(IPhoneFileInfo FileItem)
        {
            // Converts one device entry into a grid row: size text for files only (directories
            // keep an empty Size), the FileType name as Type, formatted modified and created
            // times, the path, and an icon.
            FileInfoModel FileModel = new FileInfoModel();

            FileModel.Name = FileItem.Name;

            if (FileItem.Type != FileType.Directory)
            {
                FileModel.Size = CommonTools.GetFileSizeString(FileItem.Size, 2);
            }

            FileModel.Type = FileItem.Type.ToString();

            // Timestamps are handled as digit strings: empty or "0" counts as missing and is shown
            // as the current local time, and anything longer than ten characters is cut to its
            // first ten, so 1400000000123 becomes 1400000000 before conversion with the device's
            // UTC offset.
            string lasttimestamp = FileItem.LastEdited.ToString();

            string birthtimestamp = FileItem.BirthTime.ToString();

            if (!string.IsNullOrEmpty(lasttimestamp) && lasttimestamp != "0")
            {
                lasttimestamp = lasttimestamp.Length > 10 ? lasttimestamp.Substring(0, 10) : lasttimestamp;

                // long.Parse throws FormatException on text that is not all digits, so a malformed
                // timestamp ends model building for the whole listing.
                DateTime lastime = CalrivioPodLib.Parsers.Helpers.GetDateTimeFromTimeStamp1970(long.Parse(lasttimestamp), Pod.DeviceInfo.TimeZoneOffsetFromUTC);

                FileModel.LastEdited = lastime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                FileModel.LastEdited = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            if (!string.IsNullOrEmpty(birthtimestamp) && birthtimestamp != "0")
            {
                birthtimestamp = birthtimestamp.Length > 10 ? birthtimestamp.Substring(0, 10) : birthtimestamp;

                DateTime birthtime = CalrivioPodLib.Parsers.Helpers.GetDateTimeFromTimeStamp1970(long.Parse(birthtimestamp), Pod.DeviceInfo.TimeZoneOffsetFromUTC);

                FileModel.BirthTime = birthtime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                FileModel.BirthTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            FileModel.Path = FileItem.Path;

            FileModel.IsEdit = false;

            // Directories always use FileOperating.GetIconImage; files try the small icon first
            // and fall back to that same call when the small icon comes back null.
            if (FileItem.Type == FileType.Directory)
            {
                FileModel.IconPath = FileOperating.GetIconImage(FileItem.Type, FileItem.Name, false);
            }
            else
            {
                ImageSource imagesource = FileOperating.GetSmallIconImage(FileItem.Name);

                if (imagesource != null)
                {
                    FileModel.IconPath = imagesource;
                }
                else
                {
                    FileModel.IconPath = FileOperating.GetIconImage(FileItem.Type, FileItem.Name, false);
                }
            }

            return FileModel;
        }
        /// <summary>
        /// CreateContentView
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="filetype"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private StackPanel CreateContentView(string filename, FileType filetype, string path, bool IsNewFolder, bool Isstorage)
        {
            // Builds a 70×63 tile: a 32×32 icon above a name label. The panel's Tag holds the
            // FileType and the label's Tag holds the device path; double-click, rename and delete
            // read both back from exactly these places, so they must stay there.
            string showfilename = filename;

            StackPanel sp = new StackPanel();

            sp.ToolTip = filename;

            sp.Tag = filetype;

            sp.Width = 70;

            sp.Height = 63;

            // Double-clicks are handled per tile by FileSystemItem_MouseLeftButtonDown, not by the
            // ListView.
            sp.MouseLeftButtonDown += new MouseButtonEventHandler(FileSystemItem_MouseLeftButtonDown);

            Image image = new Image();

            image.Height = 32;
            image.Width = 32;
            image.Margin = new Thickness(0, 7, 0, 0);
            // Nearest-neighbour scaling makes the icon scale to 32×32 by repeating pixels rather
            // than smoothing them.
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);
            if (filetype == FileType.Directory)
            {
                image.Source = FileOperating.GetIconImage(filetype,filename, Isstorage);
            }
            else
            {
                // A file whose icon lookup returns null gets an empty image; unlike
                // CreateFileModel there is no second lookup here.
                ImageSource imagesource = FileOperating.GetIconImage(filename);

                if (imagesource != null)
                {
                    image.Source = imagesource;
                }
            }
            sp.Children.Add(image);

            TextBlock textBlock = CreateTextBlock(showfilename, false);
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.Tag = path;
            textBlock.Width = 60;
            textBlock.Margin = new Thickness(0, 0, 0, 4);
            sp.Children.Add(textBlock);


            // With IsNewFolder true the tile is appended to FsListBox here, so callers passing
            // true must not add it again.
            if (IsNewFolder)
            {
                FsListBox.Items.Add(sp);
            }

            return sp;
        }
        /// <summary>
        /// CreateTextBlock
        /// </summary>
        /// <param name="showfilename"></param>
        /// <param name="IsSelect"></param>
        /// <returns></returns>
        private TextBlock CreateTextBlock(string showfilename, bool IsSelect)
        {
            // Every label is centred, trimmed with an ellipsis when too long for its 60-unit
            // width, and wired to textBlock_MouseLeftButtonDown for slow-click rename.
            TextBlock block = new TextBlock();
            block.Text = string.Format("{0}", showfilename);
            block.TextAlignment = TextAlignment.Center;
            block.TextTrimming = TextTrimming.CharacterEllipsis;
            block.MouseLeftButtonDown += new MouseButtonEventHandler(textBlock_MouseLeftButtonDown);
            return block;
        }

        #endregion

        /// <summary>
        /// ExpandedOrSelectNode
        /// </summary>
        /// <param name="item"></param>
        private void ExpandedOrSelectNode(PropertyNodeItem item)
        {
            // Selects and expands the node and deselects its direct children only, not deeper
            // descendants; the tree's List source raises no notifications, hence the Refresh.
            item.IsSelected = true;
            item.IsExpanded = true;
            CurrSelectNodeItem = item;
            foreach (PropertyNodeItem m in item.Children)
            {
                m.IsSelected = false;
            }
            TreeFileSystem.Items.Refresh();
        }
        /// <summary>
        /// FileSystemItem_MouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileSystemItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only double clicks act; single clicks are left to the ListView's own selection
                // and to the label's slow-click handler.
                if (2 == e.ClickCount && sender is StackPanel)
                {
                    StackPanel spPanel = sender as StackPanel;

                    // The wait cursor covers only this handler; a folder read continues on another
                    // thread after the cursor has been reset to the arrow.
                    spPanel.Cursor = Cursors.Wait;
                  
                    foreach (var panel in spPanel.Children)
                    {
                        if (panel is TextBlock)
                        {
                            TextBlock tblock = panel as TextBlock;

                            // The panel Tag carries the FileType and the label Tag the device
                            // path, as CreateContentView stored them.
                            FileType filetype = (FileType)spPanel.Tag;

                            string filepath = tblock.Tag.ToString();

                            if (!string.IsNullOrEmpty(filepath) && filetype == FileType.Directory)
                            {
                                ShieldedBorder.Visibility = Visibility.Visible;
                                this.BorderLoading.Visibility = Visibility.Visible;

                                if (ReadFileSystemThread != null || ReadFileSystemThread.ThreadState == ThreadState.Stopped)
                                {
                                    // On the new thread the tree is first expanded and selected to
                                    // match the folder, with a fresh child read, then the tiles
                                    // are relisted; GetFileSystemListBox sees its own thread
                                    // running and reads synchronously.
                                    ReadFileSystemThread = new Thread(() =>
                                    {
                                        QueryTreeViewItem(filepath, true);
                                        GetFileSystemListBox(filepath, CurrIsJailbreaked);
                                    });
                                    ReadFileSystemThread.Start();
                                }
                                else if (ReadFileSystemThread.ThreadState != ThreadState.Running)
                                {
                                    ReadFileSystemThread = new Thread(() =>
                                    {
                                        QueryTreeViewItem(filepath, true);
                                        GetFileSystemListBox(filepath, CurrIsJailbreaked);
                                    });
                                    ReadFileSystemThread.Start();
                                }
                                break;
                            }

                            // Non-directories go to ClickFiles; the lower-cased copy of the path
                            // serves only the extension test, the original path is used for the
                            // device copy.
                            string checkpath = filepath.ToLower();

                            this.ClickFiles(checkpath, filepath, tblock.Text); 
                            break;
                        }
                    }
                    spPanel.Cursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// ClickFiles
        /// </summary>
        /// <param name="checkpath"></param>
        /// <param name="filepath"></param>
        /// <param name="filename"></param>
        private void ClickFiles(string checkpath,string filepath,string filename)
        {
            // Only .gif, .png, .jpg, .bmp and .ico files are opened; any other file is ignored.
            // The image is copied synchronously on the calling thread from the device into
            // Pod.TempFilesPath under its display name, and the viewer opens only if that copy
            // left a file there.
            if (checkpath.EndsWith(".gif") || checkpath.EndsWith(".png") || checkpath.EndsWith(".jpg") || checkpath.EndsWith(".bmp") || checkpath.EndsWith(".ico"))
            {
                string PicturePath = System.IO.Path.Combine(Pod.TempFilesPath, filename);

                if (CurrIsJailbreaked)
                {
                    Pod.iPod.JailbreakFileSystem.CopyFileFromDevice(filepath, PicturePath);
                }
                else
                {
                    Pod.FileSystem.CopyFileFromDevice(filepath, PicturePath);
                }
                
                if (File.Exists(PicturePath))
                {
                    StatisticsTool.OpenImageViewer(PicturePath);
                }
            }
        }

        /// <summary>
        /// QueryTreeViewItem
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="IsReadDate"></param>
        private void QueryTreeViewItem(string filepath,bool IsReadDate)
        {
            // Finds the tree node for filepath under the root of the current kind (regular or
            // jailbroken) and selects and expands it. Paths are compared with every "/" removed,
            // so "/var/mobile/" and "var/mobile" match. Reader threads call this, so the whole
            // search runs through the dispatcher.
            this.Dispatcher.Invoke(new Action(delegate
            {
                List<PropertyNodeItem> NodeList = TreeFileSystem.ItemsSource as List<PropertyNodeItem>;

                ItemsControl container = TreeFileSystem;

                foreach (PropertyNodeItem NodeItem in NodeList)
                {
                    if (NodeItem.IsJailbroken == CurrIsJailbreaked)
                    {
                        // A container exists only for items the TreeView has generated; when it is
                        // null, the search does not descend into that root.
                        TreeViewItem TreeViewContainer = container.ItemContainerGenerator.ContainerFromItem(NodeItem) as TreeViewItem;

                        if (NodeItem.Path.Replace("/", "") == filepath.Replace("/", ""))
                        {
                            this.Dispatcher.Invoke(new Action(delegate
                            {
                                // IsReadDate forces a fresh read of the node's children through
                                // NodeType.QueryIsExpandedNode; without it that read happens only when
                                // the node has no children yet. The returned node replaces the
                                // container's Header.
                                if (IsReadDate || NodeItem.Children == null || NodeItem.Children.Count == 0)
                                {
                                    IPhone ip = null;

                                    if (CurrIsJailbreaked)
                                    {
                                        ip = (IPhone)Pod.iPod.JailbreakFileSystem.GetProvider();
                                    }
                                    else
                                    {
                                        ip = (IPhone)Pod.iPod.FileSystem.GetProvider();
                                    }
                                    PropertyNodeItem item = NodeType.QueryIsExpandedNode(ip, NodeItem, NodeItem.Path, this._infinity.ToString());

                                    TreeViewContainer.Header = item;
                                }
                                TreeViewContainer.IsSelected = true;
                                TreeViewContainer.IsExpanded = true;
                                TreeViewContainer.UpdateLayout();
                            }));
                            break;
                        }

                        // Not the target: search the root's children, starting from its generated
                        // container.
                        if (TreeViewContainer != null && NodeItem.Children != null && NodeItem.Children.Count > 0)
                        {
                            SelectNodeItem(filepath, NodeItem.Children, TreeViewContainer, IsReadDate);
                        }
                    }
                }
            }));
        }

        #region 树形选中节点
        /// <summary>
        /// SelectNodeItem select TreeView item
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="NodeList"></param>
        /// <param name="container"></param>
        private void SelectNodeItem(string FilePath, List<PropertyNodeItem> NodeList, TreeViewItem container, bool IsReadDate)
        {
            // Depth-first search below a generated container. Ancestors are recognised by string
            // containment: for FilePath "/var/mobile/Media", the node "/var/mobile" is expanded on
            // the way down. The loop stops at the first child without a generated container and
            // right after the matching node.
            if (NodeList != null && NodeList.Count > 0)
            {
                foreach (PropertyNodeItem NodeItem in NodeList)
                {
                    TreeViewItem TreeViewContainer = container.ItemContainerGenerator.ContainerFromItem(NodeItem) as TreeViewItem;

                    if (TreeViewContainer == null)
                    {
                        break;
                    }
                    //folder <> this selected folder for below
                    if (NodeItem.Path.Replace("/", "") != FilePath.Replace("/", ""))
                    {
                        if (FilePath.Contains(NodeItem.Path))
                        {
                            this.Dispatcher.Invoke(new Action(
                                delegate
                                {
                                    TreeViewContainer.IsExpanded = true;
                                }));
                        }
                        //Query this next children
                        if (NodeItem.Children != null && NodeItem.Children.Count > 0)
                        {
                            SelectNodeItem(FilePath, NodeItem.Children, TreeViewContainer, IsReadDate);
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            // Same refresh as for a root match, plus an Items.Refresh so the
                            // container shows the newly read children.
                            if (IsReadDate || NodeItem.Children == null || NodeItem.Children.Count == 0)
                            {
                                IPhone ip = null;

                                if (CurrIsJailbreaked)
                                {
                                    ip = (IPhone)Pod.iPod.JailbreakFileSystem.GetProvider();
                                }
                                else
                                {
                                    ip = (IPhone)Pod.iPod.FileSystem.GetProvider();
                                }

                                PropertyNodeItem item = NodeType.QueryIsExpandedNode(ip, NodeItem, NodeItem.Path, this._infinity.ToString());

                                TreeViewContainer.Header = item;
                            }
                            TreeViewContainer.IsExpanded = true;

                            TreeViewContainer.IsSelected = true;

                            TreeViewContainer.UpdateLayout();

                            TreeViewContainer.Items.Refresh();
                        }));
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Page_PreviewKeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            object AObject = FsListBox.SelectedItem;

            StackPanel AStackPanel = AObject as StackPanel;

            if (AStackPanel != null)
            {
                UIElementCollection collection = AStackPanel.Children;
            }

            // F2 renames, Delete deletes the selection and Ctrl+A selects everything in the active
            // view; as a preview handler on the page it sees these keys before the focused
            // control.
            if (e.Key == Key.F2)
            {
                RenameSelectItem();
            }
            else if (e.Key == Key.Delete)
            {
                DeleteItems();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                if (ShowViewCase == 0)
                {
                    FsListBox.SelectAll();
                }
                else
                {
                    DgFileSystem.SelectAll();
                }
            }
        }
        /// <summary>
        /// RenameSelectItem
        /// </summary>
        private void RenameSelectItem()
        {
            // Reads the current name from the active view: the last TextBlock of the selected
            // tile, or the selected row's model together with its row container. Nothing happens
            // when no name is found or the dialog returns empty text; errors are logged.
            try
            {
                string filename = "";

                TextBlock textBlock = null;

                FileInfoModel fileModel = null;

                DataGridRow row = null;

                if (ShowViewCase == 0)
                {
                    object AObject = FsListBox.SelectedItem;

                    if (AObject != null && AObject is StackPanel)
                    {
                        StackPanel AStackPanel = AObject as StackPanel;

                        foreach (object UI in AStackPanel.Children)
                        {
                            if (UI is TextBlock)
                            {
                                textBlock = UI as TextBlock;

                                if (textBlock != null)
                                {
                                    filename = textBlock.Text;
                                }
                            }
                        }
                    }
                }
                else
                {
                    object AObject = DgFileSystem.SelectedItem;

                    if (AObject != null && AObject is FileInfoModel)
                    {
                        fileModel = AObject as FileInfoModel;

                        filename = fileModel.Name;

                        // ContainerFromItem returns null for a row without a generated container;
                        // the grid RenameFile overload then does nothing.
                        row = (DataGridRow)DgFileSystem.ItemContainerGenerator.ContainerFromItem(fileModel);
                    }
                }

                if (!string.IsNullOrEmpty(filename))
                {
                    // TextAddFrm is modal and seeded with the current name; after it closes,
                    // AddValue holds the entered text.
                    Dialog.TextAddFrm addtextFrm = new Dialog.TextAddFrm("Rename", filename);

                    StatisticsTool.SetWindowOwner(addtextFrm, this.ParentWindow);

                    addtextFrm.ShowDialog();

                    string FolderName = addtextFrm.AddValue;

                    if (!string.IsNullOrEmpty(FolderName))
                    {
                        if (ShowViewCase == 0)
                        {
                            this.RenameFile(FolderName, textBlock);
                        }
                        else
                        {
                            this.RenameFile(fileModel, row, FolderName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// textBlock_MouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Slow-click rename for tiles: a single click on the label of the tile that is already
            // selected arms FirstClick and starts a 500 ms timer thread, and a double click within
            // that time clears the flag so the rename dialog is not shown.
            object AObject = FsListBox.SelectedItem;

            if (AObject != null && AObject is StackPanel)
            {
                StackPanel AStackPanel = AObject as StackPanel;

                if (AStackPanel != null && AStackPanel.Children != null && AStackPanel.Children.Count > 0)
                {
                    TextBlock Selectblock;

                    foreach (object b in AStackPanel.Children)
                    {
                        if (b is TextBlock)
                        {
                            TextBlock textblock = sender as TextBlock;

                            Selectblock = b as TextBlock;

                            if (e.ClickCount == 1)
                            {
                                if (textblock.Text == Selectblock.Text)
                                {
                                    FirstClick = true;

                                    // The sleep runs off the UI thread so the page stays
                                    // responsive; the dialog itself has to be created through
                                    // Dispatcher.Invoke.
                                    ThreadStart ts = new ThreadStart(delegate()
                                    {
                                        Thread.Sleep(500);
                                        if (FirstClick)
                                        {
                                            this.Dispatcher.Invoke(new Action(delegate()
                                            {
                                                Dialog.TextAddFrm addtextFrm = new Dialog.TextAddFrm("Rename", textblock.Text);

                                                StatisticsTool.SetWindowOwner(addtextFrm, this.ParentWindow);

                                                addtextFrm.ShowDialog();

                                                string FolderName = addtextFrm.AddValue;
                                                // RenameFile ignores an empty or cancelled result,
                                                // so closing the dialog without text leaves the tile
                                                // as it was.
                                                RenameFile(FolderName, textblock);
                                            }));
                                        }
                                    });

                                    Thread thread = new Thread(ts);
                                    thread.Start();
                                    break;
                                }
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
        /// <summary>
        /// RenameFile
        /// </summary>
        /// <param name="FolderName"></param>
        /// <param name="textblock"></param>
        private void RenameFile(string FolderName, TextBlock textblock)
        {
            // Renames on the device, then updates the label's text, stored path and tooltip so
            // later operations use the new path. The new path is the old path's parent folder
            // followed by the new name: "/Docs/a.txt" with a.txt renamed to b.txt gives
            // "/Docs/b.txt".
            if (!string.IsNullOrEmpty(FolderName) && textblock != null)
            {
                string OldFilePath = textblock.Tag != null ? textblock.Tag.ToString() : "";

                string NewFilePath = GetPrantPath(OldFilePath) + FolderName;

                if (!string.IsNullOrEmpty(OldFilePath) && !string.IsNullOrEmpty(NewFilePath))
                {
                    // CurrIsJailbreaked picks the file system, matching the one the tile was
                    // listed from.
                    if (CurrIsJailbreaked)
                    {
                        Pod.iPod.JailbreakFileSystem.Rename(OldFilePath, NewFilePath);
                    }
                    else
                    {
                        Pod.FileSystem.Rename(OldFilePath, NewFilePath);
                    }

                    textblock.Text = FolderName;

                    textblock.Tag = NewFilePath;

                    textblock.ToolTip = FolderName;
                }
            }
        }

        /// <summary>
        /// Same rename for a grid row: the device is renamed first, then the row's model is updated
        /// in place so the cells show the new name and later operations use the new path. An
        /// exception from the device call is logged and leaves the row unchanged.
        /// </summary>
        private void RenameFile(FileInfoModel FileInfo, DataGridRow GridRow, string FolderName)
        {
            try
            {
                if (FileInfo != null && GridRow != null)
                {
                    string OldFilePath = FileInfo.Path != null ? FileInfo.Path : "";

                    string NewFilePath = GetPrantPath(OldFilePath) + FolderName;

                    if (!string.IsNullOrEmpty(OldFilePath) && !string.IsNullOrEmpty(NewFilePath))
                    {
                        if (CurrIsJailbreaked)
                        {
                            Pod.iPod.JailbreakFileSystem.Rename(OldFilePath, NewFilePath);
                        }
                        else
                        {
                            Pod.FileSystem.Rename(OldFilePath, NewFilePath);
                        }

                        // The model is taken from the row container rather than from the caller,
                        // then given back to the row so the row shows the updated Name.
                        FileInfoModel uptateFile = GridRow.Item as FileInfoModel;

                        uptateFile.Name = FolderName;

                        uptateFile.Path = NewFilePath;

                        GridRow.Item = uptateFile;
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        #region Show File Directory

        /// <summary>
        /// ShowFileDirectory
        /// </summary>
        /// <param name="CurrPath"></param>
        /// <param name="IsIos"></param>
        /// <param name="IsJailbreaked"></param>
        private void ShowFileDirectory(string CurrPath, bool IsIos, bool IsJailbreaked)
        {
            // Produces two forms of the path: display text for the address bar and a value kept in
            // its Tag. Doubled slashes are collapsed first. On the regular file system the drive
            // letter is replaced by "/" for display, and the Tag gets the drive letter back
            // through Path.Combine after one leading slash is removed; jailbroken paths are shown
            // and stored unchanged.
            if (!string.IsNullOrEmpty(CurrPath))
            {
                CurrPath = CurrPath.Replace("//", "/");

                StringBuilder RootDirectory = new StringBuilder();

                if (!IsJailbreaked)
                {
                    CurrPath = CurrPath.Replace(Pod.FileSystem.DriveLetter, "/");
                }
                RootDirectory.Append(CurrPath);

                if (!IsJailbreaked)
                {
                    int first = CurrPath.IndexOf("/");
                    if (first == 0)
                    {
                        CurrPath = CurrPath.Remove(0, 1);
                    }
                    CurrPath = System.IO.Path.Combine(Pod.FileSystem.DriveLetter, CurrPath);
                }

                // Reader threads call this, so the address bar is set through the dispatcher.
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    TxtAddressName.Text = RootDirectory.ToString();

                    this.TxtAddressName.Tag = CurrPath;
                }));
            }
        }
        #endregion

        /// <summary>
        /// Panel_MouseLeftButtonUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Panel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // For a tree header panel, reads the node bound to its TextBlock. A node with no
            // loaded children whose folder NodeType.CheckIsExistChiled reports true for is loaded
            // asynchronously with the hook installed; every other node, including a null one, is
            // sent to GetFileInfo, which ignores null.
            if (sender is StackPanel)
            {
                StackPanel panel = sender as StackPanel;

                if (panel != null && panel.Children != null)
                {
                    UIElementCollection collection = panel.Children;

                    foreach (object obj in collection)
                    {
                        if (obj is TextBlock)
                        {
                            TextBlock text = (TextBlock)obj;

                            PropertyNodeItem NodeItem = text.DataContext as PropertyNodeItem;

                            panel.Cursor = Cursors.Wait;

                            if (NodeItem != null)
                            {
                                if (NodeItem.Children == null || NodeItem.Children.Count == 0)
                                {
                                    if (NodeType.CheckIsExistChiled(GetIPhone(NodeItem.IsJailbroken), NodeItem.Path))
                                    {
                                        // OnComplete removes this hook once the asynchronous read
                                        // finishes.
                                        hook.InstallHook(HocyHook.KeyAndMouse, false);
                                     
                                        ReadFileSytem(text);
                                    }
                                    else
                                    {
                                        GetFileInfo(NodeItem);
                                    }
                                }
                                else
                                {
                                    GetFileInfo(NodeItem);
                                }
                            }
                            else
                            {
                                GetFileInfo(NodeItem);
                            }
                            panel.Cursor = Cursors.Arrow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetFileInfo
        /// </summary>
        /// <param name="NodeItem"></param>
        private void GetFileInfo(PropertyNodeItem NodeItem)
        {
            // Lists a node's folder in whichever view is active, using the node's own IsJailbroken
            // flag rather than CurrIsJailbreaked.
            if (NodeItem != null)
            {
                if (ShowViewCase == 0)
                {
                    GetFileSystemListBox(NodeItem.Path, NodeItem.IsJailbroken);
                }
                else
                {
                    GetFileSystemDataGrid(NodeItem.Path, NodeItem.IsJailbroken);
                }
            }
        }

        /// <summary>
        /// ReadFileSystemNode
        /// </summary>
        /// <param name="selectNodeItem"></param>
        public void ReadFileSystemNode(PropertyNodeItem selectNodeItem)
        {
            // Loads the node's children through NodeType.AddFileSystem and lists its contents in
            // the active view, all on the UI thread; when already on that thread, Invoke runs the
            // delegate at once. Errors are shown in a modal message dialog instead of being
            // logged.
            this.Dispatcher.Invoke(new Action(delegate
            {
                selectNodeItem.IsExpanded = true;
                selectNodeItem.IsSelected = true;
                try
                {
                    if (selectNodeItem != null)
                    {
                        NodeType.AddFileSystem(Pod, selectNodeItem, selectNodeItem.Path, this._infinity.ToString());

                        this.TreeFileSystem.Items.Refresh();

                        if (ShowViewCase == 0 )
                        {
                            GetFileSystemListBox(selectNodeItem.Path, selectNodeItem.IsJailbroken);
                        }
                        else
                        {
                            GetFileSystemDataGrid(selectNodeItem.Path, selectNodeItem.IsJailbroken);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dialog.MessageFrm msgfrm = new Dialog.MessageFrm(ex.Message, false);

                    StatisticsTool.SetWindowOwner(msgfrm, this.ParentWindow);

                    msgfrm.ShowDialog();
                }
            }));
        }

        /// <summary>
        /// ReadFileSystemNode
        /// </summary>
        /// <param name="selectNodeItem"></param>
        /// <param name="GetDepth">Get Depth 0:Only CurrNode 1:Get CurrentNode and Child Node</param>
        public void ReadFileSystemNode(PropertyNodeItem selectNodeItem, int GetDepth)
        {
            // Like the one-argument form, but AppendNode also loads one more level when the depth
            // is not 0, and the folder is not relisted while IsDelete is true. Page_Loaded calls
            // this with depth 1.
            this.Dispatcher.Invoke(new Action(delegate
            {
                selectNodeItem.IsExpanded = true;
                selectNodeItem.IsSelected = true;
                try
                {
                    PropertyNodeItem nodeItem = NodeType.AddFileSystem(Pod, selectNodeItem, selectNodeItem.Path, this._infinity.ToString());

                    AppendNode(GetDepth, nodeItem);

                    this.TreeFileSystem.Items.Refresh();

                    if (!IsDelete)
                    {
                        if (ShowViewCase == 0)
                        {
                            GetFileSystemListBox(selectNodeItem.Path, selectNodeItem.IsJailbroken);
                        }
                        else
                        {
                            GetFileSystemDataGrid(selectNodeItem.Path, selectNodeItem.IsJailbroken);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dialog.MessageFrm msgfrm = new Dialog.MessageFrm(ex.Message, false);

                    StatisticsTool.SetWindowOwner(msgfrm, this.ParentWindow);

                    msgfrm.ShowDialog();
                }
            }));
        }

        /// <summary>
        /// Any non-zero depth loads exactly one more level: each child of the returned node gets
        /// its own children read. Depth 2 or more behaves like 1; a null node or child list is
        /// skipped.
        /// </summary>
        private void AppendNode(int GetDepth, PropertyNodeItem NodeItem)
        {
            if (GetDepth != 0)
            {
                if (NodeItem != null && NodeItem.Children != null)
                {
                    foreach (PropertyNodeItem child in NodeItem.Children)
                    {
                        NodeType.AddFileSystem(Pod, child, child.Path, this._infinity.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Tree-only refresh of a node: its children are reloaded and it is selected and expanded,
        /// but neither view nor the address bar changes.
        /// </summary>
        public void ReadFileNoListBox(PropertyNodeItem selectNodeItem)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                selectNodeItem.IsExpanded = true;

                selectNodeItem.IsSelected = true;

                NodeType.AddFileSystem(Pod, selectNodeItem, selectNodeItem.Path, this._infinity.ToString());

                this.TreeFileSystem.Items.Refresh();
            }));
        }

        /// <summary>
        /// Reload Media infomation again
        /// </summary>
        /// <param name="CurrNode"></param>
        private void ReloadMediaInfo(PropertyNodeItem CurrNode)
        {
            // Reloading a node means rereading its children and relisting it through the
            // one-argument ReadFileSystemNode.
            ReadFileSystemNode(CurrNode);
        }

        #region 节点属性

        /// <summary>
        /// ClearIsSelect
        /// </summary>
        /// <param name="CurrNode"></param>
        /// <param name="NodeList"></param>
        private void ClearIsSelect(PropertyNodeItem CurrNode, List<PropertyNodeItem> NodeList)
        {
            // Recursively deselects every node except CurrNode; every visited node must have a
            // non-null Children list, since Count is read without a check.
            foreach (PropertyNodeItem nodeItem in NodeList)
            {
                if (nodeItem != CurrNode)
                {
                    nodeItem.IsSelected = false;
                }
                if (nodeItem.Children.Count > 0)
                {
                    ClearIsSelect(CurrNode, nodeItem.Children);
                }
            }
        }
        #endregion

        #region 读取文件系统

        /// <summary>
        /// Read IOS File System
        /// </summary>
        /// <param name="block"></param>
        private void ReadFileSytem(TextBlock block)
        {
            //通过异步方式读取文件系统
            //1.定义异步读取的格式,并定义完成后的回调方式
            FuncDicHanlder dicFunc = new FuncDicHanlder(ThreadFunc);

            // BeginInvoke below runs ThreadFunc on a thread-pool thread and calls OnComplete there
            // when it returns, so this method returns at once.
            AsyncCallback asyncCallback = new AsyncCallback(OnComplete);

            //2.调用异步方法
            dicFunc.BeginInvoke(block, asyncCallback, null);
        }
        /// <summary>
        /// Signature used only to run ThreadFunc asynchronously; ThreadFunc always returns 0, so
        /// the result carries nothing.
        /// </summary>
        private delegate int FuncDicHanlder(TextBlock block);
        /// <summary>
        /// Started on a pool thread, but all of its work is marshalled back onto the UI thread. A
        /// node whose Children list exists and is empty has the other selections cleared and its
        /// children loaded through ReloadMediaInfo; a node with children, or with a null list, is
        /// just listed.
        /// </summary>
        private int ThreadFunc(TextBlock block)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                if (block.DataContext is PropertyNodeItem)
                {
                    IsDelete = false;

                    PropertyNodeItem selectNodeItem = (PropertyNodeItem)block.DataContext;

                    CurrSelectNodeItem = selectNodeItem;

                    if (selectNodeItem.Children != null && selectNodeItem.Children.Count == 0)
                    {
                        ICollectionView view = CollectionViewSource.GetDefaultView(this.TreeFileSystem.ItemsSource);

                        List<PropertyNodeItem> nodeList = new List<PropertyNodeItem>();

                        if (view.SourceCollection is List<PropertyNodeItem>)
                        {
                            nodeList = (List<PropertyNodeItem>)view.SourceCollection;
                            ClearIsSelect(selectNodeItem, nodeList);
                        }
                        ReloadMediaInfo(selectNodeItem);
                    }
                    else
                    {
                        if (ShowViewCase == 0)
                        {
                            GetFileSystemListBox(selectNodeItem.Path, selectNodeItem.IsJailbroken);
                        }
                        else
                        {
                            GetFileSystemDataGrid(selectNodeItem.Path, selectNodeItem.IsJailbroken);
                        }
                    }
                }
                // The label's cursor is reset whatever kind of data context the block had.
                block.Cursor = Cursors.Arrow;
            }));
            return 0;
        }
        /// <summary>
        /// 读取文件系统完成回调
        /// </summary>
        /// <param name="Result"></param>
        private void OnComplete(IAsyncResult Result)
        {
            // Runs on the pool thread after ThreadFunc returns; re-enables the tree and removes
            // the hook on the UI thread.
            System.Runtime.Remoting.Messaging.AsyncResult asyncResult = (System.Runtime.Remoting.Messaging.AsyncResult)Result;

            FuncDicHanlder dicFunc = (FuncDicHanlder)asyncResult.AsyncDelegate;

            this.Dispatcher.Invoke(new Action(delegate()
            {
                TreeFileSystem.IsEnabled = true;
                hook.UnInstallHook();
            }));
        }

        #endregion

        /// <summary>
        /// GetPrantPath
        /// </summary>
        /// <param name="UpLevelPath"></param>
        /// <returns></returns>
        private string GetPrantPath(string UpLevelPath)
        {
            // Drops one trailing "/" and cuts after the last remaining one, keeping that slash.
            // Example: "/var/mobile/" becomes "/var/mobile" and then "/var/"; "/var" gives "/"; a
            // path with no "/" is returned unchanged.
            string yesPath = "";

            yesPath = CheckLast(UpLevelPath, "/");

            int result = yesPath.LastIndexOf("/");

            if (result != -1)
            {
                yesPath = yesPath.Substring(0, result + 1);
            }
            return yesPath;
        }
        /// <summary>
        /// BtnUpLevel_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUpLevel_Click(object sender, RoutedEventArgs e)
        {
            // At a root, the drive letter for the regular file system or "/" for the jailbroken
            // one, the current folder is reloaded instead of going higher. Backslashes, which a
            // Path.Combine result can contain, are turned into "/" before the read.
            string UpPath = "";

            if (!string.IsNullOrEmpty(UpLevelPath))
            {
                if (!CurrIsJailbreaked)
                {
                    if (UpLevelPath != Pod.FileSystem.DriveLetter)
                    {
                        UpPath = GetPrantPath(UpLevelPath);
                    }
                    else
                    {
                        UpPath = UpLevelPath;
                    }
                }
                else
                {
                    if (UpLevelPath != "/")
                    {
                        UpPath = GetPrantPath(UpLevelPath);
                    }
                    else
                    {
                        UpPath = UpLevelPath;
                    }
                }
                if (!string.IsNullOrEmpty(UpPath))
                {
                    UpPath = UpPath.Replace("\\", "/");
                    ShieldedBorder.Visibility = Visibility.Visible;
                    this.BorderLoading.Visibility = Visibility.Visible;

                    if (ReadFileSystemThread != null)
                    {
                        StartReadFileThread(UpPath);
                    }
                    else
                    {
                        if (ReadFileSystemThread.ThreadState != ThreadState.Running)
                        {
                            StartReadFileThread(UpPath);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// StartReadFileThread
        /// </summary>
        /// <param name="path"></param>
        private void StartReadFileThread(string path)
        {
            // The tree is synced without a fresh child read (IsReadDate false), so children
            // already loaded are kept; then the active view is relisted from this same thread.
            ReadFileSystemThread = new Thread(() =>
            {
                QueryTreeViewItem(path, false);

                if (ShowViewCase == 0)
                {
                    GetFileSystemListBox(path, CurrIsJailbreaked);
                }
                else
                {
                    GetFileSystemDataGrid(path, CurrIsJailbreaked);
                }
            });

            ReadFileSystemThread.Start();
        }

        /// <summary>
        /// 判断最后是否带有检测字符
        /// </summary>
        /// <param name="path"></param>
        /// <param name="checkobject"></param>
        /// <returns></returns>
        private string CheckLast(string path, string checkobject)
        {
            // Strips one trailing occurrence only: "a/b/" becomes "a/b", "a/b//" becomes "a/b/",
            // and a path not ending in checkobject is returned as is.
            int result = path.LastIndexOf(checkobject);

            if (result != -1)
            {
                if (result == path.Length - 1)
                {
                    path = path.Substring(0, result);
                }
                return path;
            }

            return path;
        }

        /// <summary>
        /// 切换Tile视图和Details视图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Left click opens the Tiles/Details menu anchored below the button. This menu is also
            // the border's ContextMenu, and the right-button handler hides it, so the left-button
            // handler must make it visible again before opening it.
            MenuView.Visibility = Visibility.Visible;

            MenuView.PlacementTarget = BorderView;

            MenuView.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            MenuView.IsOpen = true;
        }

        private void BorderView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MenuView.Visibility = Visibility.Hidden;
        }

        private void MenuItem_Tiles_Click(object sender, RoutedEventArgs e)
        {
            // Switching happens only when a tree node is selected; the node's IsJailbroken flag,
            // not CurrIsJailbreaked, picks the file system used to relist UpLevelPath.
            PropertyNodeItem selectNodeItem = null;

            if (this.TreeFileSystem.SelectedItem != null)
            {
                if (this.TreeFileSystem.SelectedItem is PropertyNodeItem)
                {
                    selectNodeItem = this.TreeFileSystem.SelectedItem as PropertyNodeItem;

                    if (selectNodeItem != null)
                    {
                        FsListBox.Visibility = Visibility.Visible;
                        DgFileSystem.Visibility = Visibility.Hidden;
                        ShowViewCase = 0;

                        GetFileSystemListBox(UpLevelPath, selectNodeItem.IsJailbroken);
                    }
                }
            }
        }

        private void MenuItem_Detils_Click(object sender, RoutedEventArgs e)
        {
            PropertyNodeItem selectNodeItem = null;

            if (this.TreeFileSystem.SelectedItem != null)
            {
                if (this.TreeFileSystem.SelectedItem is PropertyNodeItem)
                {
                    selectNodeItem = this.TreeFileSystem.SelectedItem as PropertyNodeItem;

                    if (selectNodeItem != null)
                    {
                        // Both views share the same grid cell; only one is visible at a time, and
                        // ShowViewCase records which.
                        FsListBox.Visibility = Visibility.Hidden;

                        DgFileSystem.Visibility = Visibility.Visible;

                        ShowViewCase = 1;

                        GetFileSystemDataGrid(UpLevelPath, selectNodeItem.IsJailbroken);
                    }
                }
            }
        }

        /// <summary>
        /// 导入功能项,弹出文件夹选择或文件选择上下文菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Import_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same arrangement as the View button: left click opens the import menu below the
            // button, right click hides it as the border's ContextMenu.
            MenuImport.Visibility = Visibility.Visible;

            MenuImport.PlacementTarget = Import;

            MenuImport.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            MenuImport.IsOpen = true;
        }

        private void Import_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MenuImport.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 导入文件到当前的文件系统
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Files_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Multiselect lets several files go in one import. ShowDialog here returns bool?,
                // whose Value is false on cancel, and the import starts only while a folder is
                // shown.
                OpenFileDialog diglog = new OpenFileDialog();

                diglog.Multiselect = true;

                if (diglog.ShowDialog().Value && !string.IsNullOrEmpty(UpLevelPath))
                {
                    // FileSystemImporter receives this page and the owner window and runs inside a
                    // modal ProgressFrm; this method returns only after that dialog closes.
                    AbstractProgress FileSystemImporter = new FileSystemImporter(_infinity.ToString(), diglog.FileNames.ToList(),
                        UpLevelPath, this, ParentWindow, CurrIsJailbreaked);

                    ProgressFrm fileSystemImportProgress = new ProgressFrm(FileSystemImporter, this);
                    StatisticsTool.SetWindowOwner(fileSystemImportProgress, this.ParentWindow);
                    fileSystemImportProgress.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// 导入文件夹到当前的文件系统
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Folders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Imports the chosen folder as a single entry into UpLevelPath.
                System.Windows.Forms.FolderBrowserDialog diglog = new System.Windows.Forms.FolderBrowserDialog();

                System.Windows.Forms.DialogResult result = diglog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(UpLevelPath))
                {
                    List<string> FileNames = new List<string>();

                    FileNames.Add(diglog.SelectedPath);
                    // Doubled slashes are collapsed in the UpLevelPath field itself, so the change
                    // persists for later operations.
                    UpLevelPath = UpLevelPath.Replace("//", "/");
                    AbstractProgress FileSystemImporter = new FileSystemImporter(_infinity.ToString(), FileNames,
                        UpLevelPath, this, ParentWindow, CurrIsJailbreaked);

                    ProgressFrm fileSystemImportProgress = new ProgressFrm(FileSystemImporter, this);
                    StatisticsTool.SetWindowOwner(fileSystemImportProgress, this.ParentWindow);
                    fileSystemImportProgress.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// CreateFileToPanel
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="fileType"></param>
        /// <param name="FilePath"></param>
        /// <param name="FileSize"></param>
        public void CreateFileToPanel(string FileName, FileType fileType, string FilePath, long FileSize)
        {
            // Public entry that adds one new entry to the current view without rereading the
            // device; other threads can call it because the whole body runs through the
            // dispatcher.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                IPhoneFileInfo FileInfomation = new IPhoneFileInfo();

                FileInfomation.Name = FileName;
                FileInfomation.Path = FilePath;
                FileInfomation.Size = FileSize;
                FileInfomation.Type = fileType;

                if (ShowViewCase == 0)
                {
                    // IsNewFolder true makes CreateContentView append the tile itself; the
                    // DataContext is set afterwards so export and delete can read the entry.
                    StackPanel contentView = CreateContentView(FileName, fileType, FilePath, true, false);

                    contentView.DataContext = FileInfomation;
                }
                else
                {
                    FileInfoModel FileModel = CreateFileModel(FileInfomation);

                    if (DgFileSystem.ItemsSource != null)
                    {
                        // Rows are added to the bound List, which raises no notifications, so
                        // Items.Refresh redraws the grid. With no list bound yet, the row is not
                        // kept.
                        List<FileInfoModel> FileModelList = DgFileSystem.ItemsSource as List<FileInfoModel>;
                        FileModelList.Add(FileModel);
                    }
                    DgFileSystem.Items.Refresh();
                }

                // New folders also get a tree node under the path of the selected tree node.
                if (fileType == FileType.Directory)
                {
                    if (TreeFileSystem.SelectedItem != null)
                    {
                        if (TreeFileSystem.SelectedItem is PropertyNodeItem)
                        {
                            PropertyNodeItem CurrNode = TreeFileSystem.SelectedItem as PropertyNodeItem;

                            QueryCreateTreeViewItem(CurrNode.Path, FileName, FilePath);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// RefrushDate
        /// </summary>
        private void RefrushDate(string RefrushPath,bool IsRead)
        {
            // Shows the overlay and runs Refrush on a new reader thread; the overlay is hidden by
            // the listing code once the read ends.
            ShieldedBorder.Visibility = Visibility.Visible;
            this.BorderLoading.Visibility = Visibility.Visible;

            if (ReadFileSystemThread != null || ReadFileSystemThread.ThreadState == ThreadState.Stopped)
            {
                ReadFileSystemThread = new Thread(()=> { Refrush(RefrushPath); });
                ReadFileSystemThread.Start();
            }
            else if (ReadFileSystemThread.ThreadState != ThreadState.Running)
            {
                Refrush(RefrushPath);
            }

        }

        /// <summary>
        /// The tree is matched against UpLevelPath with a fresh child read (IsReadDate true), while
        /// the view lists RefrushPath; the reload buttons pass the selected tree node's path.
        /// </summary>
        private void Refrush(string RefrushPath)
        {   
            QueryTreeViewItem(UpLevelPath, true);

            if (ShowViewCase == 0)
            {
                GetFileSystemListBox(RefrushPath, CurrIsJailbreaked);
            }
            else
            {
                GetFileSystemDataGrid(RefrushPath, CurrIsJailbreaked);
            }
        }

        /// <summary>
        /// 导出动作,弹出确认对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderExport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExportFile();
        }

        /// <summary>
        /// 导出文件
        /// </summary>
        private void ExportFile()
        {
            // Exports the active view's selection to a local folder picked by the user; with no
            // selection, or no device key, a no-selection message appears instead.
            try
            {
                IList SelectList = null;

                if (ShowViewCase == 0)
                {
                   SelectList = FsListBox.SelectedItems;
                }
                else
                {
                   SelectList = DgFileSystem.SelectedItems;
                }

                string exportPath = "";

                if (this._infinity != null && SelectList != null && SelectList.Count > 0)
                {
                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                    // A cancelled dialog leaves SelectedPath empty, which ends the export before
                    // anything is started.
                    dialog.ShowDialog();

                    if (dialog.SelectedPath != string.Empty)
                    {
                        exportPath = dialog.SelectedPath;
                    }

                    if (string.IsNullOrEmpty(exportPath)) return;

                    List<PropertyNodeItem> FileSystemList = GetSelectFileSystemInfo(SelectList);

                    // FileSystemExporter copies from the jailbroken or regular file system
                    // according to CurrIsJailbreaked, inside a modal ProgressFrm.
                    AbstractProgress FileExportProgress = new FileSystemExporter(_infinity.ToString(), exportPath, FileSystemList, CurrIsJailbreaked);

                    ProgressFrm fileExportProgressDia = new ProgressFrm(FileExportProgress);
                    StatisticsTool.SetWindowOwner(fileExportProgressDia, this.ParentWindow);
                    fileExportProgressDia.ShowDialog();
                }
                else
                {
                    StatisticsTool.NoSelectMessage(this.ParentWindow);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// GetSelectFileSystemInfo
        /// </summary>
        /// <param name="SelectList"></param>
        /// <returns></returns>
        private List<PropertyNodeItem> GetSelectFileSystemInfo(IList SelectList)
        {
            // Turns the selection into PropertyNodeItem entries carrying only Path, Name and
            // IsFolder. In tile view every selected item must be a StackPanel with an
            // IPhoneFileInfo DataContext; in grid view directories are found by comparing the Type
            // string with FileType.Directory's name, as CreateFileModel stores it.
            List<PropertyNodeItem> SystemList = new List<PropertyNodeItem>();

            if (ShowViewCase == 0)
            {
                foreach (StackPanel panel in SelectList)
                {
                    IPhoneFileInfo FileInfo = panel.DataContext as IPhoneFileInfo;

                    PropertyNodeItem systemitem = new PropertyNodeItem();
                    systemitem.Path = FileInfo.Path;
                    systemitem.Name = FileInfo.Name;

                    if (FileInfo.Type == FileType.Directory)
                    {
                        systemitem.IsFolder = true;
                    }
                    SystemList.Add(systemitem);
                }
            }
            else
            {
                foreach (FileInfoModel item in SelectList)
                {
                    PropertyNodeItem systemitem = new PropertyNodeItem();
                    systemitem.Path = item.Path;
                    systemitem.Name = item.Name;

                    if (item.Type == FileType.Directory.ToString())
                    {
                        systemitem.IsFolder = true;
                    }
                    SystemList.Add(systemitem);
                }
            }
           
            return SystemList;
        }
        /// <summary>
        /// 删除文件系统
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeleteItems();
        }
        /// <summary>
        /// DeleteItem
        /// </summary>
        private void DeleteItems()
        {
            // Asks for confirmation using two resource messages, then passes the selection to
            // DeleteFileData; with nothing selected a no-selection message appears. Errors are
            // logged.
            try
            {
                IList SelectList = null;

                if (ShowViewCase == 0)
                {
                    SelectList = FsListBox.SelectedItems;
                }
                else
                {
                    SelectList = DgFileSystem.SelectedItems;
                }

                if (SelectList != null && SelectList.Count > 0)
                {
                    ResourceHelper reshelper = ResourceHelper.getInstence();

                    string mesConfirm = reshelper.GetMessage("ITIP010");

                    string reTips = reshelper.GetMessage("ITIP004");

                    ConfirmFrm confirmDia = new ConfirmFrm(mesConfirm, reTips, ConfirmButton.OKCancel, ConfirmIcon.Information);
                    StatisticsTool.SetWindowOwner(confirmDia, this.ParentWindow);
                    confirmDia.ShowDialog();

                    if (confirmDia.FirmResult)
                    {
                        DeleteFileData(SelectList, reshelper);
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
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// 删除操作执行删除文件系统
        /// </summary>
        /// <param name="FileSystemList"></param>
        /// <param name="reshelper"></param>
        private void DeleteFileData(IList FileSystemList, ResourceHelper reshelper)
        {
            // Splits the selection into DeleteFiles entries (path plus file or directory type),
            // the UI objects to remove afterwards (tiles or row models) and the folders whose tree
            // nodes must go. A folder whose lower-cased name equals storageName needs an extra OK;
            // declining sets IsReady to false, after which no further tiles or rows are queued for
            // removal from the view.
            try
            {
                bool IsReady = true;

                List<DeleteFiles> DeletePath = new List<DeleteFiles>();

                List<IPhoneFileInfo> DeleteFolder = new List<IPhoneFileInfo>(); 

                if (ShowViewCase == 0)
                {
                    List<StackPanel> DeletePanel = new List<StackPanel>();
                    foreach (StackPanel panel in FileSystemList)
                    {
                        // Only panels whose Tag is a FileType are taken; the first TextBlock
                        // supplies the device path from its Tag.
                        if (panel.Tag is FileType)
                        {
                            foreach (object view in panel.Children)
                            {
                                if (view is TextBlock)
                                {
                                    TextBlock block = view as TextBlock;

                                    if (block != null)
                                    {
                                        DeleteFiles delefile = new DeleteFiles();
                                        FileType fileType = (FileType)panel.Tag;
                                        if (fileType.ToString() == FileType.Directory.ToString())
                                        {
                                            string path = block.Tag.ToString();

                                            if (block.Text.ToLower() == storageName)
                                            {
                                                string message = reshelper.GetMessage("ITIP059");

                                                Dialog.ConfirmFrm confirmdilog = new Dialog.ConfirmFrm(message, "Tips", ConfirmButton.OKCancel);

                                                StatisticsTool.SetWindowOwner(confirmdilog, this.ParentWindow);

                                                confirmdilog.ShowDialog();

                                                if (!confirmdilog.FirmResult)
                                                {
                                                    IsReady = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    delefile.Filespath = path;
                                                    delefile.Filetype = FileType.Directory;
                                                    DeletePath.Add(delefile);
                                                }
                                            }
                                            if (!IsReady)
                                            {
                                                break;
                                            }
                                            delefile.Filespath = path;
                                            delefile.Filetype = FileType.Directory;
                                            DeletePath.Add(delefile);

                                            // The tile's own IPhoneFileInfo is kept so the tree
                                            // update can find the folder's node by path.
                                            IPhoneFileInfo FileInfo = panel.DataContext as IPhoneFileInfo;

                                            DeleteFolder.Add(FileInfo);

                                            break;
                                        }
                                        else
                                        {
                                            delefile.Filespath = block.Tag.ToString();
                                            delefile.Filetype = FileType.File;
                                            DeletePath.Add(delefile);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        if (IsReady)
                        {
                            DeletePanel.Add(panel);
                        }
                    }
                   
                  
                    // Tiles go to the shared delete routine with DeleteObject.ListBox and no
                    // models, so the completion handler knows to remove StackPanels.
                    DeleteFoldersOrFiles(DeletePath, CurrIsJailbreaked, DeletePanel, null, DeleteObject.ListBox,DeleteFolder);
                }
                else
                {
                    if (DgFileSystem.ItemsSource != null)
                    {
                        DeleteFolder.Clear();

                        List<FileInfoModel> DeleteModel = new List<FileInfoModel>();

                        foreach (FileInfoModel FileModel in FileSystemList)
                        {
                            DeleteFiles delefile = new DeleteFiles();
                            if (FileModel.Type == FileType.Directory.ToString())
                            {
                                if (FileModel.Name.ToLower() == storageName)
                                {
                                    string message = reshelper.GetMessage("ITIP059");

                                    Dialog.ConfirmFrm confirmdilog = new Dialog.ConfirmFrm(message, "Tips", ConfirmButton.OKCancel);

                                    StatisticsTool.SetWindowOwner(confirmdilog, this.ParentWindow);

                                    confirmdilog.ShowDialog();

                                    if (!confirmdilog.FirmResult)
                                    {
                                        IsReady = false;
                                        break;
                                    }
                                    else
                                    {
                                        delefile.Filespath = FileModel.Path;
                                        delefile.Filetype = FileType.Directory;
                                        DeletePath.Add(delefile);
                                    }
                                }
                                if (IsReady)
                                {
                                    delefile.Filespath = FileModel.Path;
                                    delefile.Filetype = FileType.Directory;
                                    DeletePath.Add(delefile);

                                    // A minimal IPhoneFileInfo with name and path is enough,
                                    // because the tree update matches nodes by path only.
                                    IPhoneFileInfo temoinfo = new IPhoneFileInfo();
                                    temoinfo.Name = FileModel.Name;
                                    temoinfo.Path = FileModel.Path;

                                    DeleteFolder.Add(temoinfo);
                                }
                            }
                            else
                            {
                                delefile.Filespath = FileModel.Path;
                                delefile.Filetype = FileType.File;
                                DeletePath.Add(delefile);
                            }
                            if (IsReady)
                            {
                                DeleteModel.Add(FileModel);
                            }
                        }
                        // Rows go to the shared delete routine with DeleteObject.DataGrid and no
                        // panels, so the completion handler removes models from the bound list.
                        DeleteFoldersOrFiles(DeletePath, CurrIsJailbreaked, null, DeleteModel, DeleteObject.DataGrid, DeleteFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// 删除文件或文件夹
        /// </summary>
        /// <param name="DeletePath">文件路径</param>
        /// <param name="IsJailbreaked">是否越狱</param>
        /// <param name="DeletePanel">删除文件面板对象</param>
        private void DeleteFoldersOrFiles(List<DeleteFiles> DeletePath, bool IsJailbreaked, List<StackPanel> DeletePanel,
            List<FileInfoModel> DeleteModel, DeleteObject deleteobj, List<IPhoneFileInfo> DeleteFolder)
        {
            // Wraps the deletion in a DeleteFileSystem procedure run by a modal MessageFrm; when
            // it reports success, delFilesDiag_CompleteFsSuccessEvent updates the views.
            AbstractProcedure fileCover = new DeleteFileSystem(Pod, DeletePath, IsJailbreaked, deleteobj, DeletePanel, DeleteModel, DeleteFolder);

            delFilesDiag = new MessageFrm(fileCover, false);
             
            delFilesDiag.CompleteFsSuccessEvent += new MessageFrm.CompleteFsSuccessHandle(delFilesDiag_CompleteFsSuccessEvent);

            StatisticsTool.SetWindowOwner(delFilesDiag, this.ParentWindow);

            delFilesDiag.ShowDialog();
        }

        /// <summary>
        /// Kept in a field so the completion handler can close the delete dialog it was raised
        /// from.
        /// </summary>
        private MessageFrm delFilesDiag = null;
        /// <summary>
        /// delFilesDiag_CompleteFsSuccessEvent
        /// </summary>
        /// <param name="UpdateDate"></param>
        /// <param name="DeleteObject"></param>
        private void delFilesDiag_CompleteFsSuccessEvent(object UpdateDate, DeleteObject DeleteObject,List<IPhoneFileInfo>DeleteFolder)
        {
            // May be raised off the UI thread, so everything runs through the dispatcher.
            // UpdateDate carries a List<StackPanel> for tile view or a List<FileInfoModel> for
            // grid view, as DeleteObject says; the deleted items leave the view, their folders
            // leave the tree, and the dialog is closed last.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                if (UpdateDate != null)
                {
                   if(DeleteObject == DeleteObject.ListBox)
                   {
                       List<StackPanel> DeleteList = UpdateDate as List<StackPanel>;

                       if (DeleteList != null && DeleteList.Count > 0)
                       {
                           foreach (StackPanel panel in DeleteList)
                           {
                               FsListBox.Items.Remove(panel);
                           }
                       }
                       if (DeleteFolder != null && DeleteFolder.Count > 0)
                       {
                           updateTreeView(DeleteFolder);
                       }
                   }
                   else
                   {
                       List<FileInfoModel> DeleteList = UpdateDate as List<FileInfoModel>;

                       if (DeleteList != null && DeleteList.Count > 0)
                       {
                           List<FileInfoModel> FileModelList = DgFileSystem.ItemsSource as List<FileInfoModel>;

                           if (FileModelList != null && FileModelList.Count > 0)
                           {
                               foreach (FileInfoModel model in DeleteList)
                               {
                                   FileModelList.Remove(model);
                               }
                               DgFileSystem.Items.Refresh();

                               updateTreeView(DeleteFolder);
                           }
                       }
                   }
                }
                if (delFilesDiag != null)
                {
                    delFilesDiag.Close();
                }
            }));
        }

        /// <summary>
        /// updateTreeView
        /// </summary>
        /// <param name="DeleteFolder"></param>
        private void updateTreeView(List<IPhoneFileInfo> DeleteFolder)
        {
            // Removes deleted folders from the tree node for UpLevelPath and then hides the
            // loading overlay.
            if (DeleteFolder != null && DeleteFolder.Count > 0)
            {
                DeleteTreeViewItem(UpLevelPath, DeleteFolder);
            }

            ShieldedBorder.Visibility = Visibility.Hidden;
            this.BorderLoading.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// DeleteTreeViewItem
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="DeleteFile"></param>
        private void DeleteTreeViewItem(string filepath, List<IPhoneFileInfo> DeleteFile)
        {

            // Same search as QueryTreeViewItem: slash-stripped paths are compared within the root
            // of the current kind, and a match has its deleted children removed.
            List<PropertyNodeItem> NodeList = TreeFileSystem.ItemsSource as List<PropertyNodeItem>;

            ItemsControl container = TreeFileSystem;

            foreach (PropertyNodeItem NodeItem in NodeList)
            {
                if (NodeItem.IsJailbroken == CurrIsJailbreaked)
                {
                    TreeViewItem TreeViewContainer = container.ItemContainerGenerator.ContainerFromItem(NodeItem) as TreeViewItem;

                    if (NodeItem.Path.Replace("/", "") == filepath.Replace("/", ""))
                    {
                        UpdateTreeViewItem(DeleteFile, TreeViewContainer);

                        break;
                    }

                    if (TreeViewContainer != null && NodeItem.Children != null && NodeItem.Children.Count > 0)
                    {
                        DeleteNodeItem(filepath, NodeItem.Children, TreeViewContainer, DeleteFile);
                    }
                }
            }
        }

        /// <summary>
        /// UpdateTreeViewItem
        /// </summary>
        /// <param name="DeleteFile"></param>
        /// <param name="TreeViewContainer"></param>
        private void UpdateTreeViewItem(List<IPhoneFileInfo> DeleteFile, TreeViewItem TreeViewContainer)
        {
            // Selects and expands the parent, then removes each child whose slash-stripped path
            // equals a deleted folder's path. The children are read from the container's Header,
            // so it must hold the PropertyNodeItem.
            TreeViewContainer.IsSelected = true;

            TreeViewContainer.IsExpanded = true;

            if (TreeViewContainer.Header is PropertyNodeItem)
            {
                PropertyNodeItem item = TreeViewContainer.Header as PropertyNodeItem;

                if (item.Children != null && item.Children.Count > 0)
                {
                    foreach (IPhoneFileInfo FileInfo in DeleteFile)
                    {
                        PropertyNodeItem childItem = item.Children.Find(f => f.Path.Replace("/", "") == FileInfo.Path.Replace("/", ""));

                        if (childItem != null)
                        {
                            item.Children.Remove(childItem);
                        }
                    }
                }
                TreeViewContainer.UpdateLayout();
                TreeViewContainer.Items.Refresh();
            }
        }

        /// <summary>
        /// DeleteNodeItem
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="NodeList"></param>
        /// <param name="container"></param>
        /// <param name="DeleteFile"></param>
        private void DeleteNodeItem(string FilePath, List<PropertyNodeItem> NodeList, TreeViewItem container, List<IPhoneFileInfo> DeleteFile)
        {
            // Depth-first search like SelectNodeItem, stopping at the first child without a
            // generated container and right after the parent is found.
            if (NodeList != null && NodeList.Count > 0)
            {
                foreach (PropertyNodeItem NodeItem in NodeList)
                {
                    TreeViewItem TreeViewContainer = container.ItemContainerGenerator.ContainerFromItem(NodeItem) as TreeViewItem;

                    if (TreeViewContainer == null)
                    {
                        break;
                    }
                    //folder <> this selected folder for below
                    if (NodeItem.Path.Replace("/", "") != FilePath.Replace("/", ""))
                    {
                        //Query this next children
                        if (NodeItem.Children != null && NodeItem.Children.Count > 0)
                        {
                            DeleteNodeItem(FilePath, NodeItem.Children, TreeViewContainer, DeleteFile);
                        }
                    }
                    else
                    {
                        UpdateTreeViewItem(DeleteFile, TreeViewContainer);
                        break;
                    }
                }
            }
        }

        #region 新建文件夹
        /// <summary>
        /// CreateFolder_MouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CreateFolder();
        }
        /// <summary>
        /// CreateFolder
        /// </summary>
        private void CreateFolder()
        {
            // Asks for a name and creates the folder under UpLevelPath. Tile view adds the new
            // tile at once, or shows a warning when creation failed; grid view relists the folder.
            // In both cases a tree node is added under the selected tree node, using the name as
            // possibly renumbered.
            try
            {
                string FolderName = "";

                if (!string.IsNullOrEmpty(UpLevelPath))
                {
                    Dialog.TextAddFrm addtextFrm = new Dialog.TextAddFrm("Create Folder");
                    StatisticsTool.SetWindowOwner(addtextFrm, this.ParentWindow);
                    addtextFrm.ShowDialog();

                    FolderName = addtextFrm.AddValue;

                    string newfolderpath = "";

                    if (!string.IsNullOrEmpty(FolderName))
                    {
                        if (ShowViewCase == 0)
                        {
                            // FolderName is passed by ref and comes back renumbered when the name
                            // was already taken, so the tile shows the name actually created.
                            newfolderpath = CreateFolder(ref FolderName, CurrIsJailbreaked);

                            if (!string.IsNullOrEmpty(newfolderpath))
                            {
                                CreateObject = CreateContentView(FolderName, FileType.Directory, newfolderpath, true, false);

                                IPhoneFileInfo FileInfo = new IPhoneFileInfo();

                                FileInfo.Name = FolderName;
                                FileInfo.Path = newfolderpath;
                                FileInfo.Size = 0;
                                FileInfo.Type = FileType.Directory;
                                CreateObject.DataContext = FileInfo;
                            }
                            else
                            {
                                if (reshelper == null)
                                {
                                    reshelper = ResourceHelper.getInstence();
                                }
                               
                                MessageFrm warningfrm = new MessageFrm(reshelper.GetMessage("ITIP066"), false);
                                StatisticsTool.SetWindowOwner(warningfrm, this.ParentWindow);
                                warningfrm.ShowDialog();
                            }
                        }
                        else
                        {
                            newfolderpath = CreateFolder(ref FolderName, CurrIsJailbreaked);

                            ReloadMethod();
                        }

                        if (TreeFileSystem.SelectedItem != null)
                        {
                            if (TreeFileSystem.SelectedItem is PropertyNodeItem)
                            {
                                PropertyNodeItem NodeItem = TreeFileSystem.SelectedItem as PropertyNodeItem;

                                QueryCreateTreeViewItem(NodeItem.Path, FolderName, newfolderpath);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// QueryCreateTreeViewItem
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="NewFolderName"></param>
        /// <param name="NewFolderPath"></param>
        private void QueryCreateTreeViewItem(string filepath, string NewFolderName, string NewFolderPath)
        {
            // Finds the selected node by slash-stripped path within the current root and adds the
            // new folder node to it.
            List<PropertyNodeItem> NodeList = this.TreeFileSystem.ItemsSource as List<PropertyNodeItem>;

            ItemsControl container = TreeFileSystem;

            foreach (PropertyNodeItem NodeItem in NodeList)
            {
                if (NodeItem.IsJailbroken == CurrIsJailbreaked)
                {
                    TreeViewItem TreeViewContainer = container.ItemContainerGenerator.ContainerFromItem(NodeItem) as TreeViewItem;

                    if (NodeItem.Path.Replace("/", "") == filepath.Replace("/", ""))
                    {
                        CreateFolderTreeView(NewFolderName, NewFolderPath, NodeItem, TreeViewContainer);

                        break;
                    }

                    if (TreeViewContainer != null && NodeItem.Children != null && NodeItem.Children.Count > 0)
                    {
                        SelectCreateNodeItem(filepath, NodeItem.Children, TreeViewContainer, NewFolderName, NewFolderPath);
                    }
                }
            }
        }

        /// <summary>
        /// SelectCreateNodeItem
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="NodeList"></param>
        /// <param name="container"></param>
        private void SelectCreateNodeItem(string FilePath, List<PropertyNodeItem> NodeList, TreeViewItem container, string NewFolderName, string NewFolderPath)
        {
            // Depth-first search like SelectNodeItem, ending at the first child without a
            // generated container or at the matching node.
            if (NodeList != null && NodeList.Count > 0)
            {
                foreach (PropertyNodeItem NodeItem in NodeList)
                {
                    TreeViewItem TreeViewContainer = container.ItemContainerGenerator.ContainerFromItem(NodeItem) as TreeViewItem;

                    if (TreeViewContainer == null)
                    {
                        break;
                    }

                    if (NodeItem.Path.Replace("/", "") != FilePath.Replace("/", ""))
                    {
                        //this folder is not <> selected folder for below
                        //Query this next children
                        if (NodeItem.Children != null && NodeItem.Children.Count > 0)
                        {
                            SelectCreateNodeItem(FilePath, NodeItem.Children, TreeViewContainer, NewFolderName, NewFolderPath);
                        }
                    }
                    else
                    {
                        CreateFolderTreeView(NewFolderName, NewFolderPath, NodeItem, TreeViewContainer);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// CreateFolderTreeView
        /// </summary>
        /// <param name="NewFolderName"></param>
        /// <param name="NewFolderPath"></param>
        /// <param name="NodeItem"></param>
        /// <param name="TreeViewContainer"></param>
        private void CreateFolderTreeView(string NewFolderName, string NewFolderPath, PropertyNodeItem NodeItem, TreeViewItem TreeViewContainer)
        {
            // Appends a folder node to the parent's Children; Name is set to the category key and
            // DisplayName to the folder name, and the node inherits the parent's IsJailbroken
            // flag.
            if (NodeItem != null)
            {
                string nodekey = NodeType.Nodes.Category_FileSystem.ToString();

                PropertyNodeItem newItem = new PropertyNodeItem()
                {
                    DisplayName = NewFolderName,
                    Name = nodekey,
                    Icon = NodeType._foldericonPath,
                    Path = NewFolderPath,
                    KeyName = nodekey,
                    DeviceIndentify = this._infinity.ToString(),
                    IsJailbroken = NodeItem.IsJailbroken
                };

                NodeItem.Children.Add(newItem);
            }
            this.TreeFileSystem.Items.Refresh();
        }
        /// <summary>
        /// ReloadMethod
        /// </summary>
        private void ReloadMethod()
        {
            // Relists UpLevelPath in the active view with the current file-system kind.
            if (ShowViewCase == 0)
            {
                GetFileSystemListBox(UpLevelPath, CurrIsJailbreaked);
            }
            else
            {
                GetFileSystemDataGrid(UpLevelPath, CurrIsJailbreaked);
            }
        }
        /// <summary>
        /// CreateFolder
        /// </summary>
        /// <param name="FolderName"></param>
        /// <param name="IsJailbreaken"></param>
        /// <returns></returns>
        private string CreateFolder(ref string FolderName, bool IsJailbreaken)
        {
            // Tries UpLevelPath + "/" + name until no folder of that name exists, renaming through
            // NewFileName each time. Example: with "New" and "New[1]" present, FolderName becomes
            // "New[2]". An empty string is returned when CreateDirectory reports failure.
            string newpath = "";

            while (true)
            {
                newpath = UpLevelPath + "/" + FolderName;

                if (IsJailbreaken)
                {
                    if (!Pod.iPod.JailbreakFileSystem.DirectoryExists(newpath))
                    {
                        break;
                    };
                    FolderName = NewFileName(FolderName);
                }
                else
                {
                    if (!Pod.FileSystem.DirectoryExists(newpath))
                    {
                        break;
                    }
                    FolderName = NewFileName(FolderName);
                }
            }
            if (IsJailbreaken)
            {
                if (Pod.iPod.JailbreakFileSystem.CreateDirectory(newpath))
                {
                    return newpath;
                }
            }
            else
            {
                if (Pod.FileSystem.CreateDirectory(newpath))
                {
                    return newpath;
                }
            }

            return "";
        }

        /// <summary>
        /// A name with no bracket pair gets "[1]" appended; otherwise every bracket pair is
        /// renumbered by myEvaluator. Example: "Photos" becomes "Photos[1]", "Photos[1]" becomes
        /// "Photos[2]", and "x[2] y[5]" becomes "x[3] y[6]".
        /// </summary>
        private string NewFileName(string FileName)
        {
            if (!string.IsNullOrEmpty(FileName))
            {
                Regex re = new Regex(@"\[([^\]]*)\]");

                MatchCollection col = re.Matches(FileName);

                if (col != null && col.Count > 0)
                {
                    FileName = Regex.Replace(FileName, @"\[([^\]]*)\]", new MatchEvaluator(myEvaluator));
                }
                else
                {
                    FileName = FileName + "[1]";
                }
            }
            return FileName;
        }

        /// <summary>
        /// Adds one to the number inside a bracket pair: "[3]" becomes "[4]", while an empty "[]"
        /// becomes "[0]". Non-numeric text such as "[x]" makes Convert.ToInt32 throw
        /// FormatException, which CreateFolder's catch logs.
        /// </summary>
        private string myEvaluator(Match m)
        {
            int newNumber = 0;

            string number = m.Groups[1].Value;

            if (!string.IsNullOrEmpty(number))
            {
                newNumber = Convert.ToInt32(number) + 1;
            }
            return "[" + newNumber + "]";
        }
        #endregion

        /// <summary>
        /// BtnReload_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReload_Click(object sender, MouseButtonEventArgs e)
        {
            // Reloads the selected tree node's path; with no PropertyNodeItem selected nothing
            // happens.
            object AObject = TreeFileSystem.SelectedItem;

            if (AObject != null && AObject is PropertyNodeItem)
            {
                PropertyNodeItem AFile = AObject as PropertyNodeItem;

                if (AFile != null)
                {
                    RefrushDate(AFile.Path, true);
                }
            }
        }

        #region ListBox与树形拖动
        /// <summary>
        /// OnDragEnter
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragEnter(DragEventArgs e)
        {
            // Feeds the shell drag-image helper from DragDropLib with the pointer position and the
            // drag data, only while the active view has a selection. Errors from that COM call are
            // swallowed so entering a drag never throws here.
            IList SelectList = GetSelectedItems();

            if (SelectList != null && SelectList.Count > 0)
            {
                e.Effects = DragDropEffects.Copy;

                Win32Point pt = new Win32Point();

                Point pos = e.GetPosition(this);

                pt.x = (int)pos.X;

                pt.y = (int)pos.Y;

                // Tag must hold the hosting Window; its handle is what the drag helper works
                // against.
                WindowInteropHelper Win32 = new WindowInteropHelper(this.Tag as Window);

                IDropTargetHelper dh = (IDropTargetHelper)new DragDropHelper();

                try
                {
                    dh.DragEnter(Win32.Handle, (System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref pt, (int)e.Effects);
                }
                catch { }
            }
        }
        /// <summary>
        /// OnDragLeave
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragLeave(DragEventArgs e)
        {
            // Tells the drag helper the pointer has left, under the same selection condition as
            // entering.
            IList SelectList = GetSelectedItems();

            if (SelectList != null && SelectList.Count > 0)
            {
                IDropTargetHelper dh = (IDropTargetHelper)new DragDropHelper();

                dh.DragLeave();
            }
        }
        /// <summary>
        /// OnDragOver
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDragOver(DragEventArgs e)
        {
            // Keeps the drag image following the pointer and reports Copy as the effect.
            IList SelectList = GetSelectedItems();

            if (SelectList != null && SelectList.Count > 0)
            {
                e.Effects = DragDropEffects.Copy;

                Win32Point pt = new Win32Point();

                Point pos = e.GetPosition(this);

                pt.x = (int)pos.X;

                pt.y = (int)pos.Y;

                IDropTargetHelper dh = (IDropTargetHelper)new DragDropHelper();

                dh.DragOver(ref pt, (int)e.Effects);
            }
        }
        /// <summary>
        /// OnDrop
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrop(DragEventArgs e)
        {
            try
            {
              
                // Dropped files arrive as FileDrop paths. The helper is told about the drop first;
                // the import starts only when files were dropped and a folder is shown.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);

                e.Effects = DragDropEffects.Copy;

                Win32Point pt = new Win32Point();
                Point pos = e.GetPosition((Window)this.Tag);

                pt.x = (int)pos.X;
                pt.y = (int)pos.Y;

                IDropTargetHelper dh = (IDropTargetHelper)new DragDropHelper();

                dh.Drop((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ref pt, (int)e.Effects);

                if (files != null && files.Length > 0 && !string.IsNullOrEmpty(UpLevelPath))
                {
                    // The thread at once hands control back to the UI thread, so this handler
                    // returns before the modal import dialog opens. ProFrm stays non-null while
                    // that dialog is open, so a second drop during an import starts nothing.
                    Thread dragdropthread = new Thread(delegate()
                    {
                        this.Dispatcher.Invoke(new Action(delegate()
                        {
                            if (ProFrm == null)
                            {
                                AbstractProgress FileSystemImporter = new FileSystemImporter(_infinity.ToString(), files.ToList(),
                                    UpLevelPath, this, ParentWindow, CurrIsJailbreaked);

                                ProFrm = new ProgressFrm(FileSystemImporter, this);

                                StatisticsTool.SetWindowOwner(ProFrm, this.ParentWindow);

                                ProFrm.ShowDialog();

                                ProFrm = null;
                            }
                        }));
                    });
                    dragdropthread.Start();
                }
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// Import dialog opened by a drop; null whenever no drop-started import is in progress.
        /// </summary>
        private ProgressFrm ProFrm = null;

        /// <summary>
        /// GetSelectedItems
        /// </summary>
        /// <returns></returns>
        private IList GetSelectedItems()
        {
            // Selected items of whichever view is active: tiles from FsListBox or row models from
            // DgFileSystem.
            IList SelectList = null;

            if (ShowViewCase == 0)
            {
                SelectList = FsListBox.SelectedItems;
            }
            else
            {
                SelectList = DgFileSystem.SelectedItems;
            }
            return SelectList;
        }
        #endregion

        /// <summary>
        /// Armed by a single click on the selected row's name and cleared by a double click; the
        /// delayed rename thread acts only if it is still set after 500 ms.
        /// </summary>
        private bool RowFristClick = false;

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ShieldedBorder is sized to the whole page, so while a read runs it catches clicks
            // anywhere on it.
            ShieldedBorder.Width = e.NewSize.Width;
            ShieldedBorder.Height = e.NewSize.Height;

            // Heights are recomputed only when the width changes. Example: a 600-high page with a
            // 30-high address row, 40-high toolbar and the 25-high status border leaves 505 for
            // the list and the grid; negative results are clamped to 0.
            if (e.WidthChanged)
            {
                double height = e.NewSize.Height - AddPanel.ActualHeight - toolBotton.ActualHeight - TipsText.ActualHeight;

                if (height < 0)
                {
                    height = 0;
                }
                this.TreeFileSystem.Height = e.NewSize.Height;

                this.DgFileSystem.Height = height;
                this.FsListBox.Height = height;

                // The address text gets the address row's width minus the 70-wide label and 10
                // spare units, e.g. 500 − 70 − 10 = 420, clamped at 0.
                double width = AddPanel.ActualWidth - Directory.Width - 10;

                if (width < 0)
                {
                    width = 0;
                }
                this.TxtAddressName.Width = width;
            }
        }

        /// <summary>
        /// click menu reload
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuReload_Click(object sender, RoutedEventArgs e)
        {
            // Same reload as the toolbar button, using the selected tree node's path.
            object AObject = TreeFileSystem.SelectedItem;

            if (AObject != null && AObject is PropertyNodeItem)
            {
                PropertyNodeItem AFile = AObject as PropertyNodeItem;

                if (AFile != null)
                {
                    RefrushDate(AFile.Path, true);
                }
            }
        }

        private void MenuExport_Click(object sender, RoutedEventArgs e)
        {
            ExportFile();
        }

        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteItems();
        }

        private void MenuRename_Click(object sender, RoutedEventArgs e)
        {
            RenameSelectItem();
        }

        /// <summary>
        /// Folder creation errors are logged rather than shown.
        /// </summary>
        private void MenuCreateFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateFolder();
            }
            catch(Exception ex)
            {
                LogMessager.Init();

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// 取消选择项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FsListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the tile selection when a left click reaches the list view itself.
            FsListBox.UnselectAll();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Both views' context menus call this. With nothing selected in the active view,
            // Export, Delete and Rename are collapsed to height 0; otherwise they are given
            // Reload's actual height again. Only the menu of the active view is changed.
            object AObject = null;

            if (ShowViewCase == 0)
            {
                AObject = FsListBox.SelectedItem;
            }
            else
            {
                AObject = DgFileSystem.SelectedItem;
            }

            if (AObject == null)
            {
                if (ShowViewCase == 0)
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
                if (ShowViewCase == 0)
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
        /// Preview double-click on the grid: a directory row opens that folder on a new reader
        /// thread (tree synced without a fresh child read, then rows relisted); any other row goes
        /// to ClickFiles, which opens images only.
        /// </summary>
        private void DgFileSystem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is DataGrid)
                {
                    DataGrid dg = sender as DataGrid;

                    object AObject = dg.SelectedItem;

                    if (AObject != null && AObject is FileInfoModel)
                    {
                        FileInfoModel filemodel = AObject as FileInfoModel;

                        if (filemodel != null && !string.IsNullOrEmpty(filemodel.Path) && filemodel.Type == FileType.Directory.ToString())
                        {
                            ShieldedBorder.Visibility = Visibility.Visible;
                            this.BorderLoading.Visibility = Visibility.Visible;

                            if (ReadFileSystemThread != null || ReadFileSystemThread.ThreadState == ThreadState.Stopped)
                            {
                                ReadFileSystemThread = new Thread(() =>
                                {
                                    QueryTreeViewItem(filemodel.Path, false);
                                    GetFileSystemDataGrid(filemodel.Path, CurrIsJailbreaked);
                                });
                                ReadFileSystemThread.Start();
                            }
                            else if (ReadFileSystemThread.ThreadState != ThreadState.Running)
                            {
                                ReadFileSystemThread = new Thread(() =>
                                {
                                    QueryTreeViewItem(filemodel.Path, false);
                                    GetFileSystemDataGrid(filemodel.Path, CurrIsJailbreaked);
                                });
                                ReadFileSystemThread.Start();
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

                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// Slow-click rename for the grid: a single click on the txtFileName block of the
        /// already-selected row, whose text equals that row's name, arms RowFristClick, and after
        /// 500 ms RenameSelectItem runs on the UI thread unless a double click has cleared the
        /// flag.
        /// </summary>
        private void DgFileSystem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            object AObject = DgFileSystem.SelectedItem;

            if (AObject != null)
            {
                FileInfoModel fileModel = AObject as FileInfoModel;

                if (fileModel != null)
                {
                    if (e.ClickCount == 1 && e.OriginalSource is TextBlock)
                    {
                        if (((TextBlock)e.OriginalSource).Name == "txtFileName")
                        {
                            if (fileModel.Name == ((TextBlock)e.OriginalSource).Text)
                            {
                                this.RowFristClick = true;

                                ThreadStart ts = new ThreadStart(() =>
                                    {
                                        Thread.Sleep(500);

                                        if (RowFristClick)
                                        {
                                            this.Dispatcher.Invoke(new Action(delegate()
                                            {
                                                RenameSelectItem();
                                            }));
                                        }
                                    });

                                Thread thread = new Thread(ts);
                                thread.Start();
                            }
                        }
                    }
                    else if (e.ClickCount == 2)
                    {
                        RowFristClick = false;
                    }
                }
            }
        }
    }
}
