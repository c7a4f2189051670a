/*
 * Checks names typed or taken from tracks for the characters a file name cannot hold
 * (\ / : * ? " < > |) and replaces them.
 */
namespace ToolsHelper.Tool
{
    public class FileValidate
    {
        private static FileValidate _instence = null;
        private static readonly char[] SpecialChars = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        private FileValidate()
        {
        }

        public static FileValidate getInstence()
        {
            if (_instence == null)
            {
                _instence = new FileValidate();
            }
            return _instence;
        }

        public bool CheckSpecialChar(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(SpecialChars) >= 0;
        }

        /// <summary>
        /// name with each of those characters replaced by '_'.
        /// </summary>
        public string ReplaceSpecialChar(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            foreach (char c in SpecialChars)
            {
                name = name.Replace(c, '_');
            }
            return name;
        }
    }
}
