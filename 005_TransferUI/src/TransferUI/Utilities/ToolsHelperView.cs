using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.CPod;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using TransferUI.Model;
using TransferUI.View.Windows;

namespace TransferUI.Utilities
{
    /// <summary>
    /// Helpers of the views and view models: program names and paths, dialogs, message windows,
    /// file filters and names, dates, sizes and durations.
    /// </summary>
    public static partial class ToolsHelperView
    {
        #region program

        /// <summary>
        /// Name of the running edition: the ProgramName setting of the program's configuration,
        /// else the name of the executable.
        /// </summary>
        public static string GetRunProgramName()
        {
            string programName = System.Configuration.ConfigurationManager.AppSettings["ProgramName"];
            if (string.IsNullOrEmpty(programName))
            {
                try
                {
                    programName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Get run program name error:" + ex.Message);
                    programName = "";
                }
            }
            return programName;
        }

        /// <summary>
        /// The product name shown to the user: the edition name of the register file, else the
        /// name the program runs under.
        /// </summary>
        public static string GetProductName()
        {
            string productName = "";
            try
            {
                productName = SoftwareInfo.getInstence().AppName;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get product name error:" + ex.Message);
            }
            if (string.IsNullOrEmpty(productName))
            {
                productName = SoftwareInfo.ProgramAppName;
            }
            return productName ?? "";
        }

        public static string GetWindowTitle()
        {
            return GetProductName();
        }

        /// <summary>
        /// The product as web addresses name it: lower case, without spaces and without the
        /// regional suffix of the edition.
        /// </summary>
        public static string GetURLProductName()
        {
            string name = SoftwareInfo.ProgramAppName;
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            name = name.ToLower().Replace(" ", "");
            int suffix = name.IndexOf('-');
            if (suffix > 0)
            {
                name = name.Substring(0, suffix);
            }
            return name;
        }

        /// <summary>
        /// The web site's domain code for the current language.
        /// </summary>
        public static string GetURLDomainName()
        {
            return GetURLDomainName(LanguageResManager.Culture);
        }

        /// <summary>
        /// The web site's domain code for a culture: jp, fr and de have their own sites, every
        /// other language uses com.
        /// </summary>
        public static string GetURLDomainName(string culture)
        {
            switch (culture)
            {
                case "ja-JP":
                    return "jp";
                case "fr-FR":
                    return "fr";
                case "de-DE":
                    return "de";
                default:
                    return "com";
            }
        }

        public static string GetStartupPath()
        {
            string startupPath = "";
            try
            {
                startupPath = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception)
            {
                startupPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            return startupPath;
        }

        /// <summary>
        /// The program's ini file, which holds the register and trial state of each edition.
        /// </summary>
        public static string GetSoftwareConfigFile()
        {
            return SoftwareInfo.getInstence().GetRegIniFilePath();
        }

        /// <summary>
        /// The folder of the device backups made by the media app.
        /// </summary>
        public static string GetBackupFolderPath()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(appData, "Apple Computer", "MobileSync", "Backup");
        }

        /// <summary>
        /// The media folder of the desktop media library.
        /// </summary>
        public static string ExportDefaultiTunesPath()
        {
            string iTunesFolder = "";
            try
            {
                iTunesFolder = CommonTools.iTunesFolderPath(CommonTools.FolderType.MusicFolder);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get iTunes folder error:" + ex.Message);
            }
            if (string.IsNullOrEmpty(iTunesFolder))
            {
                iTunesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
            }
            return Path.Combine(iTunesFolder, "iTunes Media");
        }

        #endregion

        #region device

        /// <summary>
        /// Whether the device keeps its media the way devices before iOS 5 do: every player that
        /// is no iOS device, and iOS devices below version 5.
        /// </summary>
        public static bool CheckIos5below(IPod ipod)
        {
            if (ipod == null || !ipod.DeviceInfo.IsIosDevice)
            {
                return true;
            }
            int major = 0;
            string version = ipod.DeviceInfo.Version;
            if (!string.IsNullOrEmpty(version))
            {
                int.TryParse(version.Split('.')[0], out major);
            }
            return major < 5;
        }

        /// <summary>
        /// An edition that serves one device at a time tells the user when more than one is
        /// connected.
        /// </summary>
        public static void CheckMultiDevice()
        {
            if (SoftwareInfo.getInstence().IsSupportMultiDevice)
            {
                return;
            }
            List<IPod> devices = CIPodManager.getInstence().GetAllCIPod();
            if (devices != null && devices.Count > 1)
            {
                OpenMessageWindow(string.Format(LanguageResManager.GetResourceValue("Message_MultiDevice_NotSupport"), GetProductName()));
            }
        }

