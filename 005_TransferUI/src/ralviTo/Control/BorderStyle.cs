/*
 * The brushes a MyBorder paints with when its IsDefaultStyle is false: one background for each
 * mouse state and one edge brush. Built with true, it starts from MyBorder's own default colors,
 * so a caller only sets the brushes it changes.
 */
using System.Windows;
using System.Windows.Media;

namespace ralviTo.Control
{
    public class BorderStyle
    {
        public Brush BorderDown { get; set; }

        public Brush BorderUp { get; set; }

        public Brush BorderMove { get; set; }

        public Brush BorderLeave { get; set; }

        public Brush BorderBrushStyle { get; set; }

        public BorderStyle(bool IsDefault)
        {
            if (IsDefault)
            {
                BorderDown = new LinearGradientBrush(Color.FromRgb(125, 183, 225), Color.FromRgb(174, 210, 236), new Point(0.5, 0), new Point(0.5, 1));
                BorderUp = new LinearGradientBrush(Color.FromRgb(224, 238, 247), Color.FromRgb(125, 183, 225), new Point(0.5, 0), new Point(0.5, 1));
                BorderMove = new LinearGradientBrush(Color.FromRgb(224, 238, 247), Color.FromRgb(125, 183, 225), new Point(0.5, 0), new Point(0.5, 1));
                BorderLeave = new LinearGradientBrush(Color.FromRgb(246, 248, 250), Color.FromRgb(185, 214, 242), new Point(0.5, 0), new Point(0.5, 1));
                BorderBrushStyle = new SolidColorBrush(Color.FromRgb(145, 179, 232));
            }
        }
    }
}
