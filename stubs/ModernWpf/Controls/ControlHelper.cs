// Stand-in for the ModernWpfUI package: a header shown above a control, and a placeholder shown in
// an empty text box.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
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
                // The header takes room above the control, added once the XAML has set all the
                // control's properties, so a Margin set after the header keeps it.
                if (e.Property == HeaderProperty && e.OldValue == null && e.NewValue != null)
                {
                    void AddHeaderRoom(object sender, EventArgs args) => element.Margin = new Thickness(element.Margin.Left, element.Margin.Top + HeaderHeight, element.Margin.Right, element.Margin.Bottom);
                    if (element.IsInitialized)
                    {
                        AddHeaderRoom(element, EventArgs.Empty);
                    }
                    else
                    {
                        element.Initialized += AddHeaderRoom;
                    }
                }
                element.Loaded -= Element_Loaded;
                element.Loaded += Element_Loaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null || layer.GetAdorners(element) != null)
            {
                return;
            }
            if (GetHeader(element) is object header)
            {
                TextBlock text = new TextBlock { Text = header.ToString() };
                text.SetBinding(TextBlock.ForegroundProperty, new Binding("Foreground") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1) });
                layer.Add(new TextAdorner(element, text, new Point(0, -HeaderHeight), () => element.IsVisible));
            }
            if (GetPlaceholderText(element) is string placeholder && element is TextBox textBox)
            {
                TextBlock text = new TextBlock { Text = placeholder, Opacity = 0.5 };
                text.SetBinding(TextBlock.ForegroundProperty, new Binding("Foreground") { Source = textBox });
                TextAdorner adorner = new TextAdorner(element, text, new Point(textBox.Padding.Left + 3, textBox.Padding.Top + 1), () => textBox.IsVisible && textBox.Text.Length == 0);
                textBox.TextChanged += (s, args) => adorner.Update();
                layer.Add(adorner);
            }
        }

        /// <summary>
        /// Shows one text at a place relative to the control, while the control is visible (and,
        /// for a placeholder, empty).
        /// </summary>
        private class TextAdorner : Adorner
        {
            private readonly TextBlock Text;
            private readonly Point Position;
            private readonly System.Func<bool> Shown;

            public TextAdorner(UIElement element, TextBlock text, Point position, System.Func<bool> shown) : base(element)
            {
                IsHitTestVisible = false;
                Text = text;
                Position = position;
                Shown = shown;
                AddVisualChild(Text);
                element.IsVisibleChanged += (s, e) => Update();
                Update();
            }

            public void Update()
            {
                Text.Visibility = Shown() ? Visibility.Visible : Visibility.Collapsed;
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => Text;

            protected override Size MeasureOverride(Size constraint)
            {
                Text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                Text.Arrange(new Rect(Position, Text.DesiredSize));
                return finalSize;
            }
        }
    }
}
