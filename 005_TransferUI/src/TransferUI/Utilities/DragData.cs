/*
 * Holds one shared object in a static field that any code can read or replace.
 */
namespace TransferUI.Utilities
{
    internal static class DragData
    {
        public static object Data = null;
        static DragData()
        {
        }
    }
}
