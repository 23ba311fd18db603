/*
 * Shows a themed notice. ShowInformationDialog plays the system Hand sound, puts the text into the
 * window and blocks in ShowDialog until the user closes it. The colours are set once in the
 * constructor. A 50 ms timer then keeps them in step with the ModernWpf application theme until
 * Closed stops it. Each tick also re-reads the touch preference that decides whether a mouse press
 * drags the window.
 */
using System;
using System.Timers;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Diagnostics;
using ModernWpf;

namespace FenleZa.Utility.Windows
{
    /// <summary>
    /// Interaction logic for ImportantInfoWindow.xaml
    /// </summary>
    public partial class ImportantInfoWindow : Window
    {
        /// <summary>
        /// The theme the current colours were painted for; comparing it with the live theme lets a
        /// timer tick skip repainting when nothing changed.
        /// </summary>
        private ApplicationTheme LastAppTheme;
        private bool BetterTouchSupport;

        public string Information { get; set; }

        private Timer CheckAppTheme = new Timer();

        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        public ImportantInfoWindow()
        {
            // Set before InitializeComponent so bindings created while the XAML loads already
            // resolve against this window's properties.
            DataContext = this;

            InitializeComponent();

            InitializeWindow();

            CheckAppTheme.Interval = 50;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so
            // the handler marshals its work through the Dispatcher before touching any element.
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
            Closed += (sender, e) => CheckAppTheme.Stop();
        }

        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                /*
                Ini Options
                */
                var ini = new IniFile(AppDataURL + "FenleZa/settings.ini");
                // Re-read on every tick so a changed preference takes effect without reopening the
                // window; a missing key counts as false, and a stored value other than true or
                // false makes bool.Parse throw.
                BetterTouchSupport = bool.Parse((ini.KeyExists("BetterTouchSupport", "Preferences")) ? ini.Read("BetterTouchSupport", "Preferences") : "false");

                /*
                Check if app theme was changed
                */
                if (LastAppTheme != ThemeManager.Current.ActualApplicationTheme)
                {
                    /*
                    Light Theme
                    */
                    if (ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light)
                    {
                        ImportantInfoDialogWindow.Background = Brushes.White;
                        MainBorder.Background = new SolidColorBrush(Color.FromRgb(238, 238, 238));
                        LastAppTheme = ApplicationTheme.Light;
                        MainBorderShadowOpacity.Opacity = 0.2;
                    }
                    else
                    {
                        // Any theme that is not Light gets the dark palette and is recorded as
                        // Dark.
                        ImportantInfoDialogWindow.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                        MainBorder.Background = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        LastAppTheme = ApplicationTheme.Dark;
                        MainBorderShadowOpacity.Opacity = 0.5;
                    }
                }
            }));
        }

        private void FenleZaWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check; with touch support
            // on, presses never drag.
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport)
            {
                this.DragMove();
            }
        }

        public void ShowInformationDialog(string Information)
        {
            System.Media.SystemSounds.Hand.Play();
            // Kept in the property as well as the text block so the copy button can put the same
            // text on the clipboard.
            this.Information = Information;
            InformationTextBlock.Text = Information;
            this.ShowDialog();
        }

        /// <summary>
        /// Paints the same colours as the timer handler and records LastAppTheme, so the first tick
        /// finds no change and does not repaint.
        /// </summary>
        private void InitializeWindow()
        {
            /*
            Light Theme
            */
            if (ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light)
            {
                ImportantInfoDialogWindow.Background = Brushes.White;
                MainBorder.Background = new SolidColorBrush(Color.FromRgb(238, 238, 238));
                LastAppTheme = ApplicationTheme.Light;
                MainBorderShadowOpacity.Opacity = 0.2;
            }
            else
            {
                ImportantInfoDialogWindow.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                MainBorder.Background = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                LastAppTheme = ApplicationTheme.Dark;
                MainBorderShadowOpacity.Opacity = 0.5;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SendUsEmailButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://widgets-maker.example/contact"));
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));

            // Marks the navigation handled once the shell has been asked to open the link, so the
            // hyperlink does not also try to navigate itself.
            e.Handled = true;
        }

        private void CopyTextButton_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(Information);
        }
    }
}
