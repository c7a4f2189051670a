// Stand-in for the maker's device library and the device: reads the calls of a backup's call history
// (call_history.db, table call, before iOS 8; CallHistory.storedata, table ZCALLRECORD, from iOS 8), the
// tables 002_BackupLibrary merges.
using System;
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    public class Backup_CallHistory
    {
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public string databasePath { get; set; }

        public List<CallHistory> QueryCallHistory()
        {
            List<CallHistory> calls = new List<CallHistory>();
            if (BackupDatabase.HasTable(databasePath, "ZCALLRECORD"))
            {
                BackupDatabase.Read(databasePath,
                    "SELECT Z_PK, ZADDRESS, ZDATE, ZDURATION, ZORIGINATED, ZANSWERED FROM ZCALLRECORD ORDER BY ZDATE DESC",
                    r => calls.Add(new CallHistory
                    {
                        Key = BackupDatabase.Text(r, 0),
                        Number = BackupDatabase.Text(r, 1),
                        CallTime = Epoch2001.AddSeconds(BackupDatabase.Real(r, 2)).ToLocalTime(),
                        Duration = (long)BackupDatabase.Real(r, 3),
                        IsOutgoing = BackupDatabase.Number(r, 4) != 0,
                        IsAnswered = BackupDatabase.Number(r, 5) != 0
                    }));
            }
            else
            {
                // flags: bit 0 set for an outgoing call; a call of no length was not answered.
                BackupDatabase.Read(databasePath,
                    "SELECT ROWID, address, date, duration, flags FROM call ORDER BY date DESC",
                    r => calls.Add(new CallHistory
                    {
                        Key = BackupDatabase.Text(r, 0),
                        Number = BackupDatabase.Text(r, 1),
                        CallTime = Epoch1970.AddSeconds(BackupDatabase.Number(r, 2)).ToLocalTime(),
                        Duration = BackupDatabase.Number(r, 3),
                        IsOutgoing = (BackupDatabase.Number(r, 4) & 1) != 0,
                        IsAnswered = BackupDatabase.Number(r, 3) > 0
                    }));
            }
            return calls;
        }
    }
}
