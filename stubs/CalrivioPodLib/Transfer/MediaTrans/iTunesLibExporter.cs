// Stand-in for the maker's device library and the device: copies tracks of a device into the media library's
// folder, one subfolder per media kind.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class iTunesLibExporter : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<Track> _tracks;
        private readonly string _libraryFolder;

        public iTunesLibExporter(string identifyKey, List<Track> tracks, string libraryFolder)
            : this(identifyKey, tracks, libraryFolder, false)
        {
        }

        public iTunesLibExporter(string identifyKey, List<Track> tracks, string libraryFolder, bool allMedia)
        {
            _identifyKey = identifyKey;
            _tracks = tracks;
            _libraryFolder = libraryFolder;
        }

        protected override void DoProgress()
        {
            int done = ExportTracks(FindPod(_identifyKey), _tracks, _libraryFolder, true);
            OnComplete(MsgCompleted, done);
        }
    }
}
