/*
 * Presents one device category's photo albums and their photos as bindable collections, and runs
 * adding, deleting, refreshing and exporting them. The constructor takes either the burst albums
 * or the albums of the given type from the PhotoManager, and LoadAlbums turns them into
 * PhotoAlbumModel items and restores the earlier selection. Loading an album's photos runs on a
 * worker thread, which fills AlbumPhotos through LoadPhotosData on the dispatcher. Deletes run a
 * DeletePhotos procedure behind a modal LoadingWindow and end in
 * procedure_ProcedureCompeleteEvent, which updates both lists and then reloads everything. Exports
 * copy files off the device through the shared SingleTransfer instance on background threads. The
 * flows share _selectKey, _selectAlbumName, _loadWin and _procedure.
 */
#region Using directives

using CalrivioPodLib;
using CalrivioPodLib.Parsers.Photo;
using CalrivioPodLib.Transfer.MediaOperate;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CIPodManager = CalrivioPodLib.CPod.CIPodManager;
using CalrivioPodLib.Transfer.ResultData;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.View.ViewControl;
using ToolsHelper.Tool;
using TransferUI.ViewModel.WindowViewModel;
using System.IO;
using TransferUI.Transfer;
using System.Threading;
using CalrivioPodLib.Transfer;
using System.Windows.Threading;
using MenuItemModel = TransferUI.Model.MenuItemModel;

