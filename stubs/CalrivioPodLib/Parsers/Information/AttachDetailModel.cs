// Stand-in for the maker's device library and the device: one file of a message attachment, as found in a backup.
namespace CalrivioPodLib.Parsers.Information
{
    public class AttachDetailModel
    {
        public string FileName { get; set; }

        /// <summary>The attachment's file in the backup folder.</summary>
        public string AttachFilePath { get; set; }

        public bool IsImageFile { get; set; }

        /// <summary>The image to show for the attachment.</summary>
        public bool IsPerviewImage { get; set; }

        /// <summary>Length of audio or video, when known.</summary>
        public string Duration { get; set; }
    }
}
