/*
 * Gets the icon that Windows shows for a file type through the shell call SHGetFileInfo. With
 * SHGFI_USEFILEATTRIBUTES the shell works from the name or extension alone, so no such file needs
 * to exist. SHGFI_ICON asks for an icon handle in hIcon, and SHGFI_SMALLICON or SHGFI_LARGEICON
 * picks its size. The two getters differ only in that size flag; both clone the Icon they build and
 * then destroy the shell's icon handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace ralviTo.Classes.GetSystemIcon
{
    public class ApiFunction
    {
        [DllImport("kernel32.dll ", SetLastError = true)]
        internal static extern void ExitProcess(int a);

        [DllImport("shell32.dll ",SetLastError=true)]
        static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Sequential layout matches the native structure; its marshalled size is what is passed as
        /// cbSizeFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon; // out: icon     
            public IntPtr iIcon;  // out: icon index 
            public uint dwAttributes;  // out: attributes  
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;         // 大图标     
        private const uint SHGFI_SMALLICON = 0x1;      // 小图标 
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;

        /// <summary>
        /// Smalll Icon[16X16]
        /// </summary>
        /// <param name="strExtension"></param>
        /// <returns></returns>
        internal static Icon GetSmallIcon(string strExtension)
        {
            IntPtr IconIntPtr;
            SHFILEINFO fileinfo=new SHFILEINFO();
            // With zero attributes and an input such as ".mp3", the call returns the icon
            // registered for that extension.
            IconIntPtr = SHGetFileInfo(strExtension, 0, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
            Icon myIcon = ((Icon)Icon.FromHandle(fileinfo.hIcon).Clone());
            DestroyIcon(fileinfo.hIcon);
            return myIcon;
        }

        /// <summary>
        /// Large Icon[32X32]
        /// </summary>
        /// <param name="strExtension"></param>
        /// <returns></returns>
        internal static Icon GetLargeIcon(string strExtension)
        {
            IntPtr IconIntPtr;
            SHFILEINFO fileinfo = new SHFILEINFO();
            IconIntPtr = SHGetFileInfo(strExtension, 0, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), SHGFI_ICON | SHGFI_LARGEICON | SHGFI_USEFILEATTRIBUTES);
            Icon myIcon = ((Icon)Icon.FromHandle(fileinfo.hIcon).Clone());
            DestroyIcon(fileinfo.hIcon);
            return myIcon;
        }
    }
}