#endregion

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// Album view ViewModel
    /// </summary>
    public class PhotoAlbumViewModel : DataBaseViewModel
    {
        #region Delegate

        public delegate void BackToManagementHandl();

        /// <summary>
        /// Raised by BackToDeviceManageViewMethod when the back command runs. With no handler
        /// attached, the command does nothing.
        /// </summary>
        public event BackToManagementHandl BackToManagementEvent;

        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);

        /// <summary>
        /// Raised by LeafContentMenuItemSwitchMethod. It passes true only when the command
        /// parameter is exactly the string "true".
        /// </summary>
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        #endregion

        #region values

        /// <summary>
        /// Device whose file system supplies file existence checks, lengths and copies.
        /// GetPhotoFilter, GetFileSize and ToDeviceMethod return early when it is null. The
        /// refresh, delete and export paths read its members directly.
        /// </summary>
        public IPod _ipod;

        /// <summary>
        /// Source of album and photo data. The refresh flow disposes and reloads it. The delete
        /// completion handler removes the deleted photos or album from it before the lists are
        /// rebuilt.
        /// </summary>
        private PhotoManager _photoManager;

        /// <summary>
        /// Optional view hook. After AlbumPhotos is filled, LoadPhotosData calls its
        /// LoadListViewImage on the dispatcher; a null value just skips that step.
        /// </summary>
        public PhotoAlbumControl albumControl;

        /// <summary>
        /// Key of the album most recently loaded through LoadAlbumPhotos. It starts at 0, which
        /// OnDeleteDataEvent treats as "no album loaded". When it holds -1000, LoadAlbums finds the
        /// album to reselect by _selectAlbumName instead of by key.
        /// </summary>
        private int _selectKey;

        /// <summary>
        /// Title of the most recently loaded or newly added album. LoadAlbums uses it to reselect
        /// an album only while _selectKey is -1000.
        /// </summary>
        private string _selectAlbumName = "";

        /// <summary>
        /// The single loading dialog shared by the refresh and delete flows. Each flow unsubscribes
        /// its handler, closes the window and sets this back to null on the dispatcher. A new flow
        /// overwrites the reference.
        /// </summary>
        private LoadingWindow _loadWin = null;

        /// <summary>
        /// The DeletePhotos procedure now running. procedure_ProcedureCompeleteEvent reads it to
        /// detach the three handlers that were attached when it started.
        /// </summary>
        private AbstractProcedure _procedure;

        /// <summary>
        /// Albums shown by this view: burst albums, or the manager's albums whose AlbumType matches
        /// _albumTypeEnum. It is reassigned on every refresh, and burst lookups by PhotoBurstsID
        /// search it.
        /// </summary>
        public List<NewPhotoAlbum> _albumList;

        /// <summary>
        /// Key of the album queued for deletion by OnDeleteAlbumEvent. The completion handler takes
        /// the album-removal branch only while it is above 0, then resets it to 0.
        /// </summary>
        private int _delAlbumKey;

        /// <summary>
        /// Photo IDs queued by OnDeleteDataEvent. The completion handler removes each one and then
        /// clears the list, so a later album delete is not taken for a photo delete.
        /// </summary>
        private List<int> deletePhotoList;

        /// <summary>
        /// Filled by GetExportCount as a side effect. ExportAlbums relies on that call coming first
        /// when it passes the list to ExportAlbumPhotos.
        /// </summary>
        private List<PhotoAlbumModel> _selectedAlbums;

        private AlbumTypeEnum _albumTypeEnum;
        /// <summary>
        /// Fixed at construction. It decides whether burst or typed albums are loaded, which
        /// buttons are hidden, and how shared-stream photos are gathered.
        /// </summary>
        public AlbumTypeEnum AlbumType { get { return _albumTypeEnum; } set { _albumTypeEnum = value; } }

        private bool _isDropImport = false;
        /// <summary>
        /// When true, AddPhotoCommandMethod imports DropfilePathes instead of opening the file
        /// dialog. It is reset after a verified import or when no files are found.
        /// </summary>
        public bool IsDropImport { get { return _isDropImport; } set { _isDropImport = value; } }

        private string[] _dropfilePathes = null;

        /// <summary>
        /// Paths used for a drop import. They are cleared together with IsDropImport after a
        /// verified import.
        /// </summary>
        public string[] DropfilePathes
        {
            get { return _dropfilePathes; }
            set { _dropfilePathes = value; }
        }

        private bool _isDelEnabled = false;
        /// <summary>
        /// Raises PropertyChanged on every set. LoadAlbumPhotos turns it off for device albums and
        /// on for the others.
        /// </summary>
        public bool IsDelEnabled
        {
            get { return _isDelEnabled; }
            set
            {
                _isDelEnabled = value;
                base.OnPropertyChanged("IsDelEnabled");
            }
        }

        /// <summary>
        /// Placeholder image for thumbnails. LoadAlbumPhotos switches it to a movie image for the
        /// PhotoVideo category, and LoadPhotosData resets it to the photo placeholder before
        /// assigning it to each item.
        /// </summary>
        private BitmapImage _defaultImage = new BitmapImage(new Uri("/Resources/Image/PhotoView/defaultPhoto.png", UriKind.Relative));

        public BitmapImage DefaultImage { get { return _defaultImage; } set { _defaultImage = value; } }


        private Visibility _addBtnVisible = Visibility.Visible;
        /// <summary>
        /// Collapsed by SetButtonVisibility for any album type other than UserAlbum.
        /// LoadAlbumPhotos switches it per album unless the type is SharedStreams.
        /// </summary>
        public Visibility AddBtnVisible
        {
            get { return _addBtnVisible; }
            set
            {
                _addBtnVisible = value;
                base.OnPropertyChanged("AddBtnVisible");
            }
        }

        private Visibility _delBtnVisible = Visibility.Visible;
        /// <summary>
        /// Follows the same rules as AddBtnVisible: collapsed for non-user album types, then set
        /// per album by LoadAlbumPhotos outside SharedStreams.
        /// </summary>
        public Visibility DelBtnVisible
        {
            get { return _delBtnVisible; }
            set
            {
                _delBtnVisible = value;
                base.OnPropertyChanged("DelBtnVisible");
            }
        }
        private Visibility _toDeviceVisible = Visibility.Visible;
        /// <summary>
        /// The constructor collapses it for the free program. LoadAlbumPhotos sets it to Visible
        /// for every album when the type is not SharedStreams.
        /// </summary>
        public Visibility ToDeviceVisible
        {
            get { return _toDeviceVisible; }
            set
            {
                _toDeviceVisible = value;
                base.OnPropertyChanged("ToDeviceVisible");
            }
        }

        private Visibility _addAlbumVisibility = Visibility.Visible;

        /// <summary>
        /// Only SetButtonVisibility changes it here. It collapses for every album type except
        /// UserAlbum.
        /// </summary>
        public Visibility AddAlbumVisibility
        {
            get {return _addAlbumVisibility;}
            set
            {
                _addAlbumVisibility = value;
                base.OnPropertyChanged("AddAlbumVisibility");

            }
        }

        /// <summary>
        /// Static, so one lock is shared by every instance of this view model. It serializes the
        /// burst-album photo query and each per-album query made while gathering shared-stream
        /// photos.
        /// </summary>
        public static object QueryLock = new object();
        
        #endregion

        #region properties

        private bool _isAllowDrop = true;
        /// <summary>
        /// Turned off while an import or export runs. Afterwards it is restored to false for the
        /// PhotoShare category (and, in the export paths, PhotoBursts) and to true otherwise. The
        /// constructor sets the backing field directly, so no change notification fires there.
        /// </summary>
        public bool IsAllowDrop
        {
            get
            {
                return _isAllowDrop;
            }
            set
            {
                _isAllowDrop = value;
                base.OnPropertyChanged("IsAllowDrop");
            }
        }

        private string _shareInfo = "";

        public string ShareInfo
        {
            get { return _shareInfo; }
            set
            {
                _shareInfo = value;
                base.OnPropertyChanged("ShareInfo");
            }
        }

        private ObservableCollection<PhotoAlbumModel> _photoAlbums = new ObservableCollection<PhotoAlbumModel>();
        /// <summary>
        /// Album list bound to the view. LoadAlbums clears and adds to it on the dispatcher, and
        /// the delete completion handler removes from it.
        /// </summary>
        public ObservableCollection<PhotoAlbumModel> PhotoAlbums
        {
            get
            {
                return _photoAlbums;
            }
            set
            {
                _photoAlbums = value;
                base.OnPropertyChanged("PhotoAlbums");
            }
        }

        private ObservableCollection<PhotoItemViewModel> _albumPhotos = new ObservableCollection<PhotoItemViewModel>();
        /// <summary>
        /// Photos of the current album. LoadPhotosData adds to it on the dispatcher. Selection
        /// within it drives the delete, export and to-device commands.
        /// </summary>
        public ObservableCollection<PhotoItemViewModel> AlbumPhotos
        {
            get
            {
                return _albumPhotos;
            }
            set
            {
                _albumPhotos = value;
                base.OnPropertyChanged("AlbumPhotos");
            }
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// menuItemModel must be assigned before its category is read. The button visibility is set
        /// before the albums load, so LoadAlbums already runs with the final button state.
        /// PhotoShare and PhotoBursts menus start with dropping disabled.
        /// </summary>
        public PhotoAlbumViewModel(IPod ipod, PhotoManager photoManager, MenuItemModel menuItem, AlbumTypeEnum albumType)
        {
            IsSearchVisiable = Visibility.Collapsed;
            _ipod = ipod;
            _photoManager = photoManager;
            this.menuItemModel = menuItem;
            if (menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory==MenuItemCategory.PhotoBursts)
            {
                _isAllowDrop = false;
            }

            ItemName = menuItem.MenuItemName;
            _albumTypeEnum = albumType;
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                ToDeviceVisible = Visibility.Collapsed;
            }
            // Runs before the album load. For any type other than UserAlbum it collapses add,
            // delete and add-album, whatever the free-program check did.
            SetButtonVisibility(_albumTypeEnum);
            // Burst albums come from a dedicated manager query. Every other type is filtered out
            // of the manager's cached album list.
            if (_albumTypeEnum == AlbumTypeEnum.PhotoBursts)
            {
                InitPhotoBurstsAlbums();
            }
            else
            {
                InitPhotoAlbums();
            }
        }

        /// <summary>
        /// Reads burst albums straight from the manager without loading device data first. The menu
        /// count is set from the list before LoadAlbums builds the models, and the menu button is
        /// enabled afterwards.
        /// </summary>
        private void InitPhotoBurstsAlbums()
        {
            _albumList = _photoManager.GetPhotoBurstsAlbums();
            if (_albumList != null)
            {
                menuItemModel.CountNumber = _albumList.Count;
            }
            LoadAlbums();
            menuItemModel.IsBtnEnabled = true;
        }

        /// <summary>
        /// Returns an empty filter when there is no device. Otherwise the filter depends on the
        /// menu category and on whether the device supports video.
        /// </summary>
        public string GetPhotoFilter()
        {
            if (_ipod == null)
            {
                return string.Empty;
            }
            bool isVideoAccess = _ipod.DeviceInfo.IsSupportVideo;
            return ToolsHelperView.GetMediaFilter(menuItemModel.ItemCategory, isVideoAccess);
        }

        /// <summary>
        /// Only UserAlbum keeps the add, delete and add-album controls. All other types collapse
        /// the three together.
        /// </summary>
        private void SetButtonVisibility(AlbumTypeEnum albumType)
        {
            if (albumType != AlbumTypeEnum.UserAlbum)
            {
                DelBtnVisible = Visibility.Collapsed;
                AddBtnVisible = Visibility.Collapsed;
                AddAlbumVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Init PhotoAlbum object
        /// </summary>
        private void InitPhotoAlbums()
        {
            // Device photo data is loaded only when the manager's cached album list is empty, so
            // later views reuse what an earlier view loaded.
            if (_photoManager.PhotoAlbumList.Count() == 0)
            {
                _photoManager.LoadDevicePhotoData(_ipod);
            }
            // FindAll keeps the albums whose AlbumType equals this view's type. For example, a
            // SharedStreams view keeps only the shared-stream albums.
            _albumList = _photoManager.PhotoAlbumList.FindAll(p => p.AlbumType == _albumTypeEnum);
            if (_albumList != null)
            {
                menuItemModel.CountNumber = _albumList.Count;
            }
            LoadAlbums();
            menuItemModel.IsBtnEnabled = true;
        }

        #endregion

        #region Public Methods

        public PhotoManager GetPhotoManagerObject()
        {
            return _photoManager;
        }

        /// <summary>
        /// Can-execute test for DeleteAlbumCommand. It is true when at least one listed album has
        /// AlbumKind 1550, regardless of which album is selected.
        /// </summary>
        public bool CanExecuteDeleteAlbum(object obj)
        {
            PhotoAlbumModel userAlbum = PhotoAlbums.ToList().Find(p => p.AlbumKind == 1550);
            if (userAlbum != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True as soon as one album in PhotoAlbums is selected. It gates ExportAlbumCommand.
        /// </summary>
        public bool CanExportAlbum()
        {
            foreach (PhotoAlbumModel album in PhotoAlbums)
            {
                if (album.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Load datas
        /// </summary>
        public override void LoadViewModelData()
        {

        }

        /// <summary>
        /// Load the photo album of the device
        /// </summary>
        public void LoadAlbums()
        {
            // A null album list only writes a log line and leaves PhotoAlbums as it was.
            if (_albumList != null)
            {
                // Clearing and adding go through the dispatcher because the refresh path calls
                // this method from the "refresh_photo" worker thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    PhotoAlbums.Clear();
                }));

                // The empty-state marker is shown for an empty source list. It is set again after
                // the loop from the final PhotoAlbums count.
                if (_albumList.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }

                foreach (var item in _albumList)
                {
                    PhotoAlbumModel PhotoItem = new PhotoAlbumModel();
                    PhotoItem.AlbumKey = item.Key;
                    if (!string.IsNullOrEmpty(item.PhotoBurstsID))
                    {
                        PhotoItem.photoBurstsAlbumID = item.PhotoBurstsID;
                    }
                    // An empty title shows as the localized untitled text. That text then becomes
                    // the album's title for name matching and export folder names.
                    if (string.IsNullOrEmpty(item.Title))
                    {
                        PhotoItem.AlbumTitle = LanguageResManager.GetResourceValue("contact_id_48");//Untitled
                    }
                    else
                    {
                        PhotoItem.AlbumTitle = item.Title;
                    }
                    PhotoItem.PhotoCount = item.PhotoCount;
                    PhotoItem.IsDeviceAlbum = item.IsDeviceAlbum;
                    PhotoItem.AlbumKind = item.AlbumKind;

                    // The share owner is copied only for SharedStreams views and only when it is
                    // non-empty.
                    if (_albumTypeEnum == AlbumTypeEnum.SharedStreams&&!string.IsNullOrEmpty(item.iCloudShareOwner))
                    {
                        PhotoItem.iCloudShareOwner = item.iCloudShareOwner;
                    }
                    // Device albums use burst icons in burst views and equipment icons elsewhere.
                    // Any album not on the device gets the sync icons, as does an album added by
                    // AddPhotoAlbumCommand.
                    if (item.IsDeviceAlbum)
                    {
                        if (_albumTypeEnum == AlbumTypeEnum.PhotoBursts)
                        {
                            PhotoItem.DeviceIcon = "/Resources/Image/PhotoView/burst_icon1.png";
                            PhotoItem.DeviceHoverIcon = "/Resources/Image/PhotoView/burst_icon2.png";
                        }
                        else
                        {
                            PhotoItem.DeviceIcon = "/Resources/Image/PhotoView/album_equipment1.png";
                            PhotoItem.DeviceHoverIcon = "/Resources/Image/PhotoView/album_equipment2.png";
                        }
                    }
                    else
                    {
                        PhotoItem.DeviceIcon = "/Resources/Image/PhotoView/album_sync1.png";
                        PhotoItem.DeviceHoverIcon = "/Resources/Image/PhotoView/album_sync2.png";
                    }
                    // Each item is added in its own dispatcher call, so the bound list grows one
                    // album at a time.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PhotoAlbums.Add(PhotoItem);
                    }));
                }
                // Restores the selection. If _selectKey is 5 and an album with key 5 exists, that
                // album is selected. If _selectKey is -1000, the album titled _selectAlbumName is
                // selected. If nothing matches, the first album is selected.
                if (PhotoAlbums.Count > 0)
                {
                    IEnumerable<PhotoAlbumModel> tempItem = null;
                    // -1000 is the key AddPhotoAlbumCommand gives a locally created album. Such an
                    // album can only be found again by its title.
                    if (_selectKey != -1000)
                    {
                        tempItem = PhotoAlbums.Where(p => p.AlbumKey == _selectKey);
                    }
                    else
                    {
                        tempItem = PhotoAlbums.Where(p => p.AlbumTitle == _selectAlbumName);
                    }
                    // The Where query is lazy, so Count and First run the predicate over
                    // PhotoAlbums as it is now.
                    if (tempItem != null && tempItem.Count() > 0)
                    {
                        tempItem.First().IsSelected = true;
                    }
                    else if (PhotoAlbums.Count() > 0)
                    {
                        PhotoAlbums[0].IsSelected = true;
                    }
                }
                else
                {
                    IsHasData = Visibility.Visible;
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get Photo Albums Is Null.");
            }
        }

        /// <summary>
        /// Clears the photo list, then queries on a new thread. The album is looked up in
        /// _albumList by PhotoBurstsID, and the lookup and query run under QueryLock. No thread is
        /// started for a null item.
        /// </summary>
        public void LoadPotoBurstsAlbumPhotos(PhotoAlbumModel photoBurstsItem)
        {
            if (photoBurstsItem == null)
            {
                return;
            }
            List<NewPhoto> photoList = new List<NewPhoto>();
            NewPhotoAlbum photoAlbum=new NewPhotoAlbum();
            // The clear runs on the calling thread before the worker starts. Earlier photos are
            // gone before any new ones arrive.
            AlbumPhotos.Clear();
            Thread thrOpenDialog = new Thread(delegate()
                {
                    lock (QueryLock)
                    {
                        // If no burst album has a matching ID, the worker does nothing more, so
                        // the empty-state marker keeps its previous value.
                        photoAlbum = _albumList.Find(p => p.PhotoBurstsID == photoBurstsItem.photoBurstsAlbumID);
                        if (photoAlbum != null)
                        {
                            photoList = _photoManager.GetPhotoInfoByPhotoBurstsAlbum(photoAlbum);
                            if (photoList != null && photoList.Count > 0)
                            {
                                IsHasData = Visibility.Collapsed;
                                LoadPhotosData(photoList);
                            }
                            else
                            {
                                IsHasData = Visibility.Visible;
                            }
                        }
                    }
                });
            thrOpenDialog.Start();
        }
        /// <summary>
        /// Load the photo of the select album
        /// </summary>
        public void LoadAlbumPhotos(PhotoAlbumModel albumItem)
        {
            if (albumItem == null)
            {
                return;
            }
            // Button state is left unchanged for SharedStreams. Elsewhere, device albums hide add
            // and delete and disable delete, while other albums show and enable them. To-device is
            // shown in both cases.
            if (_albumTypeEnum != AlbumTypeEnum.SharedStreams)
            {
                if (albumItem.IsDeviceAlbum)
                {
                    AddBtnVisible = Visibility.Collapsed;
                    DelBtnVisible = Visibility.Collapsed;
                    IsDelEnabled = false;
                    ToDeviceVisible = Visibility.Visible;
                }
                else
                {
                    IsDelEnabled = true;
                    AddBtnVisible = Visibility.Visible;
                    DelBtnVisible = Visibility.Visible;
                    ToDeviceVisible = Visibility.Visible;
                }
            }

            // Key and title are recorded before the worker starts. This lets a later call
            // overwrite the key, which the worker checks before publishing.
            _selectKey = albumItem.AlbumKey;
            _selectAlbumName = albumItem.AlbumTitle;

            // Looks up the album in the manager's full list by key. When no album has that key, no
            // photos are loaded and AlbumPhotos keeps its contents.
            var photoItem = _photoManager.PhotoAlbumList.Find(p => p.Key == albumItem.AlbumKey);
            if (photoItem != null)
            {              
                // Only the PhotoVideo category uses the movie placeholder. Every other category
                // uses the photo placeholder.
                if (menuItemModel.ItemCategory == MenuItemCategory.PhotoVideo)
                {
                    DefaultImage = new BitmapImage(new Uri("/Resources/Image/Media/movies_show.png", UriKind.Relative));
                }
                else
                {
                    DefaultImage = new BitmapImage(new Uri("/Resources/Image/PhotoView/defaultPhoto.png", UriKind.Relative));
                }

                AlbumPhotos.Clear();
                List<NewPhoto> photoList = new List<NewPhoto>();
                // The query runs off the UI thread. LoadPhotosData then moves its updates back
                // onto the dispatcher.
                Thread thrOpenDialog = new Thread(() =>
                    {
                        photoList = GetPhotos(albumItem, photoItem);
                        // If another album was loaded while this query ran, _selectKey no longer
                        // equals this album's key, and the stale result is dropped. For example,
                        // clicking key 3 and then key 7 discards key 3's photos.
                        if (_selectKey != albumItem.AlbumKey)
                        {
                            return;
                        }
                        if (photoList != null && photoList.Count() > 0)
                        {
                            IsHasData = Visibility.Collapsed;
                            LoadPhotosData(photoList);
                        }
                        else
                        {
                            IsHasData = Visibility.Visible;
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Album Photos Is Null.");
                        }
                    });
                thrOpenDialog.Start();
            }
        }

        /// <summary>
        /// Returns the photos of one album. For a SharedStreams view, key -10 instead collects the
        /// photos of every other album in _albumList, and each of those queries takes QueryLock.
        /// </summary>
        private List<NewPhoto> GetPhotos(PhotoAlbumModel albumItem, NewPhotoAlbum photoItem)
        {
            List<NewPhoto> photoList = new List<NewPhoto>();
            // In the aggregate case the photoItem argument is not used, and the key -10 album
            // itself is skipped in the loop.
            if (_albumTypeEnum == AlbumTypeEnum.SharedStreams && albumItem.AlbumKey == -10)
            {
                if (_albumList != null && _albumList.Count > 0)
                {
                    foreach (var album in _albumList)
                    {
                        if (album.Key != -10)
                        {
                            // The lock is taken per album, so a burst query on another thread can
                            // run between two albums.
                            lock (QueryLock)
                            {
                                List<NewPhoto> list = _photoManager.GetPhotoInfoByAlbum(album);
                                if (list != null && list.Count > 0)
                                {
                                    photoList.AddRange(list);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                photoList = _photoManager.GetPhotoInfoByAlbum(photoItem);
            }
            return photoList;
        }

        /// <summary>
        /// Loads the selected photo data
        /// </summary>
        /// <param name="photos"></param>
        public void LoadPhotosData(List<NewPhoto> photos)
        {
            // A null or empty list changes nothing here, not even the statistics.
            if (photos != null && photos.Count > 0)
            {
                // All item construction and adding happens in one dispatcher call. Each item
                // starts with the placeholder thumbnail and takes its size from the device file
                // system.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DefaultImage = new BitmapImage(new Uri("/Resources/Image/PhotoView/defaultPhoto.png", UriKind.Relative));
                    foreach (var item in photos)
                    {
                        PhotoItemViewModel PhotoItem = new PhotoItemViewModel();
                        PhotoItem.PhotoID = item.Key;
                        PhotoItem.FileName = item.FileName;
                        PhotoItem.OriginalName = item.OriginalName;
                        PhotoItem.FilePath = item.FilePath;
                        PhotoItem.OriginalWidth = item.OriginalWidth;
                        PhotoItem.PhotoThumbnail = DefaultImage;
                        PhotoItem.OriginalHeigth = item.OriginalHeigth;
                        PhotoItem.CreateDate = item.CreateTime;
                        PhotoItem.FileSize = GetFileSize(item.FilePath);
                        PhotoItem.PhotoThumbnailDirectory = item.ThumbnailImageDirectory;
                        // Paths ending in "mov" (checked case-insensitively) are built but never
                        // added. For example, "IMG_1.MOV" is left out while "IMG_1.JPG" is shown.
                        if (!PhotoItem.FilePath.ToLower().EndsWith("mov"))
                        {
                            AlbumPhotos.Add(PhotoItem);
                        }
                    }
                }));

                // The first shown photo is selected, which enables the photo-level delete and
                // export commands.
                if (AlbumPhotos.Count > 0)
                {
                    AlbumPhotos.First().IsSelected = true;
                }
                
                // Statistics are computed after the list is complete, so the count and total size
                // cover only the photos actually added.
                StatisticalPhotos();//Statistical photo data
                // The view's image loading is triggered last, after items and statistics are in
                // place.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (albumControl != null)
                    {
                        albumControl.LoadListViewImage();
                    }
                }));
            }
        }

    
        #endregion

        #region Command

        private ICommand _backToDeviceManageViewCommand;
        /// <summary>
        /// The getter builds a new RelayCommand on every read. The setter's field is not consulted
        /// by it.
        /// </summary>
        public ICommand BackToDeviceManageViewCommand
        {
            get { return new RelayCommand(param => BackToDeviceManageViewMethod()); }
            set { _backToDeviceManageViewCommand = value; }
        }

        private void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }

        /// <summary>
        /// Triggered upon clicking the menu to minimize the menu on the left
        /// </summary>
        private ICommand _leafContentMenuItemsVisiableCommand;
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            // The command parameter is cast to string. A non-string parameter throws at the cast.
            get { return new RelayCommand(param => LeafContentMenuItemSwitchMethod((string)param)); }
            set { _leafContentMenuItemsVisiableCommand = value; }
        }

        /// <summary>
        /// Compares against "true" exactly. "True", null or any other value sends false.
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

        private ICommand _refreshCommand;
        /// <summary>
        /// Each read returns a fresh RelayCommand that runs RefreshCommandMethod.
        /// </summary>
        public ICommand RefreshCommand
        {
            get { return new RelayCommand(param => RefreshCommandMethod()); }
            set { _refreshCommand = value; }
        }

        /// <summary>
        /// Opens a modal refresh dialog tagged with the device serial number and owned by the main
        /// window when one exists. The reload itself runs in OnLoadDataEvent, attached to the
        /// dialog's LoadDataEvent.
        /// </summary>
        private void RefreshCommandMethod()
        {
            _loadWin = new LoadingWindow(TipsType.Refresh);
            _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            var mvManager = MainViewManager.getInstence();
            if (mvManager.MainWindowObject != null)
            {
                _loadWin.Owner = mvManager.MainWindowObject;
            }
            _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += OnLoadDataEvent;
            // ShowDialog blocks the caller until the reload thread closes the window.
            _loadWin.ShowDialog();
        }

        /// <summary>
        /// Reloads on a named background thread. It disposes the manager's data, reads the device
        /// again, rebuilds _albumList the same way the constructor did, and refreshes the menu
        /// count and album list. Closing on the dispatcher also detaches this handler so a reused
        /// dialog will not run it twice.
        /// </summary>
        private void OnLoadDataEvent()
        {
            new Thread(new ThreadStart(() =>
            {
                // Disposing before loading means the cached album list is rebuilt from the device,
                // not reused as InitPhotoAlbums would.
                _photoManager.OnDisposable();
                _photoManager.LoadDevicePhotoData(_ipod);
                if (_albumTypeEnum == AlbumTypeEnum.PhotoBursts)
                {
                    _albumList = _photoManager.GetPhotoBurstsAlbums();
                }
                else
                {
                    _albumList = _photoManager.PhotoAlbumList.FindAll(p => p.AlbumType == _albumTypeEnum);
                }
                if (_albumList != null)
                {
                    menuItemModel.CountNumber = _albumList.Count;
                }
                LoadAlbums();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        _loadWin.LoadDataEvent -= OnLoadDataEvent;
                        _loadWin.Close();
                        _loadWin = null;
                    }
                }));
            })) { Name = "refresh_photo" }.Start();
        }

        /// <summary>
        /// Triggered by Add button on the page to the photo album
        /// </summary>
        private ICommand _addAlbumCommand;
        /// <summary>
        /// Each read returns a fresh RelayCommand that opens the new-album dialog.
        /// </summary>
        public ICommand AddAlbumCommand
        {
            get { return new RelayCommand(param => AddPhotoAlbumCommand()); }
            set { _addAlbumCommand = value; }
        }

        /// <summary>
        /// Asks for a name in a modal dialog. Names are compared exactly against existing titles; a
        /// duplicate shows a message and adds nothing. A new name adds a local, selected album
        /// model that is not written to the device here.
        /// </summary>
        public void AddPhotoAlbumCommand()
        {
            AddTextWindow window = new AddTextWindow(MenuItemCategory.MyAlbums);
            window.Owner = MainViewManager.getInstence().MainWindowObject;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
          
            if (!window.IsCancel)
            {
                string albumName = window.InputValue;
                // The comparison is exact and case-sensitive, so "Trip" and "trip" count as
                // different albums.
                var tempAlbum = PhotoAlbums.ToList().Find(a => a.AlbumTitle == albumName);
                if (tempAlbum != null)
                {
                    string msg = string.Format(LanguageResManager.GetResourceValue("PhotoView_id_4"), albumName);//the name of album already exists.
                    ToolsHelperView.OpenMessageWindow(msg);
                }
                else
                {
                    // The name is stored so LoadAlbums can reselect this album by title once
                    // _selectKey holds -1000.
                    _selectAlbumName = albumName;
                    PhotoAlbumModel PhotoItem = new PhotoAlbumModel();
                    PhotoItem.AlbumTitle = albumName;
                    PhotoItem.DeviceIcon = "/Resources/Image/PhotoView/album_sync1.png";
                    PhotoItem.DeviceHoverIcon = "/Resources/Image/PhotoView/album_sync2.png";
                    // -1000 marks a local album with no device key. LoadAlbums switches to title
                    // matching on that value.
                    PhotoItem.AlbumKey = -1000;
                    PhotoItem.IsSelected = true;

                    PhotoAlbums.Add(PhotoItem);					
                }
                // The photo list is cleared after any non-cancelled dialog, even when the name was
                // rejected as a duplicate.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (AlbumPhotos != null && AlbumPhotos.Count > 0)
                    {
                        AlbumPhotos.Clear();
                    }
                }));
            }
        }

        /// <summary>
        /// Triggered by Add Photoes button on the page to the photo
        /// </summary>
        private ICommand _addPhotoCommand;
        /// <summary>
        /// Each read returns a fresh RelayCommand that runs the photo import.
        /// </summary>
        public ICommand AddPhotoCommand
        {
            get { return new RelayCommand(param => AddPhotoCommandMethod()); }
            set { _addPhotoCommand = value; }
        }

        /// <summary>
        /// Collects files from a drop or a file dialog, blocks dropping, verifies the program, then
        /// runs a modal import into the selected album and reloads. With no files, it restores the
        /// drop flags and stops.
        /// </summary>
        public void AddPhotoCommandMethod()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Add Album Photoes Start;");
            // The filter is built for MyAlbums without video, independent of the device. An empty
            // filter stops the import before any files are chosen.
            string filter = ToolsHelperView.GetMediaFilter(MenuItemCategory.MyAlbums, false);
            if (string.IsNullOrEmpty(filter))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get Media Filter Error.");
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("Get PhotoFiles for Adding Album Photoes!");
            string[] filePaths = null;
            // A drop import with null DropfilePathes leaves filePaths null, which the following
            // check treats as "no files chosen".
            if (IsDropImport)
            {
                if (DropfilePathes != null)
                {
                    filePaths = DropfilePathes;
                }
            }
            else
            {
                filePaths = ToolsHelperView.FileChooseDialog(filter, true);
            }
          
            if (filePaths == null || filePaths.Count() == 0)
            {
                IsAllowDrop = true;
                IsDropImport = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            
            // Dropping is blocked from here until the import ends.
            IsAllowDrop = false;
            ProgramValidTools programTool = ProgramValidTools.getInstance();
            // The import continues only when this verification returns true. Otherwise the window
            // and refresh are skipped.
            bool programVerify = programTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
            if (programVerify)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Import Selected Photoes!");
                // The target album's key and title go onto the shared PhotoOperateInfo instance
                // before the import window opens.
                PhotoOperateInfo operateInfo = PhotoOperateInfo.getInstence();
                operateInfo.AlbumKey = _selectKey;
                operateInfo.AlbumName = _selectAlbumName;

                // The import view model gets the chosen paths, the MyAlbums category and this
                // view's device. The window is tagged with the serial number of the main window's
                // current device, when there is one.
                var importVM = new ImportViewModel(filePaths, MenuItemCategory.MyAlbums, _ipod);
                TransferUI.View.Windows.TransferWindow window = new View.Windows.TransferWindow();
                MainWindowViewModel mvm = MainViewManager.getInstence().MainWindowVM;
                if (mvm != null && mvm.CurrDeviceVM != null && mvm.CurrDeviceVM.iPod != null)
                {
                    window.Tag =mvm.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                window.DataContext = importVM;
                if (MainViewManager.getInstence().MainWindowObject != null)
                {
                    window.Owner = MainViewManager.getInstence().MainWindowObject;
                }
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();

                // Runs after the modal import window closes: first the result window, then a full
                // refresh so the imported photos show up.
                TransferHelper.OpenResultWindow(false);
                RefreshCommandMethod();

                if (IsDropImport)
                {
                    IsDropImport = false;
                    DropfilePathes = null;
                }
                // Unlike the export paths, only PhotoShare keeps dropping disabled here. A
                // PhotoBursts view gets true.
                IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare ? false : true;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Add Album Photoes Ended;");
            }
            filePaths = null;
        }

        /// <summary>
        /// Triggered Delete Album button on the photo page
        /// </summary>
        private ICommand _deleteAlbumCommand;
        /// <summary>
        /// Enabled by CanExecuteDeleteAlbum, which looks for an album with AlbumKind 1550 rather
        /// than at the selection.
        /// </summary>
        public ICommand DeleteAlbumCommand
        {
            get { return new RelayCommand(param => DeletePhotoAlbumCommand(), param => CanExecuteDeleteAlbum(param)); }
            set { _deleteAlbumCommand = value; }
        }

        /// <summary>
        /// Needs a selected album. The confirm and delete flow is reached only when AlbumPhotos
        /// holds at least one photo. With no selection, a "nothing selected" message is shown.
        /// </summary>
        private void DeletePhotoAlbumCommand()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Delete PhotoAlbum Start!");
            PhotoAlbumModel selectItem = PhotoAlbums.ToList().Find(p => p.IsSelected == true);
            if (selectItem != null)
            {
                if (AlbumPhotos != null && AlbumPhotos.Count > 0)
                {
                    string message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                    // Only a Yes opens the loading dialog. The deletion then runs in
                    // OnDeleteAlbumEvent through the dialog's LoadDataEvent.
                    if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO))
                    {
                        _loadWin = new LoadingWindow(TipsType.Delete);
                        _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                        var mvManager = MainViewManager.getInstence();
                        if (mvManager.MainWindowObject != null)
                        {
                            _loadWin.Owner = mvManager.MainWindowObject;
                        }
                        _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        _loadWin.LoadDataEvent += OnDeleteAlbumEvent;
                        _loadWin.ShowDialog();
                    }
                }
            }
            else
            {
                string msg = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(msg);
                
            }
        }

        /// <summary>
        /// Triggered Delete button on the photo page
        /// </summary>
        private ICommand _delPhotoCommand;
        /// <summary>
        /// Enabled while at least one photo in AlbumPhotos is selected.
        /// </summary>
        public ICommand DelPhotoCommand
        {
            get { return new RelayCommand(param => DelPhotoCommandMethod(), param => CanExecuteCommand(param)); }
            set { _delPhotoCommand = value; }
        }

        /// <summary>
        /// Counts the selected photos to choose the confirmation text. It then hands the work to
        /// OnDeleteDataEvent through a modal loading dialog.
        /// </summary>
        private void DelPhotoCommandMethod()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Delete Album Photoes Data Start!");
            string message = "";
            IEnumerable<PhotoItemViewModel> temItem = AlbumPhotos.Where(p => p.IsSelected == true);
          
            if (temItem != null && temItem.Count() > 0)
            {
                // One selected photo uses the singular confirmation text. Two or more use the
                // general one.
                if (temItem.Count() == 1)
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");
                }
                else
                {
                    message = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                }

                if (ToolsHelperView.OpenConfirmWindow(message, ButtonType.YesNO))
                {
                    _loadWin = new LoadingWindow(TipsType.Delete);
                    _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                    var mvManager = MainViewManager.getInstence();
                    if (mvManager.MainWindowObject != null)
                    {
                        _loadWin.Owner = mvManager.MainWindowObject;
                    }
                    _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    _loadWin.LoadDataEvent += OnDeleteDataEvent;
                    _loadWin.ShowDialog();
                }
            }
            else
            {
                message = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(message);
                
            }
        }

        /// <summary>
        /// Triggered Delete Photo event after the event
        /// </summary>
        private void OnDeleteDataEvent()
        {
            // Nothing is deleted when _selectKey is still 0 or when no photo is selected. The
            // dialog is just closed and detached on the dispatcher.
            bool isSameValue = false;
            if (_selectKey == 0)
            {
                isSameValue = true;
            }
            IEnumerable<PhotoItemViewModel> temItem = null;
            if (!isSameValue)
            {
                temItem = AlbumPhotos.Where(p => p.IsSelected == true);
                int index = temItem.Count();
                if (index == 0)
                {
                    isSameValue = true;
                }
            }
            if (isSameValue)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        _loadWin.LoadDataEvent -= OnDeleteDataEvent;
                        _loadWin.Close();
                        _loadWin = null;
                    }
                }));
                return;
            }

            // A fresh list is built each time. procedure_ProcedureCompeleteEvent uses it to tell a
            // photo delete from an album delete.
            deletePhotoList = new List<int>();
            foreach (var item in temItem)
            {
                deletePhotoList.Add(item.PhotoID);
            }
            // The procedure is given the album key, so the photos are removed from that album. Its
            // events report progress and completion.
            _procedure = new DeletePhotos(_ipod, _photoManager, _selectKey, deletePhotoList);
            // All three handlers are attached before StartProcedure, so early messages reach the
            // dialog. They are detached in the completion handler.
            _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
            _procedure.StartProcedure();
        }

        /// <summary>
        /// Deletes the selected album by passing every photo in AlbumPhotos to DeletePhotos under
        /// that album's key. With no selected album, nothing starts.
        /// </summary>
        private void OnDeleteAlbumEvent()
        {
            PhotoAlbumModel selectItem = PhotoAlbums.ToList().Find(p => p.IsSelected == true);
            if (selectItem != null)
            {
                List<int> tempList = new List<int>();
                foreach (var item in AlbumPhotos)
                {
                    tempList.Add(item.PhotoID);
                }
                // The key is recorded for the completion handler. It removes the album model only
                // when this key is above 0, so the local -1000 album never takes that branch.
                _delAlbumKey = selectItem.AlbumKey;
                _procedure = new DeletePhotos(_ipod, _photoManager, _delAlbumKey, tempList);
                _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                _procedure.StartProcedure();
            }
        }

        /// <summary>
        /// Shows the resolved error text on the loading dialog instead of raising a separate
        /// window. If the dialog is already gone, the message is dropped.
        /// </summary>
        private void procedure_ProcedureErrorEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        string msg = TransferHelper.GetResourceMessage(messID, parms);
                        _loadWin.SetLoadingTips(msg);
                    }
                }));
        }

        /// <summary>
        /// Resolves the message ID and arguments to text and shows it as the dialog's tip. It does
        /// nothing once the dialog is closed.
        /// </summary>
        private void procedure_ProcedureMessageEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWin != null)
                    {
                        string msg = TransferHelper.GetResourceMessage(messID, parms);
                        _loadWin.SetLoadingTips(msg);
                    }
                }));
        }

        /// <summary>
        /// Runs on the dispatcher, because it changes the bound collections. It detaches the
        /// procedure handlers, applies the result to the manager and the lists, closes the dialog,
        /// and finally reloads all data from the device.
        /// </summary>
        private void procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _procedure.ProcedureErrorEvent -= new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                    _procedure.ProcedureMessageEvent -= new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                    _procedure.ProcedureCompeleteEvent -= new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                    // A non-empty deletePhotoList means a photo delete. Each ID still present in
                    // AlbumPhotos is removed from the manager and the list; IDs already gone are
                    // skipped.
                    if (deletePhotoList != null && deletePhotoList.Count > 0)
                    {
                        foreach (var item in deletePhotoList)
                        {
                            IEnumerable<PhotoItemViewModel> temp = AlbumPhotos.Where(p => p.PhotoID == item);
                            if (temp != null && temp.Count() > 0)
                            {
                                PhotoItemViewModel temp2 = temp.First();
                                _photoManager.DeletePhotos(temp2.PhotoID);
                                int index = AlbumPhotos.IndexOf(temp2);
                                if (index >= 0)
                                {
                                    AlbumPhotos.RemoveAt(index);
                                }
                            }
                        }
                        deletePhotoList.Clear();
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Delete Album Photoes Data Ended!");
                    }
                    else if (_delAlbumKey > 0)
                    {
                        // Album branch: removes the album from the manager and from PhotoAlbums,
                        // then selects the first remaining album, if any.
                        IEnumerable<PhotoAlbumModel> tempItem = PhotoAlbums.Where(p => p.AlbumKey == _delAlbumKey);
                        if (tempItem != null && tempItem.Count() > 0)
                        {
                            PhotoAlbumModel temAlbumItem = tempItem.First();
                            _photoManager.DeleteAlbums(temAlbumItem.AlbumKey);
                            int index = PhotoAlbums.IndexOf(temAlbumItem);
                            if (index >= 0)
                            {
                                PhotoAlbums.RemoveAt(index);
                                if (PhotoAlbums.Count > 0)
                                {
                                    PhotoAlbumModel albumItem = PhotoAlbums[0];
                                    albumItem.IsSelected = true;
                                }
                            }
                        }
                        // Reset so a later completion does not act on this album again.
                        _delAlbumKey = 0;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Delete PhotoAlbum Ended!");
                    }
                    // Closes whichever dialog started the delete and clears the reference before
                    // the refresh opens a new one.
                    if (_loadWin != null)
                    {
                        _loadWin.LoadDataEvent -= OnDeleteDataEvent;
                        _loadWin.Close();
                        _loadWin = null;
                    }
                    // The refresh opens its own modal dialog and reloads from the device. The
                    // lists therefore match the device again after the local removals above.
                    RefreshCommandMethod();
                }));
        }
        #endregion

        #region attributes

        /// <summary>
        /// Gets the total capacity of the selected files
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private long GetFileSize(string filePath)
        {
            // Returns 0 when there is no device, no path, or no such file on the device. Missing
            // files therefore add nothing to size totals and free-space checks.
            if (_ipod == null)
            {
                return 0;
            }
            if (string.IsNullOrEmpty(filePath))
            {
                return 0;
            }
            if (_ipod.FileSystem.FileExists(filePath))
            {
                return _ipod.FileSystem.GetFileLength(filePath);
            }
            return 0;
        }

        /// <summary>
        /// Statistical photo data
        /// </summary>
        private void StatisticalPhotos()
        {
            // Count and total size are read on the dispatcher, because AlbumPhotos is a bound
            // collection. Three photos of 100, 200 and 300 bytes report 3 items and 600 bytes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                int itemCount = 0;
                long TotalSize = 0;
                itemCount = AlbumPhotos.Count;
                TotalSize = AlbumPhotos.Sum(t => t.FileSize);
                StatisticalDatas(itemCount, TotalSize);
            }));
        }

        /// <summary>
        /// Fetches thumbnail bytes from the manager only once and caches them on the item. The
        /// bitmap is built on the dispatcher; a conversion failure is logged and the placeholder
        /// stays.
        /// </summary>
        internal void GetPhotoThumbnail(PhotoItemViewModel photoItemViewModel)
        {
            if (photoItemViewModel.ImgDataByte == null)
            {
                photoItemViewModel.ImgDataByte = _photoManager.GetPhotoThumbnailData(photoItemViewModel.FilePath, photoItemViewModel.PhotoThumbnailDirectory, false);
            }
            if (photoItemViewModel.ImgDataByte != null)
            {
                // If the manager returns null, the dispatcher is never called and the item keeps
                // its placeholder thumbnail.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        photoItemViewModel.PhotoThumbnail = ImageHelper.ConvertBytesToBitmapSource(photoItemViewModel.ImgDataByte);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("create thumbnail photo fail" + ex.ToString());
                    }
                }));
            }
        }

        #endregion

        #region Export function

        private ICommand _exportToPcCommand;
        /// <summary>
        /// Exports the selected photos. It is enabled only while at least one photo is selected.
        /// </summary>
        public ICommand ExportToPcCommand
        {
            get { return new RelayCommand(param => ExportSelectedItemsToPC(), param => CanExecuteCommand(param)); }
            set { _exportToPcCommand = value; }
        }

        private ICommand _exportAlbumCommand;
        /// <summary>
        /// Exports whole albums. It is enabled while at least one album is selected.
        /// </summary>
        public ICommand ExportAlbumCommand
        {
            get { return new RelayCommand(param => ExportAlbums(), param => CanExportAlbum()); }
            set { _exportAlbumCommand = value; }
        }

        private ICommand _toDeviceCommand;
        /// <summary>
        /// Sends the selected photos to another device. The can-execute test also needs a connected
        /// device and a view type other than PhotoBursts.
        /// </summary>
        public ICommand ToDeviceCommand
        {
            get { return new RelayCommand(param => ToDeviceMethod(), param => CanExportBetweenDevice()); }
            set { _toDeviceCommand = value; }
        }

        /// <summary>
        /// Needs a selected photo and a view that is not PhotoBursts. It is then true when the
        /// device manager reports at least one connected device, which can be the current one.
        /// </summary>
        private bool CanExportBetweenDevice()
        {
            bool isFlag = CanExecuteCommand(null); //check if there are any selected items to export
            if (isFlag)
            {
                if (_albumTypeEnum == AlbumTypeEnum.PhotoBursts)
                {
                    return false;
                }
                CIPodManager mgr = CIPodManager.getInstence();
                List<IPod> ipodList = mgr.GetAllCIPod();
                if (ipodList != null && ipodList.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The parameter is not used. It returns true at the first selected photo and false for an
        /// empty or null list.
        /// </summary>
        private bool CanExecuteCommand(object obj)
        {
            if (AlbumPhotos != null && AlbumPhotos.Count > 0)
            {
                foreach (PhotoItemViewModel viewItem in AlbumPhotos)
                {
                    if (viewItem.IsSelected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the selected photos in list order into a new list. The list is empty, never null,
        /// when nothing is selected.
        /// </summary>
        private List<PhotoItemViewModel> GetSelectedItems()
        {
            List<PhotoItemViewModel> itemList = new List<PhotoItemViewModel>();
            if (AlbumPhotos != null && AlbumPhotos.Count > 0)
            {
                foreach (PhotoItemViewModel viewItem in AlbumPhotos)
                {
                    if (viewItem.IsSelected)
                    {
                        itemList.Add(viewItem);
                    }
                }
            }
            return itemList;
        }

        /// <summary>
        /// With nothing selected, returns without effect. Otherwise it blocks dropping and verifies
        /// the program only when unregistered. It then prepares the shared transfer window, starts
        /// the copy thread, and shows the window.
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Expotrt Selected AlbumPhotoes To PC !");
            if (CanExecuteCommand(null))
            {
                bool isFlag = true;
                IsAllowDrop = false;

                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools programTool = ProgramValidTools.getInstance();
                    isFlag = programTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }

                if (isFlag)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    // DoTransfer starts its thread before ShowTransferWindow, so copying and the
                    // progress window run at the same time. A failed preparation only restores
                    // IsAllowDrop.
                    if (singleT.PrepareTransferWindow(IsDragExport))
                    {
                        //Start the thread for export
                        DoTransfer();
                        singleT.ShowTransferWindow();
                    }
                    else
                    {
                        IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts ? false : true;
                    }
                }
                else
                {
                    IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts ? false : true;
                }
            }
        }
        /// <summary>
        /// Logs around opening the to-device window for this view and device. No device means
        /// nothing happens.
        /// </summary>
        private void ToDeviceMethod()
        {
            if (_ipod == null)
            {
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + "Album Photoes to Device 1--------------");
            TransferHelper.OpenToDeviceWindow(this, _ipod);
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + "Album Photoes to Device 2--------------");
        }

        /// <summary>
        /// Reads the selection on the calling thread, then on a worker applies the free-item limit,
        /// creates a folder named after the selected album, checks free space, and copies each file
        /// off the device. It reports progress through SingleTransfer and records skipped and
        /// failed files.
        /// </summary>
        private void DoTransfer()
        {
            //Start exporting
            List<PhotoItemViewModel> selectedPhotoItems = GetSelectedItems();
            Thread thr = new Thread(() =>
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();

                if (selectedPhotoItems != null && selectedPhotoItems.Count > 0)
                {
                    string albumFolderName = "";
                    // The folder takes the title of the first selected album. With none selected,
                    // an empty name is passed to CreatFolder.
                    if (PhotoAlbums != null && PhotoAlbums.Count > 0)
                    {
                        foreach (var item in PhotoAlbums)
                        {
                            if (item.IsSelected)
                            {
                                albumFolderName = item.AlbumTitle;
                                break;
                            }
                        }
                    }

                    // Registered copies and the free program skip the limit. Any other
                    // unregistered copy is trimmed to programTool.FreeItems. With 30 selected and
                    // a limit of 20, only the first 20 are copied and IsExceedLimit is set.
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && !ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                    {
                        ProgramValidTools programTool = ProgramValidTools.getInstance();
                        if (selectedPhotoItems.Count > programTool.FreeItems)
                        {
                            singleT.IsExceedLimit = true;
                            selectedPhotoItems = selectedPhotoItems.GetRange(0, programTool.FreeItems);
                        }
                    }

                    // The item total is reported after trimming, so progress counts only the files
                    // that will actually be attempted.
                    singleT.PrepareData(selectedPhotoItems.Count());
                    singleT.PrepareDataComplted();

                    string exportPath = null;
                    // A drag export writes to the drop folder, and a drag with an empty folder
                    // path leaves exportPath null. Otherwise the path comes from SingleTransfer
                    // for this category.
                    if (IsDragExport)
                    {
                        if (!string.IsNullOrEmpty(DragExportFolderPath))
                        {
                            exportPath = DragExportFolderPath;
                        }
                    }
                    else
                    {
                        exportPath = singleT.GetExportPath(menuItemModel.ItemCategory);
                    }

                    exportPath = singleT.CreatFolder(exportPath, albumFolderName);
                    singleT.OnCurrentState(LanguageResManager.GetResourceValue("photoView_id_0"), MenuItemCategory.Photos);//Start exporting photos...
                    singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("photoView_id_0"));//Start exporting photos...
                    // Free space is read from the root drive of the export path.
                    DriveInfo di = new DriveInfo(Path.GetPathRoot(exportPath));

                    // Free space must strictly exceed the summed sizes. Photos missing on the
                    // device count as 0 bytes. If it does not, a message is shown and nothing is
                    // copied.
                    if (di.AvailableFreeSpace > selectedPhotoItems.Sum(p => p.FileSize))
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Export directory:" + exportPath);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + ", " + selectedPhotoItems.Count() + " Items-------------------------");

                        foreach (PhotoItemViewModel viewItem in selectedPhotoItems)
                        {
                            singleT.OnprogressMessage(viewItem.FileName);

                            // Once the transfer is marked broken, each remaining photo is recorded
                            // as skipped instead of copied and is not counted as completed.
                            if (singleT.IsBreak)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(viewItem.FileName);
                            }
                            else
                            {
                                string srcFileName = viewItem.FilePath;
                                // The name is corrected before the destination path is generated,
                                // so the saved file can differ from the device file name.
                                string genFileName = DirectoryNameValidater.CorrectFileName(viewItem.FileName);
                                string desFileName = singleT.GetGenarateFilePath(exportPath, genFileName);

                                if (_ipod.FileSystem.FileExists(srcFileName))
                                {
                                    currTransfer = LanguageResManager.GetResourceValue("Common_id_14") + viewItem.FileName;
                                    singleT.OnprogressMessage(currTransfer);
                                    // The progress handler is attached only for this one copy, so
                                    // percentages always refer to the current file named in
                                    // currTransfer.
                                    _ipod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                    _ipod.FileSystem.CopyFileFromDevice(srcFileName, desFileName);
                                    _ipod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                }
                                else
                                {
                                    // A file missing on the device is recorded as failed, keyed by
                                    // its device path. It still counts toward completed items.
                                    ResultDataManager.getInstence().AddFailedToCollection(viewItem.FilePath, "MSG_TranResult_Failed_Not_Existed");
                                }
                                singleT.OneItemCompleted(viewItem.FileName);
                                singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + viewItem.FileName);
                            }

                        }
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Step:Export selected albumphotoes to pc over");
                        // After a drag export to the desktop (path compared case-insensitively),
                        // the desktop is refreshed so the new files appear.
                        if (IsDragExport)
                        {
                            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                            if (DragExportFolderPath.ToLower() ==desktopPath.ToLower())
                            {
                                ToolsHelperView.RefreshDeskTop();
                            }
                        }
                    }
                    else
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                    }
                }

                // Runs even when nothing was selected or space was short, so the transfer window
                // always receives its completion.
                singleT.TransferCompleted(IsDragExport);
                ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Completed!-------------------------");

                // IsAllowDrop is restored on the dispatcher. The drag state is reset on the worker
                // afterwards, ready for the next export.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts ? false : true;
                }));
                IsDragExport = false;
                DragExportFolderPath = string.Empty;
            });
            thr.Start();
        }

        /// <summary>
        /// Turns byte progress into a whole percentage appended to the current file text. For
        /// example, 512 of 2048 bytes gives "(25%)". Math.Round applies banker's rounding to
        /// halves.
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long bytesTransferred, int byteCopy)
        {
            string percent = Math.Round((double)bytesTransferred / fileLength * 100, 0).ToString();
            SingleTransfer singleT = SingleTransfer.GetInstance();
            string currTransLog = currTransfer + " (" + percent + "%)";
            singleT.OnprogressMessage(currTransLog);
        }


        /// <summary>
        /// Adds up the photos of every selected album and stores those albums in _selectedAlbums as
        /// a side effect. ExportAlbums depends on that.
        /// </summary>
        public override int GetExportCount()
        {
            int count = 0;
            _selectedAlbums = GetSelectedAlbums();
            if (_selectedAlbums != null && _selectedAlbums.Count > 0 && _photoManager != null)
            {
                foreach (var item in _selectedAlbums)
                {
                    NewPhotoAlbum photoItem = _photoManager.PhotoAlbumList.Find(p => p.Key == item.AlbumKey);
                    // An album missing from the manager's list is looked up among the burst albums
                    // by PhotoBurstsID.
                    if (photoItem == null)
                        photoItem = _albumList.Find(p => p.PhotoBurstsID == item.photoBurstsAlbumID);
                    // Burst views count through the burst query. Other views count through
                    // GetPhotos, so a SharedStreams album with key -10 counts the photos of all
                    // other albums.
                    if (_albumTypeEnum == AlbumTypeEnum.PhotoBursts)
                    {
                        List<NewPhoto> photoList = _photoManager.GetPhotoInfoByPhotoBurstsAlbum(photoItem);
                        if (photoList != null && photoList.Count > 0)
                        {
                            count += photoList.Count;
                        }
                    }
                    else
                    {
                        List<NewPhoto> photoList = GetPhotos(item, photoItem);
                        if (photoList != null && photoList.Count > 0)
                        {
                            count += photoList.Count;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Blocks dropping, verifies the program only when unregistered, and prepares the transfer
        /// window. The counting and copying then run on a worker thread. A failed verification or
        /// preparation only restores IsAllowDrop.
        /// </summary>
        private void ExportAlbums()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Started!-------------------------");
            bool isFlag = true;
            IsAllowDrop = false;

            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                ProgramValidTools programTool = ProgramValidTools.getInstance();
                isFlag = programTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
            }

            if (isFlag)
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                singleT.TransferType = OperatingType.toPC;
           

                // The transfer window must be prepared on the calling thread before the worker
                // starts. When that fails, no thread runs.
                if (!singleT.PrepareTransferWindow(IsDragExport))
                {
                    IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts ? false : true;
                    return;
                }
                // The count is taken on the worker because it queries every selected album. A zero
                // count only completes the transfer and restores the drop state.
                Thread thr = new Thread(() =>
                {
                    int count = GetExportCount();
                    if (count > 0 && _selectedAlbums != null)
                    {
                        singleT.PrepareData(count);
                        // The window is shown on its own thread, so this worker keeps going into
                        // the copy loop.
                        Thread subThr = new Thread(() =>
                        {
                            singleT.ShowTransferWindow();
                        });
                        subThr.Start();
                        singleT.PrepareDataComplted();
                        // Copies each selected album into its own folder. _selectedAlbums was
                        // filled by GetExportCount just above.
                        ExportAlbumPhotos(singleT, _selectedAlbums);
                        singleT.TransferCompleted(IsDragExport);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Completed!-------------------------");
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts ? false : true;
                        }));

                        IsDragExport = false;
                        DragExportFolderPath = string.Empty;
                    }
                    else
                    {
                        // Completing with no items still closes out the prepared transfer and
                        // resets the drag state.
                        singleT.TransferCompleted(IsDragExport);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts ? false : true;
                        }));
                        IsDragExport = false;
                        DragExportFolderPath = string.Empty;
                    }
                });
                thr.Start();
            }
            else
            {
                IsAllowDrop = menuItemModel.ItemCategory == MenuItemCategory.PhotoShare || menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts ? false : true;
            }
        }

        /// <summary>
        /// Albums are returned in list order; the list is empty, never null, when nothing is
        /// selected.
        /// </summary>
        private List<PhotoAlbumModel> GetSelectedAlbums()
        {
            List<PhotoAlbumModel> itemList = new List<PhotoAlbumModel>();
            foreach (PhotoAlbumModel viewItem in PhotoAlbums)
            {
                if (viewItem.IsSelected)
                {
                    itemList.Add(viewItem);
                }
            }
            return itemList;
        }
        /// <summary>
        /// Exports every listed album into its own folder. If the shared transfer is already
        /// broken, every photo is recorded as skipped and nothing is copied.
        /// </summary>
        public override void ExportAllToPc()
        {
            if (PhotoAlbums != null && PhotoAlbums.Count > 0)
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                // In the broken case the album photos are looked up the same way as in
                // ExportAlbumPhotos, except that non-burst albums use GetPhotoInfoByAlbum directly
                // instead of GetPhotos.
                if (singleT.IsBreak)
                {
                    foreach (var item in PhotoAlbums)
                    {
                        NewPhotoAlbum photoItem = new NewPhotoAlbum();
                        List<NewPhoto> photoList = null;
                        if (menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts)
                        {
                            photoItem = _albumList.Find(p => p.PhotoBurstsID == item.photoBurstsAlbumID);
                            photoList = _photoManager.GetPhotoInfoByPhotoBurstsAlbum(photoItem);
                        }
                        else
                        {
                            photoItem = _photoManager.PhotoAlbumList.Find(p => p.Key == item.AlbumKey);
                            photoList = _photoManager.GetPhotoInfoByAlbum(photoItem);
                        }
                        if (photoList != null)
                        {
                            foreach (var photo in photoList)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(photo.FileName);
                            }
                        }
                    }
                    return;
                }
                ExportAlbumPhotos(singleT, PhotoAlbums.ToList());
            }
        }

        /// <summary>
        /// For each album it looks up the photos, creates a folder named after the album title
        /// under the category's export path, checks free space per album, and copies the files.
        /// Each album's free-space check is separate, so one album can be refused while others are
        /// copied.
        /// </summary>
        private void ExportAlbumPhotos(SingleTransfer singleT, List<PhotoAlbumModel> photoAlbumList)
        {
            // The base path is read once per call. All album folders are created under it.
            string basePath = singleT.GetExportPath(menuItemModel.ItemCategory);
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("photoView_id_0"), MenuItemCategory.Photos);//Start exporting photos...
            singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("photoView_id_0"));//Start exporting photos...
            foreach (var item in photoAlbumList)
            {
                NewPhotoAlbum photoItem = new NewPhotoAlbum(); 
                List<NewPhoto> photoList = null;
                
                if (menuItemModel.ItemCategory == MenuItemCategory.PhotoBursts)
                {
                    photoItem = _albumList.Find(p => p.PhotoBurstsID == item.photoBurstsAlbumID);
                    photoList = _photoManager.GetPhotoInfoByPhotoBurstsAlbum(photoItem);
                }
                else
                {
                    photoItem = _photoManager.PhotoAlbumList.Find(p => p.Key == item.AlbumKey);
                    photoList = GetPhotos(item, photoItem);
                }
                // The folder is created before the photo check, so an album without photos still
                // gets an empty folder.
                string newpath = singleT.CreatFolder(basePath, item.AlbumTitle);
                if (photoList != null && photoList.Count > 0)
                {
                    // The space check sums the photos' FileSize values. Failing it logs, shows a
                    // message, and skips only this album.
                    bool isFlag = ToolsHelperView.CheckDriveFreeSpace(basePath, photoList.Sum(p => p.FileSize));

                    if (isFlag)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Export directory:" + basePath);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export all albumphoto to pc ");
                        foreach (var tempItem in photoList)
                        {
                            singleT.OnprogressMessage(tempItem.FileName);
                            // After a break, the remaining photos of this album are recorded as
                            // skipped. The loop goes on to the next album and skips its photos as
                            // well.
                            if (singleT.IsBreak)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(tempItem.FileName);
                            }
                            else
                            {
                                string srcFileName = tempItem.FilePath;
                                string genFileName = DirectoryNameValidater.CorrectFileName(tempItem.FileName);
                                string desFileName = singleT.GetGenarateFilePath(newpath, genFileName);

                                if (_ipod.FileSystem.FileExists(srcFileName))
                                {
                                    currTransfer = LanguageResManager.GetResourceValue("Common_id_14") + tempItem.FileName;
                                    singleT.OnprogressMessage(currTransfer);
                                    _ipod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                    _ipod.FileSystem.CopyFileFromDevice(srcFileName, desFileName);
                                    _ipod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                }
                                else
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} notExist!", tempItem.FilePath));
                                    ResultDataManager.getInstence().AddFailedToCollection(srcFileName, "MSG_TranResult_Failed_Not_Existed");
                                }
                                singleT.OneItemCompleted(tempItem.FileName);
                                // Stops the album's loop once the completed count reaches the
                                // total set in PrepareData. Photos past the prepared count are
                                // then not copied.
                                if (singleT.CurrentItems == singleT.TotalItems)
                                {
                                    break;
                                }
                                singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + tempItem.FileName);
                            }
                        }
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export all albumphoto to pc over");
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo(LanguageResManager.GetResourceValue("Common_id_16"));
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                    }
                }
            }
        }

        public override void ExportAllToItunes()
        {
        }

        /// <summary>
        /// Search selects photos instead of filtering them. An empty string clears every selection.
        /// Otherwise a photo is selected when its file name contains the text, ignoring case, so
        /// "img" selects "IMG_01.jpg".
        /// </summary>
        public override void SearchData(string searchString)
        {
            if (AlbumPhotos != null && AlbumPhotos.Count > 0)
            {
                if (string.IsNullOrEmpty(searchString))
                {
                    foreach (var item in AlbumPhotos)
                    {
                        item.IsSelected = false;
                    }
                }
                else
                {
                    foreach (var item in AlbumPhotos)
                    {
                        if (item.FileName.ToLower().Contains(searchString.ToLower()))
                        {
                            item.IsSelected = true;
                        }
                        else
                        {
                            item.IsSelected = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds one photo track per photo, for each album in list order. Within an album, tracks
        /// are ordered by CreateDate. Each track is marked for the device and carries the album
        /// title and photo key.
        /// </summary>
        public List<CalrivioPodLib.NewTrack> CollectSyncCreatePhotoAlbumDatas()
        {
            List<CalrivioPodLib.NewTrack> tracks = new List<CalrivioPodLib.NewTrack>();
            foreach (var item in PhotoAlbums)
            {
                NewPhotoAlbum album = _photoManager.PhotoAlbumList.Find(p => p.Key == item.AlbumKey);
                var items = _photoManager.GetPhotoInfoByAlbum(album);
                if (items != null && items.Count>0)
                {
                    // OrderBy is stable, so photos with equal CreateDate keep the order the
                    // manager returned.
                    items = items.OrderBy(p => p.CreateDate).ToList();
                    foreach (NewPhoto photoItem in items)
                    {
                        var track = new CalrivioPodLib.NewTrack();
                        track.DBMediaType = CalrivioPodLib.Parsers.iTunesDB.MediaType.photo;
                        track.FilePath = photoItem.FilePath;
                        track.fileSize = photoItem.FileSize;
                        track.IsToDevice = true;
                        track.Title = photoItem.FileName;
                        track.Album = item.AlbumTitle;
                        track.photoKey = photoItem.Key;
                        tracks.Add(track);
                    }                   
                }
            }
            return tracks;

        }
        #endregion
    }
}
