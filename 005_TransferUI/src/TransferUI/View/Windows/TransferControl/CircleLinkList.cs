/*
 * Builds a circular doubly linked list on a List that keeps insertion order. AddLast links each
 * new node to the previous tail, and CloseLink, called after the last add, joins tail to head.
 */
using System.Collections.Generic;

namespace TransferUI.View.Windows.TransferControl
{
    public class CircleLinkList<T>
    {
        public CircleLinkList()
        {
            LinkNodeList = new List<TwoWayLinkNode<T>>();
        }

        public List<TwoWayLinkNode<T>> LinkNodeList
        {
            get;
            set;
        }

        public void AddLast(TwoWayLinkNode<T> node)
        {
            if (LinkNodeList.Count > 0)
            {
                LinkNodeList.Add(node);
                // Count - 2 is the former tail. For example, adding A then B sets A.Next to B and
                // B.Privious to A.
                BuildLink(LinkNodeList[LinkNodeList.Count - 2], LinkNodeList[LinkNodeList.Count - 1]);
            }
            else
            {
                LinkNodeList.Add(node);
            }
        }

        public void BuildLink(TwoWayLinkNode<T> priviousNode, TwoWayLinkNode<T> nextNode)
        {
            priviousNode.Next = nextNode;
            nextNode.Privious = priviousNode;
        }

        public void CloseLink()
        {
            // Needs at least one node. With only one node, that node becomes its own Next and
            // Privious.
            LinkNodeList[LinkNodeList.Count - 1].Next = LinkNodeList[0];
            LinkNodeList[0].Privious = LinkNodeList[LinkNodeList.Count - 1];           
        }
    }
}
