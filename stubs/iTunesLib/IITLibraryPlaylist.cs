// Stand-in for the media app's COM automation (iTunesLib): the library (master) playlist.
namespace iTunesLib
{
    public interface IITLibraryPlaylist : IITPlaylist
    {
        IITOperationStatus AddFile(string filePath);
    }
}
