/*
 * Holds a piece of text together with an IsASCII flag that callers set; both properties are plain
 * get/set wrappers.
 */
namespace BackupLibrary
{
    public class TextModel
    {
        private string _textContent;
        private bool _isASCII;

        public string TextContent
        {
            get { return _textContent; }
            set { _textContent = value; }
        }

        public bool IsASCII
        {
            get { return _isASCII; }
            set { _isASCII = value; }
        }
    }
}
