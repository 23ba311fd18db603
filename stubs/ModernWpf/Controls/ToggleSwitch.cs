// Stand-in for the ModernWpfUI package: an on/off switch with a header. Toggled is raised each
// time IsOn changes, whether by the user or by code.
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    public class ToggleSwitch : Control
    {
        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((ToggleSwitch)d).Toggled?.Invoke(d, new RoutedEventArgs())));
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(ToggleSwitch));

        static ToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }

        public bool IsOn { get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public event RoutedEventHandler Toggled;
    }
}
