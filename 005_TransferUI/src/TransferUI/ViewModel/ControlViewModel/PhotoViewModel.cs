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
using TransferUI.View.Windows;
using ToolsHelper.Tool;
using TransferUI.ViewModel.WindowViewModel;
using System.IO;
using TransferUI.Transfer;
using System.Threading;
using MenuItemModel = TransferUI.Model.MenuItemModel;

#endregion

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// Photo page ViewModel: the photos of one photo category of the device (camera roll, photo stream,
    /// photo library, videos, time-lapse, panoramas, slow motion), read from the albums of that category.
    /// </summary>
    public class PhotoViewModel : DataBaseViewModel
    {
        #region Delegate

        public delegate void BackToManagementHandl();

        public event BackToManagementHandl BackToManagementEvent;

        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);

        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        #endregion

        #region values

        public IPod _ipod;

        private PhotoManager _photoManager;

        private LoadingWindow _loadWin = null;

        private AbstractProcedure _procedure;

        /// <summary>
        /// Albums still to take the deleted photos out of, with the photos of each
        /// </summary>
        private Queue<KeyValuePair<int, List<int>>> _deleteQueue;

        private List<int> deletePhotoList;

        /// <summary>
        /// The photos of the category
        /// </summary>
        public List<NewPhoto> photosList = new List<NewPhoto>();

        private bool _isDropImport = false;
        public bool IsDropImport { get { return _isDropImport; } set { _isDropImport = value; } }

        private string[] _dropFilePathes = null;
        public string[] DropFilePathes
        {
            get { return _dropFilePathes; }
            set { _dropFilePathes = value; }
        }

        private bool _isDelEnabled = true;
        public bool IsDelEnabled
        {
            get { return _isDelEnabled; }
            set
            {
                _isDelEnabled = value;
                base.OnPropertyChanged("IsDelEnabled");
            }
        }

        private Visibility _isDelVisibility = Visibility.Visible;
        public Visibility IsDelVisibility
        {
            get { return _isDelVisibility; }
            set
            {
                _isDelVisibility = value;
                base.OnPropertyChanged("IsDelVisibility");
            }
        }

        private Visibility _addBtnVisible = Visibility.Visible;
        public Visibility AddBtnVisible
        {
            get { return _addBtnVisible; }
            set
            {
                _addBtnVisible = value;
                base.OnPropertyChanged("AddBtnVisible");
            }
        }

        private Visibility _toDeviceVisible = Visibility.Visible;
        public Visibility ToDeviceVisible
        {
            get { return _toDeviceVisible; }
            set
            {
                _toDeviceVisible = value;
                base.OnPropertyChanged("ToDeviceVisible");
            }
        }

        private bool _isAllowDrop = true;
        public bool IsAllowDrop
        {
            get { return _isAllowDrop; }
            set
            {
                _isAllowDrop = value;
                base.OnPropertyChanged("IsAllowDrop");
            }
        }

        #endregion

        #region properties

        public MenuItemCategory ItemCategory
        {
            get { return menuItemModel.ItemCategory; }
        }

        private ObservableCollection<PhotoItemViewModel> _photosInAlbum = new ObservableCollection<PhotoItemViewModel>();
        public ObservableCollection<PhotoItemViewModel> PhotosInAlbum
        {
            get { return _photosInAlbum; }
            set
            {
                _photosInAlbum = value;
                base.OnPropertyChanged("PhotosInAlbum");
            }
        }

        #endregion

        #region Constructor

        public PhotoViewModel(IPod ipod, PhotoManager photoManager, MenuItemModel menuItem)
        {
            IsSearchVisiable = Visibility.Collapsed;
            _ipod = ipod;
            _photoManager = photoManager;
            this.menuItemModel = menuItem;
            ItemName = menuItem.MenuItemName;
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                ToDeviceVisible = Visibility.Collapsed;
            }
            if (!CanAddPhotos())
            {
                AddBtnVisible = Visibility.Collapsed;
                _isAllowDrop = false;
            }
            if (menuItemModel.ItemCategory == MenuItemCategory.PhotoStream)
            {
                IsDelEnabled = false;
                IsDelVisibility = Visibility.Collapsed;
            }
            if (_photoManager.PhotoAlbumList.Count() == 0)
            {
                _photoManager.LoadDevicePhotoData(_ipod);
            }
            LoadPhotos();
            menuItemModel.IsBtnEnabled = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Load datas
        /// </summary>
        public override void LoadViewModelData()
        {

        }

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
        /// Reads the photos of the category from the photo manager and shows them
        /// </summary>
        public void LoadPhotos()
        {
            photosList = GetCategoryPhotos();
            menuItemModel.CountNumber = photosList.Count;
            menuItemModel.FileSize = photosList.Sum(p => p.FileSize);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PhotosInAlbum.Clear();
                DefaultImage = new BitmapImage(new Uri("/Resources/Image/PhotoView/defaultPhoto.png", UriKind.Relative));
                foreach (var item in photosList)
                {
                    PhotoItemViewModel PhotoItem = new PhotoItemViewModel();
                    PhotoItem.PhotoID = item.Key;
                    PhotoItem.FileName = item.FileName;
                    PhotoItem.OriginalName = item.OriginalName;
                    PhotoItem.FilePath = item.FilePath;
                    PhotoItem.OriginalWidth = item.OriginalWidth;
                    PhotoItem.OriginalHeigth = item.OriginalHeigth;
                    PhotoItem.PhotoThumbnail = DefaultImage;
                    PhotoItem.CreateDate = item.CreateTime;
                    PhotoItem.FileSize = item.FileSize;
                    PhotoItem.PhotoThumbnailDirectory = item.ThumbnailImageDirectory;
                    PhotosInAlbum.Add(PhotoItem);
                }
                IsHasData = PhotosInAlbum.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                if (PhotosInAlbum.Count > 0)
                {
                    PhotosInAlbum.First().IsSelected = true;
                }
                StatisticalDatas(PhotosInAlbum.Count, PhotosInAlbum.Sum(t => t.FileSize));
            }));
        }

        /// <summary>
        /// Reads the thumbnail of a photo once and shows it
        /// </summary>
        public void GetPhotoThumbnail(PhotoItemViewModel photoItemViewModel)
        {
            if (photoItemViewModel.ImgDataByte == null)
            {
                photoItemViewModel.ImgDataByte = _photoManager.GetPhotoThumbnailData(photoItemViewModel.FilePath, photoItemViewModel.PhotoThumbnailDirectory, photoItemViewModel.PhotoIsVideo);
            }
            if (photoItemViewModel.ImgDataByte != null)
            {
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

        /// <summary>
        /// Date view: shows or hides the other photos of the day the photo heads
        /// </summary>
        public void ExpandedCommandMethod(PhotoItemViewModel photoItem)
        {
            if (photoItem == null)
            {
                return;
            }
            string day = GetDay(photoItem.CreateDate);
            foreach (PhotoItemViewModel item in PhotosInAlbum)
            {
                if (item != photoItem && GetDay(item.CreateDate) == day)
                {
                    item.IsGroupContent = photoItem.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        public bool CanExecuteCommand(object obj)
        {
            if (PhotosInAlbum != null && PhotosInAlbum.Count > 0)
            {
                foreach (PhotoItemViewModel viewItem in PhotosInAlbum)
                {
                    if (viewItem.IsSelected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void SearchData(string searchString)
        {
            foreach (var item in PhotosInAlbum)
            {
                item.IsSelected = !string.IsNullOrEmpty(searchString) && item.FileName.ToLower().Contains(searchString.ToLower());
            }
        }

        #endregion

        #region Command

        private ICommand _backToDeviceManageViewCommand;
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

        private ICommand _leafContentMenuItemsVisiableCommand;
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get { return new RelayCommand(param => LeafContentMenuItemSwitchMethod((string)param)); }
            set { _leafContentMenuItemsVisiableCommand = value; }
        }

        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
            {
                LeafContentSwitchMenuVisibilityEvent(para == "true");
            }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get { return new RelayCommand(param => RefreshCommandMethod()); }
            set { _refreshCommand = value; }
        }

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
            _loadWin.ShowDialog();
        }

        private void OnLoadDataEvent()
        {
            new Thread(new ThreadStart(() =>
            {
                _photoManager.OnDisposable();
                _photoManager.LoadDevicePhotoData(_ipod);
                LoadPhotos();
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
        /// Triggered by Add button on the page: adds photos to the device into the category's album
        /// </summary>
        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get { return new RelayCommand(param => AddCommandMethod(), param => CanAddPhotos()); }
            set { _addCommand = value; }
        }

        public void AddCommandMethod()
        {
            if (!CanAddPhotos())
            {
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("Add Photoes Start;");
            string[] filePaths = null;
            if (IsDropImport)
            {
                filePaths = DropFilePathes;
            }
            else
            {
                string filter = GetPhotoFilter();
                if (string.IsNullOrEmpty(filter))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Get Media Filter Error.");
                    return;
                }
                filePaths = ToolsHelperView.FileChooseDialog(filter, true);
            }
            if (filePaths == null || filePaths.Count() == 0)
            {
                IsDropImport = false;
                DropFilePathes = null;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }

            IsAllowDrop = false;
            ProgramValidTools programTool = ProgramValidTools.getInstance();
            if (programTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false))
            {
                NewPhotoAlbum album = GetCategoryAlbums().FirstOrDefault(a => !a.IsDeviceAlbum);
                PhotoOperateInfo operateInfo = PhotoOperateInfo.getInstence();
                operateInfo.AlbumKey = album == null ? -1000 : album.Key;
                operateInfo.AlbumName = album == null ? menuItemModel.MenuItemName : album.Title;
                operateInfo.AlbumType = AlbumTypeEnum.PhotoLibrary;

                var importVM = new ImportViewModel(filePaths, menuItemModel.ItemCategory, _ipod);
                TransferWindow window = new TransferWindow();
                window.Tag = _ipod.DeviceInfo.SerialNumber;
                window.DataContext = importVM;
                if (MainViewManager.getInstence().MainWindowObject != null)
                {
                    window.Owner = MainViewManager.getInstence().MainWindowObject;
                }
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();

                TransferHelper.OpenResultWindow(false);
                RefreshCommandMethod();
                ToolsHelper.SysLog.LogMessager.WriteInfo("Add Photoes Ended;");
            }
            IsDropImport = false;
            DropFilePathes = null;
            IsAllowDrop = CanAddPhotos();
        }

        /// <summary>
        /// Triggered Delete button on the photo page
        /// </summary>
        private ICommand _delCommand;
        public ICommand DelCommand
        {
            get { return new RelayCommand(param => DelCommandMethod(), param => IsDelEnabled && CanExecuteCommand(param)); }
            set { _delCommand = value; }
        }

        private void DelCommandMethod()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Delete Photoes Start!");
            List<PhotoItemViewModel> selected = GetSelectedItems();
            if (selected.Count == 0)
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                return;
            }
            string message = LanguageResManager.GetResourceValue(selected.Count == 1 ? "MSG_COM_Confirm_Before_Delete_2" : "MSG_COM_Confirm_Before_Delete");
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

        /// <summary>
        /// Takes the selected photos out of every album that holds them, one album after another:
        /// a photo in no album is deleted from the device.
        /// </summary>
        private void OnDeleteDataEvent()
        {
            deletePhotoList = GetSelectedItems().Select(p => p.PhotoID).ToList();
            _deleteQueue = new Queue<KeyValuePair<int, List<int>>>();
            foreach (NewPhotoAlbum album in _photoManager.PhotoAlbumList)
            {
                List<int> keys = album.PhotoKeys.Intersect(deletePhotoList).ToList();
                if (keys.Count > 0)
                {
                    _deleteQueue.Enqueue(new KeyValuePair<int, List<int>>(album.Key, keys));
                }
            }
            StartNextDelete();
        }

        private void StartNextDelete()
        {
            if (_deleteQueue.Count == 0)
            {
                OnDeleteCompleted();
                return;
            }
            KeyValuePair<int, List<int>> next = _deleteQueue.Dequeue();
            _procedure = new DeletePhotos(_ipod, _photoManager, next.Key, next.Value);
            _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
            _procedure.StartProcedure();
        }

        private void procedure_ProcedureMessageEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_loadWin != null)
                {
                    _loadWin.SetLoadingTips(TransferHelper.GetResourceMessage(messID, parms));
                }
            }));
        }

        private void procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            _procedure.ProcedureErrorEvent -= new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureMessageEvent -= new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProcedureCompeleteEvent -= new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
            StartNextDelete();
        }

        private void OnDeleteCompleted()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (int key in deletePhotoList)
                {
                    _photoManager.DeletePhotos(key);
                    PhotoItemViewModel item = PhotosInAlbum.FirstOrDefault(p => p.PhotoID == key);
                    if (item != null)
                    {
                        PhotosInAlbum.Remove(item);
                    }
                }
                photosList.RemoveAll(p => deletePhotoList.Contains(p.Key));
                menuItemModel.CountNumber = photosList.Count;
                menuItemModel.FileSize = photosList.Sum(p => p.FileSize);
                IsHasData = PhotosInAlbum.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                StatisticalDatas(PhotosInAlbum.Count, PhotosInAlbum.Sum(t => t.FileSize));
                deletePhotoList.Clear();
                if (_loadWin != null)
                {
                    _loadWin.LoadDataEvent -= OnDeleteDataEvent;
                    _loadWin.Close();
                    _loadWin = null;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("Delete Photoes Ended!");
            }));
        }

        #endregion

        #region Export function

        private ICommand _exportToPcCommand;
        public ICommand ExportToPcCommand
        {
            get { return new RelayCommand(param => ExportSelectedItemsToPC(), param => CanExecuteCommand(param)); }
            set { _exportToPcCommand = value; }
        }

        private ICommand _toDeviceCommand;
        public ICommand ToDeviceCommand
        {
            get { return new RelayCommand(param => ToDeviceMethod(), param => CanExportBetweenDevice()); }
            set { _toDeviceCommand = value; }
        }

        private bool CanExportBetweenDevice()
        {
            if (CanExecuteCommand(null))
            {
                List<IPod> ipodList = CIPodManager.getInstence().GetAllCIPod();
                return ipodList != null && ipodList.Count > 0;
            }
            return false;
        }

        private void ToDeviceMethod()
        {
            if (_ipod == null)
            {
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + " Photoes to Device--------------");
            TransferHelper.OpenToDeviceWindow(this, _ipod);
        }

        public List<PhotoItemViewModel> GetSelectedItems()
        {
            return PhotosInAlbum.Where(p => p.IsSelected).ToList();
        }

        public override int GetExportCount()
        {
            return photosList.Count;
        }

        public override void ExportSelectedItemsToPC()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Export Selected Photoes To PC !");
            if (!CanExecuteCommand(null))
            {
                return;
            }
            bool isFlag = true;
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                ProgramValidTools programTool = ProgramValidTools.getInstance();
                isFlag = programTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
            }
            if (isFlag)
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                singleT.TransferType = OperatingType.toPC;
                if (singleT.PrepareTransferWindow(IsDragExport))
                {
                    List<PhotoItemViewModel> selectedPhotoItems = GetSelectedItems();
                    Thread thr = new Thread(() =>
                    {
                        string exportPath = IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath) ? DragExportFolderPath : singleT.GetExportPath(menuItemModel.ItemCategory);
                        ExportPhotos(singleT, selectedPhotoItems.Select(p => photosList.Find(n => n.Key == p.PhotoID)).Where(p => p != null).ToList(), exportPath, true);
                        singleT.TransferCompleted(IsDragExport);
                        if (IsDragExport && DragExportFolderPath.ToLower() == Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).ToLower())
                        {
                            ToolsHelperView.RefreshDeskTop();
                        }
                        IsDragExport = false;
                        DragExportFolderPath = string.Empty;
                    });
                    thr.Start();
                    singleT.ShowTransferWindow();
                }
            }
        }

        public override void ExportAllToPc()
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            if (singleT.IsBreak)
            {
                foreach (var photo in photosList)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(photo.FileName);
                }
                return;
            }
            ExportPhotos(singleT, photosList, singleT.GetExportPath(menuItemModel.ItemCategory), false);
        }

        public override void ExportAllToItunes()
        {
        }

        /// <summary>
        /// Copies the photos from the device into a folder named after the category under exportPath
        /// </summary>
        private void ExportPhotos(SingleTransfer singleT, List<NewPhoto> photos, string exportPath, bool isPrepare)
        {
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && !ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                ProgramValidTools programTool = ProgramValidTools.getInstance();
                if (photos.Count > programTool.FreeItems)
                {
                    singleT.IsExceedLimit = true;
                    photos = photos.GetRange(0, programTool.FreeItems);
                }
            }
            if (isPrepare)
            {
                singleT.PrepareData(photos.Count);
                singleT.PrepareDataComplted();
            }
            string folder = singleT.CreatFolder(exportPath, menuItemModel.MenuItemName);
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("photoView_id_0"), MenuItemCategory.Photos);//Start exporting photos...
            singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("photoView_id_0"));
            if (!ToolsHelperView.CheckDriveFreeSpace(exportPath, photos.Sum(p => p.FileSize)))
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("Export directory:" + folder);
            foreach (NewPhoto photo in photos)
            {
                singleT.OnprogressMessage(photo.FileName);
                if (singleT.IsBreak)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(photo.FileName);
                    continue;
                }
                if (_ipod.FileSystem.FileExists(photo.FilePath))
                {
                    string desFileName = singleT.GetGenarateFilePath(folder, DirectoryNameValidater.CorrectFileName(photo.FileName));
                    currTransfer = LanguageResManager.GetResourceValue("Common_id_14") + photo.FileName;
                    singleT.OnprogressMessage(currTransfer);
                    _ipod.FileSystem.CopyFileFromDevice(photo.FilePath, desFileName);
                }
                else
                {
                    ResultDataManager.getInstence().AddFailedToCollection(photo.FilePath, "MSG_TranResult_Failed_Not_Existed");
                }
                singleT.OneItemCompleted(photo.FileName);
                singleT.OnStepChangedMessage(LanguageResManager.GetResourceValue("Common_id_15") + photo.FileName);
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Completed!-------------------------");
        }

        #endregion

        #region attributes

        /// <summary>
        /// Photos can be added to the photo library only (the other categories are made by the device)
        /// </summary>
        private bool CanAddPhotos()
        {
            return menuItemModel.ItemCategory == MenuItemCategory.PhotoLibrary;
        }

        /// <summary>
        /// The albums the category's photos come from
        /// </summary>
        private List<NewPhotoAlbum> GetCategoryAlbums()
        {
            switch (menuItemModel.ItemCategory)
            {
                case MenuItemCategory.CameraRoll:
                    return _photoManager.PhotoAlbumList.FindAll(a => a.AlbumType == AlbumTypeEnum.CameraRoll);
                case MenuItemCategory.PhotoStream:
                    return _photoManager.PhotoAlbumList.FindAll(a => a.AlbumType == AlbumTypeEnum.PhotoStream);
                case MenuItemCategory.PhotoLibrary:
                    return _photoManager.PhotoAlbumList.FindAll(a => a.AlbumType == AlbumTypeEnum.PhotoLibrary);
                case MenuItemCategory.PhotoVideo:
                    return _photoManager.PhotoAlbumList;
                default:
                    // Time-lapse, panoramas and slow motion: the device keeps no album of its own for them.
                    return new List<NewPhotoAlbum>();
            }
        }

        private List<NewPhoto> GetCategoryPhotos()
        {
            List<NewPhoto> photos = new List<NewPhoto>();
            foreach (NewPhotoAlbum album in GetCategoryAlbums())
            {
                foreach (NewPhoto photo in _photoManager.GetPhotoInfoByAlbum(album))
                {
                    if (photos.Exists(p => p.Key == photo.Key))
                    {
                        continue;
                    }
                    if (menuItemModel.ItemCategory == MenuItemCategory.PhotoVideo && !PhotoItemViewModel.IsVideoFile(photo.FilePath))
                    {
                        continue;
                    }
                    photos.Add(photo);
                }
            }
            return photos.OrderBy(p => p.CreateDate).ToList();
        }

        private static string GetDay(string createDate)
        {
            DateTime time;
            if (DateTime.TryParse(createDate, out time))
            {
                return time.ToString("yyyy-MM-dd");
            }
            return createDate;
        }

        #endregion
    }
}
