/*
 * Reads values of one registry key: the key path under a root, whether the key and a value of it
 * exist, and the value itself.
 */
using System;
using Microsoft.Win32;
using ToolsHelper.SysLog;

namespace ToolsHelper.Tool
{
    public class Register
    {
        private string _subKey;
        private RegDomain _domain;

        /// <param name="subKey">key path under the root, e.g. SOFTWARE\Apple Inc.\Apple Application Support</param>
        /// <param name="regDomain">root of the path</param>
        public Register(string subKey, RegDomain regDomain)
        {
            _subKey = subKey;
            _domain = regDomain;
        }

        /// <summary>
        /// true when the key exists under the root.
        /// </summary>
        public bool IsSubKeyExist()
        {
            if (string.IsNullOrEmpty(_subKey))
            {
                return false;
            }
            RegistryKey key = OpenSubKey();
            if (key == null)
            {
                return false;
            }
            key.Close();
            return true;
        }

        /// <summary>
        /// true when the key holds a value of that name.
        /// </summary>
        public bool IsRegeditKeyExist(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            RegistryKey key = OpenSubKey();
            if (key == null)
            {
                return false;
            }
            try
            {
                foreach (string valueName in key.GetValueNames())
                {
                    if (string.Equals(valueName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                key.Close();
            }
        }

        /// <summary>
        /// The value of that name, or null when the key or the value is absent.
        /// </summary>
        public object ReadRegeditKey(string name)
        {
            RegistryKey key = OpenSubKey();
            if (key == null)
            {
                return null;
            }
            try
            {
                return key.GetValue(name);
            }
            finally
            {
                key.Close();
            }
        }

        private RegistryKey GetRootKey()
        {
            switch (_domain)
            {
                case RegDomain.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegDomain.CurrentUser:
                    return Registry.CurrentUser;
                case RegDomain.User:
                    return Registry.Users;
                case RegDomain.CurrentConfig:
                    return Registry.CurrentConfig;
                case RegDomain.PerformanceData:
                    return Registry.PerformanceData;
                default:
                    return Registry.LocalMachine;
            }
        }

        private RegistryKey OpenSubKey()
        {
            try
            {
                return GetRootKey().OpenSubKey(_subKey.Trim('\\'), false);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Open registry key {0} failed: {1}", _subKey, ex.Message));
                return null;
            }
        }
    }
}
