// Stand-in for the media app's COM automation (iTunesLib): a track of the library folder's XML; changes are saved.
using System.Xml.Linq;

namespace iTunesLib
{
    internal class TrackObject : IITTrack
    {
        private readonly LibraryFolder _library;
        private readonly XElement _dict;

        public TrackObject(LibraryFolder library, XElement dict)
        {
            _library = library;
            _dict = dict;
        }

        public string Name
        {
            get { return LibraryFolder.GetString(_dict, "Name"); }
            set { Set("Name", value); }
        }

        public string Artist
        {
            get { return LibraryFolder.GetString(_dict, "Artist"); }
            set { Set("Artist", value); }
        }

        public string Album
        {
            get { return LibraryFolder.GetString(_dict, "Album"); }
            set { Set("Album", value); }
        }

        private void Set(string key, string value)
        {
            LibraryFolder.SetValue(_dict, key, "string", value ?? "");
            _library.Save();
        }
    }
}
