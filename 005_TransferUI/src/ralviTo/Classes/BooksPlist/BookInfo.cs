/*
 * Carries three strings for an exported book: UnFilePath, the source file path and the name.
 */
namespace ralviTo.Classes.BooksPlist
{
    /// <summary>
    /// 导出列表类
    /// </summary>
    public class BookInfo
    {
        public string UnFilePath { get; set; }

        public string SourceFilePath { get; set; }

        public string BooksName { get; set; }

    }
}
