// Stand-in for the maker's device library and the device: names of device families, as IPodFamily values.
namespace CalrivioPodLib.Parsers.iTunesDB
{
    public static class DeviceFamily
    {
        public const IPodFamily iPod_touch = IPodFamily.iPod_touch;

        public const IPodFamily iPod_touch_4G = IPodFamily.iPod_touch_4G;
    }
}
