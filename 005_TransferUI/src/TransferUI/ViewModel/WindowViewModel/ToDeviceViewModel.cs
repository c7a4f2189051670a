using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Shell;
using CalrivioPodLib;
using CalrivioPodLib.Applications;
using CalrivioPodLib.ConfigerPlists;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Information;
using CalrivioPodLib.Parsers.Information.Factory;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Transfer;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Transfer.MultipleTypeTrans;
using CalrivioPodLib.Transfer.ResultData;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.View.Windows;
using TransferUI.View.Windows.TransferControl;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// 传输窗口的ViewModel
    /// 从一台设备传输数据到另一台设备（单个分类、播放列表、整机、克隆/合并）
    /// </summary>
    public class ToDeviceViewModel : TransferViewModel
    {
        private List<MenuItemModel> _menuItems = null;
        private DataBaseViewModel _baseVMObject = null;
        private List<Playlist> _playlists = null;
        private List<AbstractProgress> _progressList = new List<AbstractProgress>();
        private List<ContactEntity> _contacts = new List<ContactEntity>();
        private List<Note> _notes = new List<Note>();
        private List<Bookmark> _bookmarks = new List<Bookmark>();
        private AbstractProgress iProgress;
        private bool _isStop = false;
        private int _currCount = 0;
        private int _totalCount = 0;
        private ObservableCollection<PrepareViewModel> _repareDatas = new ObservableCollection<PrepareViewModel>();

        #region 克隆事件
        public delegate void ReadyCloneToDeviceHandler(double currCount, double totalCount);
        public delegate void CloneCurrentSyncFileNameChangedHandler(string syncFileName);
        public delegate void CloneSingleSyncProgressHandler();
        public delegate void CloneAllProgressFinishedHandler();
        public delegate void CloneSyncErrorHandler(string message);

        public event ReadyCloneToDeviceHandler ReadyCloneToDeviceEvnet;
        public event CloneCurrentSyncFileNameChangedHandler CloneSyncFileNameChangedEvent;
        public event CloneSingleSyncProgressHandler CloneSingleSyncProgressEvent;
        public event CloneAllProgressFinishedHandler CloneAllProgressFinishedEvent;
        public event CloneSyncErrorHandler CloneSyncErrorEvent;
        #endregion

        /// <summary>
        /// 整机传输到另一台设备
        /// </summary>
        /// <param name="menuItems">选中的分类</param>
        /// <param name="sPod">源设备</param>
        /// <param name="tPod">目标设备</param>
        public ToDeviceViewModel(List<MenuItemModel> menuItems, IPod sPod, IPod tPod)
            : base(OperatingType.toDevice)
        {
            _menuItems = menuItems;
            sourcePod = sPod;
            targetPod = tPod;
            this.menuItem = MenuItemCategory.AllMedia;
            InitTransferWinodow();
        }

        /// <summary>
        /// 单个分类的选中项传输到另一台设备
        /// </summary>
        public ToDeviceViewModel(DataBaseViewModel dataBaseVM, IPod sPod, IPod tPod, MenuItemModel menuItemModel)
            : base(OperatingType.toDevice)
        {
            _baseVMObject = dataBaseVM;
            sourcePod = sPod;
            targetPod = tPod;
            if (menuItemModel != null)
            {
                this.menuItem = menuItemModel.ItemCategory;
            }
            InitTransferWinodow();
        }

        /// <summary>
        /// 播放列表传输到另一台设备
        /// </summary>
        public ToDeviceViewModel(List<Playlist> playlists, IPod sPod, IPod tPod)
            : base(OperatingType.toDevice)
        {
            _playlists = playlists;
            sourcePod = sPod;
            targetPod = tPod;
            this.menuItem = MenuItemCategory.Playlists;
            InitTransferWinodow();
        }

        /// <summary>
        /// 克隆/合并：没有传输窗口，进度通过事件通知调用者
        /// </summary>
        public ToDeviceViewModel(List<MenuItemModel> menuItems, IPod sPod, IPod tPod, OperatingType transferType)
            : base(transferType)
        {
            _menuItems = menuItems;
            sourcePod = sPod;
            targetPod = tPod;
            this.menuItem = MenuItemCategory.AllMedia;
            IsCloneTransfer = true;
        }

        #region >>>List 列表<<<
        /// <summary>
        /// 传输列表
        /// </summary>
        public ObservableCollection<PrepareViewModel> RepareDatas
        {
            get { return _repareDatas; }
            set
            {
                _repareDatas = value;
                this.OnPropertyChanged("RepareDatas");
            }
        }
        #endregion

        public override void StartProgress()
        {
            LogMessager.WriteInfo("Start transfer data to device.");
            if (targetPod == null || sourcePod == null)
            {
                LogMessager.WriteInfo("Source or target Pod Is Null.");
                TransferComplete("ImportSync_id_14", null);
                return;
            }
            InitViewProgress();
            this.MessageTitle = LanguageResManager.GetResourceValue("iCloud_id_14");
            this.AddMessageToListView(this.MessageTitle);
            StartTransferAnimation(1);
            this.SetMainWindowTaskBarState(TaskbarItemProgressState.Indeterminate);
            Thread thread = new Thread(() =>
            {
                PrepareProgress();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SetMainWindowTaskBarState(TaskbarItemProgressState.None);
                    CloseTransferAnimation(1);
                    this.ParsePanelVisible = Visibility.Collapsed;
                    this.ConvertVisible = Visibility.Collapsed;
                    this.CopyPanelVisible = Visibility.Visible;
                    StartTransferAnimation(0);
                    this.ProgressText = String.Format("{0}/{1}", this._currCount, this._totalCount);
                }));
                TransferRecords();
                StartNextProgress();
            });
            thread.Name = "ToDeviceThread";
            thread.Start();
        }

        /// <summary>
        /// 停止传输
        /// </summary>
        public override void StopProgress()
        {
            this._isStop = true;
            if (iProgress != null)
            {
                iProgress.CancelTransfer();
            }
        }

        /// <summary>
        /// 克隆/合并时开始拷贝媒体到目标设备
        /// </summary>
        public void CloneStartCopyMediaToDevice()
        {
            if (targetPod == null || sourcePod == null)
            {
                LogMessager.WriteInfo("Clone source or target Pod Is Null.");
                OnCloneAllProgressFinished();
                return;
            }
            Thread thread = new Thread(() =>
            {
                PrepareProgress();
                if (ReadyCloneToDeviceEvnet != null)
                {
                    ReadyCloneToDeviceEvnet(_currCount, _totalCount);
                }
                TransferRecords();
                StartNextProgress();
            });
            thread.Name = "CloneToDeviceThread";
            thread.Start();
        }

        #region >>>准备传输数据<<<
        /// <summary>
        /// 初始化进度条
        /// </summary>
        private void InitViewProgress()
        {
            this.ProgressVisible = Visibility.Visible;
            this.MsgVisible = Visibility.Collapsed;
            this.ParsePanelVisible = Visibility.Visible;
            this.ConvertVisible = Visibility.Collapsed;
            this.CopyPanelVisible = Visibility.Collapsed;
            this.ProgressText = LanguageResManager.GetResourceValue("Common_id_5");
            this.ProgressItem = LanguageResManager.GetResourceValue("Common_id_5");
            this.StartTransferTimer();
        }

        /// <summary>
        /// 收集源设备上要传输的数据，建立传输队列
        /// </summary>
        private void PrepareProgress()
        {
            _progressList.Clear();
            _contacts.Clear();
            _notes.Clear();
            _bookmarks.Clear();
            _currCount = 0;
            _totalCount = 0;
            ProgramValidTools.getInstance().IsExceedLimit = false;
            string sourceKey = sourcePod.DeviceInfo.SerialNumber;
            string targetKey = targetPod.DeviceInfo.SerialNumber;
            List<Track> tracks = new List<Track>();
            List<Track> books = new List<Track>();
            List<Track> ringtones = new List<Track>();
            List<ApplicationEntry> apps = new List<ApplicationEntry>();
            List<Playlist> playlists = new List<Playlist>();
            List<NewTrack> photos = new List<NewTrack>();
            try
            {
                if (_playlists != null)
                {
                    playlists.AddRange(_playlists);
                }
                else if (_baseVMObject != null)
                {
                    CollectSelectedDatas(tracks, books, ringtones, apps, playlists, photos);
                }
                else if (_menuItems != null)
                {
                    CollectDeviceDatas(tracks, books, ringtones, apps, playlists);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            tracks = CheckFreeItems(tracks);
            books = CheckFreeItems(books);
            ringtones = CheckFreeItems(ringtones);
            photos = CheckFreeItems(photos);
            apps = CheckFreeItems(apps);
            _contacts = CheckFreeItems(_contacts);
            _notes = CheckFreeItems(_notes);
            _bookmarks = CheckFreeItems(_bookmarks);
            playlists = CheckFreePlaylists(playlists);

            Dictionary<MultipleTransType, TransInfo> transDatas = new Dictionary<MultipleTransType, TransInfo>();
            if (tracks.Count > 0)
            {
                transDatas.Add(MultipleTransType.Common, new TransInfo() { Tracklist = tracks });
            }
            if (books.Count > 0)
            {
                transDatas.Add(MultipleTransType.Ibooks, new TransInfo() { Tracklist = books });
            }
            if (ringtones.Count > 0)
            {
                transDatas.Add(MultipleTransType.Ringtone, new TransInfo() { Tracklist = ringtones });
            }
            if (apps.Count > 0)
            {
                AppConfigPlist appConfigPlist = new AppConfigPlist(targetPod);
                transDatas.Add(MultipleTransType.APPLICATIONS, new TransInfo() { Applist = apps, AppArchiveType = appConfigPlist.AppExportToDeviceType });
            }
            if (transDatas.Count > 0)
            {
                _progressList.Add(new MultipelProgress(sourceKey, targetKey, transDatas));
            }
            if (playlists.Count > 0)
            {
                _progressList.Add(new BetweenDevicesWithPlaylist(sourceKey, targetKey, new List<Track>(), playlists));
            }
            if (photos.Count > 0)
            {
                _progressList.Add(new FileImporter(targetPod, SyncCtrType.Add, CalrivioPodLib.CommonEnum.Nodes.photos, photos, 0));
            }

            _totalCount = tracks.Count + books.Count + ringtones.Count + apps.Count + photos.Count
                + _contacts.Count + _notes.Count + _bookmarks.Count;
            foreach (Playlist playlist in playlists)
            {
                _totalCount += playlist.BindingTrackList.Count;
            }
            this.TotalCount = _totalCount;
            ResultDataManager.getInstence().TotalCount = _totalCount;
            LogMessager.WriteInfo(string.Format("To device items:{0}, jobs:{1}", _totalCount, _progressList.Count));
        }

        /// <summary>
        /// 单个分类：取所在视图选中的数据
        /// </summary>
        private void CollectSelectedDatas(List<Track> tracks, List<Track> books, List<Track> ringtones,
            List<ApplicationEntry> apps, List<Playlist> playlists, List<NewTrack> photos)
        {
            if (_baseVMObject is PlaylistViewModel)
            {
                playlists.AddRange((_baseVMObject as PlaylistViewModel).CollectPlaylistDatas(null, false, false));
            }
            else if (_baseVMObject is MediaViewModel)
            {
                MediaViewModel mediaVM = _baseVMObject as MediaViewModel;
                SortTracks(mediaVM.CollectSelectTrackDatas(), tracks, books, ringtones);
            }
            else if (_baseVMObject is PhotoAlbumViewModel)
            {
                photos.AddRange((_baseVMObject as PhotoAlbumViewModel).CollectSyncCreatePhotoAlbumDatas());
            }
            else if (_baseVMObject is PhotoViewModel)
            {
                string albumName = (_baseVMObject.menuItemModel != null) ? _baseVMObject.menuItemModel.MenuItemName : "";
                foreach (PhotoItemViewModel photoItem in (_baseVMObject as PhotoViewModel).GetSelectedItems())
                {
                    NewTrack track = new NewTrack();
                    track.DBMediaType = MediaType.photo;
                    track.FilePath = photoItem.FilePath;
                    track.fileSize = photoItem.FileSize;
                    track.IsToDevice = true;
                    track.Title = photoItem.FileName;
                    track.Album = albumName;
                    photos.Add(track);
                }
            }
            else if (_baseVMObject is ApplicationViewModel)
            {
                foreach (ApplicationItemViewModel appItem in (_baseVMObject as ApplicationViewModel).GetSelectedAppItems())
                {
                    if (appItem.ApplicationEntity != null)
                    {
                        apps.Add(appItem.ApplicationEntity);
                    }
                }
            }
            else if (_baseVMObject is ContactViewModel)
            {
                List<ContactEntity> contacts = (_baseVMObject as ContactViewModel).CollectSelectContactDatas(QueryTargetContacts());
                if (contacts != null)
                {
                    _contacts.AddRange(contacts);
                }
            }
            else if (_baseVMObject is NoteViewModel)
            {
                foreach (NoteItemViewModel noteItem in (_baseVMObject as NoteViewModel).GetSelectedItems())
                {
                    Note note = new Note();
                    note.Subject = noteItem.NoteTitle;
                    note.Content = noteItem.NoteContent;
                    note.DateCreated = noteItem.CreateDateTime;
                    _notes.Add(note);
                }
            }
            else if (_baseVMObject is BookmarkViewModel)
            {
                foreach (BookmarkItemViewModel bookmarkItem in (_baseVMObject as BookmarkViewModel).GetSelectedItems())
                {
                    if (bookmarkItem.bookmark != null)
                    {
                        _bookmarks.Add(bookmarkItem.bookmark);
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("To device not support view model:" + _baseVMObject.GetType().Name);
            }
        }

        /// <summary>
        /// 整机/克隆：按选中的分类取源设备上的数据
        /// </summary>
        private void CollectDeviceDatas(List<Track> tracks, List<Track> books, List<Track> ringtones,
            List<ApplicationEntry> apps, List<Playlist> playlists)
        {
            List<MediaType> mediaTypes = new List<MediaType>();
            foreach (MenuItemModel item in _menuItems)
            {
                if (item == null)
                {
                    continue;
                }
                switch (item.ItemCategory)
                {
                    case MenuItemCategory.Music:
                        mediaTypes.Add(MediaType.Audio);
                        break;
                    case MenuItemCategory.Movies:
                    case MenuItemCategory.HomeVideo:
                        mediaTypes.Add(MediaType.Video);
                        break;
                    case MenuItemCategory.TVShows:
                        mediaTypes.Add(MediaType.TVShow);
                        mediaTypes.Add(MediaType.DeviceTVShow);
                        break;
                    case MenuItemCategory.MusicVideos:
                        mediaTypes.Add(MediaType.MusicVideo);
                        mediaTypes.Add(MediaType.MusicVideoTVShow);
                        break;
                    case MenuItemCategory.Podcasts:
                        mediaTypes.Add(MediaType.Podcast);
                        mediaTypes.Add(MediaType.VideoPodcast);
                        break;
                    case MenuItemCategory.iTunesU:
                        mediaTypes.Add(MediaType.iTunesUType);
                        mediaTypes.Add(MediaType.iTunesUAudioType);
                        mediaTypes.Add(MediaType.iTunesUVideoType);
                        mediaTypes.Add(MediaType.DeviceITunesUAudio);
                        mediaTypes.Add(MediaType.DeviceITunesUVideo);
                        break;
                    case MenuItemCategory.AudioBooks:
                        mediaTypes.Add(MediaType.AudioBook);
                        break;
                    case MenuItemCategory.VoiceMemos:
                        mediaTypes.Add(MediaType.VoiceMemo);
                        break;
                    case MenuItemCategory.RingTones:
                        mediaTypes.Add(MediaType.Ringtone);
                        break;
                    case MenuItemCategory.iBooks:
                    case MenuItemCategory.PDFs:
                        mediaTypes.Add(MediaType.Book);
                        mediaTypes.Add(MediaType.Pdf);
                        break;
                    case MenuItemCategory.Playlists:
                        foreach (Playlist playlist in sourcePod.Playlists)
                        {
                            if (playlist.IsMaster)
                            {
                                //克隆/合并时音乐随播放列表一起传输
                                if (IsCloneTransfer)
                                {
                                    mediaTypes.Add(MediaType.Audio);
                                }
                            }
                            else if (!playlist.IsPurchases && !playlist.IsSmartPlaylist)
                            {
                                playlists.Add(playlist);
                            }
                        }
                        break;
                    case MenuItemCategory.Contacts:
                        IServiceContact sourceContact = InformationFactory.CreateServiceContact();
                        if (sourceContact != null)
                        {
                            sourceContact.devicePod = sourcePod;
                            List<ContactEntity> targetContacts = QueryTargetContacts();
                            foreach (ContactEntity contactItem in sourceContact.QueryContacts())
                            {
                                if (!targetContacts.Exists(c => c.FirstName == contactItem.FirstName && c.LastName == contactItem.LastName))
                                {
                                    _contacts.Add(contactItem);
                                }
                            }
                        }
                        break;
                    case MenuItemCategory.Notes:
                        IServiceNote sourceNote = InformationFactory.CreateServiceNote();
                        if (sourceNote != null)
                        {
                            sourceNote.devicePod = sourcePod;
                            _notes.AddRange(sourceNote.QueryNotes());
                        }
                        break;
                    case MenuItemCategory.Bookmarks:
                        IServiceBookmark sourceBookmark = InformationFactory.CreateServiceBookmark();
                        if (sourceBookmark != null)
                        {
                            sourceBookmark.devicePod = sourcePod;
                            _bookmarks.AddRange(sourceBookmark.QueryBookmarks());
                        }
                        break;
                    case MenuItemCategory.Apps:
                        CIPod sourceCIPod = sourcePod as CIPod;
                        if (sourceCIPod != null)
                        {
                            apps.AddRange(sourceCIPod.GetXmlKeyList(sourcePod.iPhoneObject));
                        }
                        break;
                    default:
                        LogMessager.WriteInfo("To device not support category:" + item.ItemCategory.ToString());
                        break;
                }
            }
            if (mediaTypes.Count > 0)
            {
                List<Track> sourceTracks = new List<Track>();
                foreach (Track track in sourcePod.Tracks)
                {
                    if (mediaTypes.Contains(track.MediaType))
                    {
                        sourceTracks.Add(track);
                    }
                }
                SortTracks(sourceTracks, tracks, books, ringtones);
            }
        }

        /// <summary>
        /// 按媒体类型分开：书籍、铃声、其它媒体
        /// </summary>
        private void SortTracks(List<Track> sourceTracks, List<Track> tracks, List<Track> books, List<Track> ringtones)
        {
            if (sourceTracks == null)
            {
                return;
            }
            foreach (Track track in sourceTracks)
            {
                if (track.MediaType == MediaType.Book || track.MediaType == MediaType.Pdf)
                {
                    books.Add(track);
                }
                else if (track.MediaType == MediaType.Ringtone)
                {
                    ringtones.Add(track);
                }
                else
                {
                    tracks.Add(track);
                }
            }
        }

        /// <summary>
        /// 未注册时只传输剩余的免费条目
        /// </summary>
        private List<T> CheckFreeItems<T>(List<T> items)
        {
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                ProgramValidTools validTools = ProgramValidTools.getInstance();
                int freeItems = validTools.FreeItems - _totalCount;
                if (freeItems < 0)
                {
                    freeItems = 0;
                }
                if (items.Count > freeItems)
                {
                    validTools.IsExceedLimit = true;
                    items = items.Take(freeItems).ToList();
                }
                _totalCount += items.Count;
            }
            return items;
        }

        /// <summary>
        /// 未注册时只传输歌曲数在剩余免费条目内的播放列表
        /// </summary>
        private List<Playlist> CheckFreePlaylists(List<Playlist> playlists)
        {
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                ProgramValidTools validTools = ProgramValidTools.getInstance();
                List<Playlist> freePlaylists = new List<Playlist>();
                foreach (Playlist playlist in playlists)
                {
                    int trackCount = playlist.BindingTrackList.Count;
                    if (_totalCount + trackCount > validTools.FreeItems)
                    {
                        validTools.IsExceedLimit = true;
                        continue;
                    }
                    _totalCount += trackCount;
                    freePlaylists.Add(playlist);
                }
                return freePlaylists;
            }
            return playlists;
        }

        /// <summary>
        /// 目标设备上已有的联系人
        /// </summary>
        private List<ContactEntity> QueryTargetContacts()
        {
            List<ContactEntity> targetContacts = new List<ContactEntity>();
            IServiceContact serviceContact = InformationFactory.CreateServiceContact();
            if (serviceContact != null)
            {
                serviceContact.devicePod = targetPod;
                targetContacts.AddRange(serviceContact.QueryContacts());
            }
            return targetContacts;
        }
        #endregion

        #region >>>传输<<<
        /// <summary>
        /// 传输联系人、备忘录、书签到目标设备
        /// </summary>
        private void TransferRecords()
        {
            ResultDataManager resultManager = ResultDataManager.getInstence();
            if (_contacts.Count > 0 && !_isStop)
            {
                IServiceContact serviceContact = InformationFactory.CreateServiceContact();
                serviceContact.devicePod = targetPod;
                TransferRecordItems(MenuItemCategory.Contacts, _contacts,
                    c => string.Join(" ", new string[] { c.FirstName, c.LastName }.Where(n => !string.IsNullOrEmpty(n))),
                    items => serviceContact.InsertContacts(items));
            }
            if (_notes.Count > 0 && !_isStop)
            {
                IServiceNote serviceNote = InformationFactory.CreateServiceNote();
                serviceNote.devicePod = targetPod;
                TransferRecordItems(MenuItemCategory.Notes, _notes, n => n.Subject, items => serviceNote.InsertNotes(items));
            }
            if (_bookmarks.Count > 0 && !_isStop)
            {
                IServiceBookmark serviceBookmark = InformationFactory.CreateServiceBookmark();
                serviceBookmark.devicePod = targetPod;
                TransferRecordItems(MenuItemCategory.Bookmarks, _bookmarks, b => b.Name, items => serviceBookmark.InsertBookmarks(items));
            }
        }

        /// <summary>
        /// 写入一类记录，写入失败时记入失败列表
        /// </summary>
        private void TransferRecordItems<T>(MenuItemCategory category, List<T> items, Func<T, string> getName, Action<List<T>> insert)
        {
            if (!IsCloneTransfer)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.TransferTemplete == null)
                    {
                        this.TransferTemplete = new TransferControl();
                    }
                    this.TransferTemplete.SetAnimationImage(category);
                }));
            }
            bool isSuccess = true;
            try
            {
                insert(items);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            foreach (T item in items)
            {
                string name = getName(item);
                iProgress_ProgressFileNameEvent(name);
                if (isSuccess)
                {
                    this.IsRefreshData = true;
                    iProgress_TrackCreateCompletedEvent(item);
                }
                else
                {
                    ResultDataManager.getInstence().AddFailedToCollection(name);
                }
                iProgress_FileTotalProgressMessageEvent(AbstractProgress.MsgTransferring, name);
            }
        }

        /// <summary>
        /// 开始队列中的下一个传输，队列为空时传输完成
        /// </summary>
        private void StartNextProgress()
        {
            if (_isStop || _progressList.Count == 0)
            {
                iProgress = null;
                if (IsCloneTransfer)
                {
                    OnCloneAllProgressFinished();
                }
                else
                {
                    TransferComplete("MSG_COM_Transfer_Completed", null);
                }
                return;
            }
            iProgress = _progressList[0];
            _progressList.RemoveAt(0);
            iProgress.SyncCigErrorMsgEvent += new AbstractProgress.SyncCigErrorMsgHandler(iProgress_SyncCigErrorMsgEvent);
            iProgress.CurrentTransferTypeEvent += new AbstractProgress.CurrentTransferTypeHandler(iProgress_CurrentTransferTypeEvent);
            iProgress.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
            iProgress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(iProgress_FileTotalProgressMessageEvent);
            iProgress.ProgressFileNameEvent += new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
            iProgress.TrackCreateCompletedEvent += new AbstractProgress.TrackCreateCompletedHandler(iProgress_TrackCreateCompletedEvent);
            iProgress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
            iProgress.startProgress();
        }

        /// <summary>
        /// 一个传输完成，开始下一个
        /// </summary>
        private void iProgress_FileProgressCompleteEvent(string messID, params object[] parms)
        {
            AbstractProgress progress = iProgress;
            if (progress != null)
            {
                progress.SyncCigErrorMsgEvent -= new AbstractProgress.SyncCigErrorMsgHandler(iProgress_SyncCigErrorMsgEvent);
                progress.CurrentTransferTypeEvent -= new AbstractProgress.CurrentTransferTypeHandler(iProgress_CurrentTransferTypeEvent);
                progress.FileErrorMessageEvent -= new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
                progress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(iProgress_FileTotalProgressMessageEvent);
                progress.ProgressFileNameEvent -= new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
                progress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(iProgress_TrackCreateCompletedEvent);
                progress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
            }
            this.IsRefreshData = true;
            StartNextProgress();
        }

        /// <summary>
        /// 容量检验失败消息
        /// </summary>
        /// <param name="errorCode">错误代码</param>
        private void iProgress_SyncCigErrorMsgEvent(int errorCode)
        {
            string showMsg = "";
            if (errorCode == -2)
            {
                showMsg = LanguageResManager.GetResourceValue("Common_id_33");
            }
            else if (errorCode == -1)
            {
                showMsg = LanguageResManager.GetResourceValue("Common_id_34");
            }
            if (IsCloneTransfer)
            {
                if (CloneSyncErrorEvent != null)
                {
                    CloneSyncErrorEvent(showMsg);
                }
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ConfirmWindow cWindow = new ConfirmWindow(ButtonType.Ok, showMsg);
                if (transferWindow != null)
                {
                    cWindow.Owner = transferWindow;
                }
                cWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                cWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// 当前传输文件的类型
        /// </summary>
        private void iProgress_CurrentTransferTypeEvent(String typeName)
        {
            if (IsCloneTransfer)
            {
                return;
            }
            MenuItemCategory category = MenuItemCategory.Music;
            if (typeName == MediaType.Video.ToString() || typeName == MediaType.TVShow.ToString() || typeName == MediaType.MusicVideo.ToString())
            {
                category = MenuItemCategory.Videos;
            }
            else if (typeName == MediaType.Book.ToString() || typeName == MediaType.Pdf.ToString() || typeName == MultipleTransType.Ibooks.ToString())
            {
                category = MenuItemCategory.iBooks;
            }
            else if (typeName == MediaType.Ringtone.ToString() || typeName == MultipleTransType.Ringtone.ToString())
            {
                category = MenuItemCategory.RingTones;
            }
            else if (typeName == MultipleTransType.App.ToString())
            {
                category = MenuItemCategory.Apps;
            }
            else if (typeName == MediaType.photo.ToString())
            {
                category = MenuItemCategory.Photos;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.TransferTemplete == null)
                {
                    this.TransferTemplete = new TransferControl();
                }
                this.TransferTemplete.SetAnimationImage(category);
            }));
        }

        /// <summary>
        /// 传输的文件名
        /// </summary>
        private void iProgress_ProgressFileNameEvent(string fileName)
        {
            if (IsCloneTransfer)
            {
                if (CloneSyncFileNameChangedEvent != null)
                {
                    CloneSyncFileNameChangedEvent(fileName);
                }
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressItem = fileName;
                this.AddMessageToListView(this.ProgressItem);
            }));
        }

        /// <summary>
        /// 传输失败消息
        /// </summary>
        private void iProgress_FileErrorMessageEvent(string messID, params object[] parms)
        {
            if (IsCloneTransfer)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressItem = GetMessageText(messID, parms);
                this.AddMessageToListView(this.ProgressItem);
            }));
        }

        /// <summary>
        /// 单条传输完成
        /// </summary>
        private void iProgress_FileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            if (IsCloneTransfer)
            {
                if (CloneSingleSyncProgressEvent != null)
                {
                    CloneSingleSyncProgressEvent();
                }
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this._currCount++;
                this.CurrCount = this._currCount;
                this.ProgressText = String.Format("{0}/{1}", this._currCount, this._totalCount);
                double percentage = Math.Round(((double)this._currCount / (double)this._totalCount) * 100, 4);
                if (!double.IsNaN(percentage))
                {
                    if (percentage > 100)
                    {
                        percentage = 100;
                    }
                    this.ProgressValText = Convert.ToInt32(percentage) + "%";
                    this.ProgressValue = percentage * ProgramWidth / 100;
                    if (this.ProgressValue > ProgramWidth)
                    {
                        this.ProgressValue = ProgramWidth;
                    }
                    this.ControlPercentVisible();
                    this.ProgressAnimation();
                    this.ProgressMiniValue = percentage * MiniProgressWidth / 100;
                    this.SetMainWindowTaskBar(percentage);
                }
            }));
        }

        /// <summary>
        /// 条目在目标设备上创建完成：未注册时记录剩余免费条目
        /// </summary>
        private void iProgress_TrackCreateCompletedEvent(object track)
        {
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                ProgramValidTools validTools = ProgramValidTools.getInstance();
                int usedItems = validTools.FreeItems - 1;
                validTools.RecordTransFreeCount(usedItems);
            }
        }

        /// <summary>
        /// 克隆/合并传输全部完成
        /// </summary>
        private void OnCloneAllProgressFinished()
        {
            if (CloneAllProgressFinishedEvent != null)
            {
                CloneAllProgressFinishedEvent();
            }
        }

        /// <summary>
        /// 传输完成
        /// </summary>
        private void TransferComplete(string messID, params object[] parms)
        {
            LogMessager.WriteInfo("to device transfer complete.");
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string reStr = GetMessageText(messID, parms);
                this.ProgressItem = reStr;
                this.MessageTitle = reStr;
                this.AddMessageToListView(reStr);
                CloseTransferAnimation(0);
            }));
            this.SetMainWindowTaskBarState(TaskbarItemProgressState.None);
            this.TransComplete = true;

            ProgramValidTools validTools = ProgramValidTools.getInstance();
            validTools.ReadConfigFileData();
            this.CloseTimer();
            this.CloseTransferWindow();
        }
        #endregion

        #region >>>UI Control<<<
        /// <summary>
        /// 添加消息到列表
        /// </summary>
        /// <param name="message">消息文本</param>
        private void AddMessageToListView(string message)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PrepareViewModel newPre = new PrepareViewModel();
                newPre.PrepareName = message;
                RepareDatas.Add(newPre);
            }));
        }
        #endregion
    }
}
