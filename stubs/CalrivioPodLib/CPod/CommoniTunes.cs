// Stand-in for the maker's device library: the computer's media library as the library hands it to the pages,
// read once through 003_iTunesAnalyze (ParseLibrary over the library file UtilTool finds) and read again on reload.
using System.IO;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;

namespace CalrivioPodLib.CPod
{
    public class CommoniTunes
    {
        private static CommoniTunes _instence;
        private static readonly object _lock = new object();

        private Library _library;

        /// <summary>The library read last; null when there is none on this computer.</summary>
        public Library Library
        {
            get { return _library; }
        }

        /// <summary>True when the library file could not be read.</summary>
        public bool IsDamage { get; private set; }

        /// <summary>The shared instance; reload reads the library file again.</summary>
        public static CommoniTunes getInstence(bool reload)
        {
            lock (_lock)
            {
                if (_instence == null)
                {
                    _instence = new CommoniTunes();
                    _instence.Load();
                }
                else if (reload)
                {
                    _instence.Load();
                }
                return _instence;
            }
        }

        private void Load()
        {
            string itlPath = UtilTool.GetiTunesLibraryItlFilePath();
            if (string.IsNullOrEmpty(itlPath) || !File.Exists(itlPath))
            {
                _library = null;
                IsDamage = false;
                return;
            }
            ParseLibrary parser = new ParseLibrary();
            _library = parser.parse(new FileInfo(itlPath));
            IsDamage = parser.IsItlDamage;
        }
    }
}
