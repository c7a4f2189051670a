using System;
using System.IO;
using System.Linq;
using System.Text;
using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using Xunit;

namespace Tests.iTunesAnalyze
{
    /// <summary>
    /// The media-library tab reads the library through ParseLibrary: the XML export beside the library file,
    /// parsed by iTunesMusicXmlRead.
    /// </summary>
    public class LibraryXmlTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "itlib-" + Guid.NewGuid().ToString("N"));

        public LibraryXmlTests()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllBytes(Path.Combine(_dir, "iTunes Library.itl"), new byte[0]);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static string TrackXml(int id, string name, string kind, long totalTime, string location, string flags)
        {
            return "<key>" + id + "</key><dict><key>Track ID</key><integer>" + id + "</integer><key>Name</key><string>" + name
                + "</string><key>Artist</key><string>Band</string><key>Kind</key><string>" + kind
                + "</string><key>Size</key><integer>4000000</integer><key>Total Time</key><integer>" + totalTime
                + "</integer><key>Track Type</key><string>File</string>" + flags
                + "<key>Location</key><string>file://localhost" + new Uri(location).AbsolutePath + "</string></dict>\n";
        }

        private static string PlaylistXml(string name, int id, string extra, params int[] items)
        {
            return "<dict><key>Name</key><string>" + name + "</string><key>Playlist ID</key><integer>" + id + "</integer>" + extra
                + "<key>Playlist Items</key><array>"
                + string.Concat(items.Select(i => "<dict><key>Track ID</key><integer>" + i + "</integer></dict>"))
                + "</array></dict>\n";
        }

        [Fact]
        public void ParsesTracksKindsDurationsAndPlaylists()
        {
            string song = Path.Combine(_dir, "Song One.mp3");
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                + "<!DOCTYPE plist PUBLIC \"-//Apple Computer//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n"
                + "<plist version=\"1.0\"><dict><key>Major Version</key><integer>1</integer>\n<key>Tracks</key><dict>\n"
                + TrackXml(101, "Song One", "MPEG audio file", 205000, song, "")
                + TrackXml(102, "Clip", "MPEG-4 video file", 3723000, Path.Combine(_dir, "Clip.m4v"), "<key>Has Video</key><true/><key>Music Video</key><true/>")
                + TrackXml(103, "Episode 5", "MPEG audio file", 1800000, Path.Combine(_dir, "Episode 5.mp3"), "<key>Podcast</key><true/>")
                + "</dict>\n<key>Playlists</key><array>\n"
                + PlaylistXml("Library", 200, "<key>Master</key><true/><key>Visible</key><false/>", 101, 102, 103)
                + PlaylistXml("Podcasts", 201, "<key>Distinguished Kind</key><integer>10</integer><key>Smart Info</key><data>\n\tAQID\n\t</data>", 103)
                + PlaylistXml("Road Trip", 202, "<key>Playlist Persistent ID</key><string>0B1C2D3E4F506172</string>", 102, 101)
                + "</array></dict></plist>";
            File.WriteAllText(Path.Combine(_dir, "iTunes Library.xml"), xml, Encoding.UTF8);

            ParseLibrary parser = new ParseLibrary();
            Library library = parser.parse(new FileInfo(Path.Combine(_dir, "iTunes Library.itl")));

            Assert.False(parser.IsItlDamage);
            Assert.Equal(new[] { 101, 102, 103 }, library.Tracks.Select(t => t.Trackid));
            Track songTrack = library.Tracks[0];
            Assert.Equal("MPEG audio file", songTrack.Kind);
            Assert.Equal(205000, songTrack.Totaltime);
            Assert.Equal("03:25", songTrack.MediaTime);
            Assert.Equal(song, songTrack.Location);
            Assert.Equal(ItlMediaType.Audio, songTrack.MediaType);
            Track clip = library.Tracks[1];
            Assert.Equal("01:02:03", clip.MediaTime);
            Assert.True(clip.IsVideo);
            Assert.Equal(ItlMediaType.MusicVideo, clip.MediaType);
            Assert.Equal(ItlMediaType.Podcast, library.Tracks[2].MediaType);

            Assert.Equal(new[] { "Library", "Podcasts", "Road Trip" }, library.Playlists.Select(p => p.Name));
            Playlist master = library.Playlists[0];
            Assert.True(master.Master);
            Assert.False(master.Visible);
            Playlist podcasts = library.Playlists[1];
            Assert.Equal(10, podcasts.Distinguishedkind);
            Assert.Equal(new[] { 103 }, podcasts.Items);
            Assert.Equal(new byte[] { 1, 2, 3 }, podcasts.Smartinfo);
            Playlist roadTrip = library.Playlists[2];
            Assert.False(roadTrip.Master);
            Assert.Equal("0B1C2D3E4F506172", roadTrip.Playlistpersistentid);
            Assert.Equal(new[] { 102, 101 }, roadTrip.Items);
        }

        [Fact]
        public void TrackOf2GiBOrMoreIsRead()
        {
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict><key>Tracks</key><dict>\n"
                + TrackXml(101, "Film", "MPEG-4 video file", 7200000, Path.Combine(_dir, "Film.m4v"), "").Replace("<integer>4000000</integer>", "<integer>3000000000</integer>")
                + "</dict>\n<key>Playlists</key><array>\n" + PlaylistXml("Library", 200, "<key>Master</key><true/>", 101) + "</array></dict></plist>";
            File.WriteAllText(Path.Combine(_dir, "iTunes Library.xml"), xml, Encoding.UTF8);

            ParseLibrary parser = new ParseLibrary();
            Library library = parser.parse(new FileInfo(Path.Combine(_dir, "iTunes Library.itl")));

            Assert.False(parser.IsItlDamage);
            Assert.Equal("Film", library.Tracks.Single().Name);
        }

        [Fact]
        public void BrokenExportMarksLibraryDamaged()
        {
            File.WriteAllText(Path.Combine(_dir, "iTunes Library.xml"), "<?xml version=\"1.0\"?><plist version=\"1.0\"><dict><key>Tracks</key><dict>");

            ParseLibrary parser = new ParseLibrary();
            Library library = parser.parse(new FileInfo(Path.Combine(_dir, "iTunes Library.itl")));

            Assert.Null(library);
            Assert.True(parser.IsItlDamage);
        }
    }
}
