// Stand-in for the media app's COM automation (iTunesLib): a collection of playlists (index from 1).
using System.Collections;

namespace iTunesLib
{
    public interface IITPlaylistCollection : IEnumerable
    {
        int Count { get; }
        IITPlaylist this[int index] { get; }
        IITPlaylist get_ItemByName(string Name);
    }
}
