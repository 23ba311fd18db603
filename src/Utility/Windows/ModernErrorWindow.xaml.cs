/*
 * Shows an error in a modal window that follows the current light or dark application theme. The
 * constructor runs InitializeWindow once the content has rendered and starts a 50 ms timer. Each
 * tick switches to the UI thread, reads BetterTouchSupport from settings.ini again, and repaints
 * only when the application theme differs from LastAppTheme. BetterTouchSupport decides whether a
 * mouse press drags the window. Closing stops the timer.
 */
using System;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shell;
using ModernWpf;
using MicaWPF;
using MicaWPF.Controls;

namespace FenleZa.Utility.Windows
{
    /// <summary>
    /// Shows an error to the user in a modal window, with buttons to copy the text and to close.
    /// </summary>
    public partial class ModernErrorWindow : MicaWindow
    {
        /// <summary>
        /// The theme that InitializeWindow last painted; the timer compares the live theme against
        /// it.
        /// </summary>
        private ApplicationTheme LastAppTheme;
        private bool BetterTouchSupport;

        public string Information { get; set; }

        private Timer CheckAppTheme = new Timer();

        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        public ModernErrorWindow()
        {
            this.ContentRendered += (Sender, E) =>
            {
                InitializeWindow();
            };

            // Bindings declared in the window resolve against this object, which is how they can
            // reach Information.
            DataContext = this;

            InitializeComponent();

            // System.Timers.Timer raises Elapsed on a pool thread, so the handler posts its work
            // to the Dispatcher before it touches controls or window state.
            CheckAppTheme.Interval = 50;
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
        }

        /// <summary>
        /// Information is stored as well as shown, so copying gets the same text. ShowDialog
        /// blocks the caller until the window closes.
        /// </summary>
        public void ShowErrorWindow(string Information)
        {
            System.Media.SystemSounds.Hand.Play();
            this.Information = Information;
            InformationTextBlock.Text = Information;
            this.ShowDialog();
        }

        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var ini = new IniFile(AppDataURL + "FenleZa/settings.ini");
                // A missing or empty key reads as "false"; SettingsWindow writes "True" or
                // "False", which bool.Parse accepts in any letter case.
                BetterTouchSupport = bool.Parse((ini.KeyExists("BetterTouchSupport", "Preferences")) ? ini.Read("BetterTouchSupport", "Preferences") : "false");

                if (LastAppTheme != ThemeManager.Current.ActualApplicationTheme)
                {
                    InitializeWindow();
                }
            }));
        }

        /// <summary>
        /// Colours the window and its border for the current theme, and records that theme so the
        /// timer repaints only after a change.
        /// </summary>
        private void InitializeWindow()
        {
            if (ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light)
            {
                MainBorder.Background = new SolidColorBrush(Color.FromArgb(30, 255, 255, 255));
                LastAppTheme = ApplicationTheme.Light;
                MainBorderShadowOpacity.Opacity = 0.2;
                MoreUtilities.SetWindowColors(this, WindowsTheme.Light);
            }
            else
            {
                MainBorder.Background = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                LastAppTheme = ApplicationTheme.Dark;
                MainBorderShadowOpacity.Opacity = 0.5;
                MoreUtilities.SetWindowColors(this, WindowsTheme.Dark);
            }

            // Setting the chrome again on each repaint keeps a 20-unit caption strip, a 5-unit
            // resize edge and the frame glass over the whole window.
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 20,
                ResizeBorderThickness = new Thickness(5),
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(-1),
                UseAeroCaptionButtons = true
            });
        }

        private void FenleZaWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // With BetterTouchSupport on, a press never starts a drag, but focus is still cleared.
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport)
            {
                this.DragMove();
            }
            Keyboard.ClearFocus();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));

            e.Handled = true;
        }

        private void CopyTextButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the stored Information rather than reading the text block.
            Clipboard.SetText(Information);
        }

        private void ModernErrorDialogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without this, the timer would keep reading settings.ini and posting work after the
            // window is gone.
            CheckAppTheme.Stop();
        }
    }
}
