/*
 * Finds the folder that a file-manager window is showing and filters file paths by media category.
 * GetWinFolderPath climbs from a window handle to its first Explorer ancestor. GetPath then
 * searches that window's children depth-first for an Edit or ToolbarWindow32 control whose text
 * names an existing directory. If no folder is found, the desktop path is returned instead.
 * GetFilterFiles is independent of these: it keeps the paths whose extension the chosen category
 * accepts and reports those extensions as display text through its ref argument.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using CalrivioPodLib.CPod;
using System.Management;
namespace ralviTo.Classes.KeyAndMouseHook
{
    public static class UnitTool
    {
        /// <summary>
        /// Callers must start with an empty pstr, because after a recursive call any non-empty pstr
        /// is taken as the result and stops the search at every level.
        /// </summary>
        public static void GetPath(IntPtr hwnd, ref string pstr)
        {
            const int nChars = 1024;
            string windowText = "";
            StringBuilder className = new StringBuilder(nChars);
            IntPtr childWindow = IntPtr.Zero;
            // IntPtr.Zero as the child-after handle gives the first child, and each later call
            // passes the previous child to get the next sibling until IntPtr.Zero ends the loop.
            childWindow = Win32API.FindWindowEx(hwnd, childWindow, null, null);
            while (childWindow != IntPtr.Zero)
            {
                Win32API.GetClassName(childWindow, className, nChars); //Use FindWindowEx and GetClassName interate recognition window  
                if (className.ToString() == "Edit" || className.ToString() == "ToolbarWindow32")  //Window from edit control, get from this control text
                {
                    // Allocates 1025 UTF-16 characters of 2 bytes each, which is room for the 1024
                    // that WM_GETTEXT may copy plus a spare terminator slot.
                    IntPtr ptr = Marshal.AllocHGlobal((nChars + 1) * 2);
                    Win32API.SendMessage(childWindow, Win32API.WM_GETTEXT, nChars, ptr);
                    windowText = Marshal.PtrToStringUni(ptr);
                    Marshal.FreeHGlobal(ptr);
                    // Empty controls are skipped, so the loop moves on to their siblings.
                    if (windowText.Length > 0)
                    {
                        if (System.IO.Directory.Exists(windowText))
                        {
                            pstr = windowText;
                            break;
                        }
                        else
                        {
                            // Drops everything up to the first colon, so an address-bar text like
                            // "Address: C:\Music" gives "C:\Music"; with no colon, IndexOf returns
                            // -1 and the whole text is kept, only trimmed.
                            pstr = windowText.Substring(windowText.IndexOf(":") + 1).Trim();
                            if (System.IO.Directory.Exists(pstr))
                            {
                                break;
                            }
                            pstr = string.Empty;
                        }
                    }
                }
                else
                {
                    // Recurring enumerate child window
                    GetPath(childWindow, ref pstr);
                    // The search is depth-first, so the first hit inside a child subtree wins over
                    // any later sibling.
                    if (pstr.Length > 0)
                    {
                        break;
                    }
                }
                // Iteration from the current window recognition window 
                childWindow = Win32API.FindWindowEx(hwnd, childWindow, null, null);
            }
        }

        /// <summary>
        /// Returns the folder of the nearest Explorer window above the given handle, or the desktop
        /// path when none yields one.
        /// </summary>
        public static string GetWinFolderPath(IntPtr handle)
        {
            string filename = string.Empty;
            while (handle != IntPtr.Zero)
            {
                // The parent is fetched before the class is checked, so the starting window itself
                // is never tested, and reaching the top (IntPtr.Zero) ends the loop.
                handle = Win32API.GetParent(handle);
                StringBuilder Classname = new StringBuilder(1024);
                Win32API.GetClassName(handle, Classname, 1024);
                string strClassname = Classname.ToString();
                if (strClassname == "CabinetWClass") // "CabinetWClass" is the window of Explorer
                {
                    GetPath(handle, ref filename);
                    // Text equal to the Chinese label for My Computer names no folder, so the
                    // climb goes on to higher ancestors.
                    if ("我的电脑" != filename)
                    { break; }
                }
            }
            if (string.IsNullOrEmpty(filename))
            {
                StringBuilder s = new StringBuilder(1024);
                // The returned bool is ignored, so a failure leaves the builder empty and the
                // method returns an empty string.
                Win32API.SHGetSpecialFolderPath(IntPtr.Zero, s, Win32API.ceFolders.CSIDL_DESKTOP, true);
                filename = s.ToString();
            }
            return filename;
        }


        #region 加载导入过滤文件类型(适配所有格式) build2836

        /// <summary>
        /// 加载导入过滤文件类型(适配所有格式) build2836
        /// </summary>
        public static string[] GetFilterFiles(CIPod Pod, string[] files, string FilterType, ref string SupportFormat)
        {
            // Stays null when FilterType matches none of the categories, so the caller gets null
            // and SupportFormat keeps whatever value it was passed.
            string[] strArray = null;
            // The category is matched by comparing the text with the enum member's name, so
            // FilterType must spell that name exactly.
            if (FilterType == NodeType.Nodes.Category_Music.ToString())
            {
                // EndsWith with true and null matches case-insensitively under the current
                // culture, so {"a.MP3", "b.wav"} yields {"a.MP3"}.
                strArray = ((from f in files
                             where f.EndsWith(".mp3", true, null) || f.EndsWith(".m4a", true, null)
                             select f)).ToArray();
                // The display text lists the same extensions as the filter above, separated by
                // ideographic commas, and the two must be changed together.
                SupportFormat = "mp3、m4a";
            }
            else if (FilterType == NodeType.Nodes.Category_Movies.ToString())
            {
                strArray = ((from f in files
                             where f.EndsWith(".mp4", true, null) || f.EndsWith(".mov", true, null) || f.EndsWith(".m4v", true, null)
                             select f)).ToArray();
                SupportFormat = "mp4、mov、m4v";
            }
            else if (FilterType == NodeType.Nodes.Category_MusicVideo.ToString())
            {
                strArray = ((from f in files
                             where f.EndsWith(".mp4", true, null) || f.EndsWith(".m4v", true, null)
                             select f)).ToArray();
                SupportFormat = "mp4、m4v";
            }
            else if (FilterType == NodeType.Nodes.Category_PodCasts.ToString())
            {
                // This is the only branch that reads Pod, so a null Pod throws only for podcasts;
                // devices without video accept only mp3.
                if (Pod.DeviceInfo.IsSupportVideo)
                {
                    strArray = ((from f in files
                                 where f.EndsWith(".mp3", true, null) || f.EndsWith(".m4a", true, null) || f.EndsWith(".m4v", true, null)
                                 select f)).ToArray();
                    SupportFormat = "mp3、m4a、m4v";
                }
                else
                {
                    strArray = ((from f in files
                                 where f.EndsWith(".mp3", true, null)
                                 select f)).ToArray();
                    SupportFormat = "mp3";
                }
            }
            else if (FilterType == NodeType.Nodes.Category_Ringtone.ToString())
            {
                strArray = ((from f in files
                             where f.EndsWith(".mp3", true, null) || f.EndsWith(".m4r", true, null) || f.EndsWith(".m4a", true, null)
                             select f)).ToArray();
                SupportFormat = "mp3、m4r、m4a";
            }
            else if (FilterType == NodeType.Nodes.Category_TVShow.ToString())
            {
                strArray = ((from f in files
                             where f.EndsWith(".mp4", true, null) || f.EndsWith(".m4v", true, null)
                             select f)).ToArray();
                SupportFormat = "mp4、m4v";
            }
            else if (FilterType == NodeType.Nodes.Category_Audiobook.ToString())
            {
                strArray = ((from f in files
                             where f.EndsWith(".mp3", true, null) || f.EndsWith(".m4b", true, null)
                             select f)).ToArray();
                SupportFormat = "mp3、m4b";
            }
            else if (FilterType == NodeType.Nodes.Category_iTunesU.ToString())
            {
                strArray = ((from f in files
                             where f.EndsWith(".mp3", true, null) || f.EndsWith(".m4v", true, null) || f.EndsWith(".mp4", true, null)
                             select f)).ToArray();
                SupportFormat = "mp3、m4v、mp4";
            }
            // The result keeps the input order and holds only paths from files, and it is an empty
            // array, not null, when a known category matches none of them.
            return strArray;
        }

        #endregion
    }
}
