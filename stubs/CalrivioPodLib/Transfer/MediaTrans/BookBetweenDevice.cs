// Stand-in for the maker's device library and the device: copies books from one device to another.
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class BookBetweenDevice : AbstractProgress
    {
        private readonly string _sourceKey;
        private readonly string _targetKey;
        private readonly List<Track> _books;

        public BookBetweenDevice(string sourceKey, string targetKey, List<Track> books, Nodes node)
        {
            _sourceKey = sourceKey;
            _targetKey = targetKey;
            _books = books;
        }

        protected override void DoProgress()
        {
            int done = CopyTracksBetween(FindPod(_sourceKey), FindPod(_targetKey), _books, null);
            OnComplete(MsgCompleted, done);
        }
    }
}
