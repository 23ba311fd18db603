/*
 * Lets the user type a new screen position for one widget, identified by the ID passed in, and
 * applies it. The constructor loads the stored Left and Top from that widget's own ini file into
 * two number boxes. It then shows the window modally, so it returns only after the window closes.
 * Apply writes the boxes back to the same file, reads them back as integers and moves each open
 * widget window of the stored type whose ID matches. A 50 ms timer keeps the colours, number boxes
 * and chrome in step with the ModernWpf theme and re-reads the touch preference; Closed stops it.
 */
using System;
using System.Timers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using ModernWpf;
using ModernWpf.Controls;
using MicaWPF;
using MicaWPF.Controls;

#pragma warning disable
namespace FenleZa.Utility.Windows
{
    /// <summary>
    /// Interaction logic for SetPositionWindow.xaml
    /// </summary>
    public partial class SetPositionWindow : MicaWindow
    {
        private bool BetterTouchSupport;
        /// <summary>
        /// The theme last applied; a tick restyles only when the live theme differs from it.
        /// </summary>
        private ApplicationTheme LastAppTheme;
        /// <summary>
        /// Pos X
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Pos Y
        /// </summary>
        public int Y { get; set; }
        /// <summary>
        /// ID of the widget whose position is being changed
        /// </summary>
        private string ID { get; set; }
        private Timer CheckAppTheme = new Timer();
        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        /// <summary>
        /// Set Position Window contructor
        /// </summary>
        public SetPositionWindow(string ID)
        {
            DataContext = this;

            // Registered before ShowDialog below, so InitializeWindow runs the first time the
            // window draws.
            ContentRendered += (Sender, E) => InitializeWindow();

            InitializeComponent();

            this.ID = ID;

            // Each widget has its own file under the Widgets folder, named from its ID. The Left
            // and Top values in its Main section seed the boxes, and a value that double.Parse
            // cannot read throws out of the constructor.
            var WidgetIni = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
            PosXNumberBox.Value = double.Parse(WidgetIni.Read("Left", "Main"));
            PosYNumberBox.Value = double.Parse(WidgetIni.Read("Top", "Main"));

            CheckAppTheme.Interval = 50;
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            // Elapsed fires on a thread-pool thread, so the handler marshals its work through the
            // Dispatcher.
            CheckAppTheme.Start();
            Closed += (Sender, E) => CheckAppTheme.Stop();

            // Shows the window modally from inside the constructor, so new SetPositionWindow(id)
            // does not return until the user closes it; every handler registered above is in place
            // before this call.
            ShowDialog();
        }
        /// <summary>
        /// Check App Theme changed event
        /// </summary>
        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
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
                        LastAppTheme = ApplicationTheme.Light;
                        MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer);
                    }
                    else
                    {
                        LastAppTheme = ApplicationTheme.Dark;
                        MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer);
                    }

                    // Set Elements
                    MoreUtilities.SetEleTheme(PosXNumberBox);
                    // The number boxes are restyled on each theme change as well as in
                    // InitializeWindow, so they follow the window when the theme switches.
                    MoreUtilities.SetEleTheme(PosYNumberBox);

                    // The chrome is rebuilt after each theme change; a GlassFrameThickness of -1
                    // extends the glass frame over the whole window.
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
        /// <summary>
        /// Drag event
        /// </summary>
        private void FenleZaWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport)
            {
                this.DragMove();
            }
            Keyboard.ClearFocus();
        }
        /// <summary>
        /// Runs on ContentRendered and applies the same theme, box styling and chrome as a timer
        /// tick. It records LastAppTheme, so the first tick after rendering finds no change.
        /// </summary>
        private void InitializeWindow()
        {
            /*
            Light Theme
            */
            if (ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light)
            {
                LastAppTheme = ApplicationTheme.Light;
                MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer);
            }
            /*
            Dark Theme
            */
            else
            {
                LastAppTheme = ApplicationTheme.Dark;
                MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer);
            }

            // Set Elements
            MoreUtilities.SetEleTheme(PosXNumberBox);
            MoreUtilities.SetEleTheme(PosYNumberBox);

            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 20,
                ResizeBorderThickness = new Thickness(5),
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(-1),
                UseAeroCaptionButtons = true
            });
        }
        /// <summary>
        /// Apply button click event
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e) 
        {
            // Any failure is shown in an error window and leaves this window open for another try.
            // That covers writing, reading back, parsing the type or moving a widget. If the
            // failure comes after the two writes, the file already holds the new values.
            try
            {
                var Settings = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");

                // Set new POS XY
                Settings.Write("Left", PosXNumberBox.Value.ToString(), "Main");
                Settings.Write("Top", PosYNumberBox.Value.ToString(), "Main");

                // X and Y are read back from the file just written, not taken straight from the
                // boxes, so they reflect what the file now holds.
                X = MoreUtilities.GetNumberFromIni("Left", "Main", 5, -30000, Settings);
                Y = MoreUtilities.GetNumberFromIni("Top", "Main", 5, -30000, Settings);

                // Loop and set new position
                var WidgetType = (Widget.WidgetType)Convert.ToInt32(Settings.Read("Type", "Main"));
                // The stored Type number chooses which widget class to search. Each case snapshots
                // the open windows of that class with ToList and moves those whose ID matches. For
                // a type with no case, nothing moves, but the file is still updated and the window
                // still closes.
                switch (WidgetType)
                {
                    case Widget.WidgetType.Time:
                        foreach (var Window in System.Windows.Application.Current.Windows.OfType<Widgets.TimeWidget>().ToList())
                        {
                            if (Window.ID == ID)
                            {
                                Window.SetPosition(X, Y);
                            }
                        }
                        break;
                    case Widget.WidgetType.Date:
                        foreach (var Window in System.Windows.Application.Current.Windows.OfType<Widgets.DateWidget>().ToList())
                        {
                            if (Window.ID == ID)
                            {
                                Window.SetPosition(X, Y);
                            }
                        }
                        break;
                    case Widget.WidgetType.Photos:
                        foreach (var Window in System.Windows.Application.Current.Windows.OfType<Widgets.PhotosWidget>().ToList())
                        {
                            if (Window.ID == ID)
                            {
                                Window.SetPosition(X, Y);
                            }
                        }
                        break;
                    case Widget.WidgetType.AppShortcut:
                        foreach (var Window in System.Windows.Application.Current.Windows.OfType<Widgets.AppShortcutWidget>().ToList())
                        {
                            if (Window.ID == ID)
                            {
                                Window.SetPosition(X, Y);
                            }
                        }
                        break;
                    case Widget.WidgetType.Finances:
                        foreach (var Window in System.Windows.Application.Current.Windows.OfType<Widgets.FinancesWidget>().ToList()) 
                        {
                            if (Window.ID == ID) 
                            {
                                Window.SetPosition(X, Y);
                            }
                        }
                        break;
                    case Widget.WidgetType.Weather:
                        foreach (var Window in System.Windows.Application.Current.Windows.OfType<Widgets.WeatherWidget>().ToList()) 
                        {
                            if (Window.ID == ID) 
                            {
                                Window.SetPosition(X, Y);
                            }
                        }
                        break;
                }

                // Reached only when every step above succeeded.
                Close();
            }
            catch (Exception EXC)
            {
                var ErrorWindow = new ModernErrorWindow();
                ErrorWindow.ShowErrorWindow(EXC.Message);
            }
        }
        /// <summary>
        /// PosXNumberBox ValueChanged event
        /// </summary>
        private void PosXNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // A cleared box gives NaN, which this test also turns into Minimum; values below
            // Minimum are raised to it.
            if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
            {
                sender.Value = sender.Minimum;
            }
            // Where the culture writes decimals with a comma, this cuts off the fraction: 12,7
            // becomes "12" and then 12, and -12,7 becomes -12. Setting Value raises ValueChanged
            // again, but the whole number has no comma, so the second pass changes nothing. With a
            // dot as the decimal separator the string never contains a comma and fractions stay.
            if (sender.Value.ToString().Contains(','))
            {
                sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
            }
        }
        /// <summary>
        /// PosYNumberBox ValueChanged event
        /// </summary>
        private void PosYNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            // Same clamping and comma truncation as the X box, applied to the Y value.
            if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
            {
                sender.Value = sender.Minimum;
            }
            if (sender.Value.ToString().Contains(','))
            {
                sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
            }
        }
    }
        
}
