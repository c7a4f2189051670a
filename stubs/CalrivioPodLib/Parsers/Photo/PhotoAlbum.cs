// Stand-in for the maker's device library and the device: one album as the older photo view sees it.
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Photo
{
    public class PhotoAlbum
    {
        public PhotoAlbum()
        {
            PhotoList = new List<Photo>();
        }

        public string Title { get; set; }

        public PhotoAlbumType Type { get; set; }

        public List<Photo> PhotoList { get; set; }

        public int PhotoCnt
        {
            get { return PhotoList.FindAll(p => p.Type == Photo.PhotoType.ImageFile).Count; }
        }

        public int VideoCnt
        {
            get { return PhotoList.FindAll(p => p.Type == Photo.PhotoType.VideoFile).Count; }
        }

        public int TotalCnt
        {
            get { return PhotoList.Count; }
        }

        public Photo GetFirstPhoto()
        {
            return PhotoList.Count > 0 ? PhotoList[0] : null;
        }
    }
}
