// Stand-in for the maker's device library and the device: the device's media records and how changes
// to them are saved (Records/tracks.xml, playlists.xml, purchases.xml) and their files copied in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalrivioPodLib.Exceptions;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib
{
    public partial class IPod
    {
        private static readonly Random RandomIds = new Random();

        private readonly object _musicLock = new object();
        private TrackList _tracks;
        private PlaylistList _playlists;
        private PurchaseList _purchase;
        private bool _mediaDamage;
        private bool _musicDirty;
        private readonly ManualResetEvent _syncSessionEnded = new ManualResetEvent(true);

        /// <summary>The handler's result is not used.</summary>
        public delegate int IOS5SyncFinishedHander();

        public delegate void ReadyTransferHandler();

        public delegate void SaveCDBHandler();

        public delegate void TransferFileHandler(string source, int currcount, int totalcount);

        public delegate void FileProgressEventHandler(long fileLength, long bytesTransferred, int byteCopy);

        public delegate void TransferCompleteHandler(int successcount, int exsitcount, int faildcount);

        public delegate void ProgressPopupHandler(string messageid, params string[] paras);

        /// <summary>A sync pass (IOS5Sync) has ended.</summary>
        public event IOS5SyncFinishedHander IOS5SyncFinishedEvent;

        public event ReadyTransferHandler ReadyTransferEnvent;

        public event SaveCDBHandler SaveCDBEvent;

        public event TransferFileHandler TransferFileEvent;

        public event FileProgressEventHandler FileProgressEvent;

        public event TransferCompleteHandler TransferCompleteEvent;

        public event ProgressPopupHandler ProgressPopupEvent;

        /// <summary>Set to stop the copies of a running sync pass.</summary>
        public bool IOS5SyncCancel { get; set; }

        public TrackList Tracks
        {
            get
            {
                WaitForMusicDBReady();
                return _tracks;
            }
        }

        public PlaylistList Playlists
        {
            get
            {
                WaitForMusicDBReady();
                return _playlists;
            }
        }

        public PurchaseList Purchase
        {
            get
            {
                WaitForMusicDBReady();
                return _purchase;
            }
        }

        /// <summary>Whether the device's media records could not be read.</summary>
        public bool MediaDamage
        {
            get
            {
                WaitForMusicDBReady();
                return _mediaDamage;
            }
        }

        /// <summary>A random id (16 hexadecimal digits), e.g. for a file name on the device.</summary>
        public static string GetRandomID()
        {
            return NewRecordId().ToString("X16");
        }

        /// <summary>A new positive id for a record.</summary>
        internal static long NewRecordId()
        {
            byte[] bytes = new byte[8];
            lock (RandomIds)
                RandomIds.NextBytes(bytes);
            return (long)(BitConverter.ToUInt64(bytes, 0) >> 1);
        }

        /// <summary>Reads the media records from the device folder again.</summary>
        public void RefreshMusic()
        {
            lock (_musicLock)
            {
                List<Track> tracks;
                List<Playlist> playlists;
                List<Track> purchases;
                try
                {
                    tracks = DeviceFolder.LoadRecords<Track>(DeviceRoot, DeviceFolder.KindTracks);
                    playlists = DeviceFolder.LoadRecords<Playlist>(DeviceRoot, DeviceFolder.KindPlaylists);
                    purchases = DeviceFolder.LoadRecords<Track>(DeviceRoot, "purchases");
                    _mediaDamage = false;
                }
                catch (InvalidOperationException)
                {
                    // A record file that is not well-formed: the media library is damaged.
                    tracks = new List<Track>();
                    playlists = new List<Playlist>();
                    purchases = new List<Track>();
                    _mediaDamage = true;
                }
                foreach (Track track in tracks)
                    Attach(track);
                foreach (Track track in purchases)
                    Attach(track);
                _tracks = new TrackList(this, tracks);
                _playlists = new PlaylistList(this, playlists, _tracks);
                _purchase = new PurchaseList(purchases);
                _musicDirty = false;
                IsMusicLoaded = true;
            }
        }

        private void Attach(Track track)
        {
            track.DeviceRoot = DeviceRoot;
            track.FileIsExist = !string.IsNullOrEmpty(track.FilePath) && File.Exists(DeviceFolder.FullPath(DeviceRoot, track.FilePath));
        }

        /// <summary>Reads the media records when they have not been read yet.</summary>
        public void WaitForMusicDBReady()
        {
            if (!IsMusicLoaded)
                RefreshMusic();
        }

        internal void MusicChanged()
        {
            _musicDirty = true;
        }

        /// <summary>A device path in the folder, not yet taken by a file or a record.</summary>
        internal string FreeDevicePath(string folder, string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            string path = folder + "/" + name + ext;
            for (int i = 1; File.Exists(DeviceFolder.FullPath(DeviceRoot, path)) || _tracks.Find(t => t.FilePath == path) != null; i++)
                path = folder + "/" + name + " (" + i + ")" + ext;
            return path;
        }

        public void StartSync()
        {
            WaitForMusicDBReady();
        }

        /// <summary>Writes the media records back to the device folder.</summary>
        public void SaveChanges()
        {
            lock (_musicLock)
            {
                if (!IsMusicLoaded)
                    return;
                try
                {
                    DeviceFolder.SaveRecords(DeviceRoot, DeviceFolder.KindTracks, new List<Track>(_tracks));
                    DeviceFolder.SaveRecords(DeviceRoot, DeviceFolder.KindPlaylists, new List<Playlist>(_playlists));
                    _musicDirty = false;
                }
                catch (IOException ex)
                {
                    throw new SQLiteOperationException(ex.Message);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new SQLiteOperationException(ex.Message);
                }
            }
        }

        /// <summary>Ends a sync session, saving what was changed in it; a sync pass of the session then reports its end.</summary>
        public void EndSync()
        {
            if (_musicDirty)
                SaveChanges();
            _syncSessionEnded.Set();
        }

        public void SavePlayCountsAndSyncFile()
        {
            SaveChanges();
        }

        /// <summary>Drops the artwork pictures read so far, so they are read again.</summary>
        public void RefreshArtWork(bool isNotReadDB)
        {
            if (!isNotReadDB)
                RefreshMusic();
            foreach (Track track in Tracks)
                track.ClearArtwork();
        }

        /// <summary>Removes a track: its file, its record and its place in every playlist.</summary>
        public bool TracksRemove(Track track)
        {
            if (track == null)
                return false;
            lock (_musicLock)
            {
                bool removed = Tracks.Remove(track);
                _playlists.RemoveTrack(track);
                DeviceFolder.DeleteFile(DeviceRoot, track.FilePath);
                if (!string.IsNullOrEmpty(track.ArtworkFile))
                    DeviceFolder.DeleteFile(DeviceRoot, track.ArtworkFile);
                _musicDirty = true;
                SaveChanges();
                return removed;
            }
        }

        /// <summary>Copies a file onto the device; a failure is thrown.</summary>
        public void CopyFileToDevice(string localPath, string devicePath)
        {
            FileSystem.CopyWithProgress(localPath, FileSystem.LocalPath(devicePath));
        }

        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            FileSystem.CopyFileFromDevice(devicePath, localPath);
        }

        /// <summary>
        /// A sync pass of a sync-service device: copies the files of added tracks that are not on the device yet
        /// (reporting each file and its progress) and saves the records, on a worker thread. As a device does, it
        /// reports its end only after the call has returned and the caller has ended its sync session (EndSync).
        /// </summary>
        public void IOS5Sync(SyncCtrType action, int flags)
        {
            IOS5SyncCancel = false;
            _syncSessionEnded.Reset();
            ThreadPool.QueueUserWorkItem(state => RunSync(action));
        }

        private void RunSync(SyncCtrType action)
        {
            try
            {
                if (action == SyncCtrType.Copy || action == SyncCtrType.Add)
                    CopyPendingFiles();
                SaveCDBHandler save = SaveCDBEvent;
                if (save != null)
                    save();
                SaveChanges();
            }
            catch (SQLiteOperationException ex)
            {
                ProgressPopupHandler popup = ProgressPopupEvent;
                if (popup != null)
                    popup(ex.MessageId, ex.Message);
            }
            _syncSessionEnded.WaitOne();
            IOS5SyncFinishedHander finished = IOS5SyncFinishedEvent;
            if (finished != null)
                finished();
        }

        private void CopyPendingFiles()
        {
            ReadyTransferHandler ready = ReadyTransferEnvent;
            if (ready != null)
                ready();
            List<Track> pending = Tracks.FindAll(t => !t.FileIsExist && !string.IsNullOrEmpty(t.SrcFilePath));
            int success = 0;
            int failed = 0;
            FileCopyProgressHandlerBridge bridge = new FileCopyProgressHandlerBridge(this);
            FileSystem.FileCopyProgress += bridge.OnProgress;
            try
            {
                for (int i = 0; i < pending.Count; i++)
                {
                    if (IOS5SyncCancel)
                        break;
                    Track track = pending[i];
                    TransferFileHandler transfer = TransferFileEvent;
                    if (transfer != null)
                        transfer(track.SrcFilePath, i + 1, pending.Count);
                    try
                    {
                        FileSystem.CopyWithProgress(track.SrcFilePath, FileSystem.LocalPath(track.FilePath));
                        track.FileIsExist = true;
                        success++;
                    }
                    catch (IOException)
                    {
                        Tracks.Remove(track);
                        _playlists.RemoveTrack(track);
                        failed++;
                    }
                }
            }
            finally
            {
                FileSystem.FileCopyProgress -= bridge.OnProgress;
            }
            TransferCompleteHandler complete = TransferCompleteEvent;
            if (complete != null)
                complete(success, 0, failed);
        }

        private sealed class FileCopyProgressHandlerBridge
        {
            private readonly IPod _pod;

            public FileCopyProgressHandlerBridge(IPod pod)
            {
                _pod = pod;
            }

            public void OnProgress(long fileLength, long bytesTransferred, int byteCopy)
            {
                FileProgressEventHandler handler = _pod.FileProgressEvent;
                if (handler != null)
                    handler(fileLength, bytesTransferred, byteCopy);
            }
        }
    }
}
