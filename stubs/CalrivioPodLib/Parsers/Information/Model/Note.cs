// Stand-in for the maker's device library and the device: one note (Records/notes.xml, or a row of a backup's notes database).
using System;

namespace CalrivioPodLib.Parsers.Information.Model
{
    public class Note
    {
        public string NoteKey { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateModified { get; set; }

        /// <summary>Creation time in seconds since 2001 (as a backup's notes database keeps it).</summary>
        public long CreatedDate { get; set; }

        /// <summary>Modification time in seconds since 2001.</summary>
        public long ModifiedDate { get; set; }
    }
}
