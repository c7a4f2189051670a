// Stand-in for the maker's device library and the device: the photo albums and photos of a device,
// read from the device folder's photo records (PhotoStore.cs).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalrivioPodLib.Parsers.Photo
{
    public class PhotoManager
    {
        private IPod _ipod;
        private PhotoStore _store;

        public PhotoManager()
        {
            PhotoAlbumList = new List<NewPhotoAlbum>();
        }

        public List<NewPhotoAlbum> PhotoAlbumList { get; private set; }

        public int MyAlbumCount
        {
            get { return PhotoAlbumList.Count(a => a.AlbumType == AlbumTypeEnum.MyAlbum); }
        }

        public int ShareAlbumCount
        {
            get { return PhotoAlbumList.Count(a => a.AlbumType == AlbumTypeEnum.PhotoShare); }
        }

        internal IPod Device { get { return _ipod; } }

        internal PhotoStore Store { get { return _store; } }

        public void LoadDevicePhotoData(IPod ipod)
        {
            _ipod = ipod;
            _store = new PhotoStore(ipod.DeviceRoot);
            PhotoAlbumList = _store.Albums.ToList();
        }

        /// <summary>The burst albums: a burst's photos are one album with a PhotoBurstsID.</summary>
        public List<NewPhotoAlbum> GetPhotoBurstsAlbums()
        {
            return PhotoAlbumList.FindAll(a => a.AlbumType == AlbumTypeEnum.Bursts || !string.IsNullOrEmpty(a.PhotoBurstsID));
        }

        public List<NewPhoto> GetPhotoInfoByAlbum(NewPhotoAlbum album)
        {
            return _store == null ? new List<NewPhoto>() : _store.PhotosOf(album);
        }

        public List<NewPhoto> GetPhotoInfoByPhotoBurstsAlbum(NewPhotoAlbum album)
        {
            return GetPhotoInfoByAlbum(album);
        }

        /// <summary>
        /// The picture shown for a photo: no thumbnail format is rebuilt, so it is the thumbnail the
        /// device keeps under thumbnailDirectory (same name) when there is one, else the picture file itself;
        /// null for a video without a thumbnail.
        /// </summary>
        public byte[] GetPhotoThumbnailData(string filePath, string thumbnailDirectory, bool isVideo)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;
            if (_ipod != null && !string.IsNullOrEmpty(thumbnailDirectory))
            {
                string thumbnail = Path.Combine(DeviceFolder.FullPath(_ipod.DeviceRoot, thumbnailDirectory), Path.GetFileName(filePath));
                if (File.Exists(thumbnail))
                    return File.ReadAllBytes(thumbnail);
            }
            if (isVideo || PhotoStore.IsVideo(filePath) || !File.Exists(filePath))
                return null;
            return File.ReadAllBytes(filePath);
        }

        /// <summary>Forgets a photo deleted from the device (by DeletePhotos).</summary>
        public void DeletePhotos(int photoKey)
        {
            foreach (NewPhotoAlbum album in PhotoAlbumList)
                album.PhotoKeys.Remove(photoKey);
        }

        /// <summary>Deletes an album of the device; its photos were deleted before (by DeletePhotos).</summary>
        public void DeleteAlbums(int albumKey)
        {
            PhotoAlbumList.RemoveAll(a => a.Key == albumKey);
            if (_store == null)
                return;
            _store.Albums.RemoveAll(a => a.Key == albumKey);
            _store.Save();
        }

        public void OnDisposable()
        {
            PhotoAlbumList = new List<NewPhotoAlbum>();
            _store = null;
        }
    }
}
