using System.Windows;
using System.Windows.Controls;

namespace FenleZa.Utility
{
    /// <summary>
    /// ScrollViewer.VerticalOffset is read-only, so the windows animate this attached property
    /// instead: each new value scrolls the viewer to that offset.
    /// </summary>
    public static class ScrollAnimationBehavior
    {
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(ScrollAnimationBehavior),
                new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));

        private static void OnVerticalOffsetChanged(DependencyObject Target, DependencyPropertyChangedEventArgs e)
        {
            (Target as ScrollViewer)?.ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
