// Stand-in for the maker's device library and the device: moves app documents between device backups
// (layout in Parsers/Backup/BackupLayout.cs) so that a restore puts them, and the apps' records, on a target device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackupLibrary;
using CalrivioPodLib.Applications;
using CalrivioPodLib.Parsers.Backup;

namespace CalrivioPodLib
{
    public class ApplicationManager
    {
        /// <summary>Source device.</summary>
        public IPod _ipod;

        /// <summary>Target device (clone and merge).</summary>
        public IPod _targetipod;

        /// <summary>Folder of the source device's backup.</summary>
        public string backupDevicePath;

        /// <summary>Folder of the target device's backup.</summary>
        public string targetBackupPath;

        /// <summary>Backup id of the target device.</summary>
        public string targetSeriaHash;

        /// <summary>Where CopyBackupAppDocument puts the files of the app in hand (under appTempPath).</summary>
        public string appDirectoryPath;

        private List<MBFileRecord> _sourceRecords;
        private List<MBFileRecord> _targetRecords;
        private readonly List<MBFileRecord> _copiedRecords = new List<MBFileRecord>();
        private readonly List<string> _copiedDomains = new List<string>();
        private List<ApplicationEntry> _sourceApps = new List<ApplicationEntry>();

        /// <summary>Work folder of the app copies.</summary>
        public string appTempPath
        {
            get
            {
                string path = Path.Combine(Path.GetTempPath(), "CalrivioPodLib", "AppTemp");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Reads the manifests of the source and target backups.</summary>
        public void InitMbdbFileData()
        {
            _sourceRecords = mbdb.ReadMBDB(backupDevicePath);
            _targetRecords = mbdb.ReadMBDB(targetBackupPath);
        }

        /// <summary>Reads the records of the device's apps, so the copied apps' records go with their documents.</summary>
        public void GetApplicationData(IPod ipod, IEnumerable selectedApps)
        {
            _sourceApps = DeviceFolder.LoadRecords<ApplicationEntry>(ipod.DeviceRoot, DeviceFolder.KindApps);
        }

        /// <summary>Copies the source backup's manifest files into appTempPath.</summary>
        public void CopyManifestFileToDestPath()
        {
            CopyManifestFiles(backupDevicePath);
        }

        /// <summary>Copies the manifest files of the backup holding manifestPath into appTempPath; false when it has no Manifest.mbdb.</summary>
        public bool CopyMBDBPlistFileToTemp(string manifestPath)
        {
            string folder = Path.GetDirectoryName(manifestPath);
            if (!File.Exists(Path.Combine(folder, "Manifest.mbdb")))
                return false;
            CopyManifestFiles(folder);
            return true;
        }

        /// <summary>Copies the files of one domain (AppDomain-&lt;id&gt;, AppDomainGroup-&lt;id&gt;) of the source backup into appDirectoryPath.</summary>
        public void CopyBackupAppDocument(string domain)
        {
            if (_sourceRecords == null)
                _sourceRecords = mbdb.ReadMBDB(backupDevicePath);
            Directory.CreateDirectory(appDirectoryPath);
            foreach (MBFileRecord record in _sourceRecords.Where(r => r.Domain == domain))
            {
                string source = Path.Combine(backupDevicePath, record.key);
                if (!File.Exists(source))
                    continue;
                File.Copy(source, Path.Combine(appDirectoryPath, record.key), true);
                _copiedRecords.Add(record);
            }
            _copiedDomains.Add(domain);
        }

        /// <summary>Copies the files of one domain of the source backup straight into the target backup.</summary>
        public void CopyCloneBackupAppDocument(string domain)
        {
            if (_sourceRecords == null)
                InitMbdbFileData();
            foreach (MBFileRecord record in _sourceRecords.Where(r => r.Domain == domain))
            {
                string source = Path.Combine(backupDevicePath, record.key);
                if (!File.Exists(source))
                    continue;
                File.Copy(source, Path.Combine(targetBackupPath, record.key), true);
                _copiedRecords.Add(record);
            }
            _copiedDomains.Add(domain);
        }

        /// <summary>Adds the copied files, and the copied apps' records, to the target backup's manifest.</summary>
        public void UpdateTargetBackupItemMBDBFile()
        {
            if (_targetRecords == null)
                _targetRecords = mbdb.ReadMBDB(targetBackupPath);
            List<MBFileRecord> records = Merge(_targetRecords, _copiedRecords);
            AddAppRecords(targetBackupPath, records);
            mbdb.WriteMBDB(records, Path.Combine(targetBackupPath, "Manifest.mbdb"), Path.Combine(targetBackupPath, "Manifest.mbdb"));
            _targetRecords = records;
        }

        /// <summary>
        /// Makes the target device's backup from the files gathered under tempPath: the manifest copied there
        /// (the target's own, else the source's) with the copied app files and the apps' records added.
        /// </summary>
        public void UpdateTargetBackupItemMBDBFile(string tempPath)
        {
            string target = string.IsNullOrEmpty(targetBackupPath) ? BackupLayout.BackupFolder(targetSeriaHash) : targetBackupPath;
            Directory.CreateDirectory(target);
            List<MBFileRecord> records = mbdb.ReadMBDB(Path.Combine(tempPath, "Manifest.mbdb"));
            foreach (MBFileRecord record in records)
            {
                string source = ExistingFile(record.key, tempPath);
                if (source != null)
                    File.Copy(source, Path.Combine(target, record.key), true);
            }
            foreach (MBFileRecord record in _copiedRecords)
            {
                string source = ExistingFile(record.key, tempPath);
                if (source != null)
                    File.Copy(source, Path.Combine(target, record.key), true);
            }
            records = Merge(records, _copiedRecords);
            AddAppRecords(target, records);
            foreach (string name in new[] { "Manifest.plist", "Info.plist" })
            {
                string file = Path.Combine(tempPath, name);
                if (File.Exists(file))
                    File.Copy(file, Path.Combine(target, name), true);
            }
            mbdb.WriteMBDB(records, Path.Combine(tempPath, "Manifest.mbdb"), Path.Combine(target, "Manifest.mbdb"));
        }

        public void CopyFileFromDevice(string sourceFile, string destFile)
        {
            File.Copy(sourceFile, destFile, true);
        }

        private void CopyManifestFiles(string folder)
        {
            foreach (string name in new[] { "Manifest.mbdb", "Manifest.plist", "Info.plist" })
            {
                string file = Path.Combine(folder, name);
                if (File.Exists(file))
                    File.Copy(file, Path.Combine(appTempPath, name), true);
            }
        }

        /// <summary>The file of a record in the temp folder: in an app's subfolder or the folder itself.</summary>
        private static string ExistingFile(string key, string tempPath)
        {
            string direct = Path.Combine(tempPath, key);
            if (File.Exists(direct))
                return direct;
            foreach (string dir in Directory.GetDirectories(tempPath))
            {
                string file = Path.Combine(dir, key);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }

        private static List<MBFileRecord> Merge(List<MBFileRecord> records, List<MBFileRecord> added)
        {
            List<MBFileRecord> merged = records.Where(r => !added.Exists(a => a.key == r.key)).ToList();
            merged.AddRange(added);
            return merged;
        }

        /// <summary>Puts the records of the copied apps into the backup's Records/apps.xml, which a restore takes onto the device.</summary>
        private void AddAppRecords(string backupFolder, List<MBFileRecord> records)
        {
            List<ApplicationEntry> copied = _sourceApps.FindAll(a => _copiedDomains.Contains("AppDomain-" + a.AppKey));
            if (copied.Count == 0)
                return;
            string appsPath = DeviceFolder.RecordsFolder + "/" + DeviceFolder.KindApps + ".xml";
            string key = BackupLayout.FileKey("HomeDomain", appsPath);
            List<ApplicationEntry> apps = File.Exists(Path.Combine(backupFolder, key)) ? ApplicationEntry.ReadList(Path.Combine(backupFolder, key)) : new List<ApplicationEntry>();
            apps.RemoveAll(a => copied.Exists(c => c.AppKey == a.AppKey));
            apps.AddRange(copied);
            string temp = Path.Combine(appTempPath, DeviceFolder.KindApps + ".xml");
            using (FileStream stream = File.Create(temp))
                new System.Xml.Serialization.XmlSerializer(typeof(List<ApplicationEntry>)).Serialize(stream, apps);
            MBFileRecord record = BackupLayout.AddFile(backupFolder, "HomeDomain", appsPath, temp);
            records.RemoveAll(r => r.key == record.key);
            records.Add(record);
            File.Delete(temp);
        }
    }
}
