using System.Collections.Generic;
using iTunesAnalyze.Entity;

namespace iTunesAnalyze.LibraryAnalyze
{
    /// <summary>
    /// The computer's media library: its tracks and playlists.
    /// </summary>
    public class Library
    {
        private List<Track> _tracks;

        private List<Playlist> _playlists;

        public Library(List<Track> tracks, List<Playlist> playlists)
        {
            this._tracks = tracks;
            this._playlists = playlists;
        }

        /// <summary>
        /// all tracks of the library
        /// </summary>
        public List<Track> Tracks
        {
            get { return _tracks; }
        }

        /// <summary>
        /// all playlists of the library, the master playlist included
        /// </summary>
        public List<Playlist> Playlists
        {
            get { return _playlists; }
        }
    }
}
