// Stand-in for the maker's device library and the device: one photo album of the device (Records/albums.xml).
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalrivioPodLib.Parsers.Photo
{
    public class NewPhotoAlbum
    {
        public NewPhotoAlbum()
        {
            PhotoKeys = new List<int>();
        }

        public int Key { get; set; }

        public string Title { get; set; }

        public AlbumTypeEnum AlbumType { get; set; }

        public int AlbumKind { get; set; }

        /// <summary>An album the device made itself (camera roll, bursts), not one synced or added.</summary>
        public bool IsDeviceAlbum { get; set; }

        public string PhotoBurstsID { get; set; }

        public string iCloudShareOwner { get; set; }

        /// <summary>Keys of the album's photos in Records/photos.xml.</summary>
        public List<int> PhotoKeys { get; set; }

        [XmlIgnore]
        public int PhotoCount { get { return PhotoKeys.Count; } }
    }
}
