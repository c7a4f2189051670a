// Stand-in for the maker's device library and the device: one row of Firefox's moz_bookmarks.
namespace CalrivioPodLib.Parsers.Information.Model
{
    public class FirefoxDBBookmark
    {
        public int Key { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public bool IsFolder { get; set; }
    }
}
