// Stand-in for the maker's device library and the device: adds book files (EPUB, PDF) to a device.
using System;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class BookFileImporter : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly string[] _files;

        public BookFileImporter(string identifyKey, string[] files)
        {
            _identifyKey = identifyKey;
            _files = files;
        }

        protected override void DoProgress()
        {
            List<NewTrack> books = new List<NewTrack>();
            foreach (string file in _files)
            {
                MediaType kind = string.Equals(Path.GetExtension(file), ".pdf", StringComparison.OrdinalIgnoreCase) ? MediaType.Pdf : MediaType.Book;
                books.Add(TrackFromFile(file, kind, false));
            }
            int done = ImportTracks(FindPod(_identifyKey), books, null);
            OnComplete(MsgCompleted, done);
        }
    }
}
