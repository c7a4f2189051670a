// Stand-in for the media app's COM automation (iTunesLib): the result of adding files.
namespace iTunesLib
{
    public interface IITOperationStatus
    {
        IITTrackCollection Tracks { get; }
    }
}
