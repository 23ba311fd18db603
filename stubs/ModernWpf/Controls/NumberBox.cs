// Stand-in for the ModernWpfUI package: a text box that holds a number, with a header and
// optional spin buttons. An empty box holds NaN; text that is no number is replaced by the value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ModernWpf.Controls
{
    public enum NumberBoxSpinButtonPlacementMode
    {
        Compact,
        Inline
    }

    public class NumberBoxValueChangedEventArgs : EventArgs
    {
    }

    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_UpButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DownButton", Type = typeof(ButtonBase))]
    public class NumberBox : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(NumberBox),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.MinValue));
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(NumberBox));
        public static readonly DependencyProperty SpinButtonPlacementModeProperty =
            DependencyProperty.Register(nameof(SpinButtonPlacementMode), typeof(NumberBoxSpinButtonPlacementMode), typeof(NumberBox));

        private TextBox TextBox;

        static NumberBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberBox), new FrameworkPropertyMetadata(typeof(NumberBox)));
        }

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public NumberBoxSpinButtonPlacementMode SpinButtonPlacementMode { get => (NumberBoxSpinButtonPlacementMode)GetValue(SpinButtonPlacementModeProperty); set => SetValue(SpinButtonPlacementModeProperty, value); }

        public event TypedEventHandler<NumberBox, NumberBoxValueChangedEventArgs> ValueChanged;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (TextBox != null)
            {
                TextBox.LostKeyboardFocus += (sender, e) => CommitText();
                TextBox.KeyDown += (sender, e) => { if (e.Key == Key.Enter) CommitText(); };
                ShowValue();
            }
            if (GetTemplateChild("PART_UpButton") is ButtonBase up)
            {
                up.Click += (sender, e) => Value = (double.IsNaN(Value) ? 0 : Value) + 1;
            }
            if (GetTemplateChild("PART_DownButton") is ButtonBase down)
            {
                down.Click += (sender, e) => Value = (double.IsNaN(Value) ? 0 : Value) - 1;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumberBox box = (NumberBox)d;
            box.ShowValue();
            box.ValueChanged?.Invoke(box, new NumberBoxValueChangedEventArgs());
        }

        private void ShowValue()
        {
            if (TextBox != null)
            {
                TextBox.Text = double.IsNaN(Value) ? "" : Value.ToString(CultureInfo.CurrentCulture);
            }
        }

        private void CommitText()
        {
            string text = TextBox.Text.Trim();
            if (text == "")
            {
                Value = double.NaN;
            }
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double parsed))
            {
                Value = parsed;
            }
            ShowValue();
        }
    }
}
