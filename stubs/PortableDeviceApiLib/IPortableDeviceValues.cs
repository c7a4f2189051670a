// Stand-in for the Windows portable-device COM API (WPD): property values of a device object.
namespace PortableDeviceApiLib
{
    public interface IPortableDeviceValues
    {
        void GetStringValue(ref _tagpropertykey key, out string pValue);

        void GetGuidValue(ref _tagpropertykey key, out System.Guid pValue);
    }
}
