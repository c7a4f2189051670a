// Stand-in for the maker's device library and the device: backs a device folder up into its backup folder
// (layout in BackupLayout.cs) or restores a device folder from a backup folder, on a worker thread,
// reporting progress, error and completion through the events. The device pages read contacts, notes,
// bookmarks and voicemails from Records/<kind>.xml, while merge and clone change the backup's databases:
// a restore that changes one of those databases writes its records to Records/<kind>.xml again.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using BackupLibrary;
using CalrivioPodLib.Applications;
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;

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

        /// <summary>The device databases whose records the pages read from Records/&lt;kind&gt;.xml, by device path.</summary>
        private static readonly Dictionary<string, string> RecordDatabases = new Dictionary<string, string>
        {
            { "Library/AddressBook/AddressBook.sqlitedb", DeviceFolder.KindContacts },
            { "Library/Notes/notes.sqlite", DeviceFolder.KindNotes },
            { "Library/Safari/Bookmarks.db", DeviceFolder.KindBookmarks },
            { "Library/Voicemail/voicemail.db", DeviceFolder.KindVoicemails }
        };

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
            List<string> changedDatabases = new List<string>();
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
                if (RecordDatabases.ContainsKey(devicePath) && !(File.Exists(target) && File.ReadAllBytes(source).SequenceEqual(File.ReadAllBytes(target))))
                    changedDatabases.Add(devicePath);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                Progress(i + 1, records.Count);
            }
            foreach (string devicePath in changedDatabases)
            {
                try
                {
                    WriteRecords(deviceRoot, devicePath);
                }
                catch (SQLiteException)
                {
                    // A database the readers cannot read leaves the records the backup held.
                }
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

        /// <summary>Writes the records of a restored database to the device's Records/&lt;kind&gt;.xml.</summary>
        private static void WriteRecords(string deviceRoot, string devicePath)
        {
            string database = DeviceFolder.FullPath(deviceRoot, devicePath);
            string kind = RecordDatabases[devicePath];
            if (kind == DeviceFolder.KindContacts)
            {
                DeviceFolder.SaveRecords(deviceRoot, kind, new Backup_Contact { databasePath = database }.QueryContacts());
            }
            else if (kind == DeviceFolder.KindNotes)
            {
                List<Note> notes = new Backup_Note { databasePath = database }.QueryNotes();
                DateTime since2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                foreach (Note note in notes)
                {
                    note.DateCreated = since2001.AddSeconds(note.CreatedDate).ToLocalTime();
                    note.DateModified = since2001.AddSeconds(note.ModifiedDate).ToLocalTime();
                }
                DeviceFolder.SaveRecords(deviceRoot, kind, notes);
            }
            else if (kind == DeviceFolder.KindBookmarks)
            {
                // Row 0 is the root folder: what it holds is at the top of the device's bookmarks.
                List<Bookmark> bookmarks = new Backup_Bookmark { databasePath = database }.QueryBookmarks();
                bookmarks.RemoveAll(b => b.ID == 0);
                foreach (Bookmark bookmark in bookmarks)
                    bookmark.ParentKeys.Remove("0");
                DeviceFolder.SaveRecords(deviceRoot, kind, bookmarks);
            }
            else
            {
                List<VoiceMail> voiceMails = new Backup_VoiceMail { databasePath = database }.QueryVoicemail();
                foreach (VoiceMail voiceMail in voiceMails)
                    voiceMail.FilePath = "Library/Voicemail/" + voiceMail.FileName;
                DeviceFolder.SaveRecords(deviceRoot, kind, voiceMails);
            }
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
