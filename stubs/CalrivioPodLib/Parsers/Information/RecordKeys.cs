// Stand-in for the maker's device library and the device: new record keys for the device folder's record lists.
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Information
{
    internal static class RecordKeys
    {
        /// <summary>One more than the largest numeric key in use (1 for none).</summary>
        public static int Next(IEnumerable<string> keys)
        {
            int max = 0;
            foreach (string key in keys)
            {
                int value;
                if (int.TryParse(key, out value) && value > max)
                    max = value;
            }
            return max + 1;
        }
    }
}
