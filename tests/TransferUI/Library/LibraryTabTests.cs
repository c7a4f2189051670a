using System;
using System.IO;
using System.Linq;
using System.Text;
using TransferUI.Utilities;
using Xunit;

namespace Tests.TransferUI.Library
{
    /// <summary>
    /// The media-library tab loads the desktop library through CommoniTunes: the library file found in the
    /// music folder and the XML export beside it.
    /// </summary>
    [Collection("iTunesAnalyze.Environment")]
    public class LibraryTabTests
    {
        internal static string Track(int id, string name, string location)
        {
            return "<key>" + id + "</key><dict><key>Track ID</key><integer>" + id + "</integer><key>Name</key><string>" + name
                + "</string><key>Kind</key><string>MPEG audio file</string><key>Size</key><integer>3</integer>"
                + "<key>Track Type</key><string>File</string><key>Location</key><string>file://localhost"
                + new Uri(location).AbsolutePath + "</string></dict>\n";
        }

        private static string Playlist(string name, int id, string extra, params int[] items)
        {
            return "<dict><key>Name</key><string>" + name + "</string><key>Playlist ID</key><integer>" + id + "</integer>" + extra
                + "<key>Playlist Items</key><array>"
                + string.Concat(items.Select(i => "<dict><key>Track ID</key><integer>" + i + "</integer></dict>"))
                + "</array></dict>\n";
        }

        /// <summary>Writes the library file and its XML export under music/iTunes and makes music the music folder.</summary>
        internal static void WriteLibrary(string music, string tracks, string playlists)
        {
            Directory.CreateDirectory(Path.Combine(music, "iTunes"));
            File.WriteAllBytes(Path.Combine(music, @"iTunes\iTunes Library.itl"), new byte[0]);
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict><key>Tracks</key><dict>\n"
                + tracks + "</dict>\n<key>Playlists</key><array>\n" + playlists + "</array></dict></plist>";
            File.WriteAllText(Path.Combine(music, @"iTunes\iTunes Library.xml"), xml, Encoding.UTF8);
            Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", music);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(music, "no-config"));
        }

        [Fact]
        public void LoadsTracksAndPlaylistsWithoutTheMasterList()
        {
            string music = Path.Combine(Path.GetTempPath(), "libtab-" + Guid.NewGuid().ToString("N"));
            string oldMusic = Environment.GetEnvironmentVariable("XDG_MUSIC_DIR");
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            try
            {
                string media = Path.Combine(music, @"iTunes\iTunes Media");
                Directory.CreateDirectory(media);
                string one = Path.Combine(media, "One.mp3");
                string two = Path.Combine(media, "Two.mp3");
                File.WriteAllText(one, "one");
                File.WriteAllText(two, "two");
                WriteLibrary(music, Track(1, "One", one) + Track(2, "Two", two),
                    Playlist("Library", 10, "<key>Master</key><true/>", 1, 2)
                    + Playlist("Music", 11, "<key>Distinguished Kind</key><integer>4</integer>", 1, 2)
                    + Playlist("Mine", 12, "", 2));

                CommoniTunes common = CommoniTunes.getInstence();
                common.LoadiTunesLib(true);

                Assert.NotNull(common.Library);
                Assert.False(common.IsDamage);
                Assert.Equal(new[] { "One", "Two" }, common.Library.Tracks.Select(t => t.Name).OrderBy(n => n).ToArray());
                Assert.Equal(new[] { "Music", "Mine" }, common.Library.Playlists.Select(p => p.Name).ToArray());
                Assert.Equal(4, common.Library.Playlists[0].Distinguishedkind);
                Assert.Equal(new[] { 2 }, common.Library.Playlists[1].Items.ToArray());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", oldMusic);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Directory.Delete(music, true);
            }
        }
    }
}
