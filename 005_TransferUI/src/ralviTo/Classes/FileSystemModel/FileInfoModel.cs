/*
 * One row of the details view of the file system, storage and app folder pages: the texts shown for
 * a device file or folder, its device path and, on the app folder page, the key of its app.
 */
using System.Windows.Media;

namespace ralviTo.Classes.FileSystemModel
{
    public class FileInfoModel
    {
        public string Name { get; set; }
        public string Size { get; set; }
        /// <summary>
        /// Name of the item's FileType, e.g. "File" or "Directory".
        /// </summary>
        public string Type { get; set; }
        public string LastEdited { get; set; }
        public string BirthTime { get; set; }
        public string Path { get; set; }
        public ImageSource IconPath { get; set; }
        public bool IsEdit { get; set; }
        public string AppKeyName { get; set; }
    }
}
