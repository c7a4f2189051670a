// Stand-in for the media app's COM automation (iTunesLib): the application object. It works over the library
// kept in the folder that MEDIA_APP_STANDIN_ROOT names; without it set, creating the app fails as it does when
// the media app is not installed. On Windows, registering this assembly (regasm /codebase) under the app's
// class id lets the program create it by that id.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    [ComVisible(true)]
    [Guid("DC0C2640-1415-4644-875C-6F4D769839BA")]
    [ClassInterface(ClassInterfaceType.None)]
    public class iTunesAppClass : iTunesApp
    {
        public const string RootVariable = "MEDIA_APP_STANDIN_ROOT";

        private readonly LibraryFolder _library;
        private readonly BrowserWindowObject _browserWindow = new BrowserWindowObject();

        public iTunesAppClass()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
            {
                throw new COMException("The media app is not available: " + RootVariable + " is not set.", unchecked((int)0x80040154));
            }
            _library = LibraryFolder.Open(root);
        }

        public IITLibraryPlaylist LibraryPlaylist
        {
            get { return new PlaylistObject(_library, _library.Master); }
        }

        public IITSource LibrarySource
        {
            get { return new SourceObject(_library); }
        }

        public IITBrowserWindow BrowserWindow
        {
            get { return _browserWindow; }
        }

        public string LibraryXMLPath
        {
            get { return _library.XmlPath; }
        }

        public IITPlaylist CreatePlaylist(string playlistName)
        {
            return new PlaylistObject(_library, _library.CreatePlaylist(playlistName));
        }

        public void Quit()
        {
            _library.Close();
        }
    }
}
