// Stand-in for the maker's device library and the device: the count of devices the caller shows.
namespace CalrivioPodLib
{
    public static class Device
    {
        public static int DeviceCount;
    }
}
