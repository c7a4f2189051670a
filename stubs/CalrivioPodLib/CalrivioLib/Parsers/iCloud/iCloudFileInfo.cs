// Stand-in for the maker's device library: one file of a cloud backup (none is ever listed here).
namespace CalrivioLib.Parsers.iCloud
{
    public class iCloudFileInfo
    {
        public string Domain { get; set; }

        public string Path { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public FileTypeMode FileTypeMode { get; set; }
    }
}
