// Stand-in for the maker's device library: one backup kept by the cloud-backup service (none is ever listed here).
namespace CalrivioLib.Parsers.iCloud
{
    public class iCloudBackup
    {
    }
}
