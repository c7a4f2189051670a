/*
 * Turns a System.Drawing Bitmap into a WPF BitmapSource by taking a GDI bitmap handle, building
 * the source from it, then disposing the input and deleting the handle; any exception is logged
 * and null is returned.
 */
using System;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace ralviTo.Classes
{
    /// <summary>
    /// 转换图片格式
    /// </summary>
    public static class TransBitmapSource
    {
        //释放Image对象
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// 转换图片格式
        /// </summary>
        /// <param name="BitMapImg">原始图片</param>
        /// <returns>返回Source图片</returns>
        public static BitmapSource TransForm(Bitmap BitMapImg)
        {
            // Stays null if any step throws, and that null is what the caller receives.
            BitmapSource jpgBitmapSource = null;

            try
            {

                // GetHbitmap creates a GDI object that the garbage collector does not free, hence
                // the DeleteObject call once conversion is done.
                IntPtr ip = BitMapImg.GetHbitmap();   //获取bmp的指针句柄
                // Afterwards the input bitmap is disposed, so callers must not use it
                // again.
                try
                {
                    jpgBitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        ip,
                        IntPtr.Zero, Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {

                    // 释放图片
                    BitMapImg.Dispose();

                    // 内存修复
                    DeleteObject(ip);
                }
            }
            catch (Exception ex)
            {
                // Init runs before every Write; the logged text joins the stack trace and the
                // message at Error level.
                ToolsHelper.SysLog.LogMessager.Init();
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return jpgBitmapSource;
        }
    }
}
