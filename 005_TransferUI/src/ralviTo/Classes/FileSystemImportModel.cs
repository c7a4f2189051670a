/*
 * One file or folder that a file system import has put on the device: the progress window hands it
 * to the page, which shows it in its list.
 */
using IPhoneConnector;

namespace ralviTo.Classes
{
    public class FileSystemImportModel
    {
        public string ImportName { get; set; }
        public string ImportPath { get; set; }
        public FileType Type { get; set; }
        public long ImportFileSize { get; set; }
    }
}
