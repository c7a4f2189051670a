// Stand-in for the maker's device library and the device: machine-level helpers of the library.
using System;
using System.Diagnostics;
using System.IO;

namespace CalrivioPodLib.Util
{
    public static class GlobalTools
    {
        /// <summary>The library's temporary folder under the user's local application data.</summary>
        public static string GetAppDataTempPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalrivioPodLib", "Temp");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Offset of the media app's signing patch that jailbroken devices need; a device folder needs none.
        /// </summary>
        public static int GetCigOffset()
        {
            return 0;
        }

        /// <summary>The file version of a file, or "" when it has none.</summary>
        public static string GetFileVersion(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return "";
            return FileVersionInfo.GetVersionInfo(path).FileVersion ?? "";
        }

        /// <summary>
        /// Version of the installed media app: the file version of iTunes.exe in the folder that
        /// MEDIA_APP_STANDIN_ROOT names, or "" when there is none.
        /// </summary>
        public static string GetiTunesVersion()
        {
            string root = Environment.GetEnvironmentVariable("MEDIA_APP_STANDIN_ROOT");
            if (string.IsNullOrEmpty(root))
                return "";
            return GetFileVersion(Path.Combine(root, "iTunes.exe"));
        }
    }
}
