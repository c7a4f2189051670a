// Stand-in for the media app's COM automation (iTunesLib): the application object's interface.
namespace iTunesLib
{
    public interface iTunesApp
    {
        IITLibraryPlaylist LibraryPlaylist { get; }
        IITSource LibrarySource { get; }
        IITBrowserWindow BrowserWindow { get; }
        string LibraryXMLPath { get; }
        IITPlaylist CreatePlaylist(string playlistName);
        void Quit();
    }
}
