using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TransferUI.Utilities
{
    public enum DowniTunesType
    {
        /// <summary>
        /// iTunes needs update
        /// </summary>
        NeedUpdate = 0,
        /// <summary>
        /// Install iTunes
        /// </summary>
        InstalliTunes = 1,
        /// <summary>
        /// Phishing iTunes Site
        /// </summary>
        Phishing = 2,
        /// <summary>
        /// SoftWare Upgrade --reconnect
        /// </summary>
        UpgradeSoftWare = 3,
        /// <summary>
        /// stalling Drivers
        /// </summary>
        InstallDriver = 4,
        /// <summary>
        /// no install iTunes
        /// </summary>
        NoneiTunes = 5,
        /// <summary>
        /// if first ,stalling Drivers , than use phone
        /// </summary>
        StallingDrivers = 6,
        /// <summary>
        /// ifsecond,in use patch
        /// </summary>
        None=7
    }

    /// <summary>
    /// how Device Connect Screen
    /// </summary>
    public enum DeviceConnectType
    {
        //use images UI
        ///<summary>
        /// loading
        ///</summary>
        connecting = 0,
        ///<summary>
        /// loading
        ///</summary>
        preparedate = 1,
        ///<summary>
        /// used for application loading view
        ///</summary>
        loadingview = 2,
        ///<summary>
        /// loading
        ///</summary>
        reconnect = 3,
        ///<summary>
        /// loading
        ///</summary>
        noconnect = 4,
        ///<summary>
        /// loading
        ///</summary>
        wifiSwitchUsb = 5,
        ///<summary>
        /// loading
        ///</summary>
        usbSwitchWifi = 6//use images UI
    }
}
