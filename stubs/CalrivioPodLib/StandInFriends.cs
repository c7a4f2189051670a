// Stand-in for the maker's device library and the device: lets the camera and portable-device stand-ins
// (stubs/WIA, stubs/PortableDeviceApiLib) read the same device folders through DeviceFolder.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WIA")]
[assembly: InternalsVisibleTo("PortableDeviceApiLib")]
