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
        /// Mono cannot create a COM class by its id, so the test hands TrackCOM the stand-in app before
        /// InitiTunesInstence runs, instead of through the constructor.
        /// </summary>
        [Fact]
        public void AddedFileIsCopiedIntoTheLibraryAndFoundBySearch()
        {
            string root = Path.Combine(Path.GetTempPath(), "itapp-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(Path.GetTempPath(), "Night Drive " + Guid.NewGuid().ToString("N").Substring(0, 6) + ".mp3");
            string oldRoot = Environment.GetEnvironmentVariable("MEDIA_APP_STANDIN_ROOT");
            try
            {
                File.WriteAllBytes(source, new byte[] { 0x49, 0x44, 0x33, 3, 0, 0, 0, 0, 0, 0 });
                Environment.SetEnvironmentVariable("MEDIA_APP_STANDIN_ROOT", root);
                TrackCOM trackCOM = (TrackCOM)FormatterServices.GetUninitializedObject(typeof(TrackCOM));
                trackCOM.itApp = new iTunesLib.iTunesAppClass();
                trackCOM.InitiTunesInstence();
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
    }
}
