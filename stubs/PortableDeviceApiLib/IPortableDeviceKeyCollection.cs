// Stand-in for the Windows portable-device COM API (WPD): a set of property keys (the code passes none).
namespace PortableDeviceApiLib
{
    public interface IPortableDeviceKeyCollection
    {
    }
}
