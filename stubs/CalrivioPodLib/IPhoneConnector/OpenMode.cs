// Stand-in for the maker's device library and the device: how a device file is opened.
namespace IPhoneConnector
{
    public enum OpenMode
    {
        Read,
        Write
    }
}
