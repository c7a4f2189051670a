/*
 * Drives a page that shows the apps on one connected device and lets the user browse and change
 * each app's document folders. On load it fetches the app list, then reads each app's details one
 * at a time through an asynchronous delegate chain (ReadAppNode, ThreadAppFunc, OnComplete) that
 * adds rows to the left list and, after the first app, loads that app's folder. Folder contents
 * are read on worker threads by GetAppDirectoryInfo, which records the current app key and path in
 * shared fields and then fills either the tile ListView or the details DataGrid, as ShowViewCase
 * selects. Import, export, delete, create-folder and rename all read those shared fields, so a
 * folder must be loaded before they do anything. Each of them opens an app connection with
 * AppConnection before its device calls and closes it afterwards.
 */
using SymeVex.TreeModel;
using CalrivioPodLib.Applications;
using CalrivioPodLib.CPod;
using IPhoneConnector;
using CalrivioPodLib.Parsers;
using ralviTo.Classes;
using ralviTo.Classes.ProgressMessage;
using ralviTo.Classes.ProcedureCtrl;
using ralviTo.Classes.FileSystemModel;
using ralviTo.Dialog;
using ralviTo.Classes.ResManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Threading;
using System.IO;
using Microsoft.Windows.Controls;
using System.Windows.Threading;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using ralviTo.Classes.GifControl;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Runtime.Remoting.Messaging;
using Image = System.Windows.Controls.Image;
using DataGrid = Microsoft.Windows.Controls.DataGrid;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

namespace ralviTo.Pager
{
    /// <summary>
    /// AppDirectoryPage.xaml 的交互逻辑
    /// </summary>
    public partial class AppDirectoryPage : Page
    {
        /// <summary>
        /// Device wrapper looked up by the _infinity key in Page_Loaded; every listing, copy,
        /// rename, create and delete goes through its FileSystem or helper methods.
        /// </summary>
        private CIPod Pod;
        /// <summary>
        /// The file-system provider cast to IPhone; used only to open and close the per-app
        /// connection around device calls.
        /// </summary>
        private IPhone phone = null;
        /// <summary>
        /// Signature under which ThreadAppFunc is started with BeginInvoke; the int it returns is
        /// the list index, which OnComplete turns into the next index to read.
        /// </summary>
        private delegate int FuncDicHanlder(string AppKey, int listindex);
        /// <summary>
        /// App entries returned for the device; ReadAppNode walks it by index, and ReadAppInfo
        /// takes each app's display name from it.
        /// </summary>
        List<ApplicationEntry> GetAppXmlList = null;
        /// <summary>
        /// Path of the folder currently shown, set by GetAppDirectoryInfo; imports and new folders
        /// go here, reloads re-read it, and BtnUpLevel_Click starts from it.
        /// </summary>
        string UpLevelPath = "";
        /// <summary>
        /// Device key given to the constructor; while it is null, Page_Loaded loads nothing and
        /// ExportFile reports no selection.
        /// </summary>
        string _infinity = null;
        /// <summary>
        /// AppKey of the app whose folder is shown; set on every directory read and used to open
        /// the app connection for each operation.
        /// </summary>
        string _keyName = "";
        /// <summary>
        /// Display name of the app last picked in the left list.
        /// </summary>
        string _appName = "";
        /// <summary>
        /// Keeps Page_Loaded from repeating its setup when Loaded is raised again.
        /// </summary>
        bool IsLoad = false;
        /// <summary>
        /// Listing of the current folder as last read, with directories placed first.
        /// </summary>
        List<IPhoneFileInfo> FileList = null;
        TextBox txtrename = null;
        /// <summary>
        /// Thread of the most recent directory read; each navigation or reload replaces it with a
        /// new thread.
        /// </summary>
        private Thread ReadFileSystemThread = null;
        /// <summary>
        /// Window taken from this page's Tag in AsWindow; it becomes the owner of every dialog the
        /// page opens.
        /// </summary>
        private Window ParentWindow = null;
        private bool IsCreateFolder = false;
        /// <summary>
        /// Tile of the folder most recently created in tile view.
        /// </summary>
        private StackPanel CreateObject = null;
        /// <summary>
        /// Delete progress dialog, held in a field so that delFilesDiag_CompleteFsSuccessEvent can
        /// close it when the delete finishes.
        /// </summary>
        private MessageFrm delFilesDiag = null;
        /// <summary>
        /// Set by a single click on the selected tile's name and cleared by a double click; the
        /// delayed rename in textBlock_MouseLeftButtonDown goes ahead only if it is still set after
        /// 500 ms.
        /// </summary>
        private bool firstClick = false;
        /// <summary>
        /// 0 shows tiles in AppListBox and 1 shows rows in DgAppViewList; every operation branches
        /// on it to choose which control to read from and update.
        /// </summary>
        private int ShowViewCase = 0;
        /// <summary>
        /// Same role as firstClick, for the name cell of the details grid.
        /// </summary>
        private bool RowFristClick = false;
        public AppDirectoryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the device key before InitializeComponent; Page_Loaded needs it to find the
        /// device.
        /// </summary>
        public AppDirectoryPage(string Infinity)
        {
            _infinity = Infinity;
            InitializeComponent();
        }

        /// <summary>
        /// Runs the setup once. When the device has apps, it turns on the create, import and up
        /// buttons and starts the app-reading chain at index 0. With no apps it shows the NoApp
        /// image and turns those buttons off. If the device has no provider, nothing is loaded and
        /// the buttons keep their XAML state.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The host must set Tag to its window before Loaded fires; otherwise ParentWindow
            // stays null and dialogs open without an owner.
            AsWindow();
            if (_infinity != null && !IsLoad)
            {
                IsLoad = true;
                this.Pod = CIPodManager.getInstence().GetCIPodByKey(_infinity);
                object provider = this.Pod.FileSystem.GetProvider();
                if ((provider != null))
                {
                    this.phone = (IPhone)provider;
                    this.GetAppXmlList = this.Pod.GetXmlKeyList(this.phone);
                    if (this.GetAppXmlList != null && this.GetAppXmlList.Count > 0)
                    {
                        BorderCreateFolder.IsEnabled = true;
                        Import.IsEnabled = true;
                        BorderToDevice.IsEnabled = true;
                        // Reads only the first app here; OnComplete continues with index 1, 2 and
                        // so on until the list is done.
                        ReadAppNode(0);
                    }
                    else
                    {
                        NoApp.Visibility = Visibility.Visible;
                        BorderCreateFolder.IsEnabled = false;
                        Import.IsEnabled = false;
                        BorderToDevice.IsEnabled = false;
                    }
                }

            }
        }

        /// <summary>
        /// Takes the owner window only when Tag already holds a Window; any other Tag is ignored.
        /// </summary>
        private void AsWindow()
        {
            if (this.Tag != null && this.Tag is Window)
            {
                this.ParentWindow = this.Tag as Window;
            }
        }

        private void GetAppDirectoryInfo(string KeyName, string FilePath)
        {
            // Records the app and folder before the view is filled, so that import, create, reload
            // and up all act on this folder even while the listing is still loading.
            _keyName = KeyName;
            this.UpLevelPath = FilePath;
            // Callers include worker threads, so the address text is set through the dispatcher,
            // which blocks until the UI thread has applied it.
            this.Dispatcher.Invoke(new Action(
                delegate()
                {
                    this.TxtAddressName.Text = FilePath;
                }));
            // Only the visible view is refilled; the hidden one keeps stale content until the user
            // switches to it, and the switch handlers reload it.
            if (this.ShowViewCase == 0)
            {
                CreateAppListBox(KeyName, FilePath);
            }
            else
            {
                GetAppDataGridList(KeyName, FilePath);
            }
        }

