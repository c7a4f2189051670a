/*
 * Builds the choice list for a device-picker window and reports the user's choice. The constructor
 * looks up each device key through CIPodManager and turns it into a ToDeviceSelectDetailViewModel
 * row. Each row is labelled with the device name, free space and an icon chosen by device type,
 * and the first row is preselected. OK stores the selected row's key in SelectDeviceIdentity, sets
 * IsToDevice and closes the window; Cancel clears IsToDevice and closes it. Those two public
 * fields are the only result this class exposes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TransferUI.View.Windows;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.IPodDevice.FileSystems;
using TransferUI.Utilities;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// Represents one selectable row of the device list; each setter stores the value and raises a
    /// change notification so the bound row updates.
    /// </summary>
    public class ToDeviceSelectDetailViewModel : ViewModelBase
    {
        private bool _isSelected;

        private string _deviceName;

        private string _deviceIdentity;

        private string _deviceIconPath;

        private string _deviceFree;

        /// <summary>
        /// IsSelected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                this._isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets the DeviceName ().
        /// </summary>
        public string DeviceName
        {
            get { return this._deviceName; }
            set
            {
                this._deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        /// <summary>
        /// Gets or sets the DeviceIdentity ().
        /// </summary>
        public string DeviceIdentity
        {
            get { return this._deviceIdentity; }
            set
            {
                this._deviceIdentity = value;
                OnPropertyChanged("DeviceIdentity");
            }
        }

        /// <summary>
        /// Gets or sets the DeviceIconPath ().
        /// </summary>
        public string DeviceIconPath
        {
            get { return this._deviceIconPath; }
            set
            {
                this._deviceIconPath = value;
                OnPropertyChanged("DeviceIconPath");
            }
        }
        /// <summary>
        /// Gets or sets the DeviceFree .
        /// </summary>
        public string DeviceFree
        {
            get { return this._deviceFree; }
            set
            {
                this._deviceFree = value;
                OnPropertyChanged("DeviceFree");
            }
        }

    }

    public class ToDeviceSelectViewModel : ViewModelBase
    {
        private ObservableCollection<ToDeviceSelectDetailViewModel> _devicesCollection;

        private ICommand _oKCommand;

        private ICommand _cancelCommand;

        /// <summary>
        /// Set true whenever at least one key resolved to a device, and false when keys were given
        /// but none resolved; it stays false for a null or empty key list.
        /// </summary>
        public bool IsTwoDevices;
        /// <summary>
        /// The window this model closes on OK or Cancel; it may be null, in which case only the
        /// result fields change.
        /// </summary>
        private System.Windows.Window _toDeviceWindow;
        /// <summary>
        /// Becomes true only after OK picks a device; Cancel sets it false.
        /// </summary>
        public bool IsToDevice;

        /// <summary>
        /// Gets or sets the DevicesCollection ().
        /// </summary>
        public ObservableCollection<ToDeviceSelectDetailViewModel> DevicesCollection
        {
            get { return this._devicesCollection; }
            set
            {
                this._devicesCollection = value;
                OnPropertyChanged("DevicesCollection");
            }
        }
        /// <summary>
        /// Gets or sets the OKCommand ().
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                // Builds a new RelayCommand on every read, and that command runs DefiniteToDevice.
                return new RelayCommand(param =>
                {
                    this.DefiniteToDevice();
                });
            }
            set
            {
                this._oKCommand = value;
                OnPropertyChanged("OKCommand");
            }
        }
        /// <summary>
        /// Gets or sets the CancelCommand ().
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    this.CancelWindow();
                });
            }
            set
            {
                this._cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }
        public string SelectDeviceIdentity = "";

        /// <summary>
        /// initialization of ToDeviceSelectViewModel.
        /// </summary>
        public ToDeviceSelectViewModel( List<string> DevicesIdentityList,System.Windows.Window todevicewindow)
        {
            this._toDeviceWindow = todevicewindow;
            // The property is always null at this point, so a fresh collection is created before
            // rows are added.
            if (this.DevicesCollection == null)
	        {
                this.DevicesCollection = new ObservableCollection<ToDeviceSelectDetailViewModel>();
	        }
            this.CreateDevieceList(DevicesIdentityList);
        }

        private void CreateDevieceList(List<string> DevicesIdentityList)
        {
            if ((DevicesIdentityList!=null)&&(DevicesIdentityList.Count>0))
            {
                IPod ipod;
                ToDeviceSelectDetailViewModel deviceitem;
                foreach (string item in DevicesIdentityList)
	            {
		            // Keys with no matching device are skipped, so the collection can hold fewer
		            // rows than keys given.
		            ipod=CIPodManager.getInstence().GetCIPodByKey(item);
                    if (ipod !=null)
                    {
                        deviceitem = new ToDeviceSelectDetailViewModel();
                        deviceitem.DeviceIdentity = item;
                        // The label joins the device name, a localized free-space caption and
                        // TotalDataAvailable formatted by ToolsHelperView.GetFileSizeString.
                        deviceitem.DeviceName = ipod.DeviceInfo.DeviceName + LanguageResManager.GetResourceValue("Message_ToDevice_FreeSpace")+Utilities.ToolsHelperView.GetFileSizeString(ipod.DeviceInfo.TotalDataAvailable,2,true);
                        // Both phone device types get the phone icon, Tablet gets the tablet icon,
                        // and every other type falls back to the player icon.
                        if ((ipod.DeviceInfo.DeviceType == DeviceTypeEnum.Phone_NorFlash)
                            || (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.Phone_NorFlashSLC) )
                        {
                            deviceitem.DeviceIconPath = "/Resources/Image/Common/iphone-icon.png";
                        }
                        else if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.Tablet)
                        {
                            deviceitem.DeviceIconPath = "/Resources/Image/Common/ipad-icon.png";
                        }
                        else
                        {
                            deviceitem.DeviceIconPath = "/Resources/Image/Common/ipod-icon.png";
                        }
                        this.DevicesCollection.Add(deviceitem);
                    }
	            }

                if ((this.DevicesCollection!=null)&&(this.DevicesCollection.Count>0))
                {
                    this.IsTwoDevices = true;
                    // Preselecting the first row lets OK work without any click; for example, keys
                    // A and B that both resolve give two rows with A selected.
                    this.DevicesCollection[0].IsSelected = true ;

                }
                else
                {
                    this.IsTwoDevices = false;
                }  

            }
        }
        private void DefiniteToDevice()
        {
            if ((this.DevicesCollection != null) && (this.DevicesCollection.Count > 0))
            {
                 // When several rows are marked selected, only the first in collection order is
                 // used.
                 var itemlist = this.DevicesCollection.Where(d => d.IsSelected);
                 // With nothing selected, the method does nothing and the window stays open.
                 if ((itemlist != null) && (itemlist.Count() > 0))
                 {
                     ToDeviceSelectDetailViewModel ipoditem = itemlist.First();
                     if (ipoditem!=null)
                     {
                         // Both result fields are set before Close, so they already hold the
                         // choice when the window closes.
                         this.IsToDevice = true;
                         this.SelectDeviceIdentity = ipoditem.DeviceIdentity;
                         if (this._toDeviceWindow!=null)
                         {
                             this._toDeviceWindow.Close();
                         }
                     }
                 }
            }
        }
        private void CancelWindow()
        {
            // SelectDeviceIdentity keeps its previous value; IsToDevice set to false marks the
            // cancel.
            this.IsToDevice = false;
            if (this._toDeviceWindow!=null)
            {
                this._toDeviceWindow.Close();
            }
        }
    }
}
