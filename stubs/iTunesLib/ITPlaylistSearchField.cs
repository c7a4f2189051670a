// Stand-in for the media app's COM automation (iTunesLib): the fields a playlist search looks in.
namespace iTunesLib
{
    public enum ITPlaylistSearchField
    {
        ITPlaylistSearchFieldAll = 0,
        ITPlaylistSearchFieldVisible = 1,
        ITPlaylistSearchFieldArtists = 2,
        ITPlaylistSearchFieldAlbums = 3,
        ITPlaylistSearchFieldComposers = 4,
        ITPlaylistSearchFieldSongNames = 5
    }
}
