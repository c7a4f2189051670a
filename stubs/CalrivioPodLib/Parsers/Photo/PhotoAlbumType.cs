// Stand-in for the maker's device library and the device: the kind of an album as the older photo view sees it.
namespace CalrivioPodLib.Parsers.Photo
{
    public enum PhotoAlbumType
    {
        CameraRoll,
        UserAlbum
    }
}
