// Stand-in for the maker's device library and the device: the working state of one connection to a device.
using System;
using System.IO;

namespace CalrivioPodLib
{
    public class DeviceSession
    {
        internal DeviceSession(string serialNumber)
        {
            TempFilesPath = Path.Combine(Path.GetTempPath(), "CalrivioPodLib", serialNumber);
            Directory.CreateDirectory(TempFilesPath);
        }

        /// <summary>A folder of this computer for the connection's temporary files.</summary>
        public string TempFilesPath { get; private set; }
    }
}