        /// <summary>
        /// The node of the device's media that a media page lists.
        /// </summary>
        public static Nodes ConvertNodesEnumByName(MenuItemCategory category)
        {
            switch (category)
            {
                case MenuItemCategory.Movies:
                case MenuItemCategory.MusicVideos:
                case MenuItemCategory.HomeVideo:
                    return Nodes.MediaVideo;
                case MenuItemCategory.TVShows:
                    return Nodes.MediaVideoPodcast;
                case MenuItemCategory.RingTones:
                    return Nodes.MediaMovies;
                case MenuItemCategory.Podcasts:
                    return Nodes.MediaPodcast;
                case MenuItemCategory.iTunesU:
                    return Nodes.MediaiTunesU;
                case MenuItemCategory.AudioBooks:
                    return Nodes.MediaAudioBook;
                case MenuItemCategory.VoiceMemos:
                    return Nodes.MediaVoiceMemo;
                case MenuItemCategory.iBooks:
                    return Nodes.MediaBooks;
                case MenuItemCategory.CameraRoll:
                case MenuItemCategory.PhotoLibrary:
                case MenuItemCategory.MyAlbums:
                    return Nodes.photos;
                default:
                    return Nodes.MediaMusic;
            }
        }

        #endregion

        #region windows

        /// <summary>
        /// Shows a question or notice over the main window and returns whether the user answered
        /// yes/ok.
        /// </summary>
        public static bool OpenConfirmWindow(string content, ButtonType type)
        {
            ConfirmWindow confirmWindow = new ConfirmWindow(type, content);
            return ShowConfirmWindow(confirmWindow);
        }

        /// <summary>
        /// Shows a notice with its own title and a link text under the message.
        /// </summary>
        public static bool OpenConfirmWindow(string content, ButtonType type, string title, string linkText)
        {
            ConfirmWindow confirmWindow = new ConfirmWindow(type, content, linkText, "");
            if (!string.IsNullOrEmpty(title))
            {
                confirmWindow.window_Title.Text = title;
                confirmWindow.Title = title;
            }
            return ShowConfirmWindow(confirmWindow);
        }

        private static bool ShowConfirmWindow(ConfirmWindow confirmWindow)
        {
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner != null && owner.IsLoaded)
            {
                confirmWindow.Owner = owner;
                confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            confirmWindow.ShowDialog();
            return confirmWindow.Result;
        }

        /// <summary>
        /// The page's data is kept in iCloud (iCloud sync is on for it on the device), so it is not
        /// on the device to be read: say so, and that the sync has to be turned off first.
        /// </summary>
        public static void OpeniCloudWindow()
        {
            OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_Sync_Tips"));
        }

        public static void OpenMessageWindow(string message)
        {
            MessageWindow messageWindow = new MessageWindow(message);
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner != null && owner.IsLoaded)
            {
                messageWindow.Owner = owner;
                messageWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                messageWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            messageWindow.ShowDialog();
        }

        /// <summary>
        /// Opens an address (or a file) with the program the system gives it.
        /// </summary>
        public static void OpenWebPage(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// The shadow round the program's windows, stronger while the window is active.
        /// </summary>
        public static DropShadowEffect CreateDropShadowEffect(bool isActivated)
        {
            DropShadowEffect effect = new DropShadowEffect();
            effect.Color = Colors.Black;
            if (isActivated)
            {
                effect.BlurRadius = 8;
                effect.Opacity = 0.8;
            }
            else
            {
                effect.BlurRadius = 6;
                effect.Opacity = 0.6;
            }
            effect.ShadowDepth = 0;
            return effect;
        }

        /// <summary>
        /// Asks for one file; null when the user cancels.
        /// </summary>
        public static string FileChooseDialog(string filter)
        {
            string[] files = FileChooseDialog(filter, false);
            return files != null && files.Length > 0 ? files[0] : null;
        }

        /// <summary>
        /// Asks for files matching the filter; null when the user cancels.
        /// </summary>
        public static string[] FileChooseDialog(string filter, bool isMultiselect)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = filter;
            dialog.Multiselect = isMultiselect;
            dialog.CheckFileExists = true;
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                return dialog.FileNames;
            }
            return null;
        }

