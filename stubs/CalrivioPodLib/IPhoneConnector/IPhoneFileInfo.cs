// Stand-in for the maker's device library and the device: one item of a device folder listing.
namespace IPhoneConnector
{
    public class IPhoneFileInfo
    {
        public string Name { get; set; }

        /// <summary>Device path, '/'-separated from the device root.</summary>
        public string Path { get; set; }

        public long Size { get; set; }

        public FileType Type { get; set; }

        /// <summary>Last write time: nanoseconds since 1970 (UTC).</summary>
        public long LastEdited { get; set; }

        /// <summary>Creation time: nanoseconds since 1970 (UTC).</summary>
        public long BirthTime { get; set; }

        /// <summary>The item's icon picture (for an app), or null.</summary>
        public byte[] Icon { get; set; }

        public string AppKey { get; set; }
    }
}
