// Stand-in for the media app's COM automation (iTunesLib): a playlist.
namespace iTunesLib
{
    public interface IITPlaylist
    {
        string Name { get; set; }
        int PlaylistID { get; }
        int Index { get; }
        ITPlaylistKind Kind { get; }
        IITTrackCollection Tracks { get; }
        IITTrackCollection Search(string SearchText, ITPlaylistSearchField SearchFields);
    }
}
