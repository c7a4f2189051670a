// Stand-in for the maker's device library and the device: adds files to a device under a content category
// (and into a playlist when one is given): copies each file in and records it.
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class AirSyncImporter : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<TrackImportEntity> _files;
        private readonly Nodes _node;
        private readonly long _playlistId;

        public AirSyncImporter(string identifyKey, List<TrackImportEntity> files, Nodes node, string convertCachePath)
            : this(identifyKey, files, node, 0, convertCachePath)
        {
        }

        public AirSyncImporter(string identifyKey, List<TrackImportEntity> files, Nodes node, long playlistId, string convertCachePath)
        {
            _identifyKey = identifyKey;
            _files = files;
            _node = node;
            _playlistId = playlistId;
        }

        protected override void DoProgress()
        {
            IPod pod = FindPod(_identifyKey);
            List<NewTrack> tracks = TracksFromEntities(_files, _node);
            Playlist playlist = _playlistId != 0 ? pod.Playlists.GetPlaylistById(_playlistId) : null;
            int done = ImportTracks(pod, tracks, playlist);
            pod.EndSync();
            OnComplete(MsgCompleted, done);
        }
    }
}
