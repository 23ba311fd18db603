/*
 * Runs one desktop weather widget window whose settings live in widget_{ID}.ini under the
 * FenleZa\Widgets folder of %APPDATA%. The constructor calls InitializeWidget, which either hands
 * the ID to another widget class and closes, or applies size, visibility, layout, fonts and the
 * city and forecast choice. UpdateWeatherData then queries OpenWeatherMap's current-weather or
 * forecast endpoint on the UI dispatcher and keeps the parsed JSON in the shared data field.
 * RefreshTempUnits turns that JSON into text and icons using TempUnit and UnitVisible. A
 * System.Timers.Timer repeats the fetch every 15 minutes, or every minute after a failed
 * connectivity check, until the Closing handler stops it; dragging or SetPosition writes Left and
 * Top back to the same file.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using ModernWpf.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenleZa.Widgets;
using BeSharp;
using FenleZa.Utility;
using Microsoft.Win32;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Xml.Schema;
using static FenleZa.Utility.MoreUtilities;
using static System.Net.Mime.MediaTypeNames;
using MicaWPF;
using ModernWpf.Controls.Primitives;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using System.Windows.Automation;
using System.Windows.Media.Animation;

namespace FenleZa.Widgets
{
    public partial class WeatherWidget : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Last applied window visibility from the Visible key. It starts as Visible, numerically
        /// 0, and InitializeWidget compares the stored flag against it.
        /// </summary>
        private Visibility WidgetVisibility;
        /// <summary>
        /// 0 shows degrees Celsius. Only 1 switches ConvertTemperature to Fahrenheit, so any other
        /// stored number also shows Celsius.
        /// </summary>
        private int TempUnit;
        /// <summary>
        /// Last parsed OpenWeatherMap reply as a JObject, written by UpdateWeatherData and read by
        /// RefreshTempUnits. Its shape follows the endpoint used: main.temp for current weather, a
        /// list array for the forecast. It must therefore match CurrentWeatherType when read, and
        /// it stays null until the first successful fetch.
        /// </summary>
        private dynamic data;
        /// <summary>
        /// When true, ConvertTemperature appends C or F after the degree sign.
        /// </summary>
        private bool UnitVisible;
        /// <summary>
        /// Visibility applied to the current icon and all eight hourly icons. The layout cases in
        /// InitializeWidget also read it.
        /// </summary>
        private Visibility WeatherIconVisible;
        /// <summary>
        /// Visibility of the current-weather description text.
        /// </summary>
        private Visibility DescriptionVisible;
        /// <summary>
        /// Visibility of both location text blocks, the current one and the 24-hour one.
        /// </summary>
        private Visibility CityVisible;
        /// <summary>
        /// Backing field of TemperatureNow.
        /// </summary>
        private string _TemperatureNow;
        /// <summary>
        /// Selects this widget's settings file, widget_{ID}.ini, and is passed unchanged to
        /// whichever widget class InitializeWidget hands over to.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// The user32 entry point GetWindowLong reads a 32-bit window value. The Loaded handler
        /// uses it only for the extended style, which fits in 32 bits.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern nint GetWindowLong(nint hWnd, int nIndex);
        /// <summary>
        /// SetWindowLongPtr is the user32 export for 64-bit processes. SetWindowLong below picks
        /// between it and the 32-bit import by pointer size.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern nint IntSetWindowLongPtr(nint hWnd, int nIndex, nint dwNewLong);
        /// <summary>
        /// The 32-bit import, declared with SetLastError = true so Marshal.GetLastWin32Error
        /// reports its failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(nint hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// Clears the thread's last error so SetWindowLong can tell a failed call from a previous
        /// value of zero.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);
        /// <summary>
        /// Roaming application data folder with a trailing backslash. Every settings path in this
        /// class is built by appending to it.
        /// </summary>
        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";
        /// <summary>
        /// Refresh timer. Its Elapsed event is raised on a thread-pool thread, so UpdateWeatherData
        /// routes all UI work through the dispatcher.
        /// </summary>
        private System.Timers.Timer UpdateWeather = new System.Timers.Timer();
        /// <summary>
        /// Set when the window starts closing, which InitializeWidget can do inside the
        /// constructor.
        /// </summary>
        private bool WidgetClosed;
        /// <summary>
        /// Read from the CanMove key. When false, the left-button drag in MouseDown is ignored and
        /// no position is written.
        /// </summary>
        private bool CanMove = true;
        /// <summary>
        /// Sent as the appid query parameter on every request, and read from the
        /// FENLEZA_WEATHER_API_KEY environment variable when the window is created.
        /// </summary>
        private string APIKey = Environment.GetEnvironmentVariable("FENLEZA_WEATHER_API_KEY") ?? "YOUR_WEATHER_API_KEY";
        /// <summary>
        /// Starting value only. InitializeWidget compares it with the stored City key, whose
        /// default is Prague, so a file without that key still changes City and queues a fetch on
        /// the first run.
        /// </summary>
        private string City = "Ostrava";
        /// <summary>
        /// Starts as Null so that any stored Forecast value from 0 to 4 differs on the first
        /// InitializeWidget run, and the matching panel gets shown.
        /// </summary>
        private WeatherType CurrentWeatherType = WeatherType.Null;
        /// <summary>
        /// Placed between the hour and minute of each forecast time, giving the pattern HH:mm.
        /// </summary>
        private string Separator = ":";

        /// <summary>
        /// Builds the window and loads its settings. InitializeComponent must run before
        /// InitializeWidget, because the latter sets properties on the named XAML elements.
        /// </summary>
        public WeatherWidget(string ID)
        {
            // Set first so that bindings created by InitializeComponent, such as the one on
            // TemperatureNow, resolve against this window.
            base.DataContext = this;
            this.ID = ID;
            this.InitializeComponent();
            InitializeWidget();
            // A window that InitializeWidget closed fetches nothing and starts no timer.
            if (WidgetClosed) return;
            // Queues a fetch for the type and city InitializeWidget just read. InitializeWidget
            // may already have queued one or two fetches when the city or forecast setting
            // changed.
            UpdateWeatherData();

            // Sets the 15-minute period for later refreshes. UpdateWeatherData lowers it to one
            // minute while the connectivity check fails.
            UpdateWeather.Interval = TimeSpan.FromMinutes(15).TotalMilliseconds;
            UpdateWeather.Elapsed += UpdateWeather_Elapsed;
            // Start comes after the handler and interval are set, so the first Elapsed already
            // uses both.
            UpdateWeather.Start();
        }

        #region Weather event
        /// <summary>
        /// Weather type: use to fetch weather informations
        /// </summary>
        enum WeatherType
        {
            /// <summary>
            /// The ini's Forecast key stores these as integers: Current 0, Hours24 1, Days4 2,
            /// Days7 3, Days16 4. Null is 5 and serves as the starting value of CurrentWeatherType.
            /// </summary>
            Current,
            Hours24,
            Days4,
            Days7,
            Days16,
            Null,
        }
        #endregion

        #region Win32

        #region Minimizable

        /// <summary>
        /// GWL_EXSTYLE is the Win32 index -20, which selects a window's extended style in
        /// GetWindowLong and SetWindowLong.
        /// </summary>
        public enum GetWindowLongFields : int
        {
            GWL_EXSTYLE = (-20),
        }
        #endregion

        #region Floating App (Not anymore in the taskbar)
        /// <summary>
        /// Win32 extended style bits. WS_EX_TOOLWINDOW is 0x80.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        #endregion
        #endregion

        /// <summary>
        /// Reads every setting from the widget's file and applies it to this window. It compares
        /// stored values with the fields before refetching or re-rendering, so a second call on a
        /// live window only repeats those steps for what changed. A missing file closes the window
        /// at once, and the constructor then sees WidgetClosed and stops.
        /// </summary>
        public void InitializeWidget()
        {
            if (!File.Exists(AppDataURL + $@"FenleZa\Widgets\widget_{ID}.ini"))
            {
                Close();
                return;
            }

            IniFile ini = new IniFile(AppDataURL + $@"FenleZa\Widgets\widget_{ID}.ini");

            // A Type other than 5 belongs to a different widget class. Convert.ToInt32 throws on
            // text that is not an integer.
            if (Convert.ToInt32(ini.Read("Type", "Main")) != 5) 
            {
                // Each case creates the widget for its Type with the same ID, places it at the
                // stored Left and Top and shows it. An unknown Type opens nothing, and this window
                // closes either way.
                switch (Convert.ToInt32(ini.Read("Type", "Main")))
                {
                    case 0:
                        TimeWidget tWidget = new TimeWidget(ID);
                        tWidget.Left = Convert.ToDouble(ini.Read("Left", "Main"));
                        tWidget.Top = Convert.ToDouble(ini.Read("Top", "Main"));
                        tWidget.Show();
                        break;
                    case 1:
                        DateWidget dWidget = new DateWidget(ID);
                        dWidget.Left = Convert.ToDouble(ini.Read("Left", "Main"));
                        dWidget.Top = Convert.ToDouble(ini.Read("Top", "Main"));
                        dWidget.Show();
                        break;
                    case 2:
                        PhotosWidget pWidget = new PhotosWidget(ID);
                        pWidget.Left = Convert.ToDouble(ini.Read("Left", "Main"));
                        pWidget.Top = Convert.ToDouble(ini.Read("Top", "Main"));
                        pWidget.Show();
                        break;
                    case 3:
                        AppShortcutWidget aWidget = new AppShortcutWidget(ID);
                        aWidget.Left = Convert.ToDouble(ini.Read("Left", "Main"));
                        aWidget.Top = Convert.ToDouble(ini.Read("Top", "Main"));
                        aWidget.Show();
                        break;
                    case 4:
                        FinancesWidget fWidget = new FinancesWidget(ID);
                        fWidget.Left = Convert.ToDouble(ini.Read("Left", "Main"));
                        fWidget.Top = Convert.ToDouble(ini.Read("Top", "Main"));
                        fWidget.Show();
                        break;
                    case 5:
                        WeatherWidget wWidget = new WeatherWidget(ID);
                        wWidget.Left = Convert.ToDouble(ini.Read("Left", "Main"));
                        wWidget.Top = Convert.ToDouble(ini.Read("Top", "Main"));
                        wWidget.Show();
                        break;
                }

                Close();
                return;
            }

            // A missing key counts as true. bool.Parse ignores case but throws FormatException on
            // anything other than true or false.
            CanMove = bool.Parse(ini.KeyExists("CanMove", "Main") == true ? ini.Read("CanMove", "Main") : "true");

            // Visibility's numeric values are Visible 0, Hidden 1 and Collapsed 2. The stored flag
            // maps exactly True to 0 and any other text to 1, and is compared with the last
            // applied WidgetVisibility. On a difference the window is hidden and shown again
            // before the final value is set below.
            if ((ini.KeyExists("Visible", "Main") == true ? (ini.Read("Visible", "Main") == "True" ? 0 : 1) : 0) != (byte)WidgetVisibility)
            {
                Visibility = Visibility.Hidden;
                Visibility = Visibility.Visible;
            }

            // A missing Visible key shows the widget. False hides it without closing it.
            WidgetVisibility = (ini.KeyExists("Visible", "Main") == true ? (bool.Parse(ini.Read("Visible", "Main")) == true ? Visibility.Visible : Visibility.Hidden) : Visibility.Visible);
            Visibility = WidgetVisibility;

            // A stored 0 falls back to a width of 300. The height below likewise falls back to
            // 150.
            int width = FenleZa.Utility.MoreUtilities.GetNumberFromIni("Width", "Main", 300, ini);
            Width = width == 0 ? 300 : width;
            int height = FenleZa.Utility.MoreUtilities.GetNumberFromIni("Height", "Main", 150, ini);
            Height = height == 0 ? 150 : height;

            // AlwaysTop keeps the widget above other windows and defaults to false.
            Topmost = bool.Parse(ini.KeyExists("AlwaysTop", "Main") == true ? ini.Read("AlwaysTop", "Main") : "false");

            // The handle from WindowInteropHelper is zero until the native window exists. The
            // click-through change is therefore queued on the dispatcher, to run after the current
            // work, such as the constructor and a Show in the same turn.
            if (bool.Parse(ini.KeyExists("Unclickable", "Main") == true ? ini.Read("Unclickable", "Main") : "false"))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Win32.MakeTransparent(new WindowInteropHelper(this).Handle);
                }));
            } else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Win32.MakeNormal(new WindowInteropHelper(this).Handle);
                }));
            }

            // Re-renders only when the unit or unit-letter setting changed; missing keys mean
            // Celsius without a letter. While CurrentWeatherType is still Null, as on the first
            // run, RefreshTempUnits matches no case and does not read the empty data field.
            if (Convert.ToInt32(ini.KeyExists("Unit", "Preferences") == true ? ini.Read("Unit", "Preferences") : "0") != TempUnit ||
                bool.Parse(ini.KeyExists("UnitVisible", "Preferences") == true ? ini.Read("UnitVisible", "Preferences") : "false") != UnitVisible)
            {
                // Both fields are updated before RefreshTempUnits, so it formats with the new
                // settings.
                TempUnit = Convert.ToInt32(ini.KeyExists("Unit", "Preferences") == true ? ini.Read("Unit", "Preferences") : "0");
                UnitVisible = bool.Parse(ini.KeyExists("UnitVisible", "Preferences") == true ? ini.Read("UnitVisible", "Preferences") : "false");

                RefreshTempUnits();
            }

            // A changed city queues a fetch. On a first run without a City key, the comparison is
            // Prague against Ostrava, so City becomes Prague.
            if ((ini.KeyExists("City", "Preferences") == true ? ini.Read("City", "Preferences") : "Prague") != City)
            {
                City = ini.KeyExists("City", "Preferences") == true ? ini.Read("City", "Preferences") : "Prague";
                UpdateWeatherData();
            }

            // Example: a stored Forecast of 1 differs from the starting Null (5), so the type
            // becomes Hours24 and only the 24-hour panel is made visible.
            if (Convert.ToInt32(ini.KeyExists("Forecast", "Preferences") == true ? ini.Read("Forecast", "Preferences") : "0") != (int)CurrentWeatherType)
            {
                // This call comes before the new type is assigned. On the UI thread, the request
                // switches on CurrentWeatherType only when its queued dispatcher action runs,
                // which is after this method returns, so the action sees the new value.
                UpdateWeatherData();
                CurrentWeatherType = (WeatherType)Convert.ToInt32(ini.KeyExists("Forecast", "Preferences") == true ? ini.Read("Forecast", "Preferences") : "0");
                // Both panels are collapsed first so that only the one for the new type ends up
                // visible. Days4, Days7 and Days16 leave both collapsed.
                CurrentWeatherDockPanel.Visibility = Visibility.Collapsed;
                Hours24WeatherDockPanel.Visibility = Visibility.Collapsed;
                switch (CurrentWeatherType)
                {
                    case WeatherType.Days4:
                    case WeatherType.Days7:
                    case WeatherType.Days16:
                        break;
                    case WeatherType.Current:
                        CurrentWeatherDockPanel.Visibility = Visibility.Visible;
                        break;
                    case WeatherType.Hours24:
                        Hours24WeatherDockPanel.Visibility = Visibility.Visible;
                        break;
                }
            }

            // By default the horizontal bar appears when needed, and only then is 10 units of
            // bottom padding added.
            if (bool.Parse(ini.KeyExists("Hours24ScrollVisible", "Preferences") == true ? ini.Read("Hours24ScrollVisible", "Preferences") : "true"))
            {
                Hours24WeatherScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                Hours24WeatherScrollViewer.Padding = new Thickness(0, 0, 0, 10);
            } else
            {
                // Hidden keeps the content scrollable without showing a bar.
                Hours24WeatherScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                Hours24WeatherScrollViewer.Padding = new Thickness(0, 0, 0, 0);
            }

            // Icons are square, with width following height. The current icon defaults to 63 and
            // the hourly ones to 25; hours 2 to 8 copy hour 1.
            CurrentWeatherImage.Height = MoreUtilities.GetNumberFromIni("CurrentWeatherIconSize", "Preferences", 63, 1, ini);
            CurrentWeatherImage.Width = CurrentWeatherImage.Height;

            Hours24Hour1WeatherImage.Height = MoreUtilities.GetNumberFromIni("Hours24WeatherIconSize", "Preferences", 25, 1, ini);
            Hours24Hour1WeatherImage.Width = Hours24Hour1WeatherImage.Height;
            Hours24Hour2WeatherImage.Height = Hours24Hour1WeatherImage.Height;
            Hours24Hour2WeatherImage.Width = Hours24Hour1WeatherImage.Height;
            Hours24Hour3WeatherImage.Height = Hours24Hour1WeatherImage.Height;
            Hours24Hour3WeatherImage.Width = Hours24Hour1WeatherImage.Height;
            Hours24Hour4WeatherImage.Height = Hours24Hour1WeatherImage.Height;
            Hours24Hour4WeatherImage.Width = Hours24Hour1WeatherImage.Height;
            Hours24Hour5WeatherImage.Height = Hours24Hour1WeatherImage.Height;
            Hours24Hour5WeatherImage.Width = Hours24Hour1WeatherImage.Height;
            Hours24Hour6WeatherImage.Height = Hours24Hour1WeatherImage.Height;
            Hours24Hour6WeatherImage.Width = Hours24Hour1WeatherImage.Height;
            Hours24Hour7WeatherImage.Height = Hours24Hour1WeatherImage.Height;
            Hours24Hour7WeatherImage.Width = Hours24Hour1WeatherImage.Height;
            Hours24Hour8WeatherImage.Height = Hours24Hour1WeatherImage.Height;
            Hours24Hour8WeatherImage.Width = Hours24Hour1WeatherImage.Height;

            // As with Visible, the stored flag maps True to 0 (Visible) and other text to 2
            // (Collapsed) and is compared with the field's last value. The field is then set from
            // the key just below.
            if ((ini.KeyExists("WeatherIconVisible", "Preferences") == true ? (ini.Read("WeatherIconVisible", "Preferences") == "True" ? 0 : (byte)Visibility.Collapsed) : 0) != (byte)WeatherIconVisible)
            {
                WeatherIconVisible = Visibility.Collapsed;
                WeatherIconVisible = Visibility.Visible;
            }

            // A missing key shows the icons. The one value covers the current icon and all eight
            // hourly icons.
            WeatherIconVisible = ini.KeyExists("WeatherIconVisible", "Preferences") == true ? (bool.Parse(ini.Read("WeatherIconVisible", "Preferences")) == true ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible;
            CurrentWeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour1WeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour2WeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour3WeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour4WeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour5WeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour6WeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour7WeatherImage.Visibility = WeatherIconVisible;
            Hours24Hour8WeatherImage.Visibility = WeatherIconVisible;

            if ((ini.KeyExists("DescriptionVisible", "Preferences") == true ? (ini.Read("DescriptionVisible", "Preferences") == "True" ? 0 : (byte)Visibility.Collapsed) : 0) != (byte)DescriptionVisible)
            {
                DescriptionVisible = Visibility.Collapsed;
                DescriptionVisible = Visibility.Visible;
            }

            // Only the current-weather panel has a description; the 24-hour panel shows none.
            DescriptionVisible = ini.KeyExists("DescriptionVisible", "Preferences") == true ? (bool.Parse(ini.Read("DescriptionVisible", "Preferences")) == true ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible;
            CurrentWeatherDescriptionTextBlock.Visibility = DescriptionVisible;

            if ((ini.KeyExists("CityVisible", "Preferences") == true ? (ini.Read("CityVisible", "Preferences") == "True" ? 0 : (byte)Visibility.Collapsed) : 0) != (byte)CityVisible)
            {
                CityVisible = Visibility.Collapsed;
                CityVisible = Visibility.Visible;
            }

            // The one CityVisible value covers both the current and the 24-hour location text.
            CityVisible = ini.KeyExists("CityVisible", "Preferences") == true ? (bool.Parse(ini.Read("CityVisible", "Preferences")) == true ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible;
            CurrentWeatherLocationTextBlock.Visibility = CityVisible;
            Hours24WeatherLocationTextBlock.Visibility = CityVisible;

            // Default layout, reset on every call so the special cases below start from it. The
            // left panel docks left and the right panel docks right, and both stretch vertically.
            DockPanel.SetDock(CurrentWeatherLeftDockPanel, Dock.Left);
            DockPanel.SetDock(CurrentWeatherRightDockPanel, Dock.Right);

            CurrentWeatherDockPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
            CurrentWeatherDockPanel.VerticalAlignment = VerticalAlignment.Stretch;
            CurrentWeatherLeftDockPanel.HorizontalAlignment = HorizontalAlignment.Left;
            CurrentWeatherRightDockPanel.HorizontalAlignment = HorizontalAlignment.Right;
            CurrentWeatherLeftDockPanel.VerticalAlignment = VerticalAlignment.Stretch;
            CurrentWeatherRightDockPanel.VerticalAlignment = VerticalAlignment.Stretch;
            CurrentTemperatureTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
            CurrentWeatherLocationTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
            CurrentWeatherDescriptionTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            CurrentWeatherImage.VerticalAlignment = VerticalAlignment.Top;

            // CenterVertically centres the whole current-weather panel instead of stretching it.
            // The cases below can still change the alignment.
            if (bool.Parse(ini.KeyExists("CenterVertically", "Preferences") == true ? ini.Read("CenterVertically", "Preferences") : "false"))
            {
                CurrentWeatherDockPanel.VerticalAlignment = VerticalAlignment.Center;
            } else
            {
                CurrentWeatherDockPanel.VerticalAlignment = VerticalAlignment.Stretch;
            }

            // The first matching case wins, so with description, icon and city all hidden only
            // this branch applies. Here only the temperature and city remain, and they are centred
            // horizontally.
            if (DescriptionVisible == Visibility.Collapsed && WeatherIconVisible == Visibility.Collapsed)
            {
                CurrentTemperatureTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                CurrentWeatherLocationTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                CurrentWeatherDockPanel.HorizontalAlignment = HorizontalAlignment.Center;
            } else if (DescriptionVisible == Visibility.Collapsed && CurrentWeatherLocationTextBlock.Visibility == Visibility.Collapsed)
            {
                // With the description and city hidden, the icon and temperature remain and are
                // centred vertically.
                CurrentWeatherDockPanel.VerticalAlignment = VerticalAlignment.Center;
                CurrentWeatherImage.VerticalAlignment = VerticalAlignment.Center;
                CurrentWeatherLeftDockPanel.VerticalAlignment = VerticalAlignment.Center;
                CurrentWeatherRightDockPanel.VerticalAlignment = VerticalAlignment.Center;
            } else if (CurrentWeatherLocationTextBlock.Visibility == Visibility.Collapsed && WeatherIconVisible == Visibility.Collapsed)
            {
                // With the city and icon hidden, the right panel docks to the top and the left
                // panel to the bottom, so the two stack, all centred.
                CurrentWeatherDescriptionTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                CurrentTemperatureTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                CurrentWeatherDockPanel.HorizontalAlignment = HorizontalAlignment.Center;
                CurrentWeatherLeftDockPanel.HorizontalAlignment = HorizontalAlignment.Center;
                CurrentWeatherRightDockPanel.HorizontalAlignment = HorizontalAlignment.Center;
                DockPanel.SetDock(CurrentWeatherLeftDockPanel, Dock.Bottom);
                DockPanel.SetDock(CurrentWeatherRightDockPanel, Dock.Top);
            } else if (DescriptionVisible == Visibility.Collapsed && CurrentWeatherLocationTextBlock.Visibility == Visibility.Collapsed && CurrentWeatherImage.Visibility == Visibility.Collapsed)
            {
                CurrentWeatherDockPanel.HorizontalAlignment = HorizontalAlignment.Center;
                CurrentTemperatureTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // The corner radius defaults to 25.
            BackgroundBorder.CornerRadius = new CornerRadius(MoreUtilities.GetNumberFromIni("CornerRadius", "Appearance", 25, 0, ini));
            // ColorConverter parses the colour and accepts forms such as #AARRGGBB or a named
            // colour, throwing on anything else. The default is black at alpha 120 of 255, about
            // 47 percent opaque.
            BackgroundBorder.Background = ini.KeyExists("Background", "Appearance") ?
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(ini.Read("Background", "Appearance"))) :
                new SolidColorBrush(Color.FromArgb(120, 0, 0, 0));

            // A stored fraction such as "12.5" is cut to 12. A stored 0 falls back to the default
            // size, here 48.
            int currentTempFontSize = MoreUtilities.GetNumberFromIni("CurrentTemperatureFontSize", "Appearance", 48, ini);
            CurrentTemperatureTextBlock.FontSize = currentTempFontSize == 0 ? 48 : currentTempFontSize;
            // A missing foreground key gives opaque white, ARGB 255,255,255,255. The same default
            // applies to every text element below.
            CurrentTemperatureTextBlock.Foreground = ini.KeyExists("CurrentTemperatureForeground", "Appearance") ?
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(ini.Read("CurrentTemperatureForeground", "Appearance"))) :
                new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            // Every font family defaults to Segoe UI Variable Display. The temperature defaults to
            // style Normal and weight Bold, while the city and description texts default to weight
            // Normal.
            CurrentTemperatureTextBlock.FontFamily = new FontFamily(ini.KeyExists("CurrentTemperatureFont", "Appearance") == true ?
                ini.Read("CurrentTemperatureFont", "Appearance") : "Segoe UI Variable Display");
            CurrentTemperatureTextBlock.FontStyle = MoreUtilities.GetFontStyle(ini.KeyExists("CurrentTemperatureFontStyle", "Appearance") == true ?
                ini.Read("CurrentTemperatureFontStyle", "Appearance") : "Normal");
            CurrentTemperatureTextBlock.FontWeight = MoreUtilities.GetFontWeight(ini.KeyExists("CurrentTemperatureFontWeight", "Appearance") == true ?
                ini.Read("CurrentTemperatureFontWeight", "Appearance") : "Bold");

            int currentCityFontSize = MoreUtilities.GetNumberFromIni("CurrentCityFontSize", "Appearance", 16, ini);
            CurrentWeatherLocationTextBlock.FontSize = currentCityFontSize == 0 ? 16 : currentCityFontSize;
            CurrentWeatherLocationTextBlock.Foreground = ini.KeyExists("CurrentCityForeground", "Appearance") ?
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(ini.Read("CurrentCityForeground", "Appearance"))) :
                new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            CurrentWeatherLocationTextBlock.FontFamily = new FontFamily(ini.KeyExists("CurrentCityFont", "Appearance") == true ?
                ini.Read("CurrentCityFont", "Appearance") : "Segoe UI Variable Display");
            CurrentWeatherLocationTextBlock.FontStyle = MoreUtilities.GetFontStyle(ini.KeyExists("CurrentCityFontStyle", "Appearance") == true ?
                ini.Read("CurrentCityFontStyle", "Appearance") : "Normal");
            CurrentWeatherLocationTextBlock.FontWeight = MoreUtilities.GetFontWeight(ini.KeyExists("CurrentCityFontWeight", "Appearance") == true ?
                ini.Read("CurrentCityFontWeight", "Appearance") : "Normal");

            int currentDescriptionFontSize = MoreUtilities.GetNumberFromIni("CurrentDescriptionFontSize", "Appearance", 16, ini);
            CurrentWeatherDescriptionTextBlock.FontSize = currentDescriptionFontSize == 0 ? 16 : currentDescriptionFontSize;
            CurrentWeatherDescriptionTextBlock.Foreground = ini.KeyExists("CurrentDescriptionForeground", "Appearance") ?
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(ini.Read("CurrentDescriptionForeground", "Appearance"))) :
                new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            CurrentWeatherDescriptionTextBlock.FontFamily = new FontFamily(ini.KeyExists("CurrentDescriptionFont", "Appearance") == true ?
                ini.Read("CurrentDescriptionFont", "Appearance") : "Segoe UI Variable Display");
            CurrentWeatherDescriptionTextBlock.FontStyle = MoreUtilities.GetFontStyle(ini.KeyExists("CurrentDescriptionFontStyle", "Appearance") == true ?
                ini.Read("CurrentDescriptionFontStyle", "Appearance") : "Normal");
            CurrentWeatherDescriptionTextBlock.FontWeight = MoreUtilities.GetFontWeight(ini.KeyExists("CurrentDescriptionFontWeight", "Appearance") == true ?
                ini.Read("CurrentDescriptionFontWeight", "Appearance") : "Normal");

            // The 24-hour location text has its own font settings, separate from the current
            // panel.
            int Hours24CityFontSize = MoreUtilities.GetNumberFromIni("Hours24CityFontSize", "Appearance", 16, ini);
            Hours24WeatherLocationTextBlock.FontSize = Hours24CityFontSize == 0 ? 16 : Hours24CityFontSize;
            Hours24WeatherLocationTextBlock.Foreground = ini.KeyExists("Hours24CityForeground", "Appearance") ?
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(ini.Read("Hours24CityForeground", "Appearance"))) :
                new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            Hours24WeatherLocationTextBlock.FontFamily = new FontFamily(ini.KeyExists("Hours24CityFont", "Appearance") == true ?
                ini.Read("Hours24CityFont", "Appearance") : "Segoe UI Variable Display");
            Hours24WeatherLocationTextBlock.FontStyle = MoreUtilities.GetFontStyle(ini.KeyExists("Hours24CityFontStyle", "Appearance") == true ?
                ini.Read("Hours24CityFontStyle", "Appearance") : "Normal");
            Hours24WeatherLocationTextBlock.FontWeight = MoreUtilities.GetFontWeight(ini.KeyExists("Hours24CityFontWeight", "Appearance") == true ?
                ini.Read("Hours24CityFontWeight", "Appearance") : "Normal");


            // Only hour 1's temperature text is configured from the file, with a default size of
            // 12. Hours 2 to 8 copy its values below and share the same brush and font objects.
            int Hours24TemperatureFontSize = MoreUtilities.GetNumberFromIni("Hours24TemperatureFontSize", "Appearance", 12, ini);
            Hours24Hour1TemperatureTextBlock.FontSize = Hours24TemperatureFontSize == 0 ? 12 : Hours24TemperatureFontSize;
            Hours24Hour1TemperatureTextBlock.Foreground = ini.KeyExists("Hours24TemperatureForeground", "Appearance") ?
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(ini.Read("Hours24TemperatureForeground", "Appearance"))) :
                new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            Hours24Hour1TemperatureTextBlock.FontFamily = new FontFamily(ini.KeyExists("Hours24TemperatureFont", "Appearance") == true ?
                ini.Read("Hours24TemperatureFont", "Appearance") : "Segoe UI Variable Display");
            Hours24Hour1TemperatureTextBlock.FontStyle = MoreUtilities.GetFontStyle(ini.KeyExists("Hours24TemperatureFontStyle", "Appearance") == true ?
                ini.Read("Hours24TemperatureFontStyle", "Appearance") : "Normal");
            Hours24Hour1TemperatureTextBlock.FontWeight = MoreUtilities.GetFontWeight(ini.KeyExists("Hours24TemperatureFontWeight", "Appearance") == true ?
                ini.Read("Hours24TemperatureFontWeight", "Appearance") : "Normal");

            Hours24Hour2TemperatureTextBlock.FontSize = Hours24Hour1TemperatureTextBlock.FontSize;
            Hours24Hour2TemperatureTextBlock.Foreground = Hours24Hour1TemperatureTextBlock.Foreground;
            Hours24Hour2TemperatureTextBlock.FontFamily = Hours24Hour1TemperatureTextBlock.FontFamily;
            Hours24Hour2TemperatureTextBlock.FontStyle = Hours24Hour1TemperatureTextBlock.FontStyle;
            Hours24Hour2TemperatureTextBlock.FontWeight = Hours24Hour1TemperatureTextBlock.FontWeight;

            Hours24Hour3TemperatureTextBlock.FontSize = Hours24Hour1TemperatureTextBlock.FontSize;
            Hours24Hour3TemperatureTextBlock.Foreground = Hours24Hour1TemperatureTextBlock.Foreground;
            Hours24Hour3TemperatureTextBlock.FontFamily = Hours24Hour1TemperatureTextBlock.FontFamily;
            Hours24Hour3TemperatureTextBlock.FontStyle = Hours24Hour1TemperatureTextBlock.FontStyle;
            Hours24Hour3TemperatureTextBlock.FontWeight = Hours24Hour1TemperatureTextBlock.FontWeight;

            Hours24Hour4TemperatureTextBlock.FontSize = Hours24Hour1TemperatureTextBlock.FontSize;
            Hours24Hour4TemperatureTextBlock.Foreground = Hours24Hour1TemperatureTextBlock.Foreground;
            Hours24Hour4TemperatureTextBlock.FontFamily = Hours24Hour1TemperatureTextBlock.FontFamily;
            Hours24Hour4TemperatureTextBlock.FontStyle = Hours24Hour1TemperatureTextBlock.FontStyle;
            Hours24Hour4TemperatureTextBlock.FontWeight = Hours24Hour1TemperatureTextBlock.FontWeight;

            Hours24Hour5TemperatureTextBlock.FontSize = Hours24Hour1TemperatureTextBlock.FontSize;
            Hours24Hour5TemperatureTextBlock.Foreground = Hours24Hour1TemperatureTextBlock.Foreground;
            Hours24Hour5TemperatureTextBlock.FontFamily = Hours24Hour1TemperatureTextBlock.FontFamily;
            Hours24Hour5TemperatureTextBlock.FontStyle = Hours24Hour1TemperatureTextBlock.FontStyle;
            Hours24Hour5TemperatureTextBlock.FontWeight = Hours24Hour1TemperatureTextBlock.FontWeight;

            Hours24Hour6TemperatureTextBlock.FontSize = Hours24Hour1TemperatureTextBlock.FontSize;
            Hours24Hour6TemperatureTextBlock.Foreground = Hours24Hour1TemperatureTextBlock.Foreground;
            Hours24Hour6TemperatureTextBlock.FontFamily = Hours24Hour1TemperatureTextBlock.FontFamily;
            Hours24Hour6TemperatureTextBlock.FontStyle = Hours24Hour1TemperatureTextBlock.FontStyle;
            Hours24Hour6TemperatureTextBlock.FontWeight = Hours24Hour1TemperatureTextBlock.FontWeight;

            Hours24Hour7TemperatureTextBlock.FontSize = Hours24Hour1TemperatureTextBlock.FontSize;
            Hours24Hour7TemperatureTextBlock.Foreground = Hours24Hour1TemperatureTextBlock.Foreground;
            Hours24Hour7TemperatureTextBlock.FontFamily = Hours24Hour1TemperatureTextBlock.FontFamily;
            Hours24Hour7TemperatureTextBlock.FontStyle = Hours24Hour1TemperatureTextBlock.FontStyle;
            Hours24Hour7TemperatureTextBlock.FontWeight = Hours24Hour1TemperatureTextBlock.FontWeight;

            Hours24Hour8TemperatureTextBlock.FontSize = Hours24Hour1TemperatureTextBlock.FontSize;
            Hours24Hour8TemperatureTextBlock.Foreground = Hours24Hour1TemperatureTextBlock.Foreground;
            Hours24Hour8TemperatureTextBlock.FontFamily = Hours24Hour1TemperatureTextBlock.FontFamily;
            Hours24Hour8TemperatureTextBlock.FontStyle = Hours24Hour1TemperatureTextBlock.FontStyle;
            Hours24Hour8TemperatureTextBlock.FontWeight = Hours24Hour1TemperatureTextBlock.FontWeight;

            // The time labels follow the same pattern as the temperatures but default to weight
            // Thin.
            int Hours24TimeFontSize = MoreUtilities.GetNumberFromIni("Hours24TimeFontSize", "Appearance", 12, ini);
            Hours24Hour1TextBlock.FontSize = Hours24TimeFontSize == 0 ? 12 : Hours24TimeFontSize;
            Hours24Hour1TextBlock.Foreground = ini.KeyExists("Hours24TimeForeground", "Appearance") ?
                new SolidColorBrush((Color)ColorConverter.ConvertFromString(ini.Read("Hours24TimeForeground", "Appearance"))) :
                new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            Hours24Hour1TextBlock.FontFamily = new FontFamily(ini.KeyExists("Hours24TimeFont", "Appearance") == true ?
                ini.Read("Hours24TimeFont", "Appearance") : "Segoe UI Variable Display");
            Hours24Hour1TextBlock.FontStyle = MoreUtilities.GetFontStyle(ini.KeyExists("Hours24TimeFontStyle", "Appearance") == true ?
                ini.Read("Hours24TimeFontStyle", "Appearance") : "Normal");
            Hours24Hour1TextBlock.FontWeight = MoreUtilities.GetFontWeight(ini.KeyExists("Hours24TimeFontWeight", "Appearance") == true ?
                ini.Read("Hours24TimeFontWeight", "Appearance") : "Thin");

            Hours24Hour2TextBlock.FontSize = Hours24Hour1TextBlock.FontSize;
            Hours24Hour2TextBlock.Foreground = Hours24Hour1TextBlock.Foreground;
            Hours24Hour2TextBlock.FontFamily = Hours24Hour1TextBlock.FontFamily;
            Hours24Hour2TextBlock.FontStyle = Hours24Hour1TextBlock.FontStyle;
            Hours24Hour2TextBlock.FontWeight = Hours24Hour1TextBlock.FontWeight;

            Hours24Hour3TextBlock.FontSize = Hours24Hour1TextBlock.FontSize;
            Hours24Hour3TextBlock.Foreground = Hours24Hour1TextBlock.Foreground;
            Hours24Hour3TextBlock.FontFamily = Hours24Hour1TextBlock.FontFamily;
            Hours24Hour3TextBlock.FontStyle = Hours24Hour1TextBlock.FontStyle;
            Hours24Hour3TextBlock.FontWeight = Hours24Hour1TextBlock.FontWeight;

            Hours24Hour4TextBlock.FontSize = Hours24Hour1TextBlock.FontSize;
            Hours24Hour4TextBlock.Foreground = Hours24Hour1TextBlock.Foreground;
            Hours24Hour4TextBlock.FontFamily = Hours24Hour1TextBlock.FontFamily;
            Hours24Hour4TextBlock.FontStyle = Hours24Hour1TextBlock.FontStyle;
            Hours24Hour4TextBlock.FontWeight = Hours24Hour1TextBlock.FontWeight;

            Hours24Hour5TextBlock.FontSize = Hours24Hour1TextBlock.FontSize;
            Hours24Hour5TextBlock.Foreground = Hours24Hour1TextBlock.Foreground;
            Hours24Hour5TextBlock.FontFamily = Hours24Hour1TextBlock.FontFamily;
            Hours24Hour5TextBlock.FontStyle = Hours24Hour1TextBlock.FontStyle;
            Hours24Hour5TextBlock.FontWeight = Hours24Hour1TextBlock.FontWeight;

            Hours24Hour6TextBlock.FontSize = Hours24Hour1TextBlock.FontSize;
            Hours24Hour6TextBlock.Foreground = Hours24Hour1TextBlock.Foreground;
            Hours24Hour6TextBlock.FontFamily = Hours24Hour1TextBlock.FontFamily;
            Hours24Hour6TextBlock.FontStyle = Hours24Hour1TextBlock.FontStyle;
            Hours24Hour6TextBlock.FontWeight = Hours24Hour1TextBlock.FontWeight;

            Hours24Hour7TextBlock.FontSize = Hours24Hour1TextBlock.FontSize;
            Hours24Hour7TextBlock.Foreground = Hours24Hour1TextBlock.Foreground;
            Hours24Hour7TextBlock.FontFamily = Hours24Hour1TextBlock.FontFamily;
            Hours24Hour7TextBlock.FontStyle = Hours24Hour1TextBlock.FontStyle;
            Hours24Hour7TextBlock.FontWeight = Hours24Hour1TextBlock.FontWeight;

            Hours24Hour8TextBlock.FontSize = Hours24Hour1TextBlock.FontSize;
            Hours24Hour8TextBlock.Foreground = Hours24Hour1TextBlock.Foreground;
            Hours24Hour8TextBlock.FontFamily = Hours24Hour1TextBlock.FontFamily;
            Hours24Hour8TextBlock.FontStyle = Hours24Hour1TextBlock.FontStyle;
            Hours24Hour8TextBlock.FontWeight = Hours24Hour1TextBlock.FontWeight;
        }

        /// <summary>
        /// Raised on a thread-pool thread every Interval milliseconds.
        /// </summary>
        private void UpdateWeather_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateWeatherData();
        }

        /// <summary>
        /// Sends one ping to a fixed address and reports online only on a Success reply; any
        /// exception counts as offline. The call blocks its thread until a reply or timeout: the UI
        /// thread when reached from the constructor or InitializeWidget, a pool thread from the
        /// timer.
        /// </summary>
        private static bool CheckForInternetConnection()
        {
            try
            {
                using Ping myPing = new Ping();
                String host = "8.8.8.8";
                PingReply reply = myPing.Send(IPAddress.Parse(host));
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the connectivity check on the calling thread, then queues the request and rendering
        /// on the UI dispatcher. That step matters because the timer calls this method from a pool
        /// thread, while the text blocks belong to the UI thread.
        /// </summary>
        private async void UpdateWeatherData()
        {
            // When online, the period goes back to 15 minutes before the request is queued.
            if (CheckForInternetConnection())
            {
                // do actual call
                UpdateWeather.Interval = TimeSpan.FromMinutes(15).TotalMilliseconds;
                // The queued lambda is async. The awaited DispatcherOperation therefore completes
                // when the lambda reaches its first pending await, not when the reply arrives.
                await Dispatcher.BeginInvoke(new Action(async () =>
                {
                    // Any failure is swallowed, and the previous text and icons stay on screen.
                    // This covers the HTTP request, a non-success status (which makes
                    // GetStringAsync throw) and a missing JSON field while rendering.
                    try
                    {
                        using HttpClient client = new HttpClient();
                        // CurrentWeatherType is read when this queued action runs. Null and the
                        // multi-day types have no case, so nothing is requested for them.
                        switch (CurrentWeatherType)
                        {
                            case WeatherType.Current:
                            {
                                // Current-weather endpoint. units=metric returns degrees Celsius,
                                // which ConvertTemperature expects.
                                var response = await client.GetStringAsync(new Uri("https://api.openweathermap.org/data/2.5/weather?q=" + City + "&units=metric&appid=" + APIKey));
                                // Stored before RefreshTempUnits, so the temperature renders from
                                // this reply.
                                data = JObject.Parse(response);
                                RefreshTempUnits();

                                // The first entry of the weather array supplies both the
                                // description text and the condition id used for the icon.
                                string Description = Convert.ToString(data["weather"][0]["description"]);
                                CurrentWeatherDescriptionTextBlock.Text = Description.FirstCharToUpper();
                                // The location shown is the name the API resolved, which can
                                // differ in spelling from the City setting.
                                CurrentWeatherLocationTextBlock.Text = Convert.ToString(data["name"]);
                                SetWeatherID(Convert.ToInt32(data["weather"][0]["id"]), CurrentWeatherImage);
                                break;
                            }
                            case WeatherType.Hours24:
                            {
                                // Forecast endpoint. Its list array holds entries three hours
                                // apart, and RefreshTempUnits shows the first eight, covering 24
                                // hours. The location comes from city.name.
                                var response = await client.GetStringAsync(new Uri("https://api.openweathermap.org/data/2.5/forecast?q=" + City + "&units=metric&appid=" + APIKey));
                                data = JObject.Parse(response);
                                RefreshTempUnits();

                                Hours24WeatherLocationTextBlock.Text = Convert.ToString(data["city"]["name"]);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }));
            } else {
                // there is no internet connection available wait for a minute and then check again
                UpdateWeather.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Renders temperatures from the cached data in the current unit, so a unit change in
        /// InitializeWidget re-renders without a new request. It switches on CurrentWeatherType,
        /// which must match the shape of data; Null and the multi-day types render nothing.
        /// </summary>
        void RefreshTempUnits()
        {
            switch (CurrentWeatherType)
            {
                case WeatherType.Current:
                    // The value is cast to int first, since ConvertTemperature works only on whole
                    // degrees.
                    TemperatureNow = ConvertTemperature((int)data["main"]["temp"]);
                    break;
                case WeatherType.Hours24:
                    // Each of the eight slots reads list entry 0 to 7. dt_txt parsed to a DateTime
                    // gives the time label, so an entry stamped 15:00:00 shows 15:00; main.temp
                    // gives the temperature, and weather[0].id picks the icon. A reply with fewer
                    // than eight entries throws, and the caller's catch absorbs it.
                    Hours24Hour1TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][0]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour1TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][0]["main"]["temp"]);
                    SetWeatherID((int)data["list"][0]["weather"][0]["id"], Hours24Hour1WeatherImage);

                    Hours24Hour2TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][1]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour2TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][1]["main"]["temp"]);
                    SetWeatherID((int)data["list"][1]["weather"][0]["id"], Hours24Hour2WeatherImage);

                    Hours24Hour3TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][2]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour3TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][2]["main"]["temp"]);
                    SetWeatherID((int)data["list"][2]["weather"][0]["id"], Hours24Hour3WeatherImage);

                    Hours24Hour4TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][3]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour4TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][3]["main"]["temp"]);
                    SetWeatherID((int)data["list"][3]["weather"][0]["id"], Hours24Hour4WeatherImage);

                    Hours24Hour5TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][4]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour5TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][4]["main"]["temp"]);
                    SetWeatherID((int)data["list"][4]["weather"][0]["id"], Hours24Hour5WeatherImage);

                    Hours24Hour6TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][5]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour6TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][5]["main"]["temp"]);
                    SetWeatherID((int)data["list"][5]["weather"][0]["id"], Hours24Hour6WeatherImage);

                    Hours24Hour7TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][6]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour7TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][6]["main"]["temp"]);
                    SetWeatherID((int)data["list"][6]["weather"][0]["id"], Hours24Hour7WeatherImage);

                    Hours24Hour8TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][7]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour8TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][7]["main"]["temp"]);
                    SetWeatherID((int)data["list"][7]["weather"][0]["id"], Hours24Hour8WeatherImage);
                    break;
            }
        }

        /// <summary>
        /// Raised by TemperatureNow so the bound text updates.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when none is passed. TemperatureNow passes
        /// its name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The current temperature as shown, bound by CurrentTemperatureTextBlock.
        /// </summary>
        public string TemperatureNow
        {
            get
            {
                return _TemperatureNow;
            }
            set
            {
                // Raises PropertyChanged only on an actual change, so re-rendering the same
                // temperature does not notify bindings.
                if (_TemperatureNow != value)
                {
                    _TemperatureNow = value;
                    OnPropertyChanged(nameof(TemperatureNow));
                }
            }
        }

        /// <summary>
        /// The API answers in °C. Unit 1 shows °F, rounded to a whole degree; UnitVisible appends
        /// the unit's letter, so 21 gives "21°" or "21°C", and "70°F" in Fahrenheit.
        /// </summary>
        private string ConvertTemperature(int Temperature)
        {
            // Fahrenheit examples: 10 gives 10 * 9 / 5 + 32 = 50, and -5 gives -9 + 32 = 23.
            int shown = TempUnit == 1 ? (int)Math.Round(Temperature * 9.0 / 5.0 + 32) : Temperature;
            return shown + "°" + (UnitVisible ? (TempUnit == 1 ? "F" : "C") : "");
        }

        /// <summary>
        /// Sets the image for an OpenWeatherMap condition id: 2xx thunderstorm, 3xx drizzle, 5xx
        /// rain, 6xx snow, 7xx mist or fog, 800 clear sky, 801 to 804 clouds. The image's
        /// Visibility is left to the WeatherIconVisible setting.
        /// </summary>
        private void SetWeatherID(int id, System.Windows.Controls.Image image)
        {
            string icon;
            // The ranges are checked in order. Ids outside every listed range, such as 801 to 804
            // or any unexpected value, fall through to the clouds image. Example: 501 gives rain,
            // 741 fog, 800 clear.
            if (id >= 200 && id < 300) icon = "thunderstorm";
            else if (id >= 300 && id < 400) icon = "drizzle";
            else if (id >= 500 && id < 600) icon = "rain";
            else if (id >= 600 && id < 700) icon = "snow";
            else if (id >= 700 && id < 800) icon = "fog";
            else if (id == 800) icon = "clear";
            else icon = "clouds";
            // Relative pack URI into the FenleZa assembly's Images/Weather resources. The image
            // comes from the embedded resource, not from a file on disk.
            image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/FenleZa;component/Images/Weather/" + icon + ".png", UriKind.Relative));
        }

        /// <summary>
        /// Dragging starts only with the left button down and CanMove true. DragMove requires the
        /// left button to be pressed.
        /// </summary>
        private void WeatherWidgetWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && CanMove)
            {
                // DragMove returns once the button is released, so the dropped position is saved.
                DragMove();
                IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetFile.Write("Left", Left.ToString(), "Main");
                WidgetFile.Write("Top", Top.ToString(), "Main");
            }
        }

        private void WeatherWidgetWindow_Closing(object sender, CancelEventArgs e)
        {
            // A closed or deleted widget stops polling the weather service.
            UpdateWeather.Stop();
            WidgetClosed = true;
        }

        /// <summary>
        /// Moves the window to whole-number coordinates and writes them to the Main section the
        /// same way a drag does.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            Left = x;
            Top = y;

            IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
            WidgetFile.Write("Left", Left.ToString(), "Main");
            WidgetFile.Write("Top", Top.ToString(), "Main");
        }

        /// <summary>
        /// WS_EX_TOOLWINDOW keeps the widget out of the taskbar and Alt+Tab; the other style bits
        /// are kept.
        /// </summary>
        private void WeatherWidgetWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists by the time Loaded is raised, so the style change can be
            // applied here.
            var hwnd = new WindowInteropHelper(this).Handle;
            var extendedStyle = (int)GetWindowLong(hwnd, (int)GetWindowLongFields.GWL_EXSTYLE);
            // Example: an extended style of 0x100 becomes 0x180, and bits already set are kept.
            extendedStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(hwnd, (int)GetWindowLongFields.GWL_EXSTYLE, (nint)extendedStyle);
        }

        /// <summary>
        /// Writes a window value through the export that matches the process width and returns the
        /// previous value. Zero is also a valid previous value, so the last error is cleared first.
        /// A call counts as failed only when it returns zero with a nonzero error, which is thrown
        /// as Win32Exception.
        /// </summary>
        public static nint SetWindowLong(nint hWnd, int nIndex, nint dwNewLong)
        {
            int error;
            nint result;
            SetLastError(0);

            // 32-bit user32 exports SetWindowLong only.
            if (IntPtr.Size == 4)
            {
                // In a 32-bit process nint is 32 bits wide, so the unchecked cast loses nothing.
                result = IntSetWindowLong(hWnd, nIndex, unchecked((int)dwNewLong));
                // Read right after the call, before any other call can overwrite the thread's last
                // error.
                error = Marshal.GetLastWin32Error();
            }
            else
            {
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if (result == 0 && error != 0)
            {
                throw new Win32Exception(error);
            }

            return result;
        }
    }
}
