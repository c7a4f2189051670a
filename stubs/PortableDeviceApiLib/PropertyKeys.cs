// Stand-in for the Windows portable-device COM API (WPD): the property keys and content types a device
// object reports.
using System;

namespace PortableDeviceApiLib
{
    internal static class PropertyKeys
    {
        private static readonly Guid ObjectProperties = new Guid("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid DeviceProperties = new Guid("26D4979A-E643-4626-9E2B-736DC0C92FDC");

        public static readonly _tagpropertykey ObjectName = new _tagpropertykey { fmtid = ObjectProperties, pid = 4 };
        public static readonly _tagpropertykey ObjectContentType = new _tagpropertykey { fmtid = ObjectProperties, pid = 7 };
        public static readonly _tagpropertykey DeviceManufacturer = new _tagpropertykey { fmtid = DeviceProperties, pid = 7 };
        public static readonly _tagpropertykey DeviceSerialNumber = new _tagpropertykey { fmtid = DeviceProperties, pid = 9 };

        public static readonly Guid TypeFunctionalObject = new Guid("99ED0160-17FF-4C44-9D98-1D7A6F941921");
        public static readonly Guid TypeFolder = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85");
        public static readonly Guid TypeImage = new Guid("EF2107D5-A52A-4243-A26B-62D4176D7603");
        public static readonly Guid TypeVideo = new Guid("9261B03C-3D78-4519-85E3-02C5E1F50BB9");
    }
}
