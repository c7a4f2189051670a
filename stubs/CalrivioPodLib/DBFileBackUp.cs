// Stand-in for the maker's device library and the device: keeps copies of a device's media records
// (Records/<kind>.xml of tracks, playlists, books, photos, albums, recordings) in
// %LOCALAPPDATA%/CalrivioPodLib/DBBackup/<serial>/<yyyyMMddHHmmss>/ and puts them back on request.
using System;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Entity;

namespace CalrivioPodLib
{
    public class DBFileBackUp
    {
        private static readonly DBFileBackUp Instance = new DBFileBackUp();

        private static readonly string[] MediaKinds =
        {
            DeviceFolder.KindTracks, DeviceFolder.KindPlaylists, DeviceFolder.KindBooks,
            DeviceFolder.KindPhotos, DeviceFolder.KindAlbums, DeviceFolder.KindRecordings
        };

        public enum BackUpFileEnum
        {
            ITunesDB,
            iTunesSD,
            CDB,
            SqliteLibrary,
            SqliteLibraryiOS5,
            ArtworkDBFile,
            Photo,
            Ringtone,
            iBooks
        }

        private DBFileBackUp()
        {
        }

        public static DBFileBackUp getInstence()
        {
            return Instance;
        }

        private static string BackupRoot(IPod ipod)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "CalrivioPodLib", "DBBackup", ipod.DeviceInfo.SerialNumber);
        }

        /// <summary>Copies the device's media record files into a new dated backup folder.</summary>
        public void BackupDBFile(IPod ipod)
        {
            string target = Path.Combine(BackupRoot(ipod), DateTime.Now.ToString("yyyyMMddHHmmss"));
            foreach (string kind in MediaKinds)
            {
                string file = DeviceFolder.RecordFile(ipod.DeviceRoot, kind);
                if (!File.Exists(file))
                    continue;
                Directory.CreateDirectory(target);
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
        }

        /// <summary>The backups kept for the device, one entry a backup folder.</summary>
        public List<FileInfoEntity> GetAllBackupFolderName(IPod ipod)
        {
            List<FileInfoEntity> folders = new List<FileInfoEntity>();
            string root = BackupRoot(ipod);
            if (!Directory.Exists(root))
                return folders;
            foreach (string dir in Directory.GetDirectories(root))
            {
                DirectoryInfo info = new DirectoryInfo(dir);
                folders.Add(new FileInfoEntity
                {
                    FileName = info.Name,
                    FilePath = info.FullName,
                    FileSize = DeviceFolder.SizeText(DeviceFolder.FolderSize(info.FullName)),
                    LastEditedTime = DeviceFolder.DeviceTime(info.LastWriteTimeUtc)
                });
            }
            return folders;
        }

        /// <summary>Puts a backup's record files back on the device and reloads its media.</summary>
        public bool RestoreBackupFile(IPod ipod, FileInfoEntity backup)
        {
            if (backup == null || !Directory.Exists(backup.FilePath))
                return false;
            string[] files = Directory.GetFiles(backup.FilePath, "*.xml");
            if (files.Length == 0)
                return false;
            string records = Path.Combine(ipod.DeviceRoot, DeviceFolder.RecordsFolder);
            Directory.CreateDirectory(records);
            foreach (string file in files)
                File.Copy(file, Path.Combine(records, Path.GetFileName(file)), true);
            ipod.RefreshMusic();
            return true;
        }

        /// <summary>The record file names that make up each of the device's databases.</summary>
        public Dictionary<string, List<string>> CreateFileNameDirectory()
        {
            Dictionary<string, List<string>> names = new Dictionary<string, List<string>>();
            foreach (BackUpFileEnum kind in Enum.GetValues(typeof(BackUpFileEnum)))
                names[kind.ToString()] = new List<string>();
            names[BackUpFileEnum.ITunesDB.ToString()].AddRange(new[] { DeviceFolder.KindTracks + ".xml", DeviceFolder.KindPlaylists + ".xml" });
            names[BackUpFileEnum.Photo.ToString()].AddRange(new[] { DeviceFolder.KindPhotos + ".xml", DeviceFolder.KindAlbums + ".xml" });
            names[BackUpFileEnum.iBooks.ToString()].Add(DeviceFolder.KindBooks + ".xml");
            return names;
        }
    }
}
