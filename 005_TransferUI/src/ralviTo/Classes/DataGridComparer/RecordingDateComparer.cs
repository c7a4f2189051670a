/*
 * Orders voice memo rows for the recordings grid's custom sort: by length when the type is 0 and by
 * size when it is 1, in the requested direction. A pair in which either item is not a memo gives 0.
 */
using System.Collections;
using System.ComponentModel;
using CalrivioPodLib.Parsers.Recordings;

namespace ralviTo.Classes.DataGridComparer
{
    public class RecordingDateComparer : IComparer
    {
        private ListSortDirection _direction;
        /// <summary>
        /// 0 selects Timelength, 1 selects Sizelength.
        /// </summary>
        private int _customSortType;

        public RecordingDateComparer(ListSortDirection direction, int Type)
        {
            _direction = direction;
            _customSortType = Type;
        }

        public int Compare(object x, object y)
        {
            RecordingEntry recordOne = x as RecordingEntry;
            RecordingEntry recordTwo = y as RecordingEntry;
            if (recordOne == null || recordTwo == null)
            {
                return 0;
            }
            int result;
            if (_customSortType == 1)
            {
                result = recordOne.Sizelength.CompareTo(recordTwo.Sizelength);
            }
            else
            {
                result = recordOne.Timelength.CompareTo(recordTwo.Timelength);
            }
            return _direction == ListSortDirection.Ascending ? result : -result;
        }
    }
}
