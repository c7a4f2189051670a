/*
 * Pairs a WIA DeviceInfo with the lower-cased unique ID that RefreshDeviceList read for it. The ID
 * defaults to empty and the DeviceInfo to null.
 */
using WIA;


namespace TransferUI.DataAccess.Photo.PhotoFromXP
{
    public class DeviceInfoModel
    {
        private string _uniqueDeviceID = "";
        public string UniqueDeviceID
        {
            get { return _uniqueDeviceID; }
            set { _uniqueDeviceID = value; }
        }

        private DeviceInfo _deviceInfoItem;
        public DeviceInfo DeviceInfoItem
        {
            get { return _deviceInfoItem; }
            set { _deviceInfoItem = value; }
        }
    }
}
