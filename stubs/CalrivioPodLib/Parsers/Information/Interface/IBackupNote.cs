// Stand-in for the maker's device library and the device: notes read from a backup's notes database.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Interface
{
    public interface IBackupNote
    {
        string databasePath { get; set; }

        /// <summary>Notes of notes.sqlite (iOS 8 and before).</summary>
        List<Note> QueryNotes();

        /// <summary>Notes of NoteStore.sqlite (iOS 9 and later).</summary>
        List<Note> QueryHightDBNotes();
    }
}
