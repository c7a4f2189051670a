/*
 * A StackPanel whose left-button handlers reset Handled to false, so the events keep routing to
 * parent elements after the base handler runs.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ralviTo.Control
{
    public class MyStackPanel : StackPanel
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = false;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // For double clicks (ClickCount of 2 or more), both the base handler and the Handled
            // reset are skipped.
            if (e.ClickCount < 2)
            {
                base.OnMouseLeftButtonUp(e);
                e.Handled = false;
            }
        }
    }
}
