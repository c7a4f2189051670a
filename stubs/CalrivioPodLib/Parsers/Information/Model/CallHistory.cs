// Stand-in for the maker's device library and the device: one call of a backup's call history.
using System;

namespace CalrivioPodLib.Parsers.Information.Model
{
    public class CallHistory
    {
        public string Key { get; set; }

        public string Number { get; set; }

        public DateTime CallTime { get; set; }

        /// <summary>Length of the call in seconds.</summary>
        public long Duration { get; set; }

        public bool IsOutgoing { get; set; }

        public bool IsAnswered { get; set; }
    }
}