        /// <summary>
        /// Asks for a folder; an empty string when the user cancels.
        /// </summary>
        public static string folderDialog()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
            }
            return "";
        }

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Lets the desktop show the files just exported to it.
        /// </summary>
        public static void RefreshDeskTop()
        {
            const int SHCNE_ASSOCCHANGED = 0x08000000;
            const int SHCNF_IDLIST = 0x0000;
            try
            {
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Refresh desktop error:" + ex.Message);
            }
        }

        #endregion

        #region files

        /// <summary>
        /// The extensions a filter names, e.g. "Music|*.mp3;*.m4a" or "*.epub|*.pdf" give .mp3, .m4a,
        /// .epub and .pdf.
        /// </summary>
        private static List<string> GetFilterExtensions(string filter)
        {
            List<string> extensions = new List<string>();
            if (string.IsNullOrEmpty(filter))
            {
                return extensions;
            }
            foreach (string part in filter.Split('|', ';', ','))
            {
                string pattern = part.Trim();
                int star = pattern.LastIndexOf("*.");
                if (star < 0)
                {
                    continue;
                }
                string extension = pattern.Substring(star + 1).Trim(')', ' ').ToLower();
                if (extension.Length > 1 && extension != ".*" && !extensions.Contains(extension))
                {
                    extensions.Add(extension);
                }
            }
            return extensions;
        }

        /// <summary>
        /// The files among the dropped or chosen ones whose extension the filter allows.
        /// </summary>
        public static string[] FilterLegalImportFiles(string[] files, string filter)
        {
            if (files == null)
            {
                return new string[0];
            }
            List<string> extensions = GetFilterExtensions(filter);
            return files.Where(f => File.Exists(f) && extensions.Contains(Path.GetExtension(f).ToLower())).ToArray();
        }

        /// <summary>
        /// The open-file filter of the files a page takes, for the device's kind.
        /// </summary>
        public static string GetMediaFilter(MenuItemCategory category, bool isSupportVideo)
        {
            string supportCategory;
            switch (category)
            {
                case MenuItemCategory.Music:
                    supportCategory = "Category_Music";
                    break;
                case MenuItemCategory.Playlists:
                    supportCategory = "Category_Playlist";
                    break;
                case MenuItemCategory.Movies:
                    supportCategory = "Category_Movies";
                    break;
                case MenuItemCategory.MusicVideos:
                    supportCategory = "Category_MusicVideo";
                    break;
                case MenuItemCategory.TVShows:
                    supportCategory = "Category_TVShow";
                    break;
                case MenuItemCategory.HomeVideo:
                    supportCategory = "Category_HomeVideo";
                    break;
                case MenuItemCategory.Podcasts:
                    supportCategory = "Category_PodCasts";
                    break;
                case MenuItemCategory.RingTones:
                    supportCategory = "Category_Ringtone";
                    break;
                case MenuItemCategory.AudioBooks:
                    supportCategory = "Category_Audiobook";
                    break;
                case MenuItemCategory.iTunesU:
                    supportCategory = "Category_iTunesU";
                    break;
                case MenuItemCategory.iBooks:
                    supportCategory = "Category_iBooks";
                    break;
                case MenuItemCategory.Apps:
                    supportCategory = "Category_Applications";
                    break;
                case MenuItemCategory.VoiceMemos:
                    supportCategory = "Category_VoiceMemos";
                    break;
                case MenuItemCategory.Photos:
                case MenuItemCategory.CameraRoll:
                case MenuItemCategory.PhotoLibrary:
                case MenuItemCategory.PhotoShare:
                case MenuItemCategory.MyAlbums:
                    supportCategory = "Category_Photos";
                    break;
                default:
                    supportCategory = "Category_AllMedia";
                    break;
            }
            return CreateFileFilter(CommonTools.GetSupportFilterFile(supportCategory, isSupportVideo));
        }

        /// <summary>
        /// The open-file filter of everything that can be added to the device at once.
        /// </summary>
        public static string getAddContentFilter(bool isSupportVideo)
        {
            return CreateFileFilter(CommonTools.GetSupportFilterFile("Category_AllMedia", isSupportVideo));
        }

        private static string CreateFileFilter(string patterns)
        {
            string extensions = string.Join(";", GetFilterExtensions(patterns).Select(e => "*" + e));
            return string.Format("{0}({1})|{1}", LanguageResManager.GetResourceValue("Common_SupportFiles"), extensions);
        }

        /// <summary>
        /// A path in the folder for the name and extension that no file uses yet: name.ext, then
        /// name(1).ext, name(2).ext and so on.
        /// </summary>
        public static string GetNewFileName(string folder, string name, string extension)
        {
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            string path = Path.Combine(folder, name + extension);
            int index = 1;
            while (File.Exists(path) || Directory.Exists(path))
            {
                path = Path.Combine(folder, string.Format("{0}({1}){2}", name, index, extension));
                index++;
            }
            return path;
        }

        /// <summary>
        /// Whether the drive of the path has room for the given number of bytes; tells the user
        /// when it has not.
        /// </summary>
        public static bool CheckDriveFreeSpace(string path, long size)
        {
            try
            {
                string root = Path.GetPathRoot(Path.GetFullPath(path));
                DriveInfo drive = new DriveInfo(root);
                if (drive.AvailableFreeSpace > size)
                {
                    return true;
                }
                OpenMessageWindow(LanguageResManager.GetResourceValue("Message_NotEnoughSpace"));
                return false;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Check drive free space error:" + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Deletes the files and folders inside a folder, leaving the folder.
        /// </summary>
        public static void DeleteFolderFiles(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Delete file error:" + ex.Message);
                }
            }
            foreach (string directory in Directory.GetDirectories(folder))
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Delete folder error:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Creates the empty marker file a drag to the explorer carries; the main window's watcher
        /// learns the drop folder from where it lands.
        /// </summary>
        public static void CreateDragItemTempFile(string filePath)
        {
            using (FileStream stream = File.Create(filePath))
            {
            }
        }

        #endregion

        #region texts

        /// <summary>
        /// A size in bytes as text, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string GetFileSizeString(long size)
        {
            return GetFileSizeString(size, 2, true);
        }

        /// <summary>
        /// A size in bytes as text with the given decimals, with its unit or as the bare number.
        /// </summary>
        public static string GetFileSizeString(long size, int decimalPoints, bool isShowUnit)
        {
            string[] units = new string[] { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            if (unit == 0)
            {
                decimalPoints = 0;
            }
            string number = Math.Round(value, decimalPoints, MidpointRounding.AwayFromZero).ToString(CultureInfo.CurrentCulture);
            return isShowUnit ? number + " " + units[unit] : number;
        }

        /// <summary>
        /// A duration in seconds as h:mm:ss or m:ss.
        /// </summary>
        public static string GetTimeLength(object seconds)
        {
            return GetTimeLength(seconds, null);
        }

        /// <summary>
        /// A duration as h:mm:ss or m:ss; the parameter "ms" says the value is in milliseconds,
        /// else it is in seconds.
        /// </summary>
        public static string GetTimeLength(object value, object parameter)
        {
            double amount;
            if (value == null || !double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out amount))
            {
                return "";
            }
            if (parameter != null && parameter.ToString().ToLower() == "ms")
            {
                amount = amount / 1000;
            }
            TimeSpan time = TimeSpan.FromSeconds(Math.Floor(amount));
            if (time.TotalHours >= 1)
            {
                return string.Format("{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
            }
            return string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
        }

        /// <summary>
        /// A Unix time (seconds since 1970-01-01 UTC) in local time.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(long timeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>
        /// A Unix time as the device's clock shows it: UTC moved by the device's offset in seconds.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp1970(long timeStamp, long timeZoneOffset)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp + timeZoneOffset);
        }

        /// <summary>
        /// A time of the device's databases (seconds since 2001-01-01 UTC) in local time.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp2001(double timeStamp)
        {
            return new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>
        /// The date of a message thread as the list shows it: the time for today, "Yesterday", the
        /// weekday within the last week, else the short date.
        /// </summary>
        public static string ConvertDateTimeToDateText(DateTime date)
        {
            DateTime today = DateTime.Today;
            if (date.Date == today)
            {
                return date.ToString("t");
            }
            if (date.Date == today.AddDays(-1))
            {
                return LanguageResManager.GetResourceValue("Common_Yesterday");
            }
            if (date.Date > today.AddDays(-7) && date.Date < today)
            {
                return date.ToString("dddd");
            }
            return date.ToShortDateString();
        }

        /// <summary>
        /// The date and time of one message.
        /// </summary>
        public static string ConvertDateTimeToDateDetailedText(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        #endregion
    }
}
