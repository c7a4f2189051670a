// Stand-in for the maker's device library and the device: removes books from the device's book records.
using System.Collections.Generic;
using System.Globalization;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib
{
    public class DeleteBookPlist
    {
        private readonly IPod _pod;

        public DeleteBookPlist(IPod pod)
        {
            _pod = pod;
        }

        /// <summary>Removes the books whose ids (hexadecimal) are given, with their files.</summary>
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
        }
    }
}
