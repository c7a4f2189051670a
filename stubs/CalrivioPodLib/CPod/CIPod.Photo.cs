// Stand-in for the maker's device library and the device: the photo albums of a device for the older photo view.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Photo;

namespace CalrivioPodLib.CPod
{
    public partial class CIPod
    {
        public List<PhotoAlbum> GetPhotoAlbumList()
        {
            PhotoStore store = new PhotoStore(DeviceRoot);
            List<PhotoAlbum> albums = new List<PhotoAlbum>();
            foreach (NewPhotoAlbum record in store.Albums)
            {
                PhotoAlbum album = new PhotoAlbum();
                album.Title = record.Title;
                album.Type = record.AlbumType == AlbumTypeEnum.CameraRoll ? PhotoAlbumType.CameraRoll : PhotoAlbumType.UserAlbum;
                foreach (int key in record.PhotoKeys)
                {
                    NewPhoto photo = store.Photos.Find(p => p.Key == key);
                    if (photo != null)
                        album.PhotoList.Add(Photo.FromRecord(photo));
                }
                albums.Add(album);
            }
            return albums;
        }
    }
}
