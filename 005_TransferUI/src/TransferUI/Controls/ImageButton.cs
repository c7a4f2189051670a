using System.Windows.Controls;

namespace TransferUI.Controls
{
    /// <summary>
    /// The small picture buttons of the title bars and tool bars (close, minimise, clear search,
    /// scroll); their picture is their content.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
