// Stand-in for the media app's COM automation (iTunesLib): the library source.
namespace iTunesLib
{
    internal class SourceObject : IITSource
    {
        private readonly LibraryFolder _library;

        public SourceObject(LibraryFolder library)
        {
            _library = library;
        }

        public IITPlaylistCollection Playlists
        {
            get { return new PlaylistCollection(_library); }
        }
    }
}
