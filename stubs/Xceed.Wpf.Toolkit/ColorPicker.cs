// Stand-in for the Extended.Wpf.Toolkit package: a colour picker in its plainest form, a swatch
// beside a text box where the colour is typed as #AARRGGBB, #RRGGBB or a colour name. Enter or
// leaving the box applies it; text that is no colour is replaced by the current one.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));
        public static readonly DependencyProperty UsingAlphaChannelProperty =
            DependencyProperty.Register(nameof(UsingAlphaChannel), typeof(bool), typeof(ColorPicker), new PropertyMetadata(true));
        /// <summary>
        /// In the toolkit these brushes colour the drop-down and its tabs and headers. This stub
        /// has no drop-down, so it stores them and draws nothing with them.
        /// </summary>
        public static readonly DependencyProperty DropDownBackgroundProperty =
            DependencyProperty.Register(nameof(DropDownBackground), typeof(Brush), typeof(ColorPicker));
        public static readonly DependencyProperty TabBackgroundProperty =
            DependencyProperty.Register(nameof(TabBackground), typeof(Brush), typeof(ColorPicker));
        public static readonly DependencyProperty TabForegroundProperty =
            DependencyProperty.Register(nameof(TabForeground), typeof(Brush), typeof(ColorPicker));
        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register(nameof(HeaderBackground), typeof(Brush), typeof(ColorPicker));
        public static readonly DependencyProperty HeaderForegroundProperty =
            DependencyProperty.Register(nameof(HeaderForeground), typeof(Brush), typeof(ColorPicker));
        public static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectedColorChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private TextBox TextBox;

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public Color? SelectedColor { get => (Color?)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }
        public bool UsingAlphaChannel { get => (bool)GetValue(UsingAlphaChannelProperty); set => SetValue(UsingAlphaChannelProperty, value); }
        public Brush DropDownBackground { get => (Brush)GetValue(DropDownBackgroundProperty); set => SetValue(DropDownBackgroundProperty, value); }
        public Brush TabBackground { get => (Brush)GetValue(TabBackgroundProperty); set => SetValue(TabBackgroundProperty, value); }
        public Brush TabForeground { get => (Brush)GetValue(TabForegroundProperty); set => SetValue(TabForegroundProperty, value); }
        public Brush HeaderBackground { get => (Brush)GetValue(HeaderBackgroundProperty); set => SetValue(HeaderBackgroundProperty, value); }
        public Brush HeaderForeground { get => (Brush)GetValue(HeaderForegroundProperty); set => SetValue(HeaderForegroundProperty, value); }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add => AddHandler(SelectedColorChangedEvent, value);
            remove => RemoveHandler(SelectedColorChangedEvent, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (TextBox != null)
            {
                TextBox.LostKeyboardFocus += (sender, e) => CommitText();
                TextBox.KeyDown += (sender, e) => { if (e.Key == Key.Enter) CommitText(); };
                ShowColor();
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.ShowColor();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }

        private void ShowColor()
        {
            if (TextBox != null)
            {
                TextBox.Text = SelectedColor?.ToString() ?? "";
            }
        }

        private void CommitText()
        {
            try
            {
                Color color = (Color)ColorConverter.ConvertFromString(TextBox.Text.Trim());
                SelectedColor = UsingAlphaChannel ? color : Color.FromRgb(color.R, color.G, color.B);
            }
            catch (FormatException)
            {
            }
            ShowColor();
        }
    }
}
