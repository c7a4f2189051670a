// Stand-in for the maker's device library and the device: what a DeviceBackUp run does.
namespace CalrivioPodLib.Parsers.Backup
{
    public enum PipeType
    {
        /// <summary>Back the device up into its backup folder.</summary>
        Backup,
        BackUp,
        /// <summary>Back up into the backup folder (for app export).</summary>
        WriteLocal,
        /// <summary>Back up into the backup folder without showing it (browser history).</summary>
        HideFile,
        /// <summary>Restore the device from a backup folder.</summary>
        Restore,
        /// <summary>Restore the device from its own backup folder.</summary>
        ReadLocal
    }
}
