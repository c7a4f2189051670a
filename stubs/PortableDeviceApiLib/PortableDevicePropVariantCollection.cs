// Stand-in for the Windows portable-device COM API (WPD): a list of object ids (plain strings here,
// where the real API holds PROPVARIANTs).
using System.Collections.Generic;

namespace PortableDeviceApiLib
{
    public class PortableDevicePropVariantCollection
    {
        private readonly List<string> _values = new List<string>();

        internal IEnumerable<string> Values
        {
            get { return _values; }
        }

        public void Add(string pValue)
        {
            _values.Add(pValue);
        }
    }
}
