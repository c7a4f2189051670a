// Stand-in for the maker's device library and the device: copies books of a device out to a folder of this computer.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class BooksExporter : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<Track> _books;
        private readonly string _folder;

        public BooksExporter(string identifyKey, List<Track> books, string folder)
        {
            _identifyKey = identifyKey;
            _books = books;
            _folder = folder;
        }

        protected override void DoProgress()
        {
            int done = ExportTracks(FindPod(_identifyKey), _books, _folder, false);
            OnComplete(MsgCompleted, done);
        }
    }
}
