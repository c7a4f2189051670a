// Stand-in for the Windows portable-device COM API (WPD): walks the object ids below a parent object.
namespace PortableDeviceApiLib
{
    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, ref string pObjIDs, ref uint pcFetched);
    }
}
