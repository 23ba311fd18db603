/*
 * Shows a greeting window on a Mica backdrop that reports how many widget interactions are stored
 * in the Statistics section of the settings file, adding a message chosen by that count. The
 * window colours, Mica theme and WindowChrome are applied once the content first renders. A 50 ms
 * timer re-applies them whenever the ModernWpf theme changes. The timer starts in the constructor
 * and stops when the window begins closing. Each tick also re-reads the touch preference that
 * decides whether a mouse press drags the window.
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
using System.Windows.Shell;
using System.Diagnostics;
using ModernWpf;
using MicaWPF;
using MicaWPF.Controls;

#pragma warning disable
namespace FenleZa.Utility.Windows {
    /// <summary>
    /// Interaction logic for NewYearWindow.xaml
    /// </summary>
    public partial class NewYearWindow : MicaWindow
    {
        private ApplicationTheme LastAppTheme;
        private bool BetterTouchSupport;

        public string Information { get; set; }

        private Timer CheckAppTheme = new Timer();

        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        public NewYearWindow()
        {
            // Deferred to ContentRendered so the initial theme, chrome and interaction text are
            // set after the XAML elements exist and the window has drawn once; timer ticks may
            // already arrive before that.
            this.ContentRendered += (Sender, E) =>
            {
                InitializeWindow();
            };

            DataContext = this;

            InitializeComponent();

            CheckAppTheme.Interval = 50;
            // Elapsed fires on a thread-pool thread, which is why the handler queues its work on
            // the Dispatcher.
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
        }

        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                /*
                Ini Options
                */
                var ini = new IniFile(AppDataURL + "FenleZa/settings.ini");
                // A missing key counts as false; any stored value other than true or false makes
                // bool.Parse throw.
                BetterTouchSupport = bool.Parse((ini.KeyExists("BetterTouchSupport", "Preferences")) ? ini.Read("BetterTouchSupport", "Preferences") : "false");

                /*
                Check if app theme was changed / setup Mica Material
                */
                if (LastAppTheme != ThemeManager.Current.ActualApplicationTheme)
                {
                    /*
                    Light Theme
                    */
                    if (ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light)
                    {
                        // An alpha of 30 out of 255 keeps the border mostly transparent so the
                        // Mica backdrop shows through; the light and dark brushes differ only in
                        // their RGB tint.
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

                    // The chrome is rebuilt together with the colours after each theme change; a
                    // GlassFrameThickness of -1 extends the glass frame over the whole window, and
                    // the top 20 pixels act as the caption area.
                    WindowChrome.SetWindowChrome(this, new WindowChrome
                    {
                        CaptionHeight = 20,
                        ResizeBorderThickness = new Thickness(5),
                        CornerRadius = new CornerRadius(0),
                        GlassFrameThickness = new Thickness(-1),
                        UseAeroCaptionButtons = true
                    });
                }
            }));
        }

        private void FenleZaWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport)
            {
                this.DragMove();
            }
            // Runs on every press, even when no drag happens, taking keyboard focus away from
            // whichever control held it.
            Keyboard.ClearFocus();
        }

        private void InitializeWindow()
        {
            /*
            Light Theme
            */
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

            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 20,
                ResizeBorderThickness = new Thickness(5),
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(-1),
                UseAeroCaptionButtons = true
            });

            var ini = new IniFile(AppDataURL + "FenleZa/settings.ini");

            // A missing key counts as 0; a stored value that is not an integer makes
            // Convert.ToInt32 throw.
            var Interactions = Convert.ToInt32(((ini.KeyExists("Interaction", "Statistics")) ? ini.Read("Interaction", "Statistics") : "0"));

            InteractionTextBlock.Text = "You've interacted with New Widget, Customize, Remove and Layouts buttons " + Interactions.ToString() + " times! ";

            // The exact-value tests come before the ranges so they win: 69 gets its own line
            // instead of the under-100 one. The remaining counts fall into these ranges: below 25
            // (negatives included), 25 to 99, 100 to 299, 300 to 1048 inclusive, and above 1048.
            // For example, 150 fails every equality test and the under-25 and under-100 tests,
            // then matches under 300.
            if (Interactions == 0)
            {
                InteractionTextBlock.Text += "\nIt looks like that you're a new user... " +
                    "so try correcting that number! :) Wish you a great gug-free experience! :D";
            }
            else if (Interactions == 69)
            {
                InteractionTextBlock.Text += "\nYou've got a really interesting number! Haha :D";
            }
            else if (Interactions == 420)
            {
                InteractionTextBlock.Text += "\nSnoop Dogg is proud of you! B)";
            }
            else if (Interactions == 666)
            {
                InteractionTextBlock.Text += "\nOh no! That's a devil number! D:";
            }
            else if (Interactions < 25)
            {
                InteractionTextBlock.Text += "\nThank you for trying FenleZa! :)";
            }
            else if (Interactions < 100)
            {
                InteractionTextBlock.Text += "\nI'm glad that you're using FenleZa! :)";
            }
            else if (Interactions < 300)
            {
                InteractionTextBlock.Text += "\nYou're using FenleZa very often! :) Show us your desktop on our Discord server!";
            }
            else if (Interactions <= 1048)
            {
                InteractionTextBlock.Text += "\nYou're using FenleZa a lot and that makes me really happy! :) Show us your desktop on our Discord server!";
            }
            else if (Interactions > 1048)
            {
                InteractionTextBlock.Text += "\nH-H-HOW? You've created more interactions than the creator of BeWigets! Let me know on our Discord server that you've received this message! :D";
            }
        }
        private void ThankYouButton_Click(object sender, RoutedEventArgs e)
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
            Clipboard.SetText(Information);
        }

        private void NewYearDialogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without this stop the timer would keep firing after the window is gone.
            CheckAppTheme.Stop();
        }
    }
}
