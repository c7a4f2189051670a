/*
 * One device file or folder chosen for deletion.
 */
using IPhoneConnector;

namespace ralviTo.Classes.FileSystemModel
{
    public class DeleteFiles
    {
        public string Filespath { get; set; }
        public FileType Filetype { get; set; }
    }
}