        /// <summary>
        /// show detail reload
        /// </summary>
        /// <param name="KeyName"></param>
        /// <param name="FilePath"></param>
        private void GetAppDataGridList(string KeyName, string FilePath)
        {
            // The device read runs on the calling thread, usually a worker. Building the models
            // and binding them happen in one dispatcher call. Both branches hide the loading
            // overlay and restore the arrow cursor.
            try
            {
                FileList = this.Pod.GetAppDirectory(this.phone, KeyName, FilePath);
                if (FileList != null && FileList.Count > 0)
                {
                    // Ordering by a bool descending puts directories (true) first. Because
                    // Enumerable.OrderBy is stable, files and folders each keep the order the
                    // device returned.
                    FileList = FileList.OrderByDescending(p => p.Type == FileType.Directory).ToList();
                }
                List<FileInfoModel> FileModelList = new List<FileInfoModel>();
                if (FileList != null && FileList.Count > 0)
                {
                    
                    this.Dispatcher.Invoke(new Action(
                        delegate()
                        {
                            foreach (var FileItem in FileList)
                            {
                                FileInfoModel FileModel = CreateFileModel(FileItem);
                                FileModelList.Add(FileModel);
                            }
                            this.DgAppViewList.ItemsSource = null;//清除之前的数据与页面绑定
                            this.DgAppViewList.ItemsSource = FileModelList;
                            this.ShieldedBorder.Visibility = Visibility.Hidden;
                            this.BorderLoading.Visibility = Visibility.Hidden;
                            this.Cursor = Cursors.Arrow;
                        })
                        );

                }
                else
                {
                    // An empty or failed listing unbinds the grid, so an empty folder shows no
                    // rows.
                    this.Dispatcher.Invoke(new Action(
                       delegate()
                       {
                           this.DgAppViewList.ItemsSource = null;
                           this.ShieldedBorder.Visibility = Visibility.Hidden;
                           this.BorderLoading.Visibility = Visibility.Hidden;
                           this.Cursor = Cursors.Arrow;
                       })
                       );
                }
            }
            catch (Exception e)
            {
                // Errors from the device read or the model building are written to the log, and the
                // loading overlay is hidden.
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.ERROR);
                this.Dispatcher.Invoke(new Action(
                   delegate()
                   {
                       this.ShieldedBorder.Visibility = Visibility.Hidden;
                       this.BorderLoading.Visibility = Visibility.Hidden;
                       this.Cursor = Cursors.Arrow;
                   })
                   );
            }
        }

        private FileInfoModel CreateFileModel(IPhoneFileInfo FileItem)
        {
            // Converts one device entry into a grid row: name, size text, type name, two formatted
            // times, path, icon and app key.
            FileInfoModel model = new FileInfoModel();
            model.Name = FileItem.Name;
            // Directories get no size text, so their Size cell stays empty.
            if (FileItem.Type != FileType.Directory)
            {
                model.Size = CommonTools.GetFileSizeString(FileItem.Size, 2);
            }
            model.Type = FileItem.Type.ToString();
            long LastEdited = FileItem.LastEdited;
            string dateFile;
            string birthTime = FileItem.BirthTime.ToString();
            // A non-zero timestamp keeps only its first 10 digits and is read as seconds since
            // 1970, shifted by the device's UTC offset; for example 1234567890123 becomes
            // 1234567890. A zero timestamp shows the current local time instead.
            if (!string.IsNullOrEmpty(LastEdited.ToString()) && LastEdited.ToString() != "0")
            {
                dateFile = LastEdited.ToString();
                dateFile = dateFile.Length > 10 ? dateFile.Substring(0, 10) : dateFile;

                DateTime dt = Helpers.GetDateTimeFromTimeStamp1970(long.Parse(dateFile), Convert.ToInt64(Pod.DeviceInfo.TimeZoneOffsetFromUTC));
                model.LastEdited = dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                model.LastEdited = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            if (!string.IsNullOrEmpty(birthTime) && birthTime != "0")
            {
                birthTime = birthTime.Length > 10 ? birthTime.Substring(0, 10) : birthTime;

                // Same 10-digit rule as the edit time; here the offset is cast to int rather than
                // converted to long.
                DateTime dt = Helpers.GetDateTimeFromTimeStamp1970(long.Parse(birthTime), (int)Pod.DeviceInfo.TimeZoneOffsetFromUTC);
                model.BirthTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                model.BirthTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            model.Path = FileItem.Path;
            model.IsEdit = false;
            // Bundles ending in .app show their own icon bytes, scaled to 42x42 by
            // GetIconBitMapSource.
            if (model.Name.ToLower().EndsWith(".app"))
            {
                BitmapSource Source = GetIconBitMapSource(FileItem.Icon);
                ImageBrush ib = new ImageBrush(Source);
                model.IconPath = Source;
            }
            else if (FileItem.Type == FileType.Directory)
            {
                model.IconPath = FileOperating.GetIconImage(FileItem.Type, FileItem.Name, false);
            }
            else
            {
                // Other files get a small icon chosen by name; when none is found, a fixed
                // fallback name is passed to the same lookup so that unknown types share one icon.
                ImageSource imgsource = FileOperating.GetSmallIconImage(FileItem.Name);
                if (imgsource != null)
                {
                    model.IconPath = imgsource;
                }
                else//不存在相应图片都添加默认其他图片
                {
                    model.IconPath = FileOperating.GetSmallIconImage(".hjlk");
                }
            }
            // DgAppViewList_MouseDoubleClick opens a folder only when AppKeyName is set, so rows
            // built before any app key was recorded cannot be opened.
            if (!string.IsNullOrEmpty(_keyName))
            {
                model.AppKeyName = _keyName;
            }
            return model;
        }

        private void CreateAppListBox(string KeyName, string FilePath)
        {
            // The device read happens on the calling thread; only the rebuild of the tiles is
            // passed to the dispatcher. A failed read is logged and shows as an empty folder.
            this.FileList = null;
            try
            {
                this.FileList = this.Pod.GetAppDirectory(this.phone, KeyName, FilePath);
            }
            catch (Exception e)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.ERROR);
            }
            if (FileList != null && FileList.Count > 0)
            {
                FileList = FileList.OrderByDescending(p => p.Type == FileType.Directory).ToList();
            }
            
            this.Dispatcher.Invoke(new Action(
                delegate()
                {
                    // The tiles are cleared even when the listing is empty or null, so an empty
                    // folder shows an empty panel.
                    this.AppListBox.Items.Clear();
                    if (FileList != null && FileList.Count > 0)
                    {
                        foreach (var FileItem in FileList)
                        {
                            // Stamps each entry with the current app key, so the entries carry the
                            // app they belong to.
                            FileItem.AppKey = _keyName;
                            StackPanel NewStack = CreateContentView(FileItem.Name, FileItem.Type, FileItem.Path, false, FileItem.Icon);
                            // The tile's DataContext is the device entry. Navigation, export,
                            // delete and rename all read the path and type from it, so every tile
                            // must have one.
                            NewStack.DataContext = FileItem;
                            NewStack.Tag = KeyName;
                            this.AppListBox.Items.Add(NewStack);
                        }
                        GC.Collect();
                    }
                    this.ShieldedBorder.Visibility = Visibility.Hidden;
                    this.BorderLoading.Visibility = Visibility.Hidden;
                    this.Cursor = Cursors.Arrow;
                }));
        }

        private StackPanel CreateContentView(string filename, FileType filetype, string path, bool IsNewFolder,byte[] Icon)
        {

            // Builds a 70x63 tile with an icon on top and the name below. The name TextBlock's Tag
            // holds the path, which RenameFile reads and rewrites. When IsNewFolder is true, the
            // tile is also appended to AppListBox here, so callers must not add it again;
            // CreateFolder and CreateFileToPanel depend on this.
            string showfilename = filename;
            StackPanel stackpel = new StackPanel();
            stackpel.ToolTip = filename;
            stackpel.Width = 70;
            stackpel.Height = 63;
            // The tile handles double clicks: it opens folders and previews images.
            stackpel.MouseLeftButtonDown += new MouseButtonEventHandler(AppItem_MouseLeftButtonDown);
            if (filename.ToLower().EndsWith(".app"))
            {
                // A .app entry without icon bytes gets no icon element, only its name.
                if (Icon != null && Icon.Count() > 0)
                {

                    BitmapSource Source = GetIconBitMapSource(Icon);
                    ImageBrush ib = new ImageBrush(Source);
                    Border border = new Border();
                    border.Background = ib;
                    border.Height = 32;
                    border.Width = 32;
                    border.Margin = new Thickness(0, 6, 0, 0);
                    border.CornerRadius = new CornerRadius(6);
                    stackpel.Children.Add(border);
                }
            }
            else
            {
                Image im = new Image();
                im.Height = 32;
                im.Width = 32;
                im.Margin = new Thickness(0, 7, 0, 0);
                // Nearest-neighbour scaling plus pixel snapping keeps the 32x32 icons sharp
                // instead of blurring them when they are rescaled.
                RenderOptions.SetBitmapScalingMode(im, BitmapScalingMode.NearestNeighbor);
                im.SnapsToDevicePixels = true;
                if (filetype == FileType.Directory)
                {
                    im.Source = FileOperating.GetIconImage(filetype, filename, false);
                }
                else
                {
                    // When no icon is found for a file, Source stays unset; the image is blank but
                    // still takes up its 32x32 slot.
                    ImageSource imgsource = FileOperating.GetIconImage(filename);
                    if (imgsource != null)
                    {
                        im.Source = imgsource;
                    }
                }
                stackpel.Children.Add(im);
            }

            // The name block is 66 wide inside the 70-wide tile, capped at 30 high and trimmed
            // with an ellipsis; the full name is in the tile's tooltip.
            TextBlock tbFileName = CreateTextBlock(showfilename, false);
            tbFileName.Tag = path;
            tbFileName.Margin = new Thickness(0, 0, 0, 4);
            stackpel.Children.Add(tbFileName);
            if (IsNewFolder)
            {
                this.AppListBox.Items.Add(stackpel);
            }
            return stackpel;
        }

        private void CreateRenameTextBox(string path, string FileName)
        {
            // Builds a rename box that holds the item path in Tag and the old name as its text.
            // Every edit is checked by txtrename_TextChanged.
            this.txtrename = new TextBox();
            this.txtrename.Tag = path;
            this.txtrename.ToolTip = FileName;
            this.txtrename.Focus();
            // Placing the caret at the end of the still-empty text and then assigning SelectedText
            // inserts FileName as the box's content.
            this.txtrename.Select(txtrename.Text.Length, 0);
            this.txtrename.SelectedText = FileName;
            this.txtrename.TextWrapping = TextWrapping.Wrap;
            txtrename.TextChanged += new TextChangedEventHandler(txtrename_TextChanged);
        }

        private void txtrename_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the text holds a forbidden character, it shows a tip that lists the set, then
            // replaces those characters. Setting Text raises TextChanged again, so the check runs
            // once more on the cleaned text.
            if (sender is TextBox)
            {
                TextBox tbx = (TextBox)sender;
                FileValidate validate = FileValidate.getInstence();
                if (validate.CheckSpecialChar(tbx.Text))
                {
                    string msg = ResourceHelper.getInstence().GetMessage("ITIP031") + "(\\ / : * ? \" < > |)";
                    MessageFrm msgfrm = new MessageFrm(msg, "Tips", false);
                    StatisticsTool.SetWindowOwner(msgfrm, ParentWindow);
                    msgfrm.ShowDialog();
                    int caret = tbx.CaretIndex;
                    int oldLength = tbx.Text.Length;
                    tbx.Text = FileValidate.getInstence().ReplaceSpecialChar(tbx.Text);
                    int newCaret = caret - (oldLength - tbx.Text.Length);
                    tbx.CaretIndex = newCaret < 0 ? 0 : newCaret;
                }
            }
        }

        private TextBlock CreateTextBlock(string showfilename, bool IsSelect)
        {
            // The IsSelect argument has no effect; every name block is built the same way and
            // wired for slow-click rename.
            TextBlock tbx = new TextBlock();
            tbx.Text = string.Format("{0}", showfilename);
            tbx.TextAlignment = TextAlignment.Center;
            tbx.MaxHeight = 30;
            tbx.Width = 66;
            tbx.TextTrimming = TextTrimming.CharacterEllipsis;
            tbx.MouseLeftButtonDown += new MouseButtonEventHandler(textBlock_MouseLeftButtonDown);
            return tbx;
        }

        private void AppItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only on a double click. Single clicks fall through to the ListView's own
            // selection handling and to the name block's rename timer.
            if (2 == e.ClickCount && sender is StackPanel)
            {
                StackPanel sp = sender as StackPanel;
                IPhoneFileInfo model = sp.DataContext as IPhoneFileInfo;
                if (model != null)
                {
                    string filepath = model.Path;
                    if (!string.IsNullOrEmpty(filepath) && model.Type == FileType.Directory)
                    {
                        ShieldedBorder.Visibility = Visibility.Visible;
                        BorderLoading.Visibility = Visibility.Visible;
                        this.Cursor = Cursors.Wait;
                        // Together the two branches start a new reader in every state except
                        // Unstarted. A read that is still running is neither waited for nor
                        // stopped.
                        if (this.ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == ThreadState.Stopped)
                        {
                            this.ReadFileSystemThread = new Thread(delegate()
                            {
                                // The lambda captures the local filepath but reads _keyName only
                                // when the thread runs.
                                GetAppDirectoryInfo(_keyName, filepath);
                            });
                            ReadFileSystemThread.Start();
                        }
                        else if (ReadFileSystemThread.ThreadState != ThreadState.Unstarted)
                        {
                            this.ReadFileSystemThread = new Thread(delegate()
                            {
                                GetAppDirectoryInfo(_keyName, filepath);
                            });
                            ReadFileSystemThread.Start();
                        }
                    }
                    else
                    {
                        // Anything that is not a folder with a path goes to ClickFiles; the
                        // lowercased copy is used only to test the extension.
                        string checkpath = filepath.ToLower(); ;
                        ClickFiles(checkpath, filepath, model.Name);
                    }
                }
            }
        }

        private void ClickFiles(string checkpath, string filepath, string filename)
        {
            // Only .gif, .png, .jpg, .bmp and .ico files are previewed; for any other file a
            // double click does nothing. The image is copied into the device's temp folder under
            // its own name and opened in the image viewer if the copy exists.
            if (checkpath.EndsWith(".gif") || checkpath.EndsWith(".png") || checkpath.EndsWith(".jpg") || checkpath.EndsWith(".bmp") || checkpath.EndsWith(".ico"))
            {

                // A name such as ..\x.png, or a rooted name, would resolve outside the temp
                // folder. IsInsideFolder then fails and the method returns without copying
                // anything.
                string TempFilePath = System.IO.Path.Combine(Pod.TempFilesPath, filename);
                if (!IsInsideFolder(Pod.TempFilesPath, TempFilePath))
                {
                    return;
                }
                // The copy runs inside an app connection that is closed right after it.
                IntPtr connection_ = phone.AppConnection(_keyName);
                try
                {
                    Pod.FileSystem.CopyFileFromDevice(filepath, TempFilePath);
                }
                finally
                {
                    phone.CloseAppConnection(connection_);
                }
                if (System.IO.File.Exists(TempFilePath))
                {
                    StatisticsTool.OpenImageViewer(TempFilePath);
                }
            }
        }

        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            // Both paths are made absolute with GetFullPath. An empty base means the current
            // directory.
            string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // Adding a trailing separator makes C:\Temp match C:\Temp\a.png but not
            // C:\Temp2\a.png. The comparison ignores case.
            if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                basePath += System.IO.Path.DirectorySeparatorChar;
            }
            string fullPath = System.IO.Path.GetFullPath(candidate);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void LbAppInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every row in the left list is a WrapPanel whose Tag holds that app's IPhoneFileInfo,
            // built by ReadAppInfo; selecting a row loads that app's root folder.
            object appowerview = this.LbAppInfo.SelectedItem;
            if (appowerview.GetType().Name == "WrapPanel")
            {
                WrapPanel wp = appowerview as WrapPanel;
                if (wp.Tag != null)
                {
                    IPhoneFileInfo model = wp.Tag as IPhoneFileInfo;
                    _appName = model.Name;
                    // Drops the previous app's listing and tiles before the new read starts.
                    this.FileList = null;
                    if (AppListBox.Items != null && AppListBox.Items.Count > 0)
                    {
                        AppListBox.Items.Clear();
                    }
                    GC.Collect();
                    // Runs on the UI thread, so the device read here blocks the page until the
                    // listing is built.
                    GetAppDirectoryInfo(model.AppKey, model.Path);
                }
            }
        }

        /// <summary>
        /// 线程执行读取程序
        /// </summary>
        /// <param name="listIndex"></param>
        private void ReadAppNode(int listIndex)
        {
            // Each step shows the overlay, then runs ThreadAppFunc for one app on a thread-pool
            // thread with OnComplete as the callback. When the index reaches the list count, the
            // chain ends and the overlay is hidden. For example, with 3 apps, indices 0, 1 and 2
            // are read in turn and index 3 closes the chain.
            if (listIndex != this.GetAppXmlList.Count)
            {
                this.Dispatcher.Invoke(new Action(
                    delegate()
                    {
                        this.ShieldedBorder.Visibility = Visibility.Visible;
                        BorderLoading.Visibility = Visibility.Visible;
                        this.Cursor = Cursors.Wait;
                    }));
                string AppKey = this.GetAppXmlList[listIndex].AppKey;
                FuncDicHanlder dicAsyncCall = new FuncDicHanlder(ThreadAppFunc);
                AsyncCallback asyncCallBack = new AsyncCallback(OnComplete);
                // Every BeginInvoke is paired with the EndInvoke in OnComplete, which also logs
                // any exception thrown by ThreadAppFunc; the index is passed as state so that the
                // chain can go on.
                dicAsyncCall.BeginInvoke(AppKey, listIndex, asyncCallBack, listIndex);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(
                    delegate()
                    {
                        this.ShieldedBorder.Visibility = Visibility.Hidden;
                        this.BorderLoading.Visibility = Visibility.Hidden;
                        this.Cursor = Cursors.Arrow;
                    }));
            }

        }

        private int ThreadAppFunc(string AppKey, int listindex)
        {
            // Although ThreadAppFunc runs on a pool thread, it sends all its work to the UI thread
            // and waits. The device query and the creation of the controls therefore happen on the
            // dispatcher.
            this.Dispatcher.Invoke(new Action(
                   delegate()
                   {
                       ReadAppInfo(AppKey, listindex);
                   }));
            // Returns the index unchanged, so that OnComplete knows which entry has just been
            // read.
            return listindex;
        }

        private void ReadAppInfo(string AppKey, int listindex)
        {
            // If the device returns no info for this key, no row is added and the chain simply
            // moves on to the next app.
            IPhoneFileInfo getAppInfo = this.Pod.GetApplicationInfo(this.phone, AppKey);
            if ((getAppInfo != null) && this.GetAppXmlList != null && this.GetAppXmlList.Count > 0)
            {
                // The display name from the app list replaces the name the device returned, so the
                // list shows that name.
                getAppInfo.Name = this.GetAppXmlList[listindex].AppName;
                Border bd = new Border();
                bd.Width = 42;
                bd.Height = 42;
                bd.Margin = new Thickness(5, 5, 0, 5);
                BitmapSource Source = GetIconBitMapSource(getAppInfo.Icon);
                ImageBrush ib = new ImageBrush(Source);
                bd.Background = ib;
                bd.CornerRadius = new CornerRadius(6);
                Label lb = new Label();
                lb.Content = getAppInfo.Name;
                lb.VerticalAlignment = VerticalAlignment.Center;
                WrapPanel wp = new WrapPanel();
                wp.Tag = getAppInfo;
                wp.Children.Add(bd);
                wp.Children.Add(lb);
                this.LbAppInfo.Items.Add(wp);
                if (LbAppInfo.Items != null && LbAppInfo.Items.Count > 0)
                {
                    // Selecting index 0 raises SelectionChanged only when the selection actually
                    // changes, which happens when the first row is added. That row's folder is
                    // then loaded through LbAppInfo_SelectionChanged.
                    LbAppInfo.SelectedIndex = 0;
                }
            }
        }

        private BitmapSource GetIconBitMapSource(byte[] IconByte)
        {
            BitmapSource Source = null;
            // Null or empty bytes return null. Otherwise the bytes are decoded with System.Drawing
            // and copied into a second Bitmap, so that the result no longer depends on the stream
            // that is closed below. The copy is scaled to 42x42 and converted for WPF.
            if (IconByte != null && IconByte.Length > 0)
            {
                MemoryStream stream = new MemoryStream(IconByte);
                System.Drawing.Bitmap inner = new System.Drawing.Bitmap(stream);
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(inner);
                inner.Dispose();
                System.Drawing.Bitmap resized = KiResizeImage(bmp, 42, 42,0);
                bmp.Dispose();
                stream.Close();
                Source = TransBitmapSource.TransForm(resized);
            }
            return Source;
        }
        /// <summary>
        /// 异步调用完成后的回调
        /// </summary>
        /// <param name="Result"></param>
        private void OnComplete(IAsyncResult Result)
        {
            // Runs on the pool thread once an app has been read; the delegate recovered from
            // AsyncResult is needed to call EndInvoke.
            AsyncResult result = (AsyncResult)Result;
            FuncDicHanlder dicAsyncCall = (FuncDicHanlder)result.AsyncDelegate;
            int llfilelength;
            try
            {
                llfilelength = dicAsyncCall.EndInvoke(Result);
            }
            catch (Exception e)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.ERROR);
                llfilelength = (int)Result.AsyncState;
            }
            // After the first app (index 0), the first row's folder is loaded on the UI thread,
            // provided that row exists and has a name.
            if (llfilelength == 0)
            {
                this.Dispatcher.Invoke(new Action(
                    delegate()
                    {
                        if (this.LbAppInfo.Items.Count != 0)
                        {
                            WrapPanel wp = this.LbAppInfo.Items[0] as WrapPanel;
                            if (wp.Tag != null && wp.Tag is IPhoneFileInfo)
                            {
                                IPhoneFileInfo workmodel = wp.Tag as IPhoneFileInfo;
                                if (!string.IsNullOrEmpty(workmodel.Name))
                                {
                                    GetAppDirectoryInfo(workmodel.AppKey, workmodel.Path);
                                }
                            }
                        }
                    }));
            }
            // Moves on to the next index only after the current app has finished, so apps are read
            // strictly one after another and never in parallel.
            llfilelength++;
            this.ReadAppNode(llfilelength);


        }

        /// <summary>
        /// 实现图像的缩放
        /// </summary>
        /// <param name="bmp">原始位图</param>
        /// <param name="newW">新的宽度</param>
        /// <param name="newH">新的高度</param>
        /// <param name="Mode">保留着，暂时未用</param>
        /// <returns></returns>
        public static Bitmap KiResizeImage(Bitmap bmp, int newW, int newH, int Mode)
        {
            try
            {
                // Stretches the whole source into the new size without keeping the aspect ratio;
                // for example, a 120x60 icon becomes 42x42, squeezing it horizontally. Any failure
                // returns null.
                Bitmap b = new Bitmap(newW, newH);
                Graphics g = Graphics.FromImage(b);
                // 插值算法的质量
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, new Rectangle(0, 0, newW, newH), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                g.Dispose();
                return b;
            }
            catch
            {
                return null;
            }
        }

        private void CreateFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CreateFolder();
        }

        private void CreateFolder()
        {
            // Does nothing until a folder has been loaded, or when the name dialog is cancelled or
            // left empty. In tile view, the new folder gets a tile built like the loaded ones; in
            // details view, the whole folder is read again on the UI thread.
            try
            {
                string FolderName = "";
                if (!string.IsNullOrEmpty(UpLevelPath))
                {
                    TextAddFrm frmadd = new TextAddFrm("Create Folder");
                    StatisticsTool.SetWindowOwner(frmadd, ParentWindow);
                    frmadd.ShowDialog();
                    FolderName = frmadd.AddValue;
                    string Fpath = "";
                    if (!string.IsNullOrEmpty(FolderName))
                    {
                        if (this.ShowViewCase == 0)
                        {
                            // The name is passed by ref because the helper may change it to avoid
                            // a clash; the tile must show the name that was really created.
                            Fpath = CreateFolder(ref FolderName);
                            if (!string.IsNullOrEmpty(Fpath))
                            {
                                CreateObject = CreateContentView(FolderName, FileType.Directory, Fpath, true, null);
                                IPhoneFileInfo ipfo = new IPhoneFileInfo();
                                ipfo.Name = FolderName;
                                ipfo.Path = Fpath;
                                ipfo.Size = 0;
                                ipfo.Type = FileType.Directory;
                                CreateObject.DataContext = ipfo;
                                CreateObject.Tag = _keyName;
                            }
                        }
                        else
                        {
                            Fpath = this.CreateFolder(ref FolderName);
                            GetAppDirectoryInfo(_keyName, UpLevelPath);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                LogMessager.Init();
                // Failures anywhere, including a name that NewFileName cannot increase, are only
                // logged.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", er.StackTrace, er.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        private string CreateFolder(ref string FolderName)
        {
            // Finds the first free name, then creates the folder while the app connection is open.
            IntPtr connection_ = phone.AppConnection(_keyName);//链接APP文件系统
            string Fpath = "";
            try
            {
                while (true)
                {
                    // Backslashes are treated as slashes when looking for the last separator. If
                    // the path already ends with one, the name is appended directly: "/" with
                    // "New" gives "/New", and "/Documents" with "New" gives "/Documents/New".
                    int pathlength = UpLevelPath.Replace(@"\", "/").LastIndexOf("/");
                    if (pathlength == UpLevelPath.Length - 1)
                    {
                        Fpath = UpLevelPath + FolderName;
                    }
                    else
                    {
                        Fpath = UpLevelPath + "/" + FolderName;
                    }
                    if (!this.Pod.FileSystem.DirectoryExists(Fpath))
                    {
                        break;
                    }
                    // While the name is taken, NewFileName increases it: New, then New[1], then
                    // New[2], and so on until a free one is found.
                    FolderName = NewFileName(FolderName);
                }
                this.Pod.FileSystem.CreateDirectory(Fpath);
            }
            finally
            {
                phone.CloseAppConnection(connection_);//断开链接APP文件系统
            }
            return Fpath;
        }

        private void Import_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click opens the import menu right below the button. Because the menu's
            // Visibility is set back to Visible here, it can open again after a right click has
            // hidden it.
            this.MenuImport.Visibility = Visibility.Visible;
            this.MenuImport.PlacementTarget = this.Import;
            this.MenuImport.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.MenuImport.IsOpen = true;
        }

        private void Import_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hiding the menu on a right click keeps it from popping up as an ordinary context
            // menu.
            this.MenuImport.Visibility = Visibility.Hidden;
        }

        private void MenuItem_Files_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openfile = new OpenFileDialog();
                openfile.Multiselect = true;
                // Files are imported only into a loaded folder; when nothing is loaded, the choice
                // in the dialog is ignored.
                if (openfile.ShowDialog().Value == true && !string.IsNullOrEmpty(this.UpLevelPath))
                {
                    IntPtr connection_ = phone.AppConnection(_keyName);
                    // The importer receives the device key, the chosen files, the target folder,
                    // this page and the owner window. ShowDialog blocks until the progress window
                    // closes, and only then is the connection closed.
                    try
                    {
                        AbstractProgress Importer = new FileSystemImporter(this._infinity.ToString(), openfile.FileNames.ToList(), this.UpLevelPath, this, ParentWindow,false);
                        ProgressFrm pro = new ProgressFrm(Importer, this);
                        StatisticsTool.SetWindowOwner(pro, ParentWindow);
                        pro.ShowDialog();
                    }
                    finally
                    {
                        phone.CloseAppConnection(connection_);
                    }
                }

            }
            catch (Exception ei)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ei.StackTrace, ei.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        private void MenuItem_Folders_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Imports one chosen local folder into the current device folder, in the same way
                // as the file import.
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(this.UpLevelPath))
                {
                    IntPtr connection_ = phone.AppConnection(_keyName);
                    List<string> lstNames = new List<string>();
                    lstNames.Add(dlg.SelectedPath);
                    try
                    {
                        AbstractProgress Importer = new FileSystemImporter(this._infinity.ToString(), lstNames, this.UpLevelPath, this, ParentWindow,false);
                        ProgressFrm pro = new ProgressFrm(Importer, this);
                        StatisticsTool.SetWindowOwner(pro, ParentWindow);
                        pro.ShowDialog();
                    }
                    finally
                    {
                        phone.CloseAppConnection(connection_);
                    }
                }
            }
            catch (Exception ee)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// 创建文件到面板
        /// </summary>
        public void CreateFileToPanel(string FileName, FileType fileType, string FilePath, long FileSize)
        {
            // Runs through the dispatcher, so it can be called from any thread. In tile view, the
            // tile is appended by CreateContentView itself. In details view, the row is added to
            // the bound list; because List<T> raises no change notifications, Items.Refresh is
            // needed to show the new row.
            this.Dispatcher.Invoke(new Action(
                delegate()
                {

                    IPhoneFileInfo ipfo = new IPhoneFileInfo();
                    ipfo.Name = FileName;
                    ipfo.Path = FilePath;
                    ipfo.Size = FileSize;
                    ipfo.Type = fileType;
                    if (this.ShowViewCase == 0)
                    {
                        StackPanel NewStackPanel = CreateContentView(FileName, fileType, FilePath, true, null);
                        NewStackPanel.DataContext = ipfo;
                        NewStackPanel.Tag = _keyName;
                    }
                    else
                    {
                       FileInfoModel model=this.CreateFileModel(ipfo);
                       if (this.DgAppViewList.ItemsSource != null)
                       {
                           List<FileInfoModel> infomodel = this.DgAppViewList.ItemsSource as List<FileInfoModel>;
                           infomodel.Add(model);
                           
                       }
                       else
                       {
                           this.DgAppViewList.ItemsSource = new List<FileInfoModel> { model };
                       }
                       this.DgAppViewList.Items.Refresh();
                    }
                }));
        }

        private void BorderExport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExportFile();
        }

        private void ExportFile()
        {
            try
            {
                IList SelectList = null;
                // Takes the selection from whichever view is visible; its items are StackPanels in
                // tile view and FileInfoModels in details view.
                if (this.ShowViewCase == 0)
                {
                    SelectList = AppListBox.SelectedItems;
                }
                else
                {
                    SelectList = DgAppViewList.SelectedItems;
                }
                string FolderPath = "";
                if (_infinity != null && SelectList != null && SelectList.Count > 0)
                {
                    System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
                    // Cancelling the folder dialog leaves SelectedPath empty, so nothing is
                    // exported.
                    folderDlg.ShowDialog();
                    if (folderDlg.SelectedPath != string.Empty)
                    {
                        FolderPath = folderDlg.SelectedPath;
                    }
                    if (!string.IsNullOrEmpty(FolderPath))
                    {
                        IntPtr connection_ = phone.AppConnection(_keyName);
                        // The selected items become export nodes; the exporter runs in a modal
                        // progress window while the app connection is open.
                        try
                        {
                            List<PropertyNodeItem> _ExportList = GetSelectFileSystemInfo(SelectList);
                            AbstractProgress Exporter = new FileSystemExporter(_infinity.ToString(), FolderPath, _ExportList,false);
                            ProgressFrm ImpFrm = new ProgressFrm(Exporter);
                            StatisticsTool.SetWindowOwner(ImpFrm, ParentWindow);
                            ImpFrm.ShowDialog();
                        }
                        finally
                        {
                            phone.CloseAppConnection(connection_);
                        }
                    }
                }
                else
                {
                    // Also shown when the device key is missing, not only when nothing is
                    // selected.
                    StatisticsTool.NoSelectMessage(ParentWindow);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// 导出获取信息
        /// </summary>
        /// <returns></returns>
        private List<PropertyNodeItem> GetSelectFileSystemInfo(IList SelectList)
        {
            // Converts the selected items into export nodes holding path, name and folder flag.
            // Each item must be of the type the current view holds; details rows are marked as
            // folders by comparing their Type text with the enum name.
            List<PropertyNodeItem> lstProNodeItem = new List<PropertyNodeItem>();
            if (this.ShowViewCase == 0)
            {
                foreach (StackPanel sp in SelectList)
                {
                    IPhoneFileInfo ipfoItem = sp.DataContext as IPhoneFileInfo;
                    if (ipfoItem != null)
                    {
                        PropertyNodeItem nodeItem = new PropertyNodeItem();
                        nodeItem.Path = ipfoItem.Path;
                        nodeItem.Name = ipfoItem.Name;
                        if (ipfoItem.Type == FileType.Directory)
                        {
                            nodeItem.IsFolder = true;
                        }
                        lstProNodeItem.Add(nodeItem);
                    }
                }
            }
            else
            {
                foreach (FileInfoModel model in SelectList)
                {
                    PropertyNodeItem nodeItem = new PropertyNodeItem();
                    nodeItem.Path = model.Path;
                    nodeItem.Name = model.Name;
                    if (model.Type == FileType.Directory.ToString())
                    {
                        nodeItem.IsFolder = true;
                    }
                    lstProNodeItem.Add(nodeItem);
                }
            }
            return lstProNodeItem;
        }

        private void BorderDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeleteItems();
        }

        private void DeleteItems()
        {
            try
            {
                // Asks for confirmation first, then collects the device paths, the folders and the
                // exact UI items to remove, and runs the delete in a modal dialog. The connection
                // is closed and the overlay hidden only after that dialog has closed.
                IList SelectList = null;
                if (this.ShowViewCase == 0)
                {
                    SelectList = AppListBox.SelectedItems;
                }
                else
                {
                    SelectList = DgAppViewList.SelectedItems;
                }
                if (SelectList != null && SelectList.Count > 0)
                {
                    List<DeleteFiles> DeletePath = new List<DeleteFiles>();
                    List<IPhoneFileInfo> lstdelfolder = new List<IPhoneFileInfo>();

                    string remindmsg = ResourceHelper.getInstence().GetMessage("ITIP010");
                    string title = ResourceHelper.getInstence().GetMessage("ITIP004");
                    ConfirmFrm con = new ConfirmFrm(remindmsg, title, ConfirmButton.OKCancel, ConfirmIcon.Information);
                    StatisticsTool.SetWindowOwner(con, ParentWindow);
                    con.ShowDialog();
                    if (con.FirmResult)
                    {
                        IntPtr connection_ = phone.AppConnection(_keyName);
                        if (this.ShowViewCase == 0)
                        {
                            List<StackPanel> DeletePanel = new List<StackPanel>();
                            foreach (StackPanel sp in SelectList)
                            {
                                if (sp.DataContext is IPhoneFileInfo)
                                {
                                    IPhoneFileInfo ipfoItem = sp.DataContext as IPhoneFileInfo;
                                    DeleteFiles delfile = new DeleteFiles();
                                    delfile.Filespath = ipfoItem.Path;
                                    delfile.Filetype = ipfoItem.Type;
                                    DeletePath.Add(delfile);
                                    // Comparing the two enum names as strings gives the same
                                    // result as comparing the enum values.
                                    if (ipfoItem.Type.ToString() == FileType.Directory.ToString())
                                    {
                                        lstdelfolder.Add(ipfoItem);
                                    }
                                    // The same StackPanel instances are passed on, so that the
                                    // completion handler can remove them from AppListBox by
                                    // reference.
                                    DeletePanel.Add(sp);
                                }
                            }
                            DeleteFoldersOrFiles(DeletePath, false, DeletePanel, null, DeleteObject.ListBox, lstdelfolder);
                        }
                        else if (SelectList != null && SelectList.Count > 0)
                        {
                            List<FileInfoModel> DeleteModel = new List<FileInfoModel>();
                            foreach (FileInfoModel model in SelectList)
                            {
                                DeleteFiles delfile = new DeleteFiles();
                                delfile.Filespath = model.Path;
                                // The Type text is mapped back to the enum. Any other type name
                                // leaves Filetype at its default value.
                                if (model.Type == FileType.File.ToString())
                                {
                                    delfile.Filetype = FileType.File;
                                }
                                else if (model.Type == FileType.Directory.ToString())
                                {
                                    delfile.Filetype = FileType.Directory;
                                }
                                DeletePath.Add(delfile);
                                if (model.Type == FileType.Directory.ToString())
                                {
                                    IPhoneFileInfo ipfo = new IPhoneFileInfo();
                                    ipfo.Name = model.Name;
                                    ipfo.Path = model.Path;
                                    lstdelfolder.Add(ipfo);
                                }
                                // The very FileInfoModel objects from the bound list are
                                // collected, because the completion handler removes them by
                                // reference.
                                DeleteModel.Add(model);
                            }
                            DeleteFoldersOrFiles(DeletePath, false, null, DeleteModel, DeleteObject.DataGrid, lstdelfolder);
                        }
                        phone.CloseAppConnection(connection_);
                        ShieldedBorder.Visibility = Visibility.Hidden;
                        BorderLoading.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    StatisticsTool.NoSelectMessage(ParentWindow);
                }
            }
            catch (Exception ee)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.ERROR);
            }
        }



        private void DeleteFoldersOrFiles(List<DeleteFiles> DeletePath, bool IsJailbreaked, List<StackPanel> DeletePanel, List<FileInfoModel> DeleteModel, DeleteObject deleteobj, List<IPhoneFileInfo> DeleteFolder)
        {
            // The callers here always pass false for the jailbreak flag. The procedure raises
            // CompleteFsSuccessEvent on success, and the dialog stays open until the handler
            // closes it.
            AbstractProcedure proc = new DeleteFileSystem(this.Pod, DeletePath, IsJailbreaked, deleteobj, DeletePanel, DeleteModel, DeleteFolder);
            delFilesDiag = new MessageFrm(proc,false);
            delFilesDiag.CompleteFsSuccessEvent += new MessageFrm.CompleteFsSuccessHandle(delFilesDiag_CompleteFsSuccessEvent);
            StatisticsTool.SetWindowOwner(delFilesDiag, ParentWindow);
            delFilesDiag.ShowDialog();
        }

        void delFilesDiag_CompleteFsSuccessEvent(object UpdateDate, DeleteObject DeleteObject, List<IPhoneFileInfo> DeleteFolder)
        {
            // UpdateDate carries the UI items to remove: a List<StackPanel> for the tile view and
            // a List<FileInfoModel> for the grid, chosen by DeleteObject. The dialog is closed in
            // every case, even when nothing is removed.
            this.Dispatcher.Invoke(new Action(
                delegate()
                {
                    if (UpdateDate != null)
                    {
                        if (DeleteObject == Classes.DeleteObject.ListBox)
                        {
                            List<StackPanel> Panel = UpdateDate as List<StackPanel>;
                            if (Panel != null && Panel.Count > 0)
                            {
                                foreach (var item in Panel)
                                {

                                    this.AppListBox.Items.Remove(item);
                                }
                            }
                        }
                        else
                        {
                            
                            List<FileInfoModel> updatemodel = UpdateDate as List<FileInfoModel>;
                            if (updatemodel != null && updatemodel.Count > 0)
                            {
                                List<FileInfoModel> infomodel = this.DgAppViewList.ItemsSource as List<FileInfoModel>;
                                if (infomodel != null && infomodel.Count > 0)
                                {
                                    foreach (var item in updatemodel)
                                    {
                                        
                                        // Rows are removed from the bound list by reference, and
                                        // Refresh redraws the grid because the list sends no
                                        // notifications.
                                        infomodel.Remove(item);
                                        
                                    }
                                    this.DgAppViewList.Items.Refresh();
                                }
                            }
                        }
                    }
                    if (this.delFilesDiag != null)
                    {
                        this.delFilesDiag.Close();
                    }
                }));
        }

        private void BtnUpLevel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = "";
                // Does nothing when no folder is loaded or the root "/" is already shown.
                if (!string.IsNullOrEmpty(this.UpLevelPath) && this.UpLevelPath != @"/")
                {
                    path = GetPrantPath(this.UpLevelPath);
                    this.FileList = null;
                    this.ShieldedBorder.Visibility = Visibility.Visible;
                    BorderLoading.Visibility = Visibility.Visible;
                    // As in the tile double click, a new read starts in every state except
                    // Unstarted.
                    if (this.ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == ThreadState.Stopped)
                    {
                        this.ReadFileSystemThread = new Thread(delegate()
                        {
                            GetAppDirectoryInfo(_keyName, path);
                        });
                        ReadFileSystemThread.Start();
                    }
                    else if (ReadFileSystemThread.ThreadState != ThreadState.Unstarted)
                    {
                        this.ReadFileSystemThread = new Thread(delegate()
                        {
                            GetAppDirectoryInfo(_keyName, path);
                        });
                        ReadFileSystemThread.Start();
                    }
                }
            }
            catch (Exception er)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", er.StackTrace, er.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        private string CheckLast(string path, string checkobject)
        {
            // Removes the search text only when it ends the string: "/a/b/" becomes "/a/b", while
            // "/a/b" and strings without it come back unchanged.
            int checklength = path.LastIndexOf(checkobject);
            if (checklength != -1)
            {
                if (checklength == path.Length - 1)
                {
                    return path.Substring(0, checklength); ;
                }
                else
                {
                    return path;
                }
            }
            return path;
        }

        private string GetPrantPath(string UpLevelPath)
        {
            // Drops one trailing slash, then cuts after the last remaining slash and keeps that
            // slash. "/Documents/Photos/" gives "/Documents/", and "/Documents" gives "/". A path
            // with no slash comes back unchanged.
            string path = "";
            path = CheckLast(UpLevelPath, "/");
            int plength = path.LastIndexOf("/");
            if (plength != -1)
            {
                path = path.Substring(0, plength + 1);
            }
            return path;
        }

        private void BtnReload_Click(object sender, MouseButtonEventArgs e)
        {
            ReloadAppDirectory();
        }

        private void ReloadAppDirectory()
        {
            // Needs a known app and folder; the lambda reads UpLevelPath only when the thread
            // runs, so it uses the path current at that moment.
            if ((!string.IsNullOrEmpty(_keyName) && !string.IsNullOrEmpty(this.UpLevelPath)))
            {
                if (this.ShieldedBorder.Visibility == Visibility.Hidden)
                {
                    this.ShieldedBorder.Visibility = Visibility.Visible;
                    BorderLoading.Visibility = Visibility.Visible;
                }
                if (this.ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == ThreadState.Stopped)
                {
                    this.ReadFileSystemThread = new Thread(delegate()
                    {
                        GetAppDirectoryInfo(_keyName, this.UpLevelPath);
                    });
                    ReadFileSystemThread.Start();
                }
                else if (ReadFileSystemThread.ThreadState != ThreadState.Unstarted)
                {
                    this.ReadFileSystemThread = new Thread(delegate()
                    {
                        GetAppDirectoryInfo(_keyName, this.UpLevelPath);
                    });
                    ReadFileSystemThread.Start();
                }
            }
        }

        /// <summary>
        /// 文件重命名窗口
        /// </summary>
        private void RenameSelectItem()
        {
            // In tile view, the name and its TextBlock come from the selected tile. In details
            // view, they come from the selected model and its row container; that container is
            // null when the row has not been generated, for example when it is scrolled out of
            // view, and the grid rename then does nothing. An empty or cancelled dialog changes
            // nothing.
            try
            {
                string foldername = "";
                TextBlock tb = null;
                FileInfoModel model = null;
                DataGridRow Row = null;
                if (this.ShowViewCase == 0)
                {
                    object item = AppListBox.SelectedItem;
                    if (item != null && item is StackPanel)
                    {
                        StackPanel spanel = item as StackPanel;
                        foreach (var child in spanel.Children)
                        {
                            //判断是不是所要的控件类型
                            if (child is TextBlock)
                            {
                                tb = child as TextBlock;//转化一下
                                if (tb != null)
                                {
                                    foldername = tb.Text;
                                }
                            }
                        }
                    }
                }
                else
                {
                     object item = this.DgAppViewList.SelectedItem;
                     if (item != null && item is FileInfoModel)
                     {
                         model = item as FileInfoModel;
                         foldername = model.Name;
                         DataGrid dg = this.DgAppViewList;
                         Row = dg.ItemContainerGenerator.ContainerFromItem(model) as DataGridRow;
                     }
                }
                if (!string.IsNullOrEmpty(foldername))
                {
                    TextAddFrm frmadd = new TextAddFrm("Rename", foldername);
                    StatisticsTool.SetWindowOwner(frmadd, ParentWindow);
                    frmadd.ShowDialog();
                    string NewFolderName = frmadd.AddValue;
                    if (!string.IsNullOrEmpty(NewFolderName))
                    {
                        if (this.ShowViewCase == 0)
                        {
                            RenameFile(NewFolderName, tb);
                        }
                        else
                        {
                            RenameFile(model, Row, NewFolderName);
                        }
                    }
                }

            }
            catch (Exception ee)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        private void RenameFile(string FolderName, TextBlock textblock)
        {
            if (!string.IsNullOrEmpty(FolderName) && textblock != null)
            {
                // The new path is the old one with the shown name replaced by the new name:
                // "/Documents/a.txt" with a.txt renamed to b.txt gives "/Documents/b.txt". An
                // empty or cancelled name skips everything.
                string oldpath = textblock.Tag != null ? textblock.Tag.ToString() : "";

                string newpath = ReplaceLastName(oldpath, textblock.Text, FolderName);
                if (!string.IsNullOrEmpty(oldpath) && !string.IsNullOrEmpty(newpath))
                {
                    IntPtr connection_ = phone.AppConnection(_keyName);
                    try
                    {
                        this.Pod.FileSystem.Rename(oldpath, newpath);
                    }
                    finally
                    {
                        phone.CloseAppConnection(connection_);
                    }
                    // The TextBlock's text and Tag are updated only after the device rename has
                    // returned.
                    textblock.Text = FolderName;
                    textblock.Tag = newpath;
                    if (textblock.Parent is StackPanel)
                    {
                        StackPanel spanel = textblock.Parent as StackPanel;
                        spanel.ToolTip = FolderName;
                        // The tile's DataContext is updated as well, so that later exports,
                        // deletes and navigation use the new path.
                        if (spanel.DataContext is IPhoneFileInfo)
                        {
                            IPhoneFileInfo ipinfo = spanel.DataContext as IPhoneFileInfo;
                            ipinfo.Path = newpath;
                            ipinfo.Name = FolderName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DataGridView Row Rename
        /// </summary>
        /// <param name="FileInfo"></param>
        /// <param name="GridRow"></param>
        /// <param name="FolderName"></param>
        private void RenameFile(FileInfoModel FileInfo, DataGridRow GridRow, string FolderName)
        {
            if (FileInfo != null && GridRow != null)
            {
                // Builds the new path the same way as the tile rename, then updates the bound
                // model and redraws the grid so that the new name and path show.
                string oldpath = FileInfo.Path != null ? FileInfo.Path : "";

                string newpath = ReplaceLastName(oldpath, FileInfo.Name, FolderName);
                if (!string.IsNullOrEmpty(oldpath) && !string.IsNullOrEmpty(newpath))
                {
                    IntPtr connection_ = phone.AppConnection(_keyName);
                    try
                    {
                        this.Pod.FileSystem.Rename(oldpath, newpath);
                    }
                    finally
                    {
                        phone.CloseAppConnection(connection_);
                    }
                    FileInfoModel row = GridRow.Item as FileInfoModel;
                    row.Name = FolderName;
                    row.Path = newpath;
                    GridRow.UpdateLayout();
                    this.DgAppViewList.Items.Refresh();
                }
            }
        }

        private static string ReplaceLastName(string path, string oldName, string newName)
        {
            // Replaces only the last occurrence of the name, which is the item's own segment.
            int index = string.IsNullOrEmpty(oldName) ? -1 : path.LastIndexOf(oldName, StringComparison.Ordinal);
            if (index == -1)
            {
                return path;
            }
            return path.Substring(0, index) + newName + path.Substring(index + oldName.Length);
        }

        private void textBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Slow-click rename. The name block gets the click before the ListView updates its
            // selection, so SelectedItem is still the tile chosen earlier. The timer starts only
            // when the clicked name equals that tile's name, in practice when the user clicks the
            // name of a tile that is already selected.
            object item = AppListBox.SelectedItem;
            if (item != null && item is StackPanel)
            {
                StackPanel spanel = item as StackPanel;
                if (spanel != null && spanel.Children != null && spanel.Children.Count > 0)
                {
                    foreach (var child in spanel.Children)
                    {
                        //判断是不是所要的控件类型
                        if (child is TextBlock)
                        {
                            TextBlock textblock = sender as TextBlock;
                            TextBlock childBlock = child as TextBlock;//转化一下

                            if (e.ClickCount == 1 && textblock.Text == childBlock.Text)
                            {
                                // A pool of nothing is involved: a new thread waits 500 ms and
                                // opens the rename dialog on the UI thread only if no double click
                                // has cleared firstClick in the meantime.
                                firstClick = true;
                                Thread MsgThread = new Thread(
                                            delegate()
                                            {
                                                Thread.Sleep(500);
                                                if (firstClick)
                                                {
                                                    this.Dispatcher.Invoke(new Action(
                                                     delegate()
                                                     {
                                                         TextAddFrm frmadd = new TextAddFrm("Rename", textblock.Text);
                                                         StatisticsTool.SetWindowOwner(frmadd, ParentWindow);
                                                         frmadd.ShowDialog();
                                                         string FolderName = frmadd.AddValue;
                                                         RenameFile(FolderName, textblock);
                                                     }));
                                                }
                                            });
                                MsgThread.Start();
                            }
                            else if (e.ClickCount == 2)
                            {
                                // The double click clears the flag, so the pending rename is
                                // dropped while the tile's own handler opens or previews the item.
                                firstClick = false;
                            }
                            break;
                        }
                    }
                }
            }
        }

        private string NewFileName(string FileName)
        {
            // Adds "[1]" to a name without brackets. Otherwise every bracket group is increased by
            // myEvaluator: "New[1]" becomes "New[2]", and "a[1]b[3]" becomes "a[2]b[4]". An empty
            // or null name comes back unchanged.
            if (!string.IsNullOrEmpty(FileName))
            {
                Regex reg = new Regex(@"\[([^\]]*)\]");
                MatchCollection Matches = reg.Matches(FileName);
                if (Matches != null && Matches.Count > 0)
                {
                    FileName = Regex.Replace(FileName, @"\[([^\]]*)\]", myEvaluator);
                }
                else
                {
                    FileName = FileName + "[1]";
                }
            }
            return FileName;
        }

        private string myEvaluator(Match m)
        {
            // Empty brackets give [0]. Text that is not a number, such as "[a]", makes
            // Convert.ToInt32 throw, and the exception reaches the caller.
            int newnum = 0;
            string value = m.Groups[1].Value;
            if (!string.IsNullOrEmpty(value))
            {
                newnum = Convert.ToInt32(value) + 1;
            }
            return "[" + newnum + "]";
        }

        private void BorderView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same open and hide pattern as the Import button, applied to the view menu.
            this.MenuView.Visibility = Visibility.Visible;
            this.MenuView.PlacementTarget = this.BorderView;
            this.MenuView.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.MenuView.IsOpen = true;
        }

        private void BorderView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.MenuView.Visibility = Visibility.Hidden;
        }

        private void MenuItem_Tiles_Click(object sender, RoutedEventArgs e)
        {
            // Switches to tiles, clears them and reads the current folder again, since the tiles
            // are not kept up to date while the grid is shown.
            this.AppListBox.Visibility = Visibility.Visible;
            this.DgAppViewList.Visibility = Visibility.Hidden;
            this.ShowViewCase = 0;
            this.AppListBox.Items.Clear();
            ShowDateView();
        }

        private void MenuItem_Detils_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the grid, unbinds it and reads the current folder again for the same
            // reason.
            this.AppListBox.Visibility = Visibility.Hidden;
            this.DgAppViewList.Visibility = Visibility.Visible;
            this.ShowViewCase = 1;
            this.DgAppViewList.ItemsSource = null;
            ShowDateView();
        }

        private void ShowDateView()
        {
            // Does nothing before a folder has been loaded. Unlike the other readers, it starts a
            // new thread without checking the state of the previous one.
            if (!string.IsNullOrEmpty(_keyName) && !string.IsNullOrEmpty(this.UpLevelPath))
            {
                ShieldedBorder.Visibility = Visibility.Visible;
                BorderLoading.Visibility = Visibility.Visible;
                this.ReadFileSystemThread = new Thread(delegate()
                {
                    GetAppDirectoryInfo(_keyName, this.UpLevelPath);
                });
                ReadFileSystemThread.Start();
            }
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            object item = AppListBox.SelectedItem;
            StackPanel spanel = item as StackPanel;
            if (spanel != null)
            {
                UIElementCollection collect = spanel.Children;
            }
            /*判断触发的键盘事件*/
            if (e.Key == Key.F2)
            {
               this.RenameSelectItem();
            }
            else if (e.Key == Key.Delete)
            {
                this.DeleteItems();

            }
            /*控制键+A实现全选操作*/
            else if ((System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control) && (e.Key == Key.A))
            {
                if (this.ShowViewCase == 0)
                {
                    AppListBox.SelectAll();
                }
                else
                {
                    DgAppViewList.SelectAll();
                }
            }
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both right-hand views get the page height minus the two toolbar rows, with a floor
            // of 0; for example, 600 minus 30 minus 26 gives 544. These ActualHeights come from
            // the previous layout pass.
            double value = e.NewSize.Height - this.toolBotton.ActualHeight - this.AddPanel.ActualHeight;
            if (value < 0)
            {
                value = 0;
            }
            this.LbAppInfo.Height = e.NewSize.Height;
            this.DgAppViewList.Height = value;
            this.AppListBox.Height = value;
            // The address text takes the panel width minus the 70-wide label and a 10-pixel gap,
            // with a floor of 0, so that long paths are trimmed with an ellipsis.
            double LableWidth =  this.AddPanel.ActualWidth - this.Directory.Width - 10;
            if (LableWidth < 0)
            {
                LableWidth  =0;
            }
            this.TxtAddressName.Width = LableWidth;
            // The overlay is aligned top-left with no size set in XAML, so it is sized here to
            // cover the whole page.
            this.ShieldedBorder.Width = e.NewSize.Width;
            this.ShieldedBorder.Height = e.NewSize.Height;
        }

        /// <summary>
        /// The context-menu entries call the same methods as the toolbar and keyboard, so they
        /// behave in the same way.
        /// </summary>
        private void MenuReload_Click(object sender, RoutedEventArgs e)
        {
            ReloadAppDirectory();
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

        private void MenuCreateFolder_Click(object sender, RoutedEventArgs e)
        {
            CreateFolder();
        }

        private void DgAppViewList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Works on the preview event, so SelectedItem is still the row chosen before this
            // click. A single click on the name text (txtFileName) of that row starts the same 500
            // ms delayed rename as the tiles, and a double click cancels it.
            object item = this.DgAppViewList.SelectedItem;
            if (item != null)
            {
                FileInfoModel model = item as FileInfoModel;
                if (model != null)
                {
                    if ((e.ClickCount == 1) && (e.OriginalSource is TextBlock)
                        && ((TextBlock)e.OriginalSource).Name == "txtFileName" && model.Name == ((TextBlock)e.OriginalSource).Text)
                    {
                        this.RowFristClick = true;
                        Thread MsgThread = new Thread(
                                    delegate()
                                    {
                                        Thread.Sleep(500);
                                        if (this.RowFristClick)
                                        {
                                            this.Dispatcher.Invoke(new Action(
                                             delegate()
                                             {
                                                 RenameSelectItem();
                                             }));
                                        }
                                    });
                        MsgThread.Start();
                    }
                    else
                    {
                        if (e.ClickCount == 2)
                        {
                            this.RowFristClick = false;
                        }
                    }
                }
            }
        }
        private void DgAppViewList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Folders with an app key and a path are opened on a new thread. All other rows go
                // to ClickFiles for an image preview.
                if (sender is DataGrid)
                {
                    DataGrid dgView = sender as DataGrid;
                    object item = dgView.SelectedItem;
                    if (item != null && item is FileInfoModel)
                    {
                        FileInfoModel filemodel = item as FileInfoModel;
                        if (filemodel != null && !string.IsNullOrEmpty(filemodel.AppKeyName) && !string.IsNullOrEmpty(filemodel.Path) && filemodel.Type == FileType.Directory.ToString())
                        {
                            ShieldedBorder.Visibility = Visibility.Visible;
                            BorderLoading.Visibility = Visibility.Visible;
                            this.Cursor = Cursors.Wait;
                            // Here a new read starts only when there is no previous thread, when
                            // it has stopped, or when it is Unstarted; while an earlier read is
                            // still running, the double click starts nothing.
                            if (this.ReadFileSystemThread == null || ReadFileSystemThread.ThreadState == ThreadState.Stopped)
                            {
                                this.ReadFileSystemThread = new Thread(delegate()
                                {
                                    GetAppDirectoryInfo(filemodel.AppKeyName, filemodel.Path);
                                });
                                ReadFileSystemThread.Start();
                            }
                            else if (ReadFileSystemThread.ThreadState == ThreadState.Unstarted)
                            {
                                this.ReadFileSystemThread = new Thread(delegate()
                                {
                                    GetAppDirectoryInfo(filemodel.AppKeyName, filemodel.Path);
                                });
                                ReadFileSystemThread.Start();
                            }
                        }
                        else
                        {
                        string checkpath = filemodel.Path.ToLower(); ;
                        ClickFiles(checkpath, filemodel.Path, filemodel.Name);
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ee.StackTrace, ee.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Without a selection, Export, Delete and Rename are shrunk to zero height. With a
            // selection, they get the Reload item's height again. Create Folder and View are
            // always shown.
            object item = null;
            if (this.ShowViewCase == 0)
            {
                item = this.AppListBox.SelectedItem;
            }
            else
            {
                item = this.DgAppViewList.SelectedItem;
            }
            if (item == null)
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

      
    }
}
