/*
 * Static helpers that find the media library file and media folder on Windows, format millisecond
 * durations, and find or kill processes by name. The location lookups fall back in order. First
 * comes the library folder stored in the iTunesPrefs.xml plist under the roaming application-data
 * tree, then the Music special folder or its Shell Folders registry value, then a path built from
 * the user profile. LastGetiTunesLibraryItlFilePath and GetUserAppleComputerPath serve both the
 * library-file and the media-folder lookups. OpenRegistryPath opens a registry path one key at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using ToolsHelper.Plist;
using System.IO;
using System.Xml.Serialization;
using ToolsHelper;
using ToolsHelper.Tool;
using Ionic.Zlib;
using System.Diagnostics;

namespace iTunesAnalyze.Util
{
    /// <summary>
    /// util functions
    /// </summary>
    public static class UtilTool
    {
        public static string GetTimeString(long seconds)
        {
            // The argument is in milliseconds and is truncated to whole seconds before being
            // split. For example, 3725000 gives 3725 s, which is 62 min, so 1 h, 2 min and 5 s,
            // printed as "01:02:05". The "00:" format writes the colon as a literal character.
            seconds = seconds / 1000;
            int minutes = (int)(seconds / 60);
            int hours = minutes / 60;

            minutes = minutes - hours * 60;
            seconds = seconds - minutes * 60 - hours * 3600;
            String timeStr = "";

            if (hours != 0)
            {
                timeStr = timeStr + hours.ToString("00:");
            }
            if (minutes != 0)
            {
                timeStr = timeStr + minutes.ToString("00:");
            }
            // A zero minute count still prints "00:", but a zero hour count is dropped. So 3605000
            // prints "01:00:05", while 5000 prints "00:05".
            if (minutes == 0)
            {
                timeStr = timeStr + "00:";
            }
            timeStr = timeStr + seconds.ToString("00");
            // Any value under one second, including zero, gives "00:00", which becomes an empty
            // string so that no time is shown.
            if (timeStr == "00:00")
            {
                timeStr = "";
            }
            return timeStr;
        }
        /// <summary>
        /// 取得系统iTune媒体库路径
        /// </summary>
        /// <returns>系统默认的itune媒体库路径</returns>
        public static string ReadiTunesMuiscFolder()
        {
            string itunesMusicFolder = null;
            try
            {
                // The Music special folder is tried first. If that throws or comes back empty, the
                // "My Music" value under the user Shell Folders registry key is used.
                itunesMusicFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get system specialFolder error:" + ex.Message.ToString());
            }
            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Music Path: {0}", itunesMusicFolder));

            if (string.IsNullOrEmpty(itunesMusicFolder))
            {
                try
                {
                    Microsoft.Win32.RegistryKey folderPaths = UtilTool.OpenRegistryPath(Microsoft.Win32.Registry.CurrentUser, @"\software\microsoft\windows\currentversion\explorer\shell folders");
                    // A missing key or value leaves null here, and ToString on it throws into the
                    // catch, so the method returns an empty string rather than null.
                    itunesMusicFolder = folderPaths.GetValue("My Music").ToString();
                }
                catch
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Get music folder failed by Registry.");
                    itunesMusicFolder = "";
                }
            }
            return itunesMusicFolder;
        }
        /// <summary>
        /// 取得系统iTune媒体库文件
        /// </summary>
        /// <returns>系统默认的媒体库文件</returns>
        public static string GetiTunesLibraryItlFilePath()
        {
            /// 取得系统默认的itunes媒体库文件路径
            string itlPath = "";
            // A saved library location from the preferences plist wins only if that .itl file
            // exists; otherwise a log line is written and the default folders are tried.
            itlPath = LastGetiTunesLibraryItlFilePath();
            if (String.IsNullOrEmpty(itlPath) || !File.Exists(itlPath))
            {
                //向log中写内容
                ToolsHelper.SysLog.LogMessager.WriteInfo("didn't find user prefered itunes folder,the we have to use the default music folder");
            }
            else
            {
                //返回值
                return itlPath;
            }
            #region 在系统的默认Music folder中去找 or C:\Users\Administrator\Music\iTunes\

            //取得系统默认的itlfilepath
            string itunesMusicFolder = ReadiTunesMuiscFolder();
            if (!String.IsNullOrEmpty(itunesMusicFolder))
            {
                // itlPath changes only when the Music folder is known. Otherwise it keeps the
                // preferences result, which here is empty or names a missing file, so the next
                // check still falls through.
                itlPath = Path.Combine(itunesMusicFolder, @"iTunes\iTunes Library.itl");
            }

            if (String.IsNullOrEmpty(itlPath) || !File.Exists(itlPath))
            {
                //向log中记录
                ToolsHelper.SysLog.LogMessager.WriteInfo("default music folder doesn't contain iTunesLibrary.itl file");
                string userFolder = null;
                //取得系统的用户目录C:\Users\Administrator\
                try
                {
                    userFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("system special folder error:" + ex.Message.ToString());
                }
                //取得itlpath
                itlPath = Path.Combine(userFolder, @"Music\iTunes\iTunes Library.itl");
                if (!File.Exists(itlPath))
                {
                    List<string> systemUserNameList = CommonTools.GetAllUsersOfSystem();
                    string allUsers = "";
                    if (systemUserNameList != null && systemUserNameList.Count > 0)
                    {
                        foreach (string userName in systemUserNameList)
                        {
                            if (String.IsNullOrEmpty(allUsers))
                            {
                                allUsers += userName;
                            }
                            else
                            {
                                allUsers = allUsers + "," + userName;
                            }
                        }
                    }
                }
            }
            #endregion

            // The result can name a file that does not exist: the last candidate tried is returned
            // rather than an empty string, so callers must test it with File.Exists.
            return itlPath;
        }

        /// <summary>
        /// 从配置文件中读取itunes媒体库文件路径
        /// </summary>
        /// <returns></returns>
        private static string LastGetiTunesLibraryItlFilePath()
        {
            // Returns an empty string unless every step succeeds. The base folder must be found,
            // iTunesPrefs.xml must exist and parse, its User Preferences dictionary must hold the
            // location entry, and that entry must decode to an existing directory.
            string lastItlPath = "";
            string userApplePath = GetUserAppleComputerPath();

            if (!String.IsNullOrEmpty(userApplePath))
            {
                //读取用户设置
                string iTunesPrefsXml = Path.Combine(userApplePath, @"iTunes\iTunesPrefs.xml");

                if (File.Exists(iTunesPrefsXml))
                {
                    object deserializeObj = null;
                    try
                    {
                        deserializeObj = PListReadWrite.readPlist(iTunesPrefsXml);
                    }
                    catch
                    {
                        deserializeObj = null;
                    }

                    if (deserializeObj != null)
                    {
                        // The as casts and the byte[] cast sit outside any try, so a plist whose
                        // shape differs from the expected one throws to the caller instead of
                        // returning an empty path.
                        Dictionary<string, object> iTunesPrefsValueList = deserializeObj as Dictionary<string, object>;
                        if (iTunesPrefsValueList.ContainsKey("User Preferences"))
                        {
                            Dictionary<string, object> UserPreferences = iTunesPrefsValueList["User Preferences"] as Dictionary<string, object>;
                            if (UserPreferences.ContainsKey("iTunes Library Location:1"))
                            {
                                byte[] itunesLibraryLocationtemp = (byte[])UserPreferences["iTunes Library Location:1"];
                                // The stored location is raw bytes decoded as UTF-16 little-endian
                                // (Encoding.Unicode), giving a folder path to which the library
                                // file name is appended.
                                string itunesLibraryLocation = System.Text.Encoding.Unicode.GetString(itunesLibraryLocationtemp);
                                // Only the folder's existence is checked here, not the .itl file;
                                // both public callers test File.Exists on the result.
                                if (!String.IsNullOrEmpty(itunesLibraryLocation) && Directory.Exists(itunesLibraryLocation))
                                {
                                    lastItlPath = Path.Combine(itunesLibraryLocation, "iTunes Library.itl");
                                }
                            }
                        }
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Read iTunesPrefs.xml File Failed!");
                    }

                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("iTunesPrefs.xml File Not Exist!");
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Get User Apple Temp Path Error!");
            }

            return lastItlPath;
        }
        /// <summary>
        ///  取得用户Romaing的Apple Computer路径
        /// </summary>
        /// <returns></returns>
        private static string GetUserAppleComputerPath()
        {
            string appDataPath = "";
            //1. 取得当前系统的Application data路径，
            try
            {
                // Three sources are tried in order until one gives a non-empty path: the
                // ApplicationData special folder, then the AppData value read through Register
                // from the user Shell Folders key, then an AppData folder inside the Personal
                // folder.
                appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + ex.Message);
                appDataPath = "";
            }

            if (string.IsNullOrEmpty(appDataPath))
            {
                try
                {
                    Register pReg = new Register("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders\\", RegDomain.CurrentUser);
                    if (pReg.IsSubKeyExist())
                    {
                        appDataPath = pReg.ReadRegeditKey("AppData").ToString();
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Register FolderPath Error," + ex.Message);
                    appDataPath = "";
                }
            }
            if (string.IsNullOrEmpty(appDataPath))
            {
                string personalFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Directory.Exists(personalFolderPath))
                {
                    personalFolderPath = Path.Combine(personalFolderPath, "AppData");
                    if (!Directory.Exists(personalFolderPath))
                    {
                        // This fallback creates an AppData folder inside the Personal (Documents)
                        // folder when it is absent, so calling this method can write to disk.
                        Directory.CreateDirectory(personalFolderPath);
                    }
                    appDataPath = personalFolderPath;
                }

            }

            //2. 附加Apple Computer
            if (Directory.Exists(appDataPath))
            {
                // The subfolder name is appended without checking that it exists; only the base
                // folder must exist, otherwise the result is an empty string.
                appDataPath = Path.Combine(appDataPath, "Apple Computer");
            }
            else
            {
                appDataPath = "";
            }

            return appDataPath;
        }

        /// <summary>
        /// 取得系统媒体库文件夹
        /// </summary>
        /// <returns>系统媒体库文件夹</returns>
        public static string GetiTunesMediaFolder()
        {
            //1. 首先从配置文件中读，
            string itlPath = LastGetiTunesLibraryItlFilePath();
            if (!string.IsNullOrEmpty(itlPath) && File.Exists(itlPath))
            {
                // When the preferences point to an existing library file, its containing folder is
                // returned as is, without the "iTunes Media" subfolder that the later fallbacks
                // append.
                return Path.GetDirectoryName(itlPath);
            }

            //2. 从iTunesMedia 去找
            string iTunesMediaFolder = "";
            string itunesMusicFolder = ReadiTunesMuiscFolder();
            if (!string.IsNullOrEmpty(itunesMusicFolder))
            {
                iTunesMediaFolder = Path.Combine(ReadiTunesMuiscFolder(), @"iTunes\iTunes Media");
            }

            //3.  C:\Users\Administrator\Music -->old version no "iTunesMedia" folder,but use "music" folder
            #region 在系统的默认Music folder中去找 or C:\Users\Administrator\Music\iTunes\
            if (!Directory.Exists(iTunesMediaFolder))
            {
                //取得系统的用户目录C:\Users\Administrator\
                string userFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // The user-profile candidate is kept even when it does not exist. The remainder of
                // this branch only writes debug logs, so the method can return a folder path that
                // is not on disk.
                iTunesMediaFolder = Path.Combine(userFolder, @"Music\iTunes\iTunes Media");
                ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("{0} from Environment.SpecialFolder.UserProfile", userFolder));
                if (!Directory.Exists(iTunesMediaFolder))
                {
                    ToolsHelper.SysLog.LogMessager.WriteDebug("Get iTunes Media folder failed by Environment.SpecialFolder.UserProfile.");
                    List<string> systemUserNameList = CommonTools.GetAllUsersOfSystem();
                    string allUsers = "";
                    if (systemUserNameList != null && systemUserNameList.Count > 0)
                    {
                        foreach (string userName in systemUserNameList)
                        {
                            if (string.IsNullOrEmpty(allUsers))
                            {
                                allUsers += userName;
                            }
                            else
                            {
                                allUsers = allUsers + "," + userName;
                            }
                        }
                    }
                    ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("System contant user is {0}, Current users is {1}", allUsers, CommonTools.GetCurrentUserOfSystemByAPI()));
                }
            }


            #endregion
            ToolsHelper.SysLog.LogMessager.WriteDebug(string.Format("Last get iTunes Media folder  path is {0}", iTunesMediaFolder));
            return iTunesMediaFolder;
        }


        /// <summary>
        /// read registry key of explorer.
        /// </summary>
        /// <returns>RegistryKey</returns>
        public static Microsoft.Win32.RegistryKey ReadExplorerRegistryKey()
        {
            return OpenRegistryPath(Microsoft.Win32.Registry.CurrentUser, @"\software\microsoft\windows\currentversion\explorer\shell folders");
        }

        /// <summary>
        ///  openRegistryPath
        /// </summary>
        /// <param name="root">root</param>
        /// <param name="Path">path</param>
        /// <returns>RegistryKey</returns>
        private static Microsoft.Win32.RegistryKey OpenRegistryPath(Microsoft.Win32.RegistryKey root, string Path)
        {
            // Expects a leading backslash, which is dropped before a trailing one is added. So
            // "\a\b" becomes "a\b\", and the loop opens "a" and then "b". An empty Path makes
            // Remove throw.
            Path = Path.Remove(0, 1) + "\\";
            if (root != null)
            {
                Microsoft.Win32.RegistryKey baseKey = root;
                while (Path.IndexOf("\\") != -1)
                {
                    Microsoft.Win32.RegistryKey parentKey = root;
                    // Each step opens the next subkey from the current key and closes the previous
                    // intermediate key, but never the caller's root. A missing final key yields
                    // null, while a missing intermediate key makes the next OpenSubKey call throw.
                    // The returned key is left open for the caller to close.
                    root = root.OpenSubKey(Path.Substring(0, Path.IndexOf("\\")));
                    if (parentKey != baseKey)
                    {
                        parentKey.Close();
                    }
                    Path = Path.Remove(0, Path.IndexOf("\\") + 1);
                }
            }
            else
            {
                LogMessager.WriteInfo("Open registry failed!");
            }

            return root;
        }

        /// <summary>
        /// kill a thread by process name
        /// </summary>
        /// <param name="ProcesssName">the name to kill</param>
        public static void KillProc(string ProcesssName)
        {

            // Names are compared in lower case on both sides, and every matching process is
            // killed, not just the first. ProcessName has no ".exe" extension, so "notepad"
            // matches while "notepad.exe" does not. An exception from Kill stops the loop and
            // propagates.
            Process[] processes = Process.GetProcesses();

            foreach (Process process in processes)
            {
                if (process.ProcessName.ToString().ToLower() == ProcesssName.ToLower())
                {
                    process.Kill();
                }

            }
        }

        /// <summary>
        /// verify is a thread start by process name
        /// </summary>
        /// <param name="ProcesssName">the name to check</param>
        /// <returns>true if already start; otherwise false;</returns>
        public static bool ProcExsit(string ProcesssName)
        {
            bool isStart = false;

            // Uses the same lower-case name match as KillProc and returns true when at least one
            // running process has that name.
            IEnumerable<Process> proList = Process.GetProcesses().Where(p => p.ProcessName.ToString().ToLower() == ProcesssName.ToLower());
            if (proList != null)
            {
                isStart = proList.ToList().Count() > 0;
            }

            return isStart;
        }



    }

}
