// Stand-in for the media app's COM automation (iTunesLib): a playlist made by the user.
namespace iTunesLib
{
    public interface IITUserPlaylist : IITPlaylist
    {
        IITOperationStatus AddFile(string filePath);
    }
}
