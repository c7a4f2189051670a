// Stand-in for the maker's device library and the device: what is known of a device when it is first seen
// (the sender of CIPodConnect.OnIPodConnected).
namespace CalrivioPodLib.CPod
{
    public class DeviceBaseInfo
    {
        /// <summary>Suffix of the key of a device connected over Wi-Fi.</summary>
        public const string WIFI = "WIFI";

        internal DeviceBaseInfo(string serialnumber, string devicename, IPodFamily devicetype)
        {
            Serialnumber = serialnumber;
            Devicename = devicename;
            Devicetype = devicetype;
        }

        public string Serialnumber { get; private set; }

        public string Devicename { get; private set; }

        public IPodFamily Devicetype { get; private set; }

        public DeviceType Type
        {
            get
            {
                if (Devicetype == IPodFamily.iPhone)
                    return DeviceType.iPhone;
                if (Devicetype == IPodFamily.iPad)
                    return DeviceType.iPad;
                return DeviceType.iPod;
            }
        }
    }
}
