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

        /// <summary>Exports the tracks of the given playlists of the device.</summary>
        public iTunesLibExporter(string identifyKey, List<Playlist> playlists, string libraryFolder)
            : this(identifyKey, playlists, libraryFolder, false)
        {
        }

        public iTunesLibExporter(string identifyKey, List<Playlist> playlists, string libraryFolder, bool allMedia)
            : this(identifyKey, TracksOf(playlists), libraryFolder, allMedia)
        {
        }

        private static List<Track> TracksOf(List<Playlist> playlists)
        {
            List<Track> tracks = new List<Track>();
            foreach (Playlist playlist in playlists)
            {
                foreach (Track track in playlist.BindingTrackList)
                {
                    if (!tracks.Contains(track))
                        tracks.Add(track);
                }
            }
            return tracks;
        }

        protected override void DoProgress()
        {
            int done = ExportTracks(FindPod(_identifyKey), _tracks, _libraryFolder, true);
            OnComplete(MsgCompleted, done);
        }
    }
}
