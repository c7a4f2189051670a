// Stand-in for the media app's COM automation (iTunesLib): a track of the library.
namespace iTunesLib
{
    public interface IITTrack
    {
        string Name { get; set; }
        string Artist { get; set; }
        string Album { get; set; }
    }
}
