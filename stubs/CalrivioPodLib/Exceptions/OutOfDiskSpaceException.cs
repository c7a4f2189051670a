// Stand-in for the maker's device library and the device: thrown when a file does not fit in the device's free space.
namespace CalrivioPodLib.Exceptions
{
    public class OutOfDiskSpaceException : BaseSymeVexLibException
    {
        public OutOfDiskSpaceException(string fileName)
            : base("OutOfDiskSpace", fileName)
        {
        }
    }
}
