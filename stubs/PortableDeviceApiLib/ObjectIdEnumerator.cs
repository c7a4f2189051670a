// Stand-in for the Windows portable-device COM API (WPD): hands out the object ids below a parent, one
// Next call at a time.
using System.Collections.Generic;

namespace PortableDeviceApiLib
{
    internal class ObjectIdEnumerator : IEnumPortableDeviceObjectIDs
    {
        private readonly Queue<string> _ids;

        public ObjectIdEnumerator(IEnumerable<string> ids)
        {
            _ids = new Queue<string>(ids);
        }

        /// <summary>Gives the next id (one per call); pcFetched is 0 when none is left.</summary>
        public void Next(uint cObjects, ref string pObjIDs, ref uint pcFetched)
        {
            if (cObjects == 0 || _ids.Count == 0)
            {
                pcFetched = 0;
                return;
            }
            pObjIDs = _ids.Dequeue();
            pcFetched = 1;
        }
    }
}
