// Stand-in for the maker's device library and the device: voicemails read from a backup's voicemail database.
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Information.Interface
{
    public interface IBackupVoiceMail
    {
        string databasePath { get; set; }

        List<VoiceMail> QueryVoicemail();
    }
}
