// Stand-in for the maker's device library and the device: reads the events of a backup's calendar database
// (Calendar.sqlitedb, table CalendarItem; times are seconds since 2001-01-01 UTC).
using System;
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    public class Backup_Calendar
    {
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public string databasePath { get; set; }

        public List<CalendarEvent> QueryCalendars()
        {
            List<CalendarEvent> events = new List<CalendarEvent>();
            BackupDatabase.Read(databasePath,
                "SELECT ROWID, summary, description, location, url, start_date, end_date, all_day FROM CalendarItem ORDER BY start_date",
                r => events.Add(new CalendarEvent
                {
                    Key = BackupDatabase.Text(r, 0),
                    Summary = BackupDatabase.Text(r, 1),
                    Description = BackupDatabase.Text(r, 2),
                    Location = BackupDatabase.Text(r, 3),
                    Url = BackupDatabase.Text(r, 4),
                    TimeStarted = Epoch2001.AddSeconds(BackupDatabase.Real(r, 5)).ToLocalTime(),
                    TimeEnded = Epoch2001.AddSeconds(BackupDatabase.Real(r, 6)).ToLocalTime(),
                    AllDay = BackupDatabase.Number(r, 7) != 0
                }));
            return events;
        }
    }
}
