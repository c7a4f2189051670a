// Stand-in for the maker's device library and the device: the device families (from device.xml's model).
namespace CalrivioPodLib
{
    public enum IPodFamily
    {
        Unknown = 0,
        iPod_shuffle,
        iPod_nano,
        iPod_classic,
        iPod_touch,
        iPod_touch_2G,
        iPod_touch_3G,
        iPod_touch_4G,
        iPod_touch_5G,
        iPhone,
        iPad
    }
}
