/*
 * Declares user32 P/Invoke signatures for reading the cursor position and for reading or writing a
 * window's long values, plus the extended-style index and flags passed to them.
 */
using System;
using System.Runtime.InteropServices;

namespace TransferUI.Utilities
{
    public static class Win32
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);

        public static int GWL_EXSTYLE = -20;

        public static int WS_EX_LAYERED = 0x00080000;


        public static int WS_EX_TRANSPARENT = 0x20;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int newVal);

        /// <summary>
        /// Two sequential ints, matching the Win32 POINT layout that GetCursorPos fills.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                this.X = x; this.Y = y;
            }
        }
    }
}
