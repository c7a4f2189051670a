// Stand-in for the media app's COM automation (iTunesLib): the library the app keeps in the folder that
// MEDIA_APP_STANDIN_ROOT names. The folder holds the library's XML export ("iTunes Library.xml", a property
// list of tracks and playlists), the media files under "iTunes Media", and an empty "iTunes Library.itl"
// where the real app keeps its own database, which is not rebuilt. Every change is written to the XML at once.
// As the one running app, a folder's library is loaded once and shared by every app object until it quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace iTunesLib
{
    internal class LibraryFolder
    {
        public const string XmlFileName = "iTunes Library.xml";
        public const string ItlFileName = "iTunes Library.itl";
        private const string UrlPrefix = "file://localhost";

        private static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".m4p", ".aac", ".wav", ".aif", ".aiff" };

        /// <summary>Distinguished kind of the apps playlist: the one the program looks apps up by (ServerDataClasses.dataclass.MobileApplication).</summary>
        private const int AppsKind = 1;

        private static readonly Dictionary<string, LibraryFolder> Running = new Dictionary<string, LibraryFolder>(StringComparer.OrdinalIgnoreCase);

        private readonly string _root;
        private XDocument _doc;
        private bool _closed;

        /// <summary>Tracks by the file they were copied in from, so a file added again is not copied again.</summary>
        private readonly Dictionary<string, XElement> _copiedFrom = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The library of a folder, loaded when no app object has it open.</summary>
        public static LibraryFolder Open(string root)
        {
            string fullRoot = Path.GetFullPath(root);
            lock (Running)
            {
                LibraryFolder library;
                if (!Running.TryGetValue(fullRoot, out library))
                {
                    library = new LibraryFolder(fullRoot);
                    Running[fullRoot] = library;
                }
                return library;
            }
        }

        private LibraryFolder(string root)
        {
            _root = Path.GetFullPath(root);
            Directory.CreateDirectory(_root);
            if (File.Exists(XmlPath))
            {
                _doc = XDocument.Load(XmlPath);
            }
            else
            {
                _doc = NewLibrary();
                Save();
            }
            if (!File.Exists(Path.Combine(_root, ItlFileName)))
            {
                File.WriteAllBytes(Path.Combine(_root, ItlFileName), new byte[0]);
            }
        }

        public string XmlPath
        {
            get { return Path.Combine(_root, XmlFileName); }
        }

        private string MediaFolder
        {
            get { return Path.Combine(_root, "iTunes Media"); }
        }

        private XElement RootDict
        {
            get
            {
                if (_closed)
                {
                    throw new COMException("The media app has quit.");
                }
                return _doc.Root.Element("dict");
            }
        }

        private XElement TracksDict
        {
            get { return Value(RootDict, "Tracks"); }
        }

        public List<XElement> Playlists
        {
            get { return Value(RootDict, "Playlists").Elements("dict").ToList(); }
        }

        public XElement Master
        {
            get { return Playlists.First(p => GetBool(p, "Master")); }
        }

        public void Close()
        {
            _closed = true;
            lock (Running)
            {
                Running.Remove(_root);
            }
        }

        public void Save()
        {
            if (_closed)
            {
                throw new COMException("The media app has quit.");
            }
            if (_doc.DocumentType != null)
            {
                _doc.DocumentType.InternalSubset = null;
            }
            _doc.Save(XmlPath);
        }

        /// <summary>
        /// Tracks of a playlist in the order of its items.
        /// </summary>
        public List<XElement> TracksOf(XElement playlist)
        {
            Dictionary<int, XElement> byId = new Dictionary<int, XElement>();
            foreach (XElement track in TracksDict.Elements("dict"))
            {
                byId[GetInt(track, "Track ID")] = track;
            }
            List<XElement> result = new List<XElement>();
            XElement items = Value(playlist, "Playlist Items");
            if (items != null)
            {
                foreach (XElement item in items.Elements("dict"))
                {
                    XElement track;
                    if (byId.TryGetValue(GetInt(item, "Track ID"), out track))
                    {
                        result.Add(track);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a file: copies it into the media folder (unless it is there or was copied in already), records it as a track,
        /// puts it in the master playlist (and Music for audio, Applications for an app) and in the given playlist.
        /// </summary>
        public XElement AddFile(string filePath, XElement playlist)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                throw new COMException("File not found: " + filePath);
            }
            string fullPath = Path.GetFullPath(filePath);
            XElement track = TracksDict.Elements("dict").FirstOrDefault(t => string.Equals(ToLocalPath(GetString(t, "Location")), fullPath, StringComparison.OrdinalIgnoreCase));
            if (track == null)
            {
                _copiedFrom.TryGetValue(fullPath, out track);
            }
            if (track == null)
            {
                string destPath = fullPath;
                if (!fullPath.StartsWith(MediaFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    string musicFolder = Path.Combine(MediaFolder, "Music");
                    Directory.CreateDirectory(musicFolder);
                    destPath = Path.Combine(musicFolder, Path.GetFileName(fullPath));
                    for (int n = 1; File.Exists(destPath); n++)
                    {
                        destPath = Path.Combine(musicFolder, Path.GetFileNameWithoutExtension(fullPath) + " " + n + Path.GetExtension(fullPath));
                    }
                    File.Copy(fullPath, destPath);
                }
                track = new XElement("dict");
                _copiedFrom[fullPath] = track;
                int id = NextId();
                string extension = Path.GetExtension(destPath).ToLowerInvariant();
                SetValue(track, "Track ID", "integer", id.ToString(CultureInfo.InvariantCulture));
                SetValue(track, "Name", "string", Path.GetFileNameWithoutExtension(destPath));
                SetValue(track, "Kind", "string", KindOf(extension));
                SetValue(track, "Size", "integer", new FileInfo(destPath).Length.ToString(CultureInfo.InvariantCulture));
                SetValue(track, "Date Added", "date", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
                SetValue(track, "Persistent ID", "string", NewPersistentId());
                SetValue(track, "Track Type", "string", "File");
                SetValue(track, "Location", "string", ToUrl(destPath));
                TracksDict.Add(new XElement("key", id), track);
                AddItem(Master, id);
                XElement music = Playlists.FirstOrDefault(p => GetInt(p, "Distinguished Kind") == 4);
                if (music != null && AudioExtensions.Contains(extension))
                {
                    AddItem(music, id);
                }
                if (extension == ".ipa")
                {
                    AddItem(Playlists.FirstOrDefault(p => GetInt(p, "Distinguished Kind") == AppsKind) ?? AppsPlaylist(), id);
                }
            }
            AddItem(playlist, GetInt(track, "Track ID"));
            Save();
            return track;
        }

        public XElement CreatePlaylist(string name)
        {
            XElement playlist = new XElement("dict");
            SetValue(playlist, "Name", "string", name);
            SetValue(playlist, "Playlist ID", "integer", NextId().ToString(CultureInfo.InvariantCulture));
            SetValue(playlist, "Playlist Persistent ID", "string", NewPersistentId());
            SetValue(playlist, "All Items", "true", null);
            SetValue(playlist, "Playlist Items", "array", null);
            Value(RootDict, "Playlists").Add(playlist);
            Save();
            return playlist;
        }

        private XElement AppsPlaylist()
        {
            XElement apps = CreatePlaylist("Applications");
            SetValue(apps, "Distinguished Kind", "integer", AppsKind.ToString(CultureInfo.InvariantCulture));
            return apps;
        }

        private void AddItem(XElement playlist, int trackId)
        {
            XElement items = Value(playlist, "Playlist Items");
            if (items == null)
            {
                SetValue(playlist, "Playlist Items", "array", null);
                items = Value(playlist, "Playlist Items");
            }
            if (!items.Elements("dict").Any(i => GetInt(i, "Track ID") == trackId))
            {
                items.Add(new XElement("dict", new XElement("key", "Track ID"), new XElement("integer", trackId)));
            }
        }

        private int NextId()
        {
            int max = 0;
            foreach (XElement key in _doc.Descendants("key").Where(k => k.Value == "Track ID" || k.Value == "Playlist ID"))
            {
                int id;
                XElement value = key.ElementsAfterSelf().FirstOrDefault();
                if (value != null && int.TryParse(value.Value, out id) && id > max)
                {
                    max = id;
                }
            }
            return max + 1;
        }

        private XDocument NewLibrary()
        {
            XElement master = new XElement("dict");
            SetValue(master, "Name", "string", "Library");
            SetValue(master, "Master", "true", null);
            SetValue(master, "Playlist ID", "integer", "1");
            SetValue(master, "Playlist Persistent ID", "string", NewPersistentId());
            SetValue(master, "Visible", "false", null);
            SetValue(master, "All Items", "true", null);
            SetValue(master, "Playlist Items", "array", null);
            XElement music = new XElement("dict");
            SetValue(music, "Name", "string", "Music");
            SetValue(music, "Playlist ID", "integer", "2");
            SetValue(music, "Playlist Persistent ID", "string", NewPersistentId());
            SetValue(music, "Distinguished Kind", "integer", "4");
            SetValue(music, "Music", "true", null);
            SetValue(music, "All Items", "true", null);
            SetValue(music, "Playlist Items", "array", null);
            XElement dict = new XElement("dict");
            SetValue(dict, "Major Version", "integer", "1");
            SetValue(dict, "Minor Version", "integer", "1");
            SetValue(dict, "Application Version", "string", "stand-in");
            SetValue(dict, "Music Folder", "string", ToUrl(MediaFolder) + "/");
            SetValue(dict, "Library Persistent ID", "string", NewPersistentId());
            SetValue(dict, "Tracks", "dict", null);
            SetValue(dict, "Playlists", "array", null);
            Value(dict, "Playlists").Add(master, music);
            return new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XDocumentType("plist", "-//Apple Computer//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
                new XElement("plist", new XAttribute("version", "1.0"), dict));
        }

        private static string KindOf(string extension)
        {
            switch (extension)
            {
                case ".mp3": return "MPEG audio file";
                case ".m4a": return "AAC audio file";
                case ".wav": return "WAV audio file";
                case ".aif":
                case ".aiff": return "AIFF audio file";
                case ".mp4":
                case ".m4v": return "MPEG-4 video file";
                case ".mov": return "QuickTime movie file";
                case ".m4r": return "Ringtone";
                case ".m4b": return "Audiobook";
                case ".epub": return "Book";
                case ".pdf": return "PDF document";
                case ".ipa": return "iOS app";
                default: return extension.TrimStart('.').ToUpperInvariant() + " file";
            }
        }

        private static string NewPersistentId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
        }

        /// <summary>
        /// The value element that follows a key of a dict.
        /// </summary>
        public static XElement Value(XElement dict, string key)
        {
            XElement keyElement = dict.Elements("key").FirstOrDefault(k => k.Value == key);
            return keyElement == null ? null : keyElement.ElementsAfterSelf().FirstOrDefault();
        }

        public static string GetString(XElement dict, string key)
        {
            XElement value = Value(dict, key);
            return value == null ? "" : value.Value;
        }

        public static int GetInt(XElement dict, string key)
        {
            int result;
            return int.TryParse(GetString(dict, key), out result) ? result : 0;
        }

        public static bool GetBool(XElement dict, string key)
        {
            XElement value = Value(dict, key);
            return value != null && value.Name.LocalName == "true";
        }

        public static void SetValue(XElement dict, string key, string type, string text)
        {
            XElement newValue = text == null ? new XElement(type) : new XElement(type, text);
            XElement value = Value(dict, key);
            if (value != null)
            {
                value.ReplaceWith(newValue);
            }
            else
            {
                dict.Add(new XElement("key", key), newValue);
            }
        }

        /// <summary>
        /// A path as the export writes it: a file URL on localhost.
        /// </summary>
        public static string ToUrl(string path)
        {
            return UrlPrefix + new Uri(path).AbsoluteUri.Substring("file://".Length);
        }

        public static string ToLocalPath(string location)
        {
            if (!location.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase))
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
