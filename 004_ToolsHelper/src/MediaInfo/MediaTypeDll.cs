/*
 * Reads a media file's fields through the native MediaInfo library (MediaInfo.dll beside the
 * program). Where the library is absent every call answers empty: Option("Info_Version") gives ""
 * and Get gives "", so callers fall back to their other readers.
 */
using System;
using System.Runtime.InteropServices;

namespace ToolsHelper.MediaInfo
{
    public class MediaTypeDll
    {
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_New();
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfo_Delete(IntPtr handle);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string fileName);
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfo_Close(IntPtr handle);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, [MarshalAs(UnmanagedType.LPWStr)] string parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_Option(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string option, [MarshalAs(UnmanagedType.LPWStr)] string value);

        // Info_Text and Info_Name of the library's info kinds.
        private const int InfoText = 1;
        private const int InfoName = 0;

        private IntPtr _handle = IntPtr.Zero;

        public MediaTypeDll()
        {
            try
            {
                _handle = MediaInfo_New();
            }
            catch (Exception)
            {
                // DllNotFoundException or EntryPointNotFoundException: no library here.
                _handle = IntPtr.Zero;
            }
        }

        ~MediaTypeDll()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfo_Delete(_handle);
            }
        }

        /// <summary>
        /// Opens fileName; 1 when the library could read it, 0 otherwise.
        /// </summary>
        public int Open(string fileName)
        {
            if (_handle == IntPtr.Zero)
            {
                return 0;
            }
            return (int)MediaInfo_Open(_handle, fileName);
        }

        public void Close()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfo_Close(_handle);
            }
        }

        /// <summary>
        /// The text of field parameter of stream streamNumber of that kind, e.g. Get(General, 0,
        /// "Album"); "" when the file has no such field.
        /// </summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringUni(MediaInfo_Get(_handle, (IntPtr)streamKind, (IntPtr)streamNumber, parameter, (IntPtr)InfoText, (IntPtr)InfoName)) ?? "";
        }

        /// <summary>
        /// Sets or reads a library option, e.g. Option("Info_Version") gives the library version.
        /// </summary>
        public string Option(string option, string value = "")
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringUni(MediaInfo_Option(_handle, option, value)) ?? "";
        }

        /// <summary>
        /// Video and/or audio, from the stream counts of the opened file.
        /// </summary>
        public MediaTypes MediaKind
        {
            get
            {
                MediaTypes kind = MediaTypes.Unknown;
                if (!string.IsNullOrEmpty(Get(StreamKind.General, 0, "VideoCount")))
                {
                    kind |= MediaTypes.Video;
                }
                if (!string.IsNullOrEmpty(Get(StreamKind.General, 0, "AudioCount")))
                {
                    kind |= MediaTypes.Audio;
                }
                return kind;
            }
        }
    }
}
