// Stand-in for the media app's COM automation (iTunesLib): the main window's state (no window is shown).
namespace iTunesLib
{
    internal class BrowserWindowObject : IITBrowserWindow
    {
        private bool _maximized;
        private bool _minimized;

        public bool Maximized
        {
            get { return _maximized; }
            set
            {
                _maximized = value;
                if (value)
                {
                    _minimized = false;
                }
            }
        }

        public bool Minimized
        {
            get { return _minimized; }
            set
            {
                _minimized = value;
                if (value)
                {
                    _maximized = false;
                }
            }
        }

        public bool Visible { get; set; } = true;

        public bool Zoomed { get; set; }
    }
}
