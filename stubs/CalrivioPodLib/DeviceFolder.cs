// Stand-in for the maker's device library and the device: a device is a folder.
//
// Folder layout (every part of this stand-in keeps to it):
//   $DEVICE_STANDIN_ROOT/            one subfolder per connected device (no devices when the variable is unset)
//     <device>/                      the device's file system root (IPhone paths and device paths are relative to it;
//                                    FileSystem.DriveLetter is "/" on an iOS device, this folder on a disk-mode one)
//       device.xml                   <device><name/><serial/><model/><version/><capacity/><free/>…</device> (DeviceDescription)
//       CrashReporter/               crash logs of the device
//       Records/<kind>.xml           the device's records of one kind, a List<T> written by XmlSerializer
//                                    (kinds: DeviceFolder.Kind* constants: tracks, playlists, photos, albums, contacts, …)
//       iTunes_Control/Music/        media files added to the device; iTunes_Control/Ringtones/ ringtones,
//                                    iTunes_Control/Artwork/ artwork pictures
//       DCIM/                        camera roll files
//       Books/                       book files
//       Recordings/                  voice memo files
//       Applications/<app id>/       app documents
//       <anything else>              plain device files, seen through DeviceFileSystem / IPhone
// Files added to the device are copied into the folder and recorded in Records/<kind>.xml with a path
// relative to the device root; deleting removes both.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CalrivioPodLib
{
    /// <summary>
    /// Helpers over the device folders named by DEVICE_STANDIN_ROOT.
    /// </summary>
    internal static class DeviceFolder
    {
        public const string RootVariable = "DEVICE_STANDIN_ROOT";
        public const string DescriptionFile = "device.xml";
        public const string RecordsFolder = "Records";

        public const string KindTracks = "tracks";
        public const string KindPlaylists = "playlists";
        public const string KindPhotos = "photos";
        public const string KindAlbums = "albums";
        public const string KindContacts = "contacts";
        public const string KindNotes = "notes";
        public const string KindBookmarks = "bookmarks";
        public const string KindVoicemails = "voicemails";
        public const string KindApps = "apps";
        public const string KindBooks = "books";
        public const string KindRecordings = "recordings";

        private static readonly object SyncRoot = new object();

        /// <summary>The folder that holds one subfolder per device, or null when unset.</summary>
        public static string RootPath
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(RootVariable);
                return string.IsNullOrEmpty(root) ? null : root;
            }
        }

        /// <summary>The device folders present now (subfolders holding a device.xml).</summary>
        public static List<string> GetDeviceFolders()
        {
            List<string> folders = new List<string>();
            string root = RootPath;
            if (root == null || !Directory.Exists(root))
                return folders;
            foreach (string dir in Directory.GetDirectories(root))
            {
                if (File.Exists(Path.Combine(dir, DescriptionFile)))
                    folders.Add(Path.GetFullPath(dir));
            }
            folders.Sort(StringComparer.Ordinal);
            return folders;
        }

        public static DeviceDescription ReadDescription(string deviceRoot)
        {
            string file = Path.Combine(deviceRoot, DescriptionFile);
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceDescription));
            using (FileStream stream = File.OpenRead(file))
            {
                DeviceDescription description = (DeviceDescription)serializer.Deserialize(stream);
                if (string.IsNullOrEmpty(description.Serial))
                    description.Serial = Path.GetFileName(deviceRoot.TrimEnd(Path.DirectorySeparatorChar));
                return description;
            }
        }

        public static void WriteDescription(string deviceRoot, DeviceDescription description)
        {
            lock (SyncRoot)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceDescription));
                using (FileStream stream = File.Create(Path.Combine(deviceRoot, DescriptionFile)))
                    serializer.Serialize(stream, description);
            }
        }

        public static string RecordFile(string deviceRoot, string kind)
        {
            return Path.Combine(deviceRoot, RecordsFolder, kind + ".xml");
        }

        /// <summary>Loads the records of one kind; an empty list when the device has none.</summary>
        public static List<T> LoadRecords<T>(string deviceRoot, string kind)
        {
            string file = RecordFile(deviceRoot, kind);
            lock (SyncRoot)
            {
                if (!File.Exists(file))
                    return new List<T>();
                XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
                using (FileStream stream = File.OpenRead(file))
                    return (List<T>)serializer.Deserialize(stream) ?? new List<T>();
            }
        }

        /// <summary>Writes the records of one kind back to the device folder.</summary>
        public static void SaveRecords<T>(string deviceRoot, string kind, List<T> records)
        {
            string file = RecordFile(deviceRoot, kind);
            lock (SyncRoot)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
                string temp = file + ".tmp";
                using (FileStream stream = File.Create(temp))
                    serializer.Serialize(stream, records);
                if (File.Exists(file))
                    File.Delete(file);
                File.Move(temp, file);
            }
        }

        /// <summary>Full path of a path relative to the device root (either separator).</summary>
        public static string FullPath(string deviceRoot, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                return deviceRoot;
            string rel = relativePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)
                .Replace(':', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(relativePath) && relativePath.StartsWith(deviceRoot, StringComparison.OrdinalIgnoreCase))
                return relativePath;
            return Path.Combine(deviceRoot, rel);
        }

        /// <summary>Path relative to the device root, with '/' separators.</summary>
        public static string RelativePath(string deviceRoot, string fullPath)
        {
            string root = deviceRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string rel = fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? fullPath.Substring(root.Length) : fullPath;
            return rel.Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// Copies a file into a folder of the device under a name not yet used there and
        /// returns its path relative to the device root.
        /// </summary>
        public static string CopyIn(string deviceRoot, string folder, string sourceFile)
        {
            string targetDir = FullPath(deviceRoot, folder);
            Directory.CreateDirectory(targetDir);
            string name = Path.GetFileNameWithoutExtension(sourceFile);
            string ext = Path.GetExtension(sourceFile);
            string target = Path.Combine(targetDir, name + ext);
            for (int i = 1; File.Exists(target); i++)
                target = Path.Combine(targetDir, name + " (" + i + ")" + ext);
            File.Copy(sourceFile, target);
            return RelativePath(deviceRoot, target);
        }

        /// <summary>Deletes a file of the device given by its relative path, if it is there.</summary>
        public static void DeleteFile(string deviceRoot, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                return;
            string full = FullPath(deviceRoot, relativePath);
            if (File.Exists(full))
                File.Delete(full);
        }

        /// <summary>A file time as the device gives it: nanoseconds since 1970 (UTC).</summary>
        public static long DeviceTicks(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds * 1000000000L;
        }

        /// <summary>A file time as the device gives it, as text.</summary>
        public static string DeviceTime(DateTime utc)
        {
            return DeviceTicks(utc).ToString();
        }

        /// <summary>A size as text: bytes, KB, MB or GB with two decimals.</summary>
        public static string SizeText(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? bytes + " B" : size.ToString("F2") + " " + units[unit];
        }

        /// <summary>Bytes taken by the files under a folder.</summary>
        public static long FolderSize(string folder)
        {
            if (!Directory.Exists(folder))
                return 0;
            long size = 0;
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                size += new FileInfo(file).Length;
            return size;
        }
    }

    /// <summary>
    /// device.xml: what the device tells of itself.
    /// </summary>
    [XmlRoot("device")]
    public class DeviceDescription
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("serial")]
        public string Serial { get; set; }

        /// <summary>Model family: iPhone, iPad, iPod_touch, iPod_classic, iPod_nano, iPod_shuffle.</summary>
        [XmlElement("model")]
        public string Model { get; set; }

        /// <summary>OS version, e.g. 9.3.2.</summary>
        [XmlElement("version")]
        public string Version { get; set; }

        /// <summary>Capacity in bytes.</summary>
        [XmlElement("capacity")]
        public long Capacity { get; set; }

        /// <summary>Free space in bytes.</summary>
        [XmlElement("free")]
        public long Free { get; set; }

        /// <summary>Optional device kind (DeviceTypeEnum name); taken from the model when missing.</summary>
        [XmlElement("type")]
        public string Type { get; set; }

        /// <summary>Optional identifier used to name the device's backups; the serial when missing.</summary>
        [XmlElement("udid")]
        public string Udid { get; set; }

        [XmlElement("systemCapacity")]
        public long SystemCapacity { get; set; }

        [XmlElement("systemFree")]
        public long SystemFree { get; set; }

        [XmlElement("battery")]
        public int Battery { get; set; }

        [XmlElement("charging")]
        public bool Charging { get; set; }

        [XmlElement("color")]
        public string Color { get; set; }

        [XmlElement("phone")]
        public string PhoneNumber { get; set; }

        [XmlElement("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }

        [XmlElement("jailbroken")]
        public bool Jailbroken { get; set; }

        /// <summary>Wi-Fi sync: -1 not supported, 0 off, 1 on.</summary>
        [XmlElement("wifiSync")]
        public int WifiSync { get; set; }

        /// <summary>The content menus the device offers; when empty, those of its kind (IPod.SupportMenus).</summary>
        [XmlArray("menus")]
        [XmlArrayItem("menu")]
        public List<string> Menus { get; set; }

        [XmlElement("findMyDevice")]
        public bool FindMyDevice { get; set; }

        [XmlElement("encryptedBackup")]
        public bool EncryptedBackup { get; set; }
    }
}
