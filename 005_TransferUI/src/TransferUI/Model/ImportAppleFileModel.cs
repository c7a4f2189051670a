namespace TransferUI.Model
{
    /// <summary>
    /// A track of the desktop media library chosen for the device, with the play record that goes
    /// with it.
    /// </summary>
    public class ImportAppleFileModel
    {
        public string FilePath { get; set; }

        public int PlayCount { get; set; }

        public int Rating { get; set; }

        /// <summary>
        /// When the track was last played, as the media library keeps it.
        /// </summary>
        public uint LastPlayedInt { get; set; }
    }
}
