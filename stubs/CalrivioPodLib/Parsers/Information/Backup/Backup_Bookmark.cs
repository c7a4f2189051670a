// Stand-in for the maker's device library and the device: reads the bookmarks table of a backup's Bookmarks.db.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    public class Backup_Bookmark
    {
        public string databasePath { get; set; }

        /// <summary>All rows, each with its children filled in (type 1 is a folder).</summary>
        public List<Bookmark> QueryBookmarks()
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            BackupDatabase.Read(databasePath,
                "SELECT id, parent, type, title, url, num_children FROM bookmarks ORDER BY parent, order_index, id",
                r =>
                {
                    Bookmark bookmark = new Bookmark();
                    bookmark.ID = (int)BackupDatabase.Number(r, 0);
                    bookmark.Key = bookmark.ID.ToString();
                    bookmark.Parent = (int)BackupDatabase.Number(r, 1);
                    bookmark.IsFolder = BackupDatabase.Number(r, 2) == 1;
                    bookmark.Name = BackupDatabase.Text(r, 3);
                    bookmark.Url = BackupDatabase.Text(r, 4);
                    bookmark.ChildrenCount = (int)BackupDatabase.Number(r, 5);
                    if (bookmark.ID != 0)
                        bookmark.ParentKeys.Add(bookmark.Parent.ToString());
                    bookmarks.Add(bookmark);
                });
            foreach (Bookmark bookmark in bookmarks)
                bookmark.Children = bookmarks.FindAll(b => b.ID != 0 && b.Parent == bookmark.ID);
            return bookmarks;
        }
    }
}
