// Stand-in for the media app's COM automation (iTunesLib): a playlist of the library folder's XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace iTunesLib
{
    internal class PlaylistObject : IITLibraryPlaylist, IITUserPlaylist
    {
        private readonly LibraryFolder _library;
        private readonly XElement _dict;

        public PlaylistObject(LibraryFolder library, XElement dict)
        {
            _library = library;
            _dict = dict;
        }

        public string Name
        {
            get { return LibraryFolder.GetString(_dict, "Name"); }
            set
            {
                LibraryFolder.SetValue(_dict, "Name", "string", value);
                _library.Save();
            }
        }

        public int PlaylistID
        {
            get { return LibraryFolder.GetInt(_dict, "Playlist ID"); }
        }

        public int Index
        {
            get { return _library.Playlists.IndexOf(_dict) + 1; }
        }

        public ITPlaylistKind Kind
        {
            get { return LibraryFolder.GetBool(_dict, "Master") ? ITPlaylistKind.ITPlaylistKindLibrary : ITPlaylistKind.ITPlaylistKindUser; }
        }

        public IITTrackCollection Tracks
        {
            get { return new TrackCollection(_library, _library.TracksOf(_dict)); }
        }

        /// <summary>
        /// Tracks of this playlist whose searched fields hold the text; null when none does.
        /// </summary>
        public IITTrackCollection Search(string SearchText, ITPlaylistSearchField SearchFields)
        {
            string[] keys;
            switch (SearchFields)
            {
                case ITPlaylistSearchField.ITPlaylistSearchFieldArtists: keys = new[] { "Artist" }; break;
                case ITPlaylistSearchField.ITPlaylistSearchFieldAlbums: keys = new[] { "Album" }; break;
                case ITPlaylistSearchField.ITPlaylistSearchFieldComposers: keys = new[] { "Composer" }; break;
                case ITPlaylistSearchField.ITPlaylistSearchFieldSongNames: keys = new[] { "Name" }; break;
                default: keys = new[] { "Name", "Artist", "Album", "Composer" }; break;
            }
            List<XElement> found = _library.TracksOf(_dict)
                .Where(t => keys.Any(k => LibraryFolder.GetString(t, k).IndexOf(SearchText ?? "", StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
            return found.Count > 0 ? new TrackCollection(_library, found) : null;
        }

        public IITOperationStatus AddFile(string filePath)
        {
            XElement track = _library.AddFile(filePath, _dict);
            return new OperationStatus(new TrackCollection(_library, new List<XElement> { track }));
        }
    }
}
