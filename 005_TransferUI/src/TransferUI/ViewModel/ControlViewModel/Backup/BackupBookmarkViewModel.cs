/*
 * Backs a view that browses the bookmarks stored in a device backup node and exports them.
 * LoadData picks the node and calls Refresh, which shows a modal loading or iCloud download
 * window; that window's event runs OnRefreshEvent on a worker thread. OnRefreshEvent finds the
 * bookmark database, queries it into the flat bookmarklist, builds a single root tree node and
 * then closes the window. Tree folders fill lazily: GetChilren adds a folder's children by parent
 * ID, and SelectionChanged lists the folder's non-folder children in DisplayItems, which is the
 * source for selection and export. Search filters a flattened copy, _bookmarkList, into
 * SearchItems and swaps BookmarkView and SearchView. Because loading runs off the UI thread,
 * collection changes are marshalled through the application Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Model;
using ToolsHelper.SysLog;
using TransferUI.BackupData;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    public class BackupBookmarkViewModel : BackupViewModelBase
    {
        /// <summary>
        /// Last text passed to SearchData; empty means the tree view should be shown instead of
        /// results.
        /// </summary>
        private string _searchString = "";
        /// <summary>
        /// Search source rebuilt by InitRootItemModel: each non-folder entry of bookmarklist plus
        /// the direct children of each folder entry.
        /// </summary>
        private List<Bookmark> _bookmarkList = new List<Bookmark>();
        private Visibility _searchView = Visibility.Collapsed;

        public Visibility SearchView
        {
            get
            {
                return _searchView;
            }
            set
            {
                _searchView = value;
                OnPropertyChanged("SearchView");
            }
        }

        /// <summary>
        /// Node last loaded; LoadData compares against it to skip a reload.
        /// </summary>
        private TreeViewItemModel currentModel = null;
        /// <summary>
        /// Flat result of QueryBookmarks, with folders and urls linked by Parent ids. It is set to
        /// null when the query throws. GetChilren, GetAllItems and GetBookmarks read from it.
        /// </summary>
        private List<Bookmark> bookmarklist = null;

        /// <summary>
        /// Shared by Refresh and SearchData; whichever handler closes the window also sets this
        /// back to null.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private ICloudDownLoadWindow _iCloudDownloadWin;

        /// <summary>
        /// Holds the one root node built by InitRootItemModel; OnRefreshEvent clears it before each
        /// load.
        /// </summary>
        private ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> _rootItems = new ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel>();
        public ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> RootItems
        {
            get
            {
                return this._rootItems;
            }
            set
            {
                this._rootItems = value;
                base.OnPropertyChanged("RootItems");
            }
        }

        /// <summary>
        /// Non-folder items of the current selection. GetSelectedItems, HasSelectedItems and Export
        /// read selection only from here, not from SearchItems.
        /// </summary>
        private ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> _displayItems = new ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel>();
        public ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> DisplayItems
        {
            get
            {
                return this._displayItems;
            }
            set
            {
                this._displayItems = value;
                base.OnPropertyChanged("DisplayItems");
            }
        }

        /// <summary>
        /// Filled by OnSearchContact; IsCheckSearch compares its count with _bookmarkList to decide
        /// whether an empty search needs to run.
        /// </summary>
        private ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> _searchItems = new ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel>();
        public ObservableCollection<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> SearchItems
        {
            get
            {
                return _searchItems;
            }
            set
            {
                _searchItems = value;
                OnPropertyChanged("SearchItems");
            }
        }

        /// <summary>
        /// Set opposite to SearchView, so only one of the tree and the search list is visible.
        /// </summary>
        private Visibility _bookmarkView;
        public Visibility BookmarkView
        {
            get { return _bookmarkView; }
            set 
            { 
                _bookmarkView = value;
                OnPropertyChanged("BookmarkView");
            }
        }

        private string _treeNodeBackground = "transparent";
        public string TreeNodeBackground
        {
            get
            {
                return this._treeNodeBackground;
            }
            set
            {
                this._treeNodeBackground = value;
                base.OnPropertyChanged("TreeNodeBackground");
            }
        }
        private string _treeNodeToggleBtnColor = "transparent";
        public string TreeNodeToggleBtnColor
        {
            get
            {
                return this._treeNodeToggleBtnColor;
            }
            set
            {
                this._treeNodeToggleBtnColor = value;
                base.OnPropertyChanged("TreeNodeToggleBtnColor");
            }
        }

        private string _treeNodeForegroundColor = "Black";
        public string TreeNodeForeGroundColor
        {
            get
            {
                return this._treeNodeForegroundColor;
            }
            set
            {
                this._treeNodeForegroundColor = value;
                base.OnPropertyChanged("TreeNodeForeGroundColor");
            }
        }

        /// <summary>
        /// Null models are ignored. The tree view is shown and search is hidden before the skip
        /// check, so returning to the same node still leaves search mode.
        /// </summary>
        public override void LoadData(TreeViewItemModel model,bool refresh)
        {
            if (model == null)
            {
                return;
            }
            BookmarkView = System.Windows.Visibility.Visible;
            SearchView = Visibility.Collapsed;
            // Reuses the loaded data only for the same node when refresh is false. If the parent
            // backup is encrypted, it must also be decrypted. Example: same node, refresh false,
            // encrypted but not yet decrypted, so the node falls through and reloads.
            if (this.currentModel != null && model == currentModel && refresh == false)
            {
                if (!this.currentModel.Parent.IsEncrypted || (this.currentModel.Parent.IsEncrypted && currentModel.Parent.HasDecripted))
                    return;
            }
            this.currentModel = model;

            this.Refresh();
        }

        /// <summary>
        /// Picks the window from IsICloudView. Either window raises an event that runs
        /// OnRefreshEvent, and that handler closes the window when loading ends.
        /// </summary>
        public override void Refresh()
        {
            // The thread only hops back to the UI dispatcher. ShowDialog blocks inside Invoke
            // until the window closes, so this thread lives for the whole load.
            Thread t = new Thread(delegate()
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    if (IsICloudView)
                    {
                        _iCloudDownloadWin = new ICloudDownLoadWindow(LanguageResManager.GetResourceValue("Common_id_5"));
                       
                        MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                        if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                        {
                            // The window is tagged with the connected device's serial number only
                            // when a device view model and iPod are present.
                            _iCloudDownloadWin.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        _iCloudDownloadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;

                        _iCloudDownloadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _iCloudDownloadWin.DownloadingEvent +=
                            new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                        _iCloudDownloadWin.ShowDialog();
                    }
                    else
                    {
                        _loadingWindow = new LoadingWindow(TipsType.Refresh);
                        MainWindowViewModel mainVM =
                            MainViewManager.getInstence().MainWindowVM;
                        if (mainVM != null && mainVM.CurrDeviceVM != null &&
                            mainVM.CurrDeviceVM.iPod != null)
                        {
                            _loadingWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                       _loadingWindow.Owner = (Window) MainViewManager.getInstence().MainWindowObject;
                        _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                        _loadingWindow.ShowDialog();
                    }
                }));
            });
            t.Start();
        }

       /// <summary>
       /// Does the work on a new thread, so the modal window opened by Refresh keeps its dispatcher
       /// free while the database is read.
       /// </summary>
       private void OnRefreshEvent()
       {
            Thread t = new Thread(delegate()
            {
                if (this.currentModel != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        // Clearing first means a failed or skipped load leaves an empty tree
                        // rather than the previous node's bookmarks.
                        RootItems.Clear();
                    }));
                    ManifestDataManage manager = new ManifestDataManage(currentModel,true);
                    string databasePath = manager.GetDatabasePathByNode(currentModel.IosVersion);

                    // Only loads when the path exists on disk. Otherwise bookmarklist keeps its
                    // previous value and InitRootItemModel is not called.
                    if (!string.IsNullOrEmpty(databasePath) && File.Exists(databasePath))
                    {
                        Backup_Bookmark bookmarkP = new Backup_Bookmark();
                        bookmarkP.databasePath = databasePath;
                        try
                        {
                            this.bookmarklist = bookmarkP.QueryBookmarks();
                        }
                        catch (Exception ex)
                        {
                            // A null list makes InitRootItemModel show the no-data state instead
                            // of the tree.
                            this.bookmarklist = null;
                            LogMessager.WriteInfo(string.Format("load backup bookmark error!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                        }
                        this.InitRootItemModel();
                    }
                    else
                    {
                        // For iCloud nodes, a path equal to the literal "-1" shows a message on
                        // its own thread instead of loading anything.
                        if (this.currentModel.IsiCloud && !string.IsNullOrEmpty(databasePath) && databasePath == "-1")
                        {
                            Thread thread = new Thread(delegate()
                            {
                                ToolsHelperView.OpenMessageWindow(
                                    LanguageResManager.GetResourceValue("iCloud_id_12"));
                            });
                            thread.Start();
                        }
                    }
                }
                // Both windows are checked because either Refresh path may have opened one. Each
                // handler is unsubscribed before closing, and the field is set to null so the next
                // Refresh or SearchData creates a new window.
                if (this._loadingWindow != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            this._loadingWindow.LoadDataEvent -=
                                new LoadingWindow.LoadDataHandler(this.OnRefreshEvent);
                            this._loadingWindow.Close();
                            this._loadingWindow = null;
                        }));
                }
                if (this._iCloudDownloadWin != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        this._iCloudDownloadWin.DownloadingEvent -=
                            new ICloudDownLoadWindow.DownloadingDataHandler(this.OnRefreshEvent);
                        this._iCloudDownloadWin.Close();
                        this._iCloudDownloadWin = null;
                    }));
                }
            });
            t.Start();
       }

        /// <summary>
        /// The root node gets ID 0, so GetChilren matches top-level entries by Parent == 0. Its
        /// name comes from a language resource.
        /// </summary>
        private void InitRootItemModel()
        {
            BookmarkItemViewModel rootModel = new BookmarkItemViewModel()
            {
                IsFolder = true,
                ID = 0,
                Name = LanguageResManager.GetResourceValue("Bookmark_id_1")
            };

            this._bookmarkList.Clear();

            if (bookmarklist != null)
            {
                // IsHasData is Visible when the query failed (null) or returned no rows, and
                // Collapsed otherwise.
                if (bookmarklist.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            }
            else
            {
                IsHasData = Visibility.Visible;
            }

            if (bookmarklist != null && bookmarklist.Count > 0)
            {
                // Only the entry with ID 0 supplies the root's ChildrenCount. Without one, the
                // count keeps its default and the root gets no expander.
                Bookmark rootData = bookmarklist.Find(b => b.ID == 0);
                if (rootData != null)
                {
                    rootModel.ChildrenCount = rootData.ChildrenCount;
                }
                // Flattening for search: folder entries contribute only their direct Children, and
                // non-folder entries are added themselves.
                foreach (var bookmark in bookmarklist)
                {
                    if (bookmark.IsFolder)
                    {
                        List<Bookmark> children = bookmark.Children;
                        if (children != null && children.Count > 0)
                        {
                            foreach (var child in children)
                            {
                                this._bookmarkList.Add(child);
                            }
                        }
                    }
                    else
                    {
                        this._bookmarkList.Add(bookmark);
                    }
                }
            }
      
           System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // An empty placeholder child gives the tree an expander. GetChilren clears it and
                // adds the real children when the folder is opened.
                if (rootModel.IsFolder && rootModel.ChildrenCount > 0)
                {
                    rootModel.Children.Add(new BookmarkItemViewModel());
                }

                RootItems.Add(rootModel);
                // Expanded and checked are set only after the node is in RootItems.
                rootModel.IsExpanded = true;
                rootModel.IsChecked = true;
            }));
        }

        /// <summary>
        /// Rebuilds one folder's children from bookmarklist on each call; non-folders and null do
        /// nothing.
        /// </summary>
        public void GetChilren(BookmarkItemViewModel model)
        {
            if(model == null)
                return;
            if(!model.IsFolder)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // Removes the placeholder added by InitRootItemModel or by an earlier call, so
                // repeated calls do not duplicate children.
                model.Children.Clear();
            }));
            if(bookmarklist != null && bookmarklist.Count > 0)
            {
                // Children are entries whose Parent equals this folder's ID; the root uses ID 0.
                List<Bookmark> children = bookmarklist.FindAll(b => b.Parent == model.ID);
                if (children != null && children.Count > 0)
                {
                    // Folders come first because OrderByDescending puts true before false; then
                    // entries are sorted by Name. Example: folder Work, urls News and Blog give
                    // Work, Blog, News.
                    children = children.OrderByDescending(b => b.IsFolder).ThenBy(b => b.Name).ToList<Bookmark>();
                    foreach (Bookmark bookmark in children)
                    {
                        BookmarkItemViewModel itemModel =
                            new BookmarkItemViewModel()
                            {
                                IsFolder = bookmark.IsFolder,
                                ID = bookmark.ID,
                                ChildrenCount = bookmark.ChildrenCount,
                                Name = bookmark.Name,
                                Url = bookmark.Url,
                                bookmark = bookmark
                            };

                        // Sub-folders with a nonzero ChildrenCount get a placeholder, so they load
                        // lazily the same way.
                        if (itemModel.IsFolder && itemModel.ChildrenCount > 0)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                            {
                                itemModel.Children.Add(new BookmarkItemViewModel());
                            }));
                           
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            model.Children.Add(itemModel);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// DisplayItems is cleared before the null check, so a null selection still empties the
        /// list.
        /// </summary>
        public void SelectionChanged(TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel model)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                DisplayItems.Clear();
            }));
            if(model == null)
                return;
            // A selected url shows just itself.
            if (!model.IsFolder)
            {               
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        DisplayItems.Add(model);
                    }));
                    
                }
            }
            else
            {
                // An expanded folder is treated as already loaded; a collapsed one is rebuilt by
                // GetChilren on every selection.
                if (!model.IsExpanded)
                {
                    this.GetChilren(model);
                }                
                if (model.Children.Count > 0)
                {

                    foreach (var item in model.Children)
                    {
                        // Sub-folders are skipped; DisplayItems only ever holds non-folder items.
                        if (!item.IsFolder)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
                            {
                                DisplayItems.Add(item);
                            }));
                           
                        }
                    }
                }
            }
            if(DisplayItems != null)
            {
                if(DisplayItems.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    // The first item is pre-selected, so Export has a selection without a click.
                    DisplayItems.First().IsSelected = true;
                    IsHasData = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Runs only with at least one selected DisplayItems entry, and then only after the
        /// registration check and PrepareTransferWindow both succeed.
        /// </summary>
        public override void Export()
        {
            var datas = this.GetSelectedItems();
            if(datas != null && datas.Count > 0)
            {
                ProgramValidTools tools = ProgramValidTools.getInstance();
                bool isCheckTiming = tools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                if (isCheckTiming)
                {
                    SingleTransfer st = SingleTransfer.GetInstance();
                    st.TransferType = OperatingType.toPC;
                    if (st.PrepareTransferWindow(false))
                    {
                        // The worker is started before ShowTransferWindow, so preparing, file
                        // generation and completion run while the transfer window is up.
                        Thread thread = new Thread(() =>
                            {
                                st.PrepareData(datas.Count);
                                st.PrepareDataComplted();
                                GenerateFile(false);
                                st.TransferCompleted(false);
                            });
                        thread.Start();

                        st.ShowTransferWindow();
                    }
                }
            }
            else
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }

        /// <summary>
        /// Whole-list variant: passes true so the generator is built for all bookmarks rather than
        /// the selection.
        /// </summary>
        private void ExportAll()
        {
            GenerateFile(true);
        }

        /// <summary>
        /// Reports the export state first. The format setting must equal ".csv" exactly for CSV;
        /// any other value produces HTML. The generator gets this view model and the flag.
        /// </summary>
        private void GenerateFile(bool all)
        {
            SingleTransfer st = SingleTransfer.GetInstance();
            string state = LanguageResManager.GetResourceValue("Export_id_2");
            st.OnCurrentState(state, MenuItemCategory.Bookmarks);
            if (SettingModel.GetInstance().BookmarkFormat == ".csv")
            {
                GenerateCsvFile generateFile = new GenerateCsvFile(MenuItemCategory.Bookmarks, this, all);
                generateFile.SaveGenerateFile();
            }
            else
            {
                GenerateHtmlFile generateFile = new GenerateHtmlFile(MenuItemCategory.Bookmarks, this, all);
                generateFile.SaveGenerateFile();
            }           
        }

        #region Tools Methods

        /// <summary>
        /// Returns null rather than an empty list when nothing is selected; Export and GetBookmarks
        /// test for that.
        /// </summary>
        public List<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> GetSelectedItems()
        {
            if (DisplayItems != null && DisplayItems.Count > 0)
            {
                var selectedItems = DisplayItems.Where(n => n.IsSelected);
                if (selectedItems != null && selectedItems.Count() > 0)
                {
                    return selectedItems.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Builds new item view models for every non-folder entry in bookmarklist, across all
        /// folders and not just the displayed one. Returns null when there are none.
        /// </summary>
        public List<TransferUI.ViewModel.ControlViewModel.BookmarkItemViewModel> GetAllItems()
        {
            if (bookmarklist != null && bookmarklist.Count > 0)
            {
                var selectedItems = bookmarklist.Where(b => !b.IsFolder).Select(b => new BookmarkItemViewModel()
                {
                    IsFolder = b.IsFolder,
                    ID = b.ID,
                    ChildrenCount = b.ChildrenCount,
                    Name = b.Name,
                    Url = b.Url,
                    bookmark = b
                });
                if (selectedItems != null && selectedItems.Count() > 0)
                {
                    return selectedItems.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// With all set, returns a copy of the whole flat list, folders included. Otherwise it
        /// returns the Bookmark behind each selected item. That result can be empty when no
        /// selected item carries a Bookmark, and null is returned when there is nothing at all.
        /// </summary>
        public List<Bookmark> GetBookmarks(bool all)
        {
            if (all)
            {
                if (bookmarklist != null && bookmarklist.Count > 0)
                {
                    List<Bookmark> selectedBookmarks = new List<Bookmark>();
                    selectedBookmarks.AddRange(bookmarklist);
                    return selectedBookmarks;
                }
            }
            else
            {
                 var selectedItems = this.GetSelectedItems();
                if(selectedItems != null && selectedItems.Count > 0)
                {
                    return 
                        selectedItems.Where(b => b.bookmark != null).Select(b => b.bookmark).ToList<Bookmark>();
                }
            }
            return null;
        }

        #endregion

        #region ToolsMethod

        /// <summary>
        /// Stores the text and opens a modal loading window only when IsCheckSearch says the result
        /// would change. The window's event runs OnSearchContact, which closes it.
        /// </summary>
        public override void SearchData(string searchString)
        {
            this._searchString = searchString;
            if (IsCheckSearch())
            {
                this._loadingWindow = new LoadingWindow(TipsType.Delete);

                string searchTip = LanguageResManager.GetResourceValue("MSG_Id_3");
                this._loadingWindow.SetLoadingTips(searchTip);
                this._loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                this._loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this._loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSearchContact);

                this._loadingWindow.ShowDialog();
            }
        }

        /// <summary>
        /// For empty text, it runs only if SearchItems differs in count from _bookmarkList.
        /// Example: 5 bookmarks, 2 earlier results gives 2 != 5, so it runs and returns to the
        /// tree. For non-empty text, it runs whenever there is anything to search.
        /// </summary>
        private bool IsCheckSearch()
        {
            bool bResult = false;
            int count = this._bookmarkList.Count;

            if (string.IsNullOrEmpty(this._searchString))
            {
                if (this.SearchItems.Count != count)
                {
                    bResult = true;
                }
                else
                {
                    bResult = false;
                }
            }
            else
            {
                if (this._bookmarkList == null || this._bookmarkList.Count == 0)
                {
                    bResult = false;
                }
                else
                {
                    bResult = true;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Clears old results, then either restores the tree for empty text or filters
        /// _bookmarkList.
        /// </summary>
        private void OnSearchContact()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                SearchItems.Clear();
            }));

            if (string.IsNullOrEmpty(this._searchString))
            {
                BookmarkView = System.Windows.Visibility.Visible;
                SearchView = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // string.Contains is ordinal and case-sensitive, so "news" does not match "News".
                // A match on either Name or Url is enough.
                List<Bookmark> arrayResult = this._bookmarkList.FindAll((p => p.Name.Contains(_searchString) || p.Url.Contains(_searchString)));

                // With no matches, the visibilities are left as they were and SearchItems stays
                // empty.
                if (arrayResult != null && arrayResult.Count > 0)
                {
                    BookmarkView = System.Windows.Visibility.Collapsed;
                    SearchView = System.Windows.Visibility.Visible;

                    foreach (var bookmark in arrayResult)
                    {
                        BookmarkItemViewModel itemModel =
                           new BookmarkItemViewModel()
                           {
                               IsFolder = bookmark.IsFolder,
                               ID = bookmark.ID,
                               ChildrenCount = bookmark.ChildrenCount,
                               Name = bookmark.Name,
                               Url = bookmark.Url,
                               bookmark = bookmark
                           };

                        // Results are queued with BeginInvoke, so they can appear after the
                        // loading window has closed.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                         {
                             SearchItems.Add(itemModel);
                         }));

                    }
                }
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                if (_loadingWindow != null)
                {
                    _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnSearchContact);
                    _loadingWindow.Close();
                    _loadingWindow = null;
                }
            }));
        }

        /// <summary>
        /// The argument is ignored; returns true as soon as any DisplayItems entry is selected.
        /// </summary>
        public override bool HasSelectedItems(object para)
        {
            foreach(BookmarkItemViewModel item in this.DisplayItems)
            {
                if (item.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
