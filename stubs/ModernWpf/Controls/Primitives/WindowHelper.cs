// Stand-in for the ModernWpfUI package: whether a window asks for the modern window style.
// The stand-in keeps the flag; the windows keep their own chrome.
using System.Windows;

namespace ModernWpf.Controls.Primitives
{
    public static class WindowHelper
    {
        public static readonly DependencyProperty UseModernWindowStyleProperty =
            DependencyProperty.RegisterAttached("UseModernWindowStyle", typeof(bool), typeof(WindowHelper));

        public static void SetUseModernWindowStyle(Window window, bool value)
        {
            window.SetValue(UseModernWindowStyleProperty, value);
        }
    }
}
