// Stand-in for the ModernWpfUI package: a header drawn above a control, and a placeholder drawn
// in an empty text box.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ModernWpf.Controls
{
    public static class ControlHelper
    {
        private const double HeaderHeight = 20;

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(object), typeof(ControlHelper), new PropertyMetadata(null, OnTextChanged));
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.RegisterAttached("PlaceholderText", typeof(string), typeof(ControlHelper), new PropertyMetadata(null, OnTextChanged));

        public static object GetHeader(DependencyObject element) => element.GetValue(HeaderProperty);
        public static void SetHeader(DependencyObject element, object value) => element.SetValue(HeaderProperty, value);
        public static string GetPlaceholderText(DependencyObject element) => (string)element.GetValue(PlaceholderTextProperty);
        public static void SetPlaceholderText(DependencyObject element, string value) => element.SetValue(PlaceholderTextProperty, value);

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // The header takes room above the control, once.
                if (e.Property == HeaderProperty && e.OldValue == null && e.NewValue != null)
                {
                    element.Margin = new Thickness(element.Margin.Left, element.Margin.Top + HeaderHeight, element.Margin.Right, element.Margin.Bottom);
                }
                element.Loaded -= Element_Loaded;
                element.Loaded += Element_Loaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            UIElement element = (UIElement)sender;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer != null && layer.GetAdorners(element) == null)
            {
                layer.Add(new TextAdorner(element));
            }
        }

        private class TextAdorner : Adorner
        {
            public TextAdorner(UIElement element) : base(element)
            {
                IsHitTestVisible = false;
                if (element is TextBox textBox)
                {
                    textBox.TextChanged += (sender, e) => InvalidateVisual();
                }
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                Control control = AdornedElement as Control;
                Brush foreground = control?.Foreground ?? Brushes.Black;
                double fontSize = control?.FontSize ?? 12;
                object header = GetHeader(AdornedElement);
                if (header != null)
                {
                    drawingContext.DrawText(Text(header.ToString(), foreground, fontSize), new Point(0, -HeaderHeight));
                }
                string placeholder = GetPlaceholderText(AdornedElement);
                if (placeholder != null && AdornedElement is TextBox textBox && textBox.Text.Length == 0)
                {
                    drawingContext.PushOpacity(0.5);
                    drawingContext.DrawText(Text(placeholder, foreground, fontSize), new Point(textBox.Padding.Left + 4, textBox.Padding.Top + 2));
                    drawingContext.Pop();
                }
            }

            private FormattedText Text(string text, Brush foreground, double fontSize)
            {
                return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), fontSize, foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            }
        }
    }
}
