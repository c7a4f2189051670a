using System;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.Application;
using CalrivioPodLib.Parsers.iTunesDB;
using ToolsHelper.SysLog;
using TransferUI.Model;

namespace TransferUI.Transfer.PrepareData
{
    /// <summary>
    /// Sorts the files chosen for a device before they are copied: files the device plays (pictures too, in the photo category) go to
    /// PrepareTracks (with their tags), files that must be converted first to ConvertTracks, app
    /// packages to TransApps; a file that can't be read or doesn't fit the category is reported and left out.
    /// One instance, shared by the import window and its converter pass.
    /// </summary>
    public class PrepareImport
    {
        #region 委托与事件
        public delegate void TrackPrepareCompleteHandler(object prepareObject, StateType stateType);
        public delegate void NoticeMessageHandler(string message);
        public delegate void NoticeProgressHandler(int currCount, int totalCount);
        public delegate void PrepareCompleteHandler();

        public event TrackPrepareCompleteHandler TrackPrepareCompleteEvent;
        public event NoticeMessageHandler NoticeMessageEvent;
        public event NoticeProgressHandler NoticeProgressEvent;
        public event PrepareCompleteHandler PrepareCompleteEvent;
        #endregion

        #region 成员
        private static PrepareImport _instence = null;
        private static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".aac", ".wav", ".aif", ".aiff", ".m4b", ".m4r", ".m4p" };
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov" };
        private static readonly string[] BookExtensions = { ".epub", ".pdf" };
        private static readonly string[] PhotoExtensions = { ".png", ".jpg", ".gif", ".jpeg", ".bmp", ".tiff" };
        private static readonly string[] AudioConvertExtensions = { ".wma", ".flac", ".ogg", ".ape", ".amr" };
        private static readonly string[] VideoConvertExtensions = { ".avi", ".wmv", ".mkv", ".flv", ".mpg", ".mpeg", ".3gp", ".rm", ".rmvb", ".asf", ".vob" };
        private const string AppExtension = ".ipa";

        private IPod _targetPod = null;
        private Nodes _node = Nodes.Default;
        private List<NewTrack> _prepareTracks = new List<NewTrack>();
        private List<NewTrack> _convertTracks = new List<NewTrack>();
        private List<AppModel> _transApps = new List<AppModel>();
        private Dictionary<string, List<NewTrack>> _preparePlaylists = new Dictionary<string, List<NewTrack>>();
        private Dictionary<string, string> _convertArtwork = new Dictionary<string, string>();
        #endregion

        public static PrepareImport getInstence()
        {
            if (_instence == null)
            {
                _instence = new PrepareImport();
            }
            return _instence;
        }

        #region 属性
        public List<NewTrack> PrepareTracks
        {
            get { return _prepareTracks; }
        }

        public List<NewTrack> ConvertTracks
        {
            get { return _convertTracks; }
        }

        public List<AppModel> TransApps
        {
            get { return _transApps; }
        }

        /// <summary>
        /// By playlist name, when a folder import keeps its folders as playlists (PreparePlaylist).
        /// </summary>
        public Dictionary<string, List<NewTrack>> PreparePlaylists
        {
            get { return _preparePlaylists; }
        }

        public bool PreparePlaylist { get; private set; }

        public bool IsStop { get; set; }

        /// <summary>
        /// The thumbnail the converter made for each converted file (converted file → picture file);
        /// the picture becomes the track's artwork when the converted file is prepared.
        /// </summary>
        public Dictionary<string, string> ConvertArtwork
        {
            get { return _convertArtwork; }
            set { _convertArtwork = value ?? new Dictionary<string, string>(); }
        }

        /// <summary>Whether the category takes video files that must be converted first.</summary>
        public bool SupportVideoConvert
        {
            get { return SupportVideo; }
        }

        /// <summary>Whether the category takes audio files that must be converted first.</summary>
        public bool SupportAudioConvert
        {
            get { return SupportAudio; }
        }

        /// <summary>Whether the device and the category take video.</summary>
        public bool SupportVideo
        {
            get
            {
                if (_targetPod == null || _targetPod.DeviceInfo == null || !_targetPod.DeviceInfo.IsSupportVideo)
                {
                    return false;
                }
                return _node != Nodes.MediaBooks && _node != Nodes.MediaAudioBook && _node != Nodes.MediaVoiceMemo
                    && _node != Nodes.MediaMovies;
            }
        }

