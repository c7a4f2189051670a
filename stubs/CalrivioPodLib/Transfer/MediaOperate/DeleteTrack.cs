// Stand-in for the maker's device library and the device: deletes tracks from a device (files and records).
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaOperate
{
    public class DeleteTrack : AbstractProcedure
    {
        private readonly List<Track> _tracks;

        public DeleteTrack(IPod pod, List<Track> tracks, string node)
            : base(pod)
        {
            _tracks = tracks;
        }

        public DeleteTrack(string identifyKey, List<Track> tracks, Nodes node)
            : base(FindPod(identifyKey))
        {
            _tracks = tracks;
        }

        protected override void DoProcedure()
        {
            foreach (Track track in _tracks)
            {
                OnMessage(MsgProcessing, track.GetDisplayName());
                Track onDevice = Pod.Tracks.FindByDBId(track.DBId);
                if (onDevice != null && Pod.TracksRemove(onDevice))
                    OnRemoved(track.DBId);
            }
        }
    }
}
