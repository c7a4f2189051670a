using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using iTunesAnalyze.Entity;
using iTunesAnalyze.iTunesLibCom;
using iTunesAnalyze.iTunesLibCom.Model;
using iTunesAnalyze.LibraryAnalyze;
using Xunit;

namespace Tests.iTunesAnalyze
{
    /// <summary>
    /// TrackCOM over the media app stand-in (stubs/iTunesLib) with its library in a temporary folder.
    /// </summary>
    public class TrackComTests
    {
        /// <summary>
        /// Runs a test over a library in a new folder and a new file named "name ….mp3" outside it.
        /// </summary>
        private static void WithLibrary(string name, Action<string, string> test)
        {
            string root = Path.Combine(Path.GetTempPath(), "itapp-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(Path.GetTempPath(), name + " " + Guid.NewGuid().ToString("N").Substring(0, 6) + ".mp3");
            string oldRoot = Environment.GetEnvironmentVariable("MEDIA_APP_STANDIN_ROOT");
            try
            {
                File.WriteAllBytes(source, new byte[] { 0x49, 0x44, 0x33, 3, 0, 0, 0, 0, 0, 0 });
                Environment.SetEnvironmentVariable("MEDIA_APP_STANDIN_ROOT", root);
                test(root, source);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MEDIA_APP_STANDIN_ROOT", oldRoot);
                File.Delete(source);
                if (Directory.Exists(root))
                {
                    Directory.Delete(root, true);
                }
            }
        }

        /// <summary>
        /// Mono cannot create a COM class by its id, so the test hands the wrapper the stand-in app before
        /// InitiTunesInstence runs, instead of through the constructor.
        /// </summary>
        private static T Open<T>() where T : iTunesLibCOM
        {
            T wrapper = (T)FormatterServices.GetUninitializedObject(typeof(T));
            wrapper.itApp = new iTunesLib.iTunesAppClass();
            wrapper.InitiTunesInstence();
            return wrapper;
        }

        [Fact]
        public void AddedFileIsCopiedIntoTheLibraryAndFoundBySearch()
        {
            WithLibrary("Night Drive", (root, source) =>
            {
                TrackCOM trackCOM = Open<TrackCOM>();
                Assert.Equal(Path.Combine(Path.Combine(root, "iTunes Media"), "Music"), trackCOM.SaveMediaPath);

                Assert.True(trackCOM.AddFileToiTunesLib(source, "Highways", "The Drivers", 0));

                List<iTunesTrack> found = trackCOM.SearchTrackInfo("drivers", SearechEnum.SearchFieldArtists);
                iTunesTrack track = Assert.Single(found);
                string name = Path.GetFileNameWithoutExtension(source);
                Assert.Equal(name, track.Name);
                Assert.Equal("Highways", track.Album);
                Assert.Empty(trackCOM.SearchTrackInfo("drivers", SearechEnum.SearchFieldAlbums));
                Assert.True(trackCOM.CheckTrackIsExistiTunesLib(name));

                // The library the program reads back holds the copy in the media folder.
                Library library = new ParseLibrary().parse(new FileInfo(Path.Combine(root, "iTunes Library.itl")));
                Track added = library.Tracks.Single(t => t.Name == name);
                Assert.Equal(Path.Combine(trackCOM.SaveMediaPath, Path.GetFileName(source)), added.Location);
                Assert.True(added.IsExist);
                Assert.Contains(added.Trackid, library.Playlists.Single(p => p.Master).Items);
            });
        }

        /// <summary>
        /// As a playlist page exports to the media library (PlaylistViewModel.ExportToItunes): TrackCOM adds the
        /// file with its album and artist, then PlaylistCOM, over an app object of its own, adds the same file
        /// to a new playlist.
        /// </summary>
        [Fact]
        public void TrackAndPlaylistAppObjects_ShareOneLibrary()
        {
            WithLibrary("Coastline", (root, source) =>
            {
                TrackCOM trackCOM = Open<TrackCOM>();
                PlaylistCOM playlistCOM = Open<PlaylistCOM>();

                Assert.True(trackCOM.AddFileToiTunesLib(source, "Shores", "The Tides", 0));
                PlaylistModel roadTrip = playlistCOM.CreatePlayList("Road trip");
                Assert.True(playlistCOM.AddTrackToPlaylist(source, roadTrip));

                Library library = new ParseLibrary().parse(new FileInfo(Path.Combine(root, "iTunes Library.itl")));
                Track added = library.Tracks.Single();
                Assert.Equal("Shores", added.Album);
                Assert.Equal("The Tides", added.Artist);
                Assert.Equal(new[] { added.Trackid }, library.Playlists.Single(p => p.Name == "Road trip").Items);
                Assert.Single(Directory.GetFiles(trackCOM.SaveMediaPath));
            });
        }
    }
}
