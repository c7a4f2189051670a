// Stand-in for DragDropLib: the shell's IDropTargetHelper, which draws the drag image over a drop
// target window. Methods keep the interface's order up to Drop, the last one called.
using System;
using System.Runtime.InteropServices;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace DragDropLib
{
    [ComImport]
    [Guid("4657278B-411B-11D2-839A-00C04FD918D0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDropTargetHelper
    {
        void DragEnter([In] IntPtr hwndTarget, [In, MarshalAs(UnmanagedType.Interface)] ComIDataObject dataObject, [In] ref Win32Point pt, [In] int effect);

        void DragLeave();

        void DragOver([In] ref Win32Point pt, [In] int effect);

        void Drop([In, MarshalAs(UnmanagedType.Interface)] ComIDataObject dataObject, [In] ref Win32Point pt, [In] int effect);
    }
}
