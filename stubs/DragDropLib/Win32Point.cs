// Stand-in for DragDropLib: the point, in window pixels, handed to the shell's drag-image helper.
using System.Runtime.InteropServices;

namespace DragDropLib
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32Point
    {
        public int x;
        public int y;
    }
}
