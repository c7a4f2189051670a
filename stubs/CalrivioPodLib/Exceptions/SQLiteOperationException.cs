// Stand-in for the maker's device library and the device: thrown when the device's records cannot be written.
namespace CalrivioPodLib.Exceptions
{
    public class SQLiteOperationException : BaseSymeVexLibException
    {
        public SQLiteOperationException(string detail)
            : base("SQLiteOperation", detail)
        {
        }
    }
}
