/*
 * Tip kinds: None (the zero default), Loading, Modify, Delete, Refresh and Insert.
 */
namespace TransferUI.View.Windows
{
    public enum TipsType
    {
        None,
        Loading,
        Modify,
        Delete,
        Refresh,
        Insert
    }
}
