/*
 * Returns fixed lists of field names for searching music and books; each call builds a new list of
 * the same literal strings.
 */
using System.Collections.Generic;
using ralviTo.Classes.ResManager;

namespace ralviTo.Classes
{
    public static class GetResourceLang
    {
        /// <summary>
        /// 获取多语言音乐检索
        /// </summary>
        /// <returns></returns>
        public static List<string> GetMusicSearchType()
        {
            return new List<string>() { "Title", "Artist", "Album", "Genre" };
        }


        /// <summary>
        /// 获取多语言
        /// </summary>
        /// <returns></returns>
        public static List<string> GetiBooksType()
        {
            return new List<string>() { "Name", "Author", "Genre" };
        }

    }
}
