// Stand-in for the maker's device library and the device: which items a directory listing returns.
namespace IPhoneConnector
{
    public enum DirectoryItems
    {
        Default,
        All,
        AllDirectoryItems,
        Both,
        Files,
        Folders
    }
}
