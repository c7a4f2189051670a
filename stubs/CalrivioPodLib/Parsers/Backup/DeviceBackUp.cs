// Stand-in for the maker's device library and the device: backs a device folder up into its backup folder
// (layout in BackupLayout.cs) or restores a device folder from a backup folder, on a worker thread,
// reporting progress, error and completion through the events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BackupLibrary;
using CalrivioPodLib.Applications;

namespace CalrivioPodLib.Parsers.Backup
{
    public class DeviceBackUp
    {
        public delegate void ProgressValueHandler(int progressValue);

        public delegate void ProgressErrorHandler(string messID, params object[] parms);

        public delegate void ProgressCompleteHandler();

        /// <summary>Percent done, 0 to 100.</summary>
        public event ProgressValueHandler ProgressValueEvent;

        public event ProgressErrorHandler ProgressErrorEvent;

        public event ProgressCompleteHandler ProgressCompleteEvent;

        private readonly string _deviceId;
        private readonly PipeType _pipeType;
        private readonly string _backupId;
        private readonly List<string> _appKeys;
        private volatile bool _cancel;

        /// <summary>deviceId: the device's backup id (DeviceInfo.SerialNumberForHashing).</summary>
        public DeviceBackUp(string deviceId, PipeType pipeType)
            : this(deviceId, pipeType, (string)null)
        {
        }

        /// <summary>Restore from the backup of the device whose backup id is backupId (the device's own when null).</summary>
        public DeviceBackUp(string deviceId, PipeType pipeType, string backupId)
        {
            _deviceId = deviceId;
            _pipeType = pipeType;
            _backupId = string.IsNullOrEmpty(backupId) ? deviceId : backupId;
        }

        /// <summary>Restore only the given apps (their app and app-group domains and their app records) from the device's own backup.</summary>
        public DeviceBackUp(string deviceId, PipeType pipeType, bool onlyApps, List<string> appKeys)
            : this(deviceId, pipeType, (string)null)
        {
            _appKeys = onlyApps ? appKeys ?? new List<string>() : null;
        }

        public void PrepareBackUp()
        {
            Thread worker = new Thread(Run);
            worker.IsBackground = true;
            worker.Name = "DeviceBackUp";
            worker.Start();
        }

        /// <summary>Stops a running backup or restore after the file in hand.</summary>
        public void KilliMobieBackUp()
        {
            _cancel = true;
        }

        private void Run()
        {
            try
            {
                string deviceRoot = BackupLayout.FindDeviceRoot(_deviceId);
                if (deviceRoot == null)
                {
                    Error("MSG_Device_Not_Connected", _deviceId);
                    return;
                }
                bool done = _pipeType == PipeType.Restore || _pipeType == PipeType.ReadLocal ? Restore(deviceRoot) : Backup(deviceRoot);
                if (done && ProgressCompleteEvent != null)
                    ProgressCompleteEvent();
            }
            catch (Exception ex)
            {
                Error("MSG_Backup_Failed", ex.Message);
            }
        }

        private bool Backup(string deviceRoot)
        {
            return BackupLayout.WriteBackup(deviceRoot, BackupLayout.BackupFolder(_deviceId), () => _cancel, Progress);
        }

        private bool Restore(string deviceRoot)
        {
            string folder = BackupLayout.BackupFolder(_backupId);
            if (!File.Exists(Path.Combine(folder, "Manifest.mbdb")))
            {
                Error("MSG_Restore_No_Backup", folder);
                return false;
            }
            List<MBFileRecord> records = mbdb.ReadMBDB(folder);
            List<ApplicationEntry> backupApps = null;
            for (int i = 0; i < records.Count; i++)
            {
                if (_cancel)
                    return false;
                MBFileRecord record = records[i];
                string source = Path.Combine(folder, record.key);
                string devicePath = BackupLayout.DevicePathOf(record.Domain, record.Path);
                if (!File.Exists(source) || string.IsNullOrEmpty(devicePath))
                    continue;
                if (_appKeys != null)
                {
                    if (devicePath == DeviceFolder.RecordsFolder + "/" + DeviceFolder.KindApps + ".xml")
                    {
                        backupApps = ApplicationEntry.ReadList(source);
                        continue;
                    }
                    if (!IsSelectedApp(record.Domain))
                        continue;
                }
                string target = DeviceFolder.FullPath(deviceRoot, devicePath);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                Progress(i + 1, records.Count);
            }
            if (_appKeys != null && backupApps != null)
            {
                List<ApplicationEntry> deviceApps = DeviceFolder.LoadRecords<ApplicationEntry>(deviceRoot, DeviceFolder.KindApps);
                foreach (ApplicationEntry app in backupApps)
                {
                    if (!_appKeys.Contains(app.AppKey))
                        continue;
                    deviceApps.RemoveAll(a => a.AppKey == app.AppKey);
                    deviceApps.Add(app);
                }
                DeviceFolder.SaveRecords(deviceRoot, DeviceFolder.KindApps, deviceApps);
            }
            Progress(1, 1);
            return true;
        }

        private bool IsSelectedApp(string domain)
        {
            foreach (string key in _appKeys)
            {
                if (domain == "AppDomain-" + key || domain.StartsWith("AppDomainGroup-", StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        private void Progress(int done, int total)
        {
            if (ProgressValueEvent != null)
                ProgressValueEvent(total == 0 ? 100 : done * 100 / total);
        }

        private void Error(string messID, params object[] parms)
        {
            if (ProgressErrorEvent != null)
                ProgressErrorEvent(messID, parms);
        }
    }
}
