// Stand-in for the maker's device library and the device: the sizes a track's artwork is asked for in
// (the stand-in keeps one picture file per track and returns it for every size).
namespace CalrivioPodLib.Parsers.iTunesDB
{
    public enum ArtworkFormat
    {
        Small,
        Type_256_256,
        KCGColorSpaceRGB565
    }
}
