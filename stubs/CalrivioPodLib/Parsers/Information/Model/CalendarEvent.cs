// Stand-in for the maker's device library and the device: one calendar event.
using System;
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Information.Model
{
    public class CalendarEvent
    {
        public CalendarEvent()
        {
            Alarms = new List<CalendarAlarm>();
        }

        public string Key { get; set; }

        public string RecordEntityName { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string Location { get; set; }

        public string Url { get; set; }

        public DateTime TimeStarted { get; set; }

        public DateTime TimeEnded { get; set; }

        public bool AllDay { get; set; }

        public List<CalendarAlarm> Alarms { get; set; }
    }
}
