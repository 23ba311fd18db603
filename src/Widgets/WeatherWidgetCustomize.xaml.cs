/*
 * Provides the settings window for one weather widget. Most controls mirror one key in that
 * widget's INI file, and each user edit writes the key back, then asks any open weather widget
 * with the same ID to reinitialize. InitializeCustomization loads every control while CanSetValues
 * is false, so the change handlers ignore those programmatic updates. It reads the forecast layout
 * first, because that layout sets the key prefixes and default sizes the appearance keys depend
 * on. A 50 ms timer polls the app-wide settings file and the current theme, and restyles the
 * window only when the theme differs from the last one applied. Setting a city checks the name
 * against the OpenWeatherMap API, stores the name it returns, and locks the button for 15 seconds.
 */
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using MicaWPF.Controls;
using Microsoft.Win32;
using ModernWpf;
using ModernWpf.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using static FenleZa.Utility.MoreUtilities;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Drawing.Text;

namespace FenleZa.Widgets
{
    public partial class WeatherWidgetCustomize : MicaWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Identifies the widget being edited. It picks the INI file name widget_&lt;ID&gt;.ini,
        /// and it picks which open WeatherWidget windows and which AllWidgets entries this window
        /// acts on.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// False while InitializeCustomization pushes stored values into the controls. Setting
        /// IsOn, Value, SelectedColor, SelectedIndex or Text raises the same change events a user
        /// edit does. Every handler checks this flag first, so loading never rewrites the INI or
        /// refreshes the widget.
        /// </summary>
        bool CanSetValues;

        /// <summary>
        /// Copied from the Preferences section of the app-wide settings.ini on every theme-timer
        /// tick. When it is true, a mouse-down in the window no longer starts a DragMove.
        /// </summary>
        bool BetterTouchSupport;

        /// <summary>
        /// The roaming AppData folder with a trailing backslash. Per-widget settings live in
        /// FenleZa\Widgets\widget_&lt;ID&gt;.ini beneath it; app-wide settings are in
        /// FenleZa\settings.ini.
        /// </summary>
        string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        /// <summary>
        /// The theme last applied to this window's brushes. The timer compares against it, so the
        /// restyling runs once per theme change rather than on every 50 ms tick.
        /// </summary>
        ApplicationTheme LastAppTheme;

        /// <summary>
        /// Fires every 50 ms on a thread-pool thread, and its Elapsed handler marshals the work
        /// onto the dispatcher. Window_Closed stops it.
        /// </summary>
        System.Timers.Timer CheckAppTheme;

        /// <summary>
        /// Prefix for the temperature appearance keys, set by
        /// UpdateCustomizationForSelectedForecast. With "CurrentTemperature" the size is stored
        /// under CurrentTemperatureFontSize. The same temperature controls therefore edit different
        /// keys depending on the forecast layout.
        /// </summary>
        string TemperatureKey;

        /// <summary>
        /// Description key prefix. It is assigned only for forecast index 0, the layout that shows
        /// the description panel.
        /// </summary>
        string WeatherDescriptionKey;

        /// <summary>
        /// Time key prefix. It is assigned only for forecast index 1, the layout that shows the
        /// time settings.
        /// </summary>
        string TimeKey;

        /// <summary>
        /// City key prefix: "CurrentCity" for index 0, "Hours24City" for index 1.
        /// </summary>
        string CityKey;

        /// <summary>
        /// Fallback written into the temperature weight combo box when the INI has no weight key:
        /// Bold for index 0 and Normal for index 1.
        /// </summary>
        string TemperatureDefaultFontWeight;

        /// <summary>
        /// Fallback font sizes used when the matching FontSize key is missing.
        /// UpdateCustomizationForSelectedForecast fills them per layout, and
        /// InitializeCustomization turns them into text before double.Parse reads them.
        /// </summary>
        int TemperatureDefaultFontSize;

        int WeatherDescriptionDefaultFontSize;

        int TimeDefaultFontSize;

        int CityDefaultFontSize;

        /// <summary>
        /// Owner of the AllWidgets list. Window_Closed updates this widget's entry in it.
        /// </summary>
        private MainWindow ParentMainWindow { get; set; }

        /// <summary>
        /// DataContext is set to the window itself before InitializeComponent, so bindings can read
        /// BlackWhiteBackground and ShadowOpacity from this object. Stored values are loaded as
        /// soon as the named controls exist. Theme styling waits for the first render, and the
        /// theme timer starts last.
        /// </summary>
        public WeatherWidgetCustomize(MainWindow ParentMainWindow, string ID)
        {
            // The theme is applied only after the first render, when the window is shown and its
            // dialogs and pickers have been created.
            ContentRendered += (sender, e) =>
            {
                InitializeTheme();
            };

            DataContext = this;

            this.ID = ID;

            this.ParentMainWindow = ParentMainWindow;

            InitializeComponent();

            // Must come after InitializeComponent, because it writes directly into the named
            // controls.
            InitializeCustomization();

            // At a 50 ms interval the handler re-reads settings.ini about twenty times a second.
            CheckAppTheme = new System.Timers.Timer();
            CheckAppTheme.Interval = 50;
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
        }

