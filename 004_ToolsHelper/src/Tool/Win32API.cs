/*
 * Windows calls the helpers need: the ini profile functions (kept in managed code so that they
 * work wherever the program runs, with the same rules as the kernel32 ones), the user list, the
 * user name and whether the system is 64-bit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolsHelper.Tool
{
    public class Win32API
    {
        private static readonly object _iniLock = new object();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct USER_INFO_0
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int NetUserEnum([MarshalAs(UnmanagedType.LPWStr)] string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resume_handle);

        [DllImport("Netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr Buffer);

        [DllImport("Advapi32.dll", EntryPoint = "GetUserNameA")]
        public static extern bool GetUserName(byte[] lpBuffer, int[] nSize);

        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Copies the value of key in section of the ini file into retVal (at most size - 1
        /// characters), or def when the file, section or key is missing; section and key match
        /// without regard to case. Returns the number of characters copied.
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            string value = null;
            lock (_iniLock)
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    string[] lines = File.ReadAllLines(filePath, Encoding.Default);
                    int keyLine = FindKeyLine(lines, section, key);
                    if (keyLine >= 0)
                    {
                        string line = lines[keyLine];
                        value = line.Substring(line.IndexOf('=') + 1).Trim();
                        // A value inside a pair of quotes is given without them.
                        if (value.Length > 1 && ((value.StartsWith("\"") && value.EndsWith("\"")) || (value.StartsWith("'") && value.EndsWith("'"))))
                        {
                            value = value.Substring(1, value.Length - 2);
                        }
                    }
                }
            }
            if (value == null)
            {
                value = def == null ? "" : def.Trim();
            }
            if (size <= 0)
            {
                return 0;
            }
            if (value.Length > size - 1)
            {
                value = value.Substring(0, size - 1);
            }
            retVal.Length = 0;
            retVal.Append(value);
            return value.Length;
        }

        /// <summary>
        /// Sets key in section of the ini file to val, adding the section, the key or the file as
        /// needed (not its folder). Returns 0 when the file cannot be written.
        /// </summary>
        public static long WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            lock (_iniLock)
            {
                try
                {
                    List<string> lines = new List<string>();
                    if (File.Exists(filePath))
                    {
                        lines.AddRange(File.ReadAllLines(filePath, Encoding.Default));
                    }
                    string newLine = string.Format("{0}={1}", key, val);
                    int keyLine = FindKeyLine(lines.ToArray(), section, key);
                    if (keyLine >= 0)
                    {
                        lines[keyLine] = newLine;
                    }
                    else
                    {
                        int sectionLine = FindSectionLine(lines.ToArray(), section);
                        if (sectionLine < 0)
                        {
                            lines.Add(string.Format("[{0}]", section));
                            lines.Add(newLine);
                        }
                        else
                        {
                            // The key goes after the last non-empty line of its section.
                            int insertAt = sectionLine + 1;
                            for (int i = sectionLine + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
                            {
                                if (lines[i].Trim().Length > 0)
                                {
                                    insertAt = i + 1;
                                }
                            }
                            lines.Insert(insertAt, newLine);
                        }
                    }
                    File.WriteAllLines(filePath, lines.ToArray(), Encoding.Default);
                    return 1;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        private static bool IsSectionLine(string line)
        {
            string trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.IndexOf(']') > 0;
        }

        private static int FindSectionLine(string[] lines, string section)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (IsSectionLine(lines[i]))
                {
                    string trimmed = lines[i].Trim();
                    string name = trimmed.Substring(1, trimmed.IndexOf(']') - 1).Trim();
                    if (string.Equals(name, section, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private static int FindKeyLine(string[] lines, string section, string key)
        {
            int sectionLine = FindSectionLine(lines, section);
            if (sectionLine < 0)
            {
                return -1;
            }
            for (int i = sectionLine + 1; i < lines.Length && !IsSectionLine(lines[i]); i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
