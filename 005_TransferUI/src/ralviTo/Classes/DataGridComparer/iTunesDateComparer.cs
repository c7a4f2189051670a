/*
 * Orders iTunes Track rows for a grid's custom sort: by play time when the type is 0, by size when
 * it is 1, and by case-insensitive name for any other value, in the requested direction. Compare
 * returns 0 for two tracks with equal values, so a track compares as equal to itself. A pair in
 * which either item is not a Track gives 0.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using iTunesAnalyze.Entity;
using System.ComponentModel;

namespace ralviTo.Classes.DataGridComparer
{
    public class iTunesDateComparer : IComparer
    {

        private ListSortDirection _direction;
        /// <summary>
        /// 0 selects Totaltime, 1 selects Size, and any other value selects Name.
        /// </summary>
        private int _customSortType;

        public iTunesDateComparer(ListSortDirection direction, int Type)
        {
            _direction = direction;
            _customSortType = Type;
        }

        // IComparer Members

        public int Compare(object x, object y)
        {
            int result = 0;

            if (x is Track && y is Track)
            {
                Track iTunesTrackOne = (Track)x;
                Track iTunesTrackTwo = (Track)y;

                long Number1 = 0;
                long Number2 = 0;
                if (_customSortType == 0)
                {
                    Number1 = iTunesTrackOne.Totaltime;
                    Number2 = iTunesTrackTwo.Totaltime;
                    result = SortDirection(Number1, Number2);
                }
                else if (_customSortType == 1)
                {
                    Number1 = iTunesTrackOne.Size;
                    Number2 = iTunesTrackTwo.Size;
                    result = SortDirection(Number1, Number2);
                }
                else
                {
                    String string1 = iTunesTrackOne.Name;
                    String string2 = iTunesTrackTwo.Name;
                    if (string.Compare(string1, string2, true) == 0)
                    {
                        result = 0;
                    }
                    else if (_direction == ListSortDirection.Ascending)
                    {
                        // Equal names give 0 above, just as equal numbers do in
                        // SortDirection, so ties are reported as 0.
                        if (string.Compare(string1, string2, true) >= 0)
                        {
                            result = 1;
                        }
                        else
                        {
                            result = -1;
                        }
                    }
                    else
                    {
                        // Descending reverses the test: "b" against "a" gives -1, "a" against "b"
                        // gives 1, and equal names give 0 above.
                        if (string.Compare(string1, string2, true) <= 0)
                        {
                            result = 1;
                        }
                        else
                        {
                            result = -1;
                        }
                    }
                }
            }
            else
            {
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Turns two numbers into 1 or -1 for the current direction. For example, 300 against 200
        /// gives 1 when ascending and -1 when descending, and equal values give 0 in both
        /// directions.
        /// </summary>
        private int SortDirection(long ComNumberOne, long ComNumberTwo)
        {
            if (ComNumberOne == ComNumberTwo)
            {
                return 0;
            }
            if (_direction == ListSortDirection.Ascending)
            {
                if (ComNumberOne >= ComNumberTwo)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (ComNumberOne <= ComNumberTwo)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

        }
    }
}
