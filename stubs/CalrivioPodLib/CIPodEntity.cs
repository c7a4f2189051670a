// Stand-in for the maker's device library and the device: a summary of one connected device.
using CalrivioPodLib.CPod;

namespace CalrivioPodLib
{
    public class CIPodEntity
    {
        internal CIPodEntity(string key, CIPod pod)
        {
            Indetify = key;
            SerialNumber = pod.DeviceInfo.SerialNumber;
            DeviceName = pod.DeviceInfo.DeviceName;
            IsIosDevice = pod.DeviceInfo.IsIosDevice;
            IsMusicDBReady = pod.IsMusicLoaded;
            IsUIShow = pod.UIDisplay;
            IsWifiConnection = key.EndsWith(DeviceBaseInfo.WIFI);
        }

        public string Indetify { get; private set; }

        public string SerialNumber { get; private set; }

        public string DeviceName { get; private set; }

        public bool IsIosDevice { get; private set; }

        public bool IsMusicDBReady { get; private set; }

        public bool IsUIShow { get; private set; }

        public bool IsWifiConnection { get; private set; }
    }
}
