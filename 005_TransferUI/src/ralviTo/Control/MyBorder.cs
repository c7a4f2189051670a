/*
 * A rounded Border with a one-pixel edge that repaints its background as a vertical two-color
 * gradient when the left button goes down, comes up over it, the pointer moves with the button
 * released, or the pointer leaves. Each handler either writes fixed color pairs into the shared
 * startColor, endColor and borderColor fields and calls SetColorBrush, or, when IsDefaultStyle is
 * false, passes a MouseStatus to SetNoDefault, which takes brushes from _borderStyle instead.
 * Every handler leaves the event unhandled so it keeps routing to parent elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace ralviTo.Control
{
    public class MyBorder : Border
    {
        /// <summary>
        /// Selects which _borderStyle brush SetNoDefault applies for the current mouse event.
        /// </summary>
        public enum MouseStatus
        {
            ButtonDown,
            ButtonUp,
            MouseMove,
            MouseLeave
        }
        /// <summary>
        /// Current gradient and edge colors; SetColorBrush reads all three, so a borderColor set in
        /// the constructor or on leave also applies to later press and hover repaints.
        /// </summary>
        Color startColor, endColor, borderColor;
        /// <summary>
        /// Supplies the brushes used when IsDefaultStyle is false; while it is null, non-default
        /// mode leaves the look unchanged.
        /// </summary>
        public BorderStyle _borderStyle;
        public bool IsDefaultStyle = true;

        public MyBorder()
        {
            this.BorderThickness = new System.Windows.Thickness(1);
            this.CornerRadius = new CornerRadius(3);
            // The field initializer has already set IsDefaultStyle to true by this point, so the
            // resting default gradient is always painted at construction, even if custom style is
            // chosen afterwards.
            if(IsDefaultStyle)
            {
                startColor = Color.FromRgb(246, 248, 250);
                endColor = Color.FromRgb(185, 214, 242);
                borderColor = Color.FromRgb(145, 179, 232);
                SetColorBrush(startColor, endColor);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if(IsDefaultStyle)
            {
                endColor = Color.FromRgb(174, 210, 236);
                startColor = Color.FromRgb(125, 183, 225);
                SetColorBrush(startColor, endColor);
            }
            else
            {
                SetNoDefault(MouseStatus.ButtonDown);
            }

            // Left false so the press still bubbles to ancestors that may act on the click.
            e.Handled = false;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Only a release while the pointer is still over the border switches to the hover
            // colors; releasing elsewhere keeps the current look.
            if( e.LeftButton == MouseButtonState.Released && this.IsMouseOver)
            {
                if (IsDefaultStyle)
                {
                    startColor = Color.FromRgb(224, 238, 247);
                    endColor = Color.FromRgb(125, 183, 225);
                    SetColorBrush(startColor, endColor);
                }
                else
                {
                    SetNoDefault(MouseStatus.ButtonUp);
                }
            }
            e.Handled = false;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Moves with the button held are ignored, so the pressed gradient stays during a drag.
            if( e.LeftButton == MouseButtonState.Released)
            {
                if (IsDefaultStyle)
                {
                    startColor = Color.FromRgb(224, 238, 247);
                    endColor = Color.FromRgb(125, 183, 225);
                    SetColorBrush(startColor, endColor);
                }
                else
                {
                    SetNoDefault(MouseStatus.MouseMove);
                }
            }
            e.Handled = false;
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if(e.LeftButton == MouseButtonState.Released)
            {
                if (IsDefaultStyle)
                {
                    // Same colors as the constructor, returning the border to its resting look.
                    startColor = Color.FromRgb(246, 248, 250);
                    endColor = Color.FromRgb(185, 214, 242);
                    borderColor = Color.FromRgb(145, 179, 232);
                    SetColorBrush(startColor, endColor);
                }
                else
                {
                    SetNoDefault(MouseStatus.MouseLeave);
                }
            }
            e.Handled = false;
        }

        /// <summary>
        /// Paints from top-center (0.5,0) to bottom-center (0.5,1), so StartColor sits at the top
        /// edge, and rebuilds the edge brush from the borderColor field rather than from a
        /// parameter.
        /// </summary>
        private void SetColorBrush(Color StartColor, Color EndColor)
        {
            LinearGradientBrush linearBrush = new LinearGradientBrush(StartColor, EndColor, new Point(0.5, 0), new Point(0.5, 1));
            this.Background = linearBrush;
            this.BorderBrush = new SolidColorBrush(borderColor);
        }

        private void SetNoDefault(MouseStatus Status)
        {
            if (_borderStyle != null)
            {
                LinearGradientBrush linearBrush = null;
                if (Status == MouseStatus.ButtonDown)
                {
                    linearBrush = _borderStyle.BorderDown as LinearGradientBrush;
                }
                else if (Status == MouseStatus.ButtonUp)
                {
                    linearBrush = _borderStyle.BorderUp as LinearGradientBrush;
                }
                else if (Status == MouseStatus.MouseLeave)
                {
                    linearBrush = _borderStyle.BorderLeave as LinearGradientBrush;
                }
                else if (Status == MouseStatus.MouseMove)
                {
                    linearBrush = _borderStyle.BorderMove as LinearGradientBrush;
                }
                // An "as" cast yields null when the stored brush has another type, and that null
                // is assigned as is, just like linearBrush when no branch matched.
                SolidColorBrush colorBrush = _borderStyle.BorderBrushStyle as SolidColorBrush;
                this.Background = linearBrush;
                this.BorderBrush = colorBrush;
            }
        }
    }
}
