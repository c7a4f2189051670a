// Stand-in for the Windows portable-device COM API (WPD): reads the properties of a device object.
namespace PortableDeviceApiLib
{
    public interface IPortableDeviceProperties
    {
        /// <summary>All properties of the object (pKeys null).</summary>
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
    }
}
