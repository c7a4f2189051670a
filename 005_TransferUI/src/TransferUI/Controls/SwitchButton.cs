using System.Windows.Controls;

namespace TransferUI.Controls
{
    /// <summary>
    /// The toggle of a page's header that opens the drop-down of the device's other pages (and the
    /// list/grid/tile switches of the file pages); a radio button the pages check and uncheck.
    /// </summary>
    public class SwitchButton : RadioButton
    {
    }
}
