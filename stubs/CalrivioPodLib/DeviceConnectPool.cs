// Stand-in for the maker's device library and the device: the load state of each device key in the caller's window.
using System.Collections.Generic;

namespace CalrivioPodLib
{
    public class DeviceConnectPool
    {
        private static readonly DeviceConnectPool Instance = new DeviceConnectPool();

        private readonly Dictionary<string, LoadUIResultEnum> _states = new Dictionary<string, LoadUIResultEnum>();

        public enum LoadUIResultEnum
        {
            FIRST,
            CONNECT
        }

        private DeviceConnectPool()
        {
        }

        public static DeviceConnectPool getInstence()
        {
            return Instance;
        }

        /// <summary>The state kept for a key, or -1 when there is none.</summary>
        public LoadUIResultEnum GetDeviceConnectByKey(string key)
        {
            LoadUIResultEnum state;
            lock (_states)
                return key != null && _states.TryGetValue(key, out state) ? state : (LoadUIResultEnum)(-1);
        }

        public void ModifyDeviceConnectByKey(string key, LoadUIResultEnum state)
        {
            lock (_states)
                _states[key] = state;
        }

        public void DestoryDeviceConnectByKey(string key)
        {
            if (key == null)
                return;
            lock (_states)
                _states.Remove(key);
        }
    }
}
