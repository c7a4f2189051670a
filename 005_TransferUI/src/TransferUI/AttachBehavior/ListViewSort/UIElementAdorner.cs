/*
 * Places one UIElement on an adorner layer above another element, registering it as both logical
 * and visual child so it inherits resources and is measured, arranged, hit-tested and drawn. The
 * adorner reports exactly one visual and logical child, and GetVisualChild returns that child
 * whatever index it is given.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections;

namespace TransferUI.AttachBehavior.ListViewSort
{
    public class UIElementAdorner : Adorner
    {
        public UIElementAdorner(UIElement element, UIElement child) : base(element) 
        {
            _child = child;
            base.AddLogicalChild(child);
            base.AddVisualChild(child);
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            _child.Measure(constraint);
            // The adorner asks for the adorned element's rendered size, whatever size the child
            // asked for, and ArrangeOverride then stretches the child over the whole final size.
            return AdornedElement.RenderSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new ArrayList() { _child }.GetEnumerator(); }
        }

        UIElement _child;
        public UIElement Child
        {
            get { return _child; }
        }
    }
}
