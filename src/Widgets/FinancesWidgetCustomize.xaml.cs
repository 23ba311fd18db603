/*
 * Settings window for one finances widget, picked out by ID. It loads that widget's ini file into
 * the controls, and each control handler writes its new value back and tells every open
 * FinancesWidget with the same ID to reload. CanSetValues stays false while the controls are being
 * filled, so handler writes happen only for edits made after loading. A 50 ms timer switches to
 * the UI thread to reread touch and accent settings and to restyle the window when the app theme
 * changes; closing the window stops it. New symbols are checked with the quotes service before
 * they are added to the '|'-separated Symbols list, and removing one edits that same list.
 */
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using MicaWPF.Controls;
using Microsoft.CSharp.RuntimeBinder;
using ModernWpf;
using ModernWpf.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Text;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace FenleZa.Widgets
{
    /// <summary>
    /// Interaction logic for FinancesWidgetCustomize.xaml
    /// </summary>
    public partial class FinancesWidgetCustomize : MicaWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Gate for every settings handler. It is false while InitializeCustomization (and symbol
        /// removal) set control values, so those programmatic changes are not written back to the
        /// ini or sent to the widget.
        /// </summary>
        private bool CanSetValues = false;
        /// <summary>
        /// Read from settings.ini on each timer tick. When true, a mouse-down on the window no
        /// longer starts DragMove.
        /// </summary>
        private bool BetterTouchSupport = false;
        /// <summary>
        /// Theme that was applied most recently. The timer compares ThemeManager's actual theme
        /// with it and restyles only when they differ.
        /// </summary>
        private ApplicationTheme LastAppTheme;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed fires on a thread-pool thread and not on the UI
        /// thread.
        /// </summary>
        private Timer CheckAppTheme;
        /// <summary>
        /// The roaming application data folder with a trailing backslash, so the relative FenleZa
        /// paths below can be appended straight to it.
        /// </summary>
        string AppDataURL = Environment.GetEnvironmentVariable("appdata") + @"\";
        /// <summary>
        /// Backing field for BlackWhiteBackground. Set only through the property so bindings get
        /// notified.
        /// </summary>
        private Brush _BlackWhiteBackground;
        /// <summary>
        /// Backing field for ShadowOpacity. Like the brush, it is set through its property so
        /// PropertyChanged fires.
        /// </summary>
        private float _ShadowOpacity;

        /// <summary>
        /// Identifies the widget. It builds the ini file name widget_&lt;ID&gt;.ini and selects
        /// which FinancesWidget windows and AllWidgets entries this window acts on.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Used only on close, to find this widget's entry in AllWidgets and write it back.
        /// </summary>
        private MainWindow ParentMainWindow { get; set; }
        // Constructor
        public FinancesWidgetCustomize(MainWindow ParentMainWindow, string ID)
        {
            // Theme setup waits until the content has rendered, so the named controls and the
            // window handle exist when colors and WindowChrome are applied.
            ContentRendered += (sender, e) => { InitializeTheme(); };
            // Set before InitializeComponent so the XAML bindings to BlackWhiteBackground and
            // ShadowOpacity resolve against this window from the start.
            DataContext = this;
            // ID must be set before InitializeCustomization, which builds the ini path from it.
            this.ID = ID;
            this.ParentMainWindow = ParentMainWindow;
            // Creates the named controls that InitializeCustomization fills. Any handler the
            // controls raise while being filled returns early because CanSetValues is still false.
            InitializeComponent();
            // Loads stored values into the controls and sets CanSetValues to true when done.
            InitializeCustomization();

            // Watch for Theme Change
            CheckAppTheme = new Timer();
            CheckAppTheme.Interval = 50; // 50ms
            // Each tick reads settings.ini and checks the theme, about twenty times a second for
            // as long as the window is open.
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            // Runs until Window_Closed stops it.
            CheckAppTheme.Start();
        }
        // Functions
        private void InitializeTheme()
        {
            // Check AppTheme
            ThemeManager themeManager = ThemeManager.Current;

            // Windows Theme
            if (themeManager.ActualApplicationTheme == ApplicationTheme.Dark)
            {
                // Applies MicaWPF's dark colors to the window, the scroll viewer and the title
                // text.
                this.SetWindowColors(MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                // Gray with alpha 30 of 255, about 12% opacity, so the Mica backdrop shows through
                // in dark mode.
                BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                ShadowOpacity = 0.7f;
            }
            else
            {
                // Light theme: a plain white surface and a lighter shadow of 0.3 instead of 0.7.
                this.SetWindowColors(MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
                BlackWhiteBackground = Brushes.White;
                ShadowOpacity = 0.3f;
            }
            // Recording the theme here means the timer finds no change and leaves the window alone
            // until the system theme actually switches.
            LastAppTheme = themeManager.ActualApplicationTheme;


            // Set ModernWpf.ThemeManager Theme to Dark/Light
            BgCornerRadiusNumberBox.SetEleTheme();
            FinancesDifferenceFontSizeNumberBox.SetEleTheme();
            FinancesNameFontSizeNumberBox.SetEleTheme();
            FinancesShortNameFontSizeNumberBox.SetEleTheme();
            FinancesValueFontSizeNumberBox.SetEleTheme();
            WidgetHeightNumberBox.SetEleTheme();
            WidgetWidthNumberBox.SetEleTheme();

            // The top 20 pixels act as a caption for dragging, the 5-pixel edge resizes the
            // window, and a glass thickness of -1 extends the frame over the whole window. The
            // timer sets the same chrome again after a theme switch.
            System.Windows.Shell.WindowChrome.SetWindowChrome(this, new System.Windows.Shell.WindowChrome
            {
                CaptionHeight = 20,
                ResizeBorderThickness = new Thickness(5),
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(-1),
                UseAeroCaptionButtons = true
            });
        }
        /// <summary>
        /// Fills every control from the widget's ini file and uses a built-in default for any key
        /// that is missing. Because CanSetValues is still false, the change handlers these
        /// assignments trigger do nothing.
        /// </summary>
        private void InitializeCustomization()
        {
            // Every handler rebuilds this same %APPDATA%\FenleZa\Widgets\widget_<ID>.ini path,
            // so a change to its form must be made everywhere it appears.
            IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

            // The title shows the widget's stored Name with " - Customize" appended.
            TitleTextBlock.Text = ini.Read("Name", "Main") + " - Customize";

            // Booleans are stored as "True"/"False" by the handlers, and bool.Parse ignores case,
            // so both the stored values and the lowercase defaults parse.
            CanMoveToggleSwitch.IsOn = bool.Parse(ini.KeyExists("CanMove", "Main") ? ini.Read("CanMove", "Main") : "true");
            VisibleToggleSwitch.IsOn = bool.Parse(ini.KeyExists("Visible", "Main") ? ini.Read("Visible", "Main") : "true");

            // Sizes are parsed in the current culture, which is the same culture Value.ToString()
            // used when the handlers wrote them. A missing key gives a 300 by 150 widget.
            WidgetWidthNumberBox.Value = double.Parse(ini.KeyExists("Width", "Main") ? ini.Read("Width", "Main") : "300");
            WidgetHeightNumberBox.Value = double.Parse(ini.KeyExists("Height", "Main") ? ini.Read("Height", "Main") : "150");
            // Both checkboxes default to unchecked when the key is absent.
            AlwaysTopCheckBox.IsChecked = bool.Parse(ini.KeyExists("AlwaysTop", "Main") ? ini.Read("AlwaysTop", "Main") : "false");
            UnclickableCheckBox.IsChecked = bool.Parse(ini.KeyExists("Unclickable", "Main") ? ini.Read("Unclickable", "Main") : "false");

            // The first time a widget is opened, a default list of four entries is written before
            // the list is read, so Symbols exists from then on.
            if (!ini.KeyExists("Symbols", "Preferences"))
            {
                ini.Write("Symbols", "AAPL (Apple Inc.)|TSLA (Tesla Inc.)|ETH/USDT (ETH/USDT)|BTC/USDT (BTC/USDT)", "Preferences");

                // Entries are separated by '|'. Each one is shown as a plain string item in the
                // form "SYMBOL (name)".
                string[] Symbols = ini.Read("Symbols", "Preferences").Split('|');

                foreach (string Symbol in Symbols)
                {
                    SymbolComboBox.Items.Add(Symbol);
                }
            }
            else
            {
                // Same loading as above, applied to the list already stored.
                string[] Symbols = ini.Read("Symbols", "Preferences").Split('|');

                foreach (string Symbol in Symbols)
                {
                    SymbolComboBox.Items.Add(Symbol);
                }
            }

            // Setting Text selects the item whose text matches the stored Symbol, or the first
            // default entry if none is stored.
            SymbolComboBox.Text = ini.KeyExists("Symbol", "Preferences") ? ini.Read("Symbol", "Preferences") : "AAPL (Apple Inc.)";

            // Colors are stored as Color.ToString() text ("#AARRGGBB") and parsed back with
            // ColorConverter. The default is black with alpha 60, about 24% opaque.
            BackgroundColorPicker.SelectedColor = ini.KeyExists("Background", "Appearance") ? (Color)ColorConverter.ConvertFromString(ini.Read("Background", "Appearance")) : Color.FromArgb(60, 0, 0, 0);
            // The widget background corner radius defaults to 25.
            BgCornerRadiusNumberBox.Value = double.Parse(ini.KeyExists("CornerRadius", "Appearance") ? ini.Read("CornerRadius", "Appearance") : "25");

            // Emptied first so each of the four font lists holds exactly one item per installed
            // font.
            FinancesValueFontFamilyComboBox.Items.Clear();
            FinancesDifferenceFontFamilyComboBox.Items.Clear();
            FinancesNameFontFamilyComboBox.Items.Clear();
            FinancesShortNameFontFamilyComboBox.Items.Clear();

            // The fonts installed on the system are enumerated through System.Drawing and turned
            // into WPF FontFamily objects by name.
            InstalledFontCollection installedFonts = new();
            foreach (System.Drawing.FontFamily font in installedFonts.Families)
            {
                FontFamily fontFamily = new(font.Name);

                // Each combo box gets its own ComboBoxItem, because a WPF element can belong to
                // only one ItemsControl. Setting the item's FontFamily draws each name in its own
                // typeface.
                ComboBoxItem valueItem = new();
                valueItem.FontFamily = fontFamily;
                // Content is the FontFamily itself. Its text is the family name, which is what
                // Text matches against below and what the font handlers write back.
                valueItem.Content = fontFamily;

                FinancesValueFontFamilyComboBox.Items.Add(valueItem);

                ComboBoxItem differenceItem = new();
                differenceItem.FontFamily = fontFamily;
                differenceItem.Content = fontFamily;

                FinancesDifferenceFontFamilyComboBox.Items.Add(differenceItem);

                ComboBoxItem nameItem = new();
                nameItem.FontFamily = fontFamily;
                nameItem.Content = fontFamily;

                FinancesNameFontFamilyComboBox.Items.Add(nameItem);

                ComboBoxItem shortNameItem = new();
                shortNameItem.FontFamily = fontFamily;
                shortNameItem.Content = fontFamily;

                FinancesShortNameFontFamilyComboBox.Items.Add(shortNameItem);
            }

            // A stored name that matches no installed font leaves that combo box with no
            // selection.
            FinancesValueFontFamilyComboBox.Text = ini.KeyExists("FinancesValueFont", "Appearance") ? ini.Read("FinancesValueFont", "Appearance") : "Segoe UI Variable Display";
            FinancesDifferenceFontFamilyComboBox.Text = ini.KeyExists("FinancesDifferenceFont", "Appearance") ? ini.Read("FinancesDifferenceFont", "Appearance") : "Segoe UI Variable Display";
            FinancesNameFontFamilyComboBox.Text = ini.KeyExists("FinancesNameFont", "Appearance") ? ini.Read("FinancesNameFont", "Appearance") : "Segoe UI Variable Display";
            FinancesShortNameFontFamilyComboBox.Text = ini.KeyExists("FinancesShortNameFont", "Appearance") ? ini.Read("FinancesShortNameFont", "Appearance") : "Segoe UI Variable Display";

            // Style and weight are stored as the bare text of the chosen XAML item, such as
            // "Normal" or "Bold", and Text selects the item with that text.
            FinancesValueFontStyleComboBox.Text = ini.KeyExists("FinancesValueFontStyle", "Appearance") ? ini.Read("FinancesValueFontStyle", "Appearance") : "Normal";
            FinancesValueFontWeightComboBox.Text = ini.KeyExists("FinancesValueFontWeight", "Appearance") ? ini.Read("FinancesValueFontWeight", "Appearance") : "Bold";
            // The value line defaults to 24 bold white. The difference and name lines default to
            // 18 light gray 195, and the short name to 24 bold white.
            FinancesValueFontSizeNumberBox.Value = double.Parse(ini.KeyExists("FinancesValueFontSize", "Appearance") ? ini.Read("FinancesValueFontSize", "Appearance") : "24");
            FinancesValueForegroundColorPicker.SelectedColor = ini.KeyExists("FinancesValueForeground", "Appearance") ? (Color)ColorConverter.ConvertFromString(ini.Read("FinancesValueForeground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);

            FinancesDifferenceFontStyleComboBox.Text = ini.KeyExists("FinancesDifferenceFontStyle", "Appearance") ? ini.Read("FinancesDifferenceFontStyle", "Appearance") : "Normal";
            FinancesDifferenceFontWeightComboBox.Text = ini.KeyExists("FinancesDifferenceFontWeight", "Appearance") ? ini.Read("FinancesDifferenceFontWeight", "Appearance") : "Light";
            FinancesDifferenceFontSizeNumberBox.Value = double.Parse(ini.KeyExists("FinancesDifferenceFontSize", "Appearance") ? ini.Read("FinancesDifferenceFontSize", "Appearance") : "18");
            FinancesDifferenceForegroundColorPicker.SelectedColor = ini.KeyExists("FinancesDifferenceForeground", "Appearance") ? (Color)ColorConverter.ConvertFromString(ini.Read("FinancesDifferenceForeground", "Appearance")) : Color.FromArgb(255, 195, 195, 195);

            FinancesNameFontStyleComboBox.Text = ini.KeyExists("FinancesNameFontStyle", "Appearance") ? ini.Read("FinancesNameFontStyle", "Appearance") : "Normal";
            FinancesNameFontWeightComboBox.Text = ini.KeyExists("FinancesNameFontWeight", "Appearance") ? ini.Read("FinancesNameFontWeight", "Appearance") : "Light";
            FinancesNameFontSizeNumberBox.Value = double.Parse(ini.KeyExists("FinancesNameFontSize", "Appearance") ? ini.Read("FinancesNameFontSize", "Appearance") : "18");
            FinancesNameForegroundColorPicker.SelectedColor = ini.KeyExists("FinancesNameForeground", "Appearance") ? (Color)ColorConverter.ConvertFromString(ini.Read("FinancesNameForeground", "Appearance")) : Color.FromArgb(255, 195, 195, 195);

            FinancesShortNameFontStyleComboBox.Text = ini.KeyExists("FinancesShortNameFontStyle", "Appearance") ? ini.Read("FinancesShortNameFontStyle", "Appearance") : "Normal";
            FinancesShortNameFontWeightComboBox.Text = ini.KeyExists("FinancesShortNameFontWeight", "Appearance") ? ini.Read("FinancesShortNameFontWeight", "Appearance") : "Bold";
            FinancesShortNameFontSizeNumberBox.Value = double.Parse(ini.KeyExists("FinancesShortNameFontSize", "Appearance") ? ini.Read("FinancesShortNameFontSize", "Appearance") : "24");
            FinancesShortNameForegroundColorPicker.SelectedColor = ini.KeyExists("FinancesShortNameForeground", "Appearance") ? (Color)ColorConverter.ConvertFromString(ini.Read("FinancesShortNameForeground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);

            // From here on, every control change is treated as an edit: it is saved and pushed to
            // the widget.
            CanSetValues = true;
        }
        /// <summary>
        /// Asks each open FinancesWidget with this ID to re-run InitializeWidget, which applies
        /// whatever the handlers just wrote to the ini. ToList takes a snapshot of the window
        /// collection before it is walked.
        /// </summary>
        private void RefreshWidget()
        {
            foreach (FinancesWidget win in Application.Current.Windows.OfType<FinancesWidget>().ToList())
            {
                if (win.ID == ID)
                {
                    win.InitializeWidget();
                }
            }
        }
        /// <summary>
        /// Every tick is queued onto the UI thread, because the work touches controls and
        /// ThemeManager, which belong to the Dispatcher's thread.
        /// </summary>
        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The app-wide settings file is reread on each tick, so changes to
                // BetterTouchSupport and to the accent color setting apply within about 50 ms.
                IniFile ini = new(AppDataURL + @"FenleZa/settings.ini");
                BetterTouchSupport = bool.Parse(ini.KeyExists("BetterTouchSupport", "Preferences") ? ini.Read("BetterTouchSupport", "Preferences") : "false");

                // Check AppTheme
                ThemeManager themeManager = ThemeManager.Current;
                // Restyling runs only when the theme differs from LastAppTheme, so a theme switch
                // is handled once and not on every tick.
                if (themeManager.ActualApplicationTheme != LastAppTheme)
                {
                    // Windows Theme
                    if (themeManager.ActualApplicationTheme == ApplicationTheme.Dark)
                    {
                        this.SetWindowColors(MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                        BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                        ShadowOpacity = 0.7f;

                        // Child Windows Theme
                        BackgroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        // In dark mode the dropdown, tab and header of the background color picker
                        // get gray 30, with white text.
                        BackgroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderForeground = Brushes.White;
                        BackgroundColorPicker.TabForeground = Brushes.White;

                        // The value color picker gets the same dark styling as the background
                        // picker.
                        FinancesValueForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        FinancesValueForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        FinancesValueForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        FinancesValueForegroundColorPicker.HeaderForeground = Brushes.White;
                        FinancesValueForegroundColorPicker.TabForeground = Brushes.White;

                        // Dialogs use gray 40, a shade lighter than the pickers. The error dialogs
                        // built in AddSymbolContentDialog_PrimaryButtonClick use the same value.
                        AddSymbolContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                        LoadingContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                        ValidContentDialog.Background = new SolidColorBrush(Color.FromRgb(40, 40, 40));
                    }
                    else
                    {
                        // Light mode mirrors the dark branch, with white backgrounds and black
                        // text on the pickers and dialogs.
                        this.SetWindowColors(MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
                        BlackWhiteBackground = Brushes.White;
                        ShadowOpacity = 0.3f;

                        // Child Windows Theme
                        BackgroundColorPicker.DropDownBackground = Brushes.White;
                        BackgroundColorPicker.TabBackground = Brushes.White;
                        BackgroundColorPicker.HeaderBackground = Brushes.White;
                        BackgroundColorPicker.HeaderForeground = Brushes.Black;
                        BackgroundColorPicker.TabForeground = Brushes.Black;

                        FinancesValueForegroundColorPicker.DropDownBackground = Brushes.White;
                        FinancesValueForegroundColorPicker.TabBackground = Brushes.White;
                        FinancesValueForegroundColorPicker.HeaderBackground = Brushes.White;
                        FinancesValueForegroundColorPicker.HeaderForeground = Brushes.Black;
                        FinancesValueForegroundColorPicker.TabForeground = Brushes.Black;

                        AddSymbolContentDialog.Background = Brushes.White;
                        LoadingContentDialog.Background = Brushes.White;
                        ValidContentDialog.Background = Brushes.White;
                    }
                    // Stored after restyling so the next tick finds no difference.
                    LastAppTheme = themeManager.ActualApplicationTheme;

                    // Set ModernWpf.ThemeManager Theme to Dark/Light
                    BgCornerRadiusNumberBox.SetEleTheme();
                    FinancesDifferenceFontSizeNumberBox.SetEleTheme();
                    FinancesNameFontSizeNumberBox.SetEleTheme();
                    FinancesShortNameFontSizeNumberBox.SetEleTheme();
                    FinancesValueFontSizeNumberBox.SetEleTheme();
                    WidgetHeightNumberBox.SetEleTheme();
                    WidgetWidthNumberBox.SetEleTheme();
                    // The WindowChrome is applied again with the same settings used by
                    // InitializeTheme.
                    System.Windows.Shell.WindowChrome.SetWindowChrome(this, new System.Windows.Shell.WindowChrome
                    {
                        CaptionHeight = 20,
                        ResizeBorderThickness = new Thickness(5),
                        CornerRadius = new CornerRadius(0),
                        GlassFrameThickness = new Thickness(-1),
                        UseAeroCaptionButtons = true
                    });
                }

                // Accent Color
                if (bool.Parse(ini.KeyExists("UseSystemAccentColor", "Appearance") ? ini.Read("UseSystemAccentColor", "Appearance") : "true"))
                {
                    // When UseSystemAccentColor is missing or true, the system accent color is
                    // copied into ThemeManager on every tick, so a change made in the system
                    // settings shows up without a restart.
                    ThemeManager.Current.AccentColor = FenleZa.Utility.MoreUtilities.GetSystemAccentColor();
                }
            }));
        }
        // On Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property. The handler is copied to a local first,
        /// so a subscriber removed between the null check and the call cannot leave a null delegate
        /// to invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Theme
        public Brush BlackWhiteBackground
        {
            // Bound from XAML. It is replaced on each theme switch rather than edited in place, so
            // the binding sees a new value.
            get { return _BlackWhiteBackground; }
            // Every assignment notifies, even when the brush is the same one.
            set
            {
                _BlackWhiteBackground = value;
                OnPropertyChanged("BlackWhiteBackground");
            }
        }
        public float ShadowOpacity
        {
            // Bound from XAML: 0.7 for dark, 0.3 for light.
            get { return _ShadowOpacity; }
            set
            {
                _ShadowOpacity = value;
                OnPropertyChanged("ShadowOpacity");
            }
        }

        // Window
        private void Window_Closed(object sender, EventArgs e)
        {
            // Looks for the entry with this ID in the main window's widget list, marks it
            // configurable again, and stores it back at the same index i, so the list order stays
            // the same.
            for (int i = 0; i < ParentMainWindow.AllWidgets.Count; i++)
            {
                Utility.Widget widget = ParentMainWindow.AllWidgets[i];
                if (widget.ID == ID)
                {
                    widget.Name = ParentMainWindow.AllWidgets[i].Name;
                    // Allows the widget to be configured again now that its customize window is
                    // closing.
                    widget.CanConfig = true;

                    // The changed entry replaces the old one at index i.
                    ParentMainWindow.AllWidgets.RemoveAt(i);
                    ParentMainWindow.AllWidgets.Insert(i, widget);
                }
            }

            // Stop Theme Watch Timer
            CheckAppTheme.Stop();
        }
        // Controls
        private void CanMoveToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            // Each handler below follows the same order: check CanSetValues, write the new value
            // to widget_<ID>.ini, then call RefreshWidget so the widget reads what was just
            // written.
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

                ini.Write("CanMove", CanMoveToggleSwitch.IsOn.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// A press anywhere on the window background drags it, unless BetterTouchSupport is on.
        /// </summary>
        private void WidgetCustomizeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is down, since WPF throws when
            // DragMove runs without it.
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport) { DragMove(); }
            // Removes keyboard focus from whichever control had it.
            Keyboard.ClearFocus();
        }
        /// <summary>
        /// Writes the visibility flag as "True"/"False" under Main.
        /// </summary>
        private void VisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

                ini.Write("Visible", VisibleToggleSwitch.IsOn.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Size boxes clean up the value before saving it: a value below Minimum, or NaN from
        /// cleared text, is set to Minimum.
        /// </summary>
        private void FinancesValueFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }
                // When the current culture uses a comma as decimal separator, the fractional part
                // is dropped: 24.5 shows as "24,5", and double.Parse of "24" gives 24. Cultures
                // with a dot keep the fraction.
                if (sender.Value.ToString().Contains(','))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
                }

                // sender.Value is read after the cleanup above, so the cleaned number is what gets
                // written.
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesValueFontSize", sender.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Writes to the Width key under Main, the same key InitializeCustomization reads with a
        /// default of 300.
        /// </summary>
        private void WidgetWidthNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }
                if (sender.Value.ToString().Contains(','))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
                }

                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // WidgetWidthNumberBox is the sender here, so this is the same cleaned value.
                ini.Write("Width", WidgetWidthNumberBox.Value.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same cleanup as the width box, written to the Height key under Main.
        /// </summary>
        private void WidgetHeightNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }
                if (sender.Value.ToString().Contains(','))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
                }

                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("Height", WidgetHeightNumberBox.Value.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// SelectedColor is a nullable Color. Its text form "#AARRGGBB" is what
        /// InitializeCustomization parses back with ColorConverter.
        /// </summary>
        private void BackgroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("Background", BackgroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// The value text color is saved under Appearance.
        /// </summary>
        private void FinancesValueForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesValueForeground", FinancesValueForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// The font family name comes from the item's FontFamily content, the same text
        /// InitializeCustomization matches on load.
        /// </summary>
        private void FinancesValueFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                var selectedItem = FinancesValueFontFamilyComboBox.SelectedValue as ComboBoxItem;
                ini.Write("FinancesValueFont", selectedItem.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// WPF's ComboBoxItem.ToString() returns "System.Windows.Controls.ComboBoxItem: " followed
        /// by the content. Removing that prefix leaves just the text, such as "Bold".
        /// </summary>
        private void FinancesValueFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesValueFontWeight", FinancesValueFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same size cleanup as the other number boxes, written to CornerRadius under Appearance.
        /// </summary>
        private void BgCornerRadiusNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }
                if (sender.Value.ToString().Contains(','))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
                }

                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("CornerRadius", BgCornerRadiusNumberBox.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Stores the bare style text after the ComboBoxItem prefix is removed.
        /// </summary>
        private void FinancesValueFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesValueFontStyle", FinancesValueFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Saves the chosen symbol, reloads the widget settings, then asks the widget to fetch
        /// finances for the new symbol.
        /// </summary>
        private void SymbolComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

                // The write is skipped when the list is empty, but the refresh and update below
                // still run.
                if (SymbolComboBox.Items.Count != 0)
                {
                    // Symbol items are plain strings, so removing the ComboBoxItem prefix leaves
                    // the text unchanged for them.
                    ini.Write("Symbol", SymbolComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Preferences");
                }

                RefreshWidget();

                // UpdateFinances is called after RefreshWidget, so the fetch runs with the newly
                // saved symbol in place.
                foreach (FinancesWidget win in Application.Current.Windows.OfType<FinancesWidget>().ToList())
                {
                    if (win.ID == ID)
                    {
                        win.UpdateFinances();
                    }
                }
            }
        }
        /// <summary>
        /// Clears and focuses the input before the add dialog opens. Everything else happens in the
        /// dialog's primary button handler.
        /// </summary>
        private async void AddSymbolButton_Click(object sender, RoutedEventArgs e)
        {
            AddSymbolTextBox.Text = "";
            AddSymbolTextBox.Focus();

            await AddSymbolContentDialog.ShowAsync();
        }
        /// <summary>
        /// Normalizes the input, checks it with the quotes service, and on success adds "SYMBOL
        /// (name)" to the stored list and the combo box, selects it, and tells the widget to
        /// update.
        /// </summary>
        private async void AddSymbolContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs e)
        {
            // Spaces are removed and letters uppercased, so " eth / usdt" becomes "ETH/USDT" and
            // "abc" becomes "ABC".
            string Symbol = AddSymbolTextBox.Text.Replace(" ", "").ToUpper();

            // With empty input, nothing here runs.
            if (Symbol != "")
            {
                // The add dialog is hidden before the loading dialog opens. The loading dialog is
                // not awaited, so the request below runs while it is shown.
                AddSymbolContentDialog.Hide();
                LoadingContentDialog.ShowAsync();

                using HttpClient client = new();

                // A '/' marks a crypto pair, and anything else is checked as a stock symbol at the
                // quotes service's /stock endpoint. The reply counts as valid only when it carries
                // a "data" object, from which "fullName" is read. A reply that can't be had or read
                // leaves data empty, so the "Symbol isn't valid" dialog below is shown.
                if (!Symbol.Contains("/")) { dynamic data = new JObject();
                    // For input "abc", the request is FinancesApiUrl + "/stock?symbol=ABC".
                    try { data = JObject.Parse(await client.GetStringAsync(new Uri(ClientConfig.Instance.FinancesApiUrl + @"/stock?symbol=" + Symbol))); } catch (Exception) { }


                    if (data["data"] != null)
                    {
                        // The loading dialog closes before the confirmation dialog opens.
                        LoadingContentDialog.Hide();

                        // The list and selection below are not changed until the user closes the
                        // confirmation dialog.
                        await ValidContentDialog.ShowAsync();

                        IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                        // The entry is "SYMBOL (fullName)" with commas removed from the name: a
                        // fullName of "A, B" for "XYZ" gives "XYZ (A B)".
                        string companyName = Convert.ToString(data["data"]["fullName"]);
                        // The check is a substring test on the whole stored list. An entry whose
                        // text already appears there is not added again, but it is still selected
                        // below.
                        if (!ini.Read("Symbols", "Preferences").Contains(Symbol + " (" + companyName.Replace(",", "") + ")"))
                        {
                            // The new entry is appended after a '|', keeping the list format that
                            // InitializeCustomization splits.
                            ini.Write("Symbols", ini.Read("Symbols", "Preferences") + "|" + Symbol + " (" + companyName.Replace(",", "") + ")", "Preferences");

                            SymbolComboBox.Items.Add(Symbol + " (" + companyName.Replace(",", "") + ")");
                        }

                        // Setting Text selects the entry whether it was just added or already in
                        // the list.
                        SymbolComboBox.Text = Symbol + " (" + companyName.Replace(",", "") + ")";
                        AddSymbolTextBox.Text = "";

                        // Open widgets with this ID fetch data again after the selection changes.
                        foreach (FinancesWidget win in Application.Current.Windows.OfType<FinancesWidget>().ToList())
                        {
                            if (win.ID == ID)
                            {
                                win.UpdateFinances();
                            }
                        }
                    }
                    else
                    {
                        // On failure the input is cleared, and a dialog built here with the
                        // current theme's background offers to try again.
                        LoadingContentDialog.Hide();
                        AddSymbolTextBox.Text = "";

                        ContentDialog ErrorContentDialog = new()
                        {
                            Background = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? Brushes.White : new SolidColorBrush(Color.FromRgb(40, 40, 40)),
                            Title = "Symbol isn't valid",
                            Content = "If you see this message every time, the API servers may not work. Please try again later.",
                            CloseButtonText = "Cancel",
                            PrimaryButtonText = "Try Again",
                            DefaultButton = ContentDialogButton.Primary,
                            CornerRadius = new CornerRadius(20),
                        };

                        // "Try Again" closes the error dialog and reopens the add dialog, with the
                        // input already cleared.
                        ErrorContentDialog.PrimaryButtonClick += async (_sender, _e) =>
                        {
                            ErrorContentDialog.Hide();
                            await AddSymbolContentDialog.ShowAsync();
                        };

                        await ErrorContentDialog.ShowAsync();
                    }
                }
                else { dynamic data = new JObject();
                    // The whole exchange list is fetched once. The pair is then looked up in its
                    // "data" array.
                    try { data = JsonConvert.DeserializeObject(await client.GetStringAsync(new Uri(ClientConfig.Instance.FinancesApiUrl + @"/crypto?exchange=Binance"))); } catch (Exception) { }


                    // A pair that the exchange list doesn't hold is not valid either.
                    if (data["data"] != null && ((JArray)data["data"]).Any(cryptoCurrency => Convert.ToString(cryptoCurrency["symbol"]) == Symbol.Replace("/", "")))
                    {
                        // Each array element whose "symbol" matches runs the same add, select and
                        // update steps as the stock branch.
                        foreach (var cryptoCurrency in data["data"])
                        {
                            // Exchange symbols have no slash, so "ETH/USDT" is compared as
                            // "ETHUSDT".
                            if (Convert.ToString(cryptoCurrency["symbol"]) == Symbol.Replace("/", ""))
                            {
                                LoadingContentDialog.Hide();

                                await ValidContentDialog.ShowAsync();

                                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                                // Crypto pairs use the pair itself as the name, which gives
                                // entries like "ETH/USDT (ETH/USDT)", the same form as the default
                                // list.
                                string companyName = Symbol;
                                // The same substring duplicate test as in the stock branch.
                                if (!ini.Read("Symbols", "Preferences").Contains(Symbol + " (" + companyName + ")"))
                                {
                                    ini.Write("Symbols", ini.Read("Symbols", "Preferences") + "|" + Symbol + " (" + companyName + ")", "Preferences");

                                    SymbolComboBox.Items.Add(Symbol + " (" + companyName + ")");
                                }

                                SymbolComboBox.Text = Symbol + " (" + companyName + ")";
                                AddSymbolTextBox.Text = "";

                                foreach (FinancesWidget win in Application.Current.Windows.OfType<FinancesWidget>().ToList())
                                {
                                    if (win.ID == ID)
                                    {
                                        win.UpdateFinances();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same failure handling as the stock branch: the input is cleared and a
                        // retry dialog is shown.
                        LoadingContentDialog.Hide();
                        AddSymbolTextBox.Text = "";

                        ContentDialog ErrorContentDialog = new()
                        {
                            Background = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? Brushes.White : new SolidColorBrush(Color.FromRgb(40, 40, 40)),
                            Title = "Symbol isn't valid",
                            Content = "If you see this message every time, the API servers may not work. Please try again later.",
                            CloseButtonText = "Cancel",
                            PrimaryButtonText = "Try Again",
                            DefaultButton = ContentDialogButton.Primary,
                            CornerRadius = new CornerRadius(20),
                        };

                        ErrorContentDialog.PrimaryButtonClick += async (_sender, _e) =>
                        {
                            ErrorContentDialog.Hide();
                            await AddSymbolContentDialog.ShowAsync();
                        };

                        await ErrorContentDialog.ShowAsync();
                    }
                }
            }
        }
        /// <summary>
        /// Removes the selected symbol from the stored list and the combo box, then selects the
        /// first remaining item and saves it as Symbol.
        /// </summary>
        private void SymbolComboBoxRemoveSymbol_Click(object sender, RoutedEventArgs e)
        {
            // The last remaining symbol cannot be removed, so the list is never left empty.
            if (SymbolComboBox.Items.Count != 1)
            {
                // Turned off so that removing the item and changing SelectedIndex do not trigger
                // SymbolComboBox_SelectionChanged. This method writes Symbol and refreshes itself
                // further down.
                CanSetValues = false;
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

                // The entry is removed together with the '|' before it when one exists, so
                // removing "B" from "A|B|C" gives "A|C"; the first entry goes with the '|' after
                // it, so removing "A" gives "B|C".
                ini.Write("Symbols", ini.Read("Symbols", "Preferences").Replace(
                    ini.Read("Symbols", "Preferences").Contains("|" + SymbolComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "")) ?
                    "|" + SymbolComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "") :
                    SymbolComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "") + "|", ""), "Preferences");

                // Symbol items are strings, and for a selected string item Text equals that
                // string, so Remove finds it by value.
                string removedSymbol = SymbolComboBox.Text;

                SymbolComboBox.Items.Remove(removedSymbol);
                // The first remaining entry becomes selected.
                SymbolComboBox.SelectedIndex = SymbolComboBox.Items.Count != 0 ? 0 : -1;

                // The newly selected entry is stored as Symbol before CanSetValues is turned back
                // on.
                ini.Write("Symbol", SymbolComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Preferences");
                CanSetValues = true;

                // Called once, after the list and the Symbol key are both updated, followed by
                // UpdateFinances for this widget.
                RefreshWidget();

                foreach (FinancesWidget win in Application.Current.Windows.OfType<FinancesWidget>().ToList())
                {
                    if (win.ID == ID)
                    {
                        win.UpdateFinances();
                    }
                }
            }
        }
        /// <summary>
        /// The difference text color is saved as "#AARRGGBB" text under Appearance.
        /// </summary>
        private void FinancesDifferenceForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesDifferenceForeground", FinancesDifferenceForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same size cleanup, written to FinancesDifferenceFontSize.
        /// </summary>
        private void FinancesDifferenceFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }
                if (sender.Value.ToString().Contains(','))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
                }

                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesDifferenceFontSize", sender.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Stores the selected item's font family name.
        /// </summary>
        private void FinancesDifferenceFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                var selectedItem = FinancesDifferenceFontFamilyComboBox.SelectedValue as ComboBoxItem;
                ini.Write("FinancesDifferenceFont", selectedItem.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Stores the weight text with the ComboBoxItem prefix removed.
        /// </summary>
        private void FinancesDifferenceFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesDifferenceFontWeight", FinancesDifferenceFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Stores the style text with the ComboBoxItem prefix removed.
        /// </summary>
        private void FinancesDifferenceFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesDifferenceFontStyle", FinancesDifferenceFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// The name text color is saved under Appearance.
        /// </summary>
        private void FinancesNameForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesNameForeground", FinancesNameForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same size cleanup, written to FinancesNameFontSize.
        /// </summary>
        private void FinancesNameFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }
                if (sender.Value.ToString().Contains(','))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
                }

                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesNameFontSize", sender.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Stores the font family name for the name line.
        /// </summary>
        private void FinancesNameFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                var selectedItem = FinancesNameFontFamilyComboBox.SelectedValue as ComboBoxItem;
                ini.Write("FinancesNameFont", selectedItem.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Weight for the name line, prefix removed.
        /// </summary>
        private void FinancesNameFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesNameFontWeight", FinancesNameFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Style for the name line, prefix removed.
        /// </summary>
        private void FinancesNameFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesNameFontStyle", FinancesNameFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// The short name text color is saved under Appearance.
        /// </summary>
        private void FinancesShortNameForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesShortNameForeground", FinancesShortNameForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same size cleanup, written to FinancesShortNameFontSize.
        /// </summary>
        private void FinancesShortNameFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                {
                    sender.Value = sender.Minimum;
                }
                if (sender.Value.ToString().Contains(','))
                {
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);
                }

                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesShortNameFontSize", sender.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Stores the font family name for the short name line.
        /// </summary>
        private void FinancesShortNameFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                var selectedItem = FinancesShortNameFontFamilyComboBox.SelectedValue as ComboBoxItem;
                ini.Write("FinancesShortNameFont", selectedItem.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Weight for the short name line, prefix removed.
        /// </summary>
        private void FinancesShortNameFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesShortNameFontWeight", FinancesShortNameFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Style for the short name line, prefix removed.
        /// </summary>
        private void FinancesShortNameFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ini.Write("FinancesShortNameFontStyle", FinancesShortNameFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Hands the link's absolute URI to Process.Start. Handled is set so the hyperlink does not
        /// also navigate.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Centers the widget horizontally in its working area and leaves its top edge where it is.
        /// </summary>
        private void CenterPositionX_Click(object sender, RoutedEventArgs e)
        {
            foreach (FinancesWidget win in Application.Current.Windows.OfType<FinancesWidget>().ToList())
            {
                if (win.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(win);
                    // X = area X + half the area width - half the widget width. A working area
                    // starting at 0 and 1920 wide, with a 300-wide widget, gives 0 + 960 - 150 =
                    // 810.
                    win.SetPosition(WorkingArea.X + (WorkingArea.Width / 2) - ((int)win.Width / 2), (int)win.Top);
                }
            }
        }

        /// <summary>
        /// Centers the widget vertically in its working area and leaves its left edge where it is.
        /// </summary>
        private void CenterPositionY_Click(object sender, RoutedEventArgs e)
        {
            foreach (FinancesWidget win in Application.Current.Windows.OfType<FinancesWidget>().ToList())
            {
                if (win.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(win);
                    // Y = area Y + half the area height - half the widget height. An area starting
                    // at 0 and 1040 high, with a 150-high widget, gives 0 + 520 - 75 = 445.
                    win.SetPosition((int)win.Left, WorkingArea.Y + (WorkingArea.Height / 2) - ((int)win.Height / 2));
                }
            }
        }

        private void SetPositionButton_Click(object sender, RoutedEventArgs e)
        {
            // The position window is constructed with this widget's ID and is not kept.
            new SetPositionWindow(ID);
        }

        /// <summary>
        /// Checkbox clicks are saved under Main. The nullable IsChecked writes "True" or "False",
        /// which InitializeCustomization parses back.
        /// </summary>
        private void AlwaysTopCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

                // Saves the always-on-top flag, which the widget applies when RefreshWidget runs.
                ini.Write("AlwaysTop", AlwaysTopCheckBox.IsChecked.ToString(), "Main");

                RefreshWidget();
            }
        }

        /// <summary>
        /// Same pattern as AlwaysTop: the flag is saved under Main and the widget is refreshed.
        /// </summary>
        private void UnclickableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile ini = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

                // Saves the click-through flag, which the widget applies when RefreshWidget runs.
                ini.Write("Unclickable", UnclickableCheckBox.IsChecked.ToString(), "Main");

                RefreshWidget();
            }
        }
    }
}
