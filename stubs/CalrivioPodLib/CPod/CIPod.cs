// Stand-in for the maker's device library and the device: a connected device as the connection manager holds it.
// It is the device itself (IPod); other areas add their members in further partial files.
namespace CalrivioPodLib.CPod
{
    public partial class CIPod : IPod
    {
        internal CIPod(string deviceRoot)
            : base(deviceRoot)
        {
        }

        /// <summary>The key the device is held by in CIPodManager.</summary>
        internal string Key
        {
            get { return DeviceInfo.SerialNumber; }
        }

        public IPod iPod
        {
            get { return this; }
        }

        /// <summary>A folder of this computer for the device's temporary files.</summary>
        public string TempFilesPath
        {
            get { return Session.TempFilesPath; }
        }

        /// <summary>Wi-Fi sync of the device (device.xml's wifiSync): -1 not supported, 0 off, 1 on.</summary>
        public int WifiState
        {
            get { return DeviceFolder.ReadDescription(DeviceRoot).WifiSync; }
        }

        public void EnableWifi(bool enable)
        {
            DeviceDescription description = DeviceFolder.ReadDescription(DeviceRoot);
            if (description.WifiSync < 0)
                return;
            description.WifiSync = enable ? 1 : 0;
            DeviceFolder.WriteDescription(DeviceRoot, description);
        }

        /// <summary>Whether the device is shown in the caller's window.</summary>
        public bool UIDisplay { get; set; }
    }
}
