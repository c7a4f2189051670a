// Stand-in for the Windows portable-device COM API (WPD): the device manager. Its devices are the
// stand-in device folders under DEVICE_STANDIN_ROOT (none when unset); a device's id is its folder path.
using System.Collections.Generic;
using CalrivioPodLib;

namespace PortableDeviceApiLib
{
    public class PortableDeviceManager
    {
        private List<string> _deviceIds;

        public PortableDeviceManager()
        {
            _deviceIds = DeviceFolder.GetDeviceFolders();
        }

        /// <summary>Reads the connected devices again.</summary>
        public void RefreshDeviceList()
        {
            _deviceIds = DeviceFolder.GetDeviceFolders();
        }

        /// <summary>
        /// With no array, sets the count to the number of devices; otherwise fills the array with up to
        /// that many device ids and sets the count to the number written.
        /// </summary>
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            if (pPnPDeviceIDs == null)
            {
                pcPnPDeviceIDs = (uint)_deviceIds.Count;
                return;
            }
            uint written = 0;
            for (int i = 0; i < _deviceIds.Count && written < pcPnPDeviceIDs && i < pPnPDeviceIDs.Length; i++)
            {
                pPnPDeviceIDs[i] = _deviceIds[i];
                written++;
            }
            pcPnPDeviceIDs = written;
        }
    }
}
