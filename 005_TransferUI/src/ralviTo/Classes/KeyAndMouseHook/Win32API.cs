/*
 * Declares the user32, shell32 and kernel32 functions this tool calls through P/Invoke, with the
 * struct, enum and message constant they take. UnitTool walks the window tree with GetParent,
 * FindWindowEx and GetClassName, reads control text with SendMessage and WM_GETTEXT, and gets the
 * desktop path from SHGetSpecialFolderPath. The rest wrap window hooks, keyboard translation,
 * window geometry and module handles.
 */
using System;
using System.Text;

namespace ralviTo.Classes.KeyAndMouseHook
{
    /// <summary>
    /// Windows API
    /// </summary>
    public class Win32API
    {
        /// <summary>
        /// Its four int fields follow the Win32 RECT layout in the same order, so they hold edge
        /// coordinates and not a width and height.
        /// </summary>
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref System.Drawing.Point lpPoint); //Get current mouse position

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(int xPoint, int yPoint); //Get the window of the point current

        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern IntPtr GetParent(IntPtr hwnd); //Get a method of window parent window

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow); //Iterates to identify window

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern void GetClassName(IntPtr hwnd, StringBuilder classname, int nMaxCount); //Get to class name by a specified window

        [System.Runtime.InteropServices.DllImport("user32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        //Modify window position  
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        /// <summary>
        /// The hook procedure and the module handle, often taken from GetModuleHandle below, must
        /// stay valid until UnhookWindowsHookEx is called with the returned handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr SetWindowsHookEx(WH_Codes idHook, HookProc lpfn, IntPtr pInstance, int threadId);

        [System.Runtime.InteropServices.DllImport("user32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(System.IntPtr pHookHandle);

        /// <summary>
        /// A hook procedure passes each event on through this call so that later hooks in the chain
        /// still receive it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int CallNextHookEx(System.IntPtr pHookHandle, int nCode, int wParam, System.IntPtr lParam);

        /// <summary>
        /// Needs the 256-byte key state that GetKeyboardState fills, and returns how many
        /// characters it wrote to lpwTransKey.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int ToAscii(uint uVirtKey, uint uScanCode, byte[] lpbKeyState, byte[] lpwTransKey, uint fuState);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetKeyboardState(byte[] pbKeyState);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetKeyState")]
        public static extern short GetKeyStates(int vKey);

        /// <summary>
        /// Bound to the wide-character entry point, so WM_GETTEXT fills the buffer with UTF-16
        /// text, which is why GetPath reads it back with PtrToStringUni.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetWindowRect(IntPtr hwnd, out System.Drawing.Rectangle lpRect);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern bool PtInRect(ref System.Drawing.Rectangle rect, System.Drawing.Point point);

        /// <summary>
        /// With fCreate set to true, a missing folder is created, and SetLastError lets
        /// Marshal.GetLastWin32Error report why a false return failed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll", SetLastError = true)]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [System.Runtime.InteropServices.Out] StringBuilder lpszPath, ceFolders nFolder, bool fCreate);

        /// <summary>
        /// Each value is a CSIDL folder identifier that is passed straight through as the nFolder
        /// argument.
        /// </summary>
        public enum ceFolders
        {
            CSIDL_DESKTOP = 0x0000,
            CSIDL_PROGRAMS = 0x0002,
            CSIDL_PERSONAL = 0x0005,
            CSIDL_STARTUP = 0x0007,
            CSIDL_STARTMENU = 0x000B,
            CSIDL_FONTS = 0x0014,
            CSIDL_FAVORITES = 0x0006,
            CSIDL_WINDOWS = 0x0024
        }

        /// <summary>
        /// With this message, wParam is the buffer size in characters, terminator included, and
        /// lParam points to the buffer that receives the text.
        /// </summary>
        public const uint WM_GETTEXT = 0x000D;

        // Win32 APIs
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(IntPtr path);
        /// <summary>
        /// Passing IntPtr.Zero to the other overload returns the handle of the executable that
        /// started the process, while this one looks a module up by its name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle(String path);
    }
}
