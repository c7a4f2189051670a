// Stand-in for the maker's device library and the device: copies tracks from one device to another.
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class BetweenDevices : AbstractProgress
    {
        private readonly string _sourceKey;
        private readonly string _targetKey;
        private readonly List<Track> _tracks;

        public BetweenDevices(string sourceKey, string targetKey, List<Track> tracks, Nodes node)
            : this(sourceKey, targetKey, tracks, node, false)
        {
        }

        public BetweenDevices(string sourceKey, string targetKey, List<Track> tracks, Nodes node, bool allMedia)
        {
            _sourceKey = sourceKey;
            _targetKey = targetKey;
            _tracks = tracks;
        }

        protected override void DoProgress()
        {
            int done = CopyTracksBetween(FindPod(_sourceKey), FindPod(_targetKey), _tracks, null);
            OnComplete(MsgCompleted, done);
        }
    }
}
