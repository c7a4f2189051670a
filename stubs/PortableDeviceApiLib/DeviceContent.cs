// Stand-in for the Windows portable-device COM API (WPD): the objects of an opened device folder. The
// device object "DEVICE" holds the DCIM folder (the camera roll); below it every folder and file is an
// object whose id is its path relative to the device folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CalrivioPodLib;

namespace PortableDeviceApiLib
{
    internal class DeviceContent : IPortableDeviceContent, IPortableDeviceProperties
    {
        public const string DeviceObjectId = "DEVICE";
        private const string CameraRollFolder = "DCIM";
        private const uint DeleteWithRecursion = 1;

        /// <summary>HRESULT_FROM_WIN32(ERROR_NOT_FOUND).</summary>
        private const int ErrorNotFound = unchecked((int)0x80070490);

        private static readonly string[] VideoExtensions = { ".mov", ".mp4", ".m4v" };

        private readonly string _deviceRoot;

        public DeviceContent(string deviceRoot)
        {
            _deviceRoot = deviceRoot;
        }

        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum)
        {
            List<string> ids = new List<string>();
            if (pszParentObjectID == DeviceObjectId)
            {
                if (Directory.Exists(DeviceFolder.FullPath(_deviceRoot, CameraRollFolder)))
                {
                    ids.Add(CameraRollFolder);
                }
            }
            else
            {
                string folder = ObjectPath(pszParentObjectID);
                if (Directory.Exists(folder))
                {
                    List<string> entries = Directory.GetDirectories(folder).Concat(Directory.GetFiles(folder)).ToList();
                    entries.Sort(StringComparer.Ordinal);
                    ids.AddRange(entries.Select(e => DeviceFolder.RelativePath(_deviceRoot, e)));
                }
            }
            ppenum = new ObjectIdEnumerator(ids);
        }

        public void Properties(out IPortableDeviceProperties ppProperties)
        {
            ppProperties = this;
        }

        public void Delete(uint dwOptions, PortableDevicePropVariantCollection pObjectIDs)
        {
            foreach (string objectId in pObjectIDs.Values)
            {
                string path = ObjectPath(objectId);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    Directory.Delete(path, dwOptions == DeleteWithRecursion);
                }
                else
                {
                    throw new COMException("No such object: " + objectId, ErrorNotFound);
                }
            }
        }

        public void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues)
        {
            ObjectValues values = new ObjectValues();
            if (pszObjectID == DeviceObjectId)
            {
                DeviceDescription description = DeviceFolder.ReadDescription(_deviceRoot);
                values.Set(PropertyKeys.ObjectName, description.Name);
                values.Set(PropertyKeys.ObjectContentType, PropertyKeys.TypeFunctionalObject);
                values.Set(PropertyKeys.DeviceSerialNumber, string.IsNullOrEmpty(description.Udid) ? description.Serial : description.Udid);
                // every stand-in device is one of the phones and players the program serves
                values.Set(PropertyKeys.DeviceManufacturer, "Apple Inc.");
            }
            else
            {
                string path = ObjectPath(pszObjectID);
                values.Set(PropertyKeys.ObjectName, Path.GetFileName(path));
                if (Directory.Exists(path))
                {
                    values.Set(PropertyKeys.ObjectContentType, PropertyKeys.TypeFolder);
                }
                else if (File.Exists(path))
                {
                    bool isVideo = VideoExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
                    values.Set(PropertyKeys.ObjectContentType, isVideo ? PropertyKeys.TypeVideo : PropertyKeys.TypeImage);
                }
                else
                {
                    throw new COMException("No such object: " + pszObjectID, ErrorNotFound);
                }
            }
            ppValues = values;
        }

        /// <summary>The full path of an object below the DCIM folder.</summary>
        private string ObjectPath(string objectId)
        {
            if (objectId == null || (objectId != CameraRollFolder && !objectId.StartsWith(CameraRollFolder + "/", StringComparison.Ordinal)))
            {
                throw new COMException("No such object: " + objectId, ErrorNotFound);
            }
            return DeviceFolder.FullPath(_deviceRoot, objectId);
        }
    }
}
