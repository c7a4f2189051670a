// Stand-in for DragDropLib: the shell's drag-image helper object (CLSID_DragDropHelper), created
// through COM and used as an IDropTargetHelper.
using System.Runtime.InteropServices;

namespace DragDropLib
{
    [ComImport]
    [Guid("4657278A-411B-11d2-839A-00C04FD918D0")]
    public class DragDropHelper
    {
    }
}
