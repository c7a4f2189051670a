// Stand-in for the maker's device library and the device: one visited page of the browser history.
namespace CalrivioPodLib.Parsers.Information.Model
{
    public class SafariHistory
    {
        public string Title { get; set; }

        public string Url { get; set; }
    }
}