        /// <summary>Whether the category takes audio.</summary>
        public bool SupportAudio
        {
            get { return _node != Nodes.MediaBooks && _node != Nodes.MediaVideo && _node != Nodes.MediaVideoPodcast; }
        }
        #endregion

        #region 方法
        public void InitPrepareData(IPod pod, Nodes node)
        {
            _targetPod = pod;
            _node = node;
            IsStop = false;
        }

        public void PrepareImportTracks(string[] files)
        {
            PreparePlaylist = false;
            PrepareFiles(files, _prepareTracks);
            OnPrepareComplete();
        }

        /// <summary>Tracks of the desktop media library going to the device.</summary>
        public void PrepareImportTracks(List<ImportAppleFileModel> appleFiles)
        {
            List<string> files = new List<string>();
            foreach (ImportAppleFileModel appleFile in appleFiles)
            {
                files.Add(appleFile.FilePath);
            }
            PrepareImportTracks(files.ToArray());
        }

        /// <summary>Folders going to the device as playlists of the same name.</summary>
        public void PrepareImportPlaylist(Dictionary<string, List<string>> playlistFiles)
        {
            PreparePlaylist = true;
            foreach (KeyValuePair<string, List<string>> pair in playlistFiles)
            {
                if (IsStop) break;
                if (pair.Value == null) continue;
                List<NewTrack> tracks;
                if (!_preparePlaylists.TryGetValue(pair.Key, out tracks))
                {
                    tracks = new List<NewTrack>();
                    _preparePlaylists.Add(pair.Key, tracks);
                }
                PrepareFiles(pair.Value.ToArray(), tracks);
            }
            OnPrepareComplete();
        }

        /// <summary>Forgets the files of the last import and its listeners.</summary>
        public void OnDispose()
        {
            _prepareTracks.Clear();
            _convertTracks.Clear();
            _transApps.Clear();
            _preparePlaylists.Clear();
            PreparePlaylist = false;
            IsStop = false;
            TrackPrepareCompleteEvent = null;
            NoticeMessageEvent = null;
            NoticeProgressEvent = null;
            PrepareCompleteEvent = null;
        }

