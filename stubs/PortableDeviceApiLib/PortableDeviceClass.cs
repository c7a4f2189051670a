// Stand-in for the Windows portable-device COM API (WPD): a device opened by its id (its device folder).
using System.IO;
using System.Runtime.InteropServices;
using CalrivioPodLib;

namespace PortableDeviceApiLib
{
    public class PortableDeviceClass
    {
        /// <summary>E_WPD_DEVICE_NOT_OPEN.</summary>
        private const int ErrorNotOpen = unchecked((int)0x80042002);

        /// <summary>HRESULT_FROM_WIN32(ERROR_DEVICE_NOT_CONNECTED).</summary>
        private const int ErrorNotConnected = unchecked((int)0x8007048F);

        private string _deviceRoot;

        /// <summary>Opens the device; fails when its folder is gone (unplugged).</summary>
        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            if (string.IsNullOrEmpty(pszPnPDeviceID) || !File.Exists(Path.Combine(pszPnPDeviceID, DeviceFolder.DescriptionFile)))
            {
                throw new COMException("The device is not connected.", ErrorNotConnected);
            }
            _deviceRoot = pszPnPDeviceID;
        }

        public void Close()
        {
            _deviceRoot = null;
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            if (_deviceRoot == null)
            {
                throw new COMException("The device is not open.", ErrorNotOpen);
            }
            ppContent = new DeviceContent(_deviceRoot);
        }
    }
}
