// Stand-in for the maker's device library and the device: one connected device, which is one folder
// under DEVICE_STANDIN_ROOT (layout in DeviceFolder.cs). Other areas add their members in further partial files.
using System;
using System.IO;
using CalrivioPodLib.IPodDevice.FileSystems;
using IPhoneConnector;

namespace CalrivioPodLib
{
    public partial class IPod
    {
        private readonly string _deviceRoot;
        private readonly IPodDeviceInfo _deviceInfo;
        private readonly DeviceFileSystem _fileSystem;
        private readonly IPhone _iPhone;

        internal IPod(string deviceRoot)
        {
            _deviceRoot = Path.GetFullPath(deviceRoot);
            _deviceInfo = new IPodDeviceInfo(_deviceRoot);
            _iPhone = new IPhone(_deviceRoot);
            _fileSystem = new DeviceFileSystem(_iPhone, _deviceInfo.IsIosDevice);
        }

        /// <summary>The device folder (the root of the device's file system).</summary>
        internal string DeviceRoot { get { return _deviceRoot; } }

        /// <summary>Whether the device's track and playlist records have been read.</summary>
        internal bool IsMusicLoaded { get; set; }

        public IPodDeviceInfo DeviceInfo { get { return _deviceInfo; } }

        public DeviceFileSystem FileSystem { get { return _fileSystem; } }

        /// <summary>The whole device seen by a jailbroken connection: the same folder.</summary>
        public DeviceFileSystem JailbreakFileSystem { get { return _fileSystem; } }

        /// <summary>The file system's root ("/" on an iOS device, the device folder on a disk-mode one), so relative device paths can be appended.</summary>
        public string DriveLetter { get { return _fileSystem.DriveLetter; } }

        public IPhone iPhoneObject { get { return _iPhone; } }

        public bool IsJailbreaked { get { return _deviceInfo.Description.Jailbroken; } }

        public void RefreshDeviceInfo()
        {
            _deviceInfo.Refresh();
        }

        /// <summary>Reads device.xml again and returns the free space.</summary>
        public long RefreshTotalDataAvailable()
        {
            _deviceInfo.Refresh();
            return _deviceInfo.TotalDataAvailable;
        }

        /// <summary>Lets go of the device: closes the open file handles of its connection.</summary>
        public void Eject()
        {
            _iPhone.CloseAllFiles();
        }
    }
}
