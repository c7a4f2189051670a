using System;
using System.Windows;
using System.Windows.Media;

namespace TransferUI.View.Windows.TransferControl
{
    /// <summary>
    /// A ring that fills clockwise from the top as Percentage goes from 0 to 100 (the register
    /// window animates it once a second while its close button counts down).
    /// </summary>
    public class CircularProgressBar : FrameworkElement
    {
        private static readonly Pen _trackPen = new Pen(new SolidColorBrush(Color.FromRgb(221, 221, 221)), 3);
        private static readonly Pen _segmentPen = new Pen(new SolidColorBrush(Color.FromRgb(254, 136, 58)), 3);

        public static readonly DependencyProperty PercentageProperty =
            DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressBar),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double radius = (Math.Min(ActualWidth, ActualHeight) - _segmentPen.Thickness) / 2;
            if (radius <= 0)
            {
                return;
            }
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            drawingContext.DrawEllipse(null, _trackPen, center, radius, radius);

            double percentage = Math.Max(0, Math.Min(100, Percentage));
            if (percentage <= 0)
            {
                return;
            }
            if (percentage >= 100)
            {
                drawingContext.DrawEllipse(null, _segmentPen, center, radius, radius);
                return;
            }
            double angle = percentage / 100 * 2 * Math.PI;
            Point start = new Point(center.X, center.Y - radius);
            Point end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(start, false, false);
                context.ArcTo(end, new Size(radius, radius), 0, percentage > 50, SweepDirection.Clockwise, true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, _segmentPen, geometry);
        }
    }
}
