// Stand-in for the Windows camera COM API (WIA automation): the list of connected cameras.
using System.Collections;
using System.Collections.Generic;

namespace WIA
{
    public class DeviceInfos : IEnumerable
    {
        private readonly List<DeviceInfo> _infos;

        internal DeviceInfos(List<DeviceInfo> infos)
        {
            _infos = infos;
        }

        public int Count
        {
            get { return _infos.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _infos.GetEnumerator();
        }
    }
}
