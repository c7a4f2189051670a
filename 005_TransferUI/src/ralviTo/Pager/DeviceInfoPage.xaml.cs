/*
 * Shows one connected device's details and storage use. Page_Loaded looks up the device by the key
 * passed to the constructor, fills the info labels, sets the wifi radio buttons and builds
 * quick-link tiles. It then starts ReadDeviceInfo's worker thread, which waits for the music
 * database, totals track sizes by category and reads device capacities into the shared size
 * fields. DrawPicture turns those fields into segment widths on the UI dispatcher, and
 * DrawDeviceMinPicture builds the matching legend. The legend must come after the bar because it
 * uses OtherSize, which is computed while the bar is drawn. Clicking a tile selects the matching
 * node in the main window's tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using CalrivioPodLib.CPod;
using ralviTo.Classes.ResManager;
using System.Diagnostics;
using ralviTo.Classes;
using ralviTo.Dialog;
using SymeVex.TreeModel;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Control;
using ToolsHelper.Tool;
using CalrivioPodLib.Databinding;
using System.Windows.Input;
using ToolsHelper.SysLog;
using ToolsHelper;
using System.Windows.Threading;
using ToolsHelper.RegisterInfo;


namespace ralviTo.Pager
{
    /// <summary>
    /// Interaction logic for DeviceInfoPage.xaml
    /// </summary>
    public partial class DeviceInfoPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Device key given to the constructor. Its ToString() is used to look up the CIPod, build
        /// the nav tiles, eject the device and find its node in the main window's tree. It is null
        /// when the parameterless constructor was used, and then Page_Loaded does nothing.
        /// </summary>
        private object Infinity;   //DevicePath
        /// <summary>
        /// Owner window, used as the dialog owner and for eject, tree selection and page jumps; it
        /// is null only with the parameterless constructor.
        /// </summary>
        private MainWindow _window = null;

        //盛大小的变量
        private long canvaswidth = 0;
        /// <summary>
        /// Storage fields from DataTotalCapacity through OtherSize are written by
        /// LoadingDeviceFileSize, StatisticsMusicSize and DrawPicture, and read when the bar and
        /// legend are drawn. They are shared between the worker thread and dispatcher callbacks.
        /// </summary>
        private long DataTotalCapacity = 0;
        private long DataAvailableCapacity = 0;
        private long DiskTotalCapacity = 0;
        private long SystemTotalCapacity = 0;
        private long SystemAvailableCapacity = 0;
        private long ApplicationUsage = 0;
        private long MusicLen = 0;
        private long MovieLen = 0;
        private long RingtoneLen = 0;
        private long BooksLen = 0;
        private long OtherSize = 0;
        /// <summary>
        /// Set after the first successful load. While it is false, Page_Loaded also loads the
        /// device image.
        /// </summary>
        private bool isLoadPage = false;

        private delegate void FuncDicHanlder(bool isLoad);

        //设备与线程
        private CIPod Pod = null;
        /// <summary>
        /// Guards Page_Loaded. WPF raises Loaded again each time the page re-enters the visual
        /// tree, and this flag stops the labels and tiles from being rebuilt. It stays false if the
        /// device lookup fails, so a later Loaded tries again.
        /// </summary>
        private bool InitFinish = false;
        /// <summary>
        /// Background thread that reads device data. ReadDeviceInfo checks it so that only one read
        /// runs at a time.
        /// </summary>
        private Thread DeviceThread;

        #region 资源地址

        //颜色块地址
        private string colorblockPath = "../Resource/DeviceImg/{0}";

        #endregion

        #region constructors
        /// <summary>
        /// Leaves Infinity and _window null, so Page_Loaded skips all loading for a page made this
        /// way.
        /// </summary>
        public DeviceInfoPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the Refresh button only exists once the
            // XAML has been loaded.
            SetButtonImage();
        }

        /// <summary>
        /// infinity is the device key looked up in CIPodManager; window is the main window used for
        /// dialogs, eject and tree navigation.
        /// </summary>
        public DeviceInfoPage(object infinity, MainWindow window)
        {
            Infinity = infinity;
            _window = window;
            InitializeComponent();
            SetButtonImage();
        }

        #endregion

        /// <summary>
        /// Runs the one-time setup on the UI thread, then hands the slow device reads to
        /// ReadDeviceInfo. All steps need a non-null device key and a CIPod found for that key.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (InitFinish == false)
            {
                Trace.Write("\n device info loaded1 \n");

                if (Infinity != null)
                {
                    // Lookup by the key's string form; a null result leaves the page empty and
                    // InitFinish false.
                    Pod = CIPodManager.getInstence().GetCIPodByKey(Infinity.ToString());
                    // Asks the resource helper for a resource dictionary for this page before any
                    // label or message text is read.
                    ResourceHelper.getInstence().GetResourceDictionaryPath(this, 0);

                    if (Pod != null)
                    {
                        SoftwareInfo softinfo = SoftwareInfo.getInstence();
                        //硬件不支持是 或者 软件不支持wifi默认隐藏该区域
                        if (Pod.WifiState == -1 || !softinfo.IsSupportWifi)
                        {
                            // WifiState -1 or a build without wifi support hides the whole wifi
                            // row. Otherwise 0 checks WifiOff and any other value checks WifiNo.
                            WifiWrap.Visibility = Visibility.Hidden;
                        }
                        else if (Pod.WifiState == 0)
                        {
                            WifiOff.IsChecked = true;
                            WifiNo.IsChecked = false;
                        }
                        else
                        {
                            WifiOff.IsChecked = false;
                            WifiNo.IsChecked = true;
                        }

                        //show base device information
                        LoadingDeviceBaseInfo(Pod);

                        //不是从别的界面返回 则加载图片
                        if (!isLoadPage)
                        {
                            // Only on the first load, since the device image does not change while
                            // the page lives.
                            LoadingDeviceImage(Pod);
                        }


                        //**********这里主要解决mini版本不需要的快捷条目不操作，而中心页还在修改 start*********
                        if (softinfo.ProgramBaseInfo.AppName == AppNameEnum.Mini)
                        {
                            // The Mini build collapses the quick-link area by setting heights to
                            // 0. LoadNavImg still runs and fills NavPanel.
                            QuickEntry.Height = 0;
                            LineReact.Height = 0;
                        }
                        //******************************end************************* 
                        LoadNavImg();

                        // Starts the background read. The flags below are set at once, without
                        // waiting for the thread to finish.
                        ReadDeviceInfo(isLoadPage);

                        isLoadPage = true;
                        InitFinish = true;
                    }
                }
            }
        }

        /// <summary>
        /// read device infomation
        /// </summary>
        private void ReadDeviceInfo(bool isLoadPage)
        {
            // A new thread is started only when none exists or the last one has ended. A reload
            // request during a running read is ignored.
            if (DeviceThread == null || !DeviceThread.IsAlive)
            {
                DeviceThread = new Thread(delegate()
                {
                    #region read data

                    // Order matters. The device info is refreshed first, and WaitForMusicDBReady
                    // blocks this worker thread until the track list can be summed. DrawPicture
                    // then marshals the bar drawing onto the UI thread and uses the sizes gathered
                    // here.
                    try
                    {
                        Pod.RefreshDeviceInfo();
                        Pod.WaitForMusicDBReady();
                        StatisticsMusicSize();
                        LoadingDeviceFileSize(Pod);
                        DrawPicture(Pod);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        return;
                    }

                    #endregion


                    #region  visible

                    // Runs after DrawPicture's synchronous Invoke, so OtherSize is already set
                    // when the legend is built. The old legend entries are removed first so that a
                    // reload does not append duplicates.
                    Dispatcher.Invoke(new Action(delegate
                       {
                           int count = Description.Children.Count;
                           if (count > 0)
                           {
                               Description.Children.RemoveRange(0, count);
                           }
                           DrawDeviceMinPicture();
                           // Swaps the loading tip for the drawn bar; ReLoad_MouseLeftButtonUp
                           // does the reverse before each reread.
                           PicturePanel.Visibility = Visibility.Visible;
                           TipsMessage.Visibility = Visibility.Hidden;
                       }));

                    #endregion

                });
                DeviceThread.Start();
            }

        }


        /// <summary>
        /// wifi on off
        /// </summary>
        private void WifiOff_Click(object sender, RoutedEventArgs e)
        {
            // Turns wifi sync off. When the device is currently connected over wifi, the user must
            // confirm first, because the page then also ejects the device.
            try
            {
                if (Pod != null)
                {
                    if (Pod.iPod.PodConnectType == IPhoneConnector.ConnetTypeEnum.WiFi)
                    {
                        ResourceHelper res = ResourceHelper.getInstence();
                        string confirmMsg = res.GetMessage("ITIP065");
                        string confirmTitle = res.GetMessage("ITIP004");
                        ConfirmFrm frmConfirm = new ConfirmFrm(confirmMsg, confirmTitle, ConfirmButton.OKCancel, ConfirmIcon.Information);
                        StatisticsTool.SetWindowOwner(frmConfirm, _window);
                        frmConfirm.ShowDialog();
                        // On confirm, wifi is disabled and the device is ejected through the main
                        // window by its key. On cancel, the WifiNo button is re-checked so the
                        // radio pair still shows the unchanged state.
                        if (frmConfirm.FirmResult)
                        {
                            Pod.EnableWifi(false);
                            _window.EjectDevice(Infinity.ToString(), true);
                        }
                        else
                        {
                            WifiNo.IsChecked = true;
                        }
                    }
                    else
                    {
                        // Over a non-wifi connection, wifi is disabled with no prompt.
                        Pod.EnableWifi(false);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure in the toggle or eject is written to the error log and the UI is
                // left as it is.
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// wifi on and off
        /// </summary>
        private void WifiNo_Click(object sender, RoutedEventArgs e)
        {
            // Enables wifi sync and then shows a single-button message dialog owned by the main
            // window.
            if (Pod == null)
            {
                return;
            }
            Pod.EnableWifi(true);

            // The click handler already runs on the UI thread, so this Invoke runs the dialog at
            // once and blocks until it closes.
            Dispatcher.Invoke(new Action(delegate
             {
                 ConfirmFrm dialog = new ConfirmFrm(ResourceHelper.getInstence().GetMessage("ITIP061"), ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.OK);
                 StatisticsTool.SetWindowOwner(dialog, _window);
                 dialog.ShowDialog();
             }));

        }


        /// <summary>
        /// load device image
        /// </summary>
        private void LoadingDeviceImage(CIPod Pod)
        {
            //Image Path
            var str = ReturnIconAllPath(ResourceHelper.getInstence().GetIconKeyValues(Pod.DeviceInfo.Family.ToString()));

            // The icon path comes from the resource helper, keyed by the device family's enum
            // name, and is resolved relative to the application.
            DeviceImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(str, UriKind.Relative));
        }

        /// <summary>
        /// Only prefixes the given path: "/a.png" becomes "../Resource/a.png". The argument must
        /// start with a slash to form a valid relative path.
        /// </summary>
        public static string ReturnIconAllPath(string IconPath)
        {
            return string.Format("../Resource{0}", IconPath);
        }

        /// <summary>
        /// load device base info
        /// </summary>
        private void LoadingDeviceBaseInfo(CIPod Pod)
        {
            var deviceName = Pod.DeviceInfo.DeviceName;
            // An empty or null device name shows as "unknown".
            lblDeviceName.Text = string.IsNullOrEmpty(deviceName) ? "unknown" : deviceName;
            // Underscores in enum names become spaces, so iPod_touch_4G is shown as "iPod touch
            // 4G".
            lblDeviceType.Content = Pod.DeviceInfo.DeviceType.ToString().Replace("_", " ");
            lblFamily.Content = Pod.DeviceInfo.Family.ToString().Replace("_", " ");
            lblSerialNumber.Content = Pod.DeviceInfo.SerialNumber;
            lblVersion.Content = Pod.DeviceInfo.Version;
            // Color, phone number and battery rows exist only for iOS devices; the else branch
            // hides all three.
            if (Pod.DeviceInfo.IsIosDevice)
            {

                WpDeviceColor.Height = 26;
                string deviceColor = "";
                if (!string.IsNullOrEmpty(Pod.DeviceInfo.DeviceColor))
                {
                    deviceColor = Pod.DeviceInfo.DeviceColor;
                }
                else
                {
                    // A missing color is shown as black.
                    deviceColor = "black";
                }
                lblDeviceColor.Content = deviceColor;

                //add ios title
                if (lblVersionTitle.Content != null && !lblVersionTitle.Content.ToString().Contains("iOS"))
                {
                    lblVersionTitle.Content = "iOS " + lblVersionTitle.Content;
                }

                //ipod not show phone number
                if (Pod.DeviceInfo.Family >= CalrivioPodLib.Parsers.iTunesDB.DeviceFamily.iPod_touch
                    && Pod.DeviceInfo.Family <= CalrivioPodLib.Parsers.iTunesDB.DeviceFamily.iPod_touch_4G)
                {
                    WpPhoneNumber.Height = 0;
                }
                else
                {
                    WpPhoneNumber.Height = 26;
                    lblPhoneNumber.Content = Pod.DeviceInfo.PhoneNumber;
                }

                //battery
                string charging = ResourceHelper.getInstence().GetKeyValues("DeviceInfo_Charging");

                WpBattery.Height = 26;
                // Charging at 80 gives the localized charging text, then " 80%". Not charging
                // gives just "80%".
                lblBattery.Content = string.Format("{0}", Pod.DeviceInfo.BarreyCharging ? charging + " " + Pod.DeviceInfo.CurrentCapacity + "%" : Pod.DeviceInfo.CurrentCapacity + "%");
            }
            else
            {
                WpDeviceColor.Height = 0;
                WpPhoneNumber.Height = 0;
                WpBattery.Height = 0;
            }
        }

        /// <summary>
        /// load device fize size
        /// </summary>
        private void LoadingDeviceFileSize(CIPod Pod)
        {
            DataTotalCapacity = Pod.DeviceInfo.TotalDataCapacity;
            string strDataTotalCapacity = CommonTools.GetFileSizeString(DataTotalCapacity, 2);

            DataAvailableCapacity = Pod.DeviceInfo.TotalDataAvailable;


            DiskTotalCapacity = Pod.DeviceInfo.TotalDiskCapacity;

            SystemTotalCapacity = Pod.DeviceInfo.TotalSystemCapacity;
            SystemAvailableCapacity = Pod.DeviceInfo.TotalSystemAvailable;
            ApplicationUsage = Pod.DeviceInfo.MobileApplicationUsage;

            //计算音乐的总大小
            StatisticsMusicSize();

        }

        /// <summary>
        /// 计算音乐的大小
        /// </summary>
        private void StatisticsMusicSize()
        {

            if (Pod.Tracks != null)
            {
                DataBoundList<Track> list = Pod.Tracks.BindingList;
                // Music is every existing track that is not a ringtone, an ePub or PDF book, or a
                // video. Only tracks whose file exists are counted in any category, so missing
                // files add nothing.
                MusicLen = list.Where(me => me.MediaType != CalrivioPodLib.Parsers.iTunesDB.MediaType.Ringtone && me.MediaType != CalrivioPodLib.Parsers.iTunesDB.MediaType.EpubBook && me.MediaType != CalrivioPodLib.Parsers.iTunesDB.MediaType.PdfBook && !me.IsVideo && me.FileIsExist).Sum(p => p.FileSize.ByteCount);
                // Video is decided by IsVideo alone, so a video is never also counted as music,
                // ringtone or book by these filters unless its MediaType matches them.
                MovieLen = list.Where(me => me.IsVideo && me.FileIsExist).Sum(p => p.FileSize.ByteCount);
                RingtoneLen = list.Where(me => me.MediaType == CalrivioPodLib.Parsers.iTunesDB.MediaType.Ringtone && me.FileIsExist).Sum(p => p.FileSize.ByteCount);
                BooksLen = list.Where(me => (me.MediaType == CalrivioPodLib.Parsers.iTunesDB.MediaType.EpubBook || me.MediaType == CalrivioPodLib.Parsers.iTunesDB.MediaType.PdfBook) && me.FileIsExist).Sum(p => p.FileSize.ByteCount);
            }
        }

        #region draw drawing


        //drawing block
        private void DrawingBlock(string name, string picpath, long size)
        {
            if (size != 0)
            {
                WrapPanel wrap = new WrapPanel();
                wrap.Margin = new Thickness(0, 10, 8, 0);
                Label lbl = new Label();
                // Sizes are formatted to two decimals, and the unit word the formatter may return
                // is replaced with "B".
                lbl.Content = name + ": " + CommonTools.GetFileSizeString(size, 2).Replace("字节", "B");
                if (picpath != "")
                {
                    // picpath is a file name placed into colorblockPath; an empty picpath leaves
                    // the entry without a swatch.
                    Uri uri = new Uri(string.Format(colorblockPath, picpath), UriKind.Relative);
                    Image img = new Image();
                    img.Source = new System.Windows.Media.Imaging.BitmapImage(uri);
                    img.Height = 16;
                    img.Width = 16;
                    wrap.Children.Add(img);
                }
                wrap.Children.Add(lbl);
                Description.Children.Add(wrap);
            }
        }

        //draw drawing
        private void DrawPicture(CIPod Pod)
        {
            if (DiskTotalCapacity >= 0 && Pod != null)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        //设备的信息
                        Pod.RefreshDeviceInfo();
                        LoadingDeviceFileSize(Pod);

                        string deviceName = CommonTools.GetFileSizeString(DiskTotalCapacity, 2);
                        CapacityInfo.Text = deviceName;

                        string free = CommonTools.GetFileSizeString(DataAvailableCapacity, 2);
                        FreeInfo.Text = free;

                        // Used space is the disk total minus the data partition's free space.
                        long UsedSize = DiskTotalCapacity - DataAvailableCapacity;
                        string used = CommonTools.GetFileSizeString(UsedSize, 2);
                        UsedInfo.Text = used;

                        //计算各个数据占的比例
                        double SystemWidth = (double)SystemTotalCapacity / DiskTotalCapacity;
                        double AppWidth = (double)ApplicationUsage / DiskTotalCapacity;
                        double MusicWidth = (double)MusicLen / DiskTotalCapacity;
                        double MovieWidth = (double)MovieLen / DiskTotalCapacity;
                        double RingtoneWidth = (double)RingtoneLen / DiskTotalCapacity;

                        double BooksWidth = (double)BooksLen / DiskTotalCapacity;

                        double FreeWidth = (double)DataAvailableCapacity / DiskTotalCapacity;
                        
                        //目前已知
                        if (Pod.DeviceInfo.IsIosDevice)
                        {
                            // Other is whatever the known categories and free space leave over.
                            // For example, 100 total minus 10 system, 20 apps, 15 music, 5 video,
                            // 1 ringtone, 2 books and 30 free gives 17. Non-iOS devices leave apps
                            // and books out of the sum. The result can be negative; AddWidth and
                            // the legend both clamp it to 0.
                            OtherSize = DiskTotalCapacity - SystemTotalCapacity - this.ApplicationUsage - MusicLen - MovieLen - RingtoneLen - BooksLen - DataAvailableCapacity;
                        }
                        else
                        {
                            OtherSize = DiskTotalCapacity - SystemTotalCapacity - MusicLen - MovieLen - RingtoneLen - DataAvailableCapacity;
                        }
                        double OtherWidth = (double)OtherSize / DiskTotalCapacity;

                        // The available width of the bar's container; it is 0 before the layout
                        // has run, and then every segment is 0 wide.
                        double returnwidth = BorderCapacity.ActualWidth > 0 ? BorderCapacity.ActualWidth : 0;

                        // AddWidth enlarges small segments and drops fractions, so the segments'
                        // total can exceed the bar. The trim at the end corrects this.
                        double WidthSystem = AddWidth(CheckNaNAndInfinity(returnwidth * SystemWidth));
                        double WidthApp = AddWidth(CheckNaNAndInfinity(returnwidth * AppWidth));
                        double WidthMusic = AddWidth(CheckNaNAndInfinity(returnwidth * MusicWidth));
                        double WidthMovie = AddWidth(CheckNaNAndInfinity(returnwidth * MovieWidth));
                        double WidthRingtone = AddWidth(CheckNaNAndInfinity(returnwidth * RingtoneWidth));
                        double WidthBooks = AddWidth(CheckNaNAndInfinity(returnwidth * BooksWidth));
                        double WidthOther = AddWidth(CheckNaNAndInfinity(returnwidth * OtherWidth));
                        double WidthFree = AddWidth(CheckNaNAndInfinity(returnwidth * FreeWidth));

                        // Lastboard tracks the rightmost segment with width, and sumbordersize the
                        // running total of drawn widths. Both are updated in the bar's
                        // left-to-right order: system, music, movie, ringtone, books, app, other.
                        Border Lastboard = null;
                        double sumbordersize = 0;

                        if (WidthSystem > 0)
                        {
                            SystemInfo.Width = WidthSystem;
                            SystemInfo.CornerRadius = new CornerRadius(6, 0, 0, 6);
                            Lastboard = SystemInfo;
                            sumbordersize = sumbordersize + WidthSystem;
                        }
                        else
                        {
                            SystemInfo.CornerRadius = new CornerRadius(0);
                        }

                        // When every segment before this one has zero width, this segment gets the
                        // rounded left edge. The same test is repeated for each later segment.
                        if (WidthSystem == 0)
                        {
                            MusicInfo.CornerRadius = new CornerRadius(6, 0, 0, 6);
                        }

                        if (WidthMusic > 0)
                        {
                            Lastboard = MusicInfo;
                            sumbordersize = sumbordersize + WidthMusic;
                        }
                        MusicInfo.Width = WidthMusic;

                        if (WidthSystem == 0 && WidthMusic == 0)
                        {
                            MovieInfo.CornerRadius = new CornerRadius(6, 0, 0, 6);
                        }

                        if (WidthMovie > 0)
                        {
                            Lastboard = MovieInfo;
                            sumbordersize = sumbordersize + WidthMovie;
                        }
                        MovieInfo.Width = WidthMovie;


                        // Ringtone, book and app segments are sized only for iOS devices.
                        if (Pod.DeviceInfo.IsIosDevice)
                        {
                            if (WidthSystem == 0 && WidthMusic == 0 && WidthMovie == 0)
                            {
                                RingtoneInfo.CornerRadius = new CornerRadius(6, 0, 0, 6);
                            }

                            if (WidthRingtone > 0)
                            {
                                Lastboard = RingtoneInfo;
                                sumbordersize = sumbordersize + WidthRingtone;
                            }
                            RingtoneInfo.Width = WidthRingtone;


                            if (WidthSystem == 0 && WidthMusic == 0 && WidthMovie == 0 && WidthRingtone == 0)
                            {
                                BooksInfo.CornerRadius = new CornerRadius(6);
                            }

                            if (WidthBooks > 0)
                            {
                                Lastboard = BooksInfo;
                                sumbordersize = sumbordersize + WidthBooks;
                            }
                            BooksInfo.Width = WidthBooks;

                        }


                        if (Pod.DeviceInfo.IsIosDevice)
                        {

                            if (WidthSystem == 0 &&
                                WidthMusic == 0 &&
                                WidthMovie == 0 &&
                                WidthRingtone == 0 &&
                                WidthBooks == 0)
                            {
                                AppInfo.CornerRadius = new CornerRadius(6);
                            }

                            if (WidthApp > 0)
                            {
                                Lastboard = AppInfo;
                                sumbordersize = sumbordersize + WidthApp;
                            }
                            AppInfo.Width = WidthApp;

                        }

                        if (WidthSystem == 0 &&
                            WidthMusic == 0 &&
                            WidthMovie == 0 &&
                            WidthRingtone == 0 &&
                            WidthBooks == 0 &&
                            WidthApp == 0)
                        {
                            OthersInfo.CornerRadius = new CornerRadius(6);
                        }
                        else
                        {
                            OthersInfo.CornerRadius = new CornerRadius(0);
                        }

                        if (WidthOther > 0)
                        {
                            Lastboard = OthersInfo;
                            sumbordersize = sumbordersize + WidthOther;
                        }

                        OthersInfo.Width = WidthOther;

                        // If the drawn segments overflow the bar, the last one shrinks by the
                        // excess. For example, a total of 410 on a 400 px bar takes 10 from the
                        // last segment. That segment also gets the rounded right edge.
                        if (Lastboard != null && sumbordersize >= MainBorder.ActualWidth)
                        {
                            Lastboard.Width = Lastboard.Width - (sumbordersize - MainBorder.ActualWidth);
                            Lastboard.CornerRadius = new CornerRadius(0, 6, 6, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }));
            }
        }

        //检查NaN和无穷大
        private double CheckNaNAndInfinity(double Width)
        {
            if (double.IsInfinity(Width) || double.IsNaN(Width)) { return 0; }
            return Width;
        }

        /// <summary>
        /// 对于存储空间特别少的处理
        /// </summary>
        /// <param name="Size"></param>
        /// <returns></returns>
        private double AddWidth(double Size)
        {
            if (Size < 0) { return 0; }

            if (Size > 0 && Size < 15)
            { 
                Size = Size + 10;

                return Math.Truncate(Size);
            }
            return Math.Truncate(Size);
        }

        //设备小图案
        private void DrawDeviceMinPicture()
        {
            ResourceHelper helper = ResourceHelper.getInstence();
            if (Pod.DeviceInfo.IsIosDevice)
            {
                DrawingBlock(helper.GetKeyValues("DeviceInfo_System"), "System_block.png", SystemTotalCapacity);
            }

            DrawingBlock(helper.GetKeyValues("DeviceInfo_Audios"), "MusicInfo_block.png", MusicLen);
            DrawingBlock(helper.GetKeyValues("DeviceInfo_Videos"), "MovieInfo_block.png", MovieLen);
            if (Pod.DeviceInfo.IsIosDevice)
            {
                DrawingBlock(helper.GetKeyValues("DeviceInfo_Ringtones"), "TVShowInfo_block.png", RingtoneLen);
                DrawingBlock(helper.GetKeyValues("DeviceInfo_Books"), "PhotoInfo_block.png", BooksLen);
            }
            if (Pod.DeviceInfo.IsIosDevice)
            {
                DrawingBlock(helper.GetKeyValues("DeviceInfo_Apps"), "AppInfo_block.png", ApplicationUsage);
            }

            // A negative leftover is shown as 0, and DrawingBlock then skips the entry.
            DrawingBlock(helper.GetKeyValues("DeviceInfo_Others"), "TVShowInfo_block.png", OtherSize < 0 ? 0 : OtherSize);
        }

        #endregion

        #region Calculate

        //convert bytes to megabytes
        private double FileSizeMB(long fileSizeBytes)
        {
            double result = fileSizeBytes / 1048576.0;
            return Math.Round(result, 2, MidpointRounding.AwayFromZero);
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            canvaswidth = long.Parse(Math.Ceiling(e.NewSize.Width).ToString());
        }

        private void ClearDrawnPicture()
        {
            SystemInfo.Width = 0;
            MusicInfo.Width = 0;
            MovieInfo.Width = 0;
            RingtoneInfo.Width = 0;
            BooksInfo.Width = 0;
            AppInfo.Width = 0;
            OthersInfo.Width = 0;

            TipsMessage.Text = ResourceHelper.getInstence().GetMessage("ITIP011");
            TipsMessage.Width = 122;
        }

        #endregion

        #region Page Nav
        /// <summary>
        /// Load Page Nav Infomation
        /// </summary>
        private void LoadNavImg()
        {
            if (Infinity != null)
            {
                // Asks NodeType for this device's category nodes and makes one clickable tile for
                // each. Applications, file system and storage are left out of the quick links.
                List<PropertyNodeItem> navList = ralviTo.Classes.NodeType.BindingGenre(Infinity.ToString(), Pod, "DeviceInfoPage");
                if (navList != null && navList.Count > 0)
                {
                    foreach (PropertyNodeItem nav in navList)
                    {
                        if (nav.KeyName != ralviTo.Classes.NodeType.Nodes.Category_Applications.ToString()
                            && nav.KeyName != ralviTo.Classes.NodeType.Nodes.Category_FileSystem.ToString()
                            && nav.KeyName != ralviTo.Classes.NodeType.Nodes.Category_Storage.ToString())
                        {
                            Border border = new Border();
                            border.BorderThickness = new Thickness(1);
                            border.CornerRadius = new CornerRadius(3);
                            // The tile's Tag holds the category KeyName, which the click handler
                            // uses to find the matching tree node.
                            border.Tag = nav.KeyName;
                            border.MouseMove += Navborder_MouseMove;
                            border.MouseLeave += Navborder_MouseLeave;
                            border.MouseLeftButtonUp += Navborder_MouseLeftButtonUp;
                            border.Cursor = Cursors.Hand;

                            StackPanel panel = new StackPanel();
                            panel.Margin = new Thickness(5, 16, 5, 10);
                            panel.Width = 56;

                            Image img = new Image();
                            img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(nav.Icon, UriKind.Relative));
                            img.HorizontalAlignment = HorizontalAlignment.Center;
                            img.Width = 42;
                            img.Height = 42;

                            panel.Children.Add(img);

                            string name = "";
                            TextBlock block = new TextBlock();
                            // Three categories get short fixed labels so they fit the 56 px tile;
                            // all others use the node's own name.
                            if (nav.KeyName == ralviTo.Classes.NodeType.Nodes.Category_MusicVideo.ToString())
                            {
                                name = "MV";
                            }
                            else if (nav.KeyName == ralviTo.Classes.NodeType.Nodes.Category_VoiceMemos.ToString())
                            {
                                name = "Voice";
                            }
                            else if (nav.KeyName == ralviTo.Classes.NodeType.Nodes.Category_Audiobook.ToString())
                            {
                                name = "ABooks";
                            }
                            else
                            {
                                name = nav.Name;
                            }
                            block.Text = name;
                            block.TextWrapping = TextWrapping.Wrap;
                            block.TextAlignment = TextAlignment.Center;
                            block.Width = 56;

                            panel.Children.Add(block);
                            border.Child = panel;

                            NavPanel.Children.Add(border);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hover highlight: a vertical light-blue gradient with a blue border. MouseLeave clears
        /// both back to null.
        /// </summary>
        private void Navborder_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Border border = (Border)sender;
            System.Windows.Media.LinearGradientBrush myGradientBrush = new System.Windows.Media.LinearGradientBrush(
                System.Windows.Media.Color.FromRgb(212, 242, 253),
                System.Windows.Media.Color.FromRgb(160, 204, 252),
                new System.Windows.Point(.5, 0),
                new System.Windows.Point(.5, 1)
            );
            border.Background = myGradientBrush;
            border.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(135, 189, 252));
        }

        private void Navborder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Border border = (Border)sender;
            border.Background = null;
            border.BorderBrush = null;
        }

        /// <summary>
        /// Tiles without a Tag, or a page with no device key, ignore the click.
        /// </summary>
        private void Navborder_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            if (Infinity != null && border.Tag != null)
            {
                SelectTreeViewItem(border.Tag.ToString());
            }
        }

        /// <summary>
        /// Select TreeView Item
        /// </summary>
        /// <param name="SelectKeyName">Select KeyName</param>
        private void SelectTreeViewItem(string SelectKeyName)
        {
            ItemsControl itemsControl = _window.TvProperties;
            List<PropertyNodeItem> listParent = _window.TvProperties.ItemsSource as List<PropertyNodeItem>;
            if (listParent != null && listParent.Count > 0)
            {
                PropertyNodeItem nodeParent = listParent.Find(p => p.DeviceIndentify == Infinity.ToString());
                if (nodeParent != null)
                {
                    TreeViewItem tvichline = itemsControl.ItemContainerGenerator.ContainerFromItem(nodeParent) as TreeViewItem;

                    if (tvichline != null)
                    {
                        List<PropertyNodeItem> listTreeChildren = nodeParent.Children;
                        if (listTreeChildren != null && listTreeChildren.Count > 0)
                        {
                            PropertyNodeItem nodeChildren = listTreeChildren.Find(n => n.KeyName == SelectKeyName);
                            TreeViewItem tvichlineChildren = tvichline.ItemContainerGenerator.ContainerFromItem(nodeChildren) as TreeViewItem;
                            if (tvichlineChildren != null)
                            {
                                tvichlineChildren.IsSelected = true;
                                // When the selected item's own child containers are not generated
                                // yet, the layout is forced and the main window is told to show
                                // the page for that category.
                                if (tvichlineChildren.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                                {
                                    tvichlineChildren.UpdateLayout();
                                    _window.JumpPage(Infinity.ToString(), SelectKeyName);
                                }
                                itemsControl = tvichline;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Image
        /// <summary>
        /// Puts the storage area back into its loading state: it hides the bar, shows the tip, sets
        /// placeholder text and clears the legend. It then starts a new background read, which
        /// restores the bar when it finishes.
        /// </summary>
        private void ReLoad_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                PicturePanel.Visibility = Visibility.Hidden;
                TipsMessage.Visibility = Visibility.Visible;
                CapacityInfo.Text = "loading...";
                UsedInfo.Text = "loading...";
                FreeInfo.Text = "loading...";
                int Count = Description.Children.Count;
                if (Count > 0)
                {
                    Description.Children.RemoveRange(0, Count);
                }
                ReadDeviceInfo(isLoadPage);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the Refresh button's image for each mouse state: pressed, released, hover and
        /// normal.
        /// </summary>
        private void SetButtonImage()
        {
            Refresh.ShowDown = "../Resource/DeviceImg/reload_active.png";
            Refresh.ShowUp = "../Resource/DeviceImg/reload_hover.png";
            Refresh.ShowMove = "../Resource/DeviceImg/reload_hover.png";
            Refresh.ShowLeave = "../Resource/DeviceImg/reload.png";
        }

        #endregion
    }
}
