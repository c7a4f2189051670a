/*
 * A file dragged onto the media page for import; the page keeps a list of them.
 */
namespace ralviTo.Classes
{
    public class ImportFileModel
    {
    }
}
