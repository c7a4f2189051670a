/*
 * Backs one device media category view. It loads the category's tracks from a TrackRepository, or
 * for ringtones from the device's two ringtone plists, into MediaTrackList on the UI dispatcher,
 * and drives the list's delete, import, add-to-playlist, search, refresh and export commands (to
 * the PC, the iTunes library or another device). Long work runs on a new thread while a modal
 * LoadingWindow or transfer window is open; the thread sends collection changes back with
 * Dispatcher.Invoke and closes the window at the end. Delete and add-to-playlist share the
 * _procedure field, the SelectedTrack snapshot filled by GetSelectTracks, and one completion
 * handler that clears the snapshot, rewrites the ringtone plists for the ringtone category and
 * reloads the repository. Exports report progress and per-item results through the SingleTransfer
 * and ResultDataManager singletons, and InitMediaData must run before refresh or search, which use
 * the repository it creates without a null check.
 */
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Transfer;
using CalrivioPodLib.Transfer.MediaOperate;
using CalrivioPodLib.Util;
using TransferUI.Model;
using TransferUI.View.ViewControl;
using TransferUI.View.Windows;
using TransferUI.Utilities;
using TransferUI.ViewModel.iTunesViewModel;
using TransferUI.ViewModel.WindowViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CalrivioPodLib.Transfer.ResultData;
using iTunesAnalyze.iTunesLibCom;
using CalrivioPodLib.Plist;
using ToolsHelper.RegisterInfo;
using TransferUI.DataAccess;
using TransferUI.Transfer;
using CalrivioPodLib.CPod;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class MediaViewModel : DataBaseViewModel
    {
        
        #region dataMembers
        /// <summary>
        /// Device path of the plist listing non-purchased ringtones. ReadRingtonePlist copies it to
        /// the PC to build the ringtone rows, and the delete completion writes it back holding only
        /// the remaining non-purchased entries.
        /// </summary>
        private const string ringtonePlistDevicePath = "/iTunes_Control/iTunes/Ringtones.plist";
        /// <summary>
        /// Device path of the plist listing purchased ringtones; it is read and rewritten the same
        /// way, but for entries whose Purchased flag is true.
        /// </summary>
        private const string purchasedRingtonePlistDevicePath = "/Purchases/Ringtones.plist";
        /// <summary>
        /// Set from outside this class; RefreshMediaArtwork calls its tile-view scroll handler
        /// after the device artwork is refreshed, and skips the call while this is null.
        /// </summary>
        public MediaControl mediaControl;
        private IPod _ipod;
        private Model.MenuItemCategory _menuItem;
        private LoadingWindow _loadWin;
        /// <summary>
        /// Repository media type for the current category. Its ToString() is the key passed to
        /// GetTrackListByMediaType and to DeleteTrack, and InitMediaData derives it from the menu
        /// category.
        /// </summary>
        private CalrivioPodLib.CommonEnum.Nodes _nodeEnum = Nodes.Music;
        /// <summary>
        /// Placeholder artwork shared by rows that have no loaded image. SwitchMediaDataContent
        /// builds it only while it is null, so the image picked for the first category loaded is
        /// reused by later reloads of this instance.
        /// </summary>
        public BitmapImage DefaultArtworkImage = null;
        /// <summary>
        /// Target playlist stored by AddTracksToPlaylist, because the worker thread started in
        /// OnAddTrackToPlaylistEvent reads it when it builds the PlaylistOperate.
        /// </summary>
        private long _targetPlistID;
        /// <summary>
        /// DelMessageWindow sets 1 only while its loading window is open and puts 0 back after
        /// ShowDialog returns; nothing in this class sets 2.
        /// </summary>
        public int OperateType = 0;//0:no clicked ,1:delete 2:add

        /// <summary>
        /// Track source for this device and category. InitMediaData creates it,
        /// ConvertRingtoneDictionaryToTrack creates it if it is still null, and it is
        /// re-initialised after delete and import so its cached lists follow the device database.
        /// </summary>
        TrackRepository trackRepositroy = null;

        public delegate void BackToManagementHandl();
        /// <summary>
        /// Raised by BackToDeviceManageViewMethod; when no handler is attached the call does
        /// nothing.
        /// </summary>
        public event BackToManagementHandl BackToManagementEvent;

        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        /// <summary>
        /// Raised by LeafContentMenuItemSwitchMethod with true only for the command parameter
        /// "true", and false for anything else.
        /// </summary>
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        private bool _isSupportClassify = false;
        /// <summary>
        /// When true, AddCommandMethod imports DropFilePathes instead of opening a file dialog;
        /// AddCommandMethod resets it to false when it finishes, whether or not anything was
        /// imported.
        /// </summary>
        private bool _isDropImport = false;
        private string[] _dropFilePathes = null;
        /// <summary>
        /// The delete or add-to-playlist procedure most recently started. Both kinds share this one
        /// field, so the completion handler unsubscribes from whichever was started last.
        /// </summary>
        private AbstractProcedure _procedure;
        /// <summary>
        /// When non-null, getMessageText copies each resolved message into this window's txtMsg
        /// text box on the UI thread.
        /// </summary>
        private MessageWindow msgWindow;

        #endregion

        #region property member
        public bool IsSupportClassify
        {
            get { return _isSupportClassify; }
            set { _isSupportClassify = value; }
        }

        public bool IsDropImport
        {
            get { return _isDropImport; }
            set { _isDropImport = value; }
        }

        public string[] DropFilePathes
        {
            get { return _dropFilePathes; }
            set { _dropFilePathes = value; }
        }

        private bool _addIsEnabled = true;
        /// <summary>
        /// Enables adding media. InitMediaData sets it false while the device reports a damaged
        /// media database; for iOS devices the constructor first sets it from the library-exists
        /// flag for the serial number.
        /// </summary>
        public bool AddIsEnabled
        {
            get { return _addIsEnabled; }
            set
            {
                _addIsEnabled = value;
                OnPropertyChanged("AddIsEnabled");
            }
        }

        private Visibility _damageImgVisibility = Visibility.Collapsed;
        public Visibility DamageImgVisibility
        {
            get { return _damageImgVisibility; }
            set
            {
                _damageImgVisibility = value;
                OnPropertyChanged("DamageImgVisibility");
            }
        }

        private bool _isAllowDrop = true;
        /// <summary>
        /// Turned off while an import, export or to-device transfer is being set up or is running,
        /// and turned back on when the transfer ends or registration is refused.
        /// </summary>
        public bool IsAllowDrop
        {
            get { return _isAllowDrop; }
            set
            {
                _isAllowDrop = value;
                OnPropertyChanged("IsAllowDrop");
            }
        }

        private ObservableCollection<TrackModel> _mediaTrackList = new ObservableCollection<TrackModel>();
        /// <summary>
        /// Rows shown by the view. Worker threads in this class wrap each Add, Remove and Clear on
        /// it in Dispatcher.Invoke, so changes to it must stay on the UI thread.
        /// </summary>
        public ObservableCollection<TrackModel> MediaTrackList
        {
            get { return _mediaTrackList; }
            set
            {
                _mediaTrackList = value;
                OnPropertyChanged("MediaTrackList");
            }
        }

        private System.Windows.Controls.UserControl _currentShowControl = null;
        public System.Windows.Controls.UserControl CurrentShowControl
        {
            get { return _currentShowControl; }
            set
            {
                _currentShowControl = value;
                OnPropertyChanged("CurrentShowControl");
            }
        }

        private Visibility _isGridViewVisiable;
        /// <summary>
        /// Grid and tile visibility are toggled as a pair by the two switch methods, so only one of
        /// them is Visible; the constructor starts with the grid shown.
        /// </summary>
        public Visibility IsGridViewVisiable
        {
            get { return _isGridViewVisiable; }
            set
            {
                _isGridViewVisiable = value;
                OnPropertyChanged("IsGridViewVisiable");
            }
        }

        private Visibility _isTileViewVisiable;
        public Visibility IsTileViewVisiable
        {
            get { return _isTileViewVisiable; }
            set
            {
                _isTileViewVisiable = value;
                OnPropertyChanged("IsTileViewVisiable");
            }
        }

        /// <summary>
        /// Set false by the constructor for the seven video, podcast, iTunes U and ringtone
        /// categories; all other categories keep true.
        /// </summary>
        private bool _canAddToPlaylist = true;

        public bool CanAddToPlaylist
        {
            get { return _canAddToPlaylist; }
            set { _canAddToPlaylist = value; }
        }

        /// <summary>
        /// Snapshot of the selected tracks taken by GetSelectTracks. Delete, add-to-playlist and
        /// the export workers read it later on their own threads, and the procedure completion
        /// clears it, so it must be taken again before each operation.
        /// </summary>
        private List<Track> SelectedTrack = new List<Track>();

        private bool _isTileEnable = true;
        /// <summary>
        /// Set by CheckTileButtonState: false for ringtones, audiobooks, iTunes U and podcasts,
        /// true for every other category.
        /// </summary>
        public bool IsTileEnable
        {
            get { return _isTileEnable; }
            set { _isTileEnable = value; OnPropertyChanged("IsTileEnable"); }
        }
        #endregion

        #region icommand

        private ICommand _backToDeviceManageViewCommand;
        public ICommand BackToDeviceManageViewCommand
        {
            // Each read of this property builds a new RelayCommand around
            // BackToDeviceManageViewMethod, and the other command properties below do the same;
            // their setters only store a value that the getters do not read.
            get
            {
                return new TransferUI.Utilities.RelayCommand(param =>
                {
                    this.BackToDeviceManageViewMethod();
                });

            }
            set
            {
                _backToDeviceManageViewCommand = value;
            }
        }

        private ICommand _leafContentMenuItemsVisiableCommand;
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                return new TransferUI.Utilities.RelayCommand(param =>
                {
                    // The command parameter is cast to string, so a null parameter passes through
                    // as null and is treated as false, while a non-string parameter throws
                    // InvalidCastException.
                    this.LeafContentMenuItemSwitchMethod((string)param);
                });
            }
            set
            {
                _leafContentMenuItemsVisiableCommand = value;
            }
        }

        private ICommand _switchMediaViewToGridViewCommand = null;
        public ICommand SwitchMediaViewToGridViewCommand
        {
            get
            {
                return new TransferUI.Utilities.RelayCommand(param =>
                {
                    this.SwitchMediaViewToGrieViewMethod();
                });
            }
            set
            {
                _switchMediaViewToGridViewCommand = value;
            }
        }

        private ICommand _switchMeidaViewToTileViewCommand = null;
        public ICommand SwitchMeidaViewToTileViewCommand
        {
            get
            {
                return new TransferUI.Utilities.RelayCommand(param =>
                {
                    this.SwitchMediaViewToTileViewMethod();
                });
            }
            set
            {
                _switchMeidaViewToTileViewCommand = value;
            }
        }

        private ICommand _delCommand;
        public ICommand DelCommand
        {
            get
            {
                // Delete can run only while at least one row is selected, which HasSelectedItems
                // checks on each CanExecute query.
                return new RelayCommand(
                      param =>
                      {
                          DelCommandMethod();
                      },
                      para =>
                      {
                          return HasSelectedItems(para);
                      });
            }
            set
            {
                _delCommand = value;
                OnPropertyChanged("DelCommand");
            }
        }
        /// <summary>
        /// The parameter is ignored; the result is true as soon as any row in MediaTrackList has
        /// IsSelected set.
        /// </summary>
        private bool HasSelectedItems(object para)
        {
            return MediaTrackList.Any(t => t.IsSelected == true);
        }
        private ICommand _addCommand = null;
        public ICommand AddCommand
        {
            get
            {
                // No CanExecute predicate is supplied, so the command itself is always executable;
                // AddCommandMethod handles the empty-selection and registration cases itself.
                return new RelayCommand(
                      param =>
                      {
                          AddCommandMethod();
                      });
            }
            set
            {
                _addCommand = value;
                OnPropertyChanged("AddCommand");
            }
        }

        private ICommand _toPCCommand;
        public ICommand ToPCCommand
        {
            get
            {
                // Export to the PC needs a selected row, the same rule as delete.
                return new RelayCommand(
                      param =>
                      {
                          ExportSelectedItemsToPC();
                      },
                      para =>
                      {
                          return HasSelectedItems(para);
                      });
            }
            set
            {
                _toPCCommand = value;
            }
        }

        private ICommand _toiTunesCommand;
        public ICommand ToiTunesCommand
        {
            get
            {
                // Export to iTunes needs a selected row as well.
                return new RelayCommand(
                      param =>
                      {
                          ToItunesMethod();
                      }, para =>
                      {
                          return HasSelectedItems(para);
                      });
            }
            set
            {
                _toiTunesCommand = value;
            }
        }

        private ICommand _toDeviceCommand;
        public ICommand ToDeviceCommand
        {
            get
            {
                // The device-to-device command uses CanExportToDevice, which also checks how many
                // devices are connected.
                return new RelayCommand(
                      param =>
                      {
                          ToDeviceMethod();
                      },para=>
                      {
                          return CanExportToDevice();
                      });
            }
            set
            {
                _toDeviceCommand = value;
            }
        }
        /// <summary>
        /// True only when at least one row is selected and CIPodManager reports more than one
        /// connected device. Example: one selected row and one device gives false, while one
        /// selected row and two devices gives true. Any exception from the manager gives false.
        /// </summary>
        private bool CanExportToDevice()
        {
            bool canExport = false;
            // The loop scans every row without stopping early; a single selected row is enough to
            // set the flag.
            foreach (var mediaItem in MediaTrackList)
            {
                if (mediaItem.IsSelected)
                    canExport = true;
            }
            if (canExport)
            {
                try
                {
                    CIPodManager cipodManager =  CIPodManager.getInstence();
                    var totalDevices = cipodManager.GetAllCIPod();
                    if (totalDevices != null && totalDevices.Count >1)
                        return true;
                    else
                        return false;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private ICommand _refreshCommand = null;
        public ICommand RefreshCommand
        {
            get
            {
                // Refresh has no CanExecute predicate and always opens the refresh loading window.
                return new RelayCommand(
                      param =>
                      {
                          RefreshCommandMethod();
                      });
            }
            set
            {
                _refreshCommand = value;
                OnPropertyChanged("RefreshCommand");
            }
        }

        private ICommand _openDetailsWindowCommand;
        public ICommand OpenDetailsWindowCommand
        {
            get
            {
                // The details window needs a selected row, because OpenDetailsWindow opens it for
                // the first selected one.
                return new RelayCommand(
                      param =>
                      {
                          OpenDetailsWindow();
                      },
                      param=>
                      {
                          return HasSelectedItems(param);
                      });
            }
            set
            {
                _openDetailsWindowCommand = value;
            }
        }


        #endregion

        /// <summary>
        /// Stores the device and menu item and sets the initial view state. Track data is not
        /// loaded here; InitMediaData must be called afterwards to fill the list.
        /// </summary>
        public MediaViewModel(IPod ipod, Model.MenuItemModel menuItem)
        {
            _ipod = ipod;
            this.menuItemModel = menuItem;
            ItemName = this.menuItemModel.MenuItemName;

            _isGridViewVisiable = Visibility.Visible;
            _isTileViewVisiable = Visibility.Collapsed;
            // Only iOS devices read the per-serial library flag; other devices keep AddIsEnabled
            // at true until InitMediaData recalculates it from MediaDamage.
            if (_ipod.DeviceInfo.IsIosDevice)
            {
                AddIsEnabled = ExtractDeviceDBFiles.IsDeviceMediaLibraryExist[_ipod.DeviceInfo.SerialNumber];
            }

            // Adding to a playlist is turned off for podcasts, iTunes U, ringtones, movies, TV
            // shows, home video and music videos.
            if (menuItemModel.ItemCategory == Model.MenuItemCategory.Podcasts || menuItemModel.ItemCategory == Model.MenuItemCategory.iTunesU || menuItemModel.ItemCategory == Model.MenuItemCategory.RingTones
                || menuItemModel.ItemCategory == Model.MenuItemCategory.Movies || menuItemModel.ItemCategory == Model.MenuItemCategory.TVShows || menuItemModel.ItemCategory == Model.MenuItemCategory.HomeVideo || menuItemModel.ItemCategory == Model.MenuItemCategory.MusicVideos)
            {
                _canAddToPlaylist = false;
            }
        }

       

        /// <summary>
        /// Returns false when no device is set, otherwise the device's MediaDamage flag.
        /// </summary>
        public bool CheckedMediaDamage()
        {
            if (_ipod != null && _ipod.MediaDamage == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Loads one category. _menuItem and _nodeEnum are set first because CheckTileButtonState
        /// and SwitchMediaDataContent read them, and the repository is initialised from the device
        /// before SwitchMediaDataContent asks it for that node type's tracks.
        /// </summary>
        public void InitMediaData(Model.MenuItemCategory itemCategory)
        {
            _menuItem = itemCategory;
            _nodeEnum = ToolsHelperView.ConvertNodesEnumByName(itemCategory);
            trackRepositroy = new TrackRepository();
            trackRepositroy.InitDeviceMediaData(_ipod);

            // A damaged media database disables adding; otherwise adding is enabled again, which
            // overrides the value the constructor set for iOS devices.
            if (_ipod.MediaDamage)
            {
                this.AddIsEnabled = false;
            }
            else
            {
                this.AddIsEnabled = true;
            }

            CheckTileButtonState();
            this.SwitchMediaDataContent();
        }
        public override void LoadViewModelData()
        {
        }

        /// <summary>
        /// Updates IsTileEnable and returns the same value, so callers can use the result or the
        /// bound property.
        /// </summary>
        public bool CheckTileButtonState()
        {
            if (_menuItem == Model.MenuItemCategory.RingTones || _menuItem == Model.MenuItemCategory.AudioBooks || _menuItem == Model.MenuItemCategory.iTunesU || _menuItem == Model.MenuItemCategory.Podcasts)
            {
                this.IsTileEnable = false;
                return false;
            }
            else
            {
                this.IsTileEnable = true;
                return true;
            }
        }
        /// <summary>
        /// Reloads the rows for the current category. It can be called from a worker thread: each
        /// UI change goes through the synchronous Dispatcher.Invoke, so the clear is finished
        /// before the repository query runs.
        /// </summary>
        public void SwitchMediaDataContent()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.MediaTrackList != null)
                {
                    this.MediaTrackList.Clear();
                }
            }));

            // Fills trackRepositroy.TrackModelList for the node type; only the non-ringtone branch
            // below reads that list.
            trackRepositroy.GetTrackListByMediaType(_nodeEnum.ToString());

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The placeholder follows the category: movies and videos get one image, TV shows
                // another, and everything else the album image.
                if (this.DefaultArtworkImage == null)
                {
                    if (_menuItem == Model.MenuItemCategory.Movies || _menuItem == Model.MenuItemCategory.Videos)
                    {
                        this.DefaultArtworkImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Media/movies_show.png"));
                    }
                    else if (_menuItem == Model.MenuItemCategory.TVShows)
                    {
                        this.DefaultArtworkImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Media/tv_show.png"));
                    }
                    else
                    {

                        this.DefaultArtworkImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Media/album_show.png"));
                    }
                }
            }));

            int totalCount = 0;
            // Ringtones come from the device ringtone plists rather than the repository list, so
            // the repository result above is not used for this category.
            if (_menuItem == Model.MenuItemCategory.RingTones)
            {
                List<Track> ringTones = this.ReadRingtonePlist();
                if (ringTones != null)
                {
                    foreach (var item in ringTones)
                    {
                        // One Invoke per row, so each Add runs on the UI thread in plist order.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            TrackModel track = new TrackModel(item);
                            track.ArtworkImg = this.DefaultArtworkImage;
                            this.MediaTrackList.Add(track);
                        }));
                    }
                    // The count covers only the ringtones that ConvertRingtoneDictionaryToTrack
                    // returned, which are those whose files exist on the device.
                    totalCount = ringTones.Count;
                }
            }
            else if(trackRepositroy.TrackModelList.Count > 0)
            {
                foreach (var item in trackRepositroy.TrackModelList)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The repository's own TrackModel objects are added, not copies, so later
                        // changes such as IsSelected are visible through both lists.
                        item.ArtworkImg = this.DefaultArtworkImage;
                        this.MediaTrackList.Add(item);
                    }));
                }

                totalCount = trackRepositroy.TrackModelList.Count;
            }

            // An empty list shows the no-data state; otherwise the first row is selected so the
            // selection-based commands can run straight after loading.
            if (this.MediaTrackList != null)
            {
                if (this.MediaTrackList.Count == 0)
                {
                    this.IsHasData = Visibility.Visible;
                }
                else
                {
                    this.MediaTrackList.FirstOrDefault<TrackModel>().IsSelected = true;
                    this.IsHasData = Visibility.Collapsed;
                }
            }

            Application.Current.Dispatcher.Invoke((Action)delegate()
            {
                // Runs on the UI thread because SummaryMediaDatas reads the bound collection and
                // updates the statistics shown in the view.
                SummaryMediaDatas(totalCount);
            });
            // Logs the category name and the count used for CountNumber.
            ToolsHelper.SysLog.LogMessager.WriteInfo(_menuItem.ToString() + ": " + totalCount + " items");
        }

        /// <summary>
        /// Fills one row's artwork on demand. Device data is read only when the field this device
        /// type uses is still empty, and the conversion to an image then runs on the UI thread.
        /// </summary>
        public void GetMediaItemArtWork(TrackModel trackModelItem)
        {
            bool isNeedReadData = false;
            // When CheckIos5below returns false, ArtworkByte is the field checked; otherwise
            // ArtworkBitmap is. Only a missing value causes ReadTrackArtworkData to be called.
            if (!ToolsHelperView.CheckIos5below(_ipod))
            {
                
                if(trackModelItem.ArtworkByte == null)
                {
                    isNeedReadData = true;
                }
            }
            else
            {
                
                if(trackModelItem.ArtworkBitmap == null)
                {
                    isNeedReadData = true;
                }
            }
            if (isNeedReadData)
                trackRepositroy.ReadTrackArtworkData(_ipod, trackModelItem);

            // ConvertTrackArtwork prefers the byte array over the bitmap; a null result leaves the
            // row's current image, usually the placeholder, in place.
            Application.Current.Dispatcher.Invoke((Action)delegate()
            {
                System.Windows.Media.Imaging.BitmapSource bitSource = ConvertTrackArtwork(trackModelItem);
                if (bitSource != null)
                {
                    
                    trackModelItem.ArtworkImg = bitSource;
                }
            });
        }


        /// <summary>
        /// Pushes the row count and total byte size into StatisticalDatas and stores totalCount in
        /// the menu item. Example: three rows of 1,000,000 bytes give StatisticalDatas(3, 3000000).
        /// After a search, totalCount is the category total while the statistics cover only the
        /// matching rows.
        /// </summary>
        private void SummaryMediaDatas(int totalCount)
        {
            ItemName = this.menuItemModel.MenuItemName;
            int itemNumber = 0;
            long itemVolume = 0;

            itemNumber = MediaTrackList.Count;
            itemVolume = MediaTrackList.Sum(t => t.ByteCount);

            StatisticalDatas(itemNumber, itemVolume);

            this.menuItemModel.CountNumber = totalCount;

            return;
        }

        /// <summary>
        /// Confirms and starts deletion of the selected rows. An empty list returns silently, and a
        /// list with no selection shows a message instead of the confirmation window.
        /// </summary>
        public void DelCommandMethod()
        {
            if (MediaTrackList == null || MediaTrackList.Count == 0)
            {
                return;
            }

            // Refreshes the SelectedTrack snapshot that the delete worker thread will use.
            GetSelectTracks();

            string content = "";
            if (this.SelectedTrack.Count == 0)
            {
                content = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                ToolsHelperView.OpenMessageWindow(content);
                return;
            }
            else if (this.SelectedTrack.Count == 1)
            {
                // One selected item and several selected items use different confirmation texts.
                content = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");   
            }
            else
            {
                content = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
            }
            // Only a Yes answer starts the deletion; otherwise the snapshot stays filled until the
            // next GetSelectTracks call.
            if (ToolsHelperView.OpenConfirmWindow(content, ButtonType.YesNO))
            {
                this.DelMessageWindow();
            }
            
            return;
        }
        
        /// <summary>
        /// Shows the modal delete loading window. OnDeleteDataEvent is attached before ShowDialog,
        /// and ShowDialog blocks this caller until the completion handler closes the window, after
        /// which OperateType goes back to 0.
        /// </summary>
        private void DelMessageWindow()
        {
            this.OperateType = 1;
            _loadWin = new LoadingWindow(TipsType.Delete);
            _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
            _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
            _loadWin.ShowDialog();
            this.OperateType = 0;
        }

        /// <summary>
        /// Runs the DeleteTrack procedure on a background thread named "Delete Thread", so the
        /// loading window stays responsive while tracks are removed.
        /// </summary>
        private void OnDeleteDataEvent()
        {
            System.Threading.Thread loadDataThread = new System.Threading.Thread(delegate()
            {
                // DeleteTrack gets the SelectedTrack list itself and the node type string that
                // selects which media type is deleted.
                _procedure = new DeleteTrack(_ipod, SelectedTrack, _nodeEnum.ToString());
                // All handlers are attached before StartProcedure so that no event raised during
                // the procedure is missed.
                _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                _procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
                _procedure.RemoveCollectionEvent += new AbstractProcedure.RemoveCollectionHandle(procedure_RemoveCollectionEvent);
                _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                _procedure.StartProcedure();

            });
            loadDataThread.Name = "Delete Thread";
            loadDataThread.Start();
        }


        /// <summary>
        /// Can be raised from the worker thread. The text is resolved first, and a non-empty text
        /// is shown in a modal OK window on the UI thread, owned by the loading window when one
        /// exists.
        /// </summary>
        void procedure_ProcedureErrorEvent(string messID, params object[] parms)
        {
            string messageText = getMessageText(messID, parms);
            if (!string.IsNullOrEmpty(messageText))
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    ConfirmWindow win = new ConfirmWindow(ButtonType.Ok, messageText);
                    if (this._loadWin != null)
                    {
                        win.Owner = this._loadWin;
                    }
                    win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    win.ShowDialog();
                }));
            }
        }

        /// <summary>
        /// The text is resolved only for getMessageText's side effect of updating msgWindow; the
        /// returned value is discarded.
        /// </summary>
        void procedure_ProcedureMessageEvent(string messID, params object[] parms)
        {
            getMessageText(messID, parms);

        }

        /// <summary>
        /// Both parameters are ignored; the fixed text is resolved like a resource key and falls
        /// back to itself when no resource has that name.
        /// </summary>
        void procedure_ProductLimitShowEvent(IPod pod, string shareDialogName)
        {
            getMessageText("Delete Track Error.", null);
        }

        /// <summary>
        /// Removes the first row whose track has the given database ID; IDs that match no row are
        /// ignored. Ringtone rows only carry a DBId when ConvertRingtoneDictionaryToTrack matched
        /// them to a device track.
        /// </summary>
        void procedure_RemoveCollectionEvent(long TrackDBID)
        {
            TrackModel track = MediaTrackList.FirstOrDefault(m => m.TrackItem.DBId == TrackDBID);
            if (track != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    MediaTrackList.Remove(track);
                }));

                // After the removal the no-data state is recalculated from the remaining rows.
                if (this.MediaTrackList != null)
                {
                    if (this.MediaTrackList.Count == 0)
                    {
                        this.IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        this.IsHasData = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.IsHasData = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Clears the shared selection snapshot, keeping the list object itself.
        /// </summary>
        private void DisposeData()
        {
            if (SelectedTrack != null)
            {
                SelectedTrack.Clear();
            }
        }

        /// <summary>
        /// Completion handler shared by delete and add-to-playlist. It clears the snapshot,
        /// detaches from _procedure, updates the UI and closes the loading window, which lets the
        /// blocked ShowDialog in DelMessageWindow or AddTracksToPlaylist return.
        /// </summary>
        void procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            DisposeData();
            // Removing a newly created delegate works because delegates with the same target and
            // method compare equal, so each handler attached before StartProcedure is detached
            // here.
            _procedure.ProcedureErrorEvent -= new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
            _procedure.ProcedureMessageEvent -= new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
            _procedure.ProductLimitShowEvent -= new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
            _procedure.RemoveCollectionEvent -= new AbstractProcedure.RemoveCollectionHandle(procedure_RemoveCollectionEvent);
            _procedure.ProcedureCompeleteEvent -= new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
            
            // The UI work runs synchronously on the dispatcher before the plists are rewritten
            // below.
            Application.Current.Dispatcher.Invoke(new Action(delegate()
            {
                if (menuItemModel.ItemCategory == Model.MenuItemCategory.RingTones && SelectedTrack != null)
                {
                    foreach (var item in SelectedTrack)
                    {
                        // Rows are matched to tracks by reference to the same Track object.
                        TrackModel trackModel = MediaTrackList.ToList().Find(p => p.TrackItem == item);
                        if (trackModel != null)
                            MediaTrackList.Remove(trackModel);
                    }

                    if (this.MediaTrackList != null)
                    {
                        if (this.MediaTrackList.Count == 0)
                        {
                            this.IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            this.IsHasData = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.IsHasData = Visibility.Visible;
                    }
                }

                // Statistics are recalculated from the rows that remain.
                SummaryMediaDatas(this.MediaTrackList.Count);
                
                if (this._loadWin != null)
                {
                    _loadWin.Close();
                    _loadWin = null;
                }
            }));

            // For ringtones both device plists are rebuilt from the rows left in the list, split
            // by IsPurchaseFile. Example: remaining rows A (purchased), B and C give a purchased
            // plist listing A and a normal plist listing B and C.
            if (menuItemModel.ItemCategory == Model.MenuItemCategory.RingTones)
            {
                List<Track> ringtoneTrack = new List<Track>();
                foreach (TrackModel item in MediaTrackList)
                {
                    ringtoneTrack.Add(item.TrackItem);
                }
                List<Track> trackList = ringtoneTrack.FindAll(p => p.IsPurchaseFile == true);
                // FindAll returns an empty list rather than null, so a group with no rows still
                // writes a plist whose Ringtones dictionary is empty.
                if (trackList != null)
                {
                    Dictionary<string, object> dict = ConvertTrackToRingtoneDictionary(trackList);
                    if (dict != null)
                    {
                        this.RewriteDeviceRingtonePlist(dict, purchasedRingtonePlistDevicePath);
                    }
                }

                trackList = ringtoneTrack.FindAll(p => p.IsPurchaseFile == false);
                if (trackList != null)
                {
                    Dictionary<string, object> dict = ConvertTrackToRingtoneDictionary(trackList);
                    if (dict != null)
                    {
                        this.RewriteDeviceRingtonePlist(dict, ringtonePlistDevicePath);
                    }
                }
            }

            // The repository is reloaded from the device so later loads and searches see the state
            // after the procedure.
            if (trackRepositroy != null)
            {
                trackRepositroy.InitDeviceMediaData(_ipod);
            }
        }

        /// <summary>
        /// Shows the grid and hides the tiles; it does nothing when the grid is already visible.
        /// </summary>
        private void SwitchMediaViewToGrieViewMethod()
        {
            if (IsGridViewVisiable == Visibility.Collapsed)
            {
                IsGridViewVisiable = Visibility.Visible;
                IsTileViewVisiable = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the tiles and hides the grid; it does nothing when the tiles are already visible.
        /// </summary>
        private void SwitchMediaViewToTileViewMethod()
        {
            if (IsTileViewVisiable == Visibility.Collapsed)
            {
                IsGridViewVisiable = Visibility.Collapsed;
                IsTileViewVisiable = Visibility.Visible;
            }
        }

        /// <summary>
        /// Imports files into the current category. It takes the files from a drop or a file
        /// dialog, asks for registration, runs the import in a modal transfer window, and then
        /// refreshes the repository, artwork and statistics.
        /// </summary>
        public void AddCommandMethod()
        {
            string filter = GetMediaFilter();
            // An empty filter, from GetMediaFilter for this category and device, stops the import
            // before any file is chosen.
            if (string.IsNullOrEmpty(filter))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get Media Filter Error.");
                return;
            }
            string[] filepathes = null;

            // A drop import uses DropFilePathes; when those are null, filepathes stays null and
            // the check below ends the import.
            if (this.IsDropImport)
            {
                if (this.DropFilePathes != null)
                {
                    filepathes = this.DropFilePathes;
                }
            }
            else
            {
                filepathes = ToolsHelperView.FileChooseDialog(filter, true);
            }

            // Nothing chosen: drop handling is turned back on and the method returns.
            if (filepathes == null || filepathes.Count() == 0)
            {
                this.IsAllowDrop = true;
                this.IsDropImport = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Files Is Null.");
                return;
            }
            this.IsAllowDrop = false;

            ProgramValidTools validTools = ProgramValidTools.getInstance();
            // The import runs only when OpenRegisterWindow returns true; otherwise the flags are
            // reset below and nothing is imported.
            bool registeredOk = validTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
            if (registeredOk)
            {
                ImportViewModel transferVM = new ImportViewModel(filepathes,this._menuItem, this._ipod);
                // Each imported track is added to the list as a row through
                // transferVM_ImportTrackCompletedEvent while the import runs.
                transferVM.ImportTrackCompletedEvent += new ImportViewModel.ImportTrackCompletedHandler(transferVM_ImportTrackCompletedEvent);

                TransferWindow transferWin = new TransferWindow();
                MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                // The window Tag uses the serial of the main window's current device when that
                // device is known.
                if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                {
                    transferWin.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                transferWin.DataContext = transferVM;
                TransferUI.View.MainWindow mainWin = MainViewManager.getInstence().MainWindowObject;
                if (mainWin != null)
                {
                    transferWin.Owner = mainWin;
                }
                transferWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the transfer window closes, so the refresh steps below
                // run after the import has ended.
                transferWin.ShowDialog();

                transferVM.ImportTrackCompletedEvent -= new ImportViewModel.ImportTrackCompletedHandler(transferVM_ImportTrackCompletedEvent);
                if (this.IsDropImport)
                     this.DropFilePathes = null;

                // The repository is reloaded from the device so it includes the imported tracks.
                if (trackRepositroy != null)
                {
                    trackRepositroy.InitDeviceMediaData(_ipod);
                }

                // Artwork is refreshed on its own thread with false passed through to
                // RefreshArtWork.
                RefreshMediaArtwork(false);

                // Statistics are recomputed from the row count, which now includes the rows added
                // during the import.
                SummaryMediaDatas(MediaTrackList.Count);

                TransferHelper.OpenResultWindow(false);
            }
            // These resets run whether or not registration succeeded.
            this.IsAllowDrop = true;
            this.IsDropImport = false;
            filepathes = null;
            // Forces a garbage collection once the path array is released.
            System.GC.Collect();
        }

        /// <summary>
        /// Starts an unnamed thread that refreshes the device artwork and then runs the tile view's
        /// scroll handler with null arguments, so nothing here waits for the refresh.
        /// </summary>
        private void RefreshMediaArtwork(bool isNotReadDB)
        {
            Thread reinitThread = new Thread(delegate()
            {
                if (_ipod != null)
                {
                    _ipod.RefreshArtWork(isNotReadDB);
                    if (mediaControl != null)
                    {
                        mediaControl.MediaTileView_ScrollChanged(null, null);
                    }
                }
            });
            reinitThread.Start();
        }

        /// <summary>
        /// Called for each imported track. A null track is ignored; otherwise a new row is added on
        /// the UI thread and the no-data state is recalculated.
        /// </summary>
        public void transferVM_ImportTrackCompletedEvent(Track track)
        {
            if (track != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    TrackModel trackModel = new TrackModel(track);
                    MediaTrackList.Add(trackModel);
                    if (this.MediaTrackList != null)
                    {
                        if (this.MediaTrackList.Count == 0)
                        {
                            this.IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            this.IsHasData = Visibility.Collapsed;
                        }
                    }
                }));

            }
        }

        /// <summary>
        /// Builds the file dialog filter from the current category and whether the device supports
        /// video.
        /// </summary>
        public string GetMediaFilter()
        {
            bool isSupportVideo = this._ipod.DeviceInfo.IsSupportVideo;
            string filter = ToolsHelperView.GetMediaFilter(_menuItem, isSupportVideo);
            
            return filter;
        }

        /// <summary>
        /// Opens the modal refresh loading window; OnLoadDataEvent is attached before ShowDialog
        /// and performs the reload.
        /// </summary>
        private void RefreshCommandMethod()
        {
            _loadWin = new LoadingWindow(TipsType.Refresh);
            _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
            _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
            _loadWin.ShowDialog();
        }

        /// <summary>
        /// Reloads on a background thread: the repository is refreshed from the device, then the
        /// rows are rebuilt for the current category, then the loading window is closed and
        /// detached on the UI thread.
        /// </summary>
        public void OnLoadDataEvent()
        {
            System.Threading.Thread loadDataThread = new System.Threading.Thread(delegate()
            {
                trackRepositroy.RefreshData(_ipod);

                this.SwitchMediaDataContent();

                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate()
                {
                    if (this._loadWin != null)
                    {
                        this._loadWin.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                        this._loadWin.Close();
                        this._loadWin = null;
                    }
                    // The damage dialog appears only after the loading window has closed, and only
                    // when the device reports a damaged media database.
                    if(CheckedMediaDamage()){
                        DataBaesDamageMessage();
                    }
                }));


            });
            loadDataThread.Start();

            return;
        }

        /// <summary>
        /// Returns the count last stored by SummaryMediaDatas.
        /// </summary>
        public override int GetExportCount()
        {
            return menuItemModel.CountNumber;
        }

        /// <summary>
        /// 导出当前列表的所有文件
        /// </summary>
        public override void ExportAllToPc()
        {
            // Runs on the calling thread. It exports the rows now in MediaTrackList, which after a
            // search are only the matches, into the SingleTransfer export folder for this
            // category.
            ToolsHelper.SysLog.LogMessager.WriteInfo("runing message:exportAllToPc now");
            if (MediaTrackList != null && MediaTrackList.Count > 0)
            {
                List<Track> trackList = new List<Track>();
                foreach (TrackModel item in MediaTrackList)
                {
                    trackList.Add(item.TrackItem);
                }

                if (trackList != null && trackList.Count > 0)
                {
                    SingleTransfer _bgTransObj = SingleTransfer.GetInstance();
                    // If a stop was already requested, every track is recorded as skipped and
                    // nothing is copied.
                    if (_bgTransObj.IsBreak)
                    {
                        foreach (var track in trackList)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(track.Title);
                        }

                        return;
                    }
                    else
                    {
                        //通知单向传输界面　有新的传输请求. 需要重置视图. 
                        string currTitle = string.Format(LanguageResManager.GetResourceValue("Common_id_17"), menuItemModel.MenuItemName);
                        // The state is reported with the Music category whatever category this
                        // view shows.
                        _bgTransObj.OnCurrentState(currTitle,MenuItemCategory.Music);

                        _bgTransObj.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_0"));

                        string exportPath = _bgTransObj.GetExportPath(menuItemModel.ItemCategory);

                        ToolsHelper.SysLog.LogMessager.WriteInfo("Compute Drive Free Size");
                        // The free-space check uses the total byte count of all tracks; when space
                        // is short a message is shown and nothing is copied.
                        bool isHasSpace = ToolsHelperView.CheckDriveFreeSpace(exportPath, trackList.Sum(t => t.FileSize.ByteCount));
                        if (isHasSpace)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Export directory:" + exportPath);
                            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export all music to pc " + menuItemModel.MenuItemName + ", " + SelectedTrack.Count() + " Items-------------------------");
                            string nextTitle = "";
                            foreach (var track in trackList)
                            {
                                try
                                {
                                    nextTitle = track.GetDisplayName();
                                    _bgTransObj.OnprogressMessage(nextTitle);

                                    string currEcexcuteFileName = nextTitle;
                                    // A stop requested during the loop turns each remaining item
                                    // into a skip, while the loop still counts it as completed.
                                    if (_bgTransObj.IsBreak)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(currEcexcuteFileName);
                                    }
                                    else
                                    {

                                        // Backslashes in the device file path are turned into
                                        // forward slashes before the path is combined with the
                                        // drive letter.
                                        string devicePath = Path.Combine(_ipod.DriveLetter, track.FilePath.Replace("\\", "/"));
                                        string ext = Path.GetExtension(track.FilePath);
                                        // The target name comes from the sanitised title, and an
                                        // empty result becomes "unknow". Example: title "Intro"
                                        // with a file path ending in ".m4a" gives
                                        // exportPath\Intro.m4a.
                                        string safeName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(track.Title);
                                        if (string.IsNullOrEmpty(safeName))
                                        {
                                            safeName = "unknow";
                                        }
                                        string destFullPath = ext == null ? Path.Combine(exportPath, safeName) : Path.Combine(exportPath, safeName + ext);

                                        //获取不重名文件
                                        if (File.Exists(destFullPath))
                                        {
                                            // GetNewFileName receives the folder, base name and
                                            // extension so an existing file is not overwritten.
                                            destFullPath = ToolsHelperView.GetNewFileName(exportPath, safeName, ext);
                                        }

                                        // currTransfer is the text FileSystem_FileCopyProgress
                                        // prefixes to each percentage, so it is set before the
                                        // copy starts.
                                        currTransfer = LanguageResManager.GetResourceValue("mediaView_id_1") + currEcexcuteFileName;
                                        _bgTransObj.OnStepChangedMessage(currTransfer);
                                        if (_ipod.FileSystem.FileExists(devicePath))
                                        {
                                            // The progress handler is attached only around this
                                            // item's copy and detached right after it.
                                            _ipod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                            _ipod.FileSystem.CopyFileFromDevice(devicePath, destFullPath);
                                            _ipod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                        }
                                        else
                                        {
                                            ToolsHelper.SysLog.LogMessager.WriteInfo("export item not exist on the device:" + devicePath);
                                            // A track whose file is missing on the device is
                                            // recorded as failed with the not-existed reason.
                                            ResultDataManager.getInstence().AddFailedToCollection(track.Title, "MSG_TranResult_Failed_Not_Existed");
                                        }

                                    }

                                }
                                catch (Exception ex)
                                {
                                    // Any exception marks the item as failed under its SrcFilePath
                                    // and logs it, and the loop goes on with the next track.
                                    ResultDataManager resultManager = ResultDataManager.getInstence();
                                    resultManager.AddFailedToCollection(track.SrcFilePath);
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("export file error:" + ex.ToString());
                                }

                                // Each track counts as completed whether it was copied, skipped or
                                // failed.
                                _bgTransObj.OneItemCompleted(nextTitle);
                                // The loop stops once SingleTransfer's completed count reaches its
                                // total.
                                if (_bgTransObj.CurrentItems == _bgTransObj.TotalItems)
                                {
                                    //超出免费数量
                                    break;
                                }
                                _bgTransObj.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_2"));
                            }

                            ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export all meida to pc succeed!");
                        }
                        else
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo(LanguageResManager.GetResourceValue("Common_id_16"));

                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                            return;
                        }
                    }
                }
            }
        }

        public override void ExportAllToItunes()
        {
            // Exports every row now in the list into an Artist\Album folder tree under the default
            // iTunes export path and adds each copied file to the iTunes library, on the calling
            // thread.
            if (MediaTrackList != null && MediaTrackList.Count > 0)
            {
                List<Track> trackList = new List<Track>();
                foreach (TrackModel item in MediaTrackList)
                {
                    trackList.Add(item.TrackItem);
                }

                if (trackList != null && trackList.Count > 0)
                {
                    SingleTransfer _bgTransObj = SingleTransfer.GetInstance();
                    // A stop requested before the start records every track as skipped and
                    // returns.
                    if (_bgTransObj.IsBreak)
                    {
                        foreach (var track in trackList)
                        {
                            ResultDataManager.getInstence().AddSkipToCollection(track.Title);
                        }
                        return;
                    }
                    else
                    {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export All media to iTunes");
                            //通知单向传输界面　有新的传输请求. 需要重置视图. 
                            string currTitle = string.Format(LanguageResManager.GetResourceValue("Common_id_17"), menuItemModel.MenuItemName);
                            _bgTransObj.OnCurrentState(currTitle,MenuItemCategory.Music);

                        _bgTransObj.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_0"));

                        // The root folder is the default iTunes export path plus the category's
                        // menu name, created if missing.
                        string iTunesTransPath = Path.Combine(ToolsHelperView.ExportDefaultiTunesPath(), menuItemModel.MenuItemName);
                        if (!Directory.Exists(iTunesTransPath))
                        {
                            Directory.CreateDirectory(iTunesTransPath);
                        }

                        TrackCOM iTunesManager = new TrackCOM();
                        //最小化iTun绐关  
                        if (iTunesManager.SetiTunesWindowMinmized())
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Compute Drive Free Size");
                            // The free-space check covers the total size of all tracks against the
                            // iTunes export folder.
                            bool spaceEnough = ToolsHelperView.CheckDriveFreeSpace(iTunesTransPath, trackList.Sum(t => t.FileSize.ByteCount));
                            if (spaceEnough)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Start Content to iTunes");
                                string nextTitle = "";
                                foreach (var track in trackList)
                                {
                                    try
                                    {
                                        nextTitle = track.GetDisplayName();
                                        _bgTransObj.OnprogressMessage(nextTitle);

                                        if (_bgTransObj.IsBreak)
                                        {
                                            ResultDataManager.getInstence().AddSkipToCollection(nextTitle);
                                        }
                                        else
                                        {

                                            // An empty artist uses a placeholder from the
                                            // resources. The name is sanitised and cut to 30
                                            // characters; for example, a 45-character artist name
                                            // keeps its first 30.
                                            string artistName = string.IsNullOrEmpty(track.Artist) ? LanguageResManager.GetResourceValue("mediaView_id_3") : track.Artist;
                                            artistName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(artistName);
                                            if (artistName.Length > 30)
                                            {
                                                artistName = artistName.Substring(0, 30);
                                            }

                                            string artistFloder = Path.Combine(iTunesTransPath, artistName);
                                            // The album folder follows the same rules: a resource
                                            // placeholder for empty values, sanitised, at most 30
                                            // characters.
                                            string albumName = string.IsNullOrEmpty(track.Album) ? LanguageResManager.GetResourceValue("mediaView_id_4") : track.Album;
                                            albumName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(albumName);
                                            if (albumName.Length > 30)
                                            {
                                                albumName = albumName.Substring(0, 30);
                                            }

                                            // The album folder sits under the artist folder and is
                                            // created on demand.
                                            string exportFolderPath = exportFolderPath = Path.Combine(artistFloder, albumName);
                                            if (!Directory.Exists(exportFolderPath))
                                            {
                                                Directory.CreateDirectory(exportFolderPath);
                                            }
                                            string devicePath = Path.Combine(_ipod.DriveLetter, track.FilePath.Replace("\\", "/"));
                                            string ext = Path.GetExtension(track.FilePath);
                                            string safeName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(track.Title);
                                            if (string.IsNullOrEmpty(safeName))
                                            {
                                                safeName = "unknow";
                                            }
                                            // The file name is also cut to 30 characters before
                                            // the extension is appended, so a 40-character title
                                            // with ".m4a" gives 30 characters plus ".m4a".
                                            if (safeName.Length > 30)
                                            {
                                                safeName = safeName.Substring(0, 30);
                                            }
                                            string destFullPath = ext == null ? Path.Combine(exportFolderPath, safeName) : Path.Combine(exportFolderPath, safeName + ext);

                                            //获取不重名文件
                                            if (File.Exists(destFullPath))
                                            {
                                                destFullPath = ToolsHelperView.GetNewFileName(exportFolderPath, safeName, ext);
                                            }

                                            // The copy runs only when the chosen target path is
                                            // free.
                                            if (!File.Exists(destFullPath))
                                            {
                                                currTransfer = LanguageResManager.GetResourceValue("mediaView_id_1") + nextTitle;
                                                _bgTransObj.OnStepChangedMessage(currTransfer);
                                                if (_ipod.FileSystem.FileExists(devicePath))
                                                {
                                                    // A track whose title is already in the iTunes
                                                    // library is not copied; it is recorded under the
                                                    // skipped-existed reason.
                                                    if (!iTunesManager.CheckTrackIsExistiTunesLib(track.Title))
                                                    {
                                                        _ipod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                                        _ipod.FileSystem.CopyFileFromDevice(devicePath, destFullPath);
                                                        _ipod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                                        // The file is added to the iTunes library with
                                                        // album, artist and play count only after it
                                                        // actually exists on disk.
                                                        if (File.Exists(destFullPath))
                                                        {
                                                            iTunesManager.AddFileToiTunesLib(destFullPath, track.Album, track.Artist, track.PlayCount);
                                                        }
                                                        else
                                                        {
                                                            ToolsHelper.SysLog.LogMessager.WriteInfo("-----error----:export to iTunes fail while copy file");
                                                            ResultDataManager.getInstence().AddFailedToCollection(safeName, "MSG_TranResult_Failed_Not_Existed");
                                                            ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} notExist!", track.FilePath));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        string trackName = track != null ? track.Title : "Unkonw";
                                                        ResultDataManager.getInstence().AddFailedToCollection(trackName, "MSG_TranResult_Skiped_Existed");
                                                        ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} already Exist!", track.FilePath));
                                                    }
                                                }
                                                else
                                                {
                                                    // A file missing on the device is recorded as failed
                                                    // under the sanitised name.
                                                    ResultDataManager.getInstence().AddFailedToCollection(safeName, "MSG_TranResult_Failed_Not_Existed");
                                                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} notExist!", track.FilePath));
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ResultDataManager resultManager = ResultDataManager.getInstence();
                                        resultManager.AddFailedToCollection(track.SrcFilePath);
                                        ToolsHelper.SysLog.LogMessager.WriteInfo("export file error:" + ex.Message.ToString());
                                    }
                                    // Each track counts as completed, and the loop stops once the
                                    // completed count reaches the total.
                                    _bgTransObj.OneItemCompleted(nextTitle);
                                    if (_bgTransObj.CurrentItems == _bgTransObj.TotalItems)
                                    {
                                        //超出免费数量
                                        break;
                                    }
                                    _bgTransObj.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_2") + nextTitle);
                                }

                                ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export all media to itunes over!");

                            }
                            else
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo(LanguageResManager.GetResourceValue("Common_id_16"));
                                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                                return;
                            }
                        }
                    }
                }
            }
        }


        public override void SearchData(string searchString)
        {
            // The search text is trimmed before it is stored, so a text of only spaces counts as
            // empty.
            SearchString = searchString.Trim();
            
            // The loading window opens only when CheckIsSearch decides that the rows need
            // rebuilding.
            if (CheckIsSearch())
            {
                // The Delete tips type is used, but its text is replaced by the search tip before
                // the window is shown.
                _loadWin = new LoadingWindow(TipsType.Delete);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                string tips = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadWin.SetLoadingTips(tips);
                _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
                _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSearchMediaData);
                _loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// Returns whether a search pass is worth running. With an empty search text it returns
        /// true only when the row count differs from the repository count (for example, 5 rows
        /// against 40 after an earlier filter). With a non-empty text it needs at least one
        /// repository row.
        /// </summary>
        private bool CheckIsSearch()
        {
            bool isHasData = false;

            int trackModelCount = trackRepositroy.TrackModelList.Count;
            if (string.IsNullOrEmpty(SearchString))
            {
                if (this.MediaTrackList.Count != trackModelCount)
                {
                    isHasData = true;
                }
                else
                {
                    isHasData = false;
                }
            }
            else
            {
                if (trackRepositroy.TrackModelList == null || trackRepositroy.TrackModelList.Count == 0)
                {
                    isHasData = false;
                }
                else
                {
                    isHasData = true;
                }
            }

            return isHasData;
        }

        /// <summary>
        /// Rebuilds the rows on a background thread from the repository or the ringtone plists,
        /// filtered by SearchString, then updates the statistics and closes the loading window on
        /// the UI thread.
        /// </summary>
        private void OnSearchMediaData()
        {
            System.Threading.Thread ThreadSearch = new System.Threading.Thread(delegate()
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.MediaTrackList.Clear();
                }));


                int totalCount = 0;
                // An empty search restores the full list for the category.
                if (string.IsNullOrEmpty(this.SearchString))
                {
                    trackRepositroy.GetTrackListByMediaType(this._nodeEnum.ToString());
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var item in trackRepositroy.TrackModelList)
                        {
                            MediaTrackList.Add(item);
                        }
                    }));
                    // For ringtones the repository rows just added are cleared again and replaced
                    // with the plist-based rows.
                    if (_menuItem == Model.MenuItemCategory.RingTones)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.MediaTrackList.Clear();
                        }));

                        List<Track> ringTones = this.ReadRingtonePlist();
                        if (ringTones != null)
                        {
                            foreach (var item in ringTones)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    TrackModel track = new TrackModel(item);
                                    track.ArtworkImg = this.DefaultArtworkImage;
                                    this.MediaTrackList.Add(track);
                                }));
                            }
                            totalCount = ringTones.Count;
                        }
                    }
                    else
                    {
                        // For other categories the total is the whole repository list count.
                        totalCount = trackRepositroy.TrackModelList != null ? trackRepositroy.TrackModelList.Count : 0;
                    }
                }
                else
                {
                    trackRepositroy.GetTrackListByMediaType(this._nodeEnum.ToString());

                    // The match is a case-insensitive substring test on name, artist or album.
                    // Example: "love" matches a row named "Lovely Day" or one whose artist is
                    // "Courtney Love".
                    List<TrackModel> FindTracks = trackRepositroy.TrackModelList.FindAll(t => t.Name.ToLower().Contains(SearchString.ToLower())
                        || t.Artist.ToLower().Contains(SearchString.ToLower()) || t.AlbumName.ToLower().Contains(SearchString.ToLower()));

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var item in FindTracks)
                        {
                            MediaTrackList.Add(item);
                        }
                    }));
                    if (_menuItem == Model.MenuItemCategory.RingTones)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.MediaTrackList.Clear();
                        }));

                        List<Track> ringTones = this.ReadRingtonePlist();
                        // Ringtone rows are built on the UI thread into a local list, then
                        // filtered with the same rule as other tracks before being shown.
                        List<TrackModel> FindRingTones = new List<TrackModel>();
                        if (ringTones != null)
                        {
                            foreach (var item in ringTones)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    TrackModel track = new TrackModel(item);
                                    track.ArtworkImg = this.DefaultArtworkImage;
                                    FindRingTones.Add(track);
                                }));
                            }
                            // totalCount is every ringtone read, not just the matches, so
                            // CountNumber keeps the category total.
                            totalCount = ringTones.Count;
                        }
                        FindRingTones = FindRingTones.FindAll(t => t.Name.ToLower().Contains(SearchString.ToLower())
                        || t.Artist.ToLower().Contains(SearchString.ToLower()) || t.AlbumName.ToLower().Contains(SearchString.ToLower()));
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (var item in FindRingTones)
                            {
                                MediaTrackList.Add(item);
                            }
                        }));
                    }
                    else
                    {
                        totalCount = trackRepositroy.TrackModelList != null ? trackRepositroy.TrackModelList.Count : 0;
                    }
                }

                // The no-data state follows whether any row matched.
                if (this.MediaTrackList != null)
                {
                    if (this.MediaTrackList.Count == 0)
                    {
                        this.IsHasData = Visibility.Visible;
                    }
                    else
                    {
                        this.IsHasData = Visibility.Collapsed;
                    }
                }

                // The statistics use the category total while the shown row count is the filtered
                // one, and then the loading window is closed.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SummaryMediaDatas(totalCount);

                    if (this._loadWin != null)
                    {
                        _loadWin.Close();
                    }
                }));
            });
            ThreadSearch.Start();
        }


        /// <summary>
        /// Returns the Track behind every row now shown, in row order; the list is empty when no
        /// rows exist.
        /// </summary>
        public List<Track> CollectTrackDatas()
        {

            List<Track> mediaTrackList = new List<Track>();
            foreach (var item in this.MediaTrackList)
            {
                mediaTrackList.Add(item.TrackItem);
            }

            return mediaTrackList;
        }

        /// <summary>
        /// 获取选择列表
        /// </summary>
        /// <returns></returns>
        public List<Track> CollectSelectTrackDatas()
        {
            // Returns null, not an empty list, when nothing is selected, so callers must check for
            // null.
            var selectTracksList = this.MediaTrackList.Where(m => m.IsSelected);
            if (selectTracksList == null || selectTracksList.Count() == 0)
            {
                return null;
            }
            List<Track> trackList = new List<Track>();
            foreach (TrackModel item in selectTracksList)
            {
                trackList.Add(item.TrackItem);
            }
            return trackList;
        }

        /// <summary>
        /// read ringtones plist file on  device and convert to trackList
        /// </summary>
        /// <returns></returns>
        public List<Track> ReadRingtonePlist()
        {
            // Copies both device plists into the per-device temp folder first; the PC paths it
            // sets are what the checks below use.
            CopyRingtonePlistToTempleFolder();

            List<Track> trackList = new List<Track>();
            if (File.Exists(ringtonePlistPcPath))
            {
                object plistDict = null;
                try
                {
                    // Only IOException is caught and treated as a corrupt or unreadable plist;
                    // other exceptions from the reader reach the caller.
                    plistDict =  ToolsHelper.Plist.PListReadWrite.readPlist(ringtonePlistPcPath);
                }
                catch (System.IO.IOException e)
                {
                    plistDict = null;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("ringtone plist corrupted! or IOex:" + e.ToString());
                }
                // The plist root must be a dictionary; any other root type is logged and ignored.
                if (plistDict != null && plistDict is Dictionary<string, object>)
                {
                    Dictionary<string, object> dict = plistDict as Dictionary<string, object>;
                    trackList = this.ConvertRingtoneDictionaryToTrack(dict);
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Read ringtone Plist Is Error.");
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ringtone plist not exist.");
            }

            // Purchased ringtones are appended after the non-purchased ones, so the list order is
            // normal entries first.
            if (File.Exists(purchasedRingtonePlistPcPath))
            {
                object plistDict = null;
                try
                {
                    plistDict =  ToolsHelper.Plist.PListReadWrite.readPlist(purchasedRingtonePlistPcPath);
                }
                catch (System.IO.IOException e)
                {
                    plistDict = null;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("ringtone plist corrupted! or IOex:" + e.ToString());
                }
                if (plistDict != null && plistDict is Dictionary<string, object>)
                {
                    Dictionary<string, object> dict = plistDict as Dictionary<string, object>;
                    if (dict != null)
                    {
                        trackList.AddRange(this.ConvertRingtoneDictionaryToTrack(dict));
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Read ringtone Plist Is Error.");
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ringtone plist not exist.");
            }

            return trackList;
        }

        
        /// <summary>
        /// Turns a ringtone plist dictionary into Track objects. Each entry's file name is the key
        /// and its metadata is the value; only entries whose file exists on the device and whose
        /// size fits a UInt32 are returned.
        /// </summary>
        public List<Track> ConvertRingtoneDictionaryToTrack(Dictionary<string, object> dict)
        {
            // The repository is created on demand, which lets this method run even before
            // InitMediaData has been called.
            if (trackRepositroy == null)
            {
                trackRepositroy = new TrackRepository();
                trackRepositroy.InitDeviceMediaData(_ipod);

            }
            List<Track> tracksOnDevice = null;
            if (trackRepositroy.SourceTracks != null)
            {
                // Device ringtone tracks whose files exist are kept for matching database IDs onto
                // the plist entries below.
                tracksOnDevice = trackRepositroy.SourceTracks.FindAll(p=> p.MediaType == MediaType.Ringtone && p.FileIsExist).ToList();
            }

            List<Track> trackList = new List<Track>();

            // The dictionary must contain a "Ringtones" key, because the indexer throws
            // KeyNotFoundException when it is missing.
            Dictionary<string, object> ringtonelist = dict["Ringtones"] == null ? null : (Dictionary<string, object>)dict["Ringtones"];
            if (ringtonelist != null)
            {
                foreach (string fileName in ringtonelist.Keys)
                {
                    // Each entry value is cast to a dictionary; a value of another type throws
                    // InvalidCastException.
                    Dictionary<string, object> ringtoneDict = (Dictionary<string, object>)ringtonelist[fileName];
                    if (ringtoneDict != null)
                    {
                        Track track = new Track();
                        foreach (KeyValuePair<string, object> obj in ringtoneDict)
                        {
                            // Keys are compared in lower case, so "Total Time" and "total time"
                            // are treated the same.
                            if (obj.Key.ToLower() == "album")
                            {
                                track.Album = obj.Value != null ? (string)obj.Value : "";
                            }
                            else if (obj.Key.ToLower() == "artist")
                            {
                                track.Artist = obj.Value != null ? (string)obj.Value : "";
                            }
                            else if (obj.Key.ToLower() == "guid")
                            {
                                track.GUID = obj.Value != null ? (string)obj.Value : "";
                            }
                            else if (obj.Key.ToLower() == "genre")
                            {
                                track.Genre = obj.Value != null ? (string)obj.Value : "";
                            }
                            else if (obj.Key.ToLower() == "name")
                            {
                                track.Title = obj.Value != null ? (string)obj.Value : "";
                            }
                            else if (obj.Key.ToLower() == "pid")
                            {
                                // The persistent ID is kept as its string form;
                                // ConvertTrackToRingtoneDictionary parses it back to a long.
                                track.PersistentID = obj.Value != null ? obj.Value.ToString() : "";
                            }
                            else if (obj.Key.ToLower() == "purchased")
                            {
                                // The Purchased flag also decides the folder. Example: key
                                // "ABCD.m4r" with Purchased true gives "/Purchases/ABCD.m4r", and
                                // with false gives "/iTunes_Control/Ringtones/ABCD.m4r".
                                track.IsPurchaseFile = obj.Value != null ? (bool)obj.Value : false;
                                if (!track.IsPurchaseFile)
                                {
                                    track.FilePath = "/iTunes_Control/Ringtones/" + fileName;
                                }
                                else
                                {
                                    track.FilePath = "/Purchases/" + fileName;
                                }
                            }
                            else if (obj.Key.ToLower() == "total time")
                            {
                                try
                                {
                                    // The total time value is converted to UInt32; a conversion
                                    // failure is logged and the track keeps no length.
                                    uint length = Convert.ToUInt32(obj.Value);
                                    track.Length = new CalrivioPodLib.DataTypes.IPodTrackLength(length);
                                }
                                catch (Exception e)
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("convert ringtone error:" + e.ToString());
                                }
                            }
                        }

                        // The ContainsKey check is case-sensitive; an entry without an exact
                        // "Purchased" key is placed in the non-purchased folder.
                        if(!ringtoneDict.ContainsKey("Purchased"))
                        {
                            track.FilePath = "/iTunes_Control/Ringtones/" + fileName;
                        }

                        // The DBId is copied from the first device ringtone whose file path is
                        // contained in this entry's path; entries with no match keep their default
                        // DBId.
                        Track tempTrack = tracksOnDevice != null ? tracksOnDevice.Find(p => track.FilePath.Contains(p.FilePath)) : null;
                        if (tempTrack != null)
                        {
                            track.DBId = tempTrack.DBId;
                        }
                        track.MediaType = MediaType.Ringtone;


                        // The device path is built by plain concatenation of the drive letter and
                        // the slash-normalised file path.
                        string deviceFilePath = _ipod.DriveLetter + track.FilePath.Replace("\\", "/");
                        if (_ipod.FileSystem.FileExists(deviceFilePath))//compute file size and check is exist or not
                        {
                            track.FileIsExist = true;
                            long ringtoneSize = _ipod.FileSystem.GetFileLength(deviceFilePath);
                            try
                            {
                                // A file longer than UInt32.MaxValue bytes makes Convert.ToUInt32
                                // throw OverflowException, and that entry is dropped.
                                UInt32 fileSize = Convert.ToUInt32(ringtoneSize);
                                track.FileSize = new CalrivioPodLib.DataTypes.IPodTrackSize(fileSize);
                                trackList.Add(track);
                                continue;
                            }
                            catch (Exception e)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo("convert ringtone size fail:" + e.ToString());
                                continue;
                            }
                        }
                        // A ringtone whose file is missing is marked FileIsExist = false and is
                        // not added to the result.
                        track.FileIsExist = false;
                        
                    }
                }
            }
            return trackList;
        }

        /// <summary>
        /// Builds the plist dictionary for a list of ringtone tracks, the reverse of
        /// ConvertRingtoneDictionaryToTrack. A null list gives null, and an empty list gives a root
        /// with an empty "Ringtones" dictionary.
        /// </summary>
        public Dictionary<string, object> ConvertTrackToRingtoneDictionary(List<Track> ringtoneTracks)
        {
            if (ringtoneTracks == null)
            {
                return null;
            }

            Dictionary<string, object> dict = new Dictionary<string, object>();
            Dictionary<string, object> ringtonelist = new Dictionary<string, object>();
            foreach (Track track in ringtoneTracks)
            {
                Dictionary<string, object> ringtoneDict = new Dictionary<string, object>();

                // Text fields are written only when non-empty, so empty album, artist, GUID, genre
                // or name values leave their keys out.
                if (!string.IsNullOrEmpty(track.Album))
                {
                    ringtoneDict.Add("Album", track.Album);
                }
                if (!string.IsNullOrEmpty(track.Artist))
                {
                    ringtoneDict.Add("Artist", track.Artist);
                }
                if (!string.IsNullOrEmpty(track.GUID))
                {
                    ringtoneDict.Add("GUID", track.GUID);
                }
                if (!string.IsNullOrEmpty(track.Genre))
                {
                    ringtoneDict.Add("Genre", track.Genre);
                }
                // "Media Kind", "Protected Content" and "Purchased" are always written, whatever
                // the track holds.
                ringtoneDict.Add("Media Kind", "ringtone");
                if (!string.IsNullOrEmpty(track.Title))
                {
                    ringtoneDict.Add("Name", track.Title);
                }
                if (!string.IsNullOrEmpty(track.PersistentID))
                {
                    // The stored persistent ID string is parsed as a long; text that does not
                    // parse makes Convert.ToInt64 throw FormatException.
                    long persistentID = Convert.ToInt64(track.PersistentID);
                    ringtoneDict.Add("PID", persistentID);
                }
                ringtoneDict.Add("Protected Content", false);
                ringtoneDict.Add("Purchased", track.IsPurchaseFile);
                if (track.Length != null)
                    ringtoneDict.Add("Total Time", track.Length.MilliSeconds);

                // The entry key is the file name of the track path, so "/Purchases/ABCD.m4r"
                // becomes "ABCD.m4r"; two tracks with the same file name make Add throw
                // ArgumentException.
                ringtonelist.Add(Path.GetFileName(track.FilePath), ringtoneDict);
            }

            dict.Add("Ringtones", ringtonelist);
            return dict;
        }

        /// <summary>
        /// PC copies of the two device plists; CopyRingtonePlistToTempleFolder sets them and
        /// ReadRingtonePlist reads them.
        /// </summary>
        private string ringtonePlistPcPath = string.Empty;
        private string purchasedRingtonePlistPcPath = string.Empty;
        /// <summary>
        /// Copies each device ringtone plist that exists into the per-device temp folder, replacing
        /// any earlier copy. The two copies get different names so they don't overwrite each other;
        /// an IOException is logged and stops the remaining copies.
        /// </summary>
        public void CopyRingtonePlistToTempleFolder()
        {
            string deviceRingtonePath =ringtonePlistDevicePath;
            string deviceRingtonePurchasedPath = purchasedRingtonePlistDevicePath;
            string tempPath = GetTempFilePath();
            ringtonePlistPcPath = Path.Combine(tempPath, "Ringtones.plist");
            purchasedRingtonePlistPcPath = Path.Combine(tempPath, "PurchasedRingtone.plist");
            
            try
            {
                if (_ipod.FileSystem.FileExists(deviceRingtonePath))
                {
                    if (File.Exists(ringtonePlistPcPath))
                    {
                        File.Delete(ringtonePlistPcPath);
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(ringtonePlistPcPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(ringtonePlistPcPath));
                    }
                    _ipod.FileSystem.CopyFileFromDevice(deviceRingtonePath, ringtonePlistPcPath);
                }
                if (_ipod.FileSystem.FileExists(deviceRingtonePurchasedPath))
                {
                    if (File.Exists(purchasedRingtonePlistPcPath))
                    {
                        File.Delete(purchasedRingtonePlistPcPath);
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(purchasedRingtonePlistPcPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(purchasedRingtonePlistPcPath));
                    }
                    _ipod.FileSystem.CopyFileFromDevice(deviceRingtonePurchasedPath, purchasedRingtonePlistPcPath);
                }
            }
            catch (System.IO.IOException e)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Copy ringtone plist error:" + e.ToString());
            }
        }

        /// <summary>
        /// Returns the RingtoneTemp folder under the program temp path for this device's serial
        /// number, creating it if needed. With no device a new GUID without hyphens is used
        /// instead, so each such call gets a fresh folder.
        /// </summary>
        private string GetTempFilePath()
        {
            string serialNumber = "";
            if (_ipod == null)
            {
                serialNumber = Guid.NewGuid().ToString();
                serialNumber = serialNumber.Replace("-", "");
            }
            else
            {
                serialNumber = _ipod.DeviceInfo.SerialNumber;
            }

            string desktopPath = ToolsHelper.Tool.CommonTools.GetProgramTempPath(serialNumber);
            desktopPath = Path.Combine(desktopPath, "RingtoneTemp");
            if (!Directory.Exists(desktopPath))
            {
                Directory.CreateDirectory(desktopPath);
            }
            return desktopPath;
        }


        /// <summary>
        /// rewrite ringtone plist file to pc path temp
        /// </summary>
        /// <param name="plistDict"></param>
        /// <param name="ringtoneDevicePath"></param>
        /// <returns></returns>
        public bool RewriteDeviceRingtonePlist(Dictionary<string, object> plistDict, string ringtoneDevicePath)
        {
            // Writes the dictionary as a binary plist to the system temp folder, then replaces the
            // device file with it. Returns false for null input, for a write that produced no
            // file, or for any exception.
            if (plistDict == null)
            {
                return false;
            }

            string plistPcPath = Path.GetTempPath();
            // The same temp file name is used for both device plists, and it is deleted before
            // each write.
            string plitPath = Path.Combine(plistPcPath, "Ringtones.plist");
            try
            {
                if (File.Exists(plitPath))
                {
                    File.Delete(plitPath);
                }
                ToolsHelper.Plist.PListReadWrite.writeBinary(plistDict, plitPath);
                if (!File.Exists(plitPath))
                {
                    return false;
                }
                // The existing device file is deleted before the copy; with no device the method
                // still returns true once the temp file is written.
                if (_ipod != null)
                {
                    if (_ipod.FileSystem.FileExists(ringtoneDevicePath))
                    {
                        _ipod.FileSystem.DeleteFile(ringtoneDevicePath);
                    }
                    _ipod.FileSystem.CopyFileToDevice(plitPath, ringtoneDevicePath);
                }

            }
            catch (Exception)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("rewrite ringtone plist fail!");
                return false;
            }

            return true;
        }


        /// <summary>
        /// open details window by current selected.
        /// </summary>
        public void OpenDetailsWindow()
        {
            // Opens the details window for the first selected row, and blocks until it closes; the
            // command's CanExecute makes sure a row is selected.
            TrackModel trackModel = this.MediaTrackList.ToList().Find(p => p.IsSelected == true);
            Window detailWin = new DetailWindow(_ipod, trackModel);
            detailWin.Owner = MainViewManager.getInstence().MainWindowObject;
            detailWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            detailWin.ShowDialog();
        }
        


        /// <summary>
        /// hide details panel
        /// </summary>
        /// <param name="para"></param>
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            // Nothing is raised when no handler is attached; only the exact string "true" gives
            // true.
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
        
        /// <summary>
        /// back to device manager
        /// </summary>
        public void BackToDeviceManageViewMethod()
        {
            // Raises BackToManagementEvent when a handler is attached.
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }

        /// <summary>
        /// Looks up messID as a resource key, falling back to messID itself, and formats it with
        /// parms when any are given. Example: a resource "Deleted {0}" with parms ["x"] gives
        /// "Deleted x". The result is also copied into msgWindow when one is set.
        /// </summary>
        private string getMessageText(string messID, params object[] parms)
        {
            string messageText = "";
            string resText = LanguageResManager.GetResourceValue(messID);
            if (string.IsNullOrEmpty(resText))
                resText = messID;
            if (parms != null && parms.Count() > 0)
            {
                messageText = string.Format(resText, parms);
            }
            else
            {
                messageText = resText;
            }

            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate()
            {
                if (this.msgWindow != null)
                {
                    this.msgWindow.txtMsg.Text = messageText;
                }
            }));

            return messageText;
        }

        /// <summary>
        /// Rebuilds SelectedTrack in place from the selected rows, in row order, so later readers
        /// see the current selection.
        /// </summary>
        private void GetSelectTracks()
        {
            if (this.SelectedTrack != null)
            {
                this.SelectedTrack.Clear();
            }

            var selectTracksList = this.MediaTrackList.Where(t => t.IsSelected == true);
            if (selectTracksList != null && selectTracksList.Count() > 0)
            {
                foreach (TrackModel trackModel in selectTracksList)
                {
                    this.SelectedTrack.Add(trackModel.TrackItem);
                }
            }
        }

        /// <summary>
        /// True when the list has rows and at least one of them is selected.
        /// </summary>
        public bool ExistSelectedItem()
        {
            if (MediaTrackList != null && MediaTrackList.Count > 0)
            {
                TrackModel trackModel = this.MediaTrackList.ToList().Find(p => p.IsSelected == true);
                if (trackModel != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefers a non-empty byte array, then the bitmap; null when the row has neither.
        /// </summary>
        private BitmapSource ConvertTrackArtwork(TrackModel trackModel)
        {
            if (trackModel.ArtworkByte != null && trackModel.ArtworkByte.Length > 0)
            {                
                return TransferUI.Utilities.ImageHelper.ConvertBytesToBitmapSource(trackModel.ArtworkByte);
            }
            else if (trackModel.ArtworkBitmap != null)
            {
                return TransferUI.Utilities.ImageHelper.ConvertBitmapToBitmapSource(trackModel.ArtworkBitmap);
            }

            return null;
        }

        /// <summary>
        /// Stores the playlist ID for the worker thread, takes the selection snapshot, and opens
        /// the insert loading window only when something is selected.
        /// </summary>
        public void AddTracksToPlaylist(long playlistID)
        {
            _targetPlistID = playlistID;
            GetSelectTracks();
            if (SelectedTrack != null && SelectedTrack.Count > 0)
            {
                _loadWin = new LoadingWindow(TipsType.Insert);
                _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
                MainViewManager manageVM = MainViewManager.getInstence();
                if (manageVM.MainWindowObject != null)
                {
                    _loadWin.Owner = manageVM.MainWindowObject;
                }
                _loadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnAddTrackToPlaylistEvent);
                _loadWin.ShowDialog();
            }
        }

        /// <summary>
        /// Runs PlaylistOperate on an unnamed background thread with the shared completion handler;
        /// no RemoveCollectionEvent handler is attached, so no rows are removed.
        /// </summary>
        private void OnAddTrackToPlaylistEvent()
        {
            Thread thread = new Thread(delegate()
            {
                _procedure = new PlaylistOperate(_ipod, SelectedTrack, _targetPlistID);
                _procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(procedure_ProductLimitShowEvent);
                _procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(procedure_ProcedureMessageEvent);
                _procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(procedure_ProcedureErrorEvent);
                _procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                _procedure.StartProcedure();
            });
            thread.Start();
        }

        /// <summary>
        /// Acts only on iOS devices with an iPhone object: it starts the springboard restart and
        /// then closes the restart connection.
        /// </summary>
        public void RebootDevice()
        {
            if (_ipod != null && _ipod.DeviceInfo.IsIosDevice)
            {
                if (_ipod.iPhoneObject != null)
                {
                    _ipod.iPhoneObject.InitRestartDeviceSpringBoard(true);
                    _ipod.iPhoneObject.CloseRestartDeviceconnect();
                }
            }
        }

        /// <summary>
        /// Call datalog file when seriao have damaged
        /// </summary>
        public void DataBaesDamageMessage()
        {
            // Shows the modal damage window on the UI thread; when the user chose to send the log
            // and a main window exists, the main window sends it.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                MainViewManager manageVM = MainViewManager.getInstence();
                DamageWindow damageWin = new DamageWindow();
                if (manageVM.MainWindowObject != null)
                {
                    damageWin.Owner = manageVM.MainWindowObject;
                }
                damageWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                damageWin.ShowDialog();

                if (damageWin.IsSendLog && (manageVM.MainWindowObject != null))
                {
                    manageVM.MainWindowObject.SendLogToiMobie();
                }

            }));
        }
        
        /// <summary>
        /// refresh playlist on playlist view.
        /// </summary>
        public void RefreshPlaylist()
        {
            // Re-initialises the shared PlaylistRepository from this device; nothing happens with
            // no device.
            if (_ipod != null)
            {
                DataAccess.PlaylistRepository.CreateInstence().InitPlaylistRepository(_ipod);
            }
        }

        /// <summary>
        /// Get current ipod
        /// </summary>
        public IPod GetIpod()
        {
            // Returns the device passed to the constructor, or null.
            if (_ipod != null)
            {
                return _ipod;
            }
            return null;
        }

        /// <summary>
        /// Starts an export of the selected rows to the PC. It takes the snapshot, asks for
        /// registration only when the software is not registered, and if the transfer window is
        /// prepared, starts the worker thread before calling ShowTransferWindow.
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            if(MediaTrackList == null || MediaTrackList.Count == 0)
            {
                return;
            }

            GetSelectTracks();
            if (SelectedTrack != null && SelectedTrack.Count > 0)
            {
                //通知界面传输开始
                IsAllowDrop = false;
                //检测是否已注册过.

                bool registeredOk = true;
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    registeredOk = validTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (registeredOk)
                {
                    SingleTransfer transferBg = SingleTransfer.GetInstance();
                    transferBg.TransferType = OperatingType.toPC;
                    if (transferBg.PrepareTransferWindow(this.IsDragExport))
                    {
                        //生成线程进行传输
                        DoTransfer();
                        transferBg.ShowTransferWindow();
                    }
                }
                else
                {
                    // Refused registration turns drop handling back on; nothing is exported.
                    this.IsAllowDrop = true;
                }
            }
            return;
        }

        /// <summary>
        /// Worker thread for PC export. It may shorten the selection to the free limit, copies each
        /// file with progress, records per-item results, and then resets the drag-export state.
        /// </summary>
        private void DoTransfer()
        {
            Thread threadCopyData = new Thread(delegate()
            {

                SingleTransfer transferBg = SingleTransfer.GetInstance();
                // The free-item limit applies only when the software is neither registered nor a
                // free program.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && !ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    if (SelectedTrack.Count > validTools.FreeItems)
                    {
                        transferBg.IsExceedLimit = true;
                        validTools.IsExceedLimit = transferBg.IsExceedLimit;
                        // Only the first FreeItems tracks are kept. Example: with FreeItems of 20
                        // and 35 selected, tracks 1 to 20 are exported and IsExceedLimit is set.
                        SelectedTrack = SelectedTrack.GetRange(0, validTools.FreeItems);
                    }
                }
                // The item count is given to SingleTransfer only after any shortening, so the
                // progress total matches what is copied.
                transferBg.PrepareData(SelectedTrack.Count());
                transferBg.PrepareDataComplted();

                string currTitle = string.Format(LanguageResManager.GetResourceValue("Common_id_17"), menuItemModel.MenuItemName);
                transferBg.OnCurrentState(currTitle, MenuItemCategory.Music);

                transferBg.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_0"));


                // A drag export uses the drag folder and leaves exportPath null when that folder
                // path is empty; other exports use the category's default export path.
                string exportPath = null;
                if(this.IsDragExport)
                {
                    if (!string.IsNullOrEmpty(this.DragExportFolderPath))
                    {
                        exportPath = this.DragExportFolderPath;
                    }
                }
                else
                {
                    exportPath = transferBg.GetExportPath(menuItemModel.ItemCategory);
                }

                // The free-space check uses the total size of the tracks being exported.
                bool isHasSpace = ToolsHelperView.CheckDriveFreeSpace(exportPath, this.SelectedTrack.Sum(p => p.FileSize.ByteCount));

                if (isHasSpace)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Export directory:" + exportPath);
                    ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export selected media to pc " + menuItemModel.MenuItemName + ", " + SelectedTrack.Count() + " Items-------------------------");

                    string nextTitle = "";
                    foreach (var track in SelectedTrack)
                    {
                        try
                        {
                            nextTitle = track.GetDisplayName();
                            transferBg.OnprogressMessage(nextTitle);

                            string currEcexcuteFileName = nextTitle;
                            // A stop request turns each remaining item into a skip, while each
                            // still counts as completed.
                            if (transferBg.IsBreak)
                            {
                                ResultDataManager.getInstence().AddSkipToCollection(currEcexcuteFileName);
                            }
                            else
                            {
                                string devicePath = Path.Combine(_ipod.DriveLetter, track.FilePath.Replace("\\", "/"));
                                string ext = Path.GetExtension(track.FilePath);
                                string safeName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(track.Title);
                                if (string.IsNullOrEmpty(safeName))
                                {
                                    safeName = "unknow";
                                }
                                // The target name is the sanitised title, or "unknow" when that is
                                // empty, plus the device file's extension.
                                string destFullPath = ext == null ? Path.Combine(exportPath, safeName) : Path.Combine(exportPath, safeName + ext);

                                currTransfer = LanguageResManager.GetResourceValue("mediaView_id_1") + currEcexcuteFileName;

                                //获取不重名文件
                                if (File.Exists(destFullPath))
                                {
                                    destFullPath = ToolsHelperView.GetNewFileName(exportPath, safeName, ext);
                                }

                                transferBg.OnprogressMessage(currTransfer);
                                if (_ipod.FileSystem.FileExists(devicePath))
                                {
                                    _ipod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                    _ipod.FileSystem.CopyFileFromDevice(devicePath, destFullPath);
                                    _ipod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                }
                                else
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("item not exist on device:" + devicePath);
                                    ResultDataManager.getInstence().AddFailedToCollection(track.Title, "MSG_TranResult_Failed_Not_Existed");
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            ResultDataManager resultManager = ResultDataManager.getInstence();
                            resultManager.AddFailedToCollection(track.SrcFilePath);
                            ToolsHelper.SysLog.LogMessager.WriteInfo("export file error:" + ex.ToString());
                        }
                        // Each item is counted as completed whether it was copied, skipped or
                        // failed; this loop has no early stop.
                        transferBg.OneItemCompleted(nextTitle);

                        transferBg.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_2"));
                    }
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export selected items succeed!");

                    //如果是拖出时刷新桌面
                    if (this.IsDragExport)
                    {
                        // The desktop is refreshed only when the drag target folder is exactly the
                        // desktop directory path.
                        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        if (this.DragExportFolderPath == desktopPath)
                        {
                            ToolsHelperView.RefreshDeskTop();
                        }
                    }
                }
                else
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                    ToolsHelper.SysLog.LogMessager.WriteInfo(LanguageResManager.GetResourceValue("Common_id_16"));
                }

                // Runs even when the space check failed, so the transfer window always receives
                // its completion.
                transferBg.TransferCompleted(IsDragExport);
                ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export " + menuItemModel.MenuItemName + " Completed!-------------------------");
                IsDragExport = false;
                DragExportFolderPath = String.Empty;
                IsAllowDrop = true;
            });
            threadCopyData.Start();
            return;
        }

        /// <summary>
        /// Reports copy progress as a whole percentage next to currTransfer. Example: 1024 of 4096
        /// bytes gives Math.Round(0.25, 2) * 100 = 25, so "(25%)" is sent. Values above 100, such
        /// as those from a zero file length, are shown as "100".
        /// </summary>
        private void FileSystem_FileCopyProgress(long fileLength, long bytesTransferred, int byteCopy)
        {
            double percent = Math.Round((double)bytesTransferred / fileLength,2)*100;
            string progress = percent > 100 ? "100" : percent.ToString();
            SingleTransfer transferObj = SingleTransfer.GetInstance();
            String progressMessage =currTransfer + " (" + progress + "%)"  ;
            transferObj.OnprogressMessage(progressMessage);  
        }

        /// <summary>
        /// Starts an export of the selected rows to iTunes, with the same registration and window
        /// preparation steps as the PC export; the worker is started before ShowTransferWindow.
        /// </summary>
        private void ToItunesMethod()
        {
            if(MediaTrackList == null || MediaTrackList.Count == 0)
            {
                return;
            }

            GetSelectTracks();
            if (SelectedTrack != null && SelectedTrack.Count > 0)
            {


                //通知界面传输开始
                IsAllowDrop = false;
                //检测是否已注册过.
                bool registeredOk = true;

                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools validTools = ProgramValidTools.getInstance();
                    registeredOk = validTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (registeredOk)
                {
                    SingleTransfer transferBg = SingleTransfer.GetInstance();
                    transferBg.TransferType = OperatingType.toiTunes;
                    if (transferBg.PrepareTransferWindow(false))
                    {
                        //生成线程进行传输
                        ExportToItunes();
                        transferBg.ShowTransferWindow();
                    }
                }
                else
                {
                    this.IsAllowDrop = true;
                }
            }

            
            return;
        }

        /// <summary>
        /// Opens the to-device window for this view and device with drop handling turned off, and
        /// turns it back on after OpenToDeviceWindow returns.
        /// </summary>
        private void ToDeviceMethod()
        {
            if (_ipod == null)
            {
                return;
            }
            //通知界面传输开始
            IsAllowDrop = false;
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + " to Device 1--------------");
            
            TransferHelper.OpenToDeviceWindow(this, _ipod);
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + " to Device 2--------------");
            IsAllowDrop = true;
        }

        /// <summary>
        /// Worker thread for exporting selected rows to iTunes. It shortens the selection for
        /// unregistered software, copies into Artist\Album folders with 30-character names, and
        /// adds each copied file to the iTunes library.
        /// </summary>
        private void ExportToItunes()
        {
            Thread threadExport = new Thread(delegate()
            {
                SingleTransfer transferBg = SingleTransfer.GetInstance();
                if (SelectedTrack != null && SelectedTrack.Count > 0)
                {
                    IsAllowDrop = false;
                    if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                    {
                        ProgramValidTools validTools = ProgramValidTools.getInstance();
                        // With the software unregistered, a selection larger than FreeItems keeps
                        // only its first FreeItems tracks.
                        if (SelectedTrack.Count > validTools.FreeItems)
                        {
                            transferBg.IsExceedLimit = true;
                            SelectedTrack = SelectedTrack.GetRange(0, validTools.FreeItems);

                        }
                    }
                    transferBg.PrepareData(SelectedTrack.Count());
                    transferBg.PrepareDataComplted();

                    string currTitle = string.Format(LanguageResManager.GetResourceValue("Common_id_17"), menuItemModel.MenuItemName);
                    transferBg.OnCurrentState(currTitle, MenuItemCategory.Music);

                    transferBg.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_0"));


                    string iTunesTransPath = Path.Combine(ToolsHelperView.ExportDefaultiTunesPath(), menuItemModel.MenuItemName);
                    if (!Directory.Exists(iTunesTransPath))
                    {
                        Directory.CreateDirectory(iTunesTransPath);
                    }

                    TrackCOM iTunesManager = new TrackCOM();
                    //最小化iTun绐关  
                    
                    if (iTunesManager.SetiTunesWindowMinmized())
                    {
                        // The shared flag is set once the iTunes window is minimised, before any
                        // file is copied.
                        iTunesViewModel.iTunesLibraryViewModel.IsAddedDataToiTunes = true;
                            bool isHasSpace = ToolsHelperView.CheckDriveFreeSpace(iTunesTransPath, SelectedTrack.Sum(p => p.FileSize.ByteCount));
                        if (isHasSpace)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------Export selected media to itunes " + menuItemModel.MenuItemName + ", " + SelectedTrack.Count() + " Items-------------------------");
                            foreach (var track in SelectedTrack)
                            {
                                try
                                {
                                    if (transferBg.IsBreak)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(track.Title);
                                    }
                                    else
                                    {
                                        // Empty artist and album use resource placeholders, and
                                        // each folder name is sanitised and cut to 30 characters.
                                        string artistName = string.IsNullOrEmpty(track.Artist) ? LanguageResManager.GetResourceValue("mediaView_id_3") : track.Artist;
                                        artistName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(artistName);
                                        if (artistName.Length > 30)
                                        {
                                            artistName = artistName.Substring(0, 30);
                                        }
                                                
                                        string artistFloder = Path.Combine(iTunesTransPath, artistName);
                                        string albumName = string.IsNullOrEmpty(track.Album) ? LanguageResManager.GetResourceValue("mediaView_id_4") : track.Album;
                                        albumName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(albumName);
                                        if (albumName.Length > 30)
                                        {
                                            albumName = albumName.Substring(0, 30);
                                        }

                                        string exportFolderPath = Path.Combine(artistFloder, albumName);
                                        if (!Directory.Exists(exportFolderPath))
                                        {
                                            Directory.CreateDirectory(exportFolderPath);
                                        }
                                        string devicePath = Path.Combine(_ipod.DriveLetter, track.FilePath.Replace("\\", "/"));
                                        string ext = Path.GetExtension(track.FilePath);
                                        string safeName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(track.Title);
                                        if (string.IsNullOrEmpty(safeName))
                                        {
                                            safeName = "unknow";
                                        }
                                        // The title part of the file name is also limited to 30
                                        // characters before the extension is added.
                                        if (safeName.Length > 30)
                                        {
                                            safeName = safeName.Substring(0, 30);
                                        }
                                        string destFullPath = ext == null ? Path.Combine(exportFolderPath, safeName) : Path.Combine(exportFolderPath, safeName + ext);

                                        //获取不重名文件
                                        if (File.Exists(destFullPath))
                                        {
                                            destFullPath = ToolsHelperView.GetNewFileName(exportFolderPath, safeName, ext);
                                        }

                                        // The copy runs only when the final target path does not
                                        // exist yet.
                                        if (!File.Exists(destFullPath))
                                        {
                                            currTransfer = LanguageResManager.GetResourceValue("mediaView_id_1") + track.Title;
                                            transferBg.OnStepChangedMessage(currTransfer);
                                            if (_ipod.FileSystem.FileExists(devicePath))
                                            {
                                                _ipod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                                _ipod.FileSystem.CopyFileFromDevice(devicePath, destFullPath);
                                                _ipod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(FileSystem_FileCopyProgress);
                                                if (File.Exists(destFullPath))
                                                {
                                                    iTunesManager.AddFileToiTunesLib(destFullPath, track.Album, track.Artist, track.PlayCount);
                                                }
                                                else
                                                {
                                                    ToolsHelper.SysLog.LogMessager.WriteInfo("-----error-----:copy file to iTunes error ");
                                                }
                                            }
                                            else
                                            {
                                                //Device can not find file.
                                                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("{0} notExist!", track.Title));
                                                ResultDataManager.getInstence().AddFailedToCollection(track.Title, "MSG_TranResult_Failed_Not_Existed");
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception marks the item as failed under its title and
                                    // the loop continues.
                                    ResultDataManager resultManager = ResultDataManager.getInstence();
                                    resultManager.AddFailedToCollection(track.Title);
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Export file exception:" + ex.ToString());
                                }
                                transferBg.OneItemCompleted(track.Title);

                                transferBg.OnStepChangedMessage(LanguageResManager.GetResourceValue("mediaView_id_2"));
                            }

                            ToolsHelper.SysLog.LogMessager.WriteInfo("Step:export selected media to itunes succeed!");
                        }
                        else
                        {
                            ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("Common_id_16"));
                            ToolsHelper.SysLog.LogMessager.WriteInfo(LanguageResManager.GetResourceValue("Common_id_16"));
                        }
                    }
                }

                // Application.Current is checked before the dispatcher is used, since there is
                // none once the application has shut down.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate()
                        {
                            IsAllowDrop = true;
                        }));
                }

                // Completion is reported with true whether or not anything was exported, including
                // when the iTunes window could not be minimised.
                transferBg.TransferCompleted(true);
            });
            threadExport.Start();
        }

    }
}
