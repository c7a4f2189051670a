/*
 * Moves a list of local media files onto the device found by the identify key, in two passes.
 * BeforeProgress blocks damaged media and usage limits, starts the sync and hooks copy progress.
 * DoProgress first calls PrepareTrackData, which reads each file's tags (TagLib#, then
 * MediaTypeDll, then blanks), picks a media type and artwork, and adds a track record. It then
 * saves the database and copies each file to the path the new record names. The inherited counters
 * (successcount, ignorecount, exsitcount, faildcount, transTotalSize) are shared by both passes
 * and feed the final report. StopCopying's flag is checked in both loops, and the sync started in
 * BeforeProgress is ended at the close of DoProgress or in WindowCloseToEndSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using ralviTo.Classes;
using System.Windows;
using ralviTo.Classes.ResManager;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib;
using CalrivioPodLib.Exceptions;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace ralviTo.Classes.ProgressMessage {
    public class FileImporter : AbstractProgress {
        /// <summary>
        /// True only while the first embedded picture of the current file has been written to a
        /// temp file; AnalysisArtwork resets it per file and uses it to decide whether to fall back
        /// to folder.jpg.
        /// </summary>
        private bool TempArtworkFile = false;
        protected List<TrackImportEntity> _importEntities = null;
        /// <summary>
        /// Collects the media type of every track added in PrepareTrackData, so only those lists
        /// are rebound once the loop ends.
        /// </summary>
        protected HashSet<MediaType> _rebindSet = new HashSet<MediaType>();
        protected DateTime _startTime = new DateTime();
        /// <summary>
        /// Set by StopCopying from another caller and checked before each file in both the prepare
        /// loop and the copy loop. PrepareTrackData clears it at the start, so a stop only counts
        /// once that pass has begun.
        /// </summary>
        protected bool _stopFlag = false;
        /// <summary>
        /// Drives three things: which file extensions are accepted, which media type is given when
        /// the entity carries none, and whether the ringtone plist is rewritten.
        /// </summary>
        protected NodeType.Nodes _selectedNode;
        //当前播放列表
        /// <summary>
        /// The window that opened the job, owner of the upgrade dialog. Kept as an object so the
        /// job itself holds no WPF type; the dialogs are opened by the progress window.
        /// </summary>
        private object _window;
        /// <summary>
        /// Zero means no target playlist; any other value is looked up and each added track is also
        /// put into that playlist.
        /// </summary>
        private ulong _playlistId;

        /// <summary>
        ///
        /// </summary>
        /// <param name="identify"></param>
        /// <param name="entities"></param>
        public FileImporter(String identify, List<TrackImportEntity> entities, object window) {
            // This constructor leaves _selectedNode at its default value and _playlistId at zero,
            // so tracks go only to the library.
            _pod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this._importEntities = entities;
            this._window = window;
        }

        /// <summary>
        /// 传入传输类型的构造
        /// </summary>
        /// <param name="identify"></param>
        /// <param name="entities"></param>
        /// <param name="selectedNode"></param>
        public FileImporter(String identify, List<TrackImportEntity> entities, NodeType.Nodes selectedNode, object window) {
            _pod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this._importEntities = entities;
            this._selectedNode = selectedNode;
            this._window = window;
        }

        public FileImporter(String identify, List<TrackImportEntity> entities, NodeType.Nodes selectedNode, object window, ulong playlistId) {
            _pod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(identify);
            this._importEntities = entities;
            this._window = window;
            this._selectedNode = selectedNode;
            _playlistId = playlistId;
        }

        /// <summary>
        /// Returning false stops the run before DoProgress. Both refusal paths raise CompletedEvt
        /// or ProgressErrorEvt first so the progress window can close.
        /// </summary>
        protected override bool BeforeProgress() {
            if (_pod != null) {
                if (_pod.iPod.MediaDamage) {
                    ProgressErrorEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), _pod.DeviceInfo.DeviceName), true);
                    return false;
                }
                // The per-serial counters read here are used again in PrepareTrackData to stop
                // adding tracks once the limit would be reached.
                DeviceRegInfo reg = DeviceRegInfo.getInstence();
                //判断传输时是否为收费版，记录当前已传输
                DeviceExportNum = reg.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
                DeviceImportNum = reg.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.ImportNum);
                // Two limit rules apply. The TransferPlus build asks only
                // CheckSoftwareIsNotSupportiTunes, while other builds compare counts when
                // unregistered.
                if (software.ProgramBaseInfo.AppType == ProgramType.TransferPlus) {
                    if (software.CheckSoftwareIsNotSupportiTunes()) {
                        //弹出金牌专享窗体且关闭进度条提示窗口”
                        ShowUpdateProduct();
                        CompletedEvt(true, "");
                        return false;
                    }
                }
                else {
                    if (!SoftwareInfo.IsRegister) {
                        // Blocks when the stored import count already reaches the allowance, or
                        // when either counter came back as -1. Example: ImportNum 20,
                        // DeviceImportNum 20, successcount 0 gives 20 >= 20, so the dialog shows
                        // and the run ends. With DeviceImportNum 5 the dialog still shows, but the
                        // run continues.
                        // The progress window shows the Information dialog for the job's device and
                        // returns when it is closed.
                        if ((successcount + DeviceImportNum) >= software.ImportNum || DeviceExportNum == -1 || DeviceImportNum == -1) {
                            ProductLimitShowEvt(_pod, "Information");
                            CompletedEvt(true, "");
                            return false;
                        }
                        else {
                            ProductLimitShowEvt(_pod, "Information");
                        }
                    }
                }
                // StartSync must come before any track is added. Every path that gets past this
                // point relies on DoProgress or WindowCloseToEndSync to call EndSync.
                _pod.StartSync();
                // GetType returns the runtime type, so a subclass whose full name ends in
                // AirSyncFileImporter skips the file-copy progress hook and instead clears
                // IOS5SyncCancel.
                if (!this.GetType().ToString().EndsWith("AirSyncFileImporter")) {
                    _pod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                }
                else {
                    _pod.iPod.IOS5SyncCancel = false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the upgrade dialog over the window that opened the job. Kept apart from
        /// BeforeProgress so that only this method needs the WPF windows.
        /// </summary>
        private void ShowUpdateProduct() {
            Share.UpdateProduct upgradeWindow = new Share.UpdateProduct();
            StatisticsTool.SetWindowOwner(upgradeWindow, _window as Window);
            upgradeWindow.ShowDialog();
        }

        protected override void DoProgress() {
            if (this._importEntities != null && _pod != null) {
                int processTrackIndex = 0;
                int totalCount = 0;
                // All track records are built and registered before any file is copied. The
                // ignored, existing and failed counts are settled here.
                List<Track> tracks = PrepareTrackData();

                // When some files were skipped, the user is shown either the list of skipped media
                // types or the extensions the selected node accepts.
                if (ignorecount > 0) {
                    if (ignoreMediaTypeSet.Count > 0) {
                        StringBuilder mstypeSB = new StringBuilder();
                        foreach (string mstype in ignoreMediaTypeSet) {
                            // The types are joined with a trailing comma that TrimEnd then
                            // removes; for example "mp3,wav," becomes "mp3,wav".
                            mstypeSB.Append(mstype + ",");
                        }
                        ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP019"), _pod.DeviceInfo.DeviceName, mstypeSB.ToString().TrimEnd(',')));
                    }
                    else {
                        string m_selectedNodeString = _selectedNode.ToString();
                        // The node name is cut after its first underscore, so Category_Ringtone
                        // shows as "Ringtone", together with the extension list for that node.
                        ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP018"), m_selectedNodeString.Substring(m_selectedNodeString.IndexOf('_') + 1), ToolsHelper.Tool.CommonTools.GetSupportFilterFile((_selectedNode).ToString(), _pod.DeviceInfo.IsSupportVideo)));
                    }
                }
                if (ThreadBreak == false) {
                    this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
                    this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM012"));
                    totalCount = tracks.Count;
                    try {
                        // Saves the records added in PrepareTrackData before copying. A database
                        // failure is reported as damaged media, with zero successes and the thread
                        // marked broken.
                        _pod.SaveChanges();
                    }
                    catch (SQLiteOperationException) {
                        ProgressErrorEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), _pod.DeviceInfo.DeviceName), true);
                        successcount = 0;
                        ThreadBreak = true;
                        return;
                    }
                    CalculateTimer.Start();
                    TotalItem = tracks.Count;
                    FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM010"));
                    // Copies one file per track in order. CurrentItem advances even when a copy
                    // fails, so progress always reaches TotalItem unless the run is stopped.
                    foreach (Track track in tracks) {
                        if (_stopFlag || ThreadBreak) {
                            break;
                        }
                        processTrackIndex += 1;
                        StringBuilder processWording = new StringBuilder();
                        string processingStr = ResourceHelper.getInstence().GetMessage("IIMP001");
                        processWording.Append(string.Format(processingStr, new System.IO.FileInfo(track.SrcFilePath).Name, processTrackIndex.ToString(), totalCount.ToString()));
                        ProcessMessageEvt(processWording.ToString());
                        try {
                            // The destination is the record's FilePath under the device drive, so
                            // the copy lands where the database entry already points.
                            _pod.CopyFileToDevice(track.SrcFilePath, Path.Combine(_pod.FileSystem.DriveLetter, track.FilePath));
                            successcount += 1;
                            // Checks for the file after the copy and stores the result on the
                            // track, whether or not the copy itself threw.
                            if (_pod.FileSystem.FileExists(Path.Combine(_pod.FileSystem.DriveLetter, track.FilePath)))
                                track.FileIsExist = true;
                            else
                                track.FileIsExist = false;
                        }
                        catch (Exception e) {
                            // Removes the part of the failed file not yet copied (currentFileSize
                            // minus currentFileCopidSize) from transTotalSize, so the overall size
                            // used for progress only counts bytes that actually moved. The failure
                            // is logged and shown, and the loop goes on to the next track.
                            transTotalSize -= (currentFileSize - currentFileCopidSize);
                            LogMessager.Init();
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
                            ProgressErrorEvt(string.Format("{0} file transfers fail", new System.IO.FileInfo(track.SrcFilePath).Name), false);

                        }
                        this.CurrentItem = processTrackIndex;
                    }

                    // Notify the system a ringtone was updated
                    chkIsNeedRTPlist();

                    // Unregistered copies add this run's successful copies to the per-serial
                    // import counter that BeforeProgress and PrepareTrackData read next time.
                    if (!SoftwareInfo.IsRegister) {
                        DeviceRegInfo reg = DeviceRegInfo.getInstence();
                        reg.WriteImportNumByKey(_pod.DeviceInfo.SerialNumber, successcount);
                    }
                    this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                    // The summary shows the successful copies, the files already on the device and
                    // the failures, in that order.
                    this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), successcount.ToString(), exsitcount.ToString(), faildcount.ToString()));
                }

            }
            // The handler is removed only for the type that added it in BeforeProgress, and
            // EndSync closes the sync whatever the outcome of the loop.
            if (_pod != null && !this.GetType().ToString().EndsWith("AirSyncFileImporter")) {
                _pod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
            }
            if (_pod != null) {
                _pod.EndSync();
            }
        }

        /// <summary>
        /// Runs only for the ringtone node. It writes a plist of every ringtone track on the
        /// device, not just the new ones, into the session temp folder, then copies it over the
        /// device's Ringtones.plist.
        /// </summary>
        protected void chkIsNeedRTPlist() {
            if (_selectedNode == NodeType.Nodes.Category_Ringtone) {
                ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
                List<Track> trackList = _pod.Tracks.FindAll(delegate(Track t) {
                    return t.MediaType == MediaType.Ringtone;
                });
                string filePath = Path.Combine(_pod.iPod.Session.TempFilesPath, "Ringtones.plist");
                CalrivioPodLib.Plist.RingtongPlist.WriteRingtongPlist(filePath, trackList);
                _pod.FileSystem.CopyFileToDevice(filePath, _pod.FileSystem.DriveLetter + "iTunes_Control/iTunes/Ringtones.plist");
            }
        }

        /// <summary>
        /// Returns the tracks registered in the device database, in input order, for DoProgress to
        /// copy. Missing files, unsupported types, duplicates and failures are counted and skipped.
        /// An out-of-disk error or a usage limit ends the loop early.
        /// </summary>
        protected List<Track> PrepareTrackData() {
            _startTime = DateTime.Now;
            _stopFlag = false;
            this.ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
            this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM013"));
            List<Track> track = new List<Track>();

            //支持的文件类型
            string[] supportfilesType = ToolsHelper.Tool.CommonTools.GetSupportFilterFile((_selectedNode).ToString(), _pod.DeviceInfo.IsSupportVideo).Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);

            int processCount = 0;
            // processCount counts every entity visited, including missing and skipped ones, so the
            // out-of-disk arithmetic below works on input positions.
            int totalFile = _importEntities.Count<TrackImportEntity>();
            int processmaxtime = 0;
            foreach (TrackImportEntity entity in this._importEntities) {
                if (ThreadBreak)
                    break;
                processCount++;
                if (_stopFlag || ThreadBreak) {
                    break;
                }

                // A missing source file is reported and skipped without touching any counter.
                FileInfo file = new FileInfo(entity.FilePath);
                if (!file.Exists) {
                    this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("IFile001", file.Name));
                    continue;
                }
                ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM006", new string[] {
                    file.Name, processCount.ToString(), totalFile.ToString()
                }));

                // Use custom handlers to read m4b & m4r tags
                TagLib.File.AddFileTypeResolver(M4bResolver);
                // TagLib# asks custom resolvers first, and a null return hands the file back to
                // its own detection, so only .m4b and .m4r names are forced to the MPEG-4 parser.
                TagLib.File.AddFileTypeResolver(M4rResolver);

                NewTrack newTrack = null;
                try {
                    //判断是传输文件时是传输哪种类型
                    int rela = entity.MediaTypeInt;
                    //转换过来的媒体类型，不需要判断支持性
                    if (!entity.IsContainMediaType) {
                        //不支持的文件类型
                        bool ignore = (supportfilesType.Where(e => e.Replace('*', ' ').Trim() == new FileInfo(entity.FilePath).Extension).ToList<string>().Count > 0) ? false : true;
                        if (ignore) {
                            ignorecount++;
                            continue;
                        }
                    }
                    else {
                        if (!CheckSupportMediaType(_pod, entity.MediaTypeInt, entity.IsVideo)) {
                            ignorecount++;
                            continue;
                        }
                    }
                    // Any exception from opening the file, building the track or reading artwork
                    // drops into the fallback chain. MediaTypeDll is tried next, and if that
                    // throws too, a blank track titled with the file name is used.
                    TagLib.File mediaFile = TagLib.File.Create(entity.FilePath);
                    newTrack = CreateMusicTrack(mediaFile, entity, file.Name);
                    AnalysisArtwork(mediaFile, newTrack, file);
                }
                catch {
                    // 读标签失败，则读默认值
                    try {
                        newTrack = CreateMusicTrack(entity);
                    }
                    catch {
                        newTrack = CreateTrackWithBlank(entity, file.Name);
                    }
                }
                try {
                    // The file size is counted into the running total before Add, because the
                    // total is passed to Add. Every catch below subtracts currentFileSize again so
                    // that skipped files do not count.
                    this.CalculateFileSize(entity.FilePath);

                    // Add returns the database track. Its MediaType is what gets rebound later,
                    // and the playlist receives the track too when one was chosen.
                    Track tt = _pod.Tracks.Add(newTrack, false, transTotalSize);
                    if (_playlistId != 0) {
                        //播放列表页面播放列表不为空，转换歌曲添加到指定播放列表
                        Playlist playlist = _pod.Playlists.GetPlaylistById(_playlistId);
                        if (playlist != null) {
                            playlist.AddTrack(tt);
                        }
                    }

                    track.Add(tt);
                    processmaxtime++;
                    _rebindSet.Add(tt.MediaType);
                    //挨个文件判断是否大于最大允许传输数量，如果跳出
                    if (software.ProgramBaseInfo.AppType == ProgramType.TransferPlus) {
                        if (software.CheckSoftwareIsNotSupportiTunes()) {
                            ProductLimitShowEvt(null, "Upgrade");
                            break;
                        }
                    }
                    else {
                        // The check runs after the track is added, so the last allowed file is
                        // still queued. Example: ImportNum 20 and DeviceImportNum 17 give 3 + 17 =
                        // 20 on the third added file, so three tracks are imported and the loop
                        // stops.
                        if (!SoftwareInfo.IsRegister && processmaxtime + DeviceImportNum >= software.ImportNum) {
                            ProductLimitShowEvt(_pod, "InformationDuplicate");
                            break;
                        }
                    }
                }
                catch (OutOfDiskSpaceException es) {
                    //磁盘控件不足，停止传输，提示
                    faildcount += totalFile - processCount + 1;
                    transTotalSize -= currentFileSize;
                    LogMessager.Init();
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", es.StackTrace, es.Message), LogMessager.LogMessageType.Error);
                    ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage(es.MessageId), es.MsgParas));
                    break;
                }
                catch (TrackAlreadyExistsException esss) {
                    // A duplicate is counted as existing, reported in the text box, and the loop
                    // continues with the next file.
                    exsitcount++;
                    transTotalSize -= currentFileSize;
                    //文件存在
                    LogMessager.Init();
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", esss.StackTrace, esss.Message), LogMessager.LogMessageType.Exception);
                    this.FileMessageToTextBoxEvt(string.Format(ResourceHelper.getInstence().GetMessage(esss.MessageId), esss.MsgParas));
                    System.Threading.Thread.Sleep(0);
                    continue;
                }
                catch (Exception er) {
                    // Any other error counts one failure and falls through to the next file, so
                    // the track is neither returned nor copied.
                    faildcount++;
                    transTotalSize -= currentFileSize;
                    LogMessager.Init();
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", er.StackTrace, er.Message), LogMessager.LogMessageType.Error);
                }
            }

            // Refreshes only the lists whose media types received new tracks.
            CalrivioPodLib.CPod.ReBindListValueTool.ResetReBindListValue(_pod, _rebindSet.ToArray());

            return track;
        }
        /// <summary>
        /// 为没有封面和专辑,作者都是空的创建
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private NewTrack CreateTrackWithBlank(TrackImportEntity entity, String filename) {
            // Every text field is empty and every number zero. Only the title (the file name
            // without its extension), the video flag from the extension, and the media type carry
            // data.
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = entity.FilePath;
            newTrack.Album = string.Empty;
            newTrack.Artist = string.Empty;
            newTrack.Bitrate = 0;
            newTrack.Genre = string.Empty;
            newTrack.Length = 0;
            newTrack.TrackNumber = 0;
            newTrack.AlbumArtist = string.Empty;
            newTrack.Composer = string.Empty;
            newTrack.Year = 0;
            newTrack.Comments = string.Empty;
            newTrack.DiscNumber = 0;
            newTrack.TotalDiscCount = 0;
            newTrack.AlbumTrackCount = 0;
            // IsVideo has to be set before GetMediaType, because the type rules read it.
            newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            newTrack.Title = Path.GetFileNameWithoutExtension(filename);
            newTrack.SampleRate = 0;
            newTrack.AudioChannels = 0;
            //判断类型
            this.GetMediaType(entity, newTrack);
            return newTrack;
        }



        /// <summary>
        /// Lower-cases the extension first, so ".MP3" and ".mp3" both pass. Names outside the
        /// eleven listed return false.
        /// </summary>
        public static bool IsFileSupported(FileInfo file) {
            bool supported = false;

            string ext = file.Extension.ToLower();

            if (ext == ".mp3" ||
                ext == ".m4a" ||
                ext == ".m4v" ||
                ext == ".mov" ||
                ext == ".wav" ||
                ext == ".mp4" ||
                ext == ".aac" ||
                ext == ".m4b" ||
                ext == ".aif" ||
                ext == ".afc" ||
                ext == ".m4r")
                supported = true;

            return supported;
        }
        public static TagLib.File M4bResolver(TagLib.File.IFileAbstraction abstraction, string mimetype, TagLib.ReadStyle style) {
            // EndsWith is case-sensitive here, so "book.M4B" is not claimed and falls back to
            // TagLib#'s own detection.
            return abstraction.Name.EndsWith(".m4b") ? new TagLib.Mpeg4.File(abstraction, style) : null;
        }
        public static TagLib.File M4rResolver(TagLib.File.IFileAbstraction abstraction, string mimetype, TagLib.ReadStyle style) {
            return abstraction.Name.EndsWith(".m4r") ? new TagLib.Mpeg4.File(abstraction, style) : null;
        }
        public void StopCopying() {
            _stopFlag = true;
        }
        /// <summary>
        /// Ends the device sync before the base close handling, for when the window is shut while a
        /// run is in progress.
        /// </summary>
        public override bool WindowCloseToEndSync() {
            _pod.EndSync();
            return base.WindowCloseToEndSync();
        }

        /// <summary>
        /// 根据文件的信息创建当前传输的信息
        /// </summary>
        /// <param name="mediaFile"></param>
        /// <param name="entity"></param>
        /// <param name="NotSuffixFile"></param>
        /// <returns></returns>
        private NewTrack CreateMusicTrack(TagLib.File mediaFile, TrackImportEntity entity, String NotSuffixFile) {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = entity.FilePath;

            // Text tags pass through CheckEncode. Numeric tags are copied as TagLib# reports them,
            // with bitrate in kbit/s and length in whole milliseconds.
            newTrack.Album = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Tag.Album);
            newTrack.Artist = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Tag.FirstPerformer);
            newTrack.Bitrate = (uint)mediaFile.Properties.AudioBitrate;
            newTrack.Genre = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Tag.FirstGenre);
            newTrack.Length = (uint)mediaFile.Properties.Duration.TotalMilliseconds;
            newTrack.TrackNumber = mediaFile.Tag.Track;
            newTrack.AlbumArtist = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Tag.FirstAlbumArtist);
            newTrack.Composer = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Tag.FirstComposer);
            newTrack.Year = mediaFile.Tag.Year;
            newTrack.Comments = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Tag.Comment);
            newTrack.DiscNumber = mediaFile.Tag.Disc;
            newTrack.TotalDiscCount = mediaFile.Tag.DiscCount;
            newTrack.AlbumTrackCount = mediaFile.Tag.TrackCount;
            newTrack.Title = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Tag.Title);
            // When TagLib# reports no media kinds, the extension list in IsVideoFile decides.
            // Otherwise the Video flag decides, even if audio is also present.
            if (mediaFile.Properties.MediaTypes == TagLib.MediaTypes.None) {
                newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            } else {
                newTrack.IsVideo = (mediaFile.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video;
            }

            if (string.IsNullOrEmpty(newTrack.Title)) {
                // An empty title tag falls back to the file name without its extension, for
                // example "Track 01.mp3" becomes "Track 01".
                newTrack.Title = Path.GetFileNameWithoutExtension(NotSuffixFile);
            }
            newTrack.SampleRate = mediaFile.Properties.AudioSampleRate;
            newTrack.AudioChannels = mediaFile.Properties.AudioChannels;
            this.GetMediaType(entity, newTrack);
            return newTrack;
        }

        /// <summary>
        /// A media type carried by the entity wins over the node rules. The ITunesU value is
        /// narrowed to ITunesUAudio, and a zero value leaves the choice to the selected node.
        /// </summary>
        private void GetMediaType(TrackImportEntity entity, NewTrack newTrack) {
            //判断是否转换格式
            if (entity.MediaTypeInt > 0) {
                newTrack.DBMediaType = (MediaType)entity.MediaTypeInt;
                if (newTrack.DBMediaType == MediaType.ITunesU)
                    newTrack.DBMediaType = MediaType.ITunesUAudio;
                return;
            }
            this.CheckMediaType(newTrack, _selectedNode);
        }

        /// <summary>
        /// Fallback reader used when TagLib# fails. If MediaTypeDll reports an empty Info_Version,
        /// it returns null without opening the file. Non-numeric values in the number fields throw,
        /// which sends the caller on to the blank track.
        /// </summary>
        private NewTrack CreateMusicTrack(TrackImportEntity entity) {
            NewTrack newTrack = new NewTrack();
            ToolsHelper.MediaInfo.MediaTypeDll mediaFile = new ToolsHelper.MediaInfo.MediaTypeDll();
            String str = mediaFile.Option("Info_Version", "");
            if (str.Length == 0) {
                return null;
            }
            mediaFile.Option("Info_Parameters");
            mediaFile.Option("Info_Codecs");

            mediaFile.Open(entity.FilePath);
            newTrack.FilePath = mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "CompleteName");
            newTrack.Album = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Album"));
            newTrack.Artist = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Performer"));
            // Bitrate is read in bit/s and divided by 1000; for example "320000" becomes 320. An
            // empty value becomes 0.
            newTrack.Bitrate = Convert.ToUInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.Audio, 0, "BitRate")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.Audio, 0, "BitRate"))) / 1000;
            newTrack.Genre = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Genre"));
            newTrack.Length = Convert.ToUInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Duration")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Duration")));
            newTrack.TrackNumber = Convert.ToUInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Track/Position")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Track/Position")));
            newTrack.AlbumArtist = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Album/Performer"));
            newTrack.Composer = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Composer"));
            try {
                // The date string has "UTC" removed so that DateTime.Parse accepts it, and only
                // the year is kept. Any parse failure leaves Year at 0.
                string DateYear = DateTime.Parse(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Recorded_Date").Replace("UTC", "")).Year.ToString(); //R_D:Thu, 01 Sep 2005 14:38:16 UTC,D时含有时间信息，而年含有后缀UTC,故单独对年截取(非用DateTime.Parse(mediaFile.Get(StreamKind.General, 0, "Recorded_Date")).Year方式)
                newTrack.Year = Convert.ToUInt32(DateYear);
            } catch {
                newTrack.Year = 0;
            }
            newTrack.Comments = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Comment"));
            newTrack.DiscNumber = Convert.ToUInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Part/Position")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Part/Position")));
            newTrack.TotalDiscCount = Convert.ToUInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Part/Position_Total")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Part/Position_Total")));
            newTrack.AlbumTrackCount = Convert.ToUInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Track/Position_Total")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Track/Position_Total")));
            newTrack.Title = CalrivioPodLib.Parsers.Helpers.CheckEncode(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.General, 0, "Title"));
            if (mediaFile.MediaKind == ToolsHelper.MediaInfo.MediaTypes.Unknown) {
                newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
            } else {
                newTrack.IsVideo = (mediaFile.MediaKind & ToolsHelper.MediaInfo.MediaTypes.Video) == ToolsHelper.MediaInfo.MediaTypes.Video;
            }
            if (string.IsNullOrEmpty(newTrack.Title)) {
                var fi = new FileInfo(newTrack.FilePath);
                string fileName = fi.Name;
                // Keeps everything before the last dot, so "a.b.mp3" gives the title "a.b".
                newTrack.Title = fileName.Substring(0, fileName.LastIndexOf('.'));
            }
            newTrack.SampleRate = Convert.ToInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.Audio, 0, "SamplingRate")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.Audio, 0, "SamplingRate")));
            newTrack.AudioChannels = Convert.ToInt32((string.IsNullOrEmpty(mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.Audio, 0, "Channels")) ? "0" : mediaFile.Get(ToolsHelper.MediaInfo.StreamKind.Audio, 0, "Channels")));
            this.GetMediaType(entity, newTrack);

            // The handle opened above is closed only on this path; a throw earlier in this method
            // leaves the caller to move on to the blank track.
            mediaFile.Close();


            GC.Collect();
            return newTrack;
        }
        /// <summary>
        /// 判断是否视频文件
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        private bool IsVideoFile(string FilePath) {
            // Comparison ignores case and a null path returns false. Only the m4v, mp4, mov and
            // wmv extensions count as video.
            if (FilePath != null && (FilePath.EndsWith(".m4v", StringComparison.InvariantCultureIgnoreCase))) {
                return true;
            } else if (FilePath != null && (FilePath.EndsWith(".mp4", StringComparison.InvariantCultureIgnoreCase))) {
                return true;
            } else if (FilePath != null && (FilePath.EndsWith(".mov", StringComparison.InvariantCultureIgnoreCase))) {
                return true;
            } else if (FilePath != null && (FilePath.EndsWith(".wmv", StringComparison.InvariantCultureIgnoreCase))) {
                return true;
            }
            return false;
        }

        private void CheckMediaType(NewTrack newTrack) {
            // IsVideo must already be set, because .Value throws on null. An .m4b path overrides
            // the audio or video choice with AudioBook.
            newTrack.DBMediaType = newTrack.IsVideo.Value ? MediaType.Video : MediaType.Audio;
            if (newTrack.FilePath.EndsWith(".m4b", StringComparison.InvariantCultureIgnoreCase))
                newTrack.DBMediaType = MediaType.AudioBook;
        }
        private void CheckMediaType(NewTrack newTrack, NodeType.Nodes nodeType) {
            switch (nodeType) {
                case NodeType.Nodes.Category_Movies:
                    newTrack.DBMediaType = MediaType.Video;
                    break;
                case NodeType.Nodes.Category_Music:
                    newTrack.DBMediaType = MediaType.Audio;
                    break;
                case NodeType.Nodes.Category_MusicVideo:
                    newTrack.DBMediaType = MediaType.MusicVideo;
                    break;
                case NodeType.Nodes.Category_PodCasts:
                    // Podcasts and iTunesU split into audio or video by the video flag. The cast
                    // throws if IsVideo is null, so the creators must set it first.
                    if ((bool)newTrack.IsVideo)
                        newTrack.DBMediaType = MediaType.VideoPodcast;
                    else
                        newTrack.DBMediaType = MediaType.Podcast;
                    break;
                case NodeType.Nodes.Category_Ringtone:
                    newTrack.DBMediaType = MediaType.Ringtone;
                    break;
                case NodeType.Nodes.Category_TVShow:
                    newTrack.DBMediaType = MediaType.TVShow;
                    break;
                case NodeType.Nodes.Category_Audiobook:
                    newTrack.DBMediaType = MediaType.AudioBook;
                    break;
                case NodeType.Nodes.Category_iTunesU:
                    if ((bool)newTrack.IsVideo) {
                        newTrack.DBMediaType = MediaType.ITunesUVideo;
                    } else {
                        newTrack.DBMediaType = MediaType.ITunesUAudio;
                    }
                    break;
                case NodeType.Nodes.Category_AllMedia:
                    this.CheckMediaType(newTrack);
                    break;
                // Voice memos, file system, applications and library nodes leave DBMediaType
                // untouched.
                case NodeType.Nodes.Category_VoiceMemos:

                    break;
                case NodeType.Nodes.Category_FileSystem:

                    break;
                case NodeType.Nodes.Category_Applications:

                    break;
                case NodeType.Nodes.Category_iTunesLib:

                    break;
                // Any node not listed uses the same video, audio or audiobook rule as AllMedia.
                default:
                    this.CheckMediaType(newTrack);
                    break;
            }
        }


        /// <summary>
        /// 从文件中分析封面
        /// </summary>
        /// <param name="newTrack"></param>
        /// <param name="file"></param>
        private string AnalysisArtwork(TagLib.File mediaFile, NewTrack newTrack, FileInfo file) {
            string path = "";
            TempArtworkFile = false;
            // The first embedded picture is used only if it holds more than 100 bytes. Its bytes
            // go to a new temp file, which becomes the track's artwork.
            if (mediaFile.Tag.Pictures.Length > 0) {
                path = Path.GetTempFileName();
                if (mediaFile.Tag.Pictures[0].Data.Count > 100) {
                    File.WriteAllBytes(path, mediaFile.Tag.Pictures[0].Data.Data);
                    newTrack.ArtworkFile = path;
                    TempArtworkFile = true;
                }
            }
            if (TempArtworkFile == false) {
                // Without usable embedded art, a folder.jpg beside the source file is used. It is
                // also embedded into the source file and saved, and any error from that write is
                // ignored.
                path = Path.Combine(file.Directory.FullName, "folder.jpg");
                if (File.Exists(path)) {
                    newTrack.ArtworkFile = path;
                    try {
                        List<TagLib.IPicture> pictures = new List<TagLib.IPicture>() { new TagLib.Picture(path) };
                        mediaFile.Tag.Pictures = pictures.ToArray();
                        mediaFile.Save();
                    }
                    catch (Exception) {

                    }
                }
            }
            // The returned path is the temp file, the folder.jpg path, or an empty string when
            // there are no pictures; it is not an assurance that artwork was set.
            return path;
        }
    }
}
