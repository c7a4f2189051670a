/*
 * Builds the selection for copying media from one device to another and keeps the on-screen counts
 * in step with it. The constructor queries the selected tab's device on a worker thread.
 * LoadMediaType then runs on the UI dispatcher: it copies the main window's non-empty category
 * nodes into LeftMenuDetailViewList, records each node's total in nodescounts and checks the first
 * row, which starts the first selection. Category clicks refill MediaTrackList from the shared
 * _trackRepository and rebuild the artist and album filter lists. Filter clicks narrow
 * MediaTrackList to AristList and then to SelectAlbumList, and copy the result into the per-kind
 * selected list chosen by MediaTypeSelectEnum. GetTransData later turns those lists and
 * SelectedApp into the per-kind transfer map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TransferUI.Utilities;
using System.Collections.ObjectModel;
using TransferUI.Model.Entity;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Applications;
using TransferUI.DataAccess;
using CalrivioPodLib.Parsers.ITunesSearch;
using System.Windows.Threading;
using System.Windows;
using System.Threading;
using CalrivioPodLib.CommonDataManager;
using System.Windows.Controls;
using System.ComponentModel;
using CalrivioPodLib.Transfer.MultipleTypeTrans;

namespace TransferUI.ViewModel.WizardViewModel
{
    /// <summary>
    /// 媒体类型转移到其他设备下第一步页面绑定视图模型
    /// </summary>
    public class TransMediaTypeToDeviceViewModel : ViewModelBase 
    {
        /// <summary>
        /// Shared query object: each QueryMediaOrPlayList call replaces TrackEnittyList, so callers
        /// read that list right after the call and before the next query. The summary handler,
        /// GetAlliBooks and GetAllRingTones create it when it is null. The per-row handlers and
        /// GetAllMediaTypeTrack rely on one of those having run first.
        /// </summary>
        public TrackRepository _trackRepository;
        //当前页面绑定视图模型的相连的下页面绑定的视图模型
        private FinishViewModel _finishvm;
        //当前页面绑定的视图模型的列表选择的媒体类型
        public LeftTreeNodesEnum MediaTypeSelectEnum;

        /// <summary>
        /// Tracks of the ordinary media categories (everything except books, ringtones and apps)
        /// that are currently chosen. GetTransData sends them as the Common entry, and
        /// SetChildrenCount splits them by MediaType to label each child row.
        /// </summary>
        List<TrackEntity> SelectedCommonMediaTrackList = new List<TrackEntity>();

        /// <summary>
        /// Chosen book tracks. GetAlliBooks fills this list in full at load time, and the filter
        /// handlers narrow it while the book row is the active category.
        /// </summary>
        List<TrackEntity> SelectedIbookMediaTrackList = new List<TrackEntity>();

        /// <summary>
        /// Chosen ringtone tracks, kept the same way as the book list but through GetAllRingTones
        /// and the ringtone row.
        /// </summary>
        List<TrackEntity> SelectedRingToneTrackList = new List<TrackEntity>();

        /// <summary>
        /// Chosen apps. The list starts as every entry of Appinfolist when the applications row is
        /// created, and CreateAppNameList and OnAppViewModelPropertyChanged rebuild it.
        /// </summary>
        List<ApplicationEntry> SelectedApp = new List<ApplicationEntry>();

        //当前页面所选择的媒体类型的相应要转移的所有媒体资料详细信息
        List<TrackEntity> MediaTrackList = new List<TrackEntity>();

        /// <summary>
        /// Filled only by GetAllApps; it is the pool that app filter items are matched against by
        /// AppKey.
        /// </summary>
        List<ApplicationEntry> Appinfolist = new List<ApplicationEntry>();// 当前设备下(包含越狱|非越狱)的所有App携带有(Bundle+图片图标)相关信息的集合    

        /// <summary>
        /// Filtering runs as a chain: MediaTrackList holds every track of the active category,
        /// AristList the part that passes the artist filter, and SelectAlbumList the part of
        /// AristList that passes the album filter. Each artist change resets both lower lists; each
        /// album change resets only SelectAlbumList.
        /// </summary>
        List<TrackEntity> AristList = new List<TrackEntity>(); // 保存艺术家筛选后的列表。因为做专辑的筛选取值要根据这个列表，所以统一用该变量来实现刷新        

        List<TrackEntity> SelectAlbumList = new List<TrackEntity>();

        //所有的媒体类型展示项TreeNode节点的总集合
        Dictionary<LeftTreeNodesEnum, int> nodescounts = new Dictionary<LeftTreeNodesEnum, int>();

        /// <summary>
        /// 标识艺术家 专辑 是否可点击的
        /// </summary>
        bool _isAlbumEnabled = true;
        /// <summary>
        /// Set false while the applications row is active, because the left filter list then shows
        /// app names and albums do not apply. It is set true again for every media category.
        /// </summary>
        public bool IsAlbumEnabled
        {
            get
            {
                return _isAlbumEnabled;
            }
            set
            {
                _isAlbumEnabled = value;
                OnPropertyChanged("IsAlbumEnabled");
            }
        }
        /// <summary>
        /// Heading of the left filter list. It switches between the artist and the app resource
        /// text together with IsAlbumEnabled.
        /// </summary>
        string _aristlistTitle = LanguageResManager.GetResourceValue("wizard_mediaType_artists");
        public string AristlistTitle
        {
            get
            {
                return _aristlistTitle;
            }
            set
            {
                _aristlistTitle = value;
                OnPropertyChanged("AristlistTitle");
            }
        }
        /// <summary>
        /// 设置是否是否转移TAG标签信息，评分信息和播放次数信息 设置用户界面的显示提示语
        /// </summary>
        string _checkContent = "";
        public string CheckContent
        {
            get
            {
                return _checkContent;
            }
            set
            {
                _checkContent = value;
                OnPropertyChanged("CheckContent");
            }
        }
        /// <summary>
        /// 设置是否是否转移TAG标签信息，评分信息和播放次数信息
        /// </summary>
        bool _isCheck = false;

        /// <summary>
        /// Read only by GetTransData, which copies it into RatingAndPlaycounts of every track entry
        /// it builds; the app entry does not use it.
        /// </summary>
        public bool IsCheck
        {
            get
            {
                return _isCheck;
            }
            set
            {
                _isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }
        /// <summary>
        /// 设置是否是否转移TAG标签信息，评分信息和播放次数信息 设置是否显示在界面上
        /// </summary>
        Visibility _checkVisibility;

        /// <summary>
        /// Visible while the summary row drives the selection, and Hidden once any other top-level
        /// row is clicked.
        /// </summary>
        public Visibility CheckVisibility
        {
            get
            {
                return _checkVisibility;
            }
            set
            {
                _checkVisibility = value;
                OnPropertyChanged("CheckVisibility");
            }
        }
        /// <summary>
        /// 左侧树形结构菜单的绑定集合数据
        /// </summary>
        ObservableCollection<MediaTypeDetailListViewModel> _leftMenuDetailViewList = new ObservableCollection<MediaTypeDetailListViewModel>();
        /// <summary>
        /// Rows of the category tree: the summary row at index 0, child rows for the ordinary media
        /// kinds (IsChlid true), then rows for ringtones, books and apps. Every title ends in a
        /// '(selected/total)' part that SetCountOfLeft rewrites.
        /// </summary>
        public ObservableCollection<MediaTypeDetailListViewModel> LeftMenuDetailViewList
        {
            get
            {
                return _leftMenuDetailViewList;
            }
            set
            {
                _leftMenuDetailViewList = value;
                OnPropertyChanged("LeftMenuDetailViewList");
            }
        }
        /// <summary>
        /// 艺术家的筛选名称列表数据
        /// </summary>
        ObservableCollection<FilterListDataViewModel> _aristTracks;
        /// <summary>
        /// Holds an 'all' item at index 0 (IsAllSelect true) followed by one item per distinct
        /// artist, or one item per app while the applications row is active.
        /// </summary>
        public ObservableCollection<FilterListDataViewModel> AristTracks
        {
            get
            {
                return _aristTracks;
            }
            set
            {
                _aristTracks = value;
                OnPropertyChanged("AristTracks");
            }
        }
        /// <summary>
        /// 专辑筛选名称的列表的数据
        /// </summary>
        ObservableCollection<FilterListDataViewModel> _albumTracks;
        /// <summary>
        /// Same layout as AristTracks: an 'all' item first, then one item per distinct album of the
        /// tracks passed to CreateAlbum.
        /// </summary>
        public ObservableCollection<FilterListDataViewModel> AlbumTracks
        {
            get
            {
                return _albumTracks;
            }
            set
            {
                _albumTracks = value;
                OnPropertyChanged("AlbumTracks");
            }
        }
        /// <summary>
        /// 初始化页面数据
        /// </summary>
        /// <param name="finishvm">当前页面的上一页面的绑定的视图模型</param>
        public TransMediaTypeToDeviceViewModel(FinishViewModel finishvm)
        {
            // The filter collections have no initial value at declaration, so the null checks
            // below always create them on construction.
            _finishvm = finishvm;
            if (AristTracks == null)
            {
                AristTracks = new System.Collections.ObjectModel.ObservableCollection<FilterListDataViewModel>();
            }

            if (AlbumTracks == null)
            {
                AlbumTracks = new System.Collections.ObjectModel.ObservableCollection<FilterListDataViewModel>();
            }
            // The rating and play-count option starts visible because the first selection comes
            // from the summary row.
            CheckVisibility = System.Windows.Visibility.Visible;
            CheckContent = LanguageResManager.GetResourceValue("iWizard_TransMediaType_OtherDevice_CheckContent");

            //获取该设备下的所有种类的媒体类型总数，用于左侧TreeNode树形结构的显示
            MainWindowViewModel mainvm = MainViewManager.getInstence().MainWindowVm;
            // Only the tab marked IsSelectTab supplies the device. With no main window, no tabs,
            // no selected tab or an empty DeviceIdentity, nothing loads and the tree stays empty
            // until ReLoadMediaList runs.
            if (mainvm != null && mainvm.TabButtonControlList != null && mainvm.TabButtonControlList.Count > 0)
            {
                var maintabheaders = mainvm.TabButtonControlList.Where(t => t.IsSelectTab == true);
                if (maintabheaders != null && maintabheaders.Count() > 0)
                {
                    var identity = maintabheaders.First().DeviceIdentity;
                    if (!string.IsNullOrEmpty(identity))
                    {
                        // The query runs off the UI thread and MediaTrackList is filled here.
                        // LoadMediaType then hands its own work to the dispatcher, so the tree is
                        // built on the UI thread after the query ends.
                        Thread thread = new Thread(delegate()
                            {
                                // This local repository is separate from the _trackRepository
                                // field, which keeps its current value.
                                var _trackRepository = TrackRepository.CreateInstence();
                                //获取相应设备的Music类型的所有数据,因IPod Touch 自身不存在视频的情况，故特处理                   
                                _trackRepository.QueryMediaOrPlayList(identity, LeftTreeNodesEnum.Category_Music, false);
                                if (_trackRepository.TrackEnittyList != null)
                                {
                                    MediaTrackList.AddRange(_trackRepository.TrackEnittyList);
                                    // Runs only when the query produced a list; a null
                                    // TrackEnittyList leaves the step without a tree.
                                    LoadMediaType();
                                }
                            });
                        thread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree and filters from the main window's current rows. nodescounts must be
        /// emptied first, because Dictionary.Add throws on a key already present and the summary
        /// row's Add is outside any try.
        /// </summary>
        public void ReLoadMediaList()
        {
            LeftMenuDetailViewList.Clear();
            AristTracks.Clear();
            AlbumTracks.Clear();
            nodescounts.Clear();
            LoadMediaType();
        }

        /// <summary>
        /// 装载媒体类型，以及应用程序，电子书，铃声类型
        /// 当前页面右侧的总体最上层结点TreeNode数据也一并加载
        /// </summary>
        private void LoadMediaType()
        {
            // Invoke blocks the caller until the UI thread has run the delegate, so the
            // collections bound to the view are changed only on that thread.
            Application.Current.Dispatcher.Invoke(new Action(delegate()
            {
                #region 装载媒体类型
                var WinzardType = WinzardStepManager.getInstence().WinzardType;
                //查找父类的树形集合数据
                var mainvm = MainViewManager.getInstence().MainWindowVm;
                if (mainvm != null && mainvm.LeftMenuDetailViewList != null)
                {
                    // Keeps the ordinary media categories by leaving out the summary, file system,
                    // playlist, storage, ringtone, book, application, voice memo and photo rows.
                    // Ringtones, books and apps are added later as separate top-level rows.
                    var leftmenuitems = mainvm.LeftMenuDetailViewList.Where(l => l.MenuResKey != LeftTreeNodesEnum.Category_Summary && l.MenuResKey != LeftTreeNodesEnum.Category_FileSystem &&
                        l.MenuResKey != LeftTreeNodesEnum.Category_Playlist && l.MenuResKey != LeftTreeNodesEnum.Category_Storage && l.MenuResKey != LeftTreeNodesEnum.Category_Ringtone &&
                        l.MenuResKey != LeftTreeNodesEnum.Category_iBooks && l.MenuResKey != LeftTreeNodesEnum.Category_Applications && l.MenuResKey != LeftTreeNodesEnum.Category_VoiceMemos &&
                        l.MenuResKey != LeftTreeNodesEnum.Category_Photos);
                    if (leftmenuitems != null && leftmenuitems.Count() > 0)
                    {
                        int totalcounts = 0;
                        foreach (var leftmenuitem in leftmenuitems)
                        {
                            // A row is copied only when its count is displayed and is not the text
                            // '0'. The title starts as '(n/n)' because every item begins selected;
                            // for example, a 'Music' row with ContentCount '120' becomes 'Music
                            // (120/120)'.
                            if (leftmenuitem.VisibilityContentCount == System.Windows.Visibility.Visible && leftmenuitem.ContentCount != "0")
                            {
                                var mdetailvm = new MediaTypeDetailListViewModel();
                                mdetailvm.MenuIcon = leftmenuitem.MenuIcon;
                                mdetailvm.Identify = leftmenuitem.IdentifyKey;
                                mdetailvm.MenuResKey = leftmenuitem.MenuResKey;
                                mdetailvm.MenuTitle = leftmenuitem.MenuDisplayTitle + " (" + leftmenuitem.ContentCount + "/" + leftmenuitem.ContentCount + ")";

                                int counttemp;
                                try
                                {
                                    // A ContentCount that is not a number throws here. The row is
                                    // still added, but it gets no nodescounts entry and adds
                                    // nothing to totalcounts, so SetCountOfLeft never rewrites its
                                    // title.
                                    counttemp = Convert.ToInt32(leftmenuitem.ContentCount);
                                    nodescounts.Add(leftmenuitem.MenuResKey, counttemp);
                                    totalcounts += counttemp;
                                }
                                catch (Exception) { }
                                
                                // IsChlid marks the row as a child of the summary row. The summary
                                // cascade checks and enables only these rows, and SetChildrenCount
                                // labels only these rows.
                                mdetailvm.IsChlid = true;
                                mdetailvm.CheckBoxMargin = new System.Windows.Thickness(15, 0, 0, 0);
                                mdetailvm.IsCheckBtnVisibility = System.Windows.Visibility.Visible;
                                mdetailvm.IsradioBtnVisibility = System.Windows.Visibility.Collapsed; //只有check按钮，且用户不能交互

                                // Child rows use leftmenuvm_PropertyChanged, which rebuilds the
                                // media selection from every checked child. The summary, book,
                                // ringtone and app rows use leftmenuvm_AllPropertyChanged instead.
                                mdetailvm.PropertyChanged += new PropertyChangedEventHandler(leftmenuvm_PropertyChanged);
                                LeftMenuDetailViewList.Add(mdetailvm);
                            }
                        }

                        var averallnodes = mainvm.LeftMenuDetailViewList.Where(l => l.MenuResKey == LeftTreeNodesEnum.Category_Summary);
                        if (averallnodes != null && averallnodes.Count() > 0)
                        {
                            //最上层的结点数据
                            var averallnode = averallnodes.First();
                            var mdetailvm = new MediaTypeDetailListViewModel();
                            mdetailvm.MenuIcon = averallnode.MenuIcon;
                            mdetailvm.Identify = averallnode.IdentifyKey;
                            mdetailvm.MenuResKey = LeftTreeNodesEnum.Category_Summary;
                            // The summary total is the sum of the parsed child counts. For
                            // children of 100 and 20 items, the title is formatted with '120/120'
                            // and nodescounts gets 120 under Category_Summary.
                            mdetailvm.MenuTitle = string.Format(LanguageResManager.GetResourceValue("iWizard_MediaType_ListViewItem_Media"), totalcounts + "/" + totalcounts);
                            nodescounts.Add(LeftTreeNodesEnum.Category_Summary, totalcounts);

                            mdetailvm.IsCheckBtnVisibility = System.Windows.Visibility.Visible;
                            mdetailvm.IsradioBtnVisibility = System.Windows.Visibility.Collapsed; //只有check按钮，且用户不能交互
                            mdetailvm.PropertyChanged += new PropertyChangedEventHandler(leftmenuvm_AllPropertyChanged);
                            // Inserted at index 0 so that the check at the end of this method
                            // lands on the summary row.
                            LeftMenuDetailViewList.Insert(0, mdetailvm);
                        }
                        #endregion

                        bool isjailbreak = false;
                        //获取Activation状态判断当前应用是否是PodTransfer软件
                        ToolsHelper.RegisterInfo.SoftwareInfo Software = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                        // isjailbreak becomes true only when the registered program name is the
                        // AppNameEnum value compared here; the applications row is then left out
                        // of the tree.
                        if (Software.ProgramBaseInfo.AppName == ToolsHelper.RegisterInfo.AppNameEnum.PodTrans)
                        {
                            isjailbreak = true;
                        }
                        //是否显示其他数据类型，非PodTransfer软件过滤显示
                        #region 装载其它类型
                        var othermenuitems = mainvm.LeftMenuDetailViewList.Where(l => l.MenuResKey == LeftTreeNodesEnum.Category_Ringtone || l.MenuResKey == LeftTreeNodesEnum.Category_iBooks
                                                    || l.MenuResKey == LeftTreeNodesEnum.Category_Applications);
                        if (othermenuitems != null && othermenuitems.Count() > 0)
                        {
                            foreach (var leftmenuitem in othermenuitems)
                            {
                                if (leftmenuitem.VisibilityContentCount == System.Windows.Visibility.Visible && leftmenuitem.ContentCount != "0")
                                {
                                    // Branch order decides what each kind gets. A book row outside
                                    // the Other_Device wizard gets a row but no GetAlliBooks call,
                                    // so its selected list is not filled here. The applications
                                    // row gets a row, Appinfolist and a full SelectedApp only when
                                    // isjailbreak is false, and nothing otherwise. Ringtones, and
                                    // books in the Other_Device wizard, get a row plus their full
                                    // track list.
                                    if (leftmenuitem.MenuResKey == LeftTreeNodesEnum.Category_iBooks && WinzardType != WinzardType.Other_Device)
                                    {
                                        CreateAppRingBooks(leftmenuitem);
                                    }
                                    else if (leftmenuitem.MenuResKey == LeftTreeNodesEnum.Category_Applications && !isjailbreak)
                                    {
                                        CreateAppRingBooks(leftmenuitem);
                                        GetAllApps();

                                        SelectedApp.Clear();
                                        SelectedApp.AddRange(Appinfolist);
                                    }
                                    else if (leftmenuitem.MenuResKey != LeftTreeNodesEnum.Category_Applications)
                                    {
                                        CreateAppRingBooks(leftmenuitem);
                                        if (leftmenuitem.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                                        {
                                            GetAlliBooks();
                                        }
                                        else if (leftmenuitem.MenuResKey == LeftTreeNodesEnum.Category_Ringtone)
                                        {
                                            GetAllRingTones();
                                        }
                                    }
                                }
                            }
                        }
                        // Checking the first row fires its IsCheck handler; that row is the
                        // summary row when one was inserted. The handler loads every media track,
                        // checks all child rows and builds the artist and album lists, which gives
                        // the page its initial full selection.
                        LeftMenuDetailViewList[0].IsCheck = true;
                        #endregion
                    }
                }
            }));
        }

        /// <summary>
        /// Rows made here are top-level (IsChlid false, no indent) and start checked. IsCheck is
        /// set before the handler is attached, so creating the row does not run
        /// leftmenuvm_AllPropertyChanged; the full selection comes from GetAllApps, GetAlliBooks or
        /// GetAllRingTones instead. A duplicate or non-numeric count is swallowed by the try, which
        /// leaves the row without a nodescounts entry.
        /// </summary>
        private void CreateAppRingBooks(LeftMenuDetailViewModel item)
        {
            var mdetailvm = new MediaTypeDetailListViewModel();
            mdetailvm.MenuIcon = item.MenuIcon;
            mdetailvm.Identify = item.IdentifyKey;
            mdetailvm.MenuResKey = item.MenuResKey;
            mdetailvm.MenuTitle = item.MenuDisplayTitle + " (" + item.ContentCount + "/" + item.ContentCount + ")";
            try
            {
                nodescounts.Add(item.MenuResKey, Convert.ToInt32(item.ContentCount));
            }
            catch { }
            mdetailvm.CheckBoxMargin = new System.Windows.Thickness(0, 0, 0, 0);
            mdetailvm.IsCheckBtnVisibility = System.Windows.Visibility.Visible;
            mdetailvm.IsradioBtnVisibility = System.Windows.Visibility.Collapsed; //只有check按钮，且用户不能交互

            mdetailvm.IsCheck = true;
            mdetailvm.PropertyChanged += new PropertyChangedEventHandler(leftmenuvm_AllPropertyChanged);
            LeftMenuDetailViewList.Add(mdetailvm);
        }

        /// <summary>
        /// True while the summary row pushes its check state onto the child rows. This makes
        /// leftmenuvm_PropertyChanged skip the rebuild it would otherwise run once per child; the
        /// summary branch then does a single rebuild itself and clears the flag.
        /// </summary>
        bool isallselected = false;
        #region 左侧树形菜单中所有类型的媒体选择事件绑定
        /// <summary>
        /// Handles the summary, book, ringtone and app rows. It records the clicked row in
        /// MediaTypeSelectEnum, which the filter handlers later read to decide which selected list
        /// to rewrite. Any exception inside is swallowed, so a failure leaves the lists as far as
        /// they got.
        /// </summary>
        private void leftmenuvm_AllPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsCheck")
            {
                try
                {
                    var tempvm = sender as MediaTypeDetailListViewModel;
                    MediaTypeSelectEnum = tempvm.MenuResKey;
                    //总的节点选中与取消选中都要去选择或取消选择子节点
                    if (tempvm.MenuResKey == LeftTreeNodesEnum.Category_Summary)
                    {
                        // Set before the child rows change, so their own handlers return at once.
                        isallselected = true;
                        CheckVisibility = System.Windows.Visibility.Visible;
                        var leftchilds = LeftMenuDetailViewList.Where(l => l.IsChlid);
                        if (leftchilds != null && leftchilds.Count() > 0)
                        {
                            //所有节点的选取时要联动选择子节点
                            foreach (var leftitem in leftchilds)
                            {
                                if (leftitem.IsCheck != tempvm.IsCheck)
                                {
                                    leftitem.IsCheck = tempvm.IsCheck;
                                }
                                // Child rows can be toggled only while the summary row is checked;
                                // unchecking the summary greys them out as well as unchecking
                                // them.
                                if (!tempvm.IsCheck)
                                {
                                    leftitem.IsCheckBoxEnabled = false;
                                }
                                else
                                {
                                    leftitem.IsCheckBoxEnabled = true;
                                }
                            }
                        }
                        IsAlbumEnabled = true;
                        AristlistTitle = LanguageResManager.GetResourceValue("wizard_mediaType_artists");

                        var leftmenuitems = LeftMenuDetailViewList.Where(l => l.MenuResKey != LeftTreeNodesEnum.Category_Ringtone
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_iBooks
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_Applications
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_Summary);

                        // The summary rebuild starts from empty lists. When the summary is
                        // unchecked they stay empty, and every child title drops to zero selected.
                        MediaTrackList.Clear();

                        SelectedCommonMediaTrackList.Clear();
                        AristList.Clear();
                        SelectAlbumList.Clear();
                        if (tempvm.IsCheck && leftmenuitems != null && leftmenuitems.Count() > 0)
                        {
                            if (_trackRepository == null)
                            {
                                _trackRepository = TrackRepository.CreateInstence();
                            }
                            // Every child row is queried here, since the cascade above has just
                            // given each child the summary's state. The tracks of all children are
                            // joined in tree order.
                            foreach (var item in leftmenuitems)
                            {
                                #region 获取相应设备的Music类型的所有数据
                                _trackRepository.QueryMediaOrPlayList(item.Identify, item.MenuResKey, false);
                                if (_trackRepository.TrackEnittyList != null)
                                {
                                    //Music类型的所有数据
                                    MediaTrackList.AddRange(_trackRepository.TrackEnittyList);
                                }
                                #endregion
                            }

                            // All three lists start as the same full pool, so the artist and album
                            // filters begin from everything selected.
                            SelectedCommonMediaTrackList.AddRange(MediaTrackList);

                            AristList.AddRange(MediaTrackList);
                            SelectAlbumList.AddRange(MediaTrackList);
                        }
                        // SetChildrenCount relabels each child by MediaType, and SetCountOfLeft
                        // relabels the summary. For example, 100 music and 20 movie tracks give
                        // 'Music (100/100)', 'Movies (20/20)' and a summary of 120 over its
                        // nodescounts total.
                        SetChildrenCount(SelectedCommonMediaTrackList);
                        SetCountOfLeft(LeftTreeNodesEnum.Category_Summary, SelectedCommonMediaTrackList.Count());
                        //装载艺术家列表
                        CreateArist();
                        //装载专辑列表
                        CreateAlbum(MediaTrackList);
                        isallselected = false;
                    }
                    else //单个节点选择事件
                    {
                        // Clicking a book, ringtone or app row makes that row the only source of
                        // the filters. The child rows are therefore locked and the rating and
                        // play-count option hidden; clicking the summary again re-enables them.
                        var rtleftchilds = LeftMenuDetailViewList.Where(l => l.IsChlid);
                        if (rtleftchilds != null && rtleftchilds.Count() > 0)
                        {
                            //所有节点的选取时要联动选择子节点
                            foreach (var leftitem in rtleftchilds)
                            {
                                leftitem.IsCheckBoxEnabled = false;
                            }
                        }
                        CheckVisibility = System.Windows.Visibility.Hidden;
                        if (tempvm.MenuResKey == LeftTreeNodesEnum.Category_Applications)
                        {
                            //装载应用程序的名称列表
                            IsAlbumEnabled = false;
                            AristlistTitle = LanguageResManager.GetResourceValue("wizard_mediaType_apps");

                            // The app branch leaves MediaTrackList and the track lists untouched.
                            // CreateAppNameList rebuilds SelectedApp, and the left filter list
                            // shows app names.
                            CreateAppNameList(tempvm.IsCheck);
                            SetCountOfLeft(tempvm.MenuResKey, SelectedApp.Count());
                        }
                        else
                        {
                            IsAlbumEnabled = true;
                            AristlistTitle = LanguageResManager.GetResourceValue("wizard_mediaType_artists");
                            MediaTrackList.Clear();
                            AristList.Clear();
                            SelectAlbumList.Clear();

                            // Only the clicked kind's selected list is cleared and refilled. The
                            // other kinds keep the selection they had, so GetTransData still sends
                            // them.
                            if (tempvm.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                            {
                                SelectedIbookMediaTrackList.Clear();
                                if (tempvm.IsCheck)
                                {
                                    // This query depends on _trackRepository having been created
                                    // earlier, either by the summary handler or by
                                    // GetAlliBooks/GetAllRingTones during loading.
                                    _trackRepository.QueryMediaOrPlayList(tempvm.Identify, tempvm.MenuResKey, false);
                                    if (_trackRepository.TrackEnittyList != null)
                                    {
                                        MediaTrackList.AddRange(_trackRepository.TrackEnittyList);
                                        SelectedIbookMediaTrackList.AddRange(MediaTrackList);
                                        AristList.AddRange(MediaTrackList);
                                        SelectAlbumList.AddRange(MediaTrackList);
                                    }
                                }
                                SetCountOfLeft(tempvm.MenuResKey, SelectedIbookMediaTrackList.Count());
                            }
                            else if (tempvm.MenuResKey == LeftTreeNodesEnum.Category_Ringtone)
                            {
                                SelectedRingToneTrackList.Clear();
                                if (tempvm.IsCheck)
                                {
                                    _trackRepository.QueryMediaOrPlayList(tempvm.Identify, tempvm.MenuResKey, false);
                                    if (_trackRepository.TrackEnittyList != null)
                                    {
                                        MediaTrackList.AddRange(_trackRepository.TrackEnittyList);
                                        SelectedRingToneTrackList.AddRange(MediaTrackList);
                                        AristList.AddRange(MediaTrackList);
                                        SelectAlbumList.AddRange(MediaTrackList);
                                    }
                                }
                                SetCountOfLeft(tempvm.MenuResKey, SelectedRingToneTrackList.Count());
                            }
                            //装载艺术家列表
                            CreateArist();
                            //装载专辑列表
                            CreateAlbum(MediaTrackList);
                        }
                    }
                }
                catch { isallselected = false; }
            }
        }

        /// <summary>
        /// Runs when the user checks or unchecks a child media row. It rebuilds the media pool from
        /// every child that is now checked, so the result does not depend on which child changed.
        /// Example: with Music and Movies checked and TV unchecked, MediaTrackList becomes the
        /// music tracks followed by the movie tracks, and the summary shows their sum.
        /// </summary>
        private void leftmenuvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsCheck")
            {
                if (isallselected)
                {
                    return; //如果是节点全部点击的，则不执行下面的筛选方法(联动性)
                }
                try
                {
                    var mdetaillist = LeftMenuDetailViewList.Where(l => l.MenuResKey != LeftTreeNodesEnum.Category_Ringtone
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_iBooks
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_Applications
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_Summary);
                    if (mdetaillist != null && mdetaillist.Count() > 0)
                    {
                        MediaTrackList.Clear();

                        SelectedCommonMediaTrackList.Clear();
                        AristList.Clear();
                        SelectAlbumList.Clear();
                        //艺术家分类结果表,获取所有媒体表的根据条件进行筛选得到它的子集合
                        var selectitems = mdetaillist.Where(m => m.IsCheck == true);
                        if (selectitems != null && selectitems.Count() > 0)
                        {
                            foreach (var item in selectitems)
                            {
                                _trackRepository.QueryMediaOrPlayList(item.Identify, item.MenuResKey, false);
                                if (_trackRepository.TrackEnittyList != null)
                                {
                                    MediaTrackList.AddRange(_trackRepository.TrackEnittyList);
                                }
                            }

                            SelectedCommonMediaTrackList.AddRange(MediaTrackList);

                            AristList.AddRange(MediaTrackList);
                            SelectAlbumList.AddRange(MediaTrackList);
                        }

                        // Any artist or album narrowing made earlier is discarded here, because
                        // CreateArist and CreateAlbum rebuild both filter lists from the new pool
                        // with their 'all' items selected.
                        SetChildrenCount(SelectedCommonMediaTrackList);
                        SetCountOfLeft(LeftTreeNodesEnum.Category_Summary, SelectedCommonMediaTrackList.Count());
                        //重新装载艺术家列表
                        CreateArist();
                        //装载专辑列表
                        CreateAlbum(MediaTrackList);
                    }
                }
                catch { }
            }
        }
        #endregion
        #region 当前设备下艺术家筛选条件的加载的方法

        /// <summary>
        /// Rebuilds AristTracks from MediaTrackList on the UI thread. The 'all' item is added first
        /// with a count of 0, and its title is reformatted once the artists are known. The count is
        /// AristTracks.Count - 1 so the 'all' item itself is excluded; tracks by A, A and an empty
        /// artist give the items 'all', A and the unknown-artist item, and a count of 2.
        /// </summary>
        private void CreateArist()
        {
            try
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.Invoke(new Action(() =>
                {
                    string alltitle = string.Format(LanguageResManager.GetResourceValue("Filter_AllArists_Title"), 0);

                    FilterListDataViewModel firstFilterItem = new FilterListDataViewModel
                    {
                        IsSelected = true,
                        IsAllSelect = true,
                        DisplayText = alltitle,
                        DisplayValue = alltitle
                    };
                    // The 'all' item is created with IsSelected already true and the handler
                    // attached afterwards, so building the list runs no selection handler.
                    firstFilterItem.PropertyChanged += new PropertyChangedEventHandler(OnAristTrackViewModelPropertyChanged);

                    AristTracks.Clear();
                    AristTracks.Add(firstFilterItem);

                    if (MediaTrackList != null && MediaTrackList.Count > 0)
                    {
                        foreach (var t in MediaTrackList)
                        {
                            CreateSingleArist(t);
                        }

                        string finalalltitle = string.Format(LanguageResManager.GetResourceValue("Filter_AllArists_Title"), AristTracks.Count() != 0 ? AristTracks.Count - 1 : 0);

                        // Using First relies on the 'all' item having been added at index 0 above.
                        AristTracks.First().DisplayValue = finalalltitle;
                        AristTracks.First().DisplayText = finalalltitle;
                    }
                }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds one filter item per distinct artist, comparing on DisplayValue. Tracks with an
        /// empty or null Artist all share one item whose DisplayValue is the unknown-artist text in
        /// angle brackets, while its DisplayText keeps the raw empty value. IsNoName later maps
        /// that item back to an empty artist for matching.
        /// </summary>
        private void CreateSingleArist(TrackEntity trackentity)
        {
            string unKnowText = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_artist") + ">";
            string checkValue = string.IsNullOrEmpty(trackentity.Artist) ? unKnowText : trackentity.Artist;
            if (AristTracks != null)
            {
                FilterListDataViewModel temp = AristTracks.Count <= 0 ? null : AristTracks.FirstOrDefault(g => g.DisplayValue == checkValue);
                if (temp == null)
                {
                    FilterListDataViewModel filterItem = new FilterListDataViewModel
                    {
                        IsSelected = false,
                        DisplayText = trackentity.Artist,
                        DisplayValue = string.IsNullOrEmpty(trackentity.Artist) ? unKnowText : trackentity.Artist
                    };
                    filterItem.PropertyChanged += new PropertyChangedEventHandler(OnAristTrackViewModelPropertyChanged);
                    AristTracks.Add(filterItem);
                }
            }
        }
        #endregion

        #region 当前设备下专辑筛选条件的加载的方法
        /// <summary>
        /// Rebuilds AlbumTracks on the UI thread from the tracks passed in, using the same
        /// 'all'-first layout and Count - 1 title as CreateArist. Callers pass MediaTrackList after
        /// a category change and AristList after an artist change, so the album list offers only
        /// albums of the artists still chosen.
        /// </summary>
        private void CreateAlbum(List<TrackEntity> ListEntity)
        {
            try
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.Invoke(new Action(() =>
                {
                    foreach (var item in AlbumTracks)
                    {
                        AlbumTracks.First().PropertyChanged -= new PropertyChangedEventHandler(OnAlbumsTrackViewModelPropertyChanged);
                    }
                    AlbumTracks.Clear();

                    string alltitle = string.Format(LanguageResManager.GetResourceValue("Filter_AllAlbums_Title"), 0);

                    FilterListDataViewModel firstFilterItem = new FilterListDataViewModel
                    {
                        IsSelected = true,
                        IsAllSelect = true,
                        DisplayText = alltitle,
                        DisplayValue = alltitle
                    };
                    firstFilterItem.PropertyChanged += new PropertyChangedEventHandler(OnAlbumsTrackViewModelPropertyChanged);
                    AlbumTracks.Add(firstFilterItem);
                    if (ListEntity != null && ListEntity.Count > 0)
                    {
                        foreach (var t in ListEntity)
                        {
                            CreateSingleAlbum(t);
                        }

                        string finalalltitle = string.Format(LanguageResManager.GetResourceValue("Filter_AllAlbums_Title"), AlbumTracks.Count() != 0 ? AlbumTracks.Count - 1 : 0);

                        AlbumTracks.First().DisplayValue = finalalltitle;
                        AlbumTracks.First().DisplayText = finalalltitle;
                    }
                }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same as CreateSingleArist but keyed on Album, with its own unknown-album text. An album
        /// name shared by several artists yields one item, which then matches every such track in
        /// AristList.
        /// </summary>
        private void CreateSingleAlbum(TrackEntity f)
        {
            string unKnowText = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_album") + ">";
            string checkValue = string.IsNullOrEmpty(f.Album) ? unKnowText : f.Album;
            if (AlbumTracks != null)
            {
                FilterListDataViewModel temp = AlbumTracks.Count <= 0 ? null : AlbumTracks.FirstOrDefault(g => g.DisplayValue == checkValue);
                if (temp == null)
                {
                    FilterListDataViewModel filterItem = new FilterListDataViewModel
                    {
                        IsSelected = false,
                        DisplayText = f.Album,
                        DisplayValue = string.IsNullOrEmpty(f.Album) ? unKnowText : f.Album
                    };
                    filterItem.PropertyChanged += new PropertyChangedEventHandler(OnAlbumsTrackViewModelPropertyChanged);
                    AlbumTracks.Add(filterItem);
                }
            }
        }

        #endregion

        #region 当前设备下应用程序的名称筛选条件的加载的方法
        /// <summary>
        /// Turns the left filter list into an app list. AlbumTracks is emptied because albums do
        /// not apply to apps, and AristTracks gets the 'all' item plus one item per entry of
        /// Appinfolist. DisplayText holds AppKey, which is used for matching, and DisplayValue
        /// holds AppName. When the applications row is unchecked or there are no apps, only the
        /// 'all' item remains and SelectedApp is emptied, so apps drop out of GetTransData.
        /// </summary>
        private void CreateAppNameList(bool ischecked)
        {
            try
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.Invoke(new Action(() =>
                {
                    AlbumTracks.Clear();

                    string alltitle = string.Format(LanguageResManager.GetResourceValue("Filter_AllApp_Title"), 0);

                    FilterListDataViewModel firstFilterItem = new FilterListDataViewModel
                    {
                        IsSelected = true,
                        IsAllSelect = true,
                        DisplayText = alltitle,
                        DisplayValue = alltitle
                    };
                    // App items use OnAppViewModelPropertyChanged, so selecting them changes
                    // SelectedApp rather than the track lists.
                    firstFilterItem.PropertyChanged += new PropertyChangedEventHandler(OnAppViewModelPropertyChanged);
                    AristTracks.Clear();
                    AristTracks.Add(firstFilterItem);
                    if (Appinfolist != null && Appinfolist.Count > 0)
                    {
                        if (ischecked)
                        {
                            FilterListDataViewModel filterItem;
                            // Unlike the artist and album lists, items are not de-duplicated here;
                            // each entry of Appinfolist gets its own item.
                            foreach (var t in Appinfolist)
                            {
                                filterItem = new FilterListDataViewModel
                                {
                                    IsSelected = false,
                                    DisplayText = t.AppKey,
                                    DisplayValue = t.AppName
                                };
                                filterItem.PropertyChanged += new PropertyChangedEventHandler(OnAppViewModelPropertyChanged);
                                AristTracks.Add(filterItem);
                            }

                            string finalalltitle = string.Format(LanguageResManager.GetResourceValue("Filter_AllApp_Title"), AristTracks.Count() != 0 ? AristTracks.Count - 1 : 0);

                            AristTracks.First().DisplayValue = finalalltitle;
                            AristTracks.First().DisplayText = finalalltitle;

                            // A checked applications row starts with every app chosen, matching
                            // the selected 'all' item.
                            SelectedApp.Clear();
                            SelectedApp.AddRange(Appinfolist);
                        }
                        else
                        {
                            SelectedApp.Clear();
                        }
                    }
                    else
                    {
                        SelectedApp.Clear();
                    }
                }));
            }
            catch { }
        }
        #endregion;

        /// <summary>
        /// Maps a filter item's text back to the value stored on tracks. Any text containing the
        /// unknown-artist, unknown-genre or unknown-album resource text becomes an empty string,
        /// which matches tracks whose field is empty. Other text is returned as is, and null yields
        /// an empty string.
        /// </summary>
        private string IsNoName(object ValidateText)
        {
            if (ValidateText != null)
            {
                string genreUnknowText = LanguageResManager.GetResourceValue("Filter_unKnow_genre");  //风格
                string artistUnknowText = LanguageResManager.GetResourceValue("Filter_unKnow_artist");
                string albumUnknowText = LanguageResManager.GetResourceValue("Filter_unKnow_album");

                var checktitle = ValidateText.ToString();
                if (checktitle.Contains(artistUnknowText) || checktitle.Contains(genreUnknowText) || checktitle.Contains(albumUnknowText))
                {
                    return "";
                }
                else
                {
                    return checktitle;
                }
            }
            return "";
        }
        #region 专辑筛选条件更改的方法的实现
        /// <summary>
        /// Handles album item selection changes. Selecting 'all' deselects every single album and
        /// restores SelectAlbumList to all of AristList; selecting a single album first deselects
        /// 'all' and keeps the AristList tracks whose Album matches a selected item. The result is
        /// copied into the selected list of the kind held in MediaTypeSelectEnum, and for the
        /// summary the child titles are recounted too.
        /// </summary>
        private void OnAlbumsTrackViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                try
                {
                    var tempvm = sender as FilterListDataViewModel;
                    if (tempvm.IsSelected)
                    {
                        if (tempvm.IsAllSelect)
                        {
                            //里面所有文件都选中，外面就是第一次加载或第一次筛选
                            var selectsingleitems = AlbumTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true);
                            // Each single item deselected here fires this handler again with
                            // IsSelected false. The 'all' item is already selected at that moment,
                            // so the deselect branch below does not run for them.
                            if (selectsingleitems != null && selectsingleitems.Count() > 0)
                            {
                                foreach (var single in selectsingleitems)
                                {
                                    single.IsSelected = false;
                                }
                            }
                            SelectAlbumList.Clear();
                            SelectAlbumList.AddRange(AristList);
                        }
                        else //子条目选择时
                        {
                            var selectalloldwindow = AlbumTracks.Where(a => a.IsAllSelect == true && a.IsSelected == true);
                            if (selectalloldwindow != null && selectalloldwindow.Count() > 0)
                            {
                                // Deselecting 'all' fires this handler for an 'all' item that is
                                // no longer selected. A single item is selected by then, so the
                                // deselect condition fails and nothing is recomputed twice.
                                selectalloldwindow.First().IsSelected = false;
                            }

                            SelectAlbumList.Clear();
                            // The cross join pairs every track with every filter item and keeps a
                            // track for the selected item whose text maps to its Album. Album item
                            // texts are distinct, so each track appears at most once, in AristList
                            // order. With albums X and Y selected out of X, Y and Z,
                            // SelectAlbumList holds the X and Y tracks of AristList.
                            SelectAlbumList = AristList.SelectMany(t => AlbumTracks, (t, a) => new { t, a })
                                      .Where(a => a.a.IsSelected == true && (a.t.Album ?? "") == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                        }

                        // MediaTypeSelectEnum is the last top-level row clicked. When it is the
                        // applications row it matches none of these branches, and no track list
                        // changes.
                        if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Summary)
                        {
                            SelectedCommonMediaTrackList.Clear();
                            SelectedCommonMediaTrackList.AddRange(SelectAlbumList);
                            SetChildrenCount(SelectedCommonMediaTrackList);
                            SetCountOfLeft(MediaTypeSelectEnum, SelectedCommonMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_iBooks)
                        {
                            SelectedIbookMediaTrackList.Clear();
                            SelectedIbookMediaTrackList.AddRange(SelectAlbumList);
                            SetCountOfLeft(MediaTypeSelectEnum, SelectedIbookMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Ringtone)
                        {
                            SelectedRingToneTrackList.Clear();
                            SelectedRingToneTrackList.AddRange(SelectAlbumList);
                            SetCountOfLeft(MediaTypeSelectEnum, SelectedRingToneTrackList.Count());
                        }
                    }
                    else if (!tempvm.IsSelected && ((!tempvm.IsAllSelect && AlbumTracks.First().IsSelected == false) || (tempvm.IsAllSelect && AlbumTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true).Count() == 0)))
                    {
                        SelectAlbumList.Clear();
                        if (AlbumTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true).Count() > 0)
                        {
                            SelectAlbumList = AristList.SelectMany(t => AlbumTracks, (t, a) => new { t, a })
                                      .Where(a => a.a.IsSelected == true && (a.t.Album ?? "") == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                        }

                        if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Summary)
                        {
                            SelectedCommonMediaTrackList.Clear();
                            SelectedCommonMediaTrackList.AddRange(SelectAlbumList);
                            SetChildrenCount(SelectedCommonMediaTrackList);
                            SetCountOfLeft(MediaTypeSelectEnum, SelectedCommonMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_iBooks)
                        {
                            SelectedIbookMediaTrackList.Clear();
                            SelectedIbookMediaTrackList.AddRange(SelectAlbumList);
                            SetCountOfLeft(MediaTypeSelectEnum, SelectedIbookMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Ringtone)
                        {
                            SelectedRingToneTrackList.Clear();
                            SelectedRingToneTrackList.AddRange(SelectAlbumList);
                            SetCountOfLeft(MediaTypeSelectEnum, SelectedRingToneTrackList.Count());
                        }
                    }
                }
                catch { }
            }
        }
        #endregion
        #region 艺术家筛选条件更改的方法的实现
        /// <summary>
        /// Works like the album handler one level up. It derives AristList from MediaTrackList,
        /// resets SelectAlbumList to the same tracks, writes the result into the selected list
        /// picked by MediaTypeSelectEnum, and then rebuilds the album list from AristList. Any
        /// earlier album narrowing is lost, because CreateAlbum starts again with 'all' selected.
        /// </summary>
        private void OnAristTrackViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                try
                {
                    var tempvm = sender as FilterListDataViewModel;
                    if (tempvm.IsSelected)
                    {
                        if (tempvm.IsAllSelect)
                        {
                            //里面所有文件都选中，外面就是第一次加载或第一次筛选
                            var selectsingleitems = AristTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true);
                            if (selectsingleitems != null && selectsingleitems.Count() > 0)
                            {
                                foreach (var single in selectsingleitems)
                                {
                                    single.IsSelected = false;
                                }
                            }
                            AristList.Clear();
                            SelectAlbumList.Clear();

                            AristList.AddRange(MediaTrackList);
                            SelectAlbumList.AddRange(AristList);
                        }
                        else //子条目选择时
                        {
                            var selectalloldwindow = AristTracks.Where(a => a.IsAllSelect == true && a.IsSelected == true);
                            if (selectalloldwindow != null && selectalloldwindow.Count() > 0)
                            {
                                selectalloldwindow.First().IsSelected = false;
                            }

                            AristList.Clear();
                            SelectAlbumList.Clear();

                            // Matching uses the item's DisplayValue through IsNoName, so the
                            // unknown-artist item selects tracks whose Artist is empty. Selecting
                            // A and the unknown item out of A, B and unknown keeps the tracks by A
                            // and those with an empty artist, in MediaTrackList order.
                            AristList = MediaTrackList.SelectMany(t => AristTracks, (t, a) => new { t, a })
                                      .Where(a => a.a.IsSelected == true && (a.t.Artist ?? "") == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();

                            SelectAlbumList.AddRange(AristList);
                        }

                        if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Summary)
                        {
                            SelectedCommonMediaTrackList.Clear();
                            SelectedCommonMediaTrackList.AddRange(AristList);
                            SetChildrenCount(SelectedCommonMediaTrackList);
                            SetCountOfLeft(LeftTreeNodesEnum.Category_Summary, SelectedCommonMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_iBooks)
                        {
                            SelectedIbookMediaTrackList.Clear();
                            SelectedIbookMediaTrackList.AddRange(AristList);
                            SetCountOfLeft(LeftTreeNodesEnum.Category_iBooks, SelectedIbookMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Ringtone)
                        {
                            SelectedRingToneTrackList.Clear();
                            SelectedRingToneTrackList.AddRange(AristList);
                            SetCountOfLeft(LeftTreeNodesEnum.Category_Ringtone, SelectedRingToneTrackList.Count());
                        }
                        // The album list is rebuilt after the selected list is written, so the
                        // counts already reflect the artist choice when the album 'all' item is
                        // recreated.
                        CreateAlbum(AristList);
                    }
                    else if (!tempvm.IsSelected && ((!tempvm.IsAllSelect && AristTracks.First().IsSelected == false) || (tempvm.IsAllSelect && AristTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true).Count() == 0)))
                    {
                        AristList.Clear();
                        SelectAlbumList.Clear();

                        if (AristTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true).Count() > 0)
                        {
                            AristList = MediaTrackList.SelectMany(t => AristTracks, (t, a) => new { t, a })
                                      .Where(a => a.a.IsSelected == true && (a.t.Artist ?? "") == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();

                            SelectAlbumList.AddRange(AristList);
                        }

                        if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Summary)
                        {
                            SelectedCommonMediaTrackList.Clear();
                            SelectedCommonMediaTrackList.AddRange(AristList);
                            SetChildrenCount(SelectedCommonMediaTrackList);
                            SetCountOfLeft(LeftTreeNodesEnum.Category_Summary, SelectedCommonMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_iBooks)
                        {
                            SelectedIbookMediaTrackList.Clear();
                            SelectedIbookMediaTrackList.AddRange(AristList);
                            SetCountOfLeft(LeftTreeNodesEnum.Category_iBooks, SelectedIbookMediaTrackList.Count());
                        }
                        else if (MediaTypeSelectEnum == LeftTreeNodesEnum.Category_Ringtone)
                        {
                            SelectedRingToneTrackList.Clear();
                            SelectedRingToneTrackList.AddRange(AristList);
                            SetCountOfLeft(LeftTreeNodesEnum.Category_Ringtone, SelectedRingToneTrackList.Count());
                        }
                        CreateAlbum(AristList);
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion
        #region 应用程序筛选条件更改的方法的实现
        /// <summary>
        /// App counterpart of the filter handlers. Selecting 'all' restores SelectedApp to all of
        /// Appinfolist; selecting single items keeps the entries whose AppKey matches a selected
        /// item's DisplayText. Only the applications row title is updated, as the selected count
        /// over Appinfolist.Count.
        /// </summary>
        private void OnAppViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                try
                {
                    var tempvm = sender as FilterListDataViewModel;
                    if (tempvm.IsSelected)
                    {
                        if (tempvm.IsAllSelect)
                        {
                            //里面所有文件都选中，外面就是第一次加载或第一次筛选
                            var selectsingleitems = AristTracks.Where(a =>a.IsAllSelect == false && a.IsSelected == true);
                            if (selectsingleitems != null && selectsingleitems.Count() > 0)
                            {
                                foreach (var single in selectsingleitems)
                                {
                                    single.IsSelected = false;
                                }
                            }
                            SelectedApp.Clear();
                            SelectedApp.AddRange(Appinfolist);
                        }
                        else//子条目选择时
                        {
                            // Unlike the track handlers, this looks up the 'all' item without
                            // checking whether it is selected.
                            var selectalloldwindow = AristTracks.Where(a =>a.IsAllSelect == true);
                            if (selectalloldwindow != null && selectalloldwindow.Count() > 0)
                            {
                                selectalloldwindow.First().IsSelected = false;
                            }

                            SelectedApp.Clear();
                            // DisplayText holds the AppKey, so matching is on the key rather than
                            // on the shown name; every entry sharing a selected key is kept.
                            SelectedApp = Appinfolist.SelectMany(t => AristTracks, (t, a) => new { t, a })
                                      .Where(a => a.a.IsSelected == true && a.t.AppKey == IsNoName(a.a.DisplayText)).Select(a => a.t).ToList();
                        }
                        SetCountOfLeft(LeftTreeNodesEnum.Category_Applications, SelectedApp.Count());
                    }
                    else if (!tempvm.IsSelected && ((!tempvm.IsAllSelect && AristTracks.First().IsSelected == false) || (tempvm.IsAllSelect && AristTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true).Count() == 0)))
                    {
                        SelectedApp.Clear();
                        if (AristTracks.Where(a => a.IsAllSelect == false && a.IsSelected == true).Count() > 0)
                        {
                            SelectedApp = Appinfolist.SelectMany(t => AristTracks, (t, a) => new { t, a })
                                      .Where(a => a.a.IsSelected == true && a.t.AppKey == IsNoName(a.a.DisplayText)).Select(a => a.t).ToList();
                        }
                        SetCountOfLeft(LeftTreeNodesEnum.Category_Applications, SelectedApp.Count());
                    }
                }
                catch { }
            }
        }
        #endregion


        /// <summary>
        /// Returns the raw Track objects of every ordinary media row, checked or not, in tree
        /// order, with no filter applied. Each row's query replaces the repository's list, so its
        /// tracks are copied out before the next row is queried.
        /// </summary>
        public List<CalrivioPodLib.Parsers.iTunesDB.Track> GetAllMediaTypeTrack()
        {
            List<CalrivioPodLib.Parsers.iTunesDB.Track> trackitems = new List<CalrivioPodLib.Parsers.iTunesDB.Track>();
            var mdetaillist = LeftMenuDetailViewList.Where(l => l.MenuResKey != LeftTreeNodesEnum.Category_Ringtone
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_iBooks
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_Applications
                                                                                && l.MenuResKey != LeftTreeNodesEnum.Category_Summary);
            if (mdetaillist != null && mdetaillist.Count() > 0)
            {
                foreach (var item in mdetaillist)
                {
                    _trackRepository.QueryMediaOrPlayList(item.Identify, item.MenuResKey, false);
                    if (_trackRepository.TrackEnittyList != null && _trackRepository.TrackEnittyList.Count > 0)
                    {
                        foreach (var t in _trackRepository.TrackEnittyList)
                        {
                            trackitems.Add(t.Track);
                        }
                    }
                }
            }
            return trackitems;
        }

        #region 返回当前设备下所有App程序(包含越狱|非越狱)的Openurl信息的函数
        /// <summary>
        /// 得到指定Devicestringidentify的应用程序的ApplicationViewModel对象
        /// </summary>
        /// <param name="sidentify"></param>
        /// <returns></returns>
        ApplicationViewModel GetAppViewModel(string sidentify)
        {
            // Looks up the per-device view model dictionary and, inside it, the entry stored under
            // the localized title of the applications category. Returns null when the device or
            // that entry is absent, or when the entry is not an ApplicationViewModel.
            ApplicationViewModel avm = null;
            DeviceViewModel devicevm = DeviceViewModel.getInstence();
            if (devicevm.DictionaryDeviceControl.ContainsKey(sidentify))
            {
                Dictionary<string, ViewModelBase> dictionaryvm = devicevm.DictionaryDeviceControl[sidentify];

                var n = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Applications.ToString());
                if (dictionaryvm.ContainsKey(n))
                {
                    avm = dictionaryvm[n] as ApplicationViewModel;
                }
            }
            return avm;
        }
        /// <summary>
        /// 获取实际填充的集合信息
        /// </summary>
        /// <returns></returns>
        public List<ApplicationEntry> GetAppInfoList()
        {
            // Reads the current selection straight from AristTracks, so it describes apps only
            // while the app list is shown. When the first selected item is 'all', every entry of
            // Appinfolist is returned. Otherwise each selected item contributes the entries whose
            // AppKey equals its DisplayText, and nothing selected gives an empty list.
            List<ApplicationEntry> infoappitems = new List<ApplicationEntry>();
            if (AristTracks != null && AristTracks.Count > 0)
            {
                var selecteditems = AristTracks.Where(a => a.IsSelected == true);
                if (selecteditems != null && selecteditems.Count() > 0)
                {
                    if (selecteditems.First().IsAllSelect && Appinfolist != null)
                    {
                        infoappitems.AddRange(Appinfolist);
                    }
                    else
                    {
                        foreach (var album in selecteditems)
                        {
                            var cacheitems = Appinfolist.FindAll(t => t.AppKey == album.DisplayText);
                            infoappitems.AddRange(cacheitems);
                        }
                    }
                }
            }
            return infoappitems;
        }
        /// <summary>
        /// 当前设备下所有自定义应用程序（包含越狱|非越狱）
        /// </summary>
        private void GetAllApps()
        {
            // Rebuilds Appinfolist from the application view model of the wizard's device. If that
            // model or its collection is missing or empty, the list stays empty and later app
            // counts use zero as the total.
            Appinfolist.Clear();
            var sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
            ApplicationViewModel avm = GetAppViewModel(sidentify);
            if (avm != null && avm.ApplicationCollection != null && avm.ApplicationCollection.Count > 0)
            {
                // The foreach casts every element to ApplicationDetailViewModel, so each element
                // must be of that type.
                foreach (ApplicationDetailViewModel item in avm.ApplicationCollection)
                {
                    Appinfolist.Add(item._applicationEntry);
                }
            }
        }
        #endregion

        /// <summary>
        /// 当前设备下所有iBooks电子书
        /// </summary>
        private void GetAlliBooks()
        {
            // Loads every book of the wizard's device into the selected book list, so a freshly
            // added book row counts as fully selected. It takes the device from
            // WinzardStepManager's DeviceIdentity, while the constructor takes it from the
            // selected tab.
            SelectedIbookMediaTrackList.Clear();
            var sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
            if (_trackRepository == null)
            {
                _trackRepository = TrackRepository.CreateInstence();
            }
            _trackRepository.QueryMediaOrPlayList(sidentify, LeftTreeNodesEnum.Category_iBooks, false);
            if (_trackRepository.TrackEnittyList != null)
            {
                SelectedIbookMediaTrackList.AddRange(_trackRepository.TrackEnittyList);
            }
        }

        /// <summary>
        /// 当前设备下所有铃声
        /// </summary>
        private void GetAllRingTones()
        {
            // Ringtone counterpart of GetAlliBooks: fills the selected ringtone list with every
            // ringtone of the wizard's device.
            SelectedRingToneTrackList.Clear();
            var sidentify = TransferUI.Utilities.WinzardStepManager.getInstence().DeviceIdentity;
            if (_trackRepository == null)
            {
                _trackRepository = TrackRepository.CreateInstence();
            }
            _trackRepository.QueryMediaOrPlayList(sidentify, LeftTreeNodesEnum.Category_Ringtone, false);
            if (_trackRepository.TrackEnittyList != null)
            {
                SelectedRingToneTrackList.AddRange(_trackRepository.TrackEnittyList);
            }
        }

        /// <summary>
        /// 设置Music树形结构
        /// </summary>
        private void SetChildrenCount(List<TrackEntity> AllSelectedCommonTracks)
        {
            // Relabels each child row with how many of the given tracks belong to it, matching on
            // MediaType; a row kind absent from the switch gets 0. For example, 5 Music tracks and
            // 2 AudioVideo tracks give the music row 7, shown over the total stored in
            // nodescounts.
            foreach (var item in LeftMenuDetailViewList)
            {
                if (item.IsChlid)
                {
                    int totalselectitems = 0;
                    switch (item.MenuResKey)
                    {
                        case LeftTreeNodesEnum.Category_Music:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.AudioVideo || t.MediaType == MediaType.Music).Count();
                            break;
                        case LeftTreeNodesEnum.Category_Movies:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.Movie).Count();
                            break;
                        case LeftTreeNodesEnum.Category_TVShow:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.TVShow || t.MediaType == MediaType.MusicVideoTVShow).Count();
                            break;
                        case LeftTreeNodesEnum.Category_MusicVideo:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.MusicVideo).Count();
                            break;
                        case LeftTreeNodesEnum.Category_PodCasts:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.Podcast || t.MediaType == MediaType.VideoPodcast).Count();
                            break;
                        case LeftTreeNodesEnum.Category_iTunesU:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.iTunesUAudioType || t.MediaType == MediaType.iTunesUVideoType || t.MediaType == MediaType.iTunesUType).Count();
                            break;
                        case LeftTreeNodesEnum.Category_Audiobook:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.AudioBook).Count();
                            break;
                        case LeftTreeNodesEnum.Category_Ringtone:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.Ringtone).Count();
                            break;
                        case LeftTreeNodesEnum.Category_iBooks:
                            totalselectitems = AllSelectedCommonTracks.Where(t => t.MediaType == MediaType.iBook1 || t.MediaType == MediaType.iBook2).Count();
                            break;
                    }
                    SetCountOfLeft(item.MenuResKey, totalselectitems);
                }
            }
        }

        /// <summary>
        /// 设置当前页面左侧树形结构的菜单的具体节点的标题数据
        /// </summary>
        /// <param name="node"></param>
        /// <param name="selectitems"></param>
        private void SetCountOfLeft(LeftTreeNodesEnum node, int selectitems)
        {
            // Rewrites only the count part of a row's title. Apps use Appinfolist.Count as the
            // total; other rows use their nodescounts entry and are left unchanged when they have
            // none. Selecting 30 of 120 music tracks turns 'Music (120/120)' into 'Music
            // (30/120)'.
            switch (node)
            {
                case LeftTreeNodesEnum.Category_Applications:
                    var appitems = LeftMenuDetailViewList.Where(t => t.MenuResKey == node);
                    if (appitems != null && appitems.Count() > 0)
                    {
                        appitems.First().MenuTitle = ResetNewTitle(appitems.First().MenuTitle, "(" + selectitems + "/" + Appinfolist.Count() + ")");
                    }
                    break;
                default:
                    var items = LeftMenuDetailViewList.Where(t => t.MenuResKey == node);
                    if (items != null && items.Count() > 0)
                    {
                        if (!nodescounts.ContainsKey(node))
                        {
                            break;
                        }
                        items.First().MenuTitle = ResetNewTitle(items.First().MenuTitle, "(" + selectitems + "/" + nodescounts[node] + ")");
                    }
                    break;
            }
        }

        /// <summary>
        /// 重新设置显示的标题数据
        /// </summary>
        /// <param name="oldervalue"></param>
        /// <param name="newcounts"></param>
        /// <returns></returns>
        private string ResetNewTitle(string oldervalue, string newcounts)
        {
            // Cuts the title at its first '(' and appends the new count, keeping the part before
            // the bracket. 'Movies (20/20)' with '(5/20)' gives 'Movies (5/20)'. The title must
            // contain '(' for Remove to accept the index.
            int startindex = oldervalue.IndexOf("(");
            string firststr = oldervalue.Remove(startindex);
            return firststr.Insert(startindex, newcounts);
        }

        /// <summary>
        /// 获取要转移的各个媒体类型的转移数据
        /// </summary>
        public Dictionary<MultipleTransType, TransInfo> GetTransData()
        {
            // Adds a map entry only for kinds whose selected list is non-empty, so a kind with
            // nothing selected is absent rather than empty. Each track entry copies the Track of
            // every TrackEntity, skipping null ones, and takes RatingAndPlaycounts from IsCheck.
            Dictionary<MultipleTransType, TransInfo> dictionaryitems = new Dictionary<MultipleTransType, TransInfo>();
            if (SelectedCommonMediaTrackList.Count > 0)
            {
                var commoninfo = new TransInfo();
                commoninfo.Tracklist = new List<CalrivioPodLib.Parsers.iTunesDB.Track>() { };
                commoninfo.RatingAndPlaycounts = IsCheck;
                foreach (var item in SelectedCommonMediaTrackList)
                {
                    if (item.Track != null)
                    {
                        commoninfo.Tracklist.Add(item.Track);
                    }
                }
                dictionaryitems.Add(MultipleTransType.Common, commoninfo); //添加音乐，电影，TVShow,MV，Podcast，iTunesU，有声书媒体类型            
            }

            if (SelectedIbookMediaTrackList.Count > 0)
            {
                var ibookinfo = new TransInfo();
                ibookinfo.Tracklist = new List<CalrivioPodLib.Parsers.iTunesDB.Track>() { };
                ibookinfo.RatingAndPlaycounts = IsCheck;
                foreach (var item in SelectedIbookMediaTrackList)
                {
                    if (item.Track != null)
                    {
                        ibookinfo.Tracklist.Add(item.Track);
                    }
                }
                dictionaryitems.Add(MultipleTransType.Ibooks, ibookinfo);
            }

            if (SelectedRingToneTrackList.Count > 0)
            {
                var ringtoneinfo = new TransInfo();
                ringtoneinfo.Tracklist = new List<CalrivioPodLib.Parsers.iTunesDB.Track>() { };
                ringtoneinfo.RatingAndPlaycounts = IsCheck;
                foreach (var item in SelectedRingToneTrackList)
                {
                    if (item.Track != null)
                    {
                        ringtoneinfo.Tracklist.Add(item.Track);
                    }
                }
                dictionaryitems.Add(MultipleTransType.Ringtone, ringtoneinfo);
            }

            // SelectedApp is copied into a new list, so later filter changes, which replace or
            // clear SelectedApp, do not alter a map already returned.
            if (SelectedApp.Count > 0)
            {
                var apkappinfoitems = new TransInfo();
                apkappinfoitems.Applist = new List<ApplicationEntry>() { };
                apkappinfoitems.Applist.AddRange(SelectedApp);
                dictionaryitems.Add(MultipleTransType.App, apkappinfoitems);
            }

            return dictionaryitems;
        }
    }
}
