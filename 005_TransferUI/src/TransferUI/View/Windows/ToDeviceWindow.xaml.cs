/*
 * Defines ClickType, which tells a left click from a right click.
 */
namespace TransferUI.View.Windows
{
    public enum ClickType
    {
        left,
        right
    }
}