        /// <summary>
        /// Applies dark or light styling once, based on ThemeManager's actual application theme.
        /// Both branches record the theme in LastAppTheme, which stops the timer from repeating the
        /// same work until the theme changes. The dark branch uses a gray with alpha 30 (about 12%
        /// opacity) for BlackWhiteBackground, 40-gray dialogs and 30-gray picker surfaces. The
        /// light branch uses white with black text and a lighter 0.3 shadow. CheckAppTheme_Elapsed
        /// repeats the same block, so a change to one should be mirrored in the other.
        /// </summary>
        private void InitializeTheme()
        {
            if (ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark)
            {
                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);

                BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));

                LastAppTheme = ApplicationTheme.Dark;
                ShadowOpacity = 0.7f;
                AddCityContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                LoadingContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                ValidContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));

                // Each color picker has five brushes set one by one: its drop-down, tab and header
                // backgrounds, plus the header and tab foregrounds.
                BackgroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                BackgroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                BackgroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                BackgroundColorPicker.HeaderForeground = Brushes.White;
                BackgroundColorPicker.TabForeground = Brushes.White;

                TemperatureForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                TemperatureForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                TemperatureForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                TemperatureForegroundColorPicker.HeaderForeground = Brushes.White;
                TemperatureForegroundColorPicker.TabForeground = Brushes.White;

                CityForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                CityForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                CityForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                CityForegroundColorPicker.HeaderForeground = Brushes.White;
                CityForegroundColorPicker.TabForeground = Brushes.White;

                TimeForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                TimeForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                TimeForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                TimeForegroundColorPicker.HeaderForeground = Brushes.White;
                TimeForegroundColorPicker.TabForeground = Brushes.White;
            }
            else
            {
                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);

                BlackWhiteBackground = Brushes.White;

                LastAppTheme = ApplicationTheme.Light;
                ShadowOpacity = 0.3f;
                AddCityContentDialog.Background = Brushes.White;
                LoadingContentDialog.Background = Brushes.White;
                ValidContentDialog.Background = Brushes.White;

                BackgroundColorPicker.DropDownBackground = Brushes.White;
                BackgroundColorPicker.TabBackground = Brushes.White;
                BackgroundColorPicker.HeaderBackground = Brushes.White;
                BackgroundColorPicker.HeaderForeground = Brushes.Black;
                BackgroundColorPicker.TabForeground = Brushes.Black;

                TemperatureForegroundColorPicker.DropDownBackground = Brushes.White;
                TemperatureForegroundColorPicker.TabBackground = Brushes.White;
                TemperatureForegroundColorPicker.HeaderBackground = Brushes.White;
                TemperatureForegroundColorPicker.HeaderForeground = Brushes.Black;
                TemperatureForegroundColorPicker.TabForeground = Brushes.Black;

                CityForegroundColorPicker.DropDownBackground = Brushes.White;
                CityForegroundColorPicker.TabBackground = Brushes.White;
                CityForegroundColorPicker.HeaderBackground = Brushes.White;
                CityForegroundColorPicker.HeaderForeground = Brushes.Black;
                CityForegroundColorPicker.TabForeground = Brushes.Black;

                TimeForegroundColorPicker.DropDownBackground = Brushes.White;
                TimeForegroundColorPicker.TabBackground = Brushes.White;
                TimeForegroundColorPicker.HeaderBackground = Brushes.White;
                TimeForegroundColorPicker.HeaderForeground = Brushes.Black;
                TimeForegroundColorPicker.TabForeground = Brushes.Black;
            }
            // Every NumberBox goes through SetEleTheme after the brushes are set, in both theme
            // branches.
            MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
            MoreUtilities.SetEleTheme(CityFontSizeNumberBox);
            MoreUtilities.SetEleTheme(CurrentWeatherIconNumberBox);
            MoreUtilities.SetEleTheme(Hours24WeatherIconNumberBox);
            MoreUtilities.SetEleTheme(TemperatureFontSizeNumberBox);
            MoreUtilities.SetEleTheme(TimeFontSizeNumberBox);
            MoreUtilities.SetEleTheme(WeatherDescriptionFontSizeNumberBox);
            MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
            MoreUtilities.SetEleTheme(WidgetWidthNumberBox);

            // The chrome keeps a 20-pixel caption for dragging and a 5-pixel resize border. A
            // GlassFrameThickness of -1 extends the glass frame over the whole window, and
            // UseAeroCaptionButtons keeps the system minimize, maximize and close buttons.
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
        /// Loads every control from widget_&lt;ID&gt;.ini and falls back to a fixed default for
        /// each missing key. Booleans and numbers are read as text and then parsed, so a key that
        /// holds text bool.Parse or double.Parse rejects throws here. The constructor calls this,
        /// and so does a forecast layout change, which reloads the appearance controls under the
        /// new key prefixes.
        /// </summary>
        private void InitializeCustomization()
        {
            // With ID "3" this opens %APPDATA%\FenleZa\Widgets\widget_3.ini.
            var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
            // The title is the widget's Name from the Main section, followed by " - Customize".
            TitleTextBlock.Text = widgetConfig.Read("Name", "Main") + " - Customize";

            // The handlers stay inert until the last line of this method, so the assignments below
            // only fill controls.
            CanSetValues = false;

            // Pattern used throughout: KeyExists picks either the stored text or a default string,
            // and that string is then parsed. The handlers write values through bool.ToString
            // ("True" or "False"), which bool.Parse reads back without regard to case.
            CanMoveToggleSwitch.IsOn = bool.Parse(widgetConfig.KeyExists("CanMove", "Main") ? widgetConfig.Read("CanMove", "Main") : "true");
            VisibleToggleSwitch.IsOn = bool.Parse(widgetConfig.KeyExists("Visible", "Main") ? widgetConfig.Read("Visible", "Main") : "true");
            // Width and height default to 300 by 150 when no value is stored.
            WidgetWidthNumberBox.Value = double.Parse(widgetConfig.KeyExists("Width", "Main") ? widgetConfig.Read("Width", "Main") : "300");
            WidgetHeightNumberBox.Value = double.Parse(widgetConfig.KeyExists("Height", "Main") ? widgetConfig.Read("Height", "Main") : "150");
            AlwaysTopCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("AlwaysTop", "Main") ? widgetConfig.Read("AlwaysTop", "Main") : "false");
            UnclickableCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("Unclickable", "Main") ? widgetConfig.Read("Unclickable", "Main") : "false");

            UnitVisibleCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("UnitVisible", "Preferences") ? widgetConfig.Read("UnitVisible", "Preferences") : "false");
            CityVisibleCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("CityVisible", "Preferences") ? widgetConfig.Read("CityVisible", "Preferences") : "true");
            CenterVerticallyCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("CenterVertically", "Preferences") ? widgetConfig.Read("CenterVertically", "Preferences") : "false");

            // The forecast index must be read before anything that uses a key prefix.
            // UpdateCustomizationForSelectedForecast, called next, sets TemperatureKey, CityKey,
            // TimeKey and WeatherDescriptionKey along with the default sizes. Moving the
            // appearance reads above it would look up keys with stale or null prefixes.
            WeatherForecastRadioButtons.SelectedIndex = Convert.ToInt32(widgetConfig.KeyExists("Forecast", "Preferences") ? widgetConfig.Read("Forecast", "Preferences") : "0");
            UpdateCustomizationForSelectedForecast();
            // The city defaults to Prague. The current-city label copies the text box here, and
            // afterwards changes only when a city is confirmed.
            SetCityTextBox.Text = widgetConfig.KeyExists("City", "Preferences") ? widgetConfig.Read("City", "Preferences") : "Prague";
            CityCurrentTextBlock.Text = SetCityTextBox.Text;
            // Unit is stored as the combo box index, the same form
            // TemperatureUnitComboBox_SelectionChanged writes.
            TemperatureUnitComboBox.SelectedIndex = Convert.ToInt32(widgetConfig.KeyExists("Unit", "Preferences") ? widgetConfig.Read("Unit", "Preferences") : "0");
            WeatherIconVisibleCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("WeatherIconVisible", "Preferences") ? widgetConfig.Read("WeatherIconVisible", "Preferences") : "true");
            CurrentWeatherIconNumberBox.Value = double.Parse(widgetConfig.KeyExists("CurrentWeatherIconSize", "Preferences") ? widgetConfig.Read("CurrentWeatherIconSize", "Preferences") : "63");
            DescriptionVisibleCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("DescriptionVisible", "Preferences") ? widgetConfig.Read("DescriptionVisible", "Preferences") : "true");
            Hours24ScrollVisibleCheckBox.IsChecked = bool.Parse(widgetConfig.KeyExists("Hours24ScrollVisible", "Preferences") ? widgetConfig.Read("Hours24ScrollVisible", "Preferences") : "true");
            Hours24WeatherIconNumberBox.Value = double.Parse(widgetConfig.KeyExists("Hours24WeatherIconSize", "Preferences") ? widgetConfig.Read("Hours24WeatherIconSize", "Preferences") : "25");

            BgCornerRadiusNumberBox.Value = double.Parse(widgetConfig.KeyExists("CornerRadius", "Appearance") ? widgetConfig.Read("CornerRadius", "Appearance") : "25");
            // Colors are stored as Color.ToString output, an #AARRGGBB string, and ColorConverter
            // turns that string back into a Color. The default Color.FromArgb(60, 0, 0, 0) would
            // be stored as #3C000000: black at alpha 60 of 255.
            BackgroundColorPicker.SelectedColor = widgetConfig.KeyExists("Background", "Appearance") ? (Color)ColorConverter.ConvertFromString(widgetConfig.Read("Background", "Appearance")) : Color.FromArgb(60, 0, 0, 0);

            // Each key is a prefix plus a suffix. In layout 0, TemperatureKey + "FontSize" is
            // CurrentTemperatureFontSize with default 48. In layout 1 it is
            // Hours24TemperatureFontSize with default 12. The int default is turned into text so
            // that both branches go through double.Parse.
            TemperatureFontSizeNumberBox.Value = double.Parse(widgetConfig.KeyExists(TemperatureKey + "FontSize", "Appearance") ? widgetConfig.Read(TemperatureKey + "FontSize", "Appearance") : TemperatureDefaultFontSize.ToString());
            TemperatureForegroundColorPicker.SelectedColor = widgetConfig.KeyExists(TemperatureKey + "Foreground", "Appearance") ? (Color)ColorConverter.ConvertFromString(widgetConfig.Read(TemperatureKey + "Foreground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);
            TemperatureFontStyleComboBox.Text = widgetConfig.KeyExists(TemperatureKey + "FontStyle", "Appearance") ? widgetConfig.Read(TemperatureKey + "FontStyle", "Appearance") : "Normal";
            // The weight default depends on the layout, through TemperatureDefaultFontWeight. The
            // other three text parts default to Normal.
            TemperatureFontWeightComboBox.Text = widgetConfig.KeyExists(TemperatureKey + "FontWeight", "Appearance") ? widgetConfig.Read(TemperatureKey + "FontWeight", "Appearance") : TemperatureDefaultFontWeight;

            CityFontSizeNumberBox.Value = double.Parse(widgetConfig.KeyExists(CityKey + "FontSize", "Appearance") ? widgetConfig.Read(CityKey + "FontSize", "Appearance") : CityDefaultFontSize.ToString());
            CityForegroundColorPicker.SelectedColor = widgetConfig.KeyExists(CityKey + "Foreground", "Appearance") ? (Color)ColorConverter.ConvertFromString(widgetConfig.Read(CityKey + "Foreground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);
            CityFontStyleComboBox.Text = widgetConfig.KeyExists(CityKey + "FontStyle", "Appearance") ? widgetConfig.Read(CityKey + "FontStyle", "Appearance") : "Normal";
            CityFontWeightComboBox.Text = widgetConfig.KeyExists(CityKey + "FontWeight", "Appearance") ? widgetConfig.Read(CityKey + "FontWeight", "Appearance") : "Normal";

            // The description and time controls are filled even in the layout that hides them. In
            // that case their key prefix keeps whatever value it had before, if any.
            WeatherDescriptionFontSizeNumberBox.Value = double.Parse(widgetConfig.KeyExists(WeatherDescriptionKey + "FontSize", "Appearance") ? widgetConfig.Read(WeatherDescriptionKey + "FontSize", "Appearance") : WeatherDescriptionDefaultFontSize.ToString());
            WeatherDescriptionForegroundColorPicker.SelectedColor = widgetConfig.KeyExists(WeatherDescriptionKey + "Foreground", "Appearance") ? (Color)ColorConverter.ConvertFromString(widgetConfig.Read(WeatherDescriptionKey + "Foreground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);
            WeatherDescriptionFontStyleComboBox.Text = widgetConfig.KeyExists(WeatherDescriptionKey + "FontStyle", "Appearance") ? widgetConfig.Read(WeatherDescriptionKey + "FontStyle", "Appearance") : "Normal";
            WeatherDescriptionFontWeightComboBox.Text = widgetConfig.KeyExists(WeatherDescriptionKey + "FontWeight", "Appearance") ? widgetConfig.Read(WeatherDescriptionKey + "FontWeight", "Appearance") : "Normal";

            TimeFontSizeNumberBox.Value = double.Parse(widgetConfig.KeyExists(TimeKey + "FontSize", "Appearance") ? widgetConfig.Read(TimeKey + "FontSize", "Appearance") : TimeDefaultFontSize.ToString());
            TimeForegroundColorPicker.SelectedColor = widgetConfig.KeyExists(TimeKey + "Foreground", "Appearance") ? (Color)ColorConverter.ConvertFromString(widgetConfig.Read(TimeKey + "Foreground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);
            TimeFontStyleComboBox.Text = widgetConfig.KeyExists(TimeKey + "FontStyle", "Appearance") ? widgetConfig.Read(TimeKey + "FontStyle", "Appearance") : "Normal";
            TimeFontWeightComboBox.Text = widgetConfig.KeyExists(TimeKey + "FontWeight", "Appearance") ? widgetConfig.Read(TimeKey + "FontWeight", "Appearance") : "Normal";

            // Fonts are enumerated only while the temperature list is empty, which is on the first
            // call. Later calls after a forecast change reuse the filled lists. All four lists are
            // filled together, so checking one stands for all of them.
            if (TemperatureFontFamilyComboBox.Items.Count == 0)
            {
                TemperatureFontFamilyComboBox.Items.Clear();
                CityFontFamilyComboBox.Items.Clear();
                WeatherDescriptionFontFamilyComboBox.Items.Clear();
                TimeFontFamilyComboBox.Items.Clear();
                using InstalledFontCollection installedFonts = new InstalledFontCollection();
                foreach (System.Drawing.FontFamily font in installedFonts.Families)
                {
                    // Each GDI family name is wrapped in a WPF FontFamily, which serves as both
                    // the item's preview font and its content. The font handlers save that
                    // content's ToString, which is the family name.
                    System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(font.Name);
                    // Four separate items are created for each font, because a ComboBoxItem can
                    // belong to only one list.
                    TemperatureFontFamilyComboBox.Items.Add(new ComboBoxItem()
                    {
                        FontFamily = fontFamily,
                        Content = fontFamily
                    });
                    CityFontFamilyComboBox.Items.Add(new ComboBoxItem()
                    {
                        FontFamily = fontFamily,
                        Content = fontFamily
                    });
                    WeatherDescriptionFontFamilyComboBox.Items.Add(new ComboBoxItem()
                    {
                        FontFamily = fontFamily,
                        Content = fontFamily
                    });
                    TimeFontFamilyComboBox.Items.Add(new ComboBoxItem()
                    {
                        FontFamily = fontFamily,
                        Content = fontFamily
                    });
                }
            }
            // Text is set after the lists exist, so the saved family name can match an entry. The
            // default is Segoe UI Variable Display.
            TemperatureFontFamilyComboBox.Text = widgetConfig.KeyExists(TemperatureKey + "Font", "Appearance") ? widgetConfig.Read(TemperatureKey + "Font", "Appearance") : "Segoe UI Variable Display";
            CityFontFamilyComboBox.Text = widgetConfig.KeyExists(CityKey + "Font", "Appearance") ? widgetConfig.Read(CityKey + "Font", "Appearance") : "Segoe UI Variable Display";
            WeatherDescriptionFontFamilyComboBox.Text = widgetConfig.KeyExists(WeatherDescriptionKey + "Font", "Appearance") ? widgetConfig.Read(WeatherDescriptionKey + "Font", "Appearance") : "Segoe UI Variable Display";
            TimeFontFamilyComboBox.Text = widgetConfig.KeyExists(TimeKey + "Font", "Appearance") ? widgetConfig.Read(TimeKey + "Font", "Appearance") : "Segoe UI Variable Display";

            // From here on, control changes are user edits and are written to the INI.
            CanSetValues = true;
        }

        /// <summary>
        /// Calls InitializeWidget on every open WeatherWidget whose ID matches. If no such window
        /// is open, nothing happens here, and the INI write made before the call still stands.
        /// ToList copies the window collection before it is iterated.
        /// </summary>
        private void RefreshWidget()
        {
            foreach (WeatherWidget widget in Application.Current.Windows.OfType<WeatherWidget>().ToList())
            {
                if (widget.ID == ID)
                {
                    widget.InitializeWidget();
                }
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread, so all the work is queued to the dispatcher with
        /// BeginInvoke; touching the controls directly from this thread would throw. Each tick
        /// re-reads settings.ini for BetterTouchSupport and the accent setting. The window is
        /// restyled only when the theme no longer matches LastAppTheme.
        /// </summary>
        private void CheckAppTheme_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The app-wide settings path uses a forward slash, unlike the widget paths;
                // Windows file APIs accept both separators.
                var config = new IniFile(AppDataURL + "FenleZa/settings.ini");
                BetterTouchSupport = bool.Parse(config.KeyExists("BetterTouchSupport", "Preferences") ? config.Read("BetterTouchSupport", "Preferences") : "false");

                ThemeManager themeManager = ThemeManager.Current;
                // Before ContentRendered has run InitializeTheme, LastAppTheme still holds its
                // default enum value, so a tick in that window can apply the theme first.
                if (themeManager.ActualApplicationTheme != LastAppTheme)
                {
                    if (themeManager.ActualApplicationTheme == ApplicationTheme.Dark)
                    {
                        // This dark branch and the light branch below mirror InitializeTheme and
                        // should be kept in step with it.
                        MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                        LastAppTheme = themeManager.ActualApplicationTheme;

                        BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                        ShadowOpacity = 0.7f;

                        BackgroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderForeground = Brushes.White;
                        BackgroundColorPicker.TabForeground = Brushes.White;

                        TemperatureForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TemperatureForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TemperatureForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TemperatureForegroundColorPicker.HeaderForeground = Brushes.White;
                        TemperatureForegroundColorPicker.TabForeground = Brushes.White;

                        CityForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        CityForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        CityForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        CityForegroundColorPicker.HeaderForeground = Brushes.White;
                        CityForegroundColorPicker.TabForeground = Brushes.White;

                        TimeForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TimeForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TimeForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TimeForegroundColorPicker.HeaderForeground = Brushes.White;
                        TimeForegroundColorPicker.TabForeground = Brushes.White;

                        AddCityContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                        LoadingContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                        ValidContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                    }
                    else
                    {
                        MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
                        LastAppTheme = themeManager.ActualApplicationTheme;

                        BlackWhiteBackground = Brushes.White;
                        ShadowOpacity = 0.3f;

                        BackgroundColorPicker.DropDownBackground = Brushes.White;
                        BackgroundColorPicker.TabBackground = Brushes.White;
                        BackgroundColorPicker.HeaderBackground = Brushes.White;
                        BackgroundColorPicker.HeaderForeground = Brushes.Black;
                        BackgroundColorPicker.TabForeground = Brushes.Black;

                        TemperatureForegroundColorPicker.DropDownBackground = Brushes.White;
                        TemperatureForegroundColorPicker.TabBackground = Brushes.White;
                        TemperatureForegroundColorPicker.HeaderBackground = Brushes.White;
                        TemperatureForegroundColorPicker.HeaderForeground = Brushes.Black;
                        TemperatureForegroundColorPicker.TabForeground = Brushes.Black;

                        CityForegroundColorPicker.DropDownBackground = Brushes.White;
                        CityForegroundColorPicker.TabBackground = Brushes.White;
                        CityForegroundColorPicker.HeaderBackground = Brushes.White;
                        CityForegroundColorPicker.HeaderForeground = Brushes.Black;
                        CityForegroundColorPicker.TabForeground = Brushes.Black;

                        TimeForegroundColorPicker.DropDownBackground = Brushes.White;
                        TimeForegroundColorPicker.TabBackground = Brushes.White;
                        TimeForegroundColorPicker.HeaderBackground = Brushes.White;
                        TimeForegroundColorPicker.HeaderForeground = Brushes.Black;
                        TimeForegroundColorPicker.TabForeground = Brushes.Black;

                        AddCityContentDialog.Background = Brushes.White;
                        LoadingContentDialog.Background = Brushes.White;
                        ValidContentDialog.Background = Brushes.White;
                    }
                    MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
                    MoreUtilities.SetEleTheme(CityFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(CurrentWeatherIconNumberBox);
                    MoreUtilities.SetEleTheme(Hours24WeatherIconNumberBox);
                    MoreUtilities.SetEleTheme(TemperatureFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(TimeFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(WeatherDescriptionFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
                    MoreUtilities.SetEleTheme(WidgetWidthNumberBox);

                    WindowChrome.SetWindowChrome(this, new WindowChrome
                    {
                        CaptionHeight = 20,
                        ResizeBorderThickness = new Thickness(5),
                        CornerRadius = new CornerRadius(0),
                        GlassFrameThickness = new Thickness(-1),
                        UseAeroCaptionButtons = true
                    });
                }

                // UseSystemAccentColor defaults to true. Unless the setting is False, every tick
                // re-reads the accent color from the system, so a system accent change shows up
                // within about 50 ms.
                if (bool.Parse(config.KeyExists("UseSystemAccentColor", "Appearance") ? config.Read("UseSystemAccentColor", "Appearance") : "true"))
                {
                    ThemeManager.Current.AccentColor = MoreUtilities.GetSystemAccentColor();
                }
            }));
        }

        /// <summary>
        /// Raised by the two styling properties, so bindings re-read them when the theme changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invokes PropertyChanged with the given name when a handler is attached. The setters pass
        /// literal names, and those must match the property names exactly or bound targets will not
        /// update.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private Brush _BlackWhiteBackground;
        /// <summary>
        /// Theme-dependent brush: a translucent gray (alpha 30) in dark mode and white in light
        /// mode. Each assignment notifies bindings.
        /// </summary>
        public Brush BlackWhiteBackground
        {
            get
            {
                return _BlackWhiteBackground;
            }
            set
            {
                _BlackWhiteBackground = value;
                OnPropertyChanged("BlackWhiteBackground");
            }
        }

        private float _ShadowOpacity;
        /// <summary>
        /// Theme-dependent shadow opacity: 0.7 in dark mode and 0.3 in light mode. Each assignment
        /// notifies bindings.
        /// </summary>
        public float ShadowOpacity
        {
            get
            {
                return _ShadowOpacity;
            }
            set
            {
                _ShadowOpacity = value;
                OnPropertyChanged("ShadowOpacity");
            }
        }

        /// <summary>
        /// Finds this widget's entry in the main window's AllWidgets by ID, sets CanConfig back to
        /// true, and puts the entry back at the same index so its place in the list is unchanged.
        /// The theme timer is stopped last; if left running, it would keep posting work for a
        /// closed window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            for (int i = 0; i < ParentMainWindow.AllWidgets.Count; i++)
            {
                var widget = ParentMainWindow.AllWidgets[i];
                {
                    if (widget.ID == ID)
                    {
                        widget.Name = ParentMainWindow.AllWidgets[i].Name;
                        widget.CanConfig = true;
                        // RemoveAt followed by Insert at i replaces the entry in place. The loop's
                        // count and the later indices stay as they were.
                        ParentMainWindow.AllWidgets.RemoveAt(i);
                        ParentMainWindow.AllWidgets.Insert(i, widget);
                    }
                }
            }
            CheckAppTheme.Stop();
        }

        /// <summary>
        /// The handlers below share one shape: return if CanSetValues is false, open the widget's
        /// INI, write one key, then call RefreshWidget. This one stores IsOn as "True" or "False"
        /// under Main.
        /// </summary>
        private void CanMoveToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("CanMove", CanMoveToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// DragMove is called only while the left button is down, because WPF's DragMove throws
        /// otherwise. It is not called at all when BetterTouchSupport is on. Any mouse-down
        /// reaching the window also clears keyboard focus.
        /// </summary>
        private void WidgetCustomizeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport)
            {
                DragMove();
            }
            Keyboard.ClearFocus();
        }

        private void VisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Visible", VisibleToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Clamps and saves the widget width. A value below Minimum, or NaN, becomes Minimum. NaN
        /// needs its own test because NaN &lt; Minimum is false.
        /// </summary>
        private void WidgetWidthNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                // Value.ToString uses the current culture. In a culture with a comma decimal
                // separator, a fractional value contains a comma and is cut to its whole part:
                // 300.5 prints as "300,5", Split keeps "300", and the box is set to 300. With a
                // period separator this branch never runs.
                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                // Written as current-culture text, which double.Parse in InitializeCustomization
                // reads back in the same culture.
                widgetConfig.Write("Width", WidgetWidthNumberBox.Value.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Same clamp and comma truncation as the width handler, saved as Height under Main.
        /// </summary>
        private void WidgetHeightNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Height", WidgetHeightNumberBox.Value.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Saves the picked color as an #AARRGGBB string under Appearance/Background.
        /// </summary>
        private void BackgroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Background", BackgroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Same clamp and truncation as the size boxes, saved as CornerRadius under Appearance;
        /// loading defaults to 25.
        /// </summary>
        private void BgCornerRadiusNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("CornerRadius", BgCornerRadiusNumberBox.Value.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Centers the open widget horizontally in the work area of its display and keeps its top
        /// edge. Example: work area X 0 and width 1920 with a widget width of 300 gives 0 + (960 -
        /// 150) = 810. Nothing is written to the INI here; the move goes through SetPosition.
        /// </summary>
        private void CenterPositionX_Click(object sender, RoutedEventArgs e)
        {
            foreach (var win in Application.Current.Windows
            .OfType<WeatherWidget>()
            .ToList())
            {
                if (win.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(win);
                    win.SetPosition(WorkingArea.X + ((WorkingArea.Width / 2) - ((int)win.Width / 2)), (int)win.Top);
                }
            }
        }

        /// <summary>
        /// Vertical counterpart: keeps the left edge and centers on the work-area height. For
        /// example, Y 0 and height 1040 with a widget height of 150 gives 520 - 75 = 445.
        /// </summary>
        private void CenterPositionY_Click(object sender, RoutedEventArgs e)
        {
            foreach (var win in Application.Current.Windows
            .OfType<WeatherWidget>()
            .ToList())
            {
                if (win.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(win);
                    win.SetPosition((int)win.Left, WorkingArea.Y + ((WorkingArea.Height / 2) - ((int)win.Height / 2)));
                }
            }
        }

        private void SetPositionButton_Click(object sender, RoutedEventArgs e)
        {
            SetPositionWindow setPositionWindow = new SetPositionWindow(ID);
        }

        /// <summary>
        /// IsChecked is a bool?, and its ToString gives "True" or "False" when a value is set.
        /// </summary>
        private void AlwaysTopCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("AlwaysTop", AlwaysTopCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
            }
        }

        private void UnclickableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Unclickable", UnclickableCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// A layout change writes Forecast, then reruns InitializeCustomization so every appearance
        /// control reloads under the new key prefixes and defaults. CanSetValues is false during
        /// that reload, so Forecast is the only key this change writes. RefreshWidget runs
        /// afterwards, once the new index is saved.
        /// </summary>
        private void WeatherForecastRadioButtons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Forecast", WeatherForecastRadioButtons.SelectedIndex.ToString(), "Preferences");
                InitializeCustomization();
                RefreshWidget();
            }
        }

        /// <summary>
        /// Opens the city dialog. Any exception from showing it is discarded.
        /// </summary>
        private async void SetCityButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await AddCityContentDialog.ShowAsync();
            }
            catch { }
        }

        /// <summary>
        /// Hides every layout-specific panel, then shows the ones for the selected index and sets
        /// the key prefixes and default sizes. Index 0 shows current weather with its description,
        /// temperature 48 and bold. Index 1 shows the 24-hour view with time, temperature 12 and
        /// normal. Indices 2 to 4 leave all four panels hidden and keep the earlier prefixes and
        /// defaults.
        /// </summary>
        private void UpdateCustomizationForSelectedForecast()
        {
            CurrentWeatherStackPanel.Visibility = Visibility.Collapsed;
            Hours24WeatherStackPanel.Visibility = Visibility.Collapsed;
            WeatherDescriptionBorder.Visibility = Visibility.Collapsed;
            TimeBorder.Visibility = Visibility.Collapsed;
            switch (WeatherForecastRadioButtons.SelectedIndex)
            {
                case 0:
                    CurrentWeatherStackPanel.Visibility = Visibility.Visible;
                    WeatherDescriptionBorder.Visibility = Visibility.Visible;
                    TemperatureKey = "CurrentTemperature";
                    WeatherDescriptionKey = "CurrentDescription";
                    CityKey = "CurrentCity";
                    TemperatureDefaultFontSize = 48;
                    CityDefaultFontSize = 16;
                    WeatherDescriptionDefaultFontSize = 16;
                    TemperatureDefaultFontWeight = "Bold";
                    break;
                case 1:
                    Hours24WeatherStackPanel.Visibility = Visibility.Visible;
                    TimeBorder.Visibility = Visibility.Visible;
                    TemperatureKey = "Hours24Temperature";
                    TimeKey = "Hours24Time";
                    CityKey = "Hours24City";
                    TemperatureDefaultFontSize = 12;
                    CityDefaultFontSize = 16;
                    TimeDefaultFontSize = 12;
                    TemperatureDefaultFontWeight = "Normal";
                    break;
                case 2:
                case 3:
                case 4:
                    break;
            }
        }

        /// <summary>
        /// Checks the typed city against OpenWeatherMap, then locks the button for 15 seconds
        /// whatever the result. Index 0 calls the current-weather endpoint and reads the top-level
        /// name. Index 1 calls the forecast endpoint and reads city.name. The returned name
        /// replaces the text box, so the stored spelling is the API's. Any failure, such as a
        /// non-success status that GetStringAsync raises as an exception, sets Error. Layouts 2 to
        /// 4 send no request and count as valid.
        /// </summary>
        private async void AddCityContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            try
            {
                if (CanSetValues)
                {
                    bool Error = false;
                    using HttpClient httpClient = new HttpClient();

                    // Shown without await, so the request runs while the dialog is open. Hide
                    // below closes it once the request has finished or failed.
                    LoadingContentDialog.ShowAsync();

                    try
                    {
                        var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                        int Forecast = Convert.ToInt32(widgetConfig.KeyExists("Forecast", "Preferences") ? widgetConfig.Read("Forecast", "Preferences") : "0"); // Preference - default Current Weather

                        switch (Forecast)
                        {
                            case 0:
                                // The typed city goes into the q parameter with metric units. The
                                // key comes from the FENLEZA_WEATHER_API_KEY environment variable
                                // when that variable is set.
                                dynamic normal = JObject.Parse(await httpClient.GetStringAsync(new Uri("https://api.openweathermap.org/data/2.5/weather?q=" + SetCityTextBox.Text + "&units=metric&appid=" + (Environment.GetEnvironmentVariable("FENLEZA_WEATHER_API_KEY") ?? "YOUR_OPENWEATHERMAP_API_KEY"))));
                                SetCityTextBox.Text = Convert.ToString(normal["name"]);
                                widgetConfig.Write("City", SetCityTextBox.Text, "Preferences");
                                break;
                            case 1:
                                dynamic hours = JObject.Parse(await httpClient.GetStringAsync(new Uri("https://api.openweathermap.org/data/2.5/forecast?q=" + SetCityTextBox.Text + "&units=metric&appid=" + (Environment.GetEnvironmentVariable("FENLEZA_WEATHER_API_KEY") ?? "YOUR_OPENWEATHERMAP_API_KEY"))));
                                SetCityTextBox.Text = Convert.ToString(hours["city"]["name"]);
                                widgetConfig.Write("City", SetCityTextBox.Text, "Preferences");
                                break;
                            case 2:
                            case 3:
                            case 4:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        Error = true;
                    }

                    LoadingContentDialog.Hide();

                    // Cooldown: the timer lambda captures Seconds and counts it down. Starting
                    // from 15, the ticks show 14, 13 and so on down to 1. The fifteenth tick,
                    // about 15 seconds in, restores the button as "Load City" and stops the timer.
                    int Seconds = 15;

                    SetCityButton.Content = "Set City (Timeout " + Seconds.ToString() + " seconds)";
                    SetCityButton.IsEnabled = false;

                    var timer = new System.Timers.Timer();
                    timer.Interval = 1000;
                    timer.Elapsed += new System.Timers.ElapsedEventHandler((_sender, _args) =>
                    {
                        // Elapsed runs on a thread-pool thread, so the button is updated through
                        // the dispatcher. The decrement happens there too, which keeps every
                        // change to Seconds on one thread.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (--Seconds == 0)
                            {
                                SetCityButton.Content = "Load City";
                                SetCityButton.IsEnabled = true;
                                timer.Stop();
                            }
                            else
                            {
                                SetCityButton.Content = "Set City (Timeout " + Seconds.ToString() + " seconds)";
                            }
                        }));
                    });
                    timer.Start();

                    // On error, a new dialog is built with a background chosen from the current
                    // theme. On success, City is written (for layouts 2 to 4 this is the first
                    // write), the current-city label is updated and the widget is refreshed before
                    // the confirmation dialog appears.
                    if (Error)
                    {
                        ContentDialog errorContentDialog = new ContentDialog()
                        {
                            Background = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? Brushes.White : new SolidColorBrush(Color.FromRgb(40, 40, 40)),
                            Title = "City isn't valid",
                            Content = "If you see this message every time, the API servers may not work. Please try again later.",
                            CloseButtonText = "Cancel",
                            DefaultButton = ContentDialogButton.Primary,
                            CornerRadius = new CornerRadius(20)
                        };
                        await errorContentDialog.ShowAsync();
                    }
                    else
                    {
                        var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                        CityCurrentTextBlock.Text = SetCityTextBox.Text;
                        widgetConfig.Write("City", SetCityTextBox.Text, "Preferences");
                        RefreshWidget();
                        await ValidContentDialog.ShowAsync();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Stored under Preferences, the section InitializeCustomization reads it from.
        /// </summary>
        private void Hours24ScrollVisibleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Hours24ScrollVisible", Hours24ScrollVisibleCheckBox.IsChecked.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Same clamp and truncation as the other boxes, saved as CurrentWeatherIconSize; loading
        /// defaults to 63.
        /// </summary>
        private void CurrentWeatherIconNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("CurrentWeatherIconSize", CurrentWeatherIconNumberBox.Value.ToString(), "Preferences");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Same as the current-weather icon handler, for the 24-hour icons; loading defaults to 25.
        /// </summary>
        private void Hours24WeatherIconNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Hours24WeatherIconSize", Hours24WeatherIconNumberBox.Value.ToString(), "Preferences");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Saved under TimeKey + "FontSize", which is Hours24TimeFontSize in layout 1.
        /// </summary>
        private void TimeFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TimeKey + "FontSize", TimeFontSizeNumberBox.Value.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Saved under TimeKey + "Foreground" in #AARRGGBB form.
        /// </summary>
        private void TimeForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TimeKey + "Foreground", TimeForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// The selected item's content is a FontFamily, whose ToString gives the family name. In
        /// layout 1, choosing Segoe UI Variable Display saves that name under Hours24TimeFont.
        /// </summary>
        private void TimeFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                var comboBoxItem = TimeFontFamilyComboBox.SelectedValue as ComboBoxItem;
                widgetConfig.Write(TimeKey + "Font", comboBoxItem.Content.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// SelectedValue here is the ComboBoxItem itself, and its ToString reads
        /// "System.Windows.Controls.ComboBoxItem: Bold". Removing the type prefix stores just
        /// "Bold", the form InitializeCustomization puts back into Text.
        /// </summary>
        private void TimeFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TimeKey + "FontWeight", TimeFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// The style is saved the same way, leaving a bare value such as "Normal".
        /// </summary>
        private void TimeFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TimeKey + "FontStyle", TimeFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Uses WeatherDescriptionKey, so in layout 0 the key is CurrentDescriptionFontSize, and
        /// loading defaults to 16.
        /// </summary>
        private void WeatherDescriptionFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(WeatherDescriptionKey + "FontSize", WeatherDescriptionFontSizeNumberBox.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Saved under WeatherDescriptionKey + "Foreground" as an #AARRGGBB string.
        /// </summary>
        private void WeatherDescriptionForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(WeatherDescriptionKey + "Foreground", WeatherDescriptionForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Saves the family name from the item's FontFamily content, e.g. under
        /// CurrentDescriptionFont.
        /// </summary>
        private void WeatherDescriptionFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                var comboBoxItem = WeatherDescriptionFontFamilyComboBox.SelectedValue as ComboBoxItem;
                widgetConfig.Write(WeatherDescriptionKey + "Font", comboBoxItem.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// The ComboBoxItem type prefix is removed, so only the weight name is stored.
        /// </summary>
        private void WeatherDescriptionFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(WeatherDescriptionKey + "FontWeight", WeatherDescriptionFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// The style name is stored without the type prefix, as the weight handler does.
        /// </summary>
        private void WeatherDescriptionFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(WeatherDescriptionKey + "FontStyle", WeatherDescriptionFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// CityKey yields CurrentCityFontSize or Hours24CityFontSize, and both layouts default to
        /// 16 when loading.
        /// </summary>
        private void CityFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(CityKey + "FontSize", CityFontSizeNumberBox.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Saved under CityKey + "Foreground" as an #AARRGGBB string.
        /// </summary>
        private void CityForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(CityKey + "Foreground", CityForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Saves the family name under CityKey + "Font", e.g. CurrentCityFont.
        /// </summary>
        private void CityFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                var comboBoxItem = CityFontFamilyComboBox.SelectedValue as ComboBoxItem;
                widgetConfig.Write(CityKey + "Font", comboBoxItem.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Stores the selected index as text, e.g. "1", which InitializeCustomization reads back
        /// with Convert.ToInt32.
        /// </summary>
        private void TemperatureUnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("Unit", TemperatureUnitComboBox.SelectedIndex.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Preferences");
                RefreshWidget();

            }
        }

        /// <summary>
        /// Stored as "True" or "False" under Preferences; loading defaults to true.
        /// </summary>
        private void WeatherIconVisibleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("WeatherIconVisible", WeatherIconVisibleCheckBox.IsChecked.ToString(), "Preferences");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Stored under Preferences; loading defaults to true.
        /// </summary>
        private void DescriptionVisibleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("DescriptionVisible", DescriptionVisibleCheckBox.IsChecked.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stored under Preferences; loading defaults to true.
        /// </summary>
        private void CityVisibleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("CityVisible", CityVisibleCheckBox.IsChecked.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stored under Preferences; loading defaults to false.
        /// </summary>
        private void CenterVerticallyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("CenterVertically", CenterVerticallyCheckBox.IsChecked.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stored under Preferences; loading defaults to false.
        /// </summary>
        private void UnitVisibleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write("UnitVisible", UnitVisibleCheckBox.IsChecked.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// The prefix is removed so the INI holds a bare weight name, which loading defaults to
        /// Normal.
        /// </summary>
        private void CityFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(CityKey + "FontWeight", CityFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// The prefix is removed so the INI holds a bare style name, which loading defaults to
        /// Normal.
        /// </summary>
        private void CityFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(CityKey + "FontStyle", CityFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Saved under TemperatureKey + "FontSize", so the layout chosen when the window loaded
        /// decides whether the current or the 24-hour size changes.
        /// </summary>
        private void TemperatureFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }

                if (sender.Value.ToString().Contains(","))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); //i have no f idea why .net can't let this set to a double as decimal isn't allowed on this thing
                }
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TemperatureKey + "FontSize", TemperatureFontSizeNumberBox.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Saved under TemperatureKey + "Foreground"; loading defaults to opaque white, #FFFFFFFF.
        /// </summary>
        private void TemperatureForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TemperatureKey + "Foreground", TemperatureForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Saves the family name from the item's FontFamily content under TemperatureKey + "Font".
        /// </summary>
        private void TemperatureFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                var comboBoxItem = TemperatureFontFamilyComboBox.SelectedValue as ComboBoxItem;
                widgetConfig.Write(TemperatureKey + "Font", comboBoxItem.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// The stored weight is read back into Text by InitializeCustomization, whose default
        /// depends on the layout.
        /// </summary>
        private void TemperatureFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TemperatureKey + "FontWeight", TemperatureFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }

        /// <summary>
        /// The stored style is read back the same way; loading defaults to Normal.
        /// </summary>
        private void TemperatureFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                var widgetConfig = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                widgetConfig.Write(TemperatureKey + "FontStyle", TemperatureFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
    }
}
