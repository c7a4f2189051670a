/*
 * Keeps an in-memory copy of the device's bookmarks in AllBookmarks and builds a folder tree of
 * BookmarkItemViewModel nodes from it on demand, with a flat list of the selected folder's leaf
 * bookmarks in DisplayItems. Device writes (insert, modify, delete, refresh) follow one pattern: a
 * modal LoadingWindow is shown, its LoadDataEvent starts a worker thread that calls the bookmark
 * service, and UI collections are changed only through the application dispatcher before the
 * window is unhooked and closed. operateItemModel holds the node that the user last selected or
 * acted on, and the insert, modify and right-click delete paths read it. Exports reuse the
 * selection in DisplayItems, or the whole AllBookmarks list, and pick CSV or HTML output from the
 * settings. The file also copies bookmarks to another connected device and imports bookmarks that
 * a separate import window has collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalrivioPodLib.Parsers.Information.Interface;
using System.Threading;
using CalrivioPodLib.Parsers.Information.Factory;
using CalrivioPodLib.Parsers.Information.Model;
using System.Windows.Input;
using CalrivioPodLib;
using TransferUI.View.Windows;
using TransferUI.Utilities;
using TransferUI.View;
using System.Collections.ObjectModel;
using TransferUI.Transfer;
using System.Windows;
using TransferUI.Model;
using System.Windows.Controls;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class BookmarkViewModel : DataBaseViewModel
    {
        /// <summary>
        /// Device whose serial number tags every loading window and dialog, and which is handed to
        /// the device-to-device transfer window.
        /// </summary>
        private CalrivioPodLib.IPod _iPod;
        /// <summary>
        /// Created by InformationFactory in the constructor; when it is null no data is ever loaded
        /// and most actions that call it are not usable.
        /// </summary>
        public IServiceBookmark bookmarkService;
        /// <summary>
        /// Only one loading window is tracked at a time; each worker clears this field after
        /// unhooking its handler and closing the window.
        /// </summary>
        private LoadingWindow _loadingWindow;
        /// <summary>
        /// Flat cache of every bookmark and folder; parent links are kept through each Bookmark's
        /// ParentKeys, and an empty ParentKeys list means the item sits directly under the root.
        /// </summary>
        public List<Bookmark> AllBookmarks = new List<Bookmark>();
        /// <summary>
        /// Holds the single synthetic root folder node built by InitRootItemModel.
        /// </summary>
        private ObservableCollection<BookmarkItemViewModel> _rootItems = new ObservableCollection<BookmarkItemViewModel>();
        /// <summary>
        /// Only the leaf bookmarks of the current selection; delete, export and the selection
        /// checks all work from the IsSelected flags of these items.
        /// </summary>
        private ObservableCollection<BookmarkItemViewModel> _displayItems = new ObservableCollection<BookmarkItemViewModel>();
        /// <summary>
        /// Node last passed to SelectionChanged; insert adds under it, modify edits it, and the
        /// right-click delete removes it.
        /// </summary>
        public BookmarkItemViewModel operateItemModel;
        private ICommand _refreshCommand;
        private bool _addButtonEnable = true;
        /// <summary>
        /// Copied from the DeleteData argument so that OnDeleteDataEvent, which runs later on
        /// another thread, knows which delete path to take.
        /// </summary>
        private bool rightButtonDownDelete = false;
        private ICommand _delCommand;

        private Bookmark newBookmark;
        /// <summary>
        /// Batch sent to the service by OnInsertDataEvent; filled with one new item by Insert, or
        /// replaced by the imported list in ImportBookmarkFromBrowser.
        /// </summary>
        private List<Bookmark> _insertBookmarkList = new List<Bookmark>();

        private ICommand _exportCommand;//Make one item to pc

        private ICommand _ExportToOtherDeviceCommand;//Export to other device

        public delegate void BackToManagementHandl();
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);

        public event BackToManagementHandl BackToManagementEvent;
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        private ICommand _backToDeviceManageViewCommand;
        private ICommand _leafContentMenuItemsVisiableCommand;

        private ICommand _importBookmarkFromBrowserCommand;



        /// <summary>
        /// Loads the bookmarks synchronously during construction when the factory returns a
        /// service; the search box is hidden for this view.
        /// </summary>
        public BookmarkViewModel(CalrivioPodLib.IPod pod, MenuItemModel menuItem)
        {
            IsSearchVisiable = System.Windows.Visibility.Collapsed;
            _iPod = pod;
            this.menuItemModel = menuItem;
            this.ItemName = menuItem.MenuItemName;
            bookmarkService = InformationFactory.CreateServiceBookmark();
            if (bookmarkService != null)
            {
                bookmarkService.devicePod = _iPod;
                GetDatas();
            }
        }
        /// <summary>
        /// Root items
        /// </summary>
        public ObservableCollection<BookmarkItemViewModel> RootItems
        {
            get
            {
                return _rootItems;
            }
            set
            {
                _rootItems = value;
                OnPropertyChanged("RootItems");
            }
        }
        /// <summary>
        /// the items will be displayed and exported
        /// </summary>
        public ObservableCollection<BookmarkItemViewModel> DisplayItems
        {
            get
            {
                return _displayItems;
            }
            set
            {
                _displayItems = value;
                OnPropertyChanged("DisplayItems");
            }
        }
        /// <summary>
        /// Refresh Command 
        /// </summary>
        public ICommand RefreshCommand
        {
            // Builds a new RelayCommand on each read, with no can-execute condition.
            get
            {
                Action<object> pars = param =>
                {
                    RefreshDatas();
                };
                return new RelayCommand(pars);
            }
            set
            {
                _refreshCommand = value;
            }
        }

        public bool AddButtonEnable
        {
            get
            {
                return _addButtonEnable;
            }
            set
            {
                _addButtonEnable = value; OnPropertyChanged("AddButtonEnable");
            }
        }

        /// <summary>
        /// When the check passes, the loading window is opened from a new thread through
        /// Dispatcher.Invoke, so the caller is not held while the dialog is shown. Otherwise all
        /// cached and displayed data is cleared, the counters are reset and the iCloud window is
        /// opened.
        /// </summary>
        private void RefreshDatas()
        {
            if (CheckICloudIsOpen())
            {
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    Application.Current.Dispatcher.Invoke(
                        new Action(
                        () =>
                        {
                            // OnLoadDataEvent, hooked to LoadDataEvent here, reloads the data and
                            // closes this window.
                            _loadingWindow = new LoadingWindow(TipsType.Refresh);
                            _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
                            _loadingWindow.Owner = MainViewManager.getInstence().MainWindowObject as System.Windows.Window;
                            _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                            _loadingWindow.ShowDialog();
                        }
                        )
                    );
                }));
                thread.Start();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(() => { this.RootItems.Clear(); this.DisplayItems.Clear(); if (AllBookmarks != null) { AllBookmarks.Clear(); } operateItemModel = null; StatistiBookmark(); })
                     );
                ToolsHelperView.OpeniCloudWindow();
            }
        }

        /// <summary>
        /// Runs GetDatas on a worker thread so that the modal loading window stays responsive, then
        /// unhooks and closes that window on the UI thread.
        /// </summary>
        private void OnLoadDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                GetDatas();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadingWindow != null)
                    {
                        _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }
                }));
            }));
            thread.Start();
        }

        /// <summary>
        /// Clears the tree, the display list, the cache and the current node first, so a failed
        /// query leaves an empty view and never stale items.
        /// </summary>
        private void GetDatas()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { this.RootItems.Clear(); this.DisplayItems.Clear(); if (AllBookmarks != null) { AllBookmarks.Clear(); } operateItemModel = null; }));
            // CheckICloudIsOpen returns true only when the service's CheckBookmarkValid reports
            // false; only in that state is the device queried, and otherwise the menu's iCloud
            // indicator is shown.
            if (CheckICloudIsOpen())
            {
                menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
                try
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query bookmark from service");
                    // A thrown query is logged and leaves AllBookmarks as the empty list cleared
                    // above; a null result sets AllBookmarks to null, and IsHasData is then left
                    // unchanged.
                    AllBookmarks = bookmarkService.QueryBookmarks();
                    if (AllBookmarks != null)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Query bookmark from service end .count:" + AllBookmarks.Count);
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device Bookmarks Is Error. Exception:" + ex.Message);
                }
            }
            else
            {
                menuItemModel.IcloudVisibiliy = Visibility.Visible;
            }
            // Empty-state flag: 0 bookmarks shows the no-data view, and any count above 0 hides
            // it.
            if (AllBookmarks != null)
            {
                if (AllBookmarks.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }
            }
            InitRootItemModel();
            StatistiBookmark();
        }

        /// <summary>
        /// Creates one synthetic root folder with the key "root" and adds it to RootItems, expanded
        /// and checked.
        /// </summary>
        private void InitRootItemModel()
        {
            BookmarkItemViewModel rootModel = new BookmarkItemViewModel()
            {
                IsFolder = true,
                IsRoot = true,
                Key = "root",
                Name = LanguageResManager.GetResourceValue("Bookmark_id_1")
            };
            if (AllBookmarks != null && AllBookmarks.Count > 0)
            {
                List<Bookmark> rootBookmark = AllBookmarks.FindAll(b => b.ParentKeys.Count == 0);
                if (rootBookmark != null && rootBookmark.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                // Blank placeholder child, added only when at least one bookmark
                                // has no parent, so the root node has children before GetChilren
                                // clears and refills the list.
                                rootModel.Children.Add(new BookmarkItemViewModel());
                            }
                            )
                            );
                }
            }
            Application.Current.Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                RootItems.Add(rootModel);
                                rootModel.IsExpanded = true;
                                rootModel.IsChecked = true;
                            }
                            )
                            );
        }
        /// <summary>
        /// Refills one folder node with its direct children: for the root these are bookmarks with
        /// no parent keys, and for any other folder these are bookmarks whose ParentKeys contain
        /// its Key. Nodes that are not folders, and null, are ignored.
        /// </summary>
        public void GetChilren(BookmarkItemViewModel model)
        {
            if (model == null) { return; }
            if (!model.IsFolder) { return; }//if it is not folder return 
            // Clearing first removes the placeholder and any earlier children, so calling this
            // again does not produce duplicates.
            Application.Current.Dispatcher.Invoke(new Action(() => { model.Children.Clear(); }));
            if (AllBookmarks != null && AllBookmarks.Count > 0)
            {
                List<Bookmark> children = null;
                if (model.IsRoot)
                {
                    children = AllBookmarks.FindAll(b => b.ParentKeys.Count == 0);
                }
                else
                {
                    children = AllBookmarks.FindAll(p => p.ParentKeys.Contains(model.Key));
                }
                if (children != null && children.Count > 0)
                {
                    // Folders come first, because true sorts above false in a descending sort, and
                    // each group is ordered by name; for example folder "B", bookmark "A" and
                    // folder "A" become folder A, folder B, bookmark A.
                    children = children.OrderByDescending(b => b.IsFolder).ThenBy(b => b.Name).ToList();
                    foreach (var item in children)
                    {
                        BookmarkItemViewModel itemModel = new BookmarkItemViewModel()
                        {
                            bookmark = item,
                            IsFolder = item.IsFolder,
                            Key = item.Key,
                            Name = item.Name,
                            Url = item.Url,
                            Parent = model
                        };
                        if (itemModel.IsFolder)
                        {
                            // A child folder gets one placeholder node only if it has children of
                            // its own; it is filled by a later GetChilren call on that folder.
                            List<Bookmark> itemChildren = AllBookmarks.FindAll(p => p.ParentKeys.Contains(item.Key));
                            if (itemChildren != null && itemChildren.Count > 0)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => { itemModel.Children.Add(new BookmarkItemViewModel()); }));
                            }
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() => { model.Children.Add(itemModel); }));
                    }
                }
            }
        }
        /// <summary>
        /// Makes the given node the current one and rebuilds DisplayItems: a leaf shows alone, and
        /// a folder shows only its direct non-folder children. Adding is enabled only while a
        /// folder is current. A null model clears the display and the current node.
        /// </summary>
        public void SelectionChanged(BookmarkItemViewModel model)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { operateItemModel = model; DisplayItems.Clear(); }));
            if (model == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() => { AddButtonEnable = model.IsFolder ? true : false; }));
            if (!model.IsFolder)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { DisplayItems.Add(model); }));
            }
            else
            {
                // A collapsed folder may still hold only its placeholder, so its children are
                // loaded here; an expanded folder is taken as already filled.
                if (!model.IsExpanded)
                {
                    GetChilren(model);
                }
                if (model.Children.Count > 0)
                {
                    foreach (var item in model.Children)
                    {
                        if (!item.IsFolder)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => { DisplayItems.Add(item); }));
                        }
                    }
                }
            }
            // After rebuilding, every shown item is deselected and then the first one is selected,
            // so there is always exactly one selected leaf when the list is not empty.
            if (DisplayItems.Count > 0)
            {
                IsHasData = Visibility.Collapsed;
                foreach (var item in DisplayItems)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => { item.IsSelected = false; }));
                }
                DisplayItems.First().IsSelected = true;
            }
            else
            {
                IsHasData = Visibility.Visible;
            }
        }
        /// <summary>
        /// edit the single domgain information.
        /// </summary>
        public void Modify()
        {
            // Only nodes backed by a Bookmark can be edited, which excludes the synthetic root.
            if (operateItemModel != null && operateItemModel.bookmark != null)
            {
                BookmarkWindow bwindow = new BookmarkWindow(operateItemModel.IsFolder, operateItemModel.Name, operateItemModel.Url);
                bwindow.ShowDialog();
                if (bwindow.Result)
                {
                    bool isPass = true;
                    // A folder needs a non-empty title and a bookmark needs a title and URL text;
                    // an empty entry shows a message, while an unchanged title (and, for
                    // bookmarks, an unchanged URL) is dropped without a message or a device write.
                    if (operateItemModel.IsFolder)
                    {
                        if (string.IsNullOrEmpty(bwindow.Bookmark_Title))
                        {
                            isPass = false;
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Bookmark_id_2"));
                        }
                        else if (bwindow.Bookmark_Title == operateItemModel.Name)
                        {
                            isPass = false;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(bwindow.Bookmark_Title) || string.IsNullOrEmpty(bwindow.url_infor.Text))
                        {
                            isPass = false;
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Bookmark_id_2"));
                        }
                        else if (bwindow.Bookmark_Title == operateItemModel.Name
                        && bwindow.Bookmark_Url == operateItemModel.Url)
                        {
                            isPass = false;
                        }
                    }
                    if (isPass)
                    {
                        // The cached Bookmark object is changed before the device write, so
                        // AllBookmarks already holds the new values while the loading window is
                        // open.
                        operateItemModel.bookmark.Name = bwindow.Bookmark_Title;
                        operateItemModel.bookmark.Url = bwindow.Bookmark_Url;
                        ModifyData();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the modal loading window; OnModifyDataEvent does the device write once the window
        /// raises LoadDataEvent.
        /// </summary>
        private void ModifyData()
        {
            _loadingWindow = new LoadingWindow(TipsType.Modify);
            _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
            _loadingWindow.Owner = MainViewManager.getInstence().MainWindowObject as System.Windows.Window;
            _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnModifyDataEvent);
            _loadingWindow.ShowDialog();
        }

        /// <summary>
        /// Sends the one edited bookmark to the service on a worker thread, then copies its name
        /// and URL into the tree node on the UI thread so that the view matches the cache.
        /// </summary>
        private void OnModifyDataEvent()
        {

            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (operateItemModel != null && operateItemModel.bookmark != null)
                {
                    List<Bookmark> data = new List<Bookmark>();
                    data.Add(operateItemModel.bookmark);
                    bookmarkService.ModifyBookmarks(data);
                    Application.Current.Dispatcher.Invoke(new Action(() => { operateItemModel.Name = operateItemModel.bookmark.Name; operateItemModel.Url = operateItemModel.bookmark.Url; }));
                }

                if (_loadingWindow != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnModifyDataEvent);
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }));

                }
            }));
            thread.Start();
        }


        /// <summary>
        /// Enabled only while at least one item in DisplayItems is selected; the toolbar delete
        /// always uses the multi-selection path.
        /// </summary>
        public ICommand DelCommand
        {
            get
            {
                Action<object> pars = param =>
                {
                    DeleteData(false);

                };
                Predicate<object> canExecute = param => { return this.HasSelectedItems(param); };
                return new RelayCommand(pars, canExecute);
            }
            set
            {
                _delCommand = value;
            }
        }
        /// <summary>
        /// Works out the confirmation text and whether to go on: the toolbar path needs a selection
        /// in DisplayItems and uses the single-item text for one item and the plural text for
        /// several, while the right-click path always targets operateItemModel with the single-item
        /// text. The loading window opens only after the user confirms.
        /// </summary>
        public void DeleteData(bool rightButtonDownDelete)
        {
            bool goOn = false;
            string messageTxt = "";

            this.rightButtonDownDelete = rightButtonDownDelete;
            if (!rightButtonDownDelete)
            {
                List<BookmarkItemViewModel> selectedBookmarkList = this.GetSelectedItems();
                if (selectedBookmarkList != null && selectedBookmarkList.Count > 0)
                {
                    if (selectedBookmarkList.Count == 1)
                    {
                        messageTxt = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                    }
                    else
                    {
                        messageTxt = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                    }
                    goOn = true;
                }
                else
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                    goOn = false;
                }
            }
            else
            {
                messageTxt = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                goOn = true;
            }

            if (goOn)
            {
                bool confirm = ToolsHelperView.OpenConfirmWindow(messageTxt, ButtonType.YesNO);

                if (confirm)
                {
                    _loadingWindow = new LoadingWindow(TipsType.Delete);
                    _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
                    _loadingWindow.Owner = MainViewManager.getInstence().MainWindowObject as System.Windows.Window;
                    _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
                    _loadingWindow.ShowDialog();
                }
            }

        }
        /// <summary>
        /// Deletes on a worker thread, then updates the cache and tree through the dispatcher so
        /// that the UI collections change only on the UI thread.
        /// </summary>
        private void OnDeleteDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (rightButtonDownDelete)
                {
                    if (operateItemModel != null && operateItemModel.bookmark != null)
                    {
                        List<Bookmark> data = new List<Bookmark>();
                        data.Add(operateItemModel.bookmark);
                        bookmarkService.DeleteBookmarks(data);
                        Application.Current.Dispatcher.Invoke(
                            new Action(
                                () =>
                                {
                                    if (AllBookmarks != null && AllBookmarks.Count > 0 && AllBookmarks.Contains(operateItemModel.bookmark))
                                    {
                                        // For a folder the device is queried again and every
                                        // cached item whose key the device no longer reports is
                                        // dropped, which removes nested items at any depth; an
                                        // empty or null reply clears the whole cache.
                                        if (operateItemModel.bookmark.IsFolder)
                                        {
                                            List<Bookmark> deviceBookmark = bookmarkService.QueryBookmarks();
                                            if (deviceBookmark != null && deviceBookmark.Count > 0)
                                            {
                                                List<string> keys = deviceBookmark.Select(k => k.Key).ToList();
                                                if (keys != null && keys.Count > 0)
                                                {
                                                    AllBookmarks.RemoveAll(p => !keys.Contains(p.Key));
                                                }
                                            }
                                            else
                                            {
                                                AllBookmarks.Clear();
                                            }
                                        }
                                        else
                                        {
                                            // For a leaf, the item and any item listing it as a
                                            // parent are removed from the cache.
                                            AllBookmarks.RemoveAll(p => p.ParentKeys.Contains(operateItemModel.bookmark.Key) || p.Key == operateItemModel.bookmark.Key);
                                        }
                                    }
                                    if (operateItemModel.Parent != null && operateItemModel.Parent.Children.Contains(operateItemModel))
                                    {
                                        operateItemModel.Parent.Children.Remove(operateItemModel);
                                    }
                                    foreach (BookmarkItemViewModel shown in DisplayItems.ToList())
                                    {
                                        for (BookmarkItemViewModel node = shown; node != null; node = node.Parent)
                                        {
                                            if (node == operateItemModel)
                                            {
                                                DisplayItems.Remove(shown);
                                                break;
                                            }
                                        }
                                    }
                                }
                                )
                                );
                        StatistiBookmark();
                    }
                }
                else
                {
                    // DisplayItems holds only leaf bookmarks, as SelectionChanged builds it, so
                    // this path removes selected leaves and nodes without a Bookmark are skipped
                    // before the service call.
                    List<BookmarkItemViewModel> deletedChildren = GetSelectedItems();
                    if (deletedChildren != null && deletedChildren.Count > 0)
                    {
                        List<Bookmark> selectedMarks = deletedChildren.Where(b => b.bookmark != null).Select(b => b.bookmark).ToList();
                        bookmarkService.DeleteBookmarks(selectedMarks);
                        Application.Current.Dispatcher.Invoke(
                            new Action(
                               () =>
                               {
                                   foreach (Bookmark item in selectedMarks)
                                   {
                                       if (AllBookmarks != null && AllBookmarks.Count > 0 && AllBookmarks.Contains(item) && !item.IsFolder)
                                       {
                                           AllBookmarks.RemoveAll(p => p.ParentKeys.Contains(item.Key) || p.Key == item.Key);
                                       }
                                   }
                                   foreach (BookmarkItemViewModel singleModel in deletedChildren)
                                   {
                                       if (DisplayItems.Contains(singleModel))
                                       {
                                           DisplayItems.Remove(singleModel);
                                       }
                                       // Each selected node is removed from both the display list
                                       // and its parent's Children, so the tree and the list stay
                                       // in step.
                                       if (singleModel.Parent.Children.Contains(singleModel))
                                       {
                                           singleModel.Parent.Children.Remove(singleModel);
                                       }
                                   }

                               }
                                )
                                );
                        // The empty-state flag follows what is left in DisplayItems: 0 items shows
                        // the no-data view.
                        if (DisplayItems != null)
                        {
                            if (DisplayItems.Count == 0)
                            {
                                IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                IsHasData = Visibility.Collapsed;
                            }
                        }
                        StatistiBookmark();
                    }
                }
                if (_loadingWindow != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }));
                }
            }));
            thread.Start();
        }


        /// <summary>
        /// Adds one folder or bookmark, with the type fixed by the caller, under the current node,
        /// which must be a folder; the dialog's result is checked the same way as in Modify, but
        /// without the unchanged-value case.
        /// </summary>
        public void Insert(bool folder)
        {
            newBookmark = null;
            if (operateItemModel != null && operateItemModel.IsFolder)
            {
                BookmarkWindow bwindow = new BookmarkWindow(folder);
                bwindow.Tag = _iPod.DeviceInfo.SerialNumber;
                bwindow.ShowDialog();
                if (bwindow.Result)
                {
                    bool isPass = true;
                    if (folder)
                    {
                        if (string.IsNullOrEmpty(bwindow.Bookmark_Title))
                        {
                            isPass = false;
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Bookmark_id_2"));
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(bwindow.Bookmark_Title) || string.IsNullOrEmpty(bwindow.url_infor.Text))
                        {
                            isPass = false;
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Bookmark_id_2"));
                        }
                    }
                    if (isPass)
                    {
                        // Items added under the root get no parent key, matching the
                        // empty-ParentKeys rule that GetChilren uses for root children.
                        if (operateItemModel.IsRoot)
                        {
                            newBookmark = CreateBookmark(bwindow.Bookmark_Title, bwindow.Bookmark_Url, folder, null);
                        }
                        else
                        {
                            newBookmark = CreateBookmark(bwindow.Bookmark_Title, bwindow.Bookmark_Url, folder, operateItemModel.Key);
                        }
                        _insertBookmarkList.Clear();
                        _insertBookmarkList.Add(newBookmark);
                        InsertData();
                    }
                }
            }
        }

        /// <summary>
        /// Same as Insert(bool), except that the dialog decides whether a folder or a bookmark is
        /// made and is owned by the main window when one exists.
        /// </summary>
        public void Insert()
        {
            newBookmark = null;
            if (operateItemModel != null && operateItemModel.IsFolder)
            {
                bool folder = false;
                BookmarkWindow bwindow = new BookmarkWindow();
                bwindow.Tag = _iPod.DeviceInfo.SerialNumber;
                MainViewManager mainManager = MainViewManager.getInstence();
                if (mainManager.MainWindowObject != null)
                {
                    bwindow.Owner = (System.Windows.Window)MainViewManager.getInstence().MainWindowObject;
                }
                bwindow.ShowDialog();
                folder = bwindow.IsFolder;
                if (bwindow.Result)
                {
                    bool isPass = true;
                    if (folder)
                    {
                        if (string.IsNullOrEmpty(bwindow.Bookmark_Title))
                        {
                            isPass = false;
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Bookmark_id_2"));
                        }
                    }
                    if (!folder)
                    {
                        if (string.IsNullOrEmpty(bwindow.Bookmark_Title) || string.IsNullOrEmpty(bwindow.url_infor.Text))
                        {
                            isPass = false;
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Bookmark_id_2"));
                        }
                    }
                    if (isPass)
                    {
                        if (operateItemModel.IsRoot)
                        {
                            newBookmark = CreateBookmark(bwindow.Bookmark_Title, bwindow.Bookmark_Url, folder, null);
                        }
                        else
                        {
                            newBookmark = CreateBookmark(bwindow.Bookmark_Title, bwindow.Bookmark_Url, folder, operateItemModel.Key);
                        }
                        _insertBookmarkList.Clear();
                        _insertBookmarkList.Add(newBookmark);
                        InsertData();
                    }
                }

            }
        }

        /// <summary>
        /// Does nothing without a service; otherwise shows the modal loading window that starts
        /// OnInsertDataEvent.
        /// </summary>
        private void InsertData()
        {
            if (bookmarkService == null)
            {
                return;
            }
            _loadingWindow = new LoadingWindow(TipsType.Insert);
            _loadingWindow.Tag = _iPod.DeviceInfo.SerialNumber;
            _loadingWindow.Owner = MainViewManager.getInstence().MainWindowObject as System.Windows.Window;
            _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnInsertDataEvent);
            _loadingWindow.ShowDialog();
        }

        /// <summary>
        /// Sends _insertBookmarkList to the device and appends it to the cache on a worker thread,
        /// then closes the loading window and calls RefreshDatas, which reloads everything from the
        /// device.
        /// </summary>
        private void OnInsertDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (_insertBookmarkList != null)
                {
                    bookmarkService.InsertBookmarks(_insertBookmarkList);
                    AllBookmarks.AddRange(_insertBookmarkList);
                    StatistiBookmark();
                }

                if (_loadingWindow != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnInsertDataEvent);
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }));
                }
                RefreshDatas();
            }));
            thread.Start();
        }

        /// <summary>
        /// Builds a bookmark with at most one parent key; folders get no URL. A key is drawn from
        /// Bookmark.GetBookmarkKey again until no cached item has the same key, so AllBookmarks
        /// must not be null here.
        /// </summary>
        public Bookmark CreateBookmark(string bookmarkTitle, string bookmarkUrl, bool isFolder, string parentKey)
        {
            Bookmark createBookmark = new Bookmark();
            createBookmark.Name = bookmarkTitle;
            if (!string.IsNullOrEmpty(parentKey))
            {
                createBookmark.ParentKeys.Add(parentKey);
            }
            if (!isFolder)
            {
                createBookmark.Url = bookmarkUrl;
            }
            createBookmark.IsFolder = isFolder;
            bool existe = false;
            do
            {
                existe = false;
                createBookmark.Key = Bookmark.GetBookmarkKey();
                foreach (var item in AllBookmarks)
                {
                    if (item.Key == createBookmark.Key)
                    {
                        existe = true;
                    }
                }

            } while (existe);
            return createBookmark;

        }

        /// <summary>
        /// Enabled only while at least one displayed item is selected.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                Action<object> pars = param =>
                {
                     ExportSelectedItemsToPC();
                };
                Predicate<object> canExecute = param => { return this.HasSelectedItems(param); };
                return new RelayCommand(pars, canExecute);
            }
            set
            {
                _exportCommand = value;
            }
        }

        /// <summary>
        /// Exports the selected leaves to the computer: the shared transfer window is prepared
        /// first, the worker thread generates the file and reports completion, and
        /// ShowTransferWindow is called on the calling thread after the worker starts.
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            List<BookmarkItemViewModel> _transferItemCategoryVms = GetSelectedItems();
            if (_transferItemCategoryVms != null && _transferItemCategoryVms.Count > 0)
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                singleT.TransferType = OperatingType.toPC;
                if (singleT.PrepareTransferWindow(false))
                {
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        singleT.PrepareData(_transferItemCategoryVms.Count);
                        singleT.PrepareDataComplted();
                        ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + this.menuItemModel.MenuItemName + ", " + _transferItemCategoryVms.Count() + " Items-------------------------");
                        this.GenerateFile(false);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + this.menuItemModel.MenuItemName + " Completed!-------------------------");
                        singleT.TransferCompleted(false);
                    }));
                    thread.Start();
                    singleT.ShowTransferWindow();
                }
            }
            else
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }

        private void ExportAll()
        {
            this.GenerateFile(true);
        }

        /// <summary>
        /// The BookmarkFormat setting chooses the output: exactly ".csv" gives a CSV file and any
        /// other value gives HTML. Both generators receive this view model and the all flag, and
        /// GetBookmarks(all) gives the matching list.
        /// </summary>
        private void GenerateFile(bool all)
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_2"), MenuItemCategory.Bookmarks);

            if (SettingModel.GetInstance().BookmarkFormat == ".csv")
            {
                GenerateCsvFile gcsv = new GenerateCsvFile(MenuItemCategory.Bookmarks, this, all);
                gcsv.SaveGenerateFile();
            }
            else
            {
                GenerateHtmlFile ghtml = new GenerateHtmlFile(MenuItemCategory.Bookmarks, this, all);
                ghtml.SaveGenerateFile();
            }
        }
        /// <summary>
        /// Enabled only when an item is selected and the device manager reports more than one
        /// connected device.
        /// </summary>
        public ICommand ExportToOtherDeviceCommand
        {
            get
            {
                Action<object> pars = param =>
                {
                    ExportToOtherDeviceMethod();
                };
                Predicate<object> canExecute = param => { return this.CanExportBetweenDevice(); };
                return new RelayCommand(pars, canExecute);
            }
            set
            {
                _ExportToOtherDeviceCommand = value;
            }
        }
        private void ExportToOtherDeviceMethod()
        {
            if (this._iPod == null)
            {
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 1--------------");
            TransferHelper.OpenToDeviceWindow(this, _iPod);
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + this.menuItemModel.MenuItemName + " to Device 2--------------");
        }
        /// <summary>
        /// Writes the given bookmarks to this view model's device through the same service call
        /// that inserts use; the cache and tree are not updated here.
        /// </summary>
        public void ToDeviceBookmarks(List<Bookmark> insertedBookmark)
        {
            bookmarkService.InsertBookmarks(insertedBookmark);
        }

        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                Action<object> pars = param =>
                {
                    this.BackToDeviceManageViewMethod();
                };
                return new RelayCommand(pars);
            }
            set
            {
                _backToDeviceManageViewCommand = value;
            }
        }
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                Action<object> pars = param =>
                {
                    // The command parameter must be a string or null, because of the cast.
                    this.LeafContentMenuItemSwitchMethod((string)param);
                };
                return new RelayCommand(pars);
            }
            set
            {
                _leafContentMenuItemsVisiableCommand = value;
            }
        }


        /// <summary>
        /// Only the exact string "true" raises the event with true; any other value, including
        /// null, raises it with false. Nothing happens when no handler is attached.
        /// </summary>
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
            {
                if (para == "true")
                {
                    LeafContentSwitchMenuVisibilityEvent(true);
                   
                }
                else
                {
                   
                    LeafContentSwitchMenuVisibilityEvent(false);
                }
            }
        }

        public void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }


        /// <summary>
        /// When the check fails, the iCloud window is opened through the dispatcher from a new
        /// thread, so this method returns without waiting for that window.
        /// </summary>
        public override void LoadViewModelData()
        {
            if (!CheckICloudIsOpen())
            {
                Thread tempthread = new Thread(new ThreadStart(() =>
                {
                    Application.Current.Dispatcher.Invoke(
                        new Action(() => { ToolsHelperView.OpeniCloudWindow(); }));
                }));
                tempthread.Start();
            }
        }

        public override void ExportAllToPc()
        {
            ExportAll();
        }

        public override void ExportAllToItunes()
        {
        }

        /// <summary>
        /// Counts only non-folder bookmarks, so 3 folders and 5 bookmarks give 5; a null or empty
        /// cache gives 0.
        /// </summary>
        public override int GetExportCount()
        {
            List<Bookmark> categoryList = null;
            if (AllBookmarks != null && AllBookmarks.Count > 0)
            {
                categoryList = AllBookmarks.FindAll(b => b.IsFolder == false);
            }
            if (categoryList != null)
            {
                return categoryList.Count;
            }
            return 0;
        }

        public override void SearchData(string searchString)
        {
            
        }

        public ICommand ImportBookmarkFromBrowserCommand
        {
            get
            {
                Action<object> pars = param =>
                {
                    this.ImportBookmarkFromBrowser();
                };
                return new RelayCommand(pars);
            }
            set
            {
                _importBookmarkFromBrowserCommand = value;
            }
        }
        /// <summary>
        /// Shows the import dialog modally; on a true result its collected list replaces
        /// _insertBookmarkList and is sent through InsertData.
        /// </summary>
        private void ImportBookmarkFromBrowser()
        {
            WindowViewModel.ImportBookmarkVM importbookmarkVM = new WindowViewModel.ImportBookmarkVM();
            ImportBookmarkWin importWin = new ImportBookmarkWin();
            importWin.DataContext = importbookmarkVM;
            if (MainViewManager.getInstence().MainWindowObject != null)
            {
                importWin.Owner = MainViewManager.getInstence().MainWindowObject as Window;
            }
            importWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            importWin.ShowDialog();
            //when import from icloud,folder parent don't is root.
            if (importWin.DialogResult == true && importbookmarkVM.AllInsertedBookmark != null)
            {
                _insertBookmarkList = importbookmarkVM.AllInsertedBookmark;
                // Only for imports that are not from a browser and when a non-root folder is
                // current: each imported item's parents are replaced by that single folder key, so
                // the whole batch lands in that folder. operateItemModel must be set on this path.
                if (!importbookmarkVM.IsImportFromBrowser && operateItemModel != null && operateItemModel.IsRoot == false)
                {
                    foreach (Bookmark item in _insertBookmarkList)
                    {
                        List<string> parent = new List<string>();
                        parent.Add(operateItemModel.Key);
                        item.ParentKeys = parent;
                    }
                }
                InsertData();
            }
        }

        /// <summary>
        /// Returns the direct children of a bookmark and, when isRecursive is set, the descendants
        /// of each child appended after all direct children. For example, folder F holding bookmark
        /// a and folder G, with G holding b, gives [a, G, b].
        /// </summary>
        public List<Bookmark> GetChildrenBookmarkVMs(Bookmark rootBookmark, bool isRecursive)
        {
            List<Bookmark> childrenBookmark = new List<Bookmark>();
            childrenBookmark.AddRange(GetChildBookmarks(rootBookmark));
            if (isRecursive)
            {
                List<Bookmark> childFolders = new List<Bookmark>();
                foreach (Bookmark bookmarkChild in childrenBookmark)
                {
                    // Every direct child's ParentKeys contains the parent's key, so this test
                    // passes for each child and the recursion visits leaves and folders alike.
                    if (bookmarkChild.ParentKeys != null && bookmarkChild.ParentKeys.Count > 0)
                    {
                        childFolders.AddRange(GetChildrenBookmarkVMs(bookmarkChild, isRecursive));
                    }
                }
                childrenBookmark.AddRange(childFolders);
            }
            return childrenBookmark;
        }


        /// <summary>
        /// get child bookmarks
        /// </summary>
        /// <param name="bookmarkItem">Bookmark</param>
        /// <returns></returns>
        private List<Bookmark> GetChildBookmarks(Bookmark bookmarkItem)
        {
            // Linear scan of the whole cache, matching items whose ParentKeys contain the given
            // key.
            List<Bookmark> childBookmarks = new List<Bookmark>();

            foreach (Bookmark item in AllBookmarks)
            {
                if (item.ParentKeys.Contains(bookmarkItem.Key))
                {
                    childBookmarks.Add(item);
                }
            }

            return childBookmarks;
        }

        /// <summary>
        /// Returns the first root-level node with IsChecked set, or null when none is checked or
        /// RootItems is empty.
        /// </summary>
        private BookmarkItemViewModel GetCheckedBookmarkItem()
        {
            if (RootItems != null && RootItems.Count > 0)
            {
                var vms = RootItems.Where(n => n.IsChecked);
                if (vms != null && vms.Count() > 0)
                {
                    return vms.First();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null, never an empty list, when nothing is shown or selected, and callers test
        /// for null.
        /// </summary>
        public List<BookmarkItemViewModel> GetSelectedItems()
        {
            if (DisplayItems != null && DisplayItems.Count > 0)
            {
                var vms = DisplayItems.Where(n => n.IsSelected);
                if (vms != null && vms.Count() > 0)
                {
                    return vms.ToList();
                }
            }
            return null;
        }
        /// <summary>
        /// With all set, returns a new list holding the same Bookmark objects as the cache, so the
        /// caller can change the list without changing AllBookmarks. Otherwise returns the
        /// bookmarks of the selected display items. Returns null when the chosen source is empty.
        /// </summary>
        public List<Bookmark> GetBookmarks(bool all)
        {
            if (all)
            {
                if (AllBookmarks != null && AllBookmarks.Count > 0)
                {
                    List<Bookmark> del = new List<Bookmark>();
                    del.AddRange(AllBookmarks);
                    return del;
                }
            }
            else
            {
                List<BookmarkItemViewModel> _transferItemCategoryVms = GetSelectedItems();
                if (_transferItemCategoryVms != null && _transferItemCategoryVms.Count > 0)
                {
                    return _transferItemCategoryVms.Where(b => b.bookmark != null).Select(b => b.bookmark).ToList<Bookmark>();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the non-folder entries at the top level of RootItems, or null when there are
        /// none.
        /// </summary>
        public List<BookmarkItemViewModel> GetAllItems()
        {
            if (RootItems != null && RootItems.Count > 0)
            {
                var vms = RootItems.Where(n => !n.IsFolder);
                if (vms != null && vms.Count() > 0)
                {
                    return vms.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the inverse of the service's CheckBookmarkValid: false from the service gives
        /// true here, and true gives false, which the callers treat as the iCloud case.
        /// </summary>
        private bool CheckICloudIsOpen()
        {
            bool loginForiCloud = bookmarkService.CheckBookmarkValid();

            if (!loginForiCloud)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Publishes the leaf-bookmark count from GetExportCount to the statistics display and to
        /// the menu item, and enables the menu button.
        /// </summary>
        private void StatistiBookmark()
        {
            int count = GetExportCount();
            StatisticalDatas(count, 0);
            menuItemModel.CountNumber = count;
            menuItemModel.IsBtnEnabled = true;

        }

        private bool CanExportBetweenDevice()
        {
            if (this.HasSelectedItems(null))
            {
                CalrivioPodLib.CPod.CIPodManager _mgr = CalrivioPodLib.CPod.CIPodManager.getInstence();
                List<CalrivioPodLib.IPod> _pods = _mgr.GetAllCIPod();
                if (_pods != null && _pods.Count > 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// DisplayItems must not be null; the loop stops at the first selected item.
        /// </summary>
        public bool HasSelectedItems(object para)
        {
            foreach (var item in DisplayItems)
            {
                if (item.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
