// Stand-in for the maker's device library: the kind of an entry of a cloud backup.
namespace CalrivioLib.Parsers.iCloud
{
    public enum FileTypeMode
    {
        File,
        Directory,
        SymbolicLink
    }
}
