// Stand-in for the maker's device library and the device: the book collections of a device (no caller names a value).
namespace CalrivioPodLib.Parsers.Books
{
    public enum CollectionEnum
    {
    }
}
