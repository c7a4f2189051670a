// Stand-in for the maker's device library and the device: constants of media list operations.
namespace CalrivioPodLib.Parsers.iTunesDB
{
    public static class ConstantManager
    {
        /// <summary>Operations on a media list (0 none, 1 delete, 2 add, as the callers number them).</summary>
        public static class MediaOperateType
        {
            public const int MOVE = 3;
        }
    }
}
