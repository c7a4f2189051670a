// Stand-in for the maker's device library and the device: the browser bookmarks of a device.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Interface
{
    public interface IServiceBookmark
    {
        IPod devicePod { get; set; }

        List<Bookmark> QueryBookmarks();

        void InsertBookmarks(List<Bookmark> bookmarks);

        void ModifyBookmarks(List<Bookmark> bookmarks);

        void DeleteBookmarks(List<Bookmark> bookmarks);

        /// <summary>True when the bookmarks are on the device rather than in the cloud (always here).</summary>
        bool CheckBookmarkValid();
    }
}
