/*
 * Holds sort state: the column header last sorted and its current adorner.
 */
using System.Windows.Controls;


namespace TransferUI.AttachBehavior.ListViewSort
{
    public class SortInfo
    {
        public GridViewColumnHeader LastSortColumn { get; set; }

        public UIElementAdorner CurrentAdorner { get; set; }

    }
}
