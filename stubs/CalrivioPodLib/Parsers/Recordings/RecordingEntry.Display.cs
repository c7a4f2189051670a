// Stand-in for the maker's device library and the device: the texts a voice memo shows in a list (the recordings
// page binds Name, Time and Size), made from the memo's record.
using ToolsHelper.Tool;

namespace CalrivioPodLib.Parsers.Recordings
{
    public partial class RecordingEntry
    {
        /// <summary>The memo's file name.</summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(Path) ? "" : System.IO.Path.GetFileName(Path); }
        }

        /// <summary>The memo's length; empty while it is being recorded (Timelength -1).</summary>
        public string Time
        {
            get { return Timelength < 0 ? "" : Helpers.GetTimeString((long)Timelength, true); }
        }

        public string Size
        {
            get { return CommonTools.GetFileSizeString(Sizelength, 2); }
        }
    }
}
