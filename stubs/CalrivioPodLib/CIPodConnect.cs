// Stand-in for the maker's device library and the device: the connection monitor. Each subfolder of
// DEVICE_STANDIN_ROOT that holds a device.xml is a connected device; a subfolder that appears is a device
// plugged in, one that disappears a device unplugged; a device shut down stays away until its folder is taken
// out and put back. Events fire on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalrivioPodLib.CPod;
using IPhoneConnector;

namespace CalrivioPodLib
{
    public class CIPodConnect
    {
        private const int PollMilliseconds = 1000;

        private static readonly CIPodConnect Instance = new CIPodConnect();

        private readonly object _scanLock = new object();
        private readonly object _timerLock = new object();
        private readonly Dictionary<string, string> _connected = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _shutDown = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private Timer _timer;

        public delegate void DeviceConnectedHandler(object sender, EventArgs e);

        public delegate void DeviceDisconnectedHandlder(object sender, EventArgs e);

        public delegate void IPodCreatedFinishedEventHander(string serialnumber);

        public delegate void NeedCreateXMLExtentionHandler(ref bool RunHelperExe);

        /// <summary>A device was found; sender is its DeviceBaseInfo.</summary>
        public event DeviceConnectedHandler OnIPodConnected;

        /// <summary>A device went away; sender is its serial number.</summary>
        public event DeviceDisconnectedHandlder OnIPodDisconnected;

        /// <summary>A found device is ready in CIPodManager under this serial number.</summary>
        public event IPodCreatedFinishedEventHander OnIPodCreatedFinished;

        public event NeedCreateXMLExtentionHandler NeedCreateXMLEvent;

        private CIPodConnect()
        {
        }

        public static CIPodConnect GetInstance()
        {
            return Instance;
        }

        /// <summary>Whether devices can be served: the device root folder is set and exists.</summary>
        public bool VerifyCigSupport()
        {
            string root = DeviceFolder.RootPath;
            return root != null && Directory.Exists(root);
        }

        /// <summary>
        /// Would register the window for the system's device-change messages; device folders send none, their
        /// changes are found by StartListen's watch of the root folder.
        /// </summary>
        public void ListenForDeviceChanges(IntPtr handle)
        {
        }

        /// <summary>Starts watching the root folder for device folders that appear or disappear.</summary>
        public void StartListen()
        {
            lock (_timerLock)
            {
                if (_timer == null)
                    _timer = new Timer(state => Scan(), null, PollMilliseconds, PollMilliseconds);
            }
        }

        /// <summary>Stops watching the root folder.</summary>
        public void StopListen()
        {
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        /// <summary>Connects, on a worker thread, every device present now (devices are keyed by serial number).</summary>
        public void ConnectedAllIPod(IPodLoadAction action)
        {
            ThreadPool.QueueUserWorkItem(state => Scan());
        }

        private void Scan()
        {
            if (!Monitor.TryEnter(_scanLock))
                return;
            try
            {
                List<string> folders = DeviceFolder.GetDeviceFolders();
                List<string> gone = new List<string>();
                foreach (string folder in _connected.Keys)
                {
                    if (!folders.Contains(folder))
                        gone.Add(folder);
                }
                foreach (string folder in gone)
                    Disconnect(folder);
                _shutDown.RemoveWhere(folder => !folders.Contains(folder));
                foreach (string folder in folders)
                {
                    if (!_connected.ContainsKey(folder) && !_shutDown.Contains(folder))
                        Connect(folder);
                }
            }
            finally
            {
                Monitor.Exit(_scanLock);
            }
        }

        /// <summary>
        /// Restarts (the device goes away and comes back) or shuts down (it goes away) the device of a folder,
        /// on a worker thread.
        /// </summary>
        internal void Restart(string folder, bool restart)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                lock (_scanLock)
                {
                    if (!_connected.ContainsKey(folder))
                        return;
                    Disconnect(folder);
                    if (restart)
                        Connect(folder);
                    else
                        _shutDown.Add(folder);
                }
            });
        }

        private void Disconnect(string folder)
        {
            string serial = _connected[folder];
            _connected.Remove(folder);
            DeviceDisconnectedHandlder handler = OnIPodDisconnected;
            if (handler != null)
                handler(serial, EventArgs.Empty);
        }

        private void Connect(string folder)
        {
            CIPod pod;
            try
            {
                pod = new CIPod(folder);
            }
            catch (Exception ex)
            {
                // A device.xml that cannot be read yet (still being written) is tried again at the next scan.
                IPhoneConnectionListener.OnFailToConnect(ex.Message);
                return;
            }
            string serial = pod.DeviceInfo.SerialNumber;
            _connected[folder] = serial;
            DeviceConnectedHandler connected = OnIPodConnected;
            if (connected != null)
                connected(new DeviceBaseInfo(serial, pod.DeviceInfo.DeviceName, pod.DeviceInfo.Family), EventArgs.Empty);
            CIPodManager.getInstence().Add(pod);
            IPodCreatedFinishedEventHander finished = OnIPodCreatedFinished;
            if (finished != null)
                finished(serial);
        }
    }
}
