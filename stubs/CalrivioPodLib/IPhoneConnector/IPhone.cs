// Stand-in for the maker's device library and the device: the device's file connection, over the device folder.
// Device paths ("/DCIM/100APPLE/IMG_0001.JPG") are taken relative to the device folder (relative to an app's
// folder Applications/<app id>/ from AppManager.OpenAppConnection to CloseAppConnection).
using System;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib;

namespace IPhoneConnector
{
    public partial class IPhone
    {
        private readonly string _root;
        private readonly List<IPhoneFile> _openFiles = new List<IPhoneFile>();

        internal IPhone(string deviceRoot)
        {
            _root = deviceRoot;
            FileRoot = deviceRoot;
        }

        internal string DeviceRoot { get { return _root; } }

        /// <summary>The root of the file calls: the device folder, or an app's folder while AppManager.OpenAppConnection holds it open.</summary>
        internal string FileRoot { get; set; }

        /// <summary>Full path in the device folder of a device path.</summary>
        internal string LocalPath(string devicePath)
        {
            return DeviceFolder.FullPath(FileRoot, devicePath);
        }

        /// <summary>Device path ('/'-separated, from the root) of a full path in the device folder.</summary>
        internal string DevicePath(string localPath)
        {
            return "/" + DeviceFolder.RelativePath(FileRoot, localPath);
        }

        internal void Opened(IPhoneFile file)
        {
            lock (_openFiles)
                _openFiles.Add(file);
        }

        internal void Closed(IPhoneFile file)
        {
            lock (_openFiles)
                _openFiles.Remove(file);
        }

        internal void CloseAllFiles()
        {
            List<IPhoneFile> files;
            lock (_openFiles)
                files = new List<IPhoneFile>(_openFiles);
            foreach (IPhoneFile file in files)
                file.Close();
        }

        /// <summary>Whether a device path names a file or folder; an empty path names none ("/" is the root).</summary>
        public bool ItemExists(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            string local = LocalPath(path);
            return File.Exists(local) || Directory.Exists(local);
        }

        public bool CreateDirectory(string path)
        {
            Directory.CreateDirectory(LocalPath(path));
            return true;
        }

        public List<IPhoneFileInfo> GetItemsInDirectory(string path, DirectoryItems items)
        {
            return GetItemsInDirectory(path, items, false);
        }

        /// <summary>Lists a device folder; null when it is not there.</summary>
        public List<IPhoneFileInfo> GetItemsInDirectory(string path, DirectoryItems items, bool onlyFirst)
        {
            return ListDirectory(LocalPath(path), items, onlyFirst, FileType.Folder);
        }

        internal List<IPhoneFileInfo> ListDirectory(string local, DirectoryItems items, bool onlyFirst, FileType folderType)
        {
            if (!Directory.Exists(local))
                return null;
            List<IPhoneFileInfo> list = new List<IPhoneFileInfo>();
            if (items != DirectoryItems.Files)
            {
                foreach (string dir in Directory.GetDirectories(local))
                {
                    DirectoryInfo info = new DirectoryInfo(dir);
                    list.Add(new IPhoneFileInfo { Name = info.Name, Path = DevicePath(dir), Type = folderType, LastEdited = DeviceFolder.DeviceTicks(info.LastWriteTimeUtc), BirthTime = DeviceFolder.DeviceTicks(info.CreationTimeUtc) });
                    if (onlyFirst)
                        return list;
                }
            }
            if (items != DirectoryItems.Folders)
            {
                foreach (string file in Directory.GetFiles(local))
                {
                    FileInfo info = new FileInfo(file);
                    if (IsHidden(info))
                        continue;
                    list.Add(new IPhoneFileInfo { Name = info.Name, Path = DevicePath(file), Type = FileType.File, Size = info.Length, LastEdited = DeviceFolder.DeviceTicks(info.LastWriteTimeUtc), BirthTime = DeviceFolder.DeviceTicks(info.CreationTimeUtc) });
                    if (onlyFirst)
                        return list;
                }
            }
            return list;
        }

        /// <summary>The stand-in's own files at the device root (device.xml, Records) are not device files.</summary>
        private bool IsHidden(FileInfo info)
        {
            return string.Equals(info.DirectoryName.TrimEnd(System.IO.Path.DirectorySeparatorChar), _root.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase)
                && string.Equals(info.Name, DeviceFolder.DescriptionFile, StringComparison.OrdinalIgnoreCase);
        }
    }
}
