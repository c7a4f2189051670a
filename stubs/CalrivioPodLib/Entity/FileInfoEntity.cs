// Stand-in for the maker's device library and the device: a file or folder of the device or of a backup.
namespace CalrivioPodLib.Entity
{
    public class FileInfoEntity
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        /// <summary>The size as text, e.g. "1.25 MB".</summary>
        public string FileSize { get; set; }

        /// <summary>Last write time: nanoseconds since 1970 (UTC), as text.</summary>
        public string LastEditedTime { get; set; }
    }
}
