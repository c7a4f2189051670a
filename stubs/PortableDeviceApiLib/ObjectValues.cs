// Stand-in for the Windows portable-device COM API (WPD): the property values read for one device object.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    internal class ObjectValues : IPortableDeviceValues
    {
        /// <summary>HRESULT_FROM_WIN32(ERROR_NOT_FOUND).</summary>
        private const int ErrorNotFound = unchecked((int)0x80070490);

        private readonly Dictionary<_tagpropertykey, object> _values = new Dictionary<_tagpropertykey, object>();

        public void Set(_tagpropertykey key, object value)
        {
            _values[key] = value;
        }

        public void GetStringValue(ref _tagpropertykey key, out string pValue)
        {
            pValue = (string)Get(key);
        }

        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue)
        {
            pValue = (Guid)Get(key);
        }

        private object Get(_tagpropertykey key)
        {
            object value;
            if (!_values.TryGetValue(key, out value))
            {
                throw new COMException("The object has no such property.", ErrorNotFound);
            }
            return value;
        }
    }
}
