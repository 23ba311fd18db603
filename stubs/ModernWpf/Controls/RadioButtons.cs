// Stand-in for the ModernWpfUI package: a header over a list of choices of which one is selected.
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    public class RadioButtons : ListBox
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(RadioButtons));

        static RadioButtons()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadioButtons), new FrameworkPropertyMetadata(typeof(RadioButtons)));
        }

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    }
}
