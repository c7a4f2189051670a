/*
 * Reads the WIA properties RefreshDeviceList checks on each device: its manufacturer and its unique
 * device ID. A property the device does not report gives an empty string.
 */
using WIA;

namespace TransferUI.DataAccess.Photo.PhotoFromXP
{
    public partial class ProtableDeviceControl
    {
        /// <summary>
        /// WIA_DIP_VEND_DESC
        /// </summary>
        private const string ManufacturerProperty = "Manufacturer";

        /// <summary>
        /// WIA_DIP_DEV_ID
        /// </summary>
        private const string UniqueDeviceIDProperty = "Unique Device ID";

        private string GetDeviceDescription(WIA.Properties properties)
        {
            return GetPropertyValue(properties, ManufacturerProperty);
        }

        private string GetDeviceUniqueDeviceID(WIA.Properties properties)
        {
            return GetPropertyValue(properties, UniqueDeviceIDProperty);
        }

        private string GetPropertyValue(WIA.Properties properties, string name)
        {
            foreach (Property property in properties)
            {
                if (property.Name == name)
                {
                    object value = property.get_Value();
                    return value != null ? value.ToString() : "";
                }
            }
            return "";
        }
    }
}
