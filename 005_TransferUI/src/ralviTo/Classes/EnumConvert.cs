/*
 * Turns a category key string, as stored in a node's KeyName, back into a NodeType.Nodes value by
 * comparing it with each member's name in turn. Any string that matches no branch falls back to
 * Category_iTunesLib.
 */
using System;

namespace ralviTo.Classes
{
    public class EnumConvert
    {
        /// <summary>
        /// Comparison uses string ==, so it is ordinal and case-sensitive. For example,
        /// "Category_Music" gives Category_Music, but "category_music", null, and
        /// "Category_Storage" (which has no branch) all give Category_iTunesLib.
        /// </summary>
        internal static NodeType.Nodes GetCategoryKey(string EnumName)
        {
            Type type = typeof(NodeType.Nodes);
            string[] temp = Enum.GetNames(type);
            if (NodeType.Nodes.Category_AllMedia.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_AllMedia;
            }
            if (NodeType.Nodes.Category_iBooks.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_iBooks;
            }
            if (NodeType.Nodes.Category_Movies.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_Movies;
            }
            if (NodeType.Nodes.Category_Music.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_Music;
            }
            if (NodeType.Nodes.Category_MusicVideo.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_MusicVideo;
            }
            if (NodeType.Nodes.Category_PodCasts.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_PodCasts;
            }
            if (NodeType.Nodes.Category_Ringtone.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_Ringtone;
            }
            if (NodeType.Nodes.Category_TVShow.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_TVShow;
            }
            if (NodeType.Nodes.Category_VoiceMemos.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_VoiceMemos;
            }
            if (NodeType.Nodes.Category_Audiobook.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_Audiobook;
            }
            if (NodeType.Nodes.Category_FileSystem.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_FileSystem;
            }
            if (NodeType.Nodes.Category_Applications.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_Applications;
            }
            if (NodeType.Nodes.Category_iTunesU.ToString() == EnumName)
            {
                return NodeType.Nodes.Category_iTunesU;
            }
            return NodeType.Nodes.Category_iTunesLib;
        }
    }
}
