// Stand-in for the maker's device library and the device: one voice memo of the device (Records/recordings.xml);
// its file lies at Path, relative to the device folder.
namespace CalrivioPodLib.Parsers.Recordings
{
    public partial class RecordingEntry
    {
        public int Z_PK { get; set; }

        public string Path { get; set; }

        /// <summary>Length in seconds; -1 while the memo is being recorded.</summary>
        public double Timelength { get; set; }

        /// <summary>Size in bytes.</summary>
        public long Sizelength { get; set; }
    }
}
