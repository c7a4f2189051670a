// Stand-in for the maker's device library and the device: the device's backup service, which writes a backup
// of the device folder (BackupLayout.cs) into a folder the caller names.
using System;
using System.IO;
using IPhoneConnector;

namespace CalrivioPodLib.Parsers.Backup
{
    public class MobileBackupService
    {
        public delegate void ManifestPlistHandler(string manifestPath);

        public delegate void ProgressErrorMessageHandler(int errorCode, string description);

        /// <summary>Fires with the path of the backup's Manifest.plist once the backup is written.</summary>
        public event ManifestPlistHandler ManifestPlistEvent;

        public event ProgressErrorMessageHandler ProgressErrorMessageEvent;

        private readonly IPhone _device;

        public MobileBackupService(IPhone device)
        {
            _device = device;
        }

        public bool ServiceReadyStatus { get; private set; }

        public void StartBackupService()
        {
            ServiceReadyStatus = _device != null && Directory.Exists(_device.DeviceRoot);
        }

        /// <summary>SendBackupFilesFromDevice: backs the device up into backupPath\&lt;device backup id&gt;.</summary>
        public void MobileBackup2(ExcuteEnum request, string backupPath, string sourceId, bool isEncrypt)
        {
            try
            {
                DeviceDescription device = DeviceFolder.ReadDescription(_device.DeviceRoot);
                string id = string.IsNullOrEmpty(sourceId) ? (string.IsNullOrEmpty(device.Udid) ? device.Serial : device.Udid) : sourceId;
                string folder = Path.Combine(backupPath, id);
                BackupLayout.WriteBackup(_device.DeviceRoot, folder, () => false, (done, total) => { });
                if (ManifestPlistEvent != null)
                    ManifestPlistEvent(Path.Combine(folder, "Manifest.plist"));
            }
            catch (Exception ex)
            {
                if (ProgressErrorMessageEvent != null)
                    ProgressErrorMessageEvent(-1, ex.Message);
            }
        }
    }
}
