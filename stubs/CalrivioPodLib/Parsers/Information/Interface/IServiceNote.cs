// Stand-in for the maker's device library and the device: the notes of a device.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Interface
{
    public interface IServiceNote
    {
        IPod devicePod { get; set; }

        List<Note> QueryNotes();

        void InsertNotes(List<Note> notes);

        void ModifyNotes(List<Note> notes);

        void DeleteNotes(List<Note> notes);

        /// <summary>True when the device keeps its notes in the cloud (this stand-in's devices never do).</summary>
        bool CheckNoteValid();
    }
}
