using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using iTunesAnalyze.Entity;
using iTunesAnalyze.XmlAnalyze;
using ToolsHelper.SysLog;

namespace iTunesAnalyze.LibraryAnalyze
{
    /// <summary>
    /// Reads the library that belongs to a library file (iTunes Library.itl) from the XML export the media app
    /// keeps beside it.
    /// </summary>
    public class ParseLibrary
    {
        /// <summary>
        /// names the media app gives its XML export, newest first
        /// </summary>
        private static readonly string[] XmlExportNames = { "iTunes Library.xml", "iTunes Music Library.xml" };

        private const string UrlPrefix = "file://localhost";

        private bool _isItlDamage;

        /// <summary>
        /// true when the library could not be read because its export is broken
        /// </summary>
        public bool IsItlDamage
        {
            get { return _isItlDamage; }
        }

        /// <summary>
        /// parse the library of the given library file
        /// </summary>
        /// <param name="itlFile">the library file</param>
        /// <returns>the library; null when it cannot be read</returns>
        public Library parse(FileInfo itlFile)
        {
            _isItlDamage = false;
            string xmlPath = XmlExportNames.Select(n => Path.Combine(itlFile.DirectoryName, n)).FirstOrDefault(File.Exists);
            if (xmlPath == null)
            {
                LogMessager.WriteInfo("iTunes library xml not exist beside " + itlFile.FullName);
                return null;
            }

            List<Track> tracks = null;
            XDocument xdoc = null;
            try
            {
                tracks = new iTunesMusicXmlRead(xmlPath).AnalyzeData();
                xdoc = XDocument.Load(xmlPath);
            }
            catch (Exception ex)
            {
                _isItlDamage = true;
                LogMessager.WriteInfo("Read iTunes library xml failed:" + ex.Message);
                return null;
            }

            //每首歌曲的媒体类型、视频标记及本地路径
            Dictionary<int, XElement> trackDicts = new Dictionary<int, XElement>();
            foreach (XElement trackDict in xdoc.Root.Elements("dict").Elements("dict").Elements("dict"))
            {
                XElement trackId = Value(trackDict, "Track ID");
                int id;
                if (trackId != null && int.TryParse(trackId.Value, out id))
                {
                    trackDicts[id] = trackDict;
                }
            }
            foreach (Track track in tracks)
            {
                string localPath = ToLocalPath(track.Location);
                if (localPath != track.Location)
                {
                    track.Location = localPath;
                }
                XElement trackDict;
                if (trackDicts.TryGetValue(track.Trackid, out trackDict))
                {
                    track.IsVideo = Flag(trackDict, "Has Video");
                    track.MediaType = MediaTypeOf(trackDict, track.Location, track.IsVideo);
                }
            }

            //播放列表随每首歌曲读出, 各首相同
            List<Playlist> playlists = tracks.Count > 0 ? tracks[0].Playlistlist : new List<Playlist>();
            return new Library(tracks, playlists);
        }

        /// <summary>
        /// media type from the track's flags in the export, else from its file type
        /// </summary>
        private static ItlMediaType MediaTypeOf(XElement trackDict, string location, bool hasVideo)
        {
            if (Flag(trackDict, "iTunesU"))
            {
                return hasVideo ? ItlMediaType.iTunesUVideo : ItlMediaType.iTunesU;
            }
            if (Flag(trackDict, "Podcast"))
            {
                return hasVideo ? ItlMediaType.VideoPodcast : ItlMediaType.Podcast;
            }
            if (Flag(trackDict, "Music Video"))
            {
                return ItlMediaType.MusicVideo;
            }
            if (Flag(trackDict, "TV Show"))
            {
                return ItlMediaType.TVShow;
            }
            if (Flag(trackDict, "Movie"))
            {
                return ItlMediaType.Movie;
            }
            int dot = location.LastIndexOf('.');
            switch (dot >= 0 ? location.Substring(dot).ToLowerInvariant() : "")
            {
                case ".epub": return ItlMediaType.Books;
                case ".pdf": return ItlMediaType.PDFBooks;
                case ".m4r": return ItlMediaType.Ringtone;
                case ".m4b": return ItlMediaType.Audiobook;
            }
            return hasVideo ? ItlMediaType.Movie : ItlMediaType.Audio;
        }

        private static XElement Value(XElement dict, string key)
        {
            XElement keyElement = dict.Elements("key").FirstOrDefault(k => k.Value == key);
            return keyElement == null ? null : keyElement.ElementsAfterSelf().FirstOrDefault();
        }

        private static bool Flag(XElement dict, string key)
        {
            XElement value = Value(dict, key);
            return value != null && value.Name.LocalName == "true";
        }

        /// <summary>
        /// the export writes locations as file URLs on localhost: turn one into a local path
        /// </summary>
        private static string ToLocalPath(string location)
        {
            if (string.IsNullOrEmpty(location) || !location.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return location;
            }
            string path = Uri.UnescapeDataString(location.Substring(UrlPrefix.Length));
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
            {
                path = path.Substring(1);
            }
            return path.Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
