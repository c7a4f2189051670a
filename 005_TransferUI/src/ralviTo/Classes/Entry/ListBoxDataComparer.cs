/*
 * Treats two filter entries as the same when they show the same text, so an empty and a missing
 * value, both shown with one placeholder, give a single entry.
 */
using System.Collections.Generic;

namespace ralviTo.Classes.Entry
{
    public class ListBoxDataComparer : IEqualityComparer<ListBoxData>
    {
        public bool Equals(ListBoxData x, ListBoxData y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return string.Equals(x.DisplayValue, y.DisplayValue);
        }

        public int GetHashCode(ListBoxData obj)
        {
            return obj == null || obj.DisplayValue == null ? 0 : obj.DisplayValue.GetHashCode();
        }
    }
}
