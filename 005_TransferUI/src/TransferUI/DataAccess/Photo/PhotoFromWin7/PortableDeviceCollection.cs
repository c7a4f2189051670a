/*
 * Collects one PortableDevice per device identifier reported by the WPD device manager, filled by
 * calling Refresh. Refresh asks for the count first with a null buffer, then sizes an array to
 * that count and fetches the identifiers.
 */
using System;
using System.Collections.ObjectModel;
using PortableDeviceApiLib;

namespace TransferUI.DataAccess.Photo.PhotoFromWin7
{
    public class PortableDeviceCollection : Collection<PortableDevice>
    {
        private readonly PortableDeviceManager _deviceManager;

        public PortableDeviceCollection()
        {
            _deviceManager = new PortableDeviceManager();
        }

        public void Refresh()
        {
            _deviceManager.RefreshDeviceList();
            // The first GetDevices call with a null array only writes the number of devices into
            // count.
            uint count = 1;
            _deviceManager.GetDevices(null, ref count);

            if (count > 0)
            {
                var devices = new string[count];
                _deviceManager.GetDevices(devices, ref count);
                // Existing items are kept, so each Refresh call appends to what is already in the
                // collection.
                foreach (string deviceId in devices)
                {
                    Add(new PortableDevice(deviceId));
                }
            }
            else
            {
                Console.WriteLine("No WPD devices are present!");
            }
        }


    }
}
