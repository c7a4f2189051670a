// Stand-in for the media app's COM automation (iTunesLib): a collection of tracks (index from 1).
using System.Collections;

namespace iTunesLib
{
    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
        IITTrack this[int index] { get; }
        IITTrack get_ItemByName(string Name);
    }
}
