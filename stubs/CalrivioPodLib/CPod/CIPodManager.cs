// Stand-in for the maker's device library and the device: the connected devices, by key (serial number).
using System.Collections.Generic;

namespace CalrivioPodLib.CPod
{
    public class CIPodManager
    {
        private static readonly CIPodManager Instance = new CIPodManager();

        private readonly Dictionary<string, CIPod> _pods = new Dictionary<string, CIPod>();

        private CIPodManager()
        {
        }

        public static CIPodManager getInstence()
        {
            return Instance;
        }

        internal void Add(CIPod pod)
        {
            lock (_pods)
                _pods[pod.Key] = pod;
        }

        public CIPod GetCIPodByKey(string key)
        {
            if (key == null)
                return null;
            CIPod pod;
            lock (_pods)
                return _pods.TryGetValue(key, out pod) ? pod : null;
        }

        public void DestoryCIPodByKey(string key)
        {
            if (key == null)
                return;
            lock (_pods)
                _pods.Remove(key);
        }

        public List<IPod> GetAllCIPod()
        {
            lock (_pods)
                return new List<IPod>(_pods.Values);
        }

        public List<IPod> GetOthersCIPod(string serialNumber)
        {
            List<IPod> others = GetAllCIPod();
            others.RemoveAll(p => p.DeviceInfo.SerialNumber == serialNumber);
            return others;
        }

        public List<CIPodEntity> GetIPodEntities()
        {
            List<CIPodEntity> entities = new List<CIPodEntity>();
            lock (_pods)
            {
                foreach (KeyValuePair<string, CIPod> pair in _pods)
                    entities.Add(new CIPodEntity(pair.Key, pair.Value));
            }
            return entities;
        }
    }
}
