using System.Windows;

namespace TransferUI.AttachBehavior.SelectionHelper
{
    public interface IVirtualListView
    {
        /// <summary>
        /// users click a not selected const item in the virtual list vie, then I need to
        /// do UI operation to ensure selection states, like as below
        /// 1. UnSelect all the other selected item to keep single selection (remove visual tree selection states)
        /// </summary>        
        void UnselectAll();
    }
    public interface IChildInfo
    {
        Rect GetChildRect(int itemIndex);
    }
}
