// Stand-in for the maker's device library and the device: adds tracks of a device to one of its playlists.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaOperate
{
    public class AddTrackToList : AbstractProcedure
    {
        private readonly List<Track> _tracks;
        private readonly long _playlistId;

        public AddTrackToList(string identifyKey, List<Track> tracks, long playlistId)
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
                Track onDevice = Pod.Tracks.FindByDBId(track.DBId);
                if (onDevice == null)
                    continue;
                OnMessage(MsgProcessing, onDevice.GetDisplayName());
                playlist.AddTrack(onDevice);
            }
        }
    }
}
