// Stand-in for the maker's device library and the device: one photo or video as the older photo view sees it
// (made from the device folder's photo records, PhotoStore.cs).
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace CalrivioPodLib.Parsers.Photo
{
    public class Photo
    {
        public enum PhotoType
        {
            ImageFile,
            VideoFile
        }

        /// <summary>Device folder of the file, relative to the device root, '/' separated.</summary>
        public string Directory { get; set; }

        public string Filename { get; set; }

        public string Title { get; set; }

        public long FileSize { get; set; }

        public PhotoType Type { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>Degrees to turn the picture for display.</summary>
        public double RotationAngle { get; set; }

        /// <summary>Seconds since 2001.</summary>
        public long CaptureTime { get; set; }

        /// <summary>Device folder of the thumbnail.</summary>
        public string ThumbnailPath { get; set; }

        public string ThumbnailFileName { get; set; }

        internal static Photo FromRecord(NewPhoto record)
        {
            string path = (record.FilePath ?? "").Replace('\\', '/');
            int slash = path.LastIndexOf('/');
            Photo photo = new Photo();
            photo.Directory = slash < 0 ? "" : path.Substring(0, slash);
            photo.Filename = slash < 0 ? path : path.Substring(slash + 1);
            photo.Title = record.FileName;
            photo.FileSize = record.FileSize;
            photo.Type = PhotoStore.IsVideo(path) ? PhotoType.VideoFile : PhotoType.ImageFile;
            photo.Width = record.OriginalWidth;
            photo.Height = record.OriginalHeigth;
            photo.CaptureTime = (long)(record.CreateDate.ToUniversalTime() - new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            photo.ThumbnailPath = PhotoStore.ThumbnailFolder;
            photo.ThumbnailFileName = record.Key + ".jpg";
            return photo;
        }

        /// <summary>Writes a JPEG thumbnail of the picture that fits in 120x120, keeping its proportions.</summary>
        public static void createThumbOf120(string photoPath, int width, int height, string thumbnailPath)
        {
            using (Image image = Image.FromFile(photoPath))
            {
                int w = width > 0 ? width : image.Width;
                int h = height > 0 ? height : image.Height;
                double scale = Math.Min(120.0 / w, 120.0 / h);
                if (scale > 1)
                    scale = 1;
                using (Bitmap thumbnail = new Bitmap(image, Math.Max(1, (int)(w * scale)), Math.Max(1, (int)(h * scale))))
                    thumbnail.Save(thumbnailPath, ImageFormat.Jpeg);
            }
        }
    }
}
