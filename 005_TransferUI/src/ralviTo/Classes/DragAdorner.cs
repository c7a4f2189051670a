/*
 * Draws an element (the drop rectangle) over the element being dragged across, at a given size and
 * top, on that element's adorner layer. It takes no mouse input, so the drag goes on beneath it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ralviTo.Classes
{
    public class DragAdorner : Adorner
    {
        private readonly UIElement _child;
        private readonly double _top;

        public DragAdorner(UIElement owner, UIElement adornElement, double opacity, double width, double height, double top)
            : base(owner)
        {
            _child = adornElement;
            _top = top;
            FrameworkElement element = adornElement as FrameworkElement;
            if (element != null)
            {
                element.Width = width;
                element.Height = height;
            }
            // The opacity is that of the rectangle's fill; its edge stays fully drawn.
            Border border = adornElement as Border;
            if (border != null)
            {
                border.Background = new SolidColorBrush(Colors.Black) { Opacity = opacity };
            }
            IsHitTestVisible = false;
            AddVisualChild(_child);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(new Point(0, _top), _child.DesiredSize));
            return finalSize;
        }
    }
}
