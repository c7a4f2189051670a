// Stand-in for the maker's device library and the device: listings and copies of the device folder's files.
using System;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Entity;
using IPhoneConnector;

namespace CalrivioPodLib.IPodDevice.FileSystems
{
    public partial class DeviceFileSystem
    {
        /// <summary>The source of the copy running in CopyFileFromDevice / CopyFileToDevice.</summary>
        public Stream ExportSourceFile { get; private set; }

        /// <summary>The target of the copy running in CopyFileFromDevice / CopyFileToDevice.</summary>
        public Stream ExportDestinationFile { get; private set; }

        /// <summary>Set to stop the copy that is running.</summary>
        public bool IsCopyCanceled { get; set; }

        /// <summary>The files of a device folder (device paths).</summary>
        public List<FileInfoEntity> GetAllFiles(string path)
        {
            List<FileInfoEntity> files = new List<FileInfoEntity>();
            string local = LocalPath(path);
            if (!Directory.Exists(local))
                return files;
            foreach (string file in Directory.GetFiles(local))
            {
                FileInfo info = new FileInfo(file);
                files.Add(new FileInfoEntity { FileName = info.Name, FilePath = "/" + DeviceFolder.RelativePath(Root, file), FileSize = DeviceFolder.SizeText(info.Length), LastEditedTime = DeviceFolder.DeviceTime(info.LastWriteTimeUtc) });
            }
            return files;
        }

        /// <summary>The folders of a device folder (device paths).</summary>
        public List<FileInfoEntity> GetAllFolders(string path)
        {
            List<FileInfoEntity> folders = new List<FileInfoEntity>();
            string local = LocalPath(path);
            if (!Directory.Exists(local))
                return folders;
            foreach (string dir in Directory.GetDirectories(local))
            {
                DirectoryInfo info = new DirectoryInfo(dir);
                folders.Add(new FileInfoEntity { FileName = info.Name, FilePath = "/" + DeviceFolder.RelativePath(Root, dir), LastEditedTime = DeviceFolder.DeviceTime(info.LastWriteTimeUtc) });
            }
            return folders;
        }

        public Stream OpenFile(string path, FileAccess access)
        {
            return new FileStream(LocalPath(path), FileMode.Open, access, FileShare.Read);
        }

        /// <summary>Copies a file of another device (sourcePath, read through sourcePhone) to targetPath of this device.</summary>
        public void CopyFileDeviceBetween(string sourcePath, string targetPath, string sourceDrive, string targetDrive, IPhone sourcePhone)
        {
            CopyWithProgress(sourcePhone.LocalPath(sourcePath), LocalPath(targetPath));
        }

        /// <summary>Stops the copy that is running and closes its files.</summary>
        public void CloseCopyFile()
        {
            IsCopyCanceled = true;
            Stream source = ExportSourceFile;
            Stream target = ExportDestinationFile;
            if (source != null)
                source.Close();
            if (target != null)
                target.Close();
        }
    }
}
