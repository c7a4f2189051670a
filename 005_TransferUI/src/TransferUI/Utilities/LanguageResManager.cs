/*
 * Switches the WPF application's language by swapping a culture resource dictionary in
 * Application.Current.Resources.MergedDictionaries, and saves the chosen culture in the
 * application settings. SetCurrCulture resolves the Language folder beside the executable.
 * SwitchLangResource then either loads the English dictionary from an "english" subfolder or
 * searches every subfolder for a file named after the culture, falling back to English when that
 * fails. Before a new dictionary is added, each merged dictionary whose source path contains a
 * hyphen is removed. The static LocalLangPath and ResourcePath are filled lazily and kept for
 * later calls, and GetResourceValue reads strings from whatever dictionaries are merged at the
 * time.
 */
using TransferUI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media.Effects;
using ToolsHelper.RegisterInfo;
using System.Windows.Forms;
using System.IO;

namespace TransferUI.Utilities
{
    public static class LanguageResManager
    {
        /// <summary>
        /// Culture last applied. SetCurrCulture and SetCultureValues write it, and
        /// SetCultureSetting copies it into the saved setting.
        /// </summary>
        public static string Culture { get; set; }
        /// <summary>
        /// Full path of the culture resource file. GetResourceFilePath fills it only while it is
        /// empty, and later switches reuse it.
        /// </summary>
        public static string ResourcePath { get; set; }
        /// <summary>
        /// Path of the Language folder under the startup directory, set by GetLocalLanguagePath
        /// while it is empty.
        /// </summary>
        public static string LocalLangPath { get; set; }
        /// <summary>
        /// Reads the persisted culture; if reading the setting throws, the error is logged and
        /// "en-US" is returned instead.
        /// </summary>
        public static string GetCultureValues()
        {
            string cultureStr = string.Empty;
            try
            {
                cultureStr = Settings.Default.Culture;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                cultureStr = "en-US";
            }
            return cultureStr;
        }

