/*
 * Collects static helpers for a Windows desktop tool: finding a media program's install and
 * support folders through the registry, building the tool's per-user folder tree, and mapping
 * media category names to wildcard filter lists. GetAPPDATAPath is the root that most path helpers
 * build on. It resolves the roaming data folder, appends SoftwareInfo.RunIncName and a normalized
 * program name, and creates the folder, so each caller of it touches the disk. iTunesFolderPath
 * and OpenRegistryPath feed the install checks and the DLL path lookups, which fall back from
 * registry values to fixed Common Files locations. Other members wrap WMI service queries, INI
 * reads, signer checks, MD5 hashing, drive space checks, Win32 user enumeration and quiet msi
 * installs. Many of them catch exceptions, log them through LogMessager, and return an empty
 * string, false or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Plist;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;






namespace ToolsHelper.Tool
{
    /// <summary>
    /// CommonTools provide static method.
    /// </summary>
    public static class CommonTools
    {
        /// <summary>
        /// Selects which folder iTunesFolderPath resolves; each value reads a different registry
        /// location, and only MusicFolder and ProgramFolder check that the resulting folder exists.
        /// </summary>
        public enum FolderType
        {
            MusicFolder,
            ProgramFolder,
            AppSupportFolder,
            DeviceSupportFolder
        }

        /// <summary>
        /// get available path
        /// </summary>
        /// <param name="DestFilePath"></param>
        /// <returns></returns>
        public static string GetAvailablePath(string DestFilePath)
        {
            // Returns DestFilePath unchanged when no file exists there; otherwise it adds or
            // renumbers a trailing "(n)" on the base name until a free name is found, e.g.
            // report.txt taken gives report(1).txt, then report(2).txt. Only files are tested, so
            // a folder with the same name does not count as taken.
            string AvailableFilePath = DestFilePath;
            int Count = 0;
            string FileDir = Path.GetDirectoryName(DestFilePath);
            string FileName = Path.GetFileNameWithoutExtension(DestFilePath);
            string FileExt = Path.GetExtension(DestFilePath);
            // Matches a parenthesised run of digits at the very end of the base name, such as the
            // "(1)" in "report(1)".
            Regex regex = new Regex("\\([\\d]*\\)$");
            while (true)
            {
                // The candidate is rebuilt from the directory, the current base name and the
                // extension on every pass; the loop ends only when it names no existing file.
                AvailableFilePath = Path.Combine(FileDir, string.Format("{0}{1}", FileName, FileExt));
                if (!File.Exists(AvailableFilePath))
                    break;
                // Count rises by one per rejected candidate, so the suffix tracks how many names
                // were tried rather than the number already in the name: with "report(5).txt"
                // taken, the next try is "report(1).txt".
                Count++;
                Match match = regex.Match(FileName);
                // Index 0 means either no match or a base name that is only "(n)"; both get a new
                // suffix appended instead of renumbered, so a taken "(3)" becomes "(3)(1)".
                if (match.Index > 0)
                {
                    FileName = Regex.Replace(FileName, "(?<=\\()([\\d]*)(?=\\)$)", Count.ToString());
                    AvailableFilePath = string.Format("{0}{1}", FileName, FileExt);
                }
                else
                {
                    FileName = string.Format("{0}({1})", FileName, Count);
                    AvailableFilePath = string.Format("{0}{1}", FileName, FileExt);
                }
            }
            return AvailableFilePath;
        }

        /// <summary>
        /// KillAirSyncProcess
        /// </summary>
        public static void KillAirSyncProcess()
        {
            try
            {
                // Ends every process named ATH. An exception from any Kill leaves the loop at that
                // process and is logged; processes already killed stay ended.
                Process[] Prs = Process.GetProcessesByName("ATH");
                if (Prs == null || Prs.Count() <= 0)
                {
                    return;
                }
                foreach (Process oneProcess in Prs)
                    oneProcess.Kill();
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                    LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// GetFileSizeString
        /// </summary>
        /// <param name="fileSizeBytes"></param>
        /// <param name="decimalPoints"></param>
        /// <returns></returns>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints)
        {

            // Picks one unit by thresholds: under 1024 bytes prints whole bytes with no space,
            // e.g. "512B"; above 1024 MB prints GB; above 1024 KB prints MB; everything else
            // prints KB. Sizes of exactly 1024 KB or 1024 MB stay in the smaller unit, so 1048576
            // bytes gives "1024 KB".
            double mbSpace = fileSizeBytes / 1048576.0;
            double kbSpace = fileSizeBytes / 1024.0;

            if (fileSizeBytes < 1024)
            {
                return string.Format("{0}B", fileSizeBytes);
            }
            else if (mbSpace > 1024)
            {
                // The GB value uses one decimal place and banker's rounding whatever decimalPoints
                // is: 1.25 GB gives 1.2, and exactly 5 GB prints "5 GB" because a whole double
                // formats without decimals. The decimal separator follows the current culture.
                double gbspace = fileSizeBytes / 1073741824.0;
                double outgbspace = Math.Round(gbspace, 1, MidpointRounding.ToEven);
                return string.Concat(outgbspace, " GB");
            }
            else if (kbSpace > 1024)
            {
                // MB and KB round half away from zero to decimalPoints places, e.g. 1572864 bytes
                // is 1.5 MB and with 0 places prints "2 MB". A negative decimalPoints, or one
                // above 15, makes Math.Round throw ArgumentOutOfRangeException.
                double outmbspace = Math.Round(mbSpace, decimalPoints, MidpointRounding.AwayFromZero);
                return string.Concat(outmbspace, " MB");
            }
            else
            {
                // Example: 1536 bytes gives kbSpace 1.5, which prints "1.5 KB" with decimalPoints
                // of 1 or more and "2 KB" with 0.
                double outmbspace = Math.Round(kbSpace, decimalPoints, MidpointRounding.AwayFromZero);
                return string.Concat(outmbspace.ToString(), " KB");
            }
        }


        /// <summary>
        /// GetSettingPath
        /// </summary>
        /// <returns></returns>
        public static string GetExportSettingConfig()
        {
            // Builds the settings file path inside a "Configue" folder under GetAPPDATAPath,
            // creating the folder but not the file.
            string strSettingPath = "";
            string appDataPath = CommonTools.GetAPPDATAPath();
            strSettingPath = Path.Combine(appDataPath, "Configue");
            // If GetAPPDATAPath returned empty, Path.Combine yields the relative "Configue", so
            // the folder is created under the current working directory.
            if (!Directory.Exists(strSettingPath))
            {
                Directory.CreateDirectory(strSettingPath);
            }
            strSettingPath = Path.Combine(strSettingPath, "Settings.plist");
            return strSettingPath;
        }

        /// <summary>
        /// itunes folder path
        /// </summary>
        /// <param name="foldertype">FolderType</param>
        /// <returns>folder path</returns>
        public static string iTunesFolderPath(FolderType foldertype)
        {
            // An empty builder doubles as the failure result: each branch that finds nothing
            // leaves or resets it to empty, so callers test the returned string with
            // IsNullOrEmpty.
            StringBuilder folderPath = new StringBuilder();
            if (foldertype == FolderType.MusicFolder)
            {
                // OpenRegistryPath expects the leading backslash given here. If the key or its
                // Personal value is missing, the calls below throw and this branch has no catch,
                // so the exception reaches the caller.
                RegistryKey rootKeyOfMusicPath = CommonTools.OpenRegistryPath(Registry.CurrentUser, "\\software\\microsoft\\windows\\currentversion\\explorer\\shell folders");
                string mypath = rootKeyOfMusicPath.GetValue("Personal").ToString();
                rootKeyOfMusicPath.Close();
                if (!string.IsNullOrEmpty(mypath))
                {
                    // Derives the music folder from the documents folder by text replacement, e.g.
                    // C:\Users\a\Documents becomes C:\Users\a\Music; when that folder is missing,
                    // the older layout with My Music inside the documents folder is tried instead.
                    string tryMusicPath = mypath.Replace("Documents", "Music");
                    if (Directory.Exists(tryMusicPath))
                    {
                        mypath = tryMusicPath;
                        folderPath.Append(mypath + "\\iTunes");
                    }
                    else
                    {
                        folderPath.Append(mypath);
                        folderPath.Append("\\My Music\\iTunes");
                    }
                    // Whichever candidate was built is returned only if it exists on disk.
                    if (!Directory.Exists(folderPath.ToString()))
                    {
                        folderPath = new StringBuilder();
                    }
                }
            }
            else if (foldertype == FolderType.ProgramFolder)
            {
                string path = "";
                try
                {
                    // The default value of this command key holds the program's launch command
                    // line; registry failures here are caught, logged and treated as not found.
                    RegistryKey rootKeyOfProgress = CommonTools.OpenRegistryPath(Registry.ClassesRoot, "\\applications\\iTunes.exe\\shell\\open\\command");
                    path = (string)rootKeyOfProgress.GetValue("");
                    rootKeyOfProgress.Close();
                }
                catch (Exception ex)
                {
                    path = "";
                    LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
                if (!string.IsNullOrEmpty(path))
                {
                    // Strips the quotes and cuts at the last backslash to keep the directory, e.g.
                    // "C:\P\app.exe" "%1" becomes C:\P\app.exe %1 and then C:\P.
                    path = path.Replace("\"", "");
                    if (path.Contains("\\"))
                    {
                        path = path.Substring(0, path.LastIndexOf("\\"));
                    }
                }

                // Directory.Exists is false for an empty path, so a missing registry value also
                // ends with an empty result.
                if (Directory.Exists(path))
                {
                    folderPath.Append(path);
                }
                else
                {
                    folderPath = new StringBuilder();
                }
            }
            else if (foldertype == FolderType.AppSupportFolder)
            {
                // Registry.GetValue yields null when the key or value is absent, and appending
                // null adds nothing, so a missing entry gives an empty string. Unlike the branches
                // above, this one does not check that the folder exists.
                folderPath.Append((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Application Support", "InstallDir", null));

            }
            else if (foldertype == FolderType.DeviceSupportFolder)
            {
                // The first value name is preferred, and the second is read only when the first is
                // missing or empty. GetDigitalSignatureDllPath treats these same values as either
                // a folder or a DLL file.
                string dllFolder = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "iTunesMobileDeviceDLL", null);
                if (string.IsNullOrEmpty(dllFolder))
                {
                    dllFolder = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support\Shared", "MobileDeviceDLL", null);
                }
                folderPath.Append(dllFolder);
            }
            return folderPath.ToString();
        }

        /// <summary>
        /// open registry path.
        /// </summary>
        /// <param name="root">search the root</param>
        /// <param name="s">path</param>
        /// <returns></returns>
        internal static RegistryKey OpenRegistryPath(RegistryKey root, string s)
        {
            // s must start with a separator, which is dropped, and gets a trailing one so every
            // segment ends in a backslash: "\a\b" becomes "a\b\", and the loop opens a, then b
            // under it. A null or empty s throws here, before the null-root check.
            s = s.Remove(0, 1) + "\\";
            if (root == null)
            {
                LogMessager.WriteInfo("Open registry failed!");
                return root;
            }
            // start remembers the caller's root so it is never closed here. Each intermediate key
            // this method opened is closed once its child is open, and the caller owns the
            // returned key and must close it.
            RegistryKey start = root;
            while (s.IndexOf("\\") != -1)
            {
                // OpenSubKey opens read-only and returns null for a missing segment. When the
                // missing segment is not the last, the next pass calls OpenSubKey on null and
                // throws; when it is the last, null is returned.
                RegistryKey next = root.OpenSubKey(s.Substring(0, s.IndexOf("\\")));
                if (root != start)
                {
                    root.Close();
                }
                root = next;
                s = s.Remove(0, s.IndexOf("\\") + 1);
            }
            return root;
        }

        /// <summary>
        /// ReadPlistConfigFile
        /// </summary>
        /// <param name="settingPath"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ReadExportSettingConfig(string settingPath)
        {
            // Returns null for an empty path, a missing file, a read that throws, or content whose
            // root is not a Dictionary<string, object>. Every case except the last writes a log
            // line.
            Dictionary<string, object> dicResult = null;
            if (string.IsNullOrEmpty(settingPath))
            {
                LogMessager.WriteInfo("Setting Path Is Null.");
                return null;
            }
            if (!File.Exists(settingPath))
            {
                LogMessager.WriteInfo("Setting Path Not Exist.");
                return null;
            }
            object objPlistSettingContent = null;
            try
            {
                // Any exception from PListReadWrite.readPlist is swallowed after a log line, so
                // callers only see null.
                objPlistSettingContent = PListReadWrite.readPlist(settingPath);
            }
            catch
            {
                LogMessager.WriteInfo("Read Setting Config Is Error");
                objPlistSettingContent = null;
            }
            if (objPlistSettingContent != null)
            {
                dicResult = objPlistSettingContent as Dictionary<string, object>;
            }
            return dicResult;
        }

        /// <summary>
        /// get support filter  file.
        /// </summary>
        /// <param name="category">category</param>
        /// <param name="DeviceSupportVideo">DeviceSupportVideo</param>
        /// <returns>support</returns>
        public static string GetSupportFilterFile(string category, bool DeviceSupportVideo)
        {
            // When SoftwareInfo.IsConvertMedia() is true, the lists below add further formats such
            // as wav, wma, mkv and avi. Otherwise GetSupportFile supplies the narrower list, and
            // its two out flags are dropped.
            string strFilter = "";
            bool bVideo = false;
            bool bAudio = false;
            if (SoftwareInfo.IsConvertMedia())
            {
                // Categories match by exact, case-sensitive string; any other value, null
                // included, falls to the empty default. Each filter is a list of wildcard patterns
                // separated by semicolons and ending in one.
                switch (category)
                {
                    case "Category_AllMedia":
                        // With DeviceSupportVideo false, the video formats are left out of the
                        // all-media list.
                        if (DeviceSupportVideo)
                        {
                            strFilter = "*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;*.mp4;*.m4v;*.mov;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;*.wav;*.wma;*.rm;*.mdi;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                        }
                        else
                        {
                            strFilter = "*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;*.wav;*.wma;*.rm;*.mdi;";
                        }
                        break;
                    case "Category_Music":
                        strFilter = "*.mp3;*.m4a;*.m4b;*.m4r;*.wav;*.wma;*.rm;*.mdi;*.m4p;";
                        break;
                    case "Category_Playlist":
                        strFilter = "*.mp3;*.m4a;*.m4b;*.m4r;*.wav;*.wma;*.rm;*.mdi;*.m4p;";
                        break;
                    case "Category_Movies":
                    case "Category_MusicVideo":
                    case "Category_TVShow":
                    case "Category_HomeVideo":
                        strFilter = "*.mp4;*.m4v;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                        break;
                    case "Category_PodCasts":
                        // For podcasts, the video flag chooses between the broad list and just
                        // three formats.
                        if (DeviceSupportVideo)
                        {
                            strFilter = "*.mp3;*.m4a;*.m4v;*.rm;*.wma;*.wav;*mdi;*.wmv;*.mkv;*.flv;";
                        }
                        else
                        {
                            strFilter = "*.mp3;*.m4a;*.m4v;";
                        }
                        break;
                    case "Category_Ringtone":
                        strFilter = "*.m4r;*.mp3;*.m4a;*.wav;*.wma;*.rm;*.mdi;";
                        break;
                    case "Category_Audiobook":
                        strFilter = "*.mp3;*.m4b;*.m4a;*.wav;*.wma;*.rm;*mdi;*.m4p;";
                        break;
                    case "Category_iTunesU":
                        strFilter = "*.mp3;*.m4v;*.mp4;*.m4a;*.wma;*.wav;*mdi;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                        break;
                    case "Category_iBooks":
                        strFilter = "*.epub;*.pdf;";
                        break;
                    case "Category_Applications":
                        strFilter = "*.ipa;*.pxl;";
                        break;
                    case "Category_VoiceMemos":
                        strFilter = "*.m4a;";
                        break;
                    case "Category_Photos":
                        strFilter = "*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;";
                        break;
                    default:
                        strFilter = "";
                        break;
                }
            }
            else
            {
                strFilter = GetSupportFile(category, out bVideo, out bAudio, DeviceSupportVideo);
            }
            return strFilter;
        }

        /// <summary>
        /// get support file type.
        /// </summary>
        /// <param name="category">category</param>
        /// <param name="SupportVideo">SupportVideo</param>
        /// <param name="SupportAudio">SupportAudio</param>
        /// <param name="DeviceSupportVideo">DeviceSupportVideo</param>
        /// <returns>type</returns>
        public static string GetSupportFile(string category, out bool SupportVideo, out bool SupportAudio, bool DeviceSupportVideo)
        {
            // Returns the narrower pattern list for a category and reports through SupportVideo
            // and SupportAudio whether it takes video and audio. C# definite assignment requires
            // every case, the default included, to set both out flags.
            string fileType = "";
            switch (category)
            {
                case "Category_AllMedia":
                    if (DeviceSupportVideo)
                    {
                        fileType = "*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;*.mp4;*.m4v;*.mov;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;";
                    }
                    else
                    {
                        fileType = "*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;*.epub;*.pdf;*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;*.ipa;*.pxl;";
                    }
                    // All-media reports both flags true even when DeviceSupportVideo has removed
                    // the video formats from the list.
                    SupportVideo = true;
                    SupportAudio = true;
                    break;
                case "Category_Music"://audo
                    fileType = "*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_Playlist"://audo
                    fileType = "*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_Movies":
                case "Category_MusicVideo":
                case "Category_TVShow":
                case "Category_HomeVideo"://video
                    fileType = "*.mp4;*.m4v;*.mov;";
                    SupportVideo = true;
                    SupportAudio = false;
                    break;
                case "Category_PodCasts"://both
                    // Without device video support, podcasts shrink to mp3 only and report audio
                    // alone.
                    if (DeviceSupportVideo)
                    {
                        fileType = "*.mp3;*.m4a;*.m4v;";
                        SupportVideo = true;
                        SupportAudio = true;
                    }
                    else
                    {
                        fileType = "*.mp3;";
                        SupportVideo = false;
                        SupportAudio = true;
                    }
                    break;
                case "Category_Ringtone"://audio.
                    fileType = "*.m4r;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_Audiobook"://audio.
                    fileType = "*.mp3;*.m4b;*.m4a;*.m4p";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_iTunesU"://both.
                    fileType = "*.mp3;*.m4v;*.mp4;";
                    SupportVideo = true;
                    SupportAudio = true;
                    break;
                case "Category_iBooks"://pdf.
                    fileType = "*.epub;*.pdf;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                case "Category_Applications":
                    fileType = "*.ipa;*.pxl;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                case "Category_VoiceMemos":
                    fileType = "*.m4a;";
                    SupportVideo = false;
                    SupportAudio = true;
                    break;
                case "Category_Photos":
                    fileType = "*.png;*.jpg;*.gif;*.jpeg;*.gif;*.bmp;*.tiff;";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
                default:
                    fileType = "";
                    SupportVideo = false;
                    SupportAudio = false;
                    break;
            }
            return fileType;
        }


        /// <summary>
        /// get convert file type.
        /// </summary>
        /// <param name="category">category</param>
        /// <returns>type</returns>
        public static string GetConvertFile(string category)
        {
            // Gives a second pattern list per category and ignores device video support. There are
            // no cases for books, applications, voice memos or photos, so those fall to the empty
            // default.
            string fileType = "";
            switch (category)
            {
                case "Category_AllMedia":
                    fileType = "*.wav;*.wma;*.rm;*.mdi;*.mov;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                    break;
                case "Category_Music"://audo
                    fileType = "*.wav;*.wma;*.rm;*.mdi;";
                    break;
                case "Category_Playlist"://audo
                    fileType = "*.wav;*.wma;*.rm;*.mdi;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                    break;
                case "Category_Movies":
                case "Category_MusicVideo":
                case "Category_TVShow":
                case "Category_HomeVideo"://video
                    fileType = "*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;";
                    break;
                case "Category_PodCasts"://both
                    fileType = "*.rm;*.wav;*.wma;*mdi;*.wmv;*.mkv;*.flv;";
                    break;
                case "Category_Ringtone"://audio.
                    fileType = "*.mp3;*.m4a;*.wav;*.wma;*.rm;*.mdi;";
                    break;
                case "Category_Audiobook"://audio.
                    fileType = "*.wav;*.wma;*.rm;*mdi;";
                    break;
                case "Category_iTunesU"://both.
                    fileType = ("*.m4a;*.wav;*.wma;*mdi;*.mov;*.rm;*.wmv;*.rmvb;*.mkv;*.avi;*.flv;");
                    break;
                default:
                    fileType = "";
                    break;
            }
            return fileType;
        }

        /// <summary>
        /// Returns the folder from GetRegisterIniFolderPath, creating it again if needed. When no
        /// app data path exists that folder is an empty string, and Directory.CreateDirectory
        /// rejects an empty path with an ArgumentException.
        /// </summary>
        public static string GetRegisterFolderPath()
        {
            string folder = GetRegisterIniFolderPath();
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }
        /// <summary>
        /// GetRegisterIniFolderPath
        /// </summary>
        /// <returns></returns>
        public static string GetRegisterIniFolderPath()
        {
            // Builds <app data path>\<RunIncName>Config, e.g. a RunIncName of X gives XConfig, and
            // creates it when missing. Returns an empty string when GetAPPDATAPath found nothing.
            string appDataPath = CommonTools.GetAPPDATAPath();
            string folder = "";
            if (!string.IsNullOrEmpty(appDataPath))
            {
                folder = Path.Combine(appDataPath, string.Format("{0}Config",SoftwareInfo.RunIncName));
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            return folder;
        }

        /// <summary>
        /// enum system type
        /// </summary>
        public enum SystemOSEnum
        {
            /// <summary>
            /// Unknown is the result for every version GetSystemVersion does not list, including
            /// any Windows NT release newer than 6.1.
            /// </summary>
            Unknown,
            WinXP,
            WinVista,
            Win7,
            Win2000,
            Win2003,
            WinNT351,
            WinNT40,
            //Win95 Win98 WinMe
            Win95,
            /// <summary>
            /// Chosen only for the Win32Windows platform with minor version 10 and build 2222.
            /// </summary>
            Win98_2,
            Win98,
            WinMe
        }

        /// <summary>
        /// get system version
        /// </summary>
        /// <returns></returns>
        public static SystemOSEnum GetSystemVersion()
        {
            // Environment.OSVersion can report 6.2 on Windows 8 and later for applications without
            // a compatibility manifest, and that version maps to Unknown here.
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;
            SystemOSEnum systemOSEnum = SystemOSEnum.Unknown;
            switch (os.Platform)
            {
                case PlatformID.Win32NT:
                    // NT family: major.minor pairs 5.1, 6.0, 6.1, 5.0 and 5.2 map to XP, Vista, 7,
                    // 2000 and 2003; any major 4 is NT 4.0 and any major 3 is NT 3.51.
                    if (vs.Major == 5 && vs.Minor == 1)
                    {
                        systemOSEnum = SystemOSEnum.WinXP;
                    }
                    else if (vs.Major == 6 && vs.Minor == 0)
                    {
                        systemOSEnum = SystemOSEnum.WinVista;
                    }
                    else if (vs.Major == 6 && vs.Minor == 1)
                    {
                        systemOSEnum = SystemOSEnum.Win7;
                    }
                    else if (vs.Major == 5 && vs.Minor == 0)
                    {
                        systemOSEnum = SystemOSEnum.Win2000;
                    }
                    else if (vs.Major == 5 && vs.Minor == 2)
                    {
                        systemOSEnum = SystemOSEnum.Win2003;
                    }
                    else if (vs.Major == 4)
                    {
                        systemOSEnum = SystemOSEnum.WinNT40;
                    }
                    else if (vs.Major == 3)
                    {
                        systemOSEnum = SystemOSEnum.WinNT351;
                    }
                    else
                    {
                        systemOSEnum = SystemOSEnum.Unknown;
                    }
                    break;
                case PlatformID.Win32Windows:
                    // The Win32Windows family is told apart by minor version alone: 0, 10 and 90.
                    if (vs.Minor == 0)
                    {
                        systemOSEnum = SystemOSEnum.Win95;
                    }
                    else if (vs.Minor == 10)
                    {
                        if (vs.Build == 2222)
                        {
                            systemOSEnum = SystemOSEnum.Win98_2;
                        }
                        else
                        {
                            systemOSEnum = SystemOSEnum.Win98;
                        }
                    }
                    else if (vs.Minor == 90)
                    {
                        systemOSEnum = SystemOSEnum.WinMe;
                    }
                    else
                    {
                        systemOSEnum = SystemOSEnum.Unknown;
                    }
                    break;
                default:
                    systemOSEnum = SystemOSEnum.Unknown;
                    break;

            }
            return systemOSEnum;
        }

        /// <summary>
        /// get app data temporary path.
        /// </summary>
        /// <returns>tempath</returns>
        public static string GetAppDataTempPath()
        {
            // Returns <app data path>\Backup and creates it. When GetAPPDATAPath is empty, the
            // empty string is returned unchanged rather than a relative folder.
            string appPath = GetAPPDATAPath();
            if (!string.IsNullOrEmpty(appPath))
            {
                appPath = Path.Combine(appPath, "Backup");
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }
            }
            return appPath;
        }

        /// <summary>
        /// check itunes install
        /// </summary>
        /// <returns>true or false</returns>
        public static bool CheckiTunesInstall()
        {
            bool isInstalled = false;

            // First source is a registry entry under the local machine hive whose path value must
            // name an existing file.
            Register register = new Register("SOFTWARE\\Apple Computer, Inc.\\iPod\\RegisteredApps\\4", RegDomain.LocalMachine);
            string striTunesPath = null;
            if (register.IsSubKeyExist())
            {
                // The path value is read only when the name value exists; without it, the fallback
                // below decides.
                if (register.IsRegeditKeyExist("name"))
                {
                    string strProName = (string)register.ReadRegeditKey("name");
                    striTunesPath = (string)register.ReadRegeditKey("path");
                }
            }
            if (!string.IsNullOrEmpty(striTunesPath) && File.Exists(striTunesPath))
            {
                isInstalled = true;
            }
            else
            {
                LogMessager.WriteInfo("Get iTunes failed bu normal and tring to get iTunes by iTunesFolderPath method.");
                // Fallback: the launch-command lookup in iTunesFolderPath. It succeeds when the
                // program's folder exists, which is a looser test than the file check above.
                striTunesPath = iTunesFolderPath(FolderType.ProgramFolder);
                if (!string.IsNullOrEmpty(striTunesPath) && Directory.Exists(striTunesPath))
                {
                    isInstalled = true;
                }
            }
            LogMessager.WriteInfo(string.Format("CheckiTunesInstall end Result:{0}", isInstalled));
            return isInstalled;
        }

        /// <summary>
        /// GetServiceDetail
        /// </summary>
        /// <param name="ServiceName">ServiceName</param>
        /// <param name="ServiceExsit">ServiceExsit</param>
        /// <param name="RunStatus">RunStatus</param>
        /// <returns>PathName</returns>
        public static string GetServiceDetail(string ServiceName, out bool ServiceExsit, out bool RunStatus)
        {
            string sPathName = "";
            // Backslashes and single quotes are escaped because WQL string literals use backslash
            // escapes, e.g. a display name A'B becomes A\'B inside the quoted literal.
            string safeServiceName = (ServiceName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            // Matches on DisplayName, not on the short service Name; a null ServiceName searches
            // for an empty display name.
            string queryServices = string.Format("Select StartName,Name,Description,PathName,StartMode,Started from Win32_Service where DisplayName='{0}'", safeServiceName);
            ManagementObjectSearcher searchServices = null;
            try
            {
                searchServices = new ManagementObjectSearcher(queryServices);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                searchServices = null;
            }

            LogMessager.WriteInfo("ManagementObjectSearcher instantiation success!");
            string Name = "";
            // Both out flags start false, so the early return below and the normal return leave
            // them set.
            ServiceExsit = false;
            RunStatus = false;
            if (searchServices != null)
            {

                ManagementObjectCollection collectionServices = null;
                try
                {
                    // Get runs the WMI query. On failure it logs, disposes the searcher and
                    // returns the empty path with both flags false.
                    collectionServices = searchServices.Get();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteDebug(string.Format("call searcher.Get() exception, resion is {0}", ex.Message));
                    searchServices.Dispose();
                    return sPathName;
                }
                LogMessager.WriteInfo("Searcher Get - ManagementObjectCollection Count:" + collectionServices.Count);
                if (collectionServices != null && collectionServices.Count > 0)
                {
                    // The using disposes each ManagementObject when the loop moves past it or
                    // breaks.
                    foreach (ManagementObject service in collectionServices)
                    using (service)
                    {
                        LogMessager.WriteInfo("Is to traverse the collection-searchObject");
                        try
                        {
                            Name = service["Name"] != null ? service["Name"].ToString() : "";
                        }
                        catch
                        {
                            Name = "";
                        }
                        LogMessager.WriteInfo("ManagementObject Name:" + Name);
                        try
                        {
                            sPathName = service["PathName"] != null ? service["PathName"].ToString() : "";
                        }
                        catch
                        {
                            sPathName = "";
                        }
                        LogMessager.WriteInfo("ManagementObject PathName:" + sPathName);

                        // Only a service with a non-empty PathName counts as existing. The loop
                        // stops at the first such service, so with several matches the first
                        // decides both path and run status. If no match has a path, the result is
                        // empty.
                        if (!string.IsNullOrEmpty(sPathName))
                        {
                            ServiceExsit = true;
                            // PathName:"D:\WorkTest\test.exe" 
                            if (sPathName.StartsWith("\""))
                            {
                                // Strips one leading quote here and, below, the last quote,
                                // leaving the bare executable path for a fully quoted value.
                                sPathName = sPathName.Remove(0, 1);
                            }
                            if (sPathName.EndsWith("\""))
                            {
                                sPathName = sPathName.Remove(sPathName.LastIndexOf("\""), 1);
                            }
                            LogMessager.WriteInfo("New PathName:" + sPathName);
                            if (service["Started"] != null)
                            {
                                try
                                {
                                    // Started is a WMI boolean turned into RunStatus; a conversion
                                    // that succeeds and one that fails both end the search.
                                    RunStatus = Convert.ToBoolean(service["Started"]);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                                    break;
                                }
                            }
                            else
                            {
                                RunStatus = false;
                                break;
                            }
                        }

                    }
                }

                // Disposes the results and the searcher once the loop is done.
                collectionServices.Dispose();
                searchServices.Dispose();
            }
            return sPathName;
        }



        /// <summary>
        /// CheckIOS5iTunesSupport
        /// </summary>
        /// <returns>true or false</returns>
        public static bool CheckIOS5iTunesSupport()
        {

            // Reads the file version of iTunes.dll in the folder found by iTunesFolderPath; no
            // folder, no DLL or an empty version string gives false.
            string itunesFolderPath = iTunesFolderPath(FolderType.ProgramFolder);
            FileVersionInfo FileInfo = null;
            if (!string.IsNullOrEmpty(itunesFolderPath) && Directory.Exists(itunesFolderPath))
            {
                string itunesdllPath = "";
                itunesdllPath = Path.Combine(itunesFolderPath, "iTunes.dll");
                if (!string.IsNullOrEmpty(itunesdllPath) && File.Exists(itunesdllPath))
                {
                    FileInfo = FileVersionInfo.GetVersionInfo(itunesdllPath);
                }
            }

            if (FileInfo == null || string.IsNullOrEmpty(FileInfo.FileVersion))
            {
                return false;
            }

            // The Version constructor needs dotted numbers; a FileVersion string with extra text
            // throws FormatException, which this method does not catch.
            Version itunesVer = new Version(FileInfo.FileVersion);
            Version nMinVersion = new Version("10.5.0.1");

            bool isSupport = false;
            if (itunesVer > nMinVersion)
            {
                isSupport = true;
            }
            return isSupport;
        }

        /// <summary>
        /// GetIniValue
        /// </summary>
        /// <param name="filePath">INI file path</param>
        /// <param name="Section">Section</param>
        /// <param name="keyStr">Key</param>
        public static string GetIniValue(string filePath, string Section, string keyStr)
        {
            // Returns an empty string when the file is missing. Otherwise it reads Section/keyStr
            // with GetPrivateProfileString, whose null default also yields an empty string for an
            // absent key.
            string rStr = "";
            if (File.Exists(filePath))
            {
                StringBuilder temp = null;
                int size = 0;

                // The SoftData key, compared by its enum name, gets a 1000-character buffer and
                // all others 250. GetPrivateProfileString truncates longer values to at most size
                // - 1 characters. A null keyStr throws here.
                if (keyStr.Equals(RegKeyEnum.SoftData.ToString()))
                {
                    size = 1000;
                }
                else
                {
                    size = 250;
                }


                temp = new StringBuilder(size);


                Win32API.GetPrivateProfileString(Section, keyStr, null, temp, size, filePath);
                rStr = temp.ToString();
            }

            return rStr;
        }

        /// <summary>
        /// get name of signer.
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="SignerName">signer name</param>
        /// <returns>true or false</returns>
        public static bool GetNameOfSigner(string filePath, string SignerName)
        {
            // CreateFromSignedFile reads the signer certificate of a signed file. The match is an
            // ordinal, case-sensitive substring test on the subject, so "Inc" matches any subject
            // that contains it. An unsigned or missing file throws, which is logged and gives
            // false.
            bool isSignerMatched = false;
            try
            {
                var cert = X509Certificate.CreateFromSignedFile(filePath);
                string strSubject = cert.Subject;
                if (strSubject.Contains(SignerName))
                {
                    isSignerMatched = true;
                }
                else
                {
                    LogMessager.WriteInfo(string.Concat("File Path:", filePath, "\r\nSigner:", SignerName, "\r\nSigned not equal."));
                    isSignerMatched = false;
                }
                return isSignerMatched;

            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return isSignerMatched;
        }


        /// <summary>
        /// get digital signature
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <returns>dic--signatures</returns>
        private static Dictionary<string, string> GetDigitalSignature(string filePath)
        {
            // Returns null for a missing file; otherwise a dictionary of the subject's key=value
            // parts split on commas. Each part splits at its first equals sign only, and pieces
            // without one, such as the tail of a quoted value that contains a comma, are skipped.
            Dictionary<string, string> dicSignature = null;
            if (File.Exists(filePath))
            {
                dicSignature = new Dictionary<string, string>();
                var cert = X509Certificate.CreateFromSignedFile(filePath);
                string strSubject = cert.Subject;//OU=Apple IPS,O="Apple Computer, Inc.",C=US,S=California,L=Cupertino,CN=Apple Mobile Device Helper
                string[] arSubject = strSubject.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                string[] keyStr = null;
                foreach (string Str in arSubject)
                {
                    keyStr = Str.Split(new char[] { '=' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
                    if (keyStr.Length == 2)
                    {
                        // Add throws ArgumentException on a repeated key, e.g. a subject with two
                        // OU entries; that exception, and the one CreateFromSignedFile throws for
                        // an unsigned file, are not caught here.
                        dicSignature.Add(keyStr[0], keyStr[1]);
                    }
                }
            }
            return dicSignature;
        }


        /// <summary>
        /// get the digital signature of file
        /// </summary>
        public static void GetDigitalSignatureDllPath(out string iTunesMobileDeviceDllPath, out string AirTrafficHostDllPath, out string iTunesDllPath)
        {
            // All three outputs start empty; iTunesDllPath stays empty unless the program folder
            // is found at the end.
            iTunesMobileDeviceDllPath = "";
            AirTrafficHostDllPath = "";
            iTunesDllPath = "";

            Register deviceSupportRegister = new Register("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support\\Shared", RegDomain.LocalMachine);
            Register appSupportRegister = new Register("SOFTWARE\\Apple Inc.\\Apple Application Support", RegDomain.LocalMachine);
            bool bFind64App = false;
            // Stage one reads the device-support registry value, preferring iTunesMobileDeviceDLL
            // over MobileDeviceDLL. bFind64App records whether this stage or the Common Files
            // stage below produced a path.
            if (deviceSupportRegister.IsSubKeyExist())
            {
                string dllFolder = "";
                if (deviceSupportRegister.IsRegeditKeyExist("iTunesMobileDeviceDLL"))
                {
                    dllFolder = (string)deviceSupportRegister.ReadRegeditKey("iTunesMobileDeviceDLL");
                }
                else if (deviceSupportRegister.IsRegeditKeyExist("MobileDeviceDLL"))
                {
                    dllFolder = (string)deviceSupportRegister.ReadRegeditKey("MobileDeviceDLL");
                }
                if (!string.IsNullOrEmpty(dllFolder))
                {
                    //check file exist.
                    if (Directory.Exists(dllFolder))
                    {
                        // A folder value gets both DLL names appended, and their existence is not
                        // checked in this case.
                        iTunesMobileDeviceDllPath = Path.Combine(dllFolder, "iTunesMobileDevice.dll");
                        AirTrafficHostDllPath = Path.Combine(dllFolder, "AirTrafficHost.dll");
                        bFind64App = true;
                    }
                    else if (File.Exists(dllFolder))
                    {
                        // A file value is used as is, with AirTrafficHost.dll expected beside it,
                        // e.g. C:\D\iTunesMobileDevice.dll gives C:\D\AirTrafficHost.dll. A name
                        // ending in iTunesMobileDevice.dll also ends in MobileDevice.dll, so the
                        // first test takes it.
                        if (dllFolder.EndsWith("iTunesMobileDevice.dll"))
                        {
                            iTunesMobileDeviceDllPath = dllFolder;
                            AirTrafficHostDllPath = Path.Combine(dllFolder.Remove(dllFolder.LastIndexOf("\\")), "AirTrafficHost.dll");
                            bFind64App = true;
                        }
                        else if (dllFolder.EndsWith("MobileDevice.dll"))
                        {
                            iTunesMobileDeviceDllPath = dllFolder;
                            AirTrafficHostDllPath = Path.Combine(dllFolder.Remove(dllFolder.LastIndexOf("\\")), "AirTrafficHost.dll");
                            bFind64App = true;
                        }
                        else
                        {
                            LogMessager.WriteInfo("iTunesMobileDevice.dll Digital Signature False.");
                            bFind64App = false;
                        }
                    }
                    else
                    {
                        bFind64App = false;
                    }
                }
                else
                {
                    LogMessager.WriteInfo("DllFolder(iTunesMobileDevice/MobileDevice) not find.");
                }
            }
            if (!bFind64App)
            {
                // Stage two runs only when stage one found nothing. It uses the Common Files
                // folder, the x86 variable when Win32API.Is64Bit reports true, and a fixed default
                // path on drive C when the variable is unset.
                string programFilesPath = null;
                //64 bit?
                if(Win32API.Is64Bit())
                {
                    programFilesPath = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                    if (programFilesPath == null)
                    {
                        programFilesPath = @"C:\Program Files (x86)\Common Files";
                    }
                }
                else
                {
                    programFilesPath = Environment.GetEnvironmentVariable("CommonProgramFiles");
                    if (programFilesPath == null)
                    {
                        programFilesPath = @"C:\Program Files\Common Files";
                    }
                }
                iTunesMobileDeviceDllPath = Path.Combine(programFilesPath, @"Apple\Mobile Device Support\bin\iTunesMobileDevice.dll");
                AirTrafficHostDllPath = Path.Combine(programFilesPath, @"Apple\Mobile Device Support\bin\AirTrafficHost.dll");
                // Only the first DLL is checked here. When it is absent, that path moves to the
                // application's base directory, while the AirTrafficHost path keeps the Common
                // Files location whether or not the file exists.
                if (File.Exists(iTunesMobileDeviceDllPath))
                {
                    bFind64App = true;
                }
                //32bit
                if (!bFind64App)
                {
                    iTunesMobileDeviceDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iTunesMobileDevice.dll");
                    AirTrafficHostDllPath = Path.Combine(programFilesPath, @"Apple\Mobile Device Support\bin\AirTrafficHost.dll");
                }
            }
            // iTunesDllPath comes from the program folder whatever the stages above found.
            string itunesFolderPath = iTunesFolderPath(FolderType.ProgramFolder);
            if (!string.IsNullOrEmpty(itunesFolderPath) && Directory.Exists(itunesFolderPath))
            {
                iTunesDllPath = Path.Combine(itunesFolderPath, "iTunes.dll");
            }
        }

        /// <summary>
        /// get local save app path.
        /// </summary>
        /// <returns></returns>
        public static string GetAPPDATAPath()
        {
            // Resolves the roaming data folder by three fallbacks: the .NET special folder, then
            // the AppData value under the current user's Shell Folders key, then an AppData folder
            // created inside the documents folder. The result is extended to
            // <base>\<RunIncName>\<program name> and created; an empty string comes back only when
            // all three fail.
            string appDataPath = "";
            //1.
            try
            {
                // GetFolderPath returns an empty string when the folder is unavailable, so the
                // empty checks below, not only this catch, drive the fallbacks.
                appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + ex.Message);
                appDataPath = "";
            }
            //2.--win7 folder(Users\{UserName}\AppData\Roaming)
            if (string.IsNullOrEmpty(appDataPath))
            {
                try
                {
                    Register register = new Register("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders\\", RegDomain.CurrentUser);
                    if (register.IsSubKeyExist())
                    {
                        object objAppData = register.ReadRegeditKey("AppData");
                        // Any exception in this step is caught and leaves the path empty for the
                        // next fallback.
                        appDataPath = objAppData.ToString();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Register FolderPath Error," + ex.Message);
                    appDataPath = "";
                }
            }
            //3.- xp AppData   Users\{UserName}\AppData\Roaming
            if (string.IsNullOrEmpty(appDataPath))
            {
                // Last resort: an AppData folder inside the documents folder, created when the
                // documents folder exists.
                string strDocumentTempPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Directory.Exists(strDocumentTempPath))
                {
                    strDocumentTempPath = Path.Combine(strDocumentTempPath, "AppData");
                    if (!Directory.Exists(strDocumentTempPath))
                    {
                        Directory.CreateDirectory(strDocumentTempPath);
                    }
                    appDataPath = strDocumentTempPath;
                }
            }
            if (!string.IsNullOrEmpty(appDataPath))
            {
                appDataPath = Path.Combine(appDataPath, SoftwareInfo.RunIncName);
                string Appname = "";
                try
                {
                    // The program name is FriendlyName up to its first dot, e.g. "Tool.vshost.exe"
                    // gives "Tool". A name starting with a dot yields an empty name, and the data
                    // path then ends at the RunIncName folder.
                    if (AppDomain.CurrentDomain != null && !string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
                    {
                        string[] arrAppname = AppDomain.CurrentDomain.FriendlyName.Split(new char[] { '.' });
                        if (arrAppname != null && arrAppname.Length > 0)
                        {
                            Appname = arrAppname[0];
                        }
                        else
                        {
                            Appname = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;
                            if (!string.IsNullOrEmpty(Appname))
                            {
                                Appname = Appname.Replace(".", "").Replace("exe", "").Replace("EXE", "");
                            }
                        }
                    }
                    else
                    {
                        // Without a friendly name, the manifest module's file name is used with
                        // its dots and the text exe removed, e.g. Tool.exe becomes Tool.
                        Appname = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;
                        if (!string.IsNullOrEmpty(Appname))
                        {
                            Appname = Appname.Replace(".", "").Replace("exe", "");
                        }
                    }
                }
                catch (Exception)
                {
                    // If deriving the name throws, a timestamp to the second is used instead, so
                    // such a call creates a folder named by its own time.
                    Appname = DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                // MacthProjectName folds a few known names onto fixed spellings, e.g. a name and
                // its _pro variant map to the same folder.
                Appname = MacthProjectName(Appname);
                appDataPath = Path.Combine(appDataPath, Appname);
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
            }
            return appDataPath;
        }

        /// <summary>
        /// get local save temporary path.
        /// </summary>
        /// <returns></returns>
        public static string GetLocalSaveTempPath()
        {
            // Returns <app data path>\Temp and creates it. An empty app data path makes this a
            // relative Temp folder under the current working directory.
            string localTempPath = "";
            string appPath = GetAPPDATAPath();
            localTempPath = Path.Combine(appPath, "Temp");
            if (!Directory.Exists(localTempPath))
            {
                Directory.CreateDirectory(localTempPath);
            }
            return localTempPath;
        }

        /// <summary>
        /// cache artwork.
        /// </summary>
        /// <returns>path</returns>
        public static string _tempArtPath = "";
        /// <summary>
        /// Caches the artwork folder in the public static _tempArtPath. It rebuilds the path as
        /// &lt;Temp&gt;\Artwork via GetLocalSaveTempPath only when the cached value is empty or its
        /// folder no longer exists, which skips the disk work of GetAPPDATAPath on repeated calls.
        /// </summary>
        public static string CreateLocalSaveArtPath()
        {
            bool createFlag = false;
            if (string.IsNullOrEmpty(_tempArtPath) || !Directory.Exists(_tempArtPath))
                createFlag = true;

            if (createFlag)
            {
                string localTempPath = GetLocalSaveTempPath();
                _tempArtPath = Path.Combine(localTempPath, "Artwork");
                if (!Directory.Exists(_tempArtPath))
                {
                    Directory.CreateDirectory(_tempArtPath);
                }
            }
            return _tempArtPath;
        }


        /// <summary>
        /// get program temporary path.
        /// </summary>
        /// <param name="serialNumber">serialNumber or iTunesDB</param>
        /// <returns>locatePath</returns>
        public static string GetProgramTempPath(string serialNumber)
        {
            // Prefers a per-device folder under the system temp directory, ending in
            // Sessions\<serialNumber>, and creates each level. If creating any level throws, as a
            // null serialNumber does in Path.Combine, the result is <app data>\Temp\TempFiles. If
            // the temp directory itself is unavailable, the result is <app data>\Temp\SyncFiles.
            // An empty serialNumber returns the Sessions folder itself.
            string systemTempath = "";
            string localPath = "";
            try
            {
                systemTempath = Path.GetTempPath();
            }
            catch (Exception ex)
            {
                systemTempath = "";
                LogMessager.WriteInfo("Path Get Temp Path Exception:" + ex.Message);
            }
            if (!string.IsNullOrEmpty(systemTempath))
            {
                try
                {
                    localPath = Path.Combine(systemTempath, "calriVio Temp");
                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }
                    localPath = Path.Combine(localPath, "Sessions");
                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }
                    localPath = Path.Combine(localPath, serialNumber);
                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }
                }
                catch (Exception ex)
                {
                    // Clearing systemTempath is how this catch triggers the fallback below.
                    systemTempath = "";
                    LogMessager.WriteInfo("Create temp sessions exception:" + ex.Message);
                }
                if (string.IsNullOrEmpty(systemTempath))
                {
                    localPath = GetLocalSaveTempPath();
                    localPath = Path.Combine(localPath, "TempFiles");
                    if (!Directory.Exists(localPath))
                    {
                        Directory.CreateDirectory(localPath);
                    }
                }
            }
            else
            {
                localPath = GetLocalSaveTempPath();
                localPath = Path.Combine(localPath, "SyncFiles");
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
            }
            return localPath;
        }

        /// <summary>
        /// CheckDrivesFreeSpace
        /// </summary>
        /// <param name="tempPath"></param>
        /// <returns></returns>
        private static bool CheckDrivesFreeSpace(string tempPath)
        {
            // True means at least 4 whole gigabytes are free on the drive that holds tempPath, or
            // that the drives could not be listed or none matched. Free space is cut to whole
            // gigabytes by integer division, so 4.9 GB counts as 4 and passes, while 3.99 GB
            // counts as 3 and fails.
            string rootName = Path.GetPathRoot(tempPath);
            DriveInfo[] allDrives = null;
            try
            {
                allDrives = DriveInfo.GetDrives();
            }
            catch
            {
                allDrives = null;
            }
            if (allDrives != null && allDrives.Count() > 0)
            {
                // Drive names such as C:\ are compared with the path root case-insensitively, so
                // root c:\ matches drive C:\. A relative tempPath has an empty root, which every
                // drive name starts with, so the first listed drive is checked.
                var query = allDrives.Where(d => !string.IsNullOrEmpty(d.Name) && d.Name.ToLower().StartsWith(rootName.ToLower()));
                if (query != null && query.Count() > 0)
                {
                    long everyDriveFreeSpace = query.First().TotalFreeSpace;
                    long gbFreeSpace = everyDriveFreeSpace / 1024 / 1024 / 1024;
                    if (gbFreeSpace < 4)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    //can not find temp path.
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// get rootName
        /// </summary>
        /// <param name="rootName"></param>
        /// <returns></returns>
        private static string GetFreeSpaceMax(string rootName)
        {
            // Returns the root of the first drive, in DriveInfo.GetDrives order, that is neither
            // removable nor optical and has more than 4 whole gigabytes free, which with integer
            // division means at least 5 GB; otherwise rootName. A drive that is not ready throws
            // on TotalFreeSpace, and the catch turns that into the rootName fallback.
            string maxPath = "";
            DriveInfo[] allDrives = null;
            try
            {
                allDrives = DriveInfo.GetDrives();
            }
            catch
            {
                allDrives = null;
            }
            if (allDrives != null && allDrives.Count() > 0)
            {
                try
                {
                    var query = allDrives.Where(d => d.DriveType != DriveType.Removable && d.DriveType != DriveType.CDRom && d.TotalFreeSpace > 0);
                    if (query != null && query.Count() > 0)
                    {

                        DriveInfo maxDrive = query.ToList().Find(d => d.TotalFreeSpace / 1024 / 1024 / 1024 > 4);
                        if (maxDrive != null)
                        {
                            maxPath = maxDrive.RootDirectory.FullName;
                        }
                    }
                }
                catch
                {
                    maxPath = "";
                }
            }
            if (string.IsNullOrEmpty(maxPath))
            {
                maxPath = rootName;
            }
            return maxPath;
        }

        /// <summary>
        /// GetMd5
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetFileMd5(string path)
        {
            // The file is opened before the try, so a missing or locked file throws to the caller.
            // The hash is written as 32 uppercase hex digits with each byte padded to two, e.g.
            // byte 0x0A gives "0A".
            FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read);
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] md5Data;
            try
            {
                md5Data = md5.ComputeHash(fileStream);//md5 string
            }
            finally
            {
                fileStream.Close();
            }
            md5.Clear();

            string destString = "";
            for (int i = 0; i < md5Data.Length; i++)
            {
                destString += md5Data[i].ToString("X").PadLeft(2, '0');
            }
            // Closing a FileStream that the finally block already closed has no further effect.
            fileStream.Close();
            return destString;

        }

        /// <summary>
        /// GetFileMd5
        /// </summary>
        /// <param name="fileByte"></param>
        /// <returns></returns>
        public static string GetFileMd5(byte[] fileByte)
        {
            // Null or empty input returns an empty string, not the MD5 of zero bytes; other input
            // is formatted like the file overload.
            if (fileByte == null || fileByte.Count() == 0)
            {
                return "";
            }
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] md5Data = md5.ComputeHash(fileByte);//md5 string
            md5.Clear();

            string destString = "";
            for (int i = 0; i < md5Data.Length; i++)
            {
                destString += md5Data[i].ToString("X").PadLeft(2, '0');
            }
            return destString;
        }

        /// <summary>
        /// MacthProjectName
        /// </summary>
        /// <param name="proName"></param>
        /// <returns></returns>
        private static string MacthProjectName(string proName)
        {
            // Compares the trimmed, lower-cased name against a fixed list, mapping a base name and
            // its _pro variant to one spelling. Unmatched names are returned exactly as passed,
            // untrimmed and in their original case. A null proName throws here.
            string resultName = proName.Trim().ToLower();
            switch (resultName)
            {
                case "phonetrans":
                case "phonetrans_pro":
                    resultName = "PhoneTrans";
                    break;
                case "podtrans":
                case "podtrans_pro":
                    resultName = "PodTrans";
                    break;
                case "anytrans":
                    resultName = "AnyTrans";
                    break;
                case "anytrans-chipversion":
                    resultName = "AnyTrans-Chip Version";
                    break;
                default:
                    resultName = proName;
                    break;
            }
            return resultName;
        }

        /// <summary>
        /// GetAllUsersOfSystem
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllUsersOfSystem()
        {
            // Lists local accounts through NetUserEnum. A null server means the local computer,
            // level 0 returns names only as USER_INFO_0 records, filter 2 is
            // FILTER_NORMAL_ACCOUNT, and -1 asks for all entries in one buffer.
            List<string> userNames = new List<string>();
            int entriesread;
            int totalentries;
            int resume;
            IntPtr bufPtr;
            Win32API.NetUserEnum(null, 0, 2, out bufPtr, -1, out entriesread, out totalentries, out resume);
            if (entriesread > 0)
            {
                Win32API.USER_INFO_0[] userInfo = new Win32API.USER_INFO_0[entriesread];
                IntPtr iter = bufPtr;
                // Walks the unmanaged array record by record, advancing by the marshalled size of
                // USER_INFO_0; the pointer arithmetic goes through long so 64-bit addresses are
                // not cut off.
                for (int i = 0; i < entriesread; i++)
                {
                    userInfo[i] = (Win32API.USER_INFO_0)Marshal.PtrToStructure(iter, typeof(Win32API.USER_INFO_0));
                    iter = (IntPtr)((long)iter + Marshal.SizeOf(typeof(Win32API.USER_INFO_0)));
                    userNames.Add(userInfo[i].UserName);
                }
                // The buffer is allocated by the API and is released with NetApiBufferFree after
                // every record has been copied out.
                Win32API.NetApiBufferFree(bufPtr);
            }
            return userNames;
        }

        /// <summary>
        /// GetCurrentUserOfSystemByAPI
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUserOfSystemByAPI()
        {
            // Fills a 256-byte buffer with the user name and decodes it as ASCII, so characters
            // outside ASCII come back as '?'. The NUL bytes left in the unused part of the buffer
            // are trimmed.
            byte[] nameBuffer = new byte[256];
            int[] size = new int[1] { 256 };
            Win32API.GetUserName(nameBuffer, size);
            string userName = System.Text.Encoding.ASCII.GetString(nameBuffer);
            return userName.Trim(new char[] { (char)0 });
        }

        /// <summary>
        /// GetCurrentUserOfSystem
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUserOfSystem()
        {
            return WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Returns the configured entry at index addressCount with a trailing slash added, e.g. "a"
        /// becomes "a/". An index at or past the end of the list, an empty entry, or an empty or
        /// null list yields SoftwareInfo.DefCigPath instead, returned without adding a slash.
        /// </summary>
        public static string GetServiceAddress(int addressCount)
        {
            string serviceAddress = "";
            if (SoftwareInfo.CalrivioConfigList != null && SoftwareInfo.CalrivioConfigList.Count > 0)
            {
                if (addressCount == SoftwareInfo.CalrivioConfigList.Count)
                {
                    serviceAddress = "";
                }
                else if (addressCount < SoftwareInfo.CalrivioConfigList.Count)
                {
                    serviceAddress = SoftwareInfo.CalrivioConfigList[addressCount];
                    
                }
                
            }
            else
            {
                LogMessager.WriteInfo("Calrivio Config Path List Is Null.");
            }
            if (!string.IsNullOrEmpty(serviceAddress))
            {
                if (!serviceAddress.EndsWith("/"))
                {
                    serviceAddress += "/";
                }
               
            }
            else
            {
                serviceAddress = SoftwareInfo.DefCigPath;
            }
            return serviceAddress;
        }

        /// <summary>
        /// set MaxWorkingSpace
        /// </summary>
        /// <param name="maxWorking"></param>
        public static void SetMaxWorkingSpace(int maxWorking)
        {

            // Changes the process working-set limits. With -1 the current maximum drops by one
            // byte; any other value sets the maximum to that many bytes; in both cases the minimum
            // drops by one. Casting a limit beyond int range throws OverflowException, and a
            // maximum below the minimum is rejected; both are logged, and GC.Collect runs in every
            // case.
            Process process = null;
            try
            {
                process = Process.GetCurrentProcess();
                if (maxWorking == -1)
                {
                    process.MaxWorkingSet = (IntPtr)((int)process.MaxWorkingSet - 1);
                }
                else
                {
                    process.MaxWorkingSet = (IntPtr)maxWorking;
                }
                process.MinWorkingSet = (IntPtr)((int)process.MinWorkingSet - 1);
            }
            catch (Exception ex)
            {
                LogMessager.WriteDebug(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
            finally
            {
                GC.Collect();
            }
        }

        #region driver installer

        /// <summary>
        /// Deletes every file and folder inside path; with deleteFolder the folder itself goes too.
        /// </summary>
        public static void ClearDirectoryContent(string path, bool deleteFolder)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            // Each file is made writable first because File.Delete fails on read-only files; a
            // file that still cannot be deleted is logged and skipped so the rest are tried.
            foreach (string file in Directory.GetFiles(path))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Delete file {0} error:{1}", file, ex.Message));
                }
            }
            foreach (string folder in Directory.GetDirectories(path))
            {
                // Subfolders are emptied and removed recursively regardless of deleteFolder, which
                // only governs the top folder.
                ClearDirectoryContent(folder, true);
            }
            if (deleteFolder)
            {
                try
                {
                    // The recursive delete removes anything the loops above left. With
                    // deleteFolder false, path itself stays and can still hold files that failed
                    // to delete.
                    Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Delete folder {0} error:{1}", path, ex.Message));
                }
            }
        }

        /// <summary>
        /// cache folder of a kind under the app data path, created when missing.
        /// </summary>
        private static string GetCachePath(string folderName)
        {
            // Builds <app data path>\Cache\folderName and creates it when missing; the public
            // cache accessors below differ only in the folder name.
            string cachePath = Path.Combine(Path.Combine(GetAPPDATAPath(), "Cache"), folderName);
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
            return cachePath;
        }

        public static string GetAdPictrueCachePath()
        {
            return GetCachePath("ADPictrue");
        }

        public static string GetDecompressCachePath()
        {
            return GetCachePath("Decompress");
        }

        public static string GetiMobieXMLCachePath()
        {
            return GetCachePath("XML");
        }

        public static string GetLibResourceCachePath()
        {
            return GetCachePath("LibResource");
        }

        public static string GetDownloadFileCachePath()
        {
            return GetCachePath("DownloadFile");
        }

        /// <summary>
        /// file version of the file, e.g. 12.5.1.21; 0.0.0.0 when it has none.
        /// </summary>
        public static Version GetFileVersion(string filePath)
        {
            // GetVersionInfo throws FileNotFoundException for a missing file. The numeric parts
            // are used rather than the FileVersion string, so extra text in that string cannot
            // break the result.
            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(filePath);
            return new Version(fileInfo.FileMajorPart, fileInfo.FileMinorPart, fileInfo.FileBuildPart, fileInfo.FilePrivatePart);
        }

        /// <summary>
        /// file name at the end of a path or URL, without the URL's query.
        /// </summary>
        public static string GetNameByPath(string path)
        {
            // Cuts at the first ? or #, then keeps what follows the last / or \, e.g.
            // dl/setup.msi?v=2 gives setup.msi. With no separator, LastIndexOfAny returns -1, so
            // the whole string is kept; a trailing separator yields an empty name.
            string name = path;
            int queryIndex = name.IndexOfAny(new char[] { '?', '#' });
            if (queryIndex >= 0)
            {
                name = name.Substring(0, queryIndex);
            }
            return name.Substring(name.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// Installs an msi package quietly with msiexec and waits for it; true when it installed.
        /// </summary>
        public static bool Install(string msiPath)
        {
            if (string.IsNullOrEmpty(msiPath) || !File.Exists(msiPath))
            {
                return false;
            }
            try
            {
                // /i installs the package, /qn shows no UI, and /norestart keeps msiexec from
                // restarting the machine; the path is quoted so spaces survive. WaitForExit blocks
                // the calling thread until the install ends.
                ProcessStartInfo info = new ProcessStartInfo("msiexec.exe", string.Format("/i \"{0}\" /qn /norestart", msiPath));
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    // 3010: installed, a restart is needed to finish.
                    return process.ExitCode == 0 || process.ExitCode == 3010;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes the embedded resource resourceName of the calling assembly to folder\fileName
        /// and returns that path; empty when the assembly holds no such resource.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string LoadResource(string folder, string resourceName, string fileName)
        {
            // GetCallingAssembly depends on the NoInlining attribute above: if this method were
            // inlined, the assembly found would be that of the caller's caller.
            Assembly assembly = Assembly.GetCallingAssembly();
            string filePath = Path.Combine(folder, fileName);
            using (Stream resource = assembly.GetManifestResourceStream(resourceName))
            {
                if (resource == null)
                {
                    LogMessager.WriteInfo(string.Format("Resource {0} not found.", resourceName));
                    return "";
                }
                // An existing file of that name is kept as is, not overwritten, and its path is
                // returned. The folder must already exist, or File.Create throws.
                if (!File.Exists(filePath))
                {
                    using (FileStream file = File.Create(filePath))
                    {
                        resource.CopyTo(file);
                    }
                }
            }
            return filePath;
        }

        /// <summary>
        /// Opens url in the default browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            try
            {
                // On .NET Framework, Process.Start(string) goes through the shell, so a URL opens
                // with its registered handler; failures are logged, not thrown.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Ends every process of that name (without .exe).
        /// </summary>
        public static void KillProc(string processName)
        {
            // Each Kill has its own try, so one process that cannot be ended does not stop the
            // others, unlike KillAirSyncProcess.
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("Kill process {0} error:{1}", processName, ex.Message));
                }
            }
        }

        /// <summary>
        /// Paths of the installed device-support files whose signatures the driver installer
        /// checks; each is empty when its file is not there.
        /// </summary>
        public static void GetiTunesDllsPath(out string iTunesMobileDeviceDllPath, out string AirTrafficHostDllPath, out string AppleMobileBackupExePath, out string CoreFoundationDllPath)
        {
            string iTunesDllPath;
            // Reuses GetDigitalSignatureDllPath for the first two paths; its third output is not
            // passed on.
            GetDigitalSignatureDllPath(out iTunesMobileDeviceDllPath, out AirTrafficHostDllPath, out iTunesDllPath);
            // Registry.GetValue gives null when the key or value is missing, and that becomes an
            // empty path below.
            string deviceSupportDir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support", "InstallDir", null);
            string appSupportDir = iTunesFolderPath(FolderType.AppSupportFolder);
            AppleMobileBackupExePath = string.IsNullOrEmpty(deviceSupportDir) ? "" : Path.Combine(deviceSupportDir, "AppleMobileBackup.exe");
            CoreFoundationDllPath = string.IsNullOrEmpty(appSupportDir) ? "" : Path.Combine(appSupportDir, "CoreFoundation.dll");
            // File.Exists is false for an empty string, so outputs that are already empty stay
            // empty, and any path that names no existing file becomes empty.
            if (!File.Exists(iTunesMobileDeviceDllPath))
            {
                iTunesMobileDeviceDllPath = "";
            }
            if (!File.Exists(AirTrafficHostDllPath))
            {
                AirTrafficHostDllPath = "";
            }
            if (!File.Exists(AppleMobileBackupExePath))
            {
                AppleMobileBackupExePath = "";
            }
            if (!File.Exists(CoreFoundationDllPath))
            {
                CoreFoundationDllPath = "";
            }
        }

        #endregion
    }
}
