// Stand-in for the maker's device library and the device: thrown when the device already holds the track being added.
namespace CalrivioPodLib.Exceptions
{
    public class TrackAlreadyExistsException : BaseSymeVexLibException
    {
        public TrackAlreadyExistsException(string title)
            : base("TrackAlreadyExists", title)
        {
        }
    }
}
