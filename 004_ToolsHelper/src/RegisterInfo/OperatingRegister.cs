/*
 * Reads the serial number of the machine's first hard disk, the key of the registration ini's
 * encrypted values.
 */
using System;
using System.Management;
using ToolsHelper.SysLog;

namespace ToolsHelper.RegisterInfo
{
    public static class OperatingRegister
    {
        /// <summary>
        /// The first non-empty disk serial number WMI reports, trimmed; empty when none can be read.
        /// </summary>
        public static string GetHardDiskID()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMedia"))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        object serial = disk["SerialNumber"];
                        if (serial != null && !string.IsNullOrEmpty(serial.ToString().Trim()))
                        {
                            return serial.ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get hard disk ID error:" + ex.Message);
            }
            return "";
        }
    }
}
