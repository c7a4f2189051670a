// Stand-in for the Windows portable-device COM API (WPD): a property key (format id and property id).
using System;

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }
}
