// Stand-in for the maker's device library and the device: how a device is connected (a device folder is a cable connection).
namespace IPhoneConnector
{
    public enum ConnetTypeEnum
    {
        ipod,
        WiFi
    }
}
