// Stand-in for the maker's device library and the device: browser history read from a backup.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information.Interface
{
    public interface IBackupSafariHistory
    {
        string databasePath { get; set; }

        /// <summary>isDatabase: the file is History.db; otherwise it is the XML History.plist.</summary>
        List<SafariHistory> QuerySafariHistory(bool isDatabase);
    }
}
