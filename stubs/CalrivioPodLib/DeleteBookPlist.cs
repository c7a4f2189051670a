// Stand-in for the maker's device library and the device: removes books from the device's book records and from
// its book list (Books/Books.plist, the entries' "Persistent ID").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CalrivioPodLib.Parsers.iTunesDB;
using Claunia.PropertyList;

namespace CalrivioPodLib
{
    public class DeleteBookPlist
    {
        private const string BookListPath = "Books/Books.plist";

        private readonly IPod _pod;

        public DeleteBookPlist(IPod pod)
        {
            _pod = pod;
        }

        /// <summary>Removes the books whose ids (hexadecimal) are given, with their files and their book list entries.</summary>
        public void DeletePlistItem(List<string> bookIds)
        {
            foreach (string id in bookIds)
            {
                long dbId;
                if (!long.TryParse(id, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dbId))
                    continue;
                Track book = _pod.Tracks.FindByDBId(dbId);
                if (book != null)
                    _pod.TracksRemove(book);
            }
            RemoveFromBookList(bookIds);
        }

        private void RemoveFromBookList(List<string> bookIds)
        {
            FileInfo file = new FileInfo(DeviceFolder.FullPath(_pod.DeviceRoot, BookListPath));
            if (!file.Exists)
                return;
            NSDictionary list = PropertyListParser.Parse(file) as NSDictionary;
            NSArray books = list == null ? null : list.ObjectForKey("Books") as NSArray;
            if (books == null)
                return;
            for (int i = books.Count - 1; i >= 0; i--)
            {
                NSDictionary entry = books.ObjectAtIndex(i) as NSDictionary;
                NSObject id = entry == null ? null : entry.ObjectForKey("Persistent ID");
                if (id != null && bookIds.Exists(b => string.Equals(b, id.ToString(), StringComparison.OrdinalIgnoreCase)))
                    books.RemoveAt(i);
            }
            file.Delete();
            BinaryPropertyListWriter.Write(file, list);
        }
    }
}
