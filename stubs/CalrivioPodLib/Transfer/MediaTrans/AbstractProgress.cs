// Stand-in for the maker's device library and the device: the base of a media job that runs on its own
// thread and reports through events (message ids are keys of the caller's language resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Exceptions;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Parsers.Photo;
using CalrivioPodLib.Transfer.ResultData;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public abstract class AbstractProgress
    {
        public const string MsgCompleted = "MSG_COM_Transfer_Completed";
        public const string MsgTransferring = "MSG_COM_Transfer_Transferring";
        public const string MsgFailed = "MSG_TranResult_Failed_Not_Existed";
        public const string MsgExisted = "MSG_TranResult_Skiped_Existed";
        public const string MsgOutOfDiskSpace = "Ex_OutOfDiskSpace";

        private volatile bool _cancel;

        public delegate void StartProgressHandler();

        public delegate void CurrentTransferTypeHandler(string typeName);

        public delegate void TransferFileCountHandler(double transCount);

        public delegate void ProgressFileNameHandler(string fileName);

        public delegate void FileProgressMessageHandler(string messID, params object[] parms);

        public delegate void FileErrorMessageHandler(string messID, params object[] parms);

        public delegate void FileTotalProgressMessageHandler(string messID, params object[] parms);

        public delegate void FileProgressCompleteHandle(string messID, params object[] parms);

        public delegate void TrackCreateCompletedHandler(object track);

        public delegate void SyncCigErrorMsgHandler(int errorCode);

        public delegate void InputPassCodeMessageHandler(IPod ipod);

        public event StartProgressHandler StartProgressEvent;

        public event CurrentTransferTypeHandler CurrentTransferTypeEvent;

        public event TransferFileCountHandler TransferFileCountEvent;

        public event ProgressFileNameHandler ProgressFileNameEvent;

        public event FileProgressMessageHandler FileProgressMessageEvent;

        public event FileErrorMessageHandler FileErrorMessageEvent;

        /// <summary>One item of the job is done.</summary>
        public event FileTotalProgressMessageHandler FileTotalProgressMessageEvent;

        /// <summary>The whole job is done.</summary>
        public event FileProgressCompleteHandle FileProgressCompleteEvent;

        public event TrackCreateCompletedHandler TrackCreateCompletedEvent;

        public event SyncCigErrorMsgHandler SyncCigErrorMsgEvent;

        /// <summary>The device asks for its passcode (a device folder never does).</summary>
        public event InputPassCodeMessageHandler InputPassCodeMessageEvent;

        protected bool IsCanceled
        {
            get { return _cancel; }
        }

        /// <summary>Starts the job on its own thread.</summary>
        public void startProgress()
        {
            _cancel = false;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = GetType().Name;
            thread.Start();
        }

        public void CancelTransfer()
        {
            _cancel = true;
        }

        private void Run()
        {
            StartProgressHandler start = StartProgressEvent;
            if (start != null)
                start();
            DoProgress();
        }

        /// <summary>The job's work; it ends by calling OnComplete.</summary>
        protected abstract void DoProgress();

        /// <summary>
        /// Copies files onto a device and records them, one by one, into the given playlist when there is one,
        /// reporting each file; the results go to ResultDataManager. When ringtones were added, the device's
        /// list of ringtones is written again. Returns the number of files added.
        /// </summary>
        protected int ImportTracks(IPod pod, IList<NewTrack> tracks, Playlist playlist)
        {
            ResultDataManager results = ResultDataManager.getInstence();
            OnFileCount(tracks.Count);
            pod.StartSync();
            long total = 0;
            int added = 0;
            bool ringtoneAdded = false;
            foreach (NewTrack newTrack in tracks)
            {
                if (IsCanceled)
                    break;
                string name = newTrack.FileName;
                OnFileName(name);
                OnMessage(MsgTransferring, name);
                try
                {
                    total += new FileInfo(newTrack.FilePath).Length;
                    Track track = pod.Tracks.Add(newTrack, true, total);
                    if (playlist != null)
                        playlist.AddTrack(track);
                    OnTransferType(track.MediaType.ToString());
                    OnTrackCreated(track);
                    ringtoneAdded |= track.MediaType == MediaType.Ringtone;
                    added++;
                }
                catch (TrackAlreadyExistsException)
                {
                    results.AddSkipToCollection(name, MsgExisted);
                }
                catch (OutOfDiskSpaceException)
                {
                    results.AddFailedToCollection(name, MsgOutOfDiskSpace);
                    OnError(MsgOutOfDiskSpace, name);
                    break;
                }
                catch (IOException)
                {
                    results.AddFailedToCollection(name);
                    OnError(MsgFailed, name);
                }
                OnItemDone(MsgTransferring, name);
            }
            pod.SaveChanges();
            if (ringtoneAdded)
                WriteRingtonePlist(pod);
            return added;
        }

        /// <summary>Writes every ringtone of the device to iTunes_Control/iTunes/Ringtones.plist, the list the device reads them from.</summary>
        private static void WriteRingtonePlist(IPod pod)
        {
            string plist = DeviceFolder.FullPath(pod.DeviceRoot, "iTunes_Control/iTunes/Ringtones.plist");
            Directory.CreateDirectory(Path.GetDirectoryName(plist));
            Plist.RingtongPlist.WriteRingtongPlist(plist, pod.Tracks.FindAll(t => t.MediaType == MediaType.Ringtone));
        }

        /// <summary>
        /// Adds prepared files: the photos (all files under the photo category, or files of the photo kind) by
        /// ImportPhotos, the rest by ImportTracks. Returns the number of files added.
        /// </summary>
        protected int ImportFiles(IPod pod, List<NewTrack> tracks, Playlist playlist, Nodes node)
        {
            List<NewTrack> photos = tracks.FindAll(t => node == Nodes.photos || t.DBMediaType == MediaType.photo);
            List<NewTrack> media = tracks.FindAll(t => !photos.Contains(t));
            int added = photos.Count > 0 ? ImportPhotos(pod, photos) : 0;
            return media.Count > 0 || photos.Count == 0 ? added + ImportTracks(pod, media, playlist) : added;
        }

        /// <summary>
        /// Copies photos onto a device under Photos/&lt;album&gt; and records them in that album: a photo's own album,
        /// else the album PhotoOperateInfo.AlbumKey names (-1000: a new album), else PhotoOperateInfo.AlbumName
        /// (made of the kind PhotoOperateInfo.AlbumType gives, which goes back to MyAlbum);
        /// then the files of each album in PhotoOperateInfo.AlbumDictionary (which is emptied). Returns the number added.
        /// </summary>
        protected int ImportPhotos(IPod pod, IList<NewTrack> photos)
        {
            ResultDataManager results = ResultDataManager.getInstence();
            PhotoOperateInfo info = PhotoOperateInfo.getInstence();
            PhotoStore store = new PhotoStore(pod.DeviceRoot);
            NewPhotoAlbum chosen = info.AlbumKey == -1000 ? null : store.Albums.Find(a => a.Key == info.AlbumKey);
            string albumName = chosen != null ? chosen.Title : info.AlbumName;
            AlbumTypeEnum albumType = info.AlbumType;
            info.AlbumType = AlbumTypeEnum.MyAlbum;
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
            foreach (NewTrack photo in photos)
                files.Add(new KeyValuePair<string, string>(string.IsNullOrEmpty(photo.Album) ? albumName : photo.Album, photo.FilePath));
            foreach (KeyValuePair<string, string[]> album in info.AlbumDictionary)
            {
                foreach (string file in album.Value)
                    files.Add(new KeyValuePair<string, string>(album.Key, file));
            }
            info.AlbumDictionary.Clear();
            OnFileCount(files.Count);
            int added = 0;
            foreach (KeyValuePair<string, string> file in files)
            {
                if (IsCanceled)
                    break;
                string name = Path.GetFileName(file.Value);
                OnFileName(name);
                OnMessage(MsgTransferring, name);
                try
                {
                    NewPhoto photo = store.AddPhoto(file.Value, "Photos/" + file.Key, file.Key, file.Key == albumName ? albumType : AlbumTypeEnum.MyAlbum);
                    OnTransferType(MediaType.photo.ToString());
                    OnTrackCreated(photo);
                    added++;
                }
                catch (IOException)
                {
                    results.AddFailedToCollection(name);
                    OnError(MsgFailed, name);
                }
                OnItemDone(MsgTransferring, name);
            }
            store.Save();
            return added;
        }

        /// <summary>Copies files of a device out to a folder of this computer (under a unique name each).</summary>
        protected int ExportTracks(IPod pod, IList<Track> tracks, string folder, bool folderByKind)
        {
            ResultDataManager results = ResultDataManager.getInstence();
            OnFileCount(tracks.Count);
            int done = 0;
            foreach (Track track in tracks)
            {
                if (IsCanceled)
                    break;
                string name = track.GetDisplayName();
                OnFileName(name);
                OnMessage(MsgTransferring, name);
                string source = pod == null ? null : DeviceFolder.FullPath(pod.DeviceRoot, track.FilePath);
                if (source == null || !File.Exists(source))
                {
                    results.AddFailedToCollection(name, MsgFailed);
                    OnError(MsgFailed, name);
                    OnItemDone(MsgTransferring, name);
                    continue;
                }
                try
                {
                    string target = folderByKind ? Path.Combine(folder, track.MediaType.ToString()) : folder;
                    Directory.CreateDirectory(target);
                    string fileName = SafeFileName(name) + Path.GetExtension(source);
                    string path = Path.Combine(target, fileName);
                    for (int i = 1; File.Exists(path); i++)
                        path = Path.Combine(target, SafeFileName(name) + " (" + i + ")" + Path.GetExtension(source));
                    pod.FileSystem.CopyFileFromDevice(source, path);
                    OnTransferType(track.MediaType.ToString());
                    done++;
                }
                catch (IOException)
                {
                    results.AddFailedToCollection(name, MsgFailed);
                    OnError(MsgFailed, name);
                }
                OnItemDone(MsgTransferring, name);
            }
            return done;
        }

        /// <summary>Copies tracks of one device onto another, with their details.</summary>
        protected int CopyTracksBetween(IPod source, IPod target, IList<Track> tracks, Playlist playlist)
        {
            List<NewTrack> newTracks = new List<NewTrack>();
            foreach (Track track in tracks)
            {
                newTracks.Add(new NewTrack
                {
                    FilePath = DeviceFolder.FullPath(source.DeviceRoot, track.FilePath),
                    Title = track.Title,
                    Artist = track.Artist,
                    Album = track.Album,
                    AlbumArtist = track.AlbumArtist,
                    Genre = track.Genre,
                    Composer = track.Composer,
                    Comments = track.Comment,
                    Year = track.Year,
                    TrackNumber = track.TrackNumber,
                    AlbumTrackCount = track.AlbumTrackCount,
                    DiscNumber = track.DiscNumber,
                    TotalDiscCount = track.TotalDiscCount,
                    Length = track.LengthMilliSeconds,
                    Bitrate = track.Bitrate,
                    SampleRate = track.SampleRate,
                    AudioChannels = track.AudioChannels,
                    DBMediaType = track.MediaType,
                    ArtworkFile = string.IsNullOrEmpty(track.ArtworkFile) ? null : DeviceFolder.FullPath(source.DeviceRoot, track.ArtworkFile)
                });
            }
            return ImportTracks(target, newTracks, playlist);
        }

        /// <summary>What a file is taken as when added: its own kind, else the node's, else video or audio.</summary>
        protected static NewTrack TrackFromFile(string file, MediaType? kind, bool isVideo)
        {
            return new NewTrack
            {
                FilePath = file,
                Title = Path.GetFileNameWithoutExtension(file),
                IsVideo = isVideo,
                DBMediaType = kind ?? (isVideo ? MediaType.Video : MediaType.Audio)
            };
        }

        /// <summary>The files given to an import, as tracks of the kind their category (or their own kind) gives.</summary>
        protected static List<NewTrack> TracksFromEntities(IList<TrackImportEntity> files, Nodes node)
        {
            List<NewTrack> tracks = new List<NewTrack>();
            foreach (TrackImportEntity file in files)
            {
                MediaType? kind = file.IsContainMediaType ? (MediaType)file.MediaTypeInt : KindOf(node);
                tracks.Add(TrackFromFile(file.FilePath, kind, file.IsVideo));
            }
            return tracks;
        }

        /// <summary>The media kind files added under a category get; none for the general ones.</summary>
        protected static MediaType? KindOf(Nodes node)
        {
            switch (node)
            {
                case Nodes.Music:
                case Nodes.MediaMusic:
                    return MediaType.Audio;
                case Nodes.Movies:
                case Nodes.MediaMovies:
                case Nodes.MediaVideo:
                    return MediaType.Video;
                case Nodes.MusicVideos:
                    return MediaType.MusicVideo;
                case Nodes.TvShows:
                    return MediaType.TVShow;
                case Nodes.PodCasts:
                case Nodes.MediaPodcast:
                    return MediaType.Podcast;
                case Nodes.MediaVideoPodcast:
                    return MediaType.VideoPodcast;
                case Nodes.Audiobook:
                case Nodes.MediaAudioBook:
                    return MediaType.AudioBook;
                case Nodes.iTunesU:
                case Nodes.MediaiTunesU:
                    return MediaType.iTunesUType;
                case Nodes.Ringtones:
                case Nodes.Tones:
                    return MediaType.Ringtone;
                case Nodes.VoiceMemos:
                case Nodes.MediaVoiceMemo:
                    return MediaType.VoiceMemo;
                case Nodes.iBooks:
                case Nodes.MediaBooks:
                    return MediaType.Book;
                default:
                    return null;
            }
        }

        private static string SafeFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        protected static IPod FindPod(string identifyKey)
        {
            return CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(identifyKey);
        }

        protected void OnTransferType(string typeName)
        {
            CurrentTransferTypeHandler handler = CurrentTransferTypeEvent;
            if (handler != null)
                handler(typeName);
        }

        protected void OnFileCount(double count)
        {
            TransferFileCountHandler handler = TransferFileCountEvent;
            if (handler != null)
                handler(count);
        }

        protected void OnFileName(string fileName)
        {
            ProgressFileNameHandler handler = ProgressFileNameEvent;
            if (handler != null)
                handler(fileName);
        }

        protected void OnMessage(string messID, params object[] parms)
        {
            FileProgressMessageHandler handler = FileProgressMessageEvent;
            if (handler != null)
                handler(messID, parms);
        }

        protected void OnError(string messID, params object[] parms)
        {
            FileErrorMessageHandler handler = FileErrorMessageEvent;
            if (handler != null)
                handler(messID, parms);
        }

        protected void OnItemDone(string messID, params object[] parms)
        {
            FileTotalProgressMessageHandler handler = FileTotalProgressMessageEvent;
            if (handler != null)
                handler(messID, parms);
        }

        protected void OnTrackCreated(object track)
        {
            TrackCreateCompletedHandler handler = TrackCreateCompletedEvent;
            if (handler != null)
                handler(track);
        }

        protected void OnComplete(string messID, params object[] parms)
        {
            FileProgressCompleteHandle handler = FileProgressCompleteEvent;
            if (handler != null)
                handler(messID, parms);
        }
    }
}
