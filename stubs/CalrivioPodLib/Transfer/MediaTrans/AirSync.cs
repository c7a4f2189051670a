// Stand-in for the maker's device library and the device: a sync pass of a device that takes media through
// its sync service. Adding copies the prepared files in and records them; the other passes (stop, after a
// clone or a merge) add the photos of a clone or merge, write the device's records and read them back.
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Parsers.Photo;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class AirSync : AbstractProgress
    {
        private readonly IPod _pod;
        private readonly SyncCtrType _action;
        private readonly Nodes _node;
        private readonly List<NewTrack> _tracks;
        private readonly Dictionary<string, List<NewTrack>> _playlists;
        private readonly long _playlistId;

        public delegate void CloneSyncCompleteHandler(IPod ipod, AirSync airSync);

        public delegate void MergeSyncCompleteHandler(IPod ipod, AirSync airSync);

        public event CloneSyncCompleteHandler CloneSyncCompleteEvent;

        public event MergeSyncCompleteHandler MergeSyncCompleteEvent;

        /// <summary>A pass that adds the files of named playlists (or, with null, a pass that only syncs).</summary>
        public AirSync(IPod pod, SyncCtrType action, Nodes node, Dictionary<string, List<NewTrack>> playlists)
        {
            _pod = pod;
            _action = action;
            _node = node;
            _playlists = playlists;
        }

        /// <summary>A pass that adds files, into a playlist when playlistId is not 0.</summary>
        public AirSync(IPod pod, SyncCtrType action, Nodes node, List<NewTrack> tracks, long playlistId)
        {
            _pod = pod;
            _action = action;
            _node = node;
            _tracks = tracks;
            _playlistId = playlistId;
        }

        /// <summary>A pass after a clone or a merge has written the device's data.</summary>
        public AirSync(IPod pod, SyncCtrType action, Nodes node, bool afterRestore)
        {
            _pod = pod;
            _action = action;
            _node = node;
        }

        protected override void DoProgress()
        {
            int added = 0;
            if (_action == SyncCtrType.Add)
            {
                if (_tracks != null)
                {
                    Playlist playlist = _playlistId != 0 ? _pod.Playlists.GetPlaylistById(_playlistId) : null;
                    added = ImportFiles(_pod, _tracks, playlist, _node);
                }
                if (_playlists != null)
                {
                    foreach (KeyValuePair<string, List<NewTrack>> pair in _playlists)
                    {
                        Playlist playlist = null;
                        foreach (Playlist p in _pod.Playlists)
                        {
                            if (p.Name == pair.Key)
                                playlist = p;
                        }
                        if (playlist == null)
                            playlist = _pod.Playlists.Add(pair.Key);
                        added += ImportTracks(_pod, pair.Value, playlist);
                    }
                }
            }
            else
            {
                // The photos of a clone or merge (PhotoOperateInfo.AlbumDictionary) are added; the device's
                // records are written, then read back as the device now holds them.
                if (PhotoOperateInfo.getInstence().AlbumDictionary.Count > 0)
                    added = ImportPhotos(_pod, new List<NewTrack>());
                _pod.EndSync();
                _pod.RefreshMusic();
            }
            CloneSyncCompleteHandler clone = CloneSyncCompleteEvent;
            if (clone != null)
                clone(_pod, this);
            MergeSyncCompleteHandler merge = MergeSyncCompleteEvent;
            if (merge != null)
                merge(_pod, this);
            OnComplete(MsgCompleted, added);
        }
    }
}
