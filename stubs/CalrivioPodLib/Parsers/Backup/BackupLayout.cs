// Stand-in for the maker's device library and the device: where a backup keeps its files. A backup is a folder
// %APPDATA%\Apple Computer\MobileSync\Backup\<device id> holding Info.plist, Manifest.plist, Status.plist,
// Manifest.mbdb (written with 002_BackupLibrary's mbdb) and each device file under the name SHA1("<domain>-<path>").
// Device files map to domains this way: Applications/<app id>/<path> is AppDomain-<app id> <path>,
// DCIM/<path> is CameraRollDomain Media/DCIM/<path>, Library/SMS/Attachments/<path> is MediaDomain,
// anything else is HomeDomain <path> (the stand-in's Records/<kind>.xml too); the device folder's device.xml is its own and not backed up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BackupLibrary;

namespace CalrivioPodLib.Parsers.Backup
{
    internal static class BackupLayout
    {
        public static string BackupRoot
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer", "MobileSync", "Backup"); }
        }

        public static string BackupFolder(string deviceId)
        {
            return Path.Combine(BackupRoot, deviceId);
        }

        /// <summary>Name of the file that holds a device file in the backup folder.</summary>
        public static string FileKey(string domain, string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + path));
                StringBuilder text = new StringBuilder();
                foreach (byte b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        /// <summary>Domain and domain-relative path of a file of the device folder (relative path with '/').</summary>
        public static void DomainOf(string relativePath, out string domain, out string path)
        {
            if (relativePath.StartsWith("Applications/", StringComparison.OrdinalIgnoreCase))
            {
                string rest = relativePath.Substring("Applications/".Length);
                int slash = rest.IndexOf('/');
                domain = "AppDomain-" + (slash < 0 ? rest : rest.Substring(0, slash));
                path = slash < 0 ? "" : rest.Substring(slash + 1);
            }
            else if (relativePath.StartsWith("DCIM/", StringComparison.OrdinalIgnoreCase))
            {
                domain = "CameraRollDomain";
                path = "Media/" + relativePath;
            }
            else if (relativePath.StartsWith("Library/SMS/Attachments/", StringComparison.OrdinalIgnoreCase))
            {
                domain = "MediaDomain";
                path = relativePath;
            }
            else
            {
                domain = "HomeDomain";
                path = relativePath;
            }
        }

        /// <summary>The device-folder path (with '/') of a domain file; the inverse of DomainOf.</summary>
        public static string DevicePathOf(string domain, string path)
        {
            if (domain.StartsWith("AppDomain-", StringComparison.Ordinal))
                return "Applications/" + domain.Substring("AppDomain-".Length) + (string.IsNullOrEmpty(path) ? "" : "/" + path);
            if (domain == "CameraRollDomain" && path.StartsWith("Media/", StringComparison.Ordinal))
                return path.Substring("Media/".Length);
            return path;
        }
    
        /// <summary>The folder of the connected device whose backup id (udid, else serial) is deviceId; null when none.</summary>
        public static string FindDeviceRoot(string deviceId)
        {
            foreach (string folder in DeviceFolder.GetDeviceFolders())
            {
                DeviceDescription description = DeviceFolder.ReadDescription(folder);
                string id = string.IsNullOrEmpty(description.Udid) ? description.Serial : description.Udid;
                if (id == deviceId || description.Serial == deviceId)
                    return folder;
            }
            return null;
        }

        /// <summary>The files of a device folder that a backup holds, as paths relative to the root ('/').</summary>
        public static List<string> DeviceFiles(string deviceRoot)
        {
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(deviceRoot, "*", SearchOption.AllDirectories))
            {
                string relative = DeviceFolder.RelativePath(deviceRoot, file);
                if (relative == DeviceFolder.DescriptionFile || relative.EndsWith(".tmp", StringComparison.Ordinal))
                    continue;
                files.Add(relative);
            }
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        /// <summary>
        /// Backs the device folder up into folder: every device file under its key, Manifest.mbdb,
        /// Manifest.plist and Info.plist. False when cancelled part way.
        /// </summary>
        public static bool WriteBackup(string deviceRoot, string folder, Func<bool> cancelled, Action<int, int> progress)
        {
            DeviceDescription device = DeviceFolder.ReadDescription(deviceRoot);
            Directory.CreateDirectory(folder);
            List<string> files = DeviceFiles(deviceRoot);
            List<MBFileRecord> records = new List<MBFileRecord>();
            for (int i = 0; i < files.Count; i++)
            {
                if (cancelled())
                    return false;
                string domain, path;
                DomainOf(files[i], out domain, out path);
                records.Add(AddFile(folder, domain, path, DeviceFolder.FullPath(deviceRoot, files[i])));
                progress(i + 1, files.Count);
            }
            WriteManifest(folder, records, device);
            WriteInfo(folder, device);
            progress(1, 1);
            return true;
        }

        /// <summary>Copies a file into the backup folder under its key and returns its manifest record.</summary>
        public static MBFileRecord AddFile(string backupFolder, string domain, string path, string sourceFile)
        {
            MBFileRecord record = new MBFileRecord();
            record.Domain = domain;
            record.Path = path;
            record.key = FileKey(domain, path);
            record.Mode = 0x81A4;
            record.UserId = 501;
            record.GroupId = 501;
            record.Properties = new MBFileRecord.Property[0];
            string target = Path.Combine(backupFolder, record.key);
            if (!string.Equals(Path.GetFullPath(sourceFile), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                File.Copy(sourceFile, target, true);
            record.DataHash = mbdb.UpdateMBDBContentFileInfo(target, record);
            record.bTime = record.cTime;
            return record;
        }

        /// <summary>Writes Manifest.mbdb and Manifest.plist of a backup of the device.</summary>
        public static void WriteManifest(string backupFolder, List<MBFileRecord> records, DeviceDescription device)
        {
            mbdb.WriteMBDB(records, Path.Combine(backupFolder, "Manifest.mbdb"), Path.Combine(backupFolder, "Manifest.mbdb"));
            Dictionary<string, object> lockdown = new Dictionary<string, object>();
            lockdown.Add("DeviceName", device.Name ?? "");
            lockdown.Add("SerialNumber", device.Serial ?? "");
            lockdown.Add("ProductVersion", device.Version ?? "");
            lockdown.Add("ProductType", device.Model ?? "");
            lockdown.Add("UniqueDeviceID", string.IsNullOrEmpty(device.Udid) ? device.Serial : device.Udid);
            Dictionary<string, object> manifest = new Dictionary<string, object>();
            manifest.Add("Date", DateTime.Now);
            manifest.Add("IsEncrypted", false);
            manifest.Add("Version", "9.1");
            manifest.Add("Lockdown", lockdown);
            File.WriteAllText(Path.Combine(backupFolder, "Manifest.plist"), PlistText.Write(manifest));
        }

        /// <summary>Writes Info.plist of a backup of the device.</summary>
        public static void WriteInfo(string backupFolder, DeviceDescription device)
        {
            string id = string.IsNullOrEmpty(device.Udid) ? device.Serial : device.Udid;
            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("Device Name", device.Name ?? "");
            info.Add("Display Name", device.Name ?? "");
            info.Add("Last Backup Date", DateTime.Now);
            info.Add("Phone Number", device.PhoneNumber ?? "");
            info.Add("Product Type", device.Model ?? "");
            info.Add("Product Version", device.Version ?? "");
            info.Add("Serial Number", device.Serial ?? "");
            info.Add("Target Identifier", id ?? "");
            info.Add("Unique Identifier", (id ?? "").ToUpperInvariant());
            File.WriteAllText(Path.Combine(backupFolder, "Info.plist"), PlistText.Write(info));
        }
    }
}
