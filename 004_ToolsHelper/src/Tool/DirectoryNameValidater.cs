/*
 * Makes a title usable as a file or folder name.
 */
using System.IO;

namespace ToolsHelper.Tool
{
    public static class DirectoryNameValidater
    {
        /// <summary>
        /// name with every character a file name cannot hold replaced by '_', and without the
        /// spaces and dots Windows drops from the end of a name.
        /// </summary>
        public static string CorrectFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            name = FileValidate.getInstence().ReplaceSpecialChar(name);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name.TrimEnd(' ', '.');
        }
    }
}
