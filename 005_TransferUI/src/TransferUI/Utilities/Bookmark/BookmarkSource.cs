/*
 * Plain data classes for a bookmarks document. A root holds a checksum, a version and three named
 * root folders, and each folder holds a list of entries that can nest recursively. DataMember
 * Order fixes the member order for data-contract serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TransferUI.Utilities.Bookmark
{
    public class ChromeRootBookmark
    {
        [DataMember(Order = 0)]
        public string checksum { get; set; }
        [DataMember(Order = 1)]
        public rootsData roots { get; set; }
        [DataMember(Order = 2)]
        public string version { get; set; }
    }
    public class rootsData
    {
        [DataMember(Order = 0)]
        public ChromeBookmark bookmark_bar { get; set; }
        [DataMember(Order = 1)]
        public ChromeBookmark other { get; set; }
        [DataMember(Order = 2)]
        public ChromeBookmark synced { get; set; }
    }

    [DataContract]
    public class ChromeBookmark
    {
        /// <summary>
        /// Optional, so a root folder can come with no children list at all.
        /// </summary>
        [DataMember(Order = 0, IsRequired = false)]
        public List<ChromeData> children { get; set; }
        [DataMember(Order = 1)]
        public string date_added { get; set; }
        [DataMember(Order = 2)]
        public string date_modified { get; set; }
        [DataMember(Order = 3)]
        public string id { get; set; }
        [DataMember(Order = 4)]
        public string name { get; set; }
        [DataMember(Order = 5)]
        public string type { get; set; }
    }
    [DataContract]
    public class ChromeData
    {
        /// <summary>
        /// Recursive: a child folder nests more ChromeData entries. Being optional, the list can be
        /// absent on url entries.
        /// </summary>
        [DataMember(Order = 0, IsRequired = false)]
        public List<ChromeData> children { get; set; }
        [DataMember(Order = 1)]
        public string date_added { get; set; }
        /// <summary>
        /// Child ids are numeric here, while ChromeBookmark.id is a string.
        /// </summary>
        [DataMember(Order = 2)]
        public int id { get; set; }
        [DataMember(Order = 3)]
        public string name { get; set; }
        [DataMember(Order = 4)]
        public string type { get; set; }
        /// <summary>
        /// Optional, so folder entries can omit it.
        /// </summary>
        [DataMember(Order = 5, IsRequired = false)]
        public string url { get; set; }
    }
}
