/*
 * Finds connected devices through a WMI query of USB hubs and registry lookups, and builds a map
 * from each device's lowercased instance UUID to a driver ID. It then matches that driver ID
 * against the device list of a ProtableDeviceControl to pick a WIA DeviceInfo, and later connects
 * to it to delete pictures by name. The expected call order is CreateInstence, then
 * LoadConnectionDevices (fills the driver map and the device list and sets EnumResult), then
 * ExtractCurrentDevice (chooses _deviceInfo), then DeleteDevicesPicture (connects through
 * _deviceInfo). All of this state lives in one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Linq;

using WIA;
using CalrivioPodLib;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace TransferUI.DataAccess.Photo.PhotoFromXP
{
    /// <summary>
    /// DeviceManager
    /// Purpose:Enummer Device And Device Handle
    /// </summary>
    public class DeviceCameraControl
    {
        #region Attributes

        /// <summary>
        /// The connected WIA device. DeleteDevicesPicture sets it on first use and reuses it
        /// afterwards. While it is non-null, ExtractCurrentDevice returns true at once.
        /// InitDataObject clears it.
        /// </summary>
        WIA.Device _device;
        /// <summary>
        /// Supplies DeviceModelList, which ExtractCurrentDevice searches by driver ID.
        /// LoadConnectionDevices creates it.
        /// </summary>
        ProtableDeviceControl _protableDevice;
        /// <summary>
        /// Set by ExtractCurrentDevice to the matched device's info, or null when nothing matched.
        /// DeleteDevicesPicture calls Connect on it.
        /// </summary>
        WIA.DeviceInfo _deviceInfo;

        /// <summary>
        /// 枚举设备结果
        /// </summary>
        public EnumDevice EnumResult;

        /// <summary>
        /// Holds the instance returned by every CreateInstence call after the first.
        /// </summary>
        private static DeviceCameraControl _instence;

        /// <summary>
        /// 存放Win8下Apple设备驱动ID的字段
        /// </summary>
        private Dictionary<string, string> _deviceDriverDict = new Dictionary<string, string>();

         /// <summary>
        /// iphone、ipad版本驱动ID
        /// </summary>
        public Dictionary<string, string> DeviceDriverDict
        {
            get { return _deviceDriverDict; }
            // Replacing the dictionary changes what ExtractCurrentDevice looks up. InitDataObject
            // clears whichever dictionary is current.
            set { _deviceDriverDict = value; }
        }

        #endregion Attributes

        #region Static Methods

        /// <summary>
        /// Lazily creates the instance on first call, so the driver map, device list and connection
        /// are shared by all callers.
        /// </summary>
        public static DeviceCameraControl CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new DeviceCameraControl();
            }
            return _instence;
        }

        #endregion Static Methods

        /// <summary>
        /// 初始化数据对象
        /// </summary>
        private void InitDataObject()
        {
            // Drops every cached object so a new load starts empty. Because _protableDevice
            // becomes null, LoadConnectionDevices always builds a fresh one.
            if (this._device != null)
            {
                this._device = null;
            }
            if (this._deviceInfo != null)
            {
                this._deviceInfo = null;
            }
            if (this._protableDevice != null)
            {
                this._protableDevice = null;
            }
            // Clearing the map keeps entries from an earlier scan from matching in
            // ExtractCurrentDevice. It also stops the Add in QueryAppleUsbDeviceDriver from
            // hitting keys left over from a previous scan.
            if (this.DeviceDriverDict.Count > 0)
            {
                this.DeviceDriverDict.Clear();
            }
        }

        #region Public Methods

        /// <summary>
        /// Purpose：loading iPhone iPad iPod Touch Devices
        /// </summary>
        public void LoadConnectionDevices()
        {
            // Must run first: it resets the device, the device info and the driver map from any
            // prior load.
            this.InitDataObject();

            //验证注册表AccessDevices键值
            VerifyWiaAUTRegSvr verifyHandle = VerifyWiaAUTRegSvr.CreateInstence();
            // The USB scan and device enumeration run only when this check passes. Otherwise
            // EnumResult becomes RegSvrError.
            bool isGo = verifyHandle.VerifyRegistryKey();
            LogMessager.WriteInfo("VerifyRegistryKey Result:" + isGo);
            if (isGo)
            {
                //查找拇指驱动PIDVID与DeviceUUID
                this.QueryAppleUsbDeviceDriver();

                // Always true here, because InitDataObject has just set the field to null.
                if (this._protableDevice == null)
                {
                    try
                    {
                        this._protableDevice = new ProtableDeviceControl();
                    }
                    catch (Exception exp)
                    {
                        // A failed construction leaves the field null, which the next check turns
                        // into RegSvrError.
                        LogMessager.WriteInfo("Init DeviceManagerClass Error! Exception:" + exp.Message);
                    }
                }
                if (this._protableDevice != null)
                {
                    this._protableDevice.RefreshDeviceList();
                    // A null or empty device list gives NoDevices, any entry gives Success. Both a
                    // failed registry check and a failed construction give RegSvrError.
                    if (this._protableDevice.DeviceModelList == null || this._protableDevice.DeviceModelList.Count == 0)
                    {
                        this.EnumResult = EnumDevice.NoDevices;
                    }
                    else
                    {
                        this.EnumResult = EnumDevice.Success;
                    }
                }
                else
                {
                    this.EnumResult = EnumDevice.RegSvrError;
                }
            }
            else
            {
                this.EnumResult = EnumDevice.RegSvrError;
            }

            LogMessager.WriteInfo("EnumResult:" + this.EnumResult);
        }

        /// <summary>
        /// 查询Win8下所有设备的驱动ID
        /// </summary>
        private void QueryAppleUsbDeviceDriver()
        {
            ManagementObjectCollection usbDevides = null;
            // Each returned Win32_USBHub object is checked for its Name and DeviceID properties.
            ManagementObjectSearcher searchObject = new ManagementObjectSearcher("SELECT * FROM Win32_USBHub");
            try
            {
                // An exception from the query is logged and treated as no devices, so the map
                // stays empty.
                usbDevides = searchObject.Get();
            }
            catch (Exception exp)
            {
                usbDevides = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exp.StackTrace, exp.Message), LogMessager.LogMessageType.Info);
            }

            if (usbDevides != null && usbDevides.Count > 0)
            {
                string DeviceDescription = "";
                string[] items;
                foreach (ManagementObject device in usbDevides)//USB设备描述
                {
                    DeviceDescription = "";
                    try
                    {
                        // Reading a property the object lacks throws; the catch treats that as an
                        // empty name, and the device is skipped.
                        DeviceDescription = device["Name"] != null ? device["Name"].ToString() : "";
                    }
                    catch
                    {
                        DeviceDescription = "";
                        LogMessager.WriteInfo("Properties Not Contains Name!");
                    }
                    //判断USB设备是否IOS系列产品
                    if (!string.IsNullOrEmpty(DeviceDescription) && DeviceDescription.ToLower().Contains("apple"))
                    {
                        //查询驱动键值
                        string driverID = "";
                        try
                        {
                            // The DeviceID is the source of both the vendor/product segment and
                            // the instance UUID.
                            driverID = device["DeviceID"] != null ? device["DeviceID"].ToString() : "";
                        }
                        catch
                        {
                            driverID = "";
                            LogMessager.WriteInfo("Properties Not Contains DeviceID!");
                        }
                        if (!string.IsNullOrEmpty(driverID))
                        {
                            //查询当前驱动PIDVID and DeviceUUID
                            string driverUUID = "";
                            string pid_vid = "";
                            // Example: DeviceID "USB\VID_1234&PID_5678\ABC123" splits into "USB",
                            // "VID_1234&PID_5678" and "ABC123". pid_vid is the second part and
                            // driverUUID is the last part lowercased, "abc123".
                            items = driverID.Split('\\');
                            if (items != null && items.Length > 0)
                            {
                                pid_vid = items[1];
                                driverUUID = items.Last().ToLower();

                                //查询注册表当前驱动ID
                                string iosDriverID = this.QueryRegeditTableIsClassID(pid_vid, driverUUID);
                                // An empty result means one of the registry lookups failed, and
                                // nothing is stored.
                                if (!string.IsNullOrEmpty(iosDriverID))
                                {
                                    // The map is keyed by the lowercased UUID, which
                                    // ExtractCurrentDevice later matches against the device's
                                    // SerialNumberForHashing. Dictionary.Add throws if the same
                                    // UUID is met twice in one scan.
                                    DeviceDriverDict.Add(driverUUID, iosDriverID);
                                }
                                else
                                {
                                    LogMessager.WriteInfo("driverID Is Null");
                                }
                            }
                            else 
                            {
                                LogMessager.WriteInfo("Get PIDVID Error![QueryRegeditTableIsClassID]");
                            }

                        }
                        else
                        {
                            LogMessager.WriteInfo("driverID Is Null");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询注册表IOS的系列驱动ID
        /// </summary>
        /// <param name="PIDVID">驱动PIDVID</param>
        /// <param name="DeviceUUID">驱动UUID</param>
        private string QueryRegeditTableIsClassID(string PIDVID, string DeviceUUID)
        {
            // The result. It stays empty on invalid input or any missing registry key or value.
            string farther = "";

            //验证输入项
            if (!string.IsNullOrEmpty(PIDVID) && !string.IsNullOrEmpty(DeviceUUID))
            {
                bool isOK = false;//是否存在子键值

                Register rge = null;
                string strKeyOne = "";
                // Rewrites only the case of the prefixes. Example: "VID_1234&PID_5678" becomes
                // "vid_1234&pid_5678" and then "Vid_1234&Pid_5678".
                string newPID_VID = PIDVID.ToLower().Replace("vid", "Vid").Replace("pid", "Pid");

                // Reads under HKLM from ControlSet001, keyed by the normalised segment and the
                // lowercased UUID.
                strKeyOne = string.Format(@"SYSTEM\ControlSet001\Enum\USB\{0}\{1}", newPID_VID, DeviceUUID);
                rge = new Register(strKeyOne, RegDomain.LocalMachine);
                if (rge.IsSubKeyExist())
                {
                    isOK = true;
                }

                if (isOK)
                {
                    string parentIdPrefix = "";

                    // If ParentIdPrefix exists and is non-empty, it gets "&0" appended ("P"
                    // becomes "P&0"). If it exists but is empty, it stays empty. If the value is
                    // absent, "0" is used.
                    if (rge.IsRegeditKeyExist("ParentIdPrefix"))
                    {
                        object parentObj = rge.ReadRegeditKey("ParentIdPrefix");
                        parentIdPrefix = parentObj != null ? parentObj.ToString() : "";

                        if (!string.IsNullOrEmpty(parentIdPrefix))
                        {
                            parentIdPrefix = parentIdPrefix + "&0";
                        }
                    }
                    else
                    {
                        parentIdPrefix = "0";
                    }

                    // Uses the original PIDVID text, not the case-normalised one. Example:
                    // "VID_1234&PID_5678&MI_00\P&0".
                    string strKeyTwo = string.Format(@"{0}&MI_00\{1}", PIDVID, parentIdPrefix);
                    string strKeyValue = string.Format(@"SYSTEM\ControlSet001\Enum\USB\{0}", strKeyTwo);
                    Register rgeTow = new Register(strKeyValue, RegDomain.LocalMachine);
                    if (rgeTow.IsSubKeyExist())
                    {
                        // The Driver value of this interface key is what the method returns.
                        if (rgeTow.IsRegeditKeyExist("Driver"))
                        {
                            object farObj = rgeTow.ReadRegeditKey("Driver");
                            farther = farObj != null ? farObj.ToString() : "";
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("MI_00 Register Info Not Exist!");
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Register Info Not Exist!");
                }
            }
            else
            {
                LogMessager.WriteInfo("PIDVID&DeviceUUID Is Null!");
            }

            return farther;
        }

        /// <summary>
        /// Purpose：find the WIA device info of the current device by its driver ID
        /// </summary>
        /// <returns>true if the device info was found</returns>
        public bool ExtractCurrentDevice(IPod _ipod)
        {
            // With a device already connected, the method returns true without looking at _ipod.
            if (this._device != null)
            {
                return true;
            }
            bool result = true;


            //获取当前设备的DeviceInfo
            try
            {
                string sn = "";
                DeviceInfoModel deviceModel = null;

                // This value must equal a lowercased UUID key stored by QueryAppleUsbDeviceDriver
                // for a match to be found.
                sn = _ipod.DeviceInfo.SerialNumberForHashing;

                if (DeviceDriverDict.ContainsKey(sn))
                {
                    string driverID = DeviceDriverDict[sn];
                    if (!string.IsNullOrEmpty(driverID))
                    {
                        // The == comparison with UniqueDeviceID is case-sensitive, so the
                        // lowercased driver ID matches only lowercase IDs.
                        driverID = driverID.ToLower();
                        deviceModel = this._protableDevice.DeviceModelList.Find(d => d.UniqueDeviceID == driverID);
                    }
                }
                else
                {
                    this._deviceInfo = null;
                }

                if (deviceModel != null && deviceModel.DeviceInfoItem != null)
                {
                    this._deviceInfo = deviceModel.DeviceInfoItem;
                    result = true;
                }
                else
                {
                    this._deviceInfo = null;
                }
            }
            catch
            {
                // Any exception, such as a null _ipod or _protableDevice, ends with no device info
                // and a false result.
                this._deviceInfo = null;
            }

            // The result is true only when a DeviceInfo was actually chosen.
            if (this._deviceInfo == null)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 删除指定图片
        /// </summary>
        /// <param name="PictureArray"></param>
        /// <returns>List<string>-Indicate DeleteOK PhotoName</returns>
        public List<string> DeleteDevicesPicture(string[] PictureArray)
        {
            List<string> PictureArrayName = new List<string>();
            int ErrorCode = 0;

            // A null or empty name array returns null. This differs from an empty list, which
            // means nothing matched.
            if (PictureArray == null || PictureArray.Count() == 0)
            {
                LogMessager.WriteInfo("Remove Picture Is Null!Error Code:-1");
                ErrorCode = -1;
            }

            if (ErrorCode < 0)
            {
                return null;
            }

            try
            {
                if (this._device == null)
                {
                    // Needs ExtractCurrentDevice to have set _deviceInfo. If it is null, or
                    // Connect fails, the exception is logged and the method returns null. A
                    // successful connection is kept for later calls.
                    this._device = this._deviceInfo.Connect();//Connect iPhone
                }
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Connect Device Failded!Error Code:-2");
                ErrorCode = -2;
            }

            if (ErrorCode < 0)
            {
                return null;
            }

            Items PictureItems = null;
            if (this._device != null)
            {
                // The WIA item collection; its indexes start at 1, unlike the list copy made from
                // it.
                PictureItems = this._device.Items;
            }
            if (PictureItems != null && PictureItems.Count > 0)
            {
                LogMessager.WriteInfo("Start Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
                //转换为List Items
                List<Item> DeviceItems = PictureItems.Cast<Item>().ToList();

                // An empty copy returns null here.
                if (DeviceItems == null || DeviceItems.Count() == 0)
                {
                    LogMessager.WriteInfo("Device Item List Is Null! Error Code:-3");
                    ErrorCode = -3;
                    return null;
                }
                //委托入参项
                Item SearchItem = null;
                int DeleteCount = 0;
                foreach (var item in PictureArray)
                {
                    SearchItem = null;
                    // Names match ignoring case under the current culture. An exception during the
                    // search counts as no match, and the name is skipped.
                    try
                    {
                        //委托
                        SearchItem = DeviceItems.Find(p => p.Name.Equals(item, StringComparison.CurrentCultureIgnoreCase));
                    }
                    catch
                    {
                        SearchItem = null;
                    }
                    
                    if (SearchItem != null)
                    {
                        // Converts the list position to the collection's 1-based index. Example:
                        // the match at list index 2 is removed with PictureItems.Remove(3).
                        // Removing the same item from DeviceItems keeps later positions aligned
                        // with PictureItems.
                        DeleteCount = DeviceItems.IndexOf(SearchItem);
                        if (DeleteCount >= 0)
                        {
                            DeleteCount = DeleteCount + 1;//从Index的1开始，所以+1
                            PictureItems.Remove(DeleteCount);

                            //移除删除项
                            DeviceItems.Remove(SearchItem);

                            // Only names actually removed are returned. Unmatched names are left
                            // out, and a repeated name finds nothing the second time.
                            PictureArrayName.Add(item);
                        }
                    }
                }

                this._device.ExecuteCommand("{9B26B7B2-ACAD-11D2-A093-00C04F72DC3C}");//Refresh Device

                LogMessager.WriteInfo("End Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

                GC.Collect();
            }
            else
            {
                // A device with no items returns the empty list rather than null.
                LogMessager.WriteInfo("Device Item List Is Null! Error Code:-3");
                ErrorCode = -3;
            }

            return PictureArrayName;
        }

        #endregion Public Methods
    }
}
