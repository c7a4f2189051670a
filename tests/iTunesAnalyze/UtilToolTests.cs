using System;
using System.IO;
using System.Text;
using iTunesAnalyze.Util;
using Xunit;

namespace Tests.iTunesAnalyze
{
    /// <summary>
    /// Tests that change the process's special-folder variables run alone.
    /// </summary>
    [CollectionDefinition("iTunesAnalyze.Environment", DisableParallelization = true)]
    public class EnvironmentCollection
    {
    }

    [Collection("iTunesAnalyze.Environment")]
    public class UtilToolTests
    {
        [Theory]
        [InlineData(0L, "")]
        [InlineData(5000L, "00:05")]
        [InlineData(3600000L, "01:00:00")]
        [InlineData(3723000L, "01:02:03")]
        public void TimeStringFromMilliseconds(long milliseconds, string expected)
        {
            Assert.Equal(expected, UtilTool.GetTimeString(milliseconds));
        }

        /// <summary>
        /// The library file is found from the media app's preferences, else in the music folder; the media
        /// folder is the preferred library's folder. The special folders come from XDG_* here (Mono).
        /// </summary>
        [Fact]
        public void LibraryFileFromPreferencesElseMusicFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "itutil-" + Guid.NewGuid().ToString("N"));
            string config = Path.Combine(root, "config");
            string music = Path.Combine(root, "music");
            string libraryDir = Path.Combine(root, "My Library");
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string oldMusic = Environment.GetEnvironmentVariable("XDG_MUSIC_DIR");
            try
            {
                Directory.CreateDirectory(libraryDir);
                File.WriteAllBytes(Path.Combine(libraryDir, "iTunes Library.itl"), new byte[0]);
                string defaultItl = Path.Combine(music, @"iTunes\iTunes Library.itl");
                Directory.CreateDirectory(Path.GetDirectoryName(defaultItl));
                File.WriteAllBytes(defaultItl, new byte[0]);
                string prefs = Path.Combine(Path.Combine(config, "Apple Computer"), @"iTunes\iTunesPrefs.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(prefs));
                File.WriteAllText(prefs, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict><key>User Preferences</key><dict>"
                    + "<key>iTunes Library Location:1</key><data>" + Convert.ToBase64String(Encoding.Unicode.GetBytes(libraryDir)) + "</data>"
                    + "</dict></dict></plist>");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", music);

                Assert.Equal(Path.Combine(libraryDir, "iTunes Library.itl"), UtilTool.GetiTunesLibraryItlFilePath());
                Assert.Equal(libraryDir, UtilTool.GetiTunesMediaFolder());

                File.Delete(prefs);
                Assert.Equal(defaultItl, UtilTool.GetiTunesLibraryItlFilePath());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", oldMusic);
                Directory.Delete(root, true);
            }
        }
    }
}
