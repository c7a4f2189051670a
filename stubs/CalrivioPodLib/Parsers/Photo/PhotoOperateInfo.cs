// Stand-in for the maker's device library and the device: where the next photos copied to the device go.
// The photo import reads it: AlbumKey/AlbumName name the album files are added to (AlbumType: the kind of album
// made when that album does not exist yet, MyAlbum unless the page adding sets another), AlbumDictionary maps an
// album name to the files to add to that album (a backup's photo folders, by clone and merge); the import
// records each file with PhotoStore.AddPhoto.
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Photo
{
    public class PhotoOperateInfo
    {
        private static readonly PhotoOperateInfo Instance = new PhotoOperateInfo();

        private PhotoOperateInfo()
        {
            AlbumKey = -1;
            AlbumType = AlbumTypeEnum.MyAlbum;
            AlbumDictionary = new Dictionary<string, string[]>();
        }

        public static PhotoOperateInfo getInstence()
        {
            return Instance;
        }

        public int AlbumKey { get; set; }

        public string AlbumName { get; set; }

        public AlbumTypeEnum AlbumType { get; set; }

        public Dictionary<string, string[]> AlbumDictionary { get; private set; }
    }
}
