// Stand-in for the maker's device library and the device: copies tracks from one device to another together
// with playlists of the source, which are made again on the target with the copied tracks.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Transfer.MediaTrans;

namespace CalrivioPodLib.Transfer.MultipleTypeTrans
{
    public class BetweenDevicesWithPlaylist : AbstractProgress
    {
        private readonly string _sourceKey;
        private readonly string _targetKey;
        private readonly List<Track> _tracks;
        private readonly List<Playlist> _playlists;

        public BetweenDevicesWithPlaylist(string sourceKey, string targetKey, List<Track> tracks, List<Playlist> playlists)
            : this(sourceKey, targetKey, tracks, playlists, false)
        {
        }

        public BetweenDevicesWithPlaylist(string sourceKey, string targetKey, List<Track> tracks, List<Playlist> playlists, bool allMedia)
        {
            _sourceKey = sourceKey;
            _targetKey = targetKey;
            _tracks = tracks;
            _playlists = playlists;
        }

        protected override void DoProgress()
        {
            IPod source = FindPod(_sourceKey);
            IPod target = FindPod(_targetKey);
            int done = 0;
            if (source != null && target != null)
            {
                if (_tracks != null && _tracks.Count > 0)
                    done += CopyTracksBetween(source, target, _tracks, null);
                if (_playlists != null)
                {
                    foreach (Playlist playlist in _playlists)
                    {
                        Playlist copy = null;
                        foreach (Playlist p in target.Playlists)
                        {
                            if (p.Name == playlist.Name)
                                copy = p;
                        }
                        if (copy == null)
                            copy = target.Playlists.Add(playlist.Name);
                        done += CopyTracksBetween(source, target, playlist.BindingTrackList, copy);
                    }
                }
                target.EndSync();
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
