// Stand-in for the media app's COM automation (iTunesLib): the library's playlists, indexed from 1.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace iTunesLib
{
    internal class PlaylistCollection : IITPlaylistCollection
    {
        private readonly List<IITPlaylist> _playlists;

        public PlaylistCollection(LibraryFolder library)
        {
            _playlists = library.Playlists.Select(p => (IITPlaylist)new PlaylistObject(library, p)).ToList();
        }

        public int Count
        {
            get { return _playlists.Count; }
        }

        public IITPlaylist this[int index]
        {
            get { return index >= 1 && index <= _playlists.Count ? _playlists[index - 1] : null; }
        }

        public IITPlaylist get_ItemByName(string Name)
        {
            return _playlists.FirstOrDefault(p => p.Name == Name);
        }

        public IEnumerator GetEnumerator()
        {
            return _playlists.GetEnumerator();
        }
    }
}
