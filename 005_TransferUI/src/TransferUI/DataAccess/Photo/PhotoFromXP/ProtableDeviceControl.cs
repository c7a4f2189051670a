/*
 * Builds the list of attached Apple devices from the WIA device manager, each tagged with its
 * unique device ID in lower case. The constructor creates one DeviceManager and an empty list.
 * RefreshDeviceList then clears and refills that same list on every call. Devices are skipped if
 * the manufacturer text read from their WIA properties does not contain "apple" or if they have no
 * unique ID. Exceptions during enumeration are only logged, so the list keeps whatever was added
 * before the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WIA;
using ToolsHelper.SysLog;
using System.Runtime.InteropServices;


namespace TransferUI.DataAccess.Photo.PhotoFromXP
{
    public partial class ProtableDeviceControl
    {
        private DeviceManager _device;

        public List<DeviceInfoModel> DeviceModelList
        {
            get { return _deviceModelList; }
            set { _deviceModelList = value; }
        }

        private List<DeviceInfoModel> _deviceModelList;


        public ProtableDeviceControl()
        {
            // DeviceManagerClass is the COM coclass behind the DeviceManager interface, so
            // creating it needs the WIA automation library to be registered.
            _device = new DeviceManagerClass();
            if (DeviceModelList == null)
            {
                DeviceModelList = new List<DeviceInfoModel>();
            }
        }


        /// <summary>
        /// 刷新设置
        /// </summary>
        public void RefreshDeviceList()
        {
            try
            {
                // The list is cleared rather than replaced, so the list object stays the same and
                // references taken earlier see the new contents.
                if (DeviceModelList != null && DeviceModelList.Count > 0)
                {
                    DeviceModelList.Clear();
                }

                // With no WIA devices, the list stays empty after the clear above, and only a log
                // line records it.
                if (_device.DeviceInfos != null && _device.DeviceInfos.Count > 0)
                {
                    foreach (DeviceInfo item in _device.DeviceInfos)
                    {
                        string manufacturer = GetDeviceDescription(item.Properties);
                        if (CheckDeviceIsApple(manufacturer))
                        {
                            string uniqueDeviceID = GetDeviceUniqueDeviceID(item.Properties);
                            if (!String.IsNullOrEmpty(uniqueDeviceID))
                            {
                                DeviceInfoModel deviceModel = new DeviceInfoModel();
                                deviceModel.DeviceInfoItem = item;
                                // The ID is stored lower-cased, so "A1B2" from WIA is kept as
                                // "a1b2"; any code matching against these IDs must lower-case its
                                // own side.
                                deviceModel.UniqueDeviceID = uniqueDeviceID.ToLower();
                                DeviceModelList.Add(deviceModel);
                            }
                            else
                            {
                                LogMessager.WriteInfo("Unique Device ID Is Null.");
                            }
                        }
                    } 
                }
                else
                {
                    LogMessager.WriteInfo("Devices Count 0");
                }
            }
            //已知COM错误不能加载WIA相关Device的问题
            //没有插入Apple设备
            catch (COMException ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Case-insensitive substring test: "Apple Inc." and "APPLE" both pass, while null or empty
        /// text returns false.
        /// </summary>
        private bool CheckDeviceIsApple(string manufacturer)
        {
            bool IsApple=false;
            //検出する
            if (!string.IsNullOrEmpty(manufacturer))
            {
                if (manufacturer.ToLower().Contains("apple"))
                {
                    IsApple = true;
                }
            }
            return IsApple;
        }
    }
}