        /// <summary>
        /// Persists Culture into the settings; a failure to save is logged and swallowed, so
        /// callers never see it.
        /// </summary>
        public static void SetCultureSetting()
        {
            try
            {
                Settings.Default.Culture = Culture;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }
        /// <summary>
        /// Changes the value of current culture.
        /// </summary>
        /// <param name="cultureStr">The new culture string.</param>
        public static void SetCurrCulture(string cultureStr)
        {
            // Only CultureNotFoundException is caught here; any other exception from the switch
            // passes to the caller.
            try
            {
                if (string.IsNullOrEmpty(LocalLangPath)) 
                {
                    GetLocalLanguagePath();
                }

                // The merged dictionaries are copied into a list; SwitchLangResource uses it only
                // to check that some dictionaries are already merged, and skips the switch when
                // there are none.
                List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Resources != null)
                {
                    foreach (ResourceDictionary dictionary in System.Windows.Application.Current.Resources.MergedDictionaries)
                    {
                        dictionaryList.Add(dictionary);
                    }

                    SwitchLangResource(cultureStr, dictionaryList);
                    // Culture is stored and saved after the switch even when SwitchLangResource
                    // fell back to English or returned early.
                    Culture = cultureStr;
                    SetCultureSetting();
                }
            }
            catch (System.Globalization.CultureNotFoundException e)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Picks and merges the dictionary for cultureStr. "en-US" goes straight to
        /// LoadDefaultLang; any other culture uses ResourcePath, and if no path is found or loading
        /// it throws, English is loaded instead. Nothing changes for an empty culture or an empty
        /// list.
        /// </summary>
        private static void SwitchLangResource(string cultureStr, List<ResourceDictionary> dictionaryList)
        {
            string local_cultureStr = GetCultureValues();
            if (string.IsNullOrEmpty(cultureStr))
            {
                return;
            }
            if (dictionaryList == null || dictionaryList.Count() == 0)
            {
                return;
            }

            ResourceDictionary resDictionary = null;
            if (cultureStr == "en-US")
            {
                LoadDefaultLang(dictionaryList);
                return;
            }
            try
            {
                // The file search runs only while ResourcePath is empty; after that the stored
                // path is used for whatever culture is requested.
                if (string.IsNullOrEmpty(ResourcePath))
                {
                    GetResourceFilePath(cultureStr);
                }

                if (!string.IsNullOrEmpty(ResourcePath))
                {
                    try
                    {
                        // Setting Source loads and parses the file, so a missing or malformed file
                        // throws here, which leaves resDictionary null and leads to the English
                        // fallback below.
                        resDictionary = new ResourceDictionary();
                        Uri uri = new Uri(ResourcePath, UriKind.RelativeOrAbsolute);
                        resDictionary.Source = uri;
                    }
                    catch (Exception e)
                    {
                        resDictionary = null;
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
                }
            }
            catch (Exception e1)
            {
                resDictionary = null;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e1.StackTrace, e1.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            if (resDictionary!=null)
            {
                // The previous culture dictionary is removed before adding, so keys are not
                // resolved from two languages at once.
                RemoveOtherLang();
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(resDictionary);
            }
            else
            {
                LoadDefaultLang(dictionaryList);
            }
        }

        /// <summary>
        /// 获取语言文件详细路径
        /// </summary>
        /// <param name="culture"></param>
        private static void GetResourceFilePath(string culture) 
        {
            // Walks each subfolder of the Language folder and stores the first file whose name
            // contains "<culture>.Resource", for example "fr-FR.Resource" for "fr-FR".
            // ResourcePath is left unchanged when nothing matches or the folder is missing.
            if (!string.IsNullOrEmpty(LocalLangPath) && System.IO.Directory.Exists(LocalLangPath)) 
            {
                List<string> allowLanList = new List<string>() { "en-us", "fr-fr", "ja-jp", "de-de"};
                // In the free program only the four listed cultures pass; the check lowercases
                // culture, so "FR-fr" passes, while the file-name match below uses culture exactly
                // as given.
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    string lanValue = allowLanList.Find(l => l == culture.ToLower());
                    if (string.IsNullOrEmpty(lanValue))
                    {
                        return;
                    }
                }
                string[] directorys = System.IO.Directory.GetDirectories(LocalLangPath);
                bool isGetIt = false;
                if (directorys != null && directorys.Count() > 0)
                {
                    foreach (string strDir in directorys)
                    {
                        // Once a file has been found, the remaining subfolders are skipped.
                        if (isGetIt == true)
                        {
                            break;
                        }

                        string[] filePaths = System.IO.Directory.GetFiles(strDir);
                        if (filePaths != null && filePaths.Count() > 0)
                        {
                            foreach (string filepath in filePaths)
                            {
                                FileInfo fileInfo = new FileInfo(filepath);
                                string fileName = fileInfo.Name;
                                string findStr = string.Format("{0}.Resource", culture);
                                if (!string.IsNullOrEmpty(fileName) && fileName.Contains(findStr))
                                {
                                    ResourcePath = filepath;
                                    isGetIt = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 加载默认语言
        /// </summary>
        private static void LoadDefaultLang(List<ResourceDictionary> dictionaryList) 
        {
            // The path is empty when no English file exists, and then the merged dictionaries are
            // left as they are.
            string newResPath = VerifyIsExistLocalResource();
            if (!string.IsNullOrEmpty(newResPath))
            {
                ResourceDictionary resDictionary = new ResourceDictionary();
                Uri uri = new Uri(newResPath, UriKind.RelativeOrAbsolute);
                resDictionary.Source = uri;
                RemoveOtherLang();
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(resDictionary);
            }
        }

        /// <summary>
        /// Removes each merged dictionary whose source path contains "-", which is how culture
        /// files such as "fr-FR.Resource" are told apart; dictionaries loaded from paths without a
        /// hyphen stay merged.
        /// </summary>
        private static void RemoveOtherLang() 
        {
            Collection<ResourceDictionary> mergedDictionaryCollection = System.Windows.Application.Current.Resources.MergedDictionaries;
            if (mergedDictionaryCollection != null && mergedDictionaryCollection.Count > 0) 
            {
                var resourceList = mergedDictionaryCollection.Where(r => r.Source.OriginalString.Contains("-"));
                if (resourceList != null && resourceList.Count() > 0)
                {
                    // Matches are copied into a separate list first because the Where query is
                    // lazy, and removing items while enumerating it would change the collection
                    // under the enumerator.
                    List<ResourceDictionary> deleteList = new List<ResourceDictionary>();
                    foreach (ResourceDictionary resDic in resourceList) 
                    {
                        deleteList.Add(resDic);
                    }
                    if (deleteList != null) 
                    {
                        foreach (ResourceDictionary dic in deleteList) 
                        {
                            if (System.Windows.Application.Current.Resources.MergedDictionaries.Contains(dic))
                            {
                                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dic);
                            }
                        }
                        deleteList.Clear();
                    }
                }
                
            }
        }

        /// <summary>
        /// 检查本地本地语言文件是否存在
        /// </summary>
        /// <returns></returns>
        private static string VerifyIsExistLocalResource() 
        {
            // Finds the English file: a subfolder named "english" in any letter case, then a file
            // whose name contains "en-US.Resource". If several files match, the last one listed
            // wins, and the search stops after the first english folder that has any files,
            // matched or not.
            string resPath = string.Empty;
            if (!string.IsNullOrEmpty(LocalLangPath) && System.IO.Directory.Exists(LocalLangPath))
            {
                string[] directorys = System.IO.Directory.GetDirectories(LocalLangPath);
                if (directorys != null && directorys.Count() > 0)
                {
                    foreach (string strDir in directorys)
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(strDir);
                        string dirName = dirInfo.Name;
                        if (!string.IsNullOrEmpty(dirName) && dirName.ToLower() == "english")
                        {
                            string[] filePaths = System.IO.Directory.GetFiles(strDir);
                            if (filePaths != null && filePaths.Count() > 0)
                            {
                                foreach (string filepath in filePaths)
                                {
                                    FileInfo fileInfo = new FileInfo(filepath);
                                    string fileName = fileInfo.Name;
                                    if (!string.IsNullOrEmpty(fileName) && fileName.Contains("en-US.Resource"))
                                    {
                                        resPath = filepath;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                
            }
            return resPath;
        }

        /// <summary>
        /// 获取本地本地语言文件目录
        /// </summary>
        private static void GetLocalLanguagePath() 
        {
            // StartupPath is tried first and the AppDomain base directory is the fallback;
            // LocalLangPath is set only when one of them gave a non-empty path.
            string strRootPath = string.Empty;
            try
            {
                strRootPath = System.Windows.Forms.Application.StartupPath;
            }
            catch (System.Exception)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Application.StartupPath Error!");
            }

            if (string.IsNullOrEmpty(strRootPath))
            {
                try
                {
                    strRootPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (System.Exception)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }

            if (!string.IsNullOrEmpty(strRootPath))
            {
                string dirStr = System.Windows.Forms.Application.StartupPath;
                LocalLangPath = System.IO.Path.Combine(dirStr, "Language");
            }
        }

        /// <summary>
        /// Applies the culture to the current thread, then stores and saves it.
        /// CreateSpecificCulture turns a neutral name such as "fr" into a specific culture for
        /// formatting, while the UI culture uses the name as given; an unknown name throws to the
        /// caller.
        /// </summary>
        public static void SetCultureValues(string cultureStr) 
        {
            //设置资源文件
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(cultureStr);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cultureStr);
            Culture = cultureStr;
            //保存设置文件
            SetCultureSetting();
        }

        /// <summary>
        /// Looks up a key through the application's resources, including the merged language
        /// dictionary. TryFindResource gives null for an unknown key, so an unknown key, no running
        /// application or a lookup error all return an empty string.
        /// </summary>
        public static string GetResourceValue(string ResourceName)
        {
            object resourceValue = null;
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    resourceValue = System.Windows.Application.Current.TryFindResource(ResourceName);
                }
            }
            catch (System.Exception)
            {
                resourceValue = null;
            }

            if (resourceValue != null)
            {
                return resourceValue.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
