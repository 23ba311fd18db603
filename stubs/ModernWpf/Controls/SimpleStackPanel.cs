// Stand-in for the ModernWpfUI package: a stack panel that leaves Spacing between its children.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    public class SimpleStackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            StackPanel.OrientationProperty.AddOwner(typeof(SimpleStackPanel),
                new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty SpacingProperty =
            DependencyProperty.Register(nameof(Spacing), typeof(double), typeof(SimpleStackPanel),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            Size childAvailable = horizontal ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity);
            double along = 0, across = 0;
            int shown = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(childAvailable);
                if (child.Visibility == Visibility.Collapsed) continue;
                along += (shown++ > 0 ? Spacing : 0) + (horizontal ? child.DesiredSize.Width : child.DesiredSize.Height);
                across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            double offset = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child.Visibility == Visibility.Collapsed) continue;
                double length = horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                child.Arrange(horizontal ? new Rect(offset, 0, length, finalSize.Height) : new Rect(0, offset, finalSize.Width, length));
                offset += length + Spacing;
            }
            return finalSize;
        }
    }
}
