// Stand-in for the maker's device library and the device: adds prepared files to a device that takes media
// by plain file copies (prepared tracks, or files under a content category): copies each file in and records it
// (photos in the photo records, AbstractProgress.ImportPhotos).
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class FileImporter : AbstractProgress
    {
        private readonly IPod _pod;
        private readonly string _identifyKey;
        private readonly List<TrackImportEntity> _files;
        private readonly Nodes _node;
        private readonly List<NewTrack> _tracks;
        private readonly Dictionary<string, List<NewTrack>> _playlists;
        private readonly long _playlistId;

        public FileImporter(IPod pod, SyncCtrType action, Nodes node, Dictionary<string, List<NewTrack>> playlists)
        {
            _pod = pod;
            _playlists = playlists;
        }

        public FileImporter(IPod pod, SyncCtrType action, Nodes node, List<NewTrack> tracks, long playlistId)
        {
            _pod = pod;
            _node = node;
            _tracks = tracks;
            _playlistId = playlistId;
        }

        /// <summary>Adds files under a content category.</summary>
        public FileImporter(string identifyKey, List<TrackImportEntity> files, Nodes node, string convertCachePath)
            : this(identifyKey, files, node, 0, convertCachePath)
        {
        }

        /// <summary>Adds files under a content category, into a playlist when playlistId is not 0.</summary>
        public FileImporter(string identifyKey, List<TrackImportEntity> files, Nodes node, long playlistId, string convertCachePath)
        {
            _identifyKey = identifyKey;
            _files = files;
            _node = node;
            _playlistId = playlistId;
        }

        protected override void DoProgress()
        {
            IPod pod = _pod ?? FindPod(_identifyKey);
            List<NewTrack> tracks = _files != null ? TracksFromEntities(_files, _node) : _tracks;
            int added = 0;
            if (tracks != null)
            {
                Playlist playlist = _playlistId != 0 ? pod.Playlists.GetPlaylistById(_playlistId) : null;
                added = ImportFiles(pod, tracks, playlist, _node);
            }
            if (_playlists != null)
            {
                foreach (KeyValuePair<string, List<NewTrack>> pair in _playlists)
                {
                    Playlist playlist = null;
                    foreach (Playlist p in pod.Playlists)
                    {
                        if (p.Name == pair.Key)
                            playlist = p;
                    }
                    if (playlist == null)
                        playlist = pod.Playlists.Add(pair.Key);
                    added += ImportTracks(pod, pair.Value, playlist);
                }
            }
            pod.EndSync();
            OnComplete(MsgCompleted, added);
        }
    }
}
