// Stand-in for the maker's device library: the account of a cloud-backup session (never signed in here).
namespace CalrivioLib.Parsers.iCloud
{
    public class iCloudLoginInfo
    {
        public string AppleID { get; set; }
    }
}
