/*
 * Exports tracks from a connected device into the desktop music library, in one of three modes
 * chosen by the constructor: a given track list, one device playlist, or a full rebuild of every
 * track and user playlist. BeforeProgress checks the edition and per-device export counters,
 * starts device sync and subscribes to the shared static itunesApp. DoProgress sorts each track
 * into one of two groups. Tracks missing from the parsed library are copied into artist and album
 * folders. Tracks the library already holds are re-added by their existing location. Paths go to
 * the library in batches of ten, and playlists are recreated last. OnFinshMes stores the success
 * count, releases the app and unsubscribes its handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using CalrivioPodLib.CPod;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes.ResManager;
using ralviTo.Dialog;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.LibraryWriteData;
using iTunesAnalyze.Util;
using ToolsHelper;
using System.Windows.Threading;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using RegisterInfo = ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
namespace ralviTo.Classes.ProgressMessage
{
    /// <summary>
    /// iTunes音乐导入
    /// </summary>
    public class iTunesLibExporter : AbstractProgress
    {
        /// <summary>
        /// 单体歌单导出
        /// </summary>
        private UInt64 _singlePlaylistID;
        /// <summary>
        /// iTunes自动化接口类
        /// </summary>
        public static iTunesAppClass itunesApp;
        /// <summary>
        /// 导入文件夹
        /// </summary>
        private string _exprtFolder { get; set; }
        /// <summary>
        /// 导出歌曲列表
        /// </summary>
        private IList _exTrackList { get; set; }
        /// <summary>
        /// 导出歌单
        /// </summary>
        private IList _exPlaylist { get; set; }
        /// <summary>
        /// 设备实例
        /// </summary>
        protected CIPod _pod;
        /// <summary>
        /// 开始时间
        /// </summary>
        protected DateTime _startTime;
        /// <summary>
        /// 停止标志
        /// </summary>
        protected bool _stopFlag;
        /// <summary>
        /// 导出类型
        /// </summary>
        private ExportTypeEnum exportTypeEnum;
        /// <summary>
        /// 当前操作的窗口
        /// </summary>
        private Window _window;
        /// <summary>
        /// 构造为歌曲列表导出
        /// </summary>
        /// <param name="identify"></param>
        /// <param name="tracklist"></param>
        /// <param name="window"></param>
        public iTunesLibExporter(string identify, IList tracklist, Window window)
        {
            // Track-list mode exports only the given tracks, and _exPlaylist stays null, so no
            // playlists are recreated.
            this.exportTypeEnum = ExportTypeEnum.Tracks;
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            _exTrackList = tracklist;
            _window = window;
        }
        /// <summary>
        /// 构造为单体歌单
        /// </summary>
        /// <param name="identify"></param>
        /// <param name="playlistId"></param>
        public iTunesLibExporter(string identify, UInt64 playlistId, Window window)
        {
            // Single-playlist mode resolves the playlist and its tracks later in DoProgress from
            // this id; an id of 0 resolves nothing.
            this.exportTypeEnum = ExportTypeEnum.SinglePlaylist;
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            _singlePlaylistID = playlistId;
            _window = window;
        }

        /// <summary>
        /// Rebuild mode: DoProgress gathers every exportable device track and every user playlist
        /// itself.
        /// </summary>
        public iTunesLibExporter(string identify, Window window)
        {
            this.exportTypeEnum = ExportTypeEnum.Rebuild;
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            _window = window;
        }

        /// <summary>
        /// Fills _exPlaylist from the device's user playlists, leaving out podcast, audiobook,
        /// iTunes U, master and smart playlists. Each entry is marked IsSystemPlaylist when the
        /// library has a playlist of the same name with a positive Distinguishedkind. If the
        /// library or its playlist list is null, _exPlaylist is left unchanged.
        /// </summary>
        internal void SearchAllPlaylist()
        {
            Library library = LoadiTunesLib();
            if (library != null)
            {
                var _sysplaylist = (library.Playlists != null) ? library.Playlists.Where(pl => pl.Distinguishedkind > 0).ToList() : null;
                if (_sysplaylist != null)
                {
                    var _userplaylist = _pod.Playlists.BindingList.Where(p => !p.IsPodcastPlaylist && !p.IsAudiobookPlaylist && !p.IsiTunesUPlaylist && !p.IsMaster && !p.IsSmartPlaylist).ToList();
                    PlaylistDiscrible _item = null;
                    _exPlaylist = new List<PlaylistDiscrible>();
                    foreach (Playlist _pl in _userplaylist)
                    {
                        // Exact, case-sensitive name match against the library's built-in
                        // playlists; any match at all marks the entry as a system playlist.
                        int _count = _sysplaylist.Where(pl => pl.Name == _pl.Name).ToList().Count();
                        _item = new PlaylistDiscrible();
                        _item.PlaylistName = _pl.Name;
                        _item.PlaylistID = _pl.Id;
                        _item.IsSystemPlaylist = _count > 0 ? true : false;
                        // Items holds device track ids, which the playlist import matches against
                        // the descriptors in destList.
                        _item.Items = _pl.Tracks.Select(t => (int)t.Id).ToList();
                        _exPlaylist.Add(_item);
                    }
                }
            }
        }

        /// <summary>
        /// 处理前事件
        /// </summary>
        protected override bool BeforeProgress()
        {
            #region 初始化值
            // A null _pod skips every check and still returns true.
            if (_pod != null)
            {
                //检测当前软件是否支持iTunesLib
                if (!RegisterInfo.SoftwareInfo.getInstence().IsSupportiTunesLib)
                {
                    //设置完成
                    CompletedEvt(true, "");
                    // Returning false after CompletedEvt(true, "") ends the run before any sync
                    // starts.
                    return false;
                }
                // Both counters are read per device serial number; a value of -1 for either blocks
                // an unregistered copy below.
                DeviceRegInfo _devinfo = DeviceRegInfo.getInstence();
                DeviceExportNum = _devinfo.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.eitunesexportnum);
                DeviceImportNum = _devinfo.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.eitunesimportnum);
                // The free edition ends the run only when CheckSoftwareIsNotSupportiTunes holds;
                // otherwise it goes on, and DoProgress then stops after the first track queued for
                // copying.
                if (software.ProgramBaseInfo.AppType == ProgramType.eFree)
                {
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        Share.UpdateProduct _tip = new ralviTo.Share.UpdateProduct();
                        StatisticsTool.SetWindowOwner(_tip, _window);
                        _tip.ShowDialog();
                        CompletedEvt(true, "");
                        return false;
                    }
                }
                else if (!SoftwareInfo.IsRegister)
                {
                    Share.Information _information = null;
                    // For an unregistered copy, the run stops when this device's past exports plus
                    // successcount reach ExportNum. For example, with ExportNum 20 and
                    // DeviceExportNum 20 it stops; with 15 it shows the same dialog and goes on.
                    // successcount is 0 on a new instance.
                    if (this.SuccessCount + DeviceExportNum >= software.ExportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                    {
                        _information = new ralviTo.Share.Information(_pod);
                        StatisticsTool.SetWindowOwner(_information, _window);
                        _information.ShowDialog();
                        CompletedEvt(true, "");
                        return false;
                    }
                    else
                    {
                        _information = new ralviTo.Share.Information(_pod);
                        StatisticsTool.SetWindowOwner(_information, _window);
                        _information.ShowDialog();
                    }
                }
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ITIP049"));
                // Device sync starts here and is ended at the close of DoProgress or by
                // WindowCloseToEndSync.
                this._pod.StartSync(); //同步开始
                // The parsed result is not kept; the call only waits for the library file to
                // appear, or shows its dialog.
                LoadiTunesLib();
                // Device copy progress is routed to OnFileCopyProgress until DoProgress removes
                // this handler after the playlist step.
                _pod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                // itunesApp is static, so one instance is created once and shared by every
                // exporter.
                if (itunesApp == null)
                {
                    FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ITIP048"));
                    itunesApp = iTunesAnalyze.LibraryWriteData.iTunesAppClass.getInstence();
                }
                // These handlers are removed only by ClearEvent inside OnFinshMes, so a run that
                // never reaches OnFinshMes leaves them on the shared instance, and the next run
                // adds a second set.
                itunesApp.FinshEvent += new iTunesAppClass.FinshHandler(OnFinshMes);//添加事件
                itunesApp.ProssgerMessageEvent += new iTunesAppClass.ProssgerMessageHandler(OnProssgerMsg);
                itunesApp.CopyFilePrssagerEvent += new iTunesAppClass.CopyFileProssgerHandler(OnCopyFileiTunesProssger);
            }
            #endregion
            return true;
        }
        /// <summary>
        /// Number of matched tracks already in the library's master playlist; these are counted but
        /// not imported again.
        /// </summary>
        private int ExistCount
        {
            get
            {
                return existcount;
            }
        }

        int existcount = 0;

        /// <summary>
        /// Imported-file count, raised by reference inside itunesApp.ImportFilesToLibrary; it feeds
        /// the limit check and is written to the device's export counter.
        /// </summary>
        private int SuccessCount
        {
            get
            {

                return successcount;
            }
        }
        int successcount = 0;

        /// <summary>
        /// Recreated-playlist count, updated by reference during the playlist import.
        /// </summary>
        private int PlayListCount
        {
            get
            {
                return playlistcount;
            }
        }
        int playlistcount = 0;

        /// <summary>
        /// Runs in four phases: resolve the tracks and playlists for the mode, sort tracks into
        /// copy and matched groups while importing matched ones in batches, copy the missing files
        /// from the device and import them, then recreate playlists. ThreadBreak is checked between
        /// items and stops each phase early.
        /// </summary>
        protected override void DoProgress()
        {
            if (exportTypeEnum == ExportTypeEnum.Rebuild)
            {
                SearchAllPlaylist();
                // Unknown, photo and unsupported media types are never exported.
                this._exTrackList = this._pod.Tracks.BindingList.Where(t => t.MediaType != MediaType.eunknown && t.MediaType != MediaType.ePhoto && t.MediaType != MediaType.eNotSupport).ToList();
            }
            else if (exportTypeEnum == ExportTypeEnum.SinglePlaylist)
            {
                bool IsDefault = false;
                if (_singlePlaylistID != 0)
                {
                    Playlist _playlist = null;
                    var results = _pod.Playlists.BindingList.Where(p => (ulong)p.Id == this._singlePlaylistID);
                    if (results != null)
                        _playlist = results.FirstOrDefault();
                    if (_playlist != null)
                    {
                        Library library = LoadiTunesLib();
                        if (library != null)
                        {
                            var _sysplaylist = (library.Playlists != null) ? library.Playlists.Where(pl => pl.Distinguishedkind > 0).ToList() : null;
                            if (_sysplaylist != null)
                            {
                                int _count = _sysplaylist.Where(pl => pl.Name == _playlist.Name).ToList().Count();
                                IsDefault = _count > 0 ? true : false;
                            }
                        }
                        // A name clash with a built-in library playlist needs the user's consent
                        // on the UI thread. On Cancel, _exPlaylist stays null, and the playlist's
                        // tracks are still exported without the playlist.
                        if (IsDefault) //system playlist
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ConfirmFrm _confirm = new ConfirmFrm(string.Format(ResourceHelper.getInstence().GetMessage("ITIP009"), _playlist.Name), ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.OKCancel, ConfirmIcon.Question);
                                StatisticsTool.SetWindowOwner(_confirm, _window);
                                _confirm.ShowDialog();
                                if (_confirm.FirmResult)
                                {
                                    PlaylistDiscrible _item = new PlaylistDiscrible();
                                    _item.IsSystemPlaylist = IsDefault;
                                    _item.PlaylistID = _playlist.Id;
                                    _item.PlaylistName = _playlist.Name;
                                    _item.Items = _playlist.Tracks.Select(t => (int)t.Id).ToList();
                                    this._exPlaylist = new List<PlaylistDiscrible>();
                                    this._exPlaylist.Add(_item);
                                }
                            });
                        }
                        else
                        {
                            PlaylistDiscrible _item = new PlaylistDiscrible();
                            _item.IsSystemPlaylist = IsDefault;
                            _item.PlaylistID = _playlist.Id;
                            _item.PlaylistName = _playlist.Name;
                            _item.Items = _playlist.Tracks.Select(t => (int)t.Id).ToList();
                            this._exPlaylist = new List<PlaylistDiscrible>();
                            this._exPlaylist.Add(_item);
                        }
                        // The track list is set whatever the confirmation result, with the same
                        // media-type filter as rebuild mode.
                        this._exTrackList = _playlist.Tracks.Where(t => t.MediaType != MediaType.eunknown && t.MediaType != MediaType.ePhoto && t.MediaType != MediaType.eNotSupport).ToList();
                    }
                }
            }
            //文件数
           
            this.existcount = 0;
            // The counters are reset on every run so the final summary counts only this export.
            this.successcount = 0;
            this.playlistcount = 0;
            // The root drive of the music folder is used later for the free-space check before
            // each copy.
            this._exprtFolder = iTunesAppClass.GetiTunesMusicFolder();
            DriveInfo _driveInfo = null;
            long _freesapce = 0;
            // When no music folder is known and no library file exists, the library configuration
            // is initialised and the folder read again.
            if (string.IsNullOrEmpty(_exprtFolder) && !System.IO.File.Exists(UtilTool.ReadiTunesMuiscFolder() + @"\iTunes\iTunes Library.itl"))
            {
                ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ITIP027"));
                CommoniTunes.getInstence(true); //初始化iTunes配置
                _exprtFolder = iTunesAppClass.GetiTunesMusicFolder();
            }
            if (!string.IsNullOrEmpty(this._exprtFolder))
            {
                _driveInfo = new DriveInfo(new DirectoryInfo(this._exprtFolder).Root.ToString());
            }

            // Running total of paths handed to the library, shown as "done/total" against
            // _trackscount.
            var _start = 0;
            // One descriptor per processed track. Copy items have IsCopy true; matched items point
            // at the existing library location.
            var destList = new List<ImportFileDiscrible>();
            if (this._pod != null && this._exTrackList != null && !string.IsNullOrEmpty(this._exprtFolder))
            {
                // _pcount counts copy attempts, including failed ones; _iphonecount is the total
                // number of descriptors.
                int _pcount = 0, _iphonecount = 0;
                if (this._exTrackList.Count > 0)
                {
                    ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));

                    string sNewpath = "";

                    #region 歌曲导入

                    // With a null library, _alltracklist stays null and every track goes to the
                    // copy branch.
                    Library _library = LoadiTunesLib(); //加载后通过检测方式实现
                    List<iTunesAnalyze.Entity.Track> _alltracklist = null;
                    List<iTunesAnalyze.Entity.Playlist> _playlist = null;
                    int _trackscount = this._exTrackList.Count;
                    iTunesAnalyze.Entity.Playlist _mplaylist = null;
                    int _iphoneTrackcount = 0;
                    if (_library != null)
                    {
                        _alltracklist = _library.Tracks;
                        _playlist = _library.Playlists;
                        if (_playlist != null && _playlist.Count > 0)
                        {
                            // Items of the master playlist hold the library track ids, used to
                            // tell whether a matched track is still present in the library.
                            _mplaylist = _playlist.Where(p => p.Master == true).First(); //分析当前文件夹下库默认的歌单是什么，做来判断是否存在于当前默认歌单的歌曲
                        }
                    }

                    // Pending batch of paths, flushed to the library whenever it reaches ten
                    // entries.
                    List<string> files = new List<string>();
                    // Counts tracks queued for copying; this count, not successcount, drives the
                    // in-loop export limits.
                    var fileconut = 0;
                    foreach (Track track in this._exTrackList)
                    {
                        if (ThreadBreak)
                        {
                            break;
                        }
                        _iphoneTrackcount++;
                        // The display name is the title plus the extension from the last dot of
                        // the device path, e.g. "Song" with "\x\a.mp3" gives "Song.mp3".
                        this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM006", track.Title + track.FilePath.Substring(track.FilePath.LastIndexOf('.')), _iphoneTrackcount.ToString(), _trackscount.ToString()));
                        //源文件路径
                        var filepath = track.FilePath;
                        //获得扩展名
                        var extension = filepath.Substring(filepath.LastIndexOf('.'));
                        //根据扩展名和歌曲创建目标文件名
                        var filename = FileValidate.getInstence().ReplaceSpecialChar(track.Title) + extension;
                        // Artist and album are cleaned with ReplaceSpecialChar because they become
                        // folder names; the match below still compares the raw values.
                        var artist = FileValidate.getInstence().ReplaceSpecialChar(track.Artist);
                        var album = FileValidate.getInstence().ReplaceSpecialChar(track.Album);

                        //计算文件是否存在
                        //存在直接复制文件
                        List<iTunesAnalyze.Entity.Track> ExsitTrack = null;
                        if (_alltracklist != null)
                        {
                            // A track matches only when title, album and artist are all exactly
                            // equal; a difference in any one sends it to the copy branch.
                            ExsitTrack = _alltracklist.Where(p => p.Name == track.Title && p.Album == track.Album && p.Artist == track.Artist).ToList();
                        }
                        if (ExsitTrack == null || ExsitTrack.Count == 0)//不存在本次需要拷贝
                        {
                            // Empty names fall back to fixed folder names so the path always has
                            // both levels.
                            if (string.IsNullOrEmpty(artist))
                            {
                                artist = "Unknown Artist";
                            }
                            if (string.IsNullOrEmpty(album))
                            {
                                album = "Unknown Album";
                            }
                            //目标文件地址 
                            var desPath = Path.Combine(this._exprtFolder, artist);
                            // The target is <music folder>\<artist>\<album>\<title><ext>, e.g.
                            // D:\Music with artist A, album B, title T and .mp3 gives
                            // D:\Music\A\B\T.mp3.
                            desPath = Path.Combine(desPath, album);

                            // The folder is created now, before the copy phase, even if that copy
                            // is later skipped or fails.
                            if (!Directory.Exists(desPath))
                            {
                                Directory.CreateDirectory(desPath);
                            }
                            sNewpath = Path.Combine(desPath, filename);
                            
                            ImportFileDiscrible _file = new ImportFileDiscrible();
                            // The source is the device drive letter joined to the track's device
                            // path.
                            _file.FilePath = _pod.FileSystem.DriveLetter + track.FilePath;
                            _file.DestFilePath = CommonTools.GetAvailablePath(sNewpath);
                            _file.IsCopy = true;
                            _file.TrackID = (int)track.Id;
                            _file.IsExsit = false;
                            _file.TrackName = track.Title;
                            _file.TrackAlbum = track.Album;
                            _file.TrackArtist = track.Artist;
                            destList.Add(_file);
                            fileconut++;
                            // The free edition breaks after the very first queued copy, which also
                            // stops processing every later track, including matched ones.
                            if (software.ProgramBaseInfo.AppType == ProgramType.eFree)
                            {
                                this.ProductLimitShowEvt(null, "Upgrade");
                                break;
                            }
                            else if (!SoftwareInfo.IsRegister && fileconut + this.DeviceExportNum >= software.ExportNum)
                            {
                                this.ProductLimitShowEvt(this._pod, "InformationDuplicate");
                                break;
                            }
                            else
                            {
                                // Copy items skip the matched-track handling below.
                                continue;
                            }
                        }
                        //存在判断Itunes里面存在不存在这个文件，不存在复制文件源路径为ipod上的路径
                        bool _exist = false;
                        // The first match decides; the track counts as present when its library
                        // Trackid is among the master playlist's items.
                        _exist = _mplaylist.Items.Where(p => p == ExsitTrack[0].Trackid).Count() > 0 ? true : false;

                        ImportFileDiscrible _fileitem = new ImportFileDiscrible();
                        _fileitem.FilePath = _pod.FileSystem.DriveLetter + track.FilePath;
                        // Matched items keep their library location and have IsCopy false, so the
                        // copy phase only reports them.
                        _fileitem.DestFilePath = ExsitTrack[0].Location;
                        _fileitem.IsCopy = false;
                        _fileitem.TrackID = (int)track.Id;
                        _fileitem.IsExsit = _exist;
                        // Tracks missing from the master playlist are re-added by their existing
                        // path; tracks still present are only counted.
                        if (!_exist)
                        {
                            files.Add(_fileitem.DestFilePath);
                        }
                        else
                        {
                            existcount++;
                        }
                        _fileitem.TrackName = track.Title;
                        _fileitem.TrackAlbum = track.Album;
                        _fileitem.TrackArtist = track.Artist;
                        destList.Add(_fileitem);
                        // Batches of ten limit the paths sent per call; e.g. after the second
                        // flush, _start is 20 and the text shows "20/_trackscount".
                        if (files.Count() >= 10)
                        {
                            _start = _start + files.Count();
                            this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP046"), _start.ToString() + "/" + _trackscount.ToString()));
                            ImportFilesToiTunesLib(files);
                            files.Clear();
                            GC.Collect();
                        }
                    }
                    // Cancellation skips the last flush, the copy phase and the final import, but
                    // still reaches the playlist step below.
                    if (!ThreadBreak)
                    {
                        //最后导入
                        if (files.Count > 0)
                        {
                            _start = _start + files.Count();
                            this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP046"), _start.ToString() + "/" + _trackscount.ToString()));
                            ImportFilesToiTunesLib(files);
                            files.Clear();
                            GC.Collect();
                        }

                        #endregion
                        if (!ThreadBreak)
                        {
                            _iphonecount = destList.Count();
                            if (destList.Count > 0)
                            {
                                // TotalItem and transTotalSize cover only copy items; if reading a
                                // file length throws, the byte total keeps its earlier value.
                                this.TotalItem = destList.FindAll(p => p.IsCopy == true).Count();
                                try
                                {
                                    this.transTotalSize = destList.Where(p => p.IsCopy == true).Select(p => this._pod.FileSystem.GetFileLength(Path.Combine(this._pod.FileSystem.DriveLetter, p.FilePath))).Sum();
                                }
                                catch { }
                            }
                            this.CalculateTimer.Start();
                            // Copies run in destList order, so files are copied in the same order
                            // as their device tracks.
                            foreach (ImportFileDiscrible item in destList)
                            {
                                if (ThreadBreak)
                                {
                                    break;
                                }
                                if (item.IsCopy)
                                {
                                    if (this._pod.FileSystem.FileExists(Path.Combine(this._pod.FileSystem.DriveLetter, item.FilePath)))
                                    {
                                        // Free space is read again before each file and must be
                                        // strictly greater than its size.
                                        _freesapce = _driveInfo.AvailableFreeSpace;
                                        long _filesize = this._pod.FileSystem.GetFileLength(Path.Combine(this._pod.FileSystem.DriveLetter, item.FilePath));
                                        if (_freesapce > _filesize)
                                        {
                                            _pcount++;
                                            string _currmsg = ResourceHelper.getInstence().GetMessage("IIMP001");
                                            var _filename = "";
                                            // If the destination cannot be parsed as a file path,
                                            // the whole path is shown instead of just its name.
                                            try
                                            {
                                                _filename = new FileInfo(item.DestFilePath).Name;
                                            }
                                            catch
                                            {
                                                _filename = item.DestFilePath;
                                            }
                                            this.ProcessMessageEvt(string.Format(_currmsg, _filename, _pcount.ToString(), _iphonecount.ToString()));
                                            try
                                            {
                                                // A path is queued for import only after its copy
                                                // succeeds; a failed copy is logged, reported, and
                                                // the loop moves to the next item.
                                                _pod.CopyFileFromDevice(item.FilePath.ToString(), item.DestFilePath.ToString());
                                                files.Add(item.DestFilePath);
                                            }
                                            catch (Exception ex)
                                            {
                                                LogMessager.Init();
                                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.eError);
                                                //跳过

                                                transTotalSize -= currentFileSize - currentFileCopidSize;
                                                // The line above removes the uncopied remainder of
                                                // the failed file, currentFileSize minus
                                                // currentFileCopidSize, from transTotalSize, so the
                                                // byte total stops counting bytes that will not
                                                // arrive.
                                                var dfilename = "";
                                                try
                                                {
                                                    dfilename = new FileInfo(item.FilePath).Name;
                                                }
                                                catch
                                                {
                                                    dfilename = "";
                                                }
                                                this.ProgressErrorEvt(string.Format("{0} file transfers fail", dfilename), false);
                                            }
                                            // CurrentItem follows attempts, so failed copies still
                                            // move the item progress forward.
                                            CurrentItem = _pcount;
                                            // Copied files are imported in the same batches of ten
                                            // as matched ones.
                                            if (files.Count() >= 10)
                                            {
                                                _start = _start + files.Count();
                                                this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP046"), _start.ToString() + "/" + _trackscount.ToString()));
                                                ImportFilesToiTunesLib(files);
                                                files.Clear();
                                                GC.Collect();
                                            }
                                        }
                                        else
                                        {
                                            this.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP054"), _driveInfo.Name));
                                            // Every copy item not yet attempted counts as failed;
                                            // e.g. 50 copy items with 12 attempted adds 38 to
                                            // faildcount, and copying stops.
                                            faildcount += destList.Count(p => p.IsCopy) - _pcount;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A copy item whose file no longer exists on the device is
                                        // reported and skipped without counting toward _pcount.
                                        this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage("IFile001"), item.TrackName + new FileInfo(item.FilePath).Extension));
                                    }
                                }
                                else
                                {
                                    this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM007", new FileInfo(item.FilePath).Name));
                                }
                            }
                            // The last partial batch (fewer than ten paths) is imported here
                            // unless cancelled.
                            if (!ThreadBreak && files.Count > 0)
                            {
                                _start = _start + files.Count();
                                this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP046"), _start.ToString() + "/" + _trackscount.ToString()));
                                ImportFilesToiTunesLib(files);
                                files.Clear();
                                GC.Collect();
                            }
                        }
                    }

                }
                this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
                #region 导入歌单操作
                // After a cancel, or when there are no playlists, OnFinshMes is called directly,
                // so the counts are still stored and reported. In the playlist branch, OnFinshMes
                // is reached through the FinshEvent subscription, or when the import is cancelled.
                if (!ThreadBreak && this._exPlaylist != null && this._exPlaylist.Count > 0)
                {
                    this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM014"));
                    // playlistcount is passed by reference so the summary shows how many playlists
                    // were created.
                    ImportPlaylistToiTunesLib(this._exPlaylist, destList,ref playlistcount);
                }
                else
                {
                    OnFinshMes();
                }
                #endregion
                // The copy-progress handler added in BeforeProgress is removed before sync ends.
                this._pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                if (this._pod != null)
                {
                    this._pod.EndSync();
                }
            }
            else if (this._pod != null)
            {
                OnFinshMes();
                this._pod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                this._pod.EndSync();
            }
        }
        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <returns></returns>
        public override bool WindowCloseToEndSync()
        {
            // Ends device sync when the window closes, so an interrupted run does not leave the
            // device syncing.
            this._pod.EndSync();
            return base.WindowCloseToEndSync();
        }
        /// <summary>
        /// 加载iTunesLib
        /// </summary>
        public iTunesAnalyze.LibraryAnalyze.Library LoadiTunesLib()
        {
            // Finds the library file under the music folder and parses it; returns null when it
            // never appears. Callers treat null as "no library": no playlist flags, and every
            // track is copied.
            iTunesAnalyze.LibraryAnalyze.Library _library = null;

            //添加10s时间，10s内如果还尝试不到结束本次导入
            int _count = 0;
            string libraryPath = UtilTool.ReadiTunesMuiscFolder() + @"\iTunes\iTunes Library.itl";
            if (!System.IO.File.Exists(libraryPath))
            {
                // Creating the shared app instance comes before the polling loop below, which
                // waits for the library file to appear.
                itunesApp = iTunesAnalyze.LibraryWriteData.iTunesAppClass.getInstence();
                while (true)
                {
                    // Up to ten checks with a two-second sleep after each failed one, so the wait
                    // is about twenty seconds at most.
                    if (_count >= 10) break;
                    _count++;
                    if (System.IO.File.Exists(libraryPath)) break;
                    System.Threading.Thread.Sleep(2000);
                }
            }
            if (!System.IO.File.Exists(libraryPath))
            {
                // The dialog runs on the UI thread because this method is called from the worker
                // in DoProgress.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ConfirmFrm _message = new ConfirmFrm(ResourceHelper.getInstence().GetMessage("ITIP005"), ResourceHelper.getInstence().GetMessage("ITIP004"));
                     StatisticsTool.SetWindowOwner(_message, _window);
                    _message.ShowDialog();
                });
                return null;
            }
            else
            {
                FileInfo _file = new FileInfo(libraryPath);
                ParseLibrary _parse = new ParseLibrary();
                _library = _parse.parse(_file);
            }
            return _library;
        }
        /// <summary>
        /// iTunesLib添加文件
        /// </summary>
        /// <param name="files"></param>
        private void ImportFilesToiTunesLib(List<string> files)
        {
            // Sends one batch of paths to the library, creating the shared app instance if needed.
            if (itunesApp == null)
            {
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ITIP048"));
                itunesApp = iTunesAnalyze.LibraryWriteData.iTunesAppClass.getInstence();
            }
            // Each failed call shows a Retry/Cancel dialog on the UI thread; Retry calls the
            // import again with the same batch.
            while (true)
            {
                try
                {
                    // successcount is passed by reference so the app adds each file it imports to
                    // the running total.
                    itunesApp.ImportFilesToLibrary(files, ref successcount);
                }
                catch
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        th.Suspend();
                        string _message = string.Format(ResourceHelper.getInstence().GetMessage("E521001"), software.ProgramBaseInfo.AppName);
                        ConfirmFrm _comfirm = new ConfirmFrm(_message, ResourceHelper.getInstence().GetMessage("ITIP004"), th, ConfirmButton.RetryCancel);
                        StatisticsTool.SetWindowOwner(_comfirm, _window);
                        _comfirm.ShowDialog();
                        if (!_comfirm.FirmResult)
                        {
                            // Cancel sets ThreadBreak, which the loops in DoProgress check before
                            // their next item.
                            th.Resume();
                            this.ThreadBreak = true;
                            return;
                        }
                        th.Resume();
                    });
                    if (this.ThreadBreak)
                    {
                        break;
                    }
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// 导出歌单
        /// </summary>
        /// <param name="ExportPlaylist"></param>
        /// <param name="CopyFileList"></param>
        private void ImportPlaylistToiTunesLib(IList ExportPlaylist, List<ImportFileDiscrible> CopyFileList,ref int playlistcount)
        {
            // Recreates the playlists from ExportPlaylist, using CopyFileList to map device track
            // ids to library paths, with the same Retry/Cancel handling as the file import.
            if (itunesApp == null)
            {
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ITIP048"));
                itunesApp = iTunesAnalyze.LibraryWriteData.iTunesAppClass.getInstence();
            }
            while (true)
            {
                try
                {
                    itunesApp.ImportPlaylistToLibaray(ExportPlaylist, CopyFileList, ref playlistcount);
                }
                catch
                {
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        th.Suspend();
                        string _message = string.Format(ResourceHelper.getInstence().GetMessage("E521001"), software.ProgramBaseInfo.AppName);
                        ConfirmFrm _confirmfrm = new ConfirmFrm(_message, ResourceHelper.getInstence().GetMessage("ITIP004"), th, ConfirmButton.RetryCancel);
                        StatisticsTool.SetWindowOwner(_confirmfrm, _window);
                        _confirmfrm.ShowDialog();
                        if (!_confirmfrm.FirmResult)
                        {
                            th.Resume();
                            this.ThreadBreak = true;
                            return;
                        }
                        th.Resume();
                    });
                    if (this.ThreadBreak)
                    {
                        // The failed import never raises FinshEvent.
                        OnFinshMes();
                        break;
                    }
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Does nothing when itunesApp is null. For an unregistered copy it writes SuccessCount to
        /// the device's export counter, which the next run's limit checks read. It then releases
        /// the app, unsubscribes the handlers and reports success, playlist and existing counts.
        /// </summary>
        private void OnFinshMes()
        {
            if (itunesApp != null)
            {
                if (!SoftwareInfo.IsRegister)
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo _reg = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    _reg.WriteExportNumByKey(_pod.DeviceInfo.SerialNumber, SuccessCount);
                }
                itunesApp.ReleaseCom();
                // Unsubscribing is needed because itunesApp is static; left subscribed, a later
                // exporter's events would also reach this instance.
                ClearEvent();
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ITIP008"), SuccessCount.ToString(), PlayListCount.ToString(), ExistCount.ToString()));
            }
        }

        private void ClearEvent()
        {
            itunesApp.FinshEvent -= new iTunesAppClass.FinshHandler(OnFinshMes);//移除事件
            itunesApp.ProssgerMessageEvent -= new iTunesAppClass.ProssgerMessageHandler(OnProssgerMsg);
            itunesApp.CopyFilePrssagerEvent -= new iTunesAppClass.CopyFileProssgerHandler(OnCopyFileiTunesProssger);
        }

        /// <summary>
        /// Turns the app's progress callback into a file progress message.
        /// </summary>
        private void OnProssgerMsg(string Message, int Totalcount, int Currcount)
        {
            this.FileProgressMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM006", Message, Totalcount.ToString(), Currcount.ToString()));
        }

        private void OnCopyFileiTunesProssger(string Message, int Totalcount, int Currcount)
        {
            // Forwards the app's copy counts to the same progress handler used for device copies,
            // with 0 as the third argument.
            this.OnFileCopyProgress(Totalcount, Currcount, 0);
        }
    }
}
