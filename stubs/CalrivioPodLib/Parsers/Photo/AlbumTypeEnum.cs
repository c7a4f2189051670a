// Stand-in for the maker's device library and the device: the kinds of photo album a device holds.
// Callers name one kind under several names: the second names are aliases of the first.
namespace CalrivioPodLib.Parsers.Photo
{
    public enum AlbumTypeEnum
    {
        CameraRoll,
        PhotoStream,
        PhotoLibrary,
        MyAlbum,
        PhotoShare,
        Bursts,
        UserAlbum = MyAlbum,
        SharedStreams = PhotoShare,
        PhotoBursts = Bursts,
        PotoBursts = Bursts
    }
}
