// Stand-in for the Windows portable-device COM API (WPD): the objects of an opened device.
namespace PortableDeviceApiLib
{
    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum);

        void Properties(out IPortableDeviceProperties ppProperties);

        /// <summary>Deletes the objects (dwOptions 1: folders with their contents).</summary>
        void Delete(uint dwOptions, PortableDevicePropVariantCollection pObjectIDs);
    }
}
