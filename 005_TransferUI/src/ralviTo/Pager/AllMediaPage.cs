/*
 * The all media page: the media page of a device showing every media track at once. It is a
 * MediaPage (its markup, lists and commands) whose category is Category_AllMedia, so imports,
 * exports, deletes and copies work on all kinds together.
 */
using System;
using Nodes = ralviTo.Classes.NodeType.Nodes;

namespace ralviTo.Pager
{
    public class AllMediaPage : MediaPage
    {
        public AllMediaPage(Object infinity)
            : base(infinity)
        {
            MediaTypeInfo = Nodes.Category_AllMedia.ToString();
        }
    }
}
