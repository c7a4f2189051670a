// Stand-in for the maker's device library and the device: copies tracks of a device out to a folder of this computer.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class FileExporter : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<Track> _tracks;
        private readonly string _folder;
        private readonly bool _folderByKind;

        public FileExporter(string identifyKey, List<Track> tracks, string folder)
            : this(identifyKey, tracks, folder, false)
        {
        }

        /// <summary>With folderByKind, each kind of media goes to its own subfolder.</summary>
        public FileExporter(string identifyKey, List<Track> tracks, string folder, bool folderByKind)
        {
            _identifyKey = identifyKey;
            _tracks = tracks;
            _folder = folder;
            _folderByKind = folderByKind;
        }

        protected override void DoProgress()
        {
            int done = ExportTracks(FindPod(_identifyKey), _tracks, _folder, _folderByKind);
            OnComplete(MsgCompleted, done);
        }
    }
}
