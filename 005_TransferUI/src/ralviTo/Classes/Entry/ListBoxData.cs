/*
 * One entry of a genre, artist or album filter list: DisplayText keeps the raw value used for
 * matching tracks, DisplayValue the text shown (a placeholder such as "No Artist" for an empty
 * value), and IsSelected the state of its check box.
 */
namespace ralviTo.Classes.Entry
{
    public class ListBoxData
    {
        public bool IsSelected { get; set; }

        public string DisplayText { get; set; }

        public string DisplayValue { get; set; }
    }
}
