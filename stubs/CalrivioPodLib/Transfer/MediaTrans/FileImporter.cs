// Stand-in for the maker's device library and the device: adds prepared files to a device that takes media
// by plain file copies: copies each file in and records it.
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class FileImporter : AbstractProgress
    {
        private readonly IPod _pod;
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
            _tracks = tracks;
            _playlistId = playlistId;
        }

        protected override void DoProgress()
        {
            int added = 0;
            if (_tracks != null)
            {
                Playlist playlist = _playlistId != 0 ? _pod.Playlists.GetPlaylistById(_playlistId) : null;
                added = ImportTracks(_pod, _tracks, playlist);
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
            _pod.EndSync();
            OnComplete(MsgCompleted, added);
        }
    }
}
