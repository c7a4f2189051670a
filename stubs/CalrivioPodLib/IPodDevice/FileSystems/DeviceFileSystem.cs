// Stand-in for the maker's device library and the device: the device's file system, which is the device folder.
// Paths may be full paths in the folder or device paths relative to it (DriveLetter + relative path).
using System;
using System.IO;
using IPhoneConnector;

namespace CalrivioPodLib.IPodDevice.FileSystems
{
    public partial class DeviceFileSystem
    {
        private const int CopyBufferSize = 256 * 1024;

        private readonly IPhone _provider;
        private readonly bool _isIos;

        internal DeviceFileSystem(IPhone provider, bool isIos)
        {
            _provider = provider;
            _isIos = isIos;
        }

        /// <summary>The device folder, or the app folder the provider has open (IPhone.FileRoot).</summary>
        private string Root
        {
            get { return _provider.FileRoot; }
        }

        public event FileCopyProgressHandler FileCopyProgress;

        /// <summary>
        /// The root that device paths are appended to: "/" on an iOS device (the device, or the open app folder),
        /// the device folder ending with a separator on a disk-mode device (the drive it is mounted as).
        /// </summary>
        public string DriveLetter
        {
            get { return _isIos ? "/" : Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar; }
        }

        /// <summary>The media folder, relative to the device root.</summary>
        public string ITunesFolderPath
        {
            get { return "Media"; }
        }

        /// <summary>The connection that reads and writes the device's files.</summary>
        public object GetProvider()
        {
            return _provider;
        }

        internal string LocalPath(string path)
        {
            return DeviceFolder.FullPath(Root, path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(LocalPath(path));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(LocalPath(path));
        }

        /// <summary>Creates a folder; a failure is not thrown but left in the provider's OpertingResult (1) and returned as false.</summary>
        public bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(LocalPath(path));
                _provider.OpertingResult = 0;
                return true;
            }
            catch (IOException)
            {
                _provider.OpertingResult = 1;
            }
            catch (UnauthorizedAccessException)
            {
                _provider.OpertingResult = 1;
            }
            return false;
        }

        public long GetFileLength(string path)
        {
            string local = LocalPath(path);
            return File.Exists(local) ? new FileInfo(local).Length : 0;
        }

        public void DeleteFile(string path)
        {
            string local = LocalPath(path);
            if (File.Exists(local))
                File.Delete(local);
        }

        /// <summary>Deletes a file or a folder with all it holds.</summary>
        public void DeleteItem(string path)
        {
            string local = LocalPath(path);
            if (Directory.Exists(local))
                Directory.Delete(local, true);
            else if (File.Exists(local))
                File.Delete(local);
        }

        public bool Rename(string oldPath, string newPath)
        {
            string from = LocalPath(oldPath);
            string to = LocalPath(newPath);
            if (Directory.Exists(from))
                Directory.Move(from, to);
            else if (File.Exists(from))
                File.Move(from, to);
            else
                return false;
            return true;
        }

        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            CopyWithProgress(LocalPath(devicePath), localPath);
        }

        /// <summary>Copies a file in; a failure is not thrown but left in the provider's OpertingResult (1).</summary>
        public void CopyFileToDevice(string localPath, string devicePath)
        {
            try
            {
                CopyWithProgress(localPath, LocalPath(devicePath));
                _provider.OpertingResult = 0;
            }
            catch (IOException)
            {
                _provider.OpertingResult = 1;
            }
            catch (UnauthorizedAccessException)
            {
                _provider.OpertingResult = 1;
            }
        }

        /// <summary>Copies a file, firing FileCopyProgress after each block; stops when IsCopyCanceled is set.</summary>
        internal void CopyWithProgress(string source, string target)
        {
            string dir = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            IsCopyCanceled = false;
            using (FileStream input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
            {
                ExportSourceFile = input;
                ExportDestinationFile = output;
                try
                {
                    long length = input.Length;
                    long copied = 0;
                    byte[] buffer = new byte[CopyBufferSize];
                    int count;
                    while (!IsCopyCanceled && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, count);
                        copied += count;
                        FileCopyProgressHandler handler = FileCopyProgress;
                        if (handler != null)
                            handler(length, copied, count);
                    }
                }
                finally
                {
                    ExportSourceFile = null;
                    ExportDestinationFile = null;
                }
            }
        }
    }
}
