// Stand-in for the maker's device library and the device: what a caller tells of a file it adds to the device.
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib
{
    public class NewTrack
    {
        /// <summary>The file on this computer.</summary>
        public string FilePath { get; set; }

        public string FileName
        {
            get { return string.IsNullOrEmpty(FilePath) ? "" : System.IO.Path.GetFileName(FilePath); }
        }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string AlbumArtist { get; set; }

        public string Genre { get; set; }

        public string Composer { get; set; }

        public string Comments { get; set; }

        public uint Year { get; set; }

        public uint TrackNumber { get; set; }

        public uint AlbumTrackCount { get; set; }

        public uint DiscNumber { get; set; }

        public uint TotalDiscCount { get; set; }

        /// <summary>Play length in milliseconds.</summary>
        public uint Length { get; set; }

        public uint Bitrate { get; set; }

        public int SampleRate { get; set; }

        public int AudioChannels { get; set; }

        public bool? IsVideo { get; set; }

        /// <summary>The media kind; taken from IsVideo when not set.</summary>
        public MediaType? DBMediaType { get; set; }

        /// <summary>A picture file to keep as the track's artwork.</summary>
        public string ArtworkFile { get; set; }

        /// <summary>The file name a book gets on the device.</summary>
        public string BookFileName { get; set; }

        public bool IsToDevice { get; set; }

        public long fileSize { get; set; }

        public int photoKey { get; set; }
    }
}
