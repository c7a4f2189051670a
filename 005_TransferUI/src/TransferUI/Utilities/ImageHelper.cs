/*
 * Converts images between GDI+ bitmaps, WPF bitmap sources and encoded bytes, and builds square
 * photo thumbnails from files on a connected device. Icon bytes go through a GDI+ decode, a 42 by
 * 42 stretch and a GDI handle copy into a BitmapSource, while encoded bytes can also be decoded
 * straight into a BitmapImage. Device thumbnails are read whole into memory, decoded at reduced
 * size by GetThumbnailDataFromStream, centre-cropped to a square by ConvertThumbnailImage and
 * returned as JPEG bytes. Most methods catch their own exceptions and return null, so callers
 * should check the result rather than expect a throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using IPhoneConnector;
using CalrivioPodLib;

namespace TransferUI.Utilities
{
    public static class ImageHelper
    {
        /// <summary>
        /// Releases the GDI bitmap handle that each GetHbitmap call creates; the garbage collector
        /// does not free such handles, so each conversion below deletes its handle once the copy
        /// exists.
        /// </summary>
        [DllImport("gdi32")]
        public static extern int DeleteObject(IntPtr o); //删除用过后的对象

        /// <summary>
        /// Returns null for null or empty input and for any failure, including undecodable bytes.
        /// The bytes are decoded, copied into a fresh Bitmap, stretched to 42 by 42 pixels
        /// regardless of aspect ratio and converted through TransForm, so a 100 by 50 icon comes
        /// out squashed to 42 by 42.
        /// </summary>
        public static BitmapSource GetIconBitMapSource(Byte[] IconByte)
        {
            BitmapSource myBitmapSource = null;
            try
            {
                if (IconByte != null && IconByte.Length > 0)
                {
                    MemoryStream stream = new MemoryStream(IconByte);
                    System.Drawing.Bitmap BitMapImg = new System.Drawing.Bitmap(new System.Drawing.Bitmap(stream));

                    BitMapImg = KiResizeImage(BitMapImg, 42, 42, 0);
                    stream.Close();

                    myBitmapSource = TransForm(BitMapImg);
                    BitMapImg.Dispose();
                }
            }
            catch
            {
                myBitmapSource = null;
            }

            return myBitmapSource;
        }



        /// <summary>
        /// 实现图片文件的缩略图
        /// </summary>
        /// <param name="bmp">原始Bitmap</param>
        /// <param name="newW">新的宽度</param>
        /// <param name="newH">新的高度</param>
        /// <param name="Mode">保留着，暂时未用</param>
        /// <returns>processed Bitmap</returns>
        private static System.Drawing.Bitmap KiResizeImage(System.Drawing.Bitmap bmp, int newW, int newH, int Mode)
        {
            try
            {
                // Draws the whole source rectangle into the whole target rectangle, so the image
                // is stretched rather than cropped or letterboxed; the caller owns the returned
                // Bitmap, and null is returned if creation or drawing fails.
                System.Drawing.Bitmap b = new System.Drawing.Bitmap(newW, newH);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b);
                // 插值算法的质量
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(bmp, new System.Drawing.Rectangle(0, 0, newW, newH), new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.GraphicsUnit.Pixel);
                g.Dispose();
                return b;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null-checked wrapper over TransForm; the input Bitmap is left for the caller to dispose.
        /// </summary>
        public static BitmapSource ConvertBitmapToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            if (bitmap != null)
            {
                return TransForm(bitmap);
            }
            return null;
        }

        /// <summary>
        /// 把字节数组转成BitmapSource
        /// </summary>
        /// <param name="ImageData">图片Data数组</param>
        /// <returns>BitmapSource</returns>
        public static BitmapSource ConvertBytesToBitmapSource(byte[] ImageData)
        {
            // Returns null for null or empty data, and logs and returns null when decoding fails.
            if (ImageData != null && ImageData.Length > 0)
            {
                BitmapImage cover = null;
                if (ImageData != null)
                {
                    cover = new BitmapImage();
                    cover.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    try
                    {
                        using (MemoryStream stream = new MemoryStream(ImageData))
                        {
                            cover.BeginInit();
                            // OnLoad decodes the whole image during EndInit, which lets the stream
                            // be disposed as soon as the using block ends.
                            cover.CacheOption = BitmapCacheOption.OnLoad;
                            cover.StreamSource = stream;
                            cover.EndInit();
                        }
                    }
                    catch (Exception ex)
                    {
                        cover = null;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("ImageHelper convertBytesToBitmapSource Fail:" + ex.ToString());
                    }
                }
                return cover;
            }
            return null;
        }

        /// <summary>
        /// Copies a GDI+ Bitmap into a WPF BitmapSource through a temporary GDI handle. Any
        /// exception, including one from a null argument, yields null without logging, and the
        /// input Bitmap is not disposed.
        /// </summary>
        public static BitmapSource TransForm(System.Drawing.Bitmap BitMapImg)
        {
            BitmapSource myBitmapSource = null;
            try
            {
                IntPtr hBitmap = BitMapImg.GetHbitmap();
                myBitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
            }
            catch (Exception)
            {
            }

            return myBitmapSource;
        }

        /// <summary>
        /// 调用此函数后需要手动释放图象资源
        /// </summary>
        /// <param name="b"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap RotateImage(System.Drawing.Image b, int angle)
        {
            // The remainder keeps the sign, so -90 stays -90 and 450 becomes 90.
            angle = angle % 360;
            //弧度角 
            double radian = angle * Math.PI / 180.0;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);
            //只有Angel是90的倍数的情况下才可以这样做 
            //但已经能满足我们的需要了，因为图片只可能被旋转90°，180°，270° 

            //原图的宽和高 
            int w = b.Width;
            int h = b.Height;
            // W and H form the bounding box of the rotated image. For a 400 by 300 image at 90
            // degrees, cos is about 0 and sin is 1, giving W = 300 and H = 400; taking the larger
            // of the two terms stops a tiny floating error in cos from truncating 300 to 299.
            int W = (int)(Math.Max(Math.Abs(w * cos - h * sin), Math.Abs(w * cos + h * sin)));
            int H = (int)(Math.Max(Math.Abs(w * sin - h * cos), Math.Abs(w * sin + h * cos)));

            //目标位图 
            System.Drawing.Bitmap _tempimg = new System.Drawing.Bitmap(W, H);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(_tempimg);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //计算偏移量 
            System.Drawing.Point Offset = new System.Drawing.Point((W - w) / 2, (H - h) / 2);


            //构造图像显示区域：让图像的中心与窗口的中心点一致 
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(Offset.X, Offset.Y, w, h);
            // Continuing the example, the offset is (-50, 50), the rectangle is (-50, 50, 400,
            // 300) and its centre (150, 200) is the centre of the 300 by 400 target, so rotating
            // about that point keeps the image centred.
            System.Drawing.Point center = new System.Drawing.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

            g.TranslateTransform(center.X, center.Y);
            // Rotates by 360 minus angle degrees about that centre; the translation before it
            // moves the pivot from the origin to the centre.
            g.RotateTransform(360 - angle);

            //恢复图像在水平和垂直方向的平移 
            g.TranslateTransform(-center.X, -center.Y);
            g.DrawImage(b, rect);

            //重至绘图的所有变换 
            g.ResetTransform();
            g.Save();
            g.Dispose();
            return _tempimg;
        }
        /// <summary>
        /// Same conversion as TransForm, except that failures are logged as errors; the input
        /// Bitmap is likewise left undisposed, so the caller keeps ownership.
        /// </summary>
        public static BitmapSource TransFormBitmapSourceNoDispose(System.Drawing.Bitmap BitMapImg)
        {
            BitmapSource myBitmapSource = null;
            try
            {
                IntPtr hBitmap = BitMapImg.GetHbitmap();
                myBitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }

            return myBitmapSource;
        }
        
        /// <summary>
        /// Returns JPEG thumbnail bytes for a device photo, or null when the device object is
        /// missing or nothing can be read. It prefers the largest file in photoThumbnailDirectory;
        /// only when that listing is empty or fails does it fall back to the photo itself, skipping
        /// paths that end in "mov" in any letter case.
        /// </summary>
        public static Byte[] GetPhotoThumbnailData(IPod ipod, string photoPath, string photoThumbnailDirectory)
        {
            Byte[] photoThumbData = null;
            if (ipod.iPhoneObject == null)
            {
                return photoThumbData;
            }
            {
                List<IPhoneConnector.IPhoneFileInfo> PhotoThumbnailsFile = null;

                try
                {
                    PhotoThumbnailsFile = ipod.iPhoneObject.GetItemsInDirectory(photoThumbnailDirectory, DirectoryItems.Files);
                }
                catch (Exception e)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("ReadSingleThumbnailsDirectory:GetItemsInDirectory Error. Exception:" + e.Message);
                }

                if (PhotoThumbnailsFile != null && PhotoThumbnailsFile.Count > 0)
                {
                    // When several files share the maximum size, Find returns the first listed
                    // one.
                    long maxSize = PhotoThumbnailsFile.Max(t => t.Size);
                    IPhoneFileInfo fileMaxSize = PhotoThumbnailsFile.Find(t => t.Size == maxSize);
                    string thumbFilePath = fileMaxSize.Path;

                    // If the chosen thumbnail no longer exists, the method logs and returns null
                    // without trying photoPath.
                    if (ipod.iPhoneObject.ItemExists(thumbFilePath))
                    {
                        try
                        {
                            using (Stream stream = new IPhoneConnector.IPhoneFile(ipod.iPhoneObject, thumbFilePath, IPhoneConnector.OpenMode.Read))
                            {
                                if (stream != null && stream.Length > 0)
                                {
                                    // The file is held in one buffer because
                                    // GetThumbnailDataFromStream reads it twice, once to probe the
                                    // size and once to decode.
                                    Byte[] buffer = new Byte[stream.Length];
                                    stream.Read(buffer, 0, buffer.Length);
                                    using (MemoryStream fileStream = new MemoryStream(buffer))
                                    {
                                        photoThumbData = GetThumbnailDataFromStream(fileStream, buffer);
                                    }

                                    buffer = null;

                                }
                            }
                     
                        }
                        catch (Exception ioExp)
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("read device photo error" + ioExp.ToString());
                        }

                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("device photo thumbnail not exist!" + thumbFilePath);
                    }
                }
                else if (ipod.iPhoneObject.ItemExists(photoPath))
                {
                    try
                    {
                        if (!photoPath.ToLower().EndsWith("mov"))
                        {
                            using (Stream stream = new IPhoneConnector.IPhoneFile(ipod.iPhoneObject, photoPath, IPhoneConnector.OpenMode.Read))
                            {
                                if (stream != null && stream.Length > 0)
                                {
                                    Byte[] buffer = new Byte[stream.Length];
                                    stream.Read(buffer, 0, buffer.Length);
                                    using (MemoryStream fileStream = new MemoryStream(buffer))
                                    {
                                        photoThumbData = GetThumbnailDataFromStream(fileStream, buffer);

                                    }
                                    buffer = null;
                                }
                            }
                        }
                    }
                    catch (Exception ioExp)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("get device file fail" + ioExp.ToString());
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("file not exist" + photoPath);
                }
            }

            return photoThumbData;
        }

        /// <summary>
        /// Probes the image size with GDI+, then decodes the image again with WPF at reduced size.
        /// For a 4000 by 3000 photo the height is the shorter side and exceeds 140, so
        /// DecodePixelHeight is 140 and WPF scales the width to keep the aspect ratio, about 187;
        /// an image whose shorter side is 140 or less decodes at full size.
        /// </summary>
        private static Byte[] GetThumbnailDataFromStream(Stream fs, Byte[] buffer)
        {
            Byte[] thumbData = null;
            var img = System.Drawing.Image.FromStream(fs);
            double width = img.Width;
            double height = img.Height;
            img.Dispose();
            img = null;

            BitmapImage bitImage = new BitmapImage();

            using (MemoryStream memStream = new MemoryStream(buffer))
            {

                bitImage.BeginInit();
                bitImage.StreamSource = memStream;
              
                if (width > height)
                {
                    if (height > 140)
                    {
                        bitImage.DecodePixelHeight = 140;
                    }
                }
                else
                {
                    if (width > 140)
                    {
                        bitImage.DecodePixelWidth = 140;

                    }
                }
               
                bitImage.EndInit();
                // Called inside the using block so memStream is still open while the image's
                // pixels are copied.
                thumbData = ConvertThumbnailImage(bitImage);
            }

            GC.Collect();

            return thumbData;
        }
        /// <summary>
        /// Centre-crops the decoded image to a square whose side is its shorter dimension and
        /// encodes it as JPEG. For 187 by 140 pixels the integer difference 47 is halved before
        /// conversion to Double, giving X = 23 and a 140 by 140 area; a square image keeps its
        /// whole area.
        /// </summary>
        private static Byte[] ConvertThumbnailImage(BitmapImage sourceBitmap)
        {
            Byte[] buffer = null;

            Int32Rect SourceArea = new Int32Rect();

            if (sourceBitmap.PixelWidth > sourceBitmap.PixelHeight)
            {
                Double SubPixelWidth = (sourceBitmap.PixelWidth - sourceBitmap.PixelHeight) / 2;
                SourceArea.X = Convert.ToInt32(SubPixelWidth);
                SourceArea.Y = 0;
                SourceArea.Width = Convert.ToInt32(sourceBitmap.PixelHeight);
                SourceArea.Height = Convert.ToInt32(sourceBitmap.PixelHeight);
            }
            else
            {
                Double SubPixelHeight = (sourceBitmap.PixelHeight - sourceBitmap.PixelWidth) / 2;
                SourceArea.X = 0;
                SourceArea.Y = Convert.ToInt32(SubPixelHeight);
                SourceArea.Width = Convert.ToInt32(sourceBitmap.PixelWidth);
                SourceArea.Height = Convert.ToInt32(sourceBitmap.PixelWidth);
            }

            // The value is the row stride in bytes: at 32 bits per pixel a 140 pixel row takes 32
            // * 140 / 8 = 560 bytes, and the buffer holds 140 such rows, 78400 bytes.
            Int32 bytesPerPixel = sourceBitmap.Format.BitsPerPixel * SourceArea.Width / 8;
            Byte[] pixels = new byte[SourceArea.Height * bytesPerPixel];

            try
            {
                sourceBitmap.CopyPixels(SourceArea, pixels, bytesPerPixel, 0);
                if (pixels == null || bytesPerPixel == 0)
                {
                    return null;
                }

                // The copied bytes are wrapped as a Bgra32 image at 96 DPI, and that single frame
                // is JPEG-encoded into the returned array; any failure is logged and gives null.
                BitmapSource source = BitmapSource.Create(SourceArea.Width, SourceArea.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, pixels, bytesPerPixel);
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(source));

                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    buffer = stream.ToArray();
                }

                source = null;
                encoder = null;
                sourceBitmap = null;

            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get photo data error:" + ex.ToString());
                buffer = null;
            }

            return buffer;
        }
    }
}
