// Stand-in for the maker's device library and the device: reads the notes of a backup's notes database
// (the tables 002_BackupLibrary merges: ZNOTE/ZNOTEBODY, or ZICCLOUDSYNCINGOBJECT of NoteStore.sqlite).
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    public class Backup_Note : IBackupNote
    {
        public string databasePath { get; set; }

        public List<Note> QueryNotes()
        {
            List<Note> notes = new List<Note>();
            BackupDatabase.Read(databasePath,
                "SELECT n.Z_PK, n.ZTITLE, n.ZCREATIONDATE, n.ZMODIFICATIONDATE, b.ZCONTENT FROM ZNOTE n LEFT JOIN ZNOTEBODY b ON b.ZOWNER = n.Z_PK ORDER BY n.Z_PK",
                r => notes.Add(new Note
                {
                    NoteKey = BackupDatabase.Text(r, 0),
                    Subject = BackupDatabase.Text(r, 1),
                    CreatedDate = (long)BackupDatabase.Real(r, 2),
                    ModifiedDate = (long)BackupDatabase.Real(r, 3),
                    Content = BackupDatabase.Text(r, 4)
                }));
            return notes;
        }

        /// <summary>The note body of NoteStore.sqlite is not rebuilt: a note's text is its stored snippet.</summary>
        public List<Note> QueryHightDBNotes()
        {
            List<Note> notes = new List<Note>();
            BackupDatabase.Read(databasePath,
                "SELECT Z_PK, ZTITLE1, ZCREATIONDATE1, ZMODIFICATIONDATE1, ZSNIPPET FROM ZICCLOUDSYNCINGOBJECT WHERE ZTITLE1 IS NOT NULL ORDER BY Z_PK",
                r => notes.Add(new Note
                {
                    NoteKey = BackupDatabase.Text(r, 0),
                    Subject = BackupDatabase.Text(r, 1),
                    CreatedDate = (long)BackupDatabase.Real(r, 2),
                    ModifiedDate = (long)BackupDatabase.Real(r, 3),
                    Content = BackupDatabase.Text(r, 4)
                }));
            return notes;
        }
    }
}
