// Stand-in for the maker's device library and the device: one photo or video of the device (Records/photos.xml).
using System;
using System.Xml.Serialization;

namespace CalrivioPodLib.Parsers.Photo
{
    public class NewPhoto
    {
        public int Key { get; set; }

        public string FileName { get; set; }

        public string OriginalName { get; set; }

        /// <summary>Relative to the device root in the records; the full path once handed out by PhotoManager.</summary>
        public string FilePath { get; set; }

        public long FileSize { get; set; }

        public int OriginalWidth { get; set; }

        public int OriginalHeigth { get; set; }

        public DateTime CreateDate { get; set; }

        [XmlIgnore]
        public string CreateTime { get { return CreateDate.ToString("yyyy-MM-dd HH:mm:ss"); } }

        /// <summary>Device folder for the photo's thumbnail.</summary>
        public string ThumbnailImageDirectory { get; set; }

        internal NewPhoto CopyWithFullPath(string deviceRoot)
        {
            NewPhoto copy = (NewPhoto)MemberwiseClone();
            copy.FilePath = DeviceFolder.FullPath(deviceRoot, FilePath);
            return copy;
        }
    }
}
