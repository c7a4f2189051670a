// Stand-in for the maker's device library and the device: adds media library tracks (their files) to a device,
// with the media library's playlists of them when given.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class iTunesToDevice : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<iTunesAnalyze.Entity.Track> _tracks;
        private readonly List<iTunesAnalyze.Entity.Playlist> _playlists;

        public iTunesToDevice(string identifyKey, List<iTunesAnalyze.Entity.Track> tracks, string convertCachePath)
            : this(identifyKey, tracks, null, false, convertCachePath)
        {
        }

        public iTunesToDevice(string identifyKey, List<iTunesAnalyze.Entity.Track> tracks, List<iTunesAnalyze.Entity.Playlist> playlists, bool allMedia, string convertCachePath)
        {
            _identifyKey = identifyKey;
            _tracks = tracks;
            _playlists = playlists;
        }

        protected override void DoProgress()
        {
            IPod pod = FindPod(_identifyKey);
            List<NewTrack> tracks = new List<NewTrack>();
            foreach (iTunesAnalyze.Entity.Track track in _tracks)
                tracks.Add(FromLibrary(track));
            int done = ImportTracks(pod, tracks, null);
            if (_playlists != null)
            {
                foreach (iTunesAnalyze.Entity.Playlist libraryPlaylist in _playlists)
                {
                    Playlist playlist = null;
                    foreach (Playlist p in pod.Playlists)
                    {
                        if (p.Name == libraryPlaylist.Name)
                            playlist = p;
                    }
                    if (playlist == null)
                        playlist = pod.Playlists.Add(libraryPlaylist.Name);
                    foreach (NewTrack newTrack in tracks)
                    {
                        Track added = pod.Tracks.Find(t => t.SrcFilePath == System.IO.Path.GetFullPath(newTrack.FilePath));
                        if (added != null)
                            playlist.AddTrack(added);
                    }
                }
                pod.SaveChanges();
            }
            pod.EndSync();
            OnComplete(MsgCompleted, done);
        }

        private static NewTrack FromLibrary(iTunesAnalyze.Entity.Track track)
        {
            NewTrack newTrack = TrackFromFile(LibraryFile(track.Location), null, track.IsVideo);
            if (!string.IsNullOrEmpty(track.Name))
                newTrack.Title = track.Name;
            newTrack.Artist = track.Artist;
            newTrack.Album = track.Album;
            return newTrack;
        }

        /// <summary>A media library location (a path or a file:// address) as a path.</summary>
        internal static string LibraryFile(string location)
        {
            if (!string.IsNullOrEmpty(location) && location.StartsWith("file:", System.StringComparison.OrdinalIgnoreCase))
                return new System.Uri(location).LocalPath;
            return location;
        }
    }
}
