// Stand-in for the maker's device library and the device: one voicemail (Records/voicemails.xml or a backup's voicemail.db row).
namespace CalrivioPodLib.Parsers.Information.Interface
{
    public class VoiceMail
    {
        public string RemoteUid { get; set; }

        public string Sender { get; set; }

        /// <summary>Seconds since 1970.</summary>
        public long Date { get; set; }

        /// <summary>Seconds.</summary>
        public double Duration { get; set; }

        /// <summary>"2" heard, "3" new.</summary>
        public string Flags { get; set; }

        public string FileName { get; set; }

        /// <summary>Audio file: relative to the device root in the device's records, a full path once read.</summary>
        public string FilePath { get; set; }

        public long FileSize { get; set; }
    }
}
