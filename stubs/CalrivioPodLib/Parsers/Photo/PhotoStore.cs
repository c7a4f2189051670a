// Stand-in for the maker's device library and the device: the photo records of a device folder.
// Records/photos.xml lists the photos (files relative to the device root), Records/albums.xml the albums
// with the keys of their photos. Files under DCIM/ are the camera roll: one not yet recorded is recorded
// and put in the camera roll album when the photos are read; a record whose file is gone is dropped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalrivioPodLib.Parsers.Photo
{
    internal class PhotoStore
    {
        public const string CameraRollFolder = "DCIM";
        public const string ThumbnailFolder = "PhotoData/Thumbnails";

        private static readonly string[] MediaExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".heic", ".mov", ".mp4", ".m4v" };
        private static readonly string[] VideoExtensions = { ".mov", ".mp4", ".m4v" };

        private readonly string _root;

        public PhotoStore(string deviceRoot)
        {
            _root = deviceRoot;
            Photos = DeviceFolder.LoadRecords<NewPhoto>(_root, DeviceFolder.KindPhotos);
            Albums = DeviceFolder.LoadRecords<NewPhotoAlbum>(_root, DeviceFolder.KindAlbums);
            ScanCameraRoll();
        }

        public List<NewPhoto> Photos { get; private set; }

        public List<NewPhotoAlbum> Albums { get; private set; }

        public static bool IsVideo(string path)
        {
            return VideoExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }

        public void Save()
        {
            DeviceFolder.SaveRecords(_root, DeviceFolder.KindPhotos, Photos);
            DeviceFolder.SaveRecords(_root, DeviceFolder.KindAlbums, Albums);
        }

        /// <summary>The album's photos with full paths, in album order.</summary>
        public List<NewPhoto> PhotosOf(NewPhotoAlbum album)
        {
            List<NewPhoto> list = new List<NewPhoto>();
            if (album == null)
                return list;
            foreach (int key in album.PhotoKeys)
            {
                NewPhoto photo = Photos.Find(p => p.Key == key);
                if (photo != null)
                    list.Add(photo.CopyWithFullPath(_root));
            }
            return list;
        }

        /// <summary>Takes the photos out of an album; a photo then in no album is deleted with its file.</summary>
        public void RemoveFromAlbum(int albumKey, IEnumerable<int> photoKeys)
        {
            NewPhotoAlbum album = Albums.Find(a => a.Key == albumKey);
            List<int> keys = photoKeys.ToList();
            if (album != null)
                album.PhotoKeys.RemoveAll(k => keys.Contains(k));
            foreach (int key in keys)
            {
                if (Albums.Exists(a => a.PhotoKeys.Contains(key)))
                    continue;
                NewPhoto photo = Photos.Find(p => p.Key == key);
                if (photo == null)
                    continue;
                DeviceFolder.DeleteFile(_root, photo.FilePath);
                Photos.Remove(photo);
            }
        }

        /// <summary>Copies a file into the device under folder and records it in the named album (made if missing).</summary>
        public NewPhoto AddPhoto(string sourceFile, string folder, string albumName, AlbumTypeEnum albumType)
        {
            NewPhoto photo = NewRecord(DeviceFolder.CopyIn(_root, folder, sourceFile));
            photo.OriginalName = Path.GetFileName(sourceFile);
            Photos.Add(photo);
            NewPhotoAlbum album = Albums.Find(a => a.Title == albumName && !a.IsDeviceAlbum);
            if (album == null)
            {
                album = new NewPhotoAlbum { Key = Albums.Count == 0 ? 1 : Albums.Max(a => a.Key) + 1, Title = albumName, AlbumType = albumType };
                Albums.Add(album);
            }
            album.PhotoKeys.Add(photo.Key);
            return photo;
        }

        private void ScanCameraRoll()
        {
            bool changed = Photos.RemoveAll(p => !File.Exists(DeviceFolder.FullPath(_root, p.FilePath))) > 0;
            foreach (NewPhotoAlbum album in Albums)
                changed |= album.PhotoKeys.RemoveAll(k => !Photos.Exists(p => p.Key == k)) > 0;
            string dcim = Path.Combine(_root, CameraRollFolder);
            if (Directory.Exists(dcim))
            {
                NewPhotoAlbum cameraRoll = Albums.Find(a => a.AlbumType == AlbumTypeEnum.CameraRoll);
                foreach (string file in Directory.GetFiles(dcim, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (!MediaExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                        continue;
                    string relative = DeviceFolder.RelativePath(_root, file);
                    if (Photos.Exists(p => string.Equals(p.FilePath.Replace('\\', '/'), relative, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    if (cameraRoll == null)
                    {
                        cameraRoll = new NewPhotoAlbum { Key = Albums.Count == 0 ? 1 : Albums.Max(a => a.Key) + 1, Title = "Camera Roll", AlbumType = AlbumTypeEnum.CameraRoll, IsDeviceAlbum = true };
                        Albums.Insert(0, cameraRoll);
                    }
                    NewPhoto photo = NewRecord(relative);
                    Photos.Add(photo);
                    cameraRoll.PhotoKeys.Add(photo.Key);
                    changed = true;
                }
            }
            if (changed)
                Save();
        }

        private NewPhoto NewRecord(string relativePath)
        {
            string full = DeviceFolder.FullPath(_root, relativePath);
            FileInfo info = new FileInfo(full);
            NewPhoto photo = new NewPhoto();
            photo.Key = Photos.Count == 0 ? 1 : Photos.Max(p => p.Key) + 1;
            photo.FileName = info.Name;
            photo.OriginalName = info.Name;
            photo.FilePath = relativePath;
            photo.FileSize = info.Length;
            photo.CreateDate = info.LastWriteTime;
            photo.ThumbnailImageDirectory = ThumbnailFolder;
            if (!IsVideo(full))
            {
                try
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile(full))
                    {
                        photo.OriginalWidth = image.Width;
                        photo.OriginalHeigth = image.Height;
                    }
                }
                catch (Exception)
                {
                    // not a picture System.Drawing can read: its size stays unknown (0).
                }
            }
            return photo;
        }
    }
}
