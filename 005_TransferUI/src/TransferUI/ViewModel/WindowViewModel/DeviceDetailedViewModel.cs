/*
 * Lists a connected device's details as key/value rows for binding. The constructor fills three
 * rows at once from the device info: name, serial number, and model with a rounded capacity. For
 * iOS devices, a worker thread then queries the phone for more data, overwrites the name row and
 * appends one row per non-empty value. Each append is marshalled to the UI dispatcher because the
 * collection is bound on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TransferUI.Utilities;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using CalrivioPodLib;
using System.Windows.Input;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class DeviceDetailedViewModel : ViewModelBase
    {
        IPhoneConnector.IPhone _iphone;
        public IPod podObj;

        /// <summary>
        /// Kept as a field so the worker thread can overwrite the existing name row in place
        /// instead of adding a second name row.
        /// </summary>
        DeviceDetailedModel detailedName;

        public ObservableCollection<DeviceDetailedModel> DetailedDatas
        {
            get { return _detailedDatas; }
            set
            {
                _detailedDatas = value;
                base.OnPropertyChanged("DetailedDatas");
            }
        }

        /// <summary>
        /// details device inf
        /// </summary>
        ObservableCollection<DeviceDetailedModel> _detailedDatas = new ObservableCollection<DeviceDetailedModel>();

        /// <summary>
        /// A null device leaves DetailedDatas empty and starts no thread.
        /// </summary>
        public DeviceDetailedViewModel(IPod ipod)
        {
            if (ipod != null)
            {
                podObj = ipod;
                _iphone = podObj.iPhoneObject;
                LoadDeviceDetailedInfo();
            }
        }

        /// <summary>
        /// load devices info
        /// </summary>
        private void LoadDeviceDetailedInfo()
        {
            CreateBaseDetailed();
            // Only iOS devices get the extra query; other devices show just the three base rows.
            if (podObj.DeviceInfo.IsIosDevice == true)
            {
                ExtrackIosDeviceInfo();
            }
        }

        /// <summary>
        /// extrack source devices info
        /// </summary>
        private void ExtrackIosDeviceInfo()
        {
            // The query runs off the UI thread so a slow device does not freeze the window; the
            // base rows are already visible meanwhile.
            Thread th = new Thread(new ThreadStart(() =>
            {  // add new thread
                var detailedItems = _iphone.GetDeviceDetailedDatas();
                if (detailedItems != null && detailedItems.Count > 0)
                {
                    foreach (KeyValuePair<string, object> item in detailedItems)
                    {
                        // Values that are null or print as an empty string are skipped and produce
                        // no row.
                        if (item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()))
                        {
                            // The DeviceName entry updates the existing first row rather than
                            // appending a new one.
                            if (item.Key == "DeviceName")
                            {
                                if (item.Value != null)
                                {
                                    detailedName.ValueText = item.Value.ToString();
                                }
                            }
                            else
                            {
                                // The row label comes from a "DeviceDetailed_" resource; when no
                                // resource exists for the key, the raw key is shown instead.
                                string keyName = LanguageResManager.GetResourceValue("DeviceDetailed_" + item.Key);
                                if (string.IsNullOrEmpty(keyName))
                                {
                                    keyName = item.Key;
                                }
                                DeviceDetailedModel detailedItem = new DeviceDetailedModel();
                                detailedItem.KeyName = keyName;
                                if (item.Value != null)
                                {
                                    // Lower-cased only for the comparison, so "True" or "FALSE"
                                    // become the localized Yes/No, while every other value keeps
                                    // its original text.
                                    string val = item.Value.ToString().ToLower();
                                    if (val == "true")
                                    {
                                        detailedItem.ValueText = LanguageResManager.GetResourceValue("Button_Yes");
                                    }
                                    else if (val == "false")
                                    {
                                        detailedItem.ValueText = LanguageResManager.GetResourceValue("Button_No");
                                    }
                                    else
                                    {
                                        detailedItem.ValueText = item.Value.ToString();
                                    }
                                }
                                // Invoke blocks until the add has run on the UI thread, where a
                                // bound ObservableCollection must be changed; rows appear in the
                                // dictionary's enumeration order.
                                App.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    DetailedDatas.Add(detailedItem);
                                }));
                            }
                        }
                    }
                }
            }));
            th.Name = "DeviceDetailThread";
            th.Start();
        }

        /// <summary>
        /// create base detailed velaur
        /// </summary>
        private void CreateBaseDetailed()
        {
            // Rows are added in the fixed order name, serial, description, so the name row is
            // always first.
            detailedName = new DeviceDetailedModel();
            detailedName.KeyName = LanguageResManager.GetResourceValue("DeviceDetailed_DeviceName");
            detailedName.ValueText = podObj.DeviceInfo.DeviceName;
            DetailedDatas.Add(detailedName);

            DeviceDetailedModel serialNumber = new DeviceDetailedModel();
            serialNumber.KeyName = LanguageResManager.GetResourceValue("DeviceDetailed_SerialNumber");
            serialNumber.ValueText = podObj.DeviceInfo.SerialNumber;
            DetailedDatas.Add(serialNumber);

            long disk = podObj.DeviceInfo.TotalDiskCapacity;
            DeviceDetailedModel description = new DeviceDetailedModel();
            description.KeyName = LanguageResManager.GetResourceValue("DeviceDetailed_Description");
            // The description is the family enum name with underscores removed, followed by the
            // rounded capacity, for example "... (16G)".
            description.ValueText = podObj.DeviceInfo.Family.ToString().Replace("_", "") + " (" + GetDeviceDisk() + "G)";
            DetailedDatas.Add(description);
        }

        /// <summary>
        /// get device disk size
        /// </summary>
        /// <returns></returns>
        private int GetDeviceDisk()
        {
            long podDevcieDisk = podObj.DeviceInfo.TotalDiskCapacity;
            // Converts bytes to GiB, rounded by Convert.ToInt32 to the nearest integer (ties to
            // even). Example: 15,000,000,000 / 1,073,741,824 = 13.97, which becomes 14, and the
            // tiers below raise it to 16.
            int devcieDiskActive = Convert.ToInt32(podDevcieDisk / 1073741824.0);

            // Rounds up to the next of 8, 16, 32, 64 or 128; zero and values above 128 pass
            // through unchanged, so 250 stays 250.
            if (devcieDiskActive > 0 && devcieDiskActive <= 8)
            {
                devcieDiskActive = 8;
            }
            else if (devcieDiskActive > 8 && devcieDiskActive <= 16)
            {
                devcieDiskActive = 16;
            }
            else if (devcieDiskActive > 16 && devcieDiskActive <= 32)
            {
                devcieDiskActive = 32;
            }
            else if (devcieDiskActive > 32 && devcieDiskActive <= 64)
            {
                devcieDiskActive = 64;
            }
            else if (devcieDiskActive > 64 && devcieDiskActive <= 128)
            {
                devcieDiskActive = 128;
            }

            return devcieDiskActive;
        }
    }

    /// <summary>
    /// One key/value row; both setters raise change notification, so a bound row refreshes when the
    /// worker thread updates the name value.
    /// </summary>
    public class DeviceDetailedModel : ViewModelBase
    {
        public string KeyName
        {
            get { return _keyName; }
            set
            {
                _keyName = value;
                base.OnPropertyChanged("KeyName");
            }
        }

        public string ValueText
        {
            get { return _valueText; }
            set
            {
                _valueText = value;
                base.OnPropertyChanged("ValueText");
            }
        }

        /// <summary>
        /// key name
        /// </summary>
        string _keyName = "";

        /// <summary>
        /// key value
        /// </summary>
        string _valueText = "";

        public DeviceDetailedModel() { }
    }
}
