// Stand-in for the maker's device library and the device: reads bookmarks from a copy of Firefox's places.sqlite.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Backup;

namespace CalrivioPodLib.Parsers.Information.Model
{
    public class FirefoxBookmarkDbReader
    {
        private readonly string _databasePath;

        public FirefoxBookmarkDbReader(string databasePath)
        {
            _databasePath = databasePath;
        }

        /// <summary>The top folders (menu, toolbar, other bookmarks …): the children of the root row.</summary>
        public List<FirefoxDBBookmark> GetRootBookmarks()
        {
            return Query("SELECT b.id, b.type, b.title, p.url FROM moz_bookmarks b LEFT JOIN moz_places p ON p.id = b.fk WHERE b.parent = (SELECT id FROM moz_bookmarks WHERE parent = 0 ORDER BY id LIMIT 1) ORDER BY b.position", -1);
        }

        public List<FirefoxDBBookmark> GetFolderBookmarks(int folderId)
        {
            return Query("SELECT b.id, b.type, b.title, p.url FROM moz_bookmarks b LEFT JOIN moz_places p ON p.id = b.fk WHERE b.parent = @parent ORDER BY b.position", folderId);
        }

        private List<FirefoxDBBookmark> Query(string sql, int parent)
        {
            List<FirefoxDBBookmark> list = new List<FirefoxDBBookmark>();
            using (System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + _databasePath + ";Read Only=True"))
            {
                connection.Open();
                using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("@parent", parent);
                    using (System.Data.SQLite.SQLiteDataReader r = command.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            long type = BackupDatabase.Number(r, 1);
                            // type 1 is a bookmark, 2 a folder, 3 a separator (skipped).
                            if (type == 3)
                                continue;
                            list.Add(new FirefoxDBBookmark
                            {
                                Key = (int)BackupDatabase.Number(r, 0),
                                IsFolder = type == 2,
                                Name = BackupDatabase.Text(r, 2),
                                Url = BackupDatabase.Text(r, 3)
                            });
                        }
                    }
                }
            }
            return list;
        }
    }
}
