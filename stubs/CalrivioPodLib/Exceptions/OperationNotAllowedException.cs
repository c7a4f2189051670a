// Stand-in for the maker's device library and the device: thrown when a playlist change is not allowed
// (the master list, a special list, or a name already used).
namespace CalrivioPodLib.Exceptions
{
    public class OperationNotAllowedException : BaseSymeVexLibException
    {
        public OperationNotAllowedException(string messageId, params string[] msgParas)
            : base(messageId, msgParas)
        {
        }
    }
}
