// Stand-in for the maker's device library and the device: one browser bookmark or folder (Records/bookmarks.xml, or a row of a backup's Bookmarks.db).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalrivioPodLib.Parsers.Information.Model
{
    public class Bookmark
    {
        public Bookmark()
        {
            ParentKeys = new List<string>();
            Children = new List<Bookmark>();
        }

        /// <summary>A new key, unique among bookmarks.</summary>
        public static string GetBookmarkKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        public string Key { get; set; }

        /// <summary>Keys of the folders holding this one; empty for a top-level item.</summary>
        public List<string> ParentKeys { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public bool IsFolder { get; set; }

        /// <summary>Row id in a backup's Bookmarks.db (0 is the root folder).</summary>
        public int ID { get; set; }

        /// <summary>Row id of the parent folder in a backup's Bookmarks.db.</summary>
        public int Parent { get; set; }

        public int ChildrenCount { get; set; }

        [XmlIgnore]
        public List<Bookmark> Children { get; set; }
    }
}
