// Stand-in for the Windows camera COM API (WIA automation): a connected camera (a stand-in device folder)
// before it is opened. Its properties are "Unique Device ID" (the device's udid, else its serial) and
// "Manufacturer".
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CalrivioPodLib;

namespace WIA
{
    public class DeviceInfo
    {
        /// <summary>WIA_ERROR_OFFLINE: the device is not connected.</summary>
        private const int ErrorOffline = unchecked((int)0x80210005);

        private readonly string _deviceRoot;
        private readonly Properties _properties;

        internal DeviceInfo(string deviceRoot, DeviceDescription description)
        {
            _deviceRoot = deviceRoot;
            List<Property> properties = new List<Property>();
            properties.Add(new Property("Unique Device ID", string.IsNullOrEmpty(description.Udid) ? description.Serial : description.Udid));
            // every stand-in device is one of the phones and players the program serves
            properties.Add(new Property("Manufacturer", "Apple Inc."));
            _properties = new Properties(properties);
        }

        public Properties Properties
        {
            get { return _properties; }
        }

        /// <summary>Opens the camera; fails when its device folder is gone (unplugged).</summary>
        public Device Connect()
        {
            if (!File.Exists(Path.Combine(_deviceRoot, DeviceFolder.DescriptionFile)))
            {
                throw new COMException("The device is offline.", ErrorOffline);
            }
            return new Device(_deviceRoot);
        }
    }
}
