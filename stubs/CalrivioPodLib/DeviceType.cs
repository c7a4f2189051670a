// Stand-in for the maker's device library and the device: the broad kind of a connected device.
namespace CalrivioPodLib
{
    public enum DeviceType
    {
        iPod,
        iPhone,
        iPad
    }
}
