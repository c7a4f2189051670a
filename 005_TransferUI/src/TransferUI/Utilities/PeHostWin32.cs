/*
 * Exposes User32 calls that read the cursor's screen position and read or write a window's
 * extended style, plus the index and flag values those calls take.
 */
using System;
using System.Runtime.InteropServices;

namespace TransferUI.Utilities
{
    public class PeHostWin32
    {

        public struct POINT
        {
            public int X;

            public int Y;

            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }



        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);




        [DllImport("User32.dll", CharSet = CharSet.Auto)]

        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);



        [DllImport("User32.dll", CharSet = CharSet.Auto)]

        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int newVal);



        public static int GWL_EXSTYLE = -20;



        /// <summary>
        /// OR these flags into the value read with GetWindowLong, then write the result back with
        /// SetWindowLong.
        /// </summary>
        public static int WS_EX_LAYERED = 0x00080000;



        public static int WS_EX_TRANSPARENT = 0x00000020;



    }
}
