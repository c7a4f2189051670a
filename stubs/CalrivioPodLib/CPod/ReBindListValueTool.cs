// Stand-in for the maker's device library and the device: tells a caller's media list when the device's media
// changed since the list was last bound: every change of a device's media marks every list of it stale.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.CPod
{
    public static class ReBindListValueTool
    {
        private static readonly Dictionary<string, int> Versions = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> Bound = new Dictionary<string, int>();

        /// <summary>Marks the device's lists stale after media of these kinds changed.</summary>
        public static void ResetReBindListValue(CIPod pod, params MediaType[] changed)
        {
            if (pod == null || changed == null || changed.Length == 0)
                return;
            lock (Versions)
            {
                string key = pod.DeviceInfo.SerialNumber;
                int version;
                Versions.TryGetValue(key, out version);
                Versions[key] = version + 1;
            }
        }

        /// <summary>Whether the list named listKey was bound before the device's media last changed.</summary>
        public static bool IsNeedReBindList(CIPod pod, string listKey)
        {
            if (pod == null)
                return false;
            lock (Versions)
            {
                string key = pod.DeviceInfo.SerialNumber;
                int version;
                int bound;
                Versions.TryGetValue(key, out version);
                if (!Bound.TryGetValue(key + "|" + listKey, out bound))
                    return true;
                return bound != version;
            }
        }

        /// <summary>Records that the list named listKey is now bound to the device's current media.</summary>
        public static void ReCalculateReBindValue(CIPod pod, string listKey)
        {
            if (pod == null)
                return;
            lock (Versions)
            {
                string key = pod.DeviceInfo.SerialNumber;
                int version;
                Versions.TryGetValue(key, out version);
                Bound[key + "|" + listKey] = version;
            }
        }
    }
}
