// Stand-in for the media app's COM automation (iTunesLib): the tracks an add produced (adds finish at once).
namespace iTunesLib
{
    internal class OperationStatus : IITOperationStatus
    {
        private readonly IITTrackCollection _tracks;

        public OperationStatus(IITTrackCollection tracks)
        {
            _tracks = tracks;
        }

        public IITTrackCollection Tracks
        {
            get { return _tracks; }
        }
    }
}
