using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TransferUI.VirutalPanel
{
    /// <summary>
    /// The items panel of the tile views: lays the item containers out left to right, wrapping to
    /// a new row when the width is used up. Its Children are the item containers it made.
    /// </summary>
    public class VirtualWrapPanel : VirtualizingPanel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            // Touch InternalChildren first: the generator is not ready before.
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;
            ItemsControl owner = ItemsControl.GetItemsOwner(this);
            int itemCount = owner == null ? 0 : owner.Items.Count;

            if (generator != null && children.Count < itemCount)
            {
                GeneratorPosition start = generator.GeneratorPositionFromIndex(children.Count);
                using (generator.StartAt(start, GeneratorDirection.Forward, true))
                {
                    for (int i = children.Count; i < itemCount; i++)
                    {
                        bool isNewlyRealized;
                        UIElement child = generator.GenerateNext(out isNewlyRealized) as UIElement;
                        if (child == null)
                        {
                            break;
                        }
                        AddInternalChild(child);
                        if (isNewlyRealized)
                        {
                            generator.PrepareItemContainer(child);
                        }
                    }
                }
            }

            double rowWidth = 0, rowHeight = 0, width = 0, height = 0;
            foreach (UIElement child in children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size size = child.DesiredSize;
                if (rowWidth + size.Width > availableSize.Width && rowWidth > 0)
                {
                    width = Math.Max(width, rowWidth);
                    height += rowHeight;
                    rowWidth = 0;
                    rowHeight = 0;
                }
                rowWidth += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            width = Math.Max(width, rowWidth);
            height += rowHeight;
            return new Size(double.IsInfinity(availableSize.Width) ? width : availableSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0, y = 0, rowHeight = 0;
            foreach (UIElement child in InternalChildren)
            {
                Size size = child.DesiredSize;
                if (x + size.Width > finalSize.Width && x > 0)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }
                child.Arrange(new Rect(new Point(x, y), size));
                x += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
            return finalSize;
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            base.OnItemsChanged(sender, args);
            // Take the containers again in item order at the next measure.
            RemoveInternalChildRange(0, InternalChildren.Count);
            InvalidateMeasure();
        }
    }
}
