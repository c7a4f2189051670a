/*
 * Counts, per device serial number, the items an unregistered copy has exported from and imported
 * to the device, so that the copy stops at SoftwareInfo.ExportNum / ImportNum. The counts are
 * kept in DeviceReg.ini in the registration folder, one section per serial number.
 */
using System.IO;
using ToolsHelper.Tool;

namespace ToolsHelper.RegisterInfo
{
    public class DeviceRegInfo
    {
        private const string ExportKey = "ExportNum";
        private const string ImportKey = "ImportNum";
        private static DeviceRegInfo _instence = null;
        private static readonly object _lockObj = new object();

        private DeviceRegInfo()
        {
        }

        public static DeviceRegInfo getInstence()
        {
            lock (_lockObj)
            {
                if (_instence == null)
                {
                    _instence = new DeviceRegInfo();
                }
                return _instence;
            }
        }

        /// <summary>
        /// Items exported from the device, in a record from GetDeviceRegInfoByKey.
        /// </summary>
        public int ExportNum { get; private set; }

        /// <summary>
        /// Items imported to the device, in a record from GetDeviceRegInfoByKey.
        /// </summary>
        public int ImportNum { get; private set; }

        private static string GetDeviceRegFilePath()
        {
            return Path.Combine(CommonTools.GetRegisterFolderPath(), "DeviceReg.ini");
        }

        /// <summary>
        /// The counts of the device; with create, a device without a record gets one of zeros. A
        /// count that cannot be read counts as the whole quota used.
        /// </summary>
        public DeviceRegInfo GetDeviceRegInfoByKey(string serialNumber, bool create)
        {
            lock (_lockObj)
            {
                if (create && ReadCount(serialNumber, ExportKey) == 0 && ReadCount(serialNumber, ImportKey) == 0)
                {
                    WriteCount(serialNumber, ExportKey, 0);
                    WriteCount(serialNumber, ImportKey, 0);
                }
                DeviceRegInfo record = new DeviceRegInfo();
                int exportNum = ReadCount(serialNumber, ExportKey);
                int importNum = ReadCount(serialNumber, ImportKey);
                record.ExportNum = exportNum < 0 ? int.MaxValue : exportNum;
                record.ImportNum = importNum < 0 ? int.MaxValue : importNum;
                return record;
            }
        }

        /// <summary>
        /// How many items of the kind the key names (an export or an import kind) the device has
        /// had; -1 when the stored count cannot be read.
        /// </summary>
        public int CheckUsedTime(string serialNumber, RegKeyEnum key)
        {
            lock (_lockObj)
            {
                bool isExport = key.ToString().ToLower().Contains("export");
                return ReadCount(serialNumber, isExport ? ExportKey : ImportKey);
            }
        }

        /// <summary>
        /// Adds count items to the device's export count.
        /// </summary>
        public void WriteExportNumByKey(string serialNumber, int count)
        {
            AddCount(serialNumber, ExportKey, count);
        }

        /// <summary>
        /// Adds count items to the device's import count.
        /// </summary>
        public void WriteImportNumByKey(string serialNumber, int count)
        {
            AddCount(serialNumber, ImportKey, count);
        }

        private void AddCount(string serialNumber, string key, int count)
        {
            lock (_lockObj)
            {
                int used = ReadCount(serialNumber, key);
                if (used >= 0)
                {
                    WriteCount(serialNumber, key, used + count);
                }
            }
        }

        private static int ReadCount(string serialNumber, string key)
        {
            string value = CommonTools.GetIniValue(GetDeviceRegFilePath(), serialNumber, key).Trim();
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            int count;
            if (int.TryParse(value, out count) && count >= 0)
            {
                return count;
            }
            return -1;
        }

        private static void WriteCount(string serialNumber, string key, int count)
        {
            Win32API.WritePrivateProfileString(serialNumber, key, count.ToString(), GetDeviceRegFilePath());
        }
    }
}
