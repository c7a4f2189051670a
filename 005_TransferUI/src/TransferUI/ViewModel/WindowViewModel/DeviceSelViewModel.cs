/*
 * Builds a list of connected devices to pick from and maps the picked entry back to its device
 * object. The constructor stores an optional current device and two filter flags, and
 * LoadDeviceInfo asks the CIPodManager singleton for devices, filters them by those flags, turns
 * each into a DeviceItemViewModel in DeviceList and marks the first one selected.
 * GetSelectDeviceIPod then finds the selected entry and looks its device up again by serial
 * number. LoadDeviceInfo must run first, or there is nothing to select and null is returned.
 */
using CalrivioPodLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CalrivioPodLib.CPod;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class DeviceSelViewModel : ViewModelBase
    {

        private IPod _currentIpod = null;
        /// <summary>
        /// When true, LoadDeviceInfo keeps only iOS devices; _isClone narrows that further by major
        /// version and has no effect on its own.
        /// </summary>
        private bool _isSelectOtherIosDevice;
        private bool _isClone;
        /// <summary>
        /// LoadDeviceInfo adds to this collection without clearing it, so each call appends after
        /// any entries already present.
        /// </summary>
        private ObservableCollection<DeviceItemViewModel> _deviceList = new ObservableCollection<DeviceItemViewModel>();

        public DeviceSelViewModel(IPod currentIpod)
        {
            this._currentIpod = currentIpod;
        }

        public DeviceSelViewModel(IPod currentIpod, bool isSelectOtherIosDevice)
        {
            _currentIpod = currentIpod;
            _isSelectOtherIosDevice = isSelectOtherIosDevice;
        }

        public DeviceSelViewModel(IPod currentIpod, bool isSelectOtherIosDevice, bool isClone)
        {
            _currentIpod = currentIpod;
            _isSelectOtherIosDevice = isSelectOtherIosDevice;
            _isClone = isClone;
        }

        public ObservableCollection<DeviceItemViewModel> DeviceList
        {
            get { return _deviceList; }
            set
            {
                _deviceList = value;
                OnPropertyChanged("DeviceList");
            }
        }

        public IPod CurrentIpod
        {
            get
            {
                return this._currentIpod;
            }
            set
            {
                this._currentIpod = value;
            }
        }

        public void LoadDeviceInfo()
        {
            List<IPod> iPodList = null;

            // A given current device is left out of the list by matching its serial number.
            if (CurrentIpod != null)
            {
                // 已经传入设备实例, 加载该实例外的设备
                iPodList = CIPodManager.getInstence().GetOthersCIPod(CurrentIpod.DeviceInfo.SerialNumber);
            }
            else
            {
                // 没有传入设备实例，加载所有设备
                iPodList = CIPodManager.getInstence().GetAllCIPod();
            }

            if (_isSelectOtherIosDevice)
            {
               // 查找所有的IOS设备
               if(_isClone)
                    iPodList = iPodList.FindAll(p => p.DeviceInfo != null && p.DeviceInfo.IsIosDevice && Convert.ToInt32(p.DeviceInfo.Version.Split('.')[0]) > 5);
               else
                    iPodList = iPodList.FindAll(p => p.DeviceInfo != null && p.DeviceInfo.IsIosDevice);

            }

            foreach (IPod iPod in iPodList)
            {
                // Without the iOS filter, entries lacking DeviceInfo are still possible, so they
                // are skipped here.
                if (iPod.DeviceInfo == null)
                    continue;

                DeviceItemViewModel deviceItem = new DeviceItemViewModel();
                deviceItem.DeviceName = iPod.DeviceInfo.DeviceName;
                deviceItem.SerialNo = iPod.DeviceInfo.SerialNumber;

                // The family enum name is lowercased and matched by substring; if no branch
                // matches, DeviceImage and DeviceFamily keep their defaults and the item is still
                // added.
                string iosFamily = iPod.DeviceInfo.Family.ToString().ToLower();

                if (iosFamily.Contains("iphone"))
                {
                    deviceItem.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/iphone.png";
                    deviceItem.DeviceFamily = "iPhone";
                }
                else if (iosFamily.Contains("ipad"))
                {
                    deviceItem.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipad.png";
                    deviceItem.DeviceFamily = "iPad";
                }
                else if (iosFamily.Contains("ipod_touch"))
                {
                    deviceItem.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod.png";
                    deviceItem.DeviceFamily = "iPod Touch";
                }
                else if (iosFamily.Contains("ipod_classic"))
                {
                    deviceItem.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod_classic.png";
                    deviceItem.DeviceFamily = "iPod Classic";
                }
                else if (iosFamily.Contains("ipod_nano"))
                {
                    deviceItem.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod_nano.png";
                    deviceItem.DeviceFamily = "iPod Nano";
                }
                else if (iosFamily.Contains("ipod_shuffle"))
                {
                    deviceItem.DeviceImage = "/Resources/Image/DeviceManageView/DeviceImages/ipod_shuffle.png";
                    deviceItem.DeviceFamily = "iPod Shuffle";
                }

                // FreeSize is filled from TotalDataAvailable.
                deviceItem.FreeSize = iPod.DeviceInfo.TotalDataAvailable;

                DeviceList.Add(deviceItem);
            }

            //默认选中第一个设备
            if (DeviceList.Count > 0)
            {
                // Preselecting the first entry lets GetSelectDeviceIPod return a device even if
                // the user changes nothing.
                DeviceList.First().IsSelected = true;
            }
        }

        /// <summary>
        /// 获取选择设备实例
        /// </summary>
        /// <returns></returns>
        public IPod GetSelectDeviceIPod()
        {
            //如果没有设备列表
            if (DeviceList == null || DeviceList.Count == 0)
            {
                return null;
            }

            // If several entries are marked selected, the first one in list order wins.
            DeviceItemViewModel viewModel = DeviceList.ToList().Find(d => d.IsSelected);
            if (viewModel != null)
            {
                string serialNo = viewModel.SerialNo;
                // The device object is fetched fresh from the manager by serial number rather than
                // kept on the item.
                return CIPodManager.getInstence().GetCIPodByKey(serialNo);
            }

            return null;
        }

    }
}
