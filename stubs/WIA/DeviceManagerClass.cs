// Stand-in for the Windows camera COM API (WIA automation): the device manager; its cameras are the
// stand-in device folders under DEVICE_STANDIN_ROOT (none when unset).
using System.Collections.Generic;
using CalrivioPodLib;

namespace WIA
{
    public class DeviceManagerClass : DeviceManager
    {
        /// <summary>The cameras connected now, read again on every call.</summary>
        public DeviceInfos DeviceInfos
        {
            get
            {
                List<DeviceInfo> infos = new List<DeviceInfo>();
                foreach (string deviceRoot in DeviceFolder.GetDeviceFolders())
                {
                    infos.Add(new DeviceInfo(deviceRoot, DeviceFolder.ReadDescription(deviceRoot)));
                }
                return new DeviceInfos(infos);
            }
        }
    }
}
