// Stand-in for the maker's device library and the device: one item of a device folder listing.
using System;

namespace IPhoneConnector
{
    public class IPhoneFileInfo
    {
        public string Name { get; set; }

        /// <summary>Device path, '/'-separated from the device root.</summary>
        public string Path { get; set; }

        public long Size { get; set; }

        public FileType Type { get; set; }

        public DateTime LastEdited { get; set; }

        public DateTime BirthTime { get; set; }

        public object Icon { get; set; }

        public string AppKey { get; set; }
    }
}
