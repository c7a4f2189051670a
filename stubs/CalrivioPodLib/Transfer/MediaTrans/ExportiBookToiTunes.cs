// Stand-in for the maker's device library and the device: copies books of a device into the media library's
// Books folder.
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class ExportiBookToiTunes : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<Track> _books;
        private readonly string _libraryFolder;

        public ExportiBookToiTunes(string identifyKey, List<Track> books, string libraryFolder)
        {
            _identifyKey = identifyKey;
            _books = books;
            _libraryFolder = libraryFolder;
        }

        protected override void DoProgress()
        {
            int done = ExportTracks(FindPod(_identifyKey), _books, Path.Combine(_libraryFolder, "Books"), false);
            OnComplete(MsgCompleted, done);
        }
    }
}
