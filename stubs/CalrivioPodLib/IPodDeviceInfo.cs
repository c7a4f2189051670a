// Stand-in for the maker's device library and the device: what the device tells of itself, read from device.xml.
using System;
using System.IO;
using CalrivioPodLib.IPodDevice.FileSystems;

namespace CalrivioPodLib
{
    public class IPodDeviceInfo
    {
        private readonly string _root;
        private DeviceDescription _description;

        internal IPodDeviceInfo(string deviceRoot)
        {
            _root = deviceRoot;
            Refresh();
        }

        internal DeviceDescription Description { get { return _description; } }

        internal void Refresh()
        {
            _description = DeviceFolder.ReadDescription(_root);
        }

        public string DeviceName { get { return _description.Name; } }

        public string SerialNumber { get { return _description.Serial; } }

        public string SerialNumberForHashing
        {
            get { return string.IsNullOrEmpty(_description.Udid) ? _description.Serial : _description.Udid; }
        }

        public string Version { get { return _description.Version ?? ""; } }

        public string DeviceColor { get { return _description.Color; } }

        public string PhoneNumber { get { return _description.PhoneNumber; } }

        public IPodFamily Family
        {
            get
            {
                IPodFamily family;
                if (!string.IsNullOrEmpty(_description.Model) && Enum.TryParse(_description.Model.Replace(' ', '_'), true, out family))
                    return family;
                return IPodFamily.Unknown;
            }
        }

        public DeviceTypeEnum DeviceType
        {
            get
            {
                DeviceTypeEnum type;
                if (!string.IsNullOrEmpty(_description.Type) && Enum.TryParse(_description.Type, true, out type))
                    return type;
                switch (Family)
                {
                    case IPodFamily.iPod_classic:
                        return DeviceTypeEnum.classic;
                    case IPodFamily.iPod_nano:
                    case IPodFamily.iPod_shuffle:
                        return DeviceTypeEnum.nano;
                    case IPodFamily.Unknown:
                        return DeviceTypeEnum.Unknown;
                    default:
                        return DeviceTypeEnum.ios;
                }
            }
        }

        public bool IsIosDevice
        {
            get { return Family >= IPodFamily.iPod_touch; }
        }

        /// <summary>iOS 5 and later devices take media through the sync service.</summary>
        public bool IsAirSync
        {
            get { return IsIosDevice && MajorVersion >= 5; }
        }

        public bool IsSupportVideo
        {
            get { return Family != IPodFamily.iPod_shuffle && Family != IPodFamily.Unknown; }
        }

        public bool IsSupportIBook { get { return IsIosDevice; } }

        public bool IsSupportRingtone { get { return Family == IPodFamily.iPhone; } }

        public bool IsSupportiTunesU { get { return Family != IPodFamily.iPod_shuffle; } }

        public bool IsSupportiPodcast { get { return Family != IPodFamily.iPod_shuffle; } }

        public long TimeZoneOffsetFromUTC { get { return _description.TimeZoneOffset; } }

        /// <summary>Battery level in percent.</summary>
        public int CurrentCapacity { get { return _description.Battery; } }

        public bool BarreyCharging { get { return _description.Charging; } }

        /// <summary>device.xml's capacity, or when it gives none, the size of the disk the device folder lies on.</summary>
        public long TotalDiskCapacity
        {
            get { return _description.Capacity > 0 ? _description.Capacity : HostDrive.TotalSize; }
        }

        public long TotalSystemCapacity { get { return _description.SystemCapacity; } }

        public long TotalSystemAvailable { get { return _description.SystemFree; } }

        public long TotalDataCapacity
        {
            get { return Math.Max(0, TotalDiskCapacity - _description.SystemCapacity); }
        }

        /// <summary>
        /// Free space: device.xml's free; else its capacity less what the folder holds; else (no capacity given)
        /// the free space of the disk the device folder lies on.
        /// </summary>
        public long TotalDataAvailable
        {
            get
            {
                if (_description.Free > 0)
                    return _description.Free;
                if (_description.Capacity > 0)
                    return Math.Max(0, TotalDataCapacity - DeviceFolder.FolderSize(_root));
                return HostDrive.AvailableFreeSpace;
            }
        }

        private DriveInfo HostDrive
        {
            get { return new DriveInfo(Path.GetPathRoot(_root)); }
        }

        /// <summary>Bytes taken by the apps' folders.</summary>
        public long MobileApplicationUsage
        {
            get { return DeviceFolder.FolderSize(Path.Combine(_root, "Applications")); }
        }

        private int MajorVersion
        {
            get
            {
                int major;
                string v = Version;
                int dot = v.IndexOf('.');
                return int.TryParse(dot < 0 ? v : v.Substring(0, dot), out major) ? major : 0;
            }
        }
    }
}
