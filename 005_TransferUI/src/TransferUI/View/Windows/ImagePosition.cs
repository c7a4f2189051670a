/*
 * Defines ImagePosition with left, right, center or bottom placement values.
 */
namespace TransferUI.View.Windows
{
    public enum ImagePosition {
            Left,
            Right,
            Center,
            Bottom
    }
    
}
