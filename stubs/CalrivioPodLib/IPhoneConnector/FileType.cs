// Stand-in for the maker's device library and the device: kinds of device file system items (Folder and Directory
// are two names of one kind).
namespace IPhoneConnector
{
    public enum FileType
    {
        File,
        Folder,
        Directory = Folder
    }
}
