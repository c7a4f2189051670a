// Stand-in for the maker's device library and the device: kinds of device file system items.
namespace IPhoneConnector
{
    public enum FileType
    {
        File,
        Folder,
        Directory
    }
}
