// Stand-in for the maker's device library and the device: one media record of the device, kept in
// Records/tracks.xml; its file lies at FilePath (relative to the device folder), its artwork at ArtworkFile.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using CalrivioPodLib.Entity;
using CalrivioPodLib.Parsers.Artwork;

namespace CalrivioPodLib.Parsers.iTunesDB
{
    public class Track
    {
        private Bitmap _artworkBitmap;
        private byte[] _artworkByteData;

        public long DBId { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string AlbumArtist { get; set; }

        public string Genre { get; set; }

        public string Composer { get; set; }

        public string Comment { get; set; }

        public uint Year { get; set; }

        public uint TrackNumber { get; set; }

        public uint AlbumTrackCount { get; set; }

        public uint DiscNumber { get; set; }

        public uint TotalDiscCount { get; set; }

        public MediaType MediaType { get; set; }

        /// <summary>Path of the file relative to the device folder, '/'-separated.</summary>
        public string FilePath { get; set; }

        /// <summary>File size in bytes.</summary>
        public long Size { get; set; }

        /// <summary>Play length in milliseconds.</summary>
        public uint LengthMilliSeconds { get; set; }

        public uint Bitrate { get; set; }

        public int SampleRate { get; set; }

        public int AudioChannels { get; set; }

        public int PlayCount { get; set; }

        public int RatingNumber { get; set; }

        public string GUID { get; set; }

        public string PersistentID { get; set; }

        public bool IsPurchaseFile { get; set; }

        public DateTime DateAdded { get; set; }

        public DateTime DateModified { get; set; }

        /// <summary>Path of the artwork picture relative to the device folder, or empty.</summary>
        public string ArtworkFile { get; set; }

        /// <summary>The device folder the record belongs to.</summary>
        [XmlIgnore]
        internal string DeviceRoot { get; set; }

        /// <summary>The file on this computer the track was added from.</summary>
        [XmlIgnore]
        public string SrcFilePath { get; set; }

        [XmlIgnore]
        public bool FileIsExist { get; set; }

        [XmlIgnore]
        public long Id
        {
            get { return DBId; }
        }

        [XmlIgnore]
        public DataTypes.IPodTrackLength Length
        {
            get { return new DataTypes.IPodTrackLength(LengthMilliSeconds); }
            set { LengthMilliSeconds = value == null ? 0 : value.MilliSeconds; }
        }

        [XmlIgnore]
        public DataTypes.IPodTrackSize FileSize
        {
            get { return new DataTypes.IPodTrackSize((uint)Size); }
            set { Size = value == null ? 0 : value.ByteCount; }
        }

        [XmlIgnore]
        public DateTimeOffset DateLastModified
        {
            get { return new DateTimeOffset(DateModified); }
        }

        [XmlIgnore]
        public bool IsVideo
        {
            get
            {
                return MediaType == MediaType.Video || MediaType == MediaType.MusicVideo || MediaType == MediaType.TVShow
                    || MediaType == MediaType.VideoPodcast || MediaType == MediaType.MusicVideoTVShow || MediaType == MediaType.iTunesUVideoType;
            }
        }

        /// <summary>The artwork loaded by GetIosMediaAlbumArtwork / GetPodMediaAlbumArtwork.</summary>
        [XmlIgnore]
        public Bitmap ArtworkBitmap
        {
            get { return _artworkBitmap; }
        }

        [XmlIgnore]
        public byte[] ArtworkByteData
        {
            get { return _artworkByteData; }
        }

        /// <summary>The stored pictures of the artwork (one picture file, or none).</summary>
        [XmlIgnore]
        public List<IPodImageFormat> Artwork
        {
            get
            {
                List<IPodImageFormat> list = new List<IPodImageFormat>();
                string file = ArtworkFullPath;
                if (file != null)
                    list.Add(new IPodImageFormat(file));
                return list;
            }
        }

        /// <summary>The stored pictures of the artwork as device files (one, or none).</summary>
        [XmlIgnore]
        public List<ArtworkEntity> ArtworkList
        {
            get
            {
                List<ArtworkEntity> list = new List<ArtworkEntity>();
                if (ArtworkFullPath != null)
                    list.Add(new ArtworkEntity { FilePath = ArtworkFile });
                return list;
            }
        }

        /// <summary>5 when the track has artwork in the device's current form, 0 when it has none.</summary>
        [XmlIgnore]
        public int ArtWorkVersion
        {
            get { return ArtworkFullPath != null ? 5 : 0; }
        }

        [XmlIgnore]
        public string ArtWork5
        {
            get { return ArtworkFullPath; }
        }

        private string ArtworkFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(ArtworkFile) || DeviceRoot == null)
                    return null;
                string file = DeviceFolder.FullPath(DeviceRoot, ArtworkFile);
                return File.Exists(file) ? file : null;
            }
        }

        public string GetDisplayName()
        {
            if (!string.IsNullOrEmpty(Title))
                return Title;
            return string.IsNullOrEmpty(FilePath) ? "" : Path.GetFileNameWithoutExtension(FilePath);
        }

        public Bitmap GetIos5ArtWork()
        {
            string file = ArtworkFullPath;
            if (file == null)
                return null;
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(file)))
            using (Bitmap image = new Bitmap(stream))
                return new Bitmap(image);
        }

        /// <summary>Loads the artwork into ArtworkByteData (and ArtworkBitmap).</summary>
        public void GetIosMediaAlbumArtwork(IPod ipod, ArtworkFormat format)
        {
            LoadArtwork();
        }

        /// <summary>Loads the artwork into ArtworkBitmap (and ArtworkByteData).</summary>
        public void GetPodMediaAlbumArtwork(ArtworkFormat format)
        {
            LoadArtwork();
        }

        internal void ClearArtwork()
        {
            _artworkBitmap = null;
            _artworkByteData = null;
        }

        private void LoadArtwork()
        {
            string file = ArtworkFullPath;
            if (file == null)
            {
                ClearArtwork();
                return;
            }
            _artworkByteData = File.ReadAllBytes(file);
            using (MemoryStream stream = new MemoryStream(_artworkByteData))
            using (Bitmap image = new Bitmap(stream))
                _artworkBitmap = new Bitmap(image);
        }
    }
}
