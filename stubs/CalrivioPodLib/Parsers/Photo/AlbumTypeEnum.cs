// Stand-in for the maker's device library and the device: the kinds of photo album a device holds.
namespace CalrivioPodLib.Parsers.Photo
{
    public enum AlbumTypeEnum
    {
        CameraRoll,
        PhotoStream,
        PhotoLibrary,
        UserAlbum,
        MyAlbum,
        PhotoShare,
        SharedStreams,
        PhotoBursts,
        Bursts,
        PotoBursts
    }
}
