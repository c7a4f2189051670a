// Stand-in for the maker's device library and the device: what an export to the media library takes.
namespace CalrivioPodLib.Parsers.iTunesDB
{
    public enum ExportTypeEnum
    {
        Tracks,
        SinglePlaylist,
        Rebuild
    }
}
