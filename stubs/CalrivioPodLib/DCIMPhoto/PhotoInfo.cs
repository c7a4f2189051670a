// Stand-in for the maker's device library and the device: one camera-roll file (under DCIM/ of the device folder).
namespace CalrivioPodLib.DCIMPhoto
{
    public class PhotoInfo
    {
        public string PhotoName { get; set; }

        /// <summary>Full path of the file.</summary>
        public string PhotoPath { get; set; }

        public long PhotoSize { get; set; }

        /// <summary>Upper-case extension without the dot (JPG, PNG, MOV…).</summary>
        public string PhotoType { get; set; }

        /// <summary>Last change, in seconds since 1970.</summary>
        public long PhotoUpdateTime { get; set; }
    }
}
