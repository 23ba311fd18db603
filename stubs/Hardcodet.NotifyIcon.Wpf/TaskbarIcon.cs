// Stand-in for the Hardcodet.NotifyIcon.Wpf package: a tray icon placed in a window's XAML. The
// icon shows while Visibility is Visible; a right click opens its ContextMenu. Windows Forms'
// NotifyIcon does the work, with the default application icon.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info = 1
    }

    public class TaskbarIcon : FrameworkElement
    {
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(TaskbarIcon),
                new PropertyMetadata("", (d, e) => ((TaskbarIcon)d).Icon.Text = (string)e.NewValue ?? ""));

        private readonly Forms.NotifyIcon Icon = new Forms.NotifyIcon { Icon = SystemIcons.Application };

        public TaskbarIcon()
        {
            Icon.MouseUp += Icon_MouseUp;
            Icon.BalloonTipClicked += (sender, e) => TrayBalloonTipClicked?.Invoke(this, new RoutedEventArgs());
            if (Application.Current != null)
            {
                Application.Current.Exit += (sender, e) => Dispose();
            }
        }

        public string ToolTipText { get => (string)GetValue(ToolTipTextProperty); set => SetValue(ToolTipTextProperty, value); }

        public event RoutedEventHandler TrayBalloonTipClicked;
        public event RoutedEventHandler TrayLeftMouseUp;

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            Icon.ShowBalloonTip(5000, title, message, (Forms.ToolTipIcon)symbol);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                Icon.Visible = (Visibility)e.NewValue == Visibility.Visible;
            }
        }

        private void Icon_MouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                TrayLeftMouseUp?.Invoke(this, new RoutedEventArgs());
            }
            else if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.Opened -= ContextMenu_Opened;
                ContextMenu.Opened += ContextMenu_Opened;
                ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// A tray menu closes on a click outside it only while its program is the foreground
        /// window.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
            {
                SetForegroundWindow(source.Handle);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private void Dispose()
        {
            Icon.Visible = false;
            Icon.Dispose();
        }
    }
}
