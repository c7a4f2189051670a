// Stand-in for the maker's device library and the device: the requests of the backup service.
namespace CalrivioPodLib.Parsers.Backup
{
    public enum ExcuteEnum
    {
        SendBackupFilesFromDevice
    }
}
