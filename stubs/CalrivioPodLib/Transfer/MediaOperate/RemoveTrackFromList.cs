// Stand-in for the maker's device library and the device: takes tracks out of a playlist (they stay on the device).
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaOperate
{
    public class RemoveTrackFromList : AbstractProcedure
    {
        private readonly List<Track> _tracks;
        private readonly long _playlistId;

        public RemoveTrackFromList(string identifyKey, List<Track> tracks, long playlistId)
            : base(FindPod(identifyKey))
        {
            _tracks = tracks;
            _playlistId = playlistId;
        }

        protected override void DoProcedure()
        {
            Playlist playlist = Pod.Playlists.GetPlaylistById(_playlistId);
            if (playlist == null)
                return;
            foreach (Track track in _tracks)
            {
                OnMessage(MsgProcessing, track.GetDisplayName());
                playlist.RemoveTrack(track);
                OnRemoved(track.DBId);
            }
        }
    }
}
