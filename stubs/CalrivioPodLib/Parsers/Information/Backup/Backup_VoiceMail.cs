// Stand-in for the maker's device library and the device: reads the voicemail table of a backup's voicemail.db.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Interface;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    public class Backup_VoiceMail : IBackupVoiceMail
    {
        public string databasePath { get; set; }

        /// <summary>One entry a row; the audio of row N is N.amr in the backup's Voicemail folder.</summary>
        public List<VoiceMail> QueryVoicemail()
        {
            List<VoiceMail> list = new List<VoiceMail>();
            BackupDatabase.Read(databasePath,
                "SELECT ROWID, sender, date, duration, flags FROM voicemail ORDER BY date",
                r =>
                {
                    string rowId = BackupDatabase.Text(r, 0);
                    list.Add(new VoiceMail
                    {
                        RemoteUid = rowId,
                        FileName = rowId + ".amr",
                        Sender = BackupDatabase.Text(r, 1),
                        Date = BackupDatabase.Number(r, 2),
                        Duration = BackupDatabase.Real(r, 3),
                        Flags = BackupDatabase.Text(r, 4)
                    });
                });
            return list;
        }
    }
}
