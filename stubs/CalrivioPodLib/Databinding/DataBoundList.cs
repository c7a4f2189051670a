// Stand-in for the maker's device library and the device: a list of device records that views bind to.
using System.Collections.Generic;

namespace CalrivioPodLib.Databinding
{
    public class DataBoundList<T> : List<T>
    {
        public DataBoundList()
        {
        }

        public DataBoundList(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
