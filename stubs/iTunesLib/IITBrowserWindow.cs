// Stand-in for the media app's COM automation (iTunesLib): the app's main window.
namespace iTunesLib
{
    public interface IITBrowserWindow
    {
        bool Maximized { get; set; }
        bool Minimized { get; set; }
        bool Visible { get; set; }
        bool Zoomed { get; set; }
    }
}
