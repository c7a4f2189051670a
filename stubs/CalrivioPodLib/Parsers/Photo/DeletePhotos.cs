// Stand-in for the maker's device library and the device: takes photos out of an album of the device; a photo
// then in no album is deleted from the device folder with its record (PhotoStore.cs).
using System.Collections.Generic;
using CalrivioPodLib.Transfer.MediaOperate;

namespace CalrivioPodLib.Parsers.Photo
{
    public class DeletePhotos : AbstractProcedure
    {
        private readonly int _albumKey;
        private readonly List<int> _photoKeys;

        /// <summary>photoManager: the caller's view of the photos, which it updates itself once this completes.</summary>
        public DeletePhotos(IPod pod, PhotoManager photoManager, int albumKey, List<int> photoKeys)
            : base(pod)
        {
            _albumKey = albumKey;
            _photoKeys = photoKeys;
        }

        protected override void DoProcedure()
        {
            PhotoStore store = new PhotoStore(Pod.DeviceRoot);
            NewPhotoAlbum album = store.Albums.Find(a => a.Key == _albumKey);
            OnMessage(MsgProcessing, album == null ? "" : album.Title);
            store.RemoveFromAlbum(_albumKey, _photoKeys);
            store.Save();
        }
    }
}
