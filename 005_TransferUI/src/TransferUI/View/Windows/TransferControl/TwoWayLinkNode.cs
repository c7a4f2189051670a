/*
 * Node type for CircleLinkList: AddLast and CloseLink set Privious and Next, and Value holds the
 * payload. Belongs is a back-reference that neither of those methods assigns.
 */
namespace TransferUI.View.Windows.TransferControl
{
    /// <summary>
    /// 双向链表节点
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TwoWayLinkNode<T>
    {
        public TwoWayLinkNode<T> Privious
        {
            set;
            get;
        }

        public TwoWayLinkNode<T> Next
        {
            set;
            get;            
        }

        public T Value
        {
            set;
            get;
        }

        public CircleLinkList<T> Belongs
        {
            set;
            get;
        }
    }
}
