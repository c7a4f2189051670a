// Stand-in for the media app's COM automation (iTunesLib): the library source and its playlists.
namespace iTunesLib
{
    public interface IITSource
    {
        IITPlaylistCollection Playlists { get; }
    }
}
