// Stand-in for the Windows camera COM API (WIA automation): the device manager interface.
namespace WIA
{
    public interface DeviceManager
    {
        DeviceInfos DeviceInfos { get; }
    }
}
