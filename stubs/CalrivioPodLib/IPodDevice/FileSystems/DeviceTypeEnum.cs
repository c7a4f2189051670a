// Stand-in for the maker's device library and the device: the device kinds (device.xml's type, or taken from its model).
namespace CalrivioPodLib.IPodDevice.FileSystems
{
    public enum DeviceTypeEnum
    {
        Unknown = 0,
        classic,
        nano,
        ios,
        IPodTouch,
        IPodTouchSecond,
        IPadOne,
        Tablet,
        Phone_NorFlash,
        Phone_NorFlashSLC
    }
}
