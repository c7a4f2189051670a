// Stand-in for the maker's device library and the device: reads the browser history of a backup,
// from History.db (history_items/history_visits) or from an XML History.plist.
using System.Collections.Generic;
using System.Xml;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    public class Backup_SafariHistory : IBackupSafariHistory
    {
        public string databasePath { get; set; }

        public List<SafariHistory> QuerySafariHistory(bool isDatabase)
        {
            List<SafariHistory> list = new List<SafariHistory>();
            if (isDatabase)
            {
                BackupDatabase.Read(databasePath,
                    "SELECT i.url, (SELECT v.title FROM history_visits v WHERE v.history_item = i.id ORDER BY v.visit_time DESC LIMIT 1) FROM history_items i ORDER BY i.id",
                    r => list.Add(new SafariHistory { Url = BackupDatabase.Text(r, 0), Title = BackupDatabase.Text(r, 1) }));
                return list;
            }
            // WebHistoryDates: an array of dicts whose empty key holds the url and "title" the title.
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(databasePath);
            foreach (XmlNode dict in document.SelectNodes("/plist/dict/array/dict"))
            {
                SafariHistory history = new SafariHistory { Url = "", Title = "" };
                XmlNodeList children = dict.ChildNodes;
                for (int i = 0; i + 1 < children.Count; i++)
                {
                    if (children[i].Name != "key")
                        continue;
                    if (children[i].InnerText == "")
                        history.Url = children[i + 1].InnerText;
                    else if (children[i].InnerText == "title")
                        history.Title = children[i + 1].InnerText;
                }
                list.Add(history);
            }
            return list;
        }
    }
}
