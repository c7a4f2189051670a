// Stand-in for the maker's device library and the device: one alarm of a calendar event.
namespace CalrivioPodLib.Parsers.Information.Model
{
    public class CalendarAlarm
    {
        public string Description { get; set; }
    }
}