        private void PrepareFiles(string[] files, List<NewTrack> target)
        {
            for (int i = 0; i < files.Length; i++)
            {
                if (IsStop) break;
                string file = files[i];
                OnNoticeMessage(Path.GetFileName(file));
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext == AppExtension)
                {
                    AppModel app = new AppModel();
                    app.AppName = Path.GetFileNameWithoutExtension(file);
                    app.FilePath = file;
                    _transApps.Add(app);
                    OnTrackPrepareComplete(app, StateType.Success);
                }
                else
                {
                    NewTrack track = new NewTrack();
                    track.FilePath = file;
                    StateType state = PrepareTrack(track, ext);
                    if (state == StateType.Success)
                    {
                        target.Add(track);
                    }
                    OnTrackPrepareComplete(track, state);
                }
                OnNoticeProgress(i + 1, files.Length);
            }
        }

        private StateType PrepareTrack(NewTrack track, string ext)
        {
            bool isBook = Array.IndexOf(BookExtensions, ext) >= 0;
            bool isAudio = Array.IndexOf(AudioExtensions, ext) >= 0;
            bool isVideo = Array.IndexOf(VideoExtensions, ext) >= 0;
            if (_node == Nodes.photos && Array.IndexOf(PhotoExtensions, ext) >= 0)
            {
                track.Title = Path.GetFileNameWithoutExtension(track.FilePath);
                track.DBMediaType = MediaType.photo;
                return ReadFileSize(track) ? StateType.Success : StateType.Failed;
            }
            if (isBook)
            {
                if (_node != Nodes.MediaBooks && _node != Nodes.AllFile && _node != Nodes.Default)
                {
                    return StateType.NotSupport;
                }
                track.Title = Path.GetFileNameWithoutExtension(track.FilePath);
                track.BookFileName = Path.GetFileName(track.FilePath);
                track.DBMediaType = ext == ".pdf" ? MediaType.PdfBook : MediaType.Book;
                return ReadFileSize(track) ? StateType.Success : StateType.Failed;
            }
            if (Array.IndexOf(AudioConvertExtensions, ext) >= 0 && SupportAudioConvert
                || Array.IndexOf(VideoConvertExtensions, ext) >= 0 && SupportVideoConvert)
            {
                _convertTracks.Add(track);
                return StateType.Success;
            }
            if (!(isAudio && SupportAudio) && !(isVideo && SupportVideo))
            {
                return StateType.NotSupport;
            }
            track.IsVideo = isVideo;
            track.DBMediaType = GetNodeMediaType(isVideo);
            string artwork;
            if (_convertArtwork.TryGetValue(track.FilePath, out artwork))
            {
                track.ArtworkFile = artwork;
            }
            try
            {
                using (TagLib.File tagFile = TagLib.File.Create(track.FilePath))
                {
                    TagLib.Tag tag = tagFile.Tag;
                    track.Title = string.IsNullOrEmpty(tag.Title) ? Path.GetFileNameWithoutExtension(track.FilePath) : tag.Title;
                    track.Artist = tag.FirstPerformer;
                    track.Album = tag.Album;
                    track.AlbumArtist = tag.FirstAlbumArtist;
                    track.Genre = tag.FirstGenre;
                    track.Composer = tag.FirstComposer;
                    track.Comments = tag.Comment;
                    track.Year = tag.Year;
                    track.TrackNumber = tag.Track;
                    track.AlbumTrackCount = tag.TrackCount;
                    track.DiscNumber = tag.Disc;
                    track.TotalDiscCount = tag.DiscCount;
                    track.Length = (uint)tagFile.Properties.Duration.TotalMilliseconds;
                    track.Bitrate = (uint)tagFile.Properties.AudioBitrate;
                    track.SampleRate = tagFile.Properties.AudioSampleRate;
                    track.AudioChannels = tagFile.Properties.AudioChannels;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Read media file {0} error:{1}", track.FilePath, ex.Message));
                return StateType.Failed;
            }
            return ReadFileSize(track) ? StateType.Success : StateType.Failed;
        }

        private static bool ReadFileSize(NewTrack track)
        {
            FileInfo info = new FileInfo(track.FilePath);
            if (!info.Exists)
            {
                return false;
            }
            track.fileSize = info.Length;
            return true;
        }

        /// <summary>
        /// The media kind a file gets in the category it is added to: the kind TrackRepository lists that
        /// category's page by (TV shows 1024, lectures 0x200001/0x200002).
        /// </summary>
        private MediaType GetNodeMediaType(bool isVideo)
        {
            switch (_node)
            {
                case Nodes.MediaVideo:
                    return MediaType.Movie;
                case Nodes.MediaVideoPodcast:
                    return MediaType.DeviceTVShow;
                case Nodes.MediaMovies:
                    return MediaType.Ringtone;
                case Nodes.MediaPodcast:
                    return isVideo ? MediaType.VideoPodcast : MediaType.Podcast;
                case Nodes.MediaiTunesU:
                    return isVideo ? MediaType.DeviceITunesUVideo : MediaType.DeviceITunesUAudio;
                case Nodes.MediaAudioBook:
                    return MediaType.AudioBook;
                case Nodes.MediaVoiceMemo:
                    return MediaType.VoiceMemo;
                default:
                    return isVideo ? MediaType.Video : MediaType.Audio;
            }
        }

        private void OnTrackPrepareComplete(object prepareObject, StateType stateType)
        {
            TrackPrepareCompleteHandler handler = TrackPrepareCompleteEvent;
            if (handler != null) handler(prepareObject, stateType);
        }

        private void OnNoticeMessage(string message)
        {
            NoticeMessageHandler handler = NoticeMessageEvent;
            if (handler != null) handler(message);
        }

        private void OnNoticeProgress(int currCount, int totalCount)
        {
            NoticeProgressHandler handler = NoticeProgressEvent;
            if (handler != null) handler(currCount, totalCount);
        }

        private void OnPrepareComplete()
        {
            PrepareCompleteHandler handler = PrepareCompleteEvent;
            if (handler != null) handler();
        }
        #endregion
    }
}
