using System;
using System.IO;
using iTunesAnalyze.Entity;
using Ionic.Zip;
using Xunit;

namespace Tests.iTunesAnalyze
{
    public class TrackTests
    {
        /// <summary>
        /// Setting an app's location reads its metadata plist out of the .ipa; a version that is no
        /// Version falls back to the bundle version.
        /// </summary>
        [Fact]
        public void IpaLocationReadsAppMetadata()
        {
            string ipa = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N") + ".ipa");
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("iTunesMetadata.plist", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>"
                        + "<key>softwareVersionBundleId</key><string>com.example.notes</string>"
                        + "<key>itemName</key><string>Notes Pro</string>"
                        + "<key>bundleShortVersionString</key><string>2.1 beta</string>"
                        + "<key>bundleVersion</key><string>210</string></dict></plist>");
                    zip.AddEntry("Payload/Notes.app/Info.plist", "x");
                    zip.Save(ipa);
                }

                Track track = new Track();
                track.Location = ipa;

                Assert.Equal("com.example.notes", track.AppKey);
                Assert.Equal("Notes Pro", track.AppName);
                Assert.Equal("210", track.AppVersion);
                Assert.False(track.IsMediaFile);
            }
            finally
            {
                File.Delete(ipa);
            }
        }

        /// <summary>
        /// An app read from the library keeps the size the library gives it when its location is set.
        /// </summary>
        [Fact]
        public void IpaLocationKeepsTheLibrarySize()
        {
            string ipa = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N") + ".ipa");
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddEntry("iTunesMetadata.plist", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>"
                        + "<key>itemName</key><string>Notes Pro</string></dict></plist>");
                    zip.Save(ipa);
                }

                Track track = new Track();
                track.Size = 5242880;
                track.Location = ipa;

                Assert.Equal(5242880, track.Size);
            }
            finally
            {
                File.Delete(ipa);
            }
        }
    }
}
