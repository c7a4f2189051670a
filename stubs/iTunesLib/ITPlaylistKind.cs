// Stand-in for the media app's COM automation (iTunesLib): the kinds of playlist.
namespace iTunesLib
{
    public enum ITPlaylistKind
    {
        ITPlaylistKindUnknown = 0,
        ITPlaylistKindLibrary = 1,
        ITPlaylistKindUser = 2
    }
}
