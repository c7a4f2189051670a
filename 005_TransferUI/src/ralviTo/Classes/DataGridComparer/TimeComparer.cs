/*
 * Orders device track rows for a grid's custom sort: by play time when the type is 0 and by file
 * size when it is 1, in the requested direction. A pair in which either item is not a track gives 0.
 */
using System.Collections;
using System.ComponentModel;
using CalrivioPodLib.Parsers.iTunesDB;

namespace ralviTo.Classes.DataGridComparer
{
    public class TimeComparer : IComparer
    {
        private ListSortDirection _direction;
        /// <summary>
        /// 0 selects the play time, 1 the size.
        /// </summary>
        private int _customSortType;

        public TimeComparer(ListSortDirection direction, int Type)
        {
            _direction = direction;
            _customSortType = Type;
        }

        public int Compare(object x, object y)
        {
            Track trackOne = x as Track;
            Track trackTwo = y as Track;
            if (trackOne == null || trackTwo == null)
            {
                return 0;
            }
            int result;
            if (_customSortType == 1)
            {
                result = trackOne.Size.CompareTo(trackTwo.Size);
            }
            else
            {
                result = trackOne.LengthMilliSeconds.CompareTo(trackTwo.LengthMilliSeconds);
            }
            return _direction == ListSortDirection.Ascending ? result : -result;
        }
    }
}
