// Stand-in for the Windows camera COM API (WIA automation): the properties of a camera.
using System.Collections;
using System.Collections.Generic;

namespace WIA
{
    public class Properties : IEnumerable
    {
        private readonly List<Property> _properties;

        internal Properties(List<Property> properties)
        {
            _properties = properties;
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }
}
