using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ModernWpf;

namespace FenleZa.Utility
{
    public static partial class MoreUtilities
    {
        /// <summary>
        /// Font style by the names the customize windows offer; any other name gives Normal.
        /// </summary>
        public static FontStyle GetFontStyle(string Name)
        {
            return Name switch
            {
                "Italic" => FontStyles.Italic,
                "Oblique" => FontStyles.Oblique,
                _ => FontStyles.Normal
            };
        }

        /// <summary>
        /// Font weight by the names the customize windows offer; any other name gives Normal.
        /// </summary>
        public static FontWeight GetFontWeight(string Name)
        {
            return Name switch
            {
                "Thin" => FontWeights.Thin,
                "ExtraLight" => FontWeights.ExtraLight,
                "Light" => FontWeights.Light,
                "Medium" => FontWeights.Medium,
                "SemiBold" => FontWeights.SemiBold,
                "Bold" => FontWeights.Bold,
                "ExtraBold" => FontWeights.ExtraBold,
                "Black" => FontWeights.Black,
                _ => FontWeights.Normal
            };
        }

        /// <summary>
        /// The Windows accent colour, stored by DWM as 0xAABBGGRR; the window glass colour where
        /// that value is missing.
        /// </summary>
        public static Color GetSystemAccentColor()
        {
            if (Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\DWM", "AccentColor", null) is int ABGR)
            {
                return Color.FromRgb((byte)ABGR, (byte)(ABGR >> 8), (byte)(ABGR >> 16));
            }
            return SystemParameters.WindowGlassColor;
        }

        /// <summary>
        /// The working area of the screen that holds the window's top-left corner, in the
        /// device-independent units of Left, Top, Width and Height. Screen counts in pixels, which
        /// differ from those units when the display is scaled.
        /// </summary>
        public static System.Drawing.Rectangle GetWorkingArea(Window Window)
        {
            DpiScale Dpi = VisualTreeHelper.GetDpi(Window);
            System.Drawing.Rectangle Area = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)(Window.Left * Dpi.DpiScaleX), (int)(Window.Top * Dpi.DpiScaleY))).WorkingArea;
            return new System.Drawing.Rectangle((int)(Area.X / Dpi.DpiScaleX), (int)(Area.Y / Dpi.DpiScaleY), (int)(Area.Width / Dpi.DpiScaleX), (int)(Area.Height / Dpi.DpiScaleY));
        }

        public static ImageSource IconToImageSource(System.Drawing.Icon Icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(Icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Colours a window for the light or dark theme: its background, its text, the check boxes
        /// and radio buttons in it, and the scroll viewer and title text when given.
        /// </summary>
        public static void SetWindowColors(this Window Window, MicaWPF.WindowsTheme Theme, ScrollViewer ScrollViewer = null, TextBlock TitleTextBlock = null)
        {
            bool Dark = Theme == MicaWPF.WindowsTheme.Dark;
            Brush Foreground = Dark ? Brushes.White : Brushes.Black;
            Window.Background = new SolidColorBrush(Dark ? Color.FromRgb(32, 32, 32) : Color.FromRgb(243, 243, 243));
            Window.Foreground = Foreground;
            Window.Resources[typeof(CheckBox)] = new Style(typeof(CheckBox)) { Setters = { new Setter(Control.ForegroundProperty, Foreground) } };
            Window.Resources[typeof(RadioButton)] = new Style(typeof(RadioButton)) { Setters = { new Setter(Control.ForegroundProperty, Foreground) } };
            if (ScrollViewer != null)
            {
                ScrollViewer.Foreground = Foreground;
            }
            if (TitleTextBlock != null)
            {
                TitleTextBlock.Foreground = Foreground;
            }
        }

        /// <summary>
        /// Colours one control (the number boxes) for the current application theme.
        /// </summary>
        public static void SetEleTheme(this Control Element)
        {
            bool Dark = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark;
            Element.Background = Dark ? new SolidColorBrush(Color.FromRgb(45, 45, 45)) : Brushes.White;
            Element.Foreground = Dark ? Brushes.White : Brushes.Black;
        }
    }
}
