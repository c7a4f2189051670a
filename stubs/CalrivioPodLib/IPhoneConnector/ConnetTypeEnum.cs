// Stand-in for the maker's device library and the device: how a device is connected (a device folder is a cable connection:
// an iPod's, or a phone's or tablet's).
namespace IPhoneConnector
{
    public enum ConnetTypeEnum
    {
        ipod,
        iphone,
        WiFi
    }
}
