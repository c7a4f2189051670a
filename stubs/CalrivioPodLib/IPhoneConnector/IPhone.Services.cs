// Stand-in for the maker's device library and the device: the device's services over its folder: crash logs
// (CrashReporter/), app folders (Applications/<app id>/), the device's own settings (device.xml), restart and shut-down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalrivioPodLib;

namespace IPhoneConnector
{
    public partial class IPhone
    {
        internal const string CrashLogFolder = "CrashReporter";

        private readonly Dictionary<IntPtr, string> _connections = new Dictionary<IntPtr, string>();
        private static int _lastHandle;

        /// <summary>1 when the last file copy or folder creation through the file system failed, else 0.</summary>
        public int OpertingResult { get; internal set; }

        private IntPtr OpenConnection(string folder)
        {
            IntPtr handle = new IntPtr(Interlocked.Increment(ref _lastHandle));
            lock (_connections)
                _connections[handle] = folder;
            return handle;
        }

        private string ConnectionFolder(IntPtr handle)
        {
            string folder;
            lock (_connections)
                return _connections.TryGetValue(handle, out folder) ? folder : null;
        }

        private void CloseConnection(IntPtr handle)
        {
            lock (_connections)
                _connections.Remove(handle);
        }

        /// <summary>Lets the caller's window be told of the device's events; a device folder sends none.</summary>
        public void SetHandle()
        {
        }

        /// <summary>Opens the folder of an app; IntPtr.Zero when the device does not hold the app.</summary>
        public IntPtr AppConnection(string appKey)
        {
            string folder = Path.Combine(_root, "Applications", appKey);
            return Directory.Exists(folder) ? OpenConnection(folder) : IntPtr.Zero;
        }

        public void CloseAppConnection(IntPtr connection)
        {
            CloseConnection(connection);
        }

        /// <summary>Closes every open app folder; the file calls go to the device root again.</summary>
        public void CloseAppConnection()
        {
            FileRoot = _root;
            string apps = Path.Combine(_root, "Applications");
            lock (_connections)
            {
                List<IntPtr> open = new List<IntPtr>();
                foreach (KeyValuePair<IntPtr, string> pair in _connections)
                {
                    if (pair.Value.StartsWith(apps, StringComparison.OrdinalIgnoreCase))
                        open.Add(pair.Key);
                }
                foreach (IntPtr handle in open)
                    _connections.Remove(handle);
            }
        }

        /// <summary>Opens the device's crash logs (its CrashReporter folder).</summary>
        public IntPtr OpenCrashLogConnect()
        {
            return OpenConnection(Path.Combine(_root, CrashLogFolder));
        }

        public void CloseCrashLogConnect(IntPtr connection)
        {
            CloseConnection(connection);
        }

        /// <summary>The items at the top of the crash logs, as paths within them.</summary>
        public List<string> ReadDeviceCrashLog(IntPtr connection)
        {
            return ReadChildDirectory(connection, "");
        }

        /// <summary>The items of a folder of the crash logs, as paths within them ("Panics/a.ips").</summary>
        public List<string> ReadChildDirectory(IntPtr connection, string path)
        {
            string root = ConnectionFolder(connection);
            List<string> items = new List<string>();
            if (root == null)
                return items;
            string folder = DeviceFolder.FullPath(root, path);
            if (!Directory.Exists(folder))
                return items;
            foreach (string entry in Directory.GetFileSystemEntries(folder))
                items.Add(DeviceFolder.RelativePath(root, entry));
            items.Sort(StringComparer.OrdinalIgnoreCase);
            return items;
        }

        public IPhoneFileInfo GetCrashLogFileInfo(IntPtr connection, string path)
        {
            string root = ConnectionFolder(connection);
            if (root == null)
                return null;
            string local = DeviceFolder.FullPath(root, path);
            if (Directory.Exists(local))
            {
                DirectoryInfo dir = new DirectoryInfo(local);
                return new IPhoneFileInfo { Name = dir.Name, Path = path, Type = FileType.Folder, LastEdited = DeviceFolder.DeviceTicks(dir.LastWriteTimeUtc), BirthTime = DeviceFolder.DeviceTicks(dir.CreationTimeUtc) };
            }
            FileInfo file = new FileInfo(local);
            return new IPhoneFileInfo { Name = file.Name, Path = path, Type = FileType.File, Size = file.Exists ? file.Length : 0, LastEdited = DeviceFolder.DeviceTicks(file.LastWriteTimeUtc), BirthTime = DeviceFolder.DeviceTicks(file.CreationTimeUtc) };
        }

        /// <summary>Copies a crash log file to a file of this computer (localPath names the copy).</summary>
        public void CopyFileFromDeviceByACFhandler(string path, string localPath, IntPtr connection)
        {
            string root = ConnectionFolder(connection);
            if (root == null)
                return;
            string source = DeviceFolder.FullPath(root, path);
            File.Copy(source, localPath, true);
        }

        /// <summary>
        /// Restarts the device (it is disconnected and connected again) or, with false, shuts it down (it is
        /// disconnected until its folder is taken out and put back).
        /// </summary>
        public void InitRestartDeviceSpringBoard(bool restart)
        {
            CIPodConnect.GetInstance().Restart(_root, restart);
        }

        /// <summary>Ends the restart connection opened by InitRestartDeviceSpringBoard; nothing is held open for it.</summary>
        public void CloseRestartDeviceconnect()
        {
        }

        public bool IsOpenFindMyDevice()
        {
            return DeviceFolder.ReadDescription(_root).FindMyDevice;
        }

        /// <summary>Whether the device's backups are encrypted (device.xml's encryptedBackup).</summary>
        public bool GetDeviceBackUpEncryption()
        {
            return DeviceFolder.ReadDescription(_root).EncryptedBackup;
        }

        /// <summary>Renames the device in its device.xml.</summary>
        public bool SetDeviceNameMethod(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            DeviceDescription description = DeviceFolder.ReadDescription(_root);
            description.Name = name;
            DeviceFolder.WriteDescription(_root, description);
            return true;
        }

        /// <summary>What the device tells of itself, by the names the device uses.</summary>
        public Dictionary<string, object> GetDeviceDetailedDatas()
        {
            DeviceDescription d = DeviceFolder.ReadDescription(_root);
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["DeviceName"] = d.Name;
            data["SerialNumber"] = d.Serial;
            data["UniqueDeviceID"] = string.IsNullOrEmpty(d.Udid) ? d.Serial : d.Udid;
            data["ProductType"] = d.Model;
            data["ProductVersion"] = d.Version;
            data["DeviceColor"] = d.Color;
            data["PhoneNumber"] = d.PhoneNumber;
            data["TotalDiskCapacity"] = d.Capacity;
            data["TotalDataAvailable"] = d.Free;
            data["BatteryCurrentCapacity"] = d.Battery;
            return data;
        }
    }
}
