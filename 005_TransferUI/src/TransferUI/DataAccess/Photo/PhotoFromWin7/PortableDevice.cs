/*
 * One Windows portable device (WPD), reached through PortableDeviceApiLib by its device id. Connect and
 * Disconnect open and close it; ReadWindowPortableDeviceTagInfo reads its serial number and whether it is
 * an Apple device; GetContents reads its folder tree; DeleteFile removes one file object.
 */
using System;
using System.Runtime.InteropServices;
using PortableDeviceApiLib;
using ToolsHelper.SysLog;

namespace TransferUI.DataAccess.Photo.PhotoFromWin7
{
    public class PortableDevice
    {
        /// <summary>
        /// The object id of the device itself, the root of its contents.
        /// </summary>
        private const string DeviceObjectId = "DEVICE";

        private static readonly Guid ObjectProperties = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid DeviceProperties = new Guid("26D4979A-E643-4626-9E2B-736DC0C92FDC");
        private static readonly Guid ContentTypeFolder = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        private static readonly Guid ContentTypeFunctionalObject = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");

        private bool _isConnected;
        private readonly PortableDeviceClass _device;
        private readonly string _deviceId;

        public PortableDevice(string deviceId)
        {
            this._device = new PortableDeviceClass();
            this._deviceId = deviceId;
        }

        public string SerialNumber { get; private set; }

        public bool IsAppleDevice { get; private set; }

        /// <summary>
        /// The device's folder tree as GetContents last read it.
        /// </summary>
        public PortableDeviceFolder DeviceFolder { get; set; }

        public bool Connect()
        {
            if (this._isConnected)
            {
                return true;
            }
            try
            {
                this._device.Open(this._deviceId, null);
                this._isConnected = true;
            }
            catch (COMException ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return this._isConnected;
        }

        public void Disconnect()
        {
            if (!this._isConnected)
            {
                return;
            }
            this._device.Close();
            this._isConnected = false;
        }

        /// <summary>
        /// Reads the serial number and the manufacturer of the connected device.
        /// </summary>
        public void ReadWindowPortableDeviceTagInfo()
        {
            IPortableDeviceContent content;
            this._device.Content(out content);
            IPortableDeviceProperties properties;
            content.Properties(out properties);
            IPortableDeviceValues values;
            properties.GetValues(DeviceObjectId, null, out values);

            _tagpropertykey serialKey = new _tagpropertykey { fmtid = DeviceProperties, pid = 9 };
            string serialNumber;
            values.GetStringValue(ref serialKey, out serialNumber);
            this.SerialNumber = serialNumber;

            _tagpropertykey manufacturerKey = new _tagpropertykey { fmtid = DeviceProperties, pid = 7 };
            string manufacturer;
            values.GetStringValue(ref manufacturerKey, out manufacturer);
            this.IsAppleDevice = !string.IsNullOrEmpty(manufacturer) && manufacturer.ToLower().Contains("apple");
        }

        /// <summary>
        /// Reads the folder tree of the connected device.
        /// </summary>
        public PortableDeviceFolder GetContents()
        {
            PortableDeviceFolder root = new PortableDeviceFolder(DeviceObjectId, DeviceObjectId);
            IPortableDeviceContent content;
            this._device.Content(out content);
            EnumerateContents(content, root);
            return root;
        }

        public bool DeleteFile(PortableDeviceFile file)
        {
            try
            {
                IPortableDeviceContent content;
                this._device.Content(out content);
                PortableDevicePropVariantCollection objectIds = new PortableDevicePropVariantCollection();
                objectIds.Add(file.Id);
                content.Delete(0, objectIds);
                return true;
            }
            catch (COMException ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return false;
            }
        }

        private static void EnumerateContents(IPortableDeviceContent content, PortableDeviceFolder parent)
        {
            IPortableDeviceProperties properties;
            content.Properties(out properties);
            IEnumPortableDeviceObjectIDs objectIds;
            content.EnumObjects(0, parent.Id, null, out objectIds);

            uint fetched = 0;
            do
            {
                string objectId = null;
                objectIds.Next(1, ref objectId, ref fetched);
                if (fetched > 0)
                {
                    PortableDeviceObject currentObject = WrapObject(properties, objectId);
                    parent.Files.Add(currentObject);
                    if (currentObject is PortableDeviceFolder)
                    {
                        EnumerateContents(content, (PortableDeviceFolder)currentObject);
                    }
                }
            } while (fetched > 0);
        }

        private static PortableDeviceObject WrapObject(IPortableDeviceProperties properties, string objectId)
        {
            IPortableDeviceValues values;
            properties.GetValues(objectId, null, out values);

            _tagpropertykey nameKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 4 };
            string name;
            values.GetStringValue(ref nameKey, out name);

            _tagpropertykey contentTypeKey = new _tagpropertykey { fmtid = ObjectProperties, pid = 7 };
            Guid contentType;
            values.GetGuidValue(ref contentTypeKey, out contentType);

            if (contentType == ContentTypeFolder || contentType == ContentTypeFunctionalObject)
            {
                return new PortableDeviceFolder(objectId, name);
            }
            return new PortableDeviceFile(objectId, name);
        }
    }
}
