/*
 * Lets the user edit one time widget's settings, which are stored in a per-widget ini file under
 * the user's app-data folder. The constructor loads every saved value into the controls through
 * InitializeCustomization, and a CanSetValues flag blocks the change handlers until loading is
 * done. After that, each handler writes its one key to the ini file and then calls RefreshWidget,
 * which asks the open TimeWidget window with the same ID to rebuild from the file. A 50 ms timer
 * follows the app theme and the shared settings.ini, and Window_Closed stops it.
 */
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using ModernWpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using static FenleZa.Utility.MoreUtilities;
using Forms = System.Windows.Forms;

namespace FenleZa.Widgets
{
    /// <summary>
    /// Interaction logic for TimeWidgetCustomize.xaml
    /// </summary>
    public partial class TimeWidgetCustomize : Window, System.ComponentModel.INotifyPropertyChanged
    {
        // Variables
        bool CanSetValues = false;
        /// <summary>
        /// Ends with a backslash so that subfolder paths can be added straight after it.
        /// </summary>
        string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        /// <summary>
        /// Read again from settings.ini on each timer tick, and false when the key is missing.
        /// While it is true, WidgetCustomizeWindow_MouseDown does not drag the window.
        /// </summary>
        bool BetterTouchSupport;
        
        /// <summary>
        /// The theme last applied to this window. The timer restyles the window only when
        /// ThemeManager's actual theme differs from this value. It starts as Light, so in dark mode
        /// the first tick that runs before InitializeTheme applies the dark styling.
        /// </summary>
        ApplicationTheme LastAppTheme = ApplicationTheme.Light;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread. CheckAppTheme_Elapsed
        /// therefore posts its work to the window's Dispatcher.
        /// </summary>
        Timer CheckAppTheme = null;

        Brush _BlackWhiteBackground;
        public string ID { get; set; }
        private MainWindow ParentMainWindow { get; set; }
        float _ShadowOpacity;

        // Constructor
        public TimeWidgetCustomize(MainWindow ParentMainWindow, string ID)
        {
            // Hooked before InitializeComponent, so the first theme pass runs once the window's
            // content has rendered and not in the constructor.
            ContentRendered += delegate
            {
                InitializeTheme();
            };

            // Set before InitializeComponent so that XAML bindings to BlackWhiteBackground and
            // ShadowOpacity resolve against this window.
            DataContext = this;
            this.ID = ID;
            this.ParentMainWindow = ParentMainWindow;

            // Must come before InitializeCustomization and before the timer starts, because both
            // use the named controls it creates.
            InitializeComponent();

            InitializeCustomization(); // Initializing customize options

            BodySimpleStackPanel.UpdateLayout();

            // Initialize timer
            CheckAppTheme = new Timer();
            // Every 50 ms the tick re-reads settings.ini and checks the theme, so a theme change
            // shows up in this window almost at once.
            CheckAppTheme.Interval = 50;
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name so that the bindings set up through
        /// DataContext re-read that property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// A dark or light backdrop brush for the bound XAML. The setter notifies on every
        /// assignment, even when the brush is the same.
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
        /// <summary>
        /// Shadow strength for the bound XAML: 0.7 in the dark theme and 0.3 in the light theme,
        /// set both by InitializeTheme and by the timer.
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
        /// Applies the current app theme once: backdrop brush, shadow opacity, window colors,
        /// number-box styling and window chrome. It also records that theme in LastAppTheme, so the
        /// timer does nothing until the theme actually changes. The color pickers' dropdown and tab
        /// colors are not set here; only the timer branch sets them.
        /// </summary>
        private void InitializeTheme()
        {
            var theme = ThemeManager.Current;
            if (theme.ActualApplicationTheme == ApplicationTheme.Dark)
            {
                // A gray at alpha 30 of 255, which is mostly transparent, so the dark window shows
                // through it.
                BlackWhiteBackground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 145, 145, 145));
                ShadowOpacity = 0.7f;

                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
            }
                
            else
            {
                BlackWhiteBackground = System.Windows.Media.Brushes.White;
                ShadowOpacity = 0.3f;

                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
            }

            LastAppTheme = theme.ActualApplicationTheme;
            // Set text box background color if dark mode enabled/disabled
            MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
            MoreUtilities.SetEleTheme(TimeFontSizeNumberBox);
            MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
            MoreUtilities.SetEleTheme(WidgetWidthNumberBox);

            // Set the window color for better visibility
            WindowChrome.SetWindowChrome(this, new WindowChrome { CaptionHeight = 20, ResizeBorderThickness = new Thickness(5), CornerRadius = new CornerRadius(0), GlassFrameThickness = new Thickness(-1), UseAeroCaptionButtons = true });
        }

        // Functions
        private void InitializeCustomization()
        {
            // The file is %APPDATA%\FenleZa\Widgets\widget_<ID>.ini. Every handler below opens
            // this same path.
            IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");

            // Main
            TitleTextBlock.Text = DataIni.Read("Name", "Main") + " - Customize";
            // Each setting falls back to a default when its key is missing. bool.Parse accepts
            // "true" or "false" in any letter case and throws on anything else, such as an empty
            // value.
            CanMoveToggleSwitch.IsOn = bool.Parse(DataIni.KeyExists("CanMove", "Main") ? DataIni.Read("CanMove", "Main") : "true");
            VisibleToggleSwitch.IsOn = bool.Parse(DataIni.KeyExists("Visible", "Main") ? DataIni.Read("Visible", "Main") : "true");
            // double.Parse uses the current culture, so a stored "300" gives 300. This is the same
            // culture that the ValueChanged handlers use when they write the value with ToString.
            WidgetWidthNumberBox.Value = double.Parse(DataIni.KeyExists("Width", "Main") ? DataIni.Read("Width", "Main") : "300");
            WidgetHeightNumberBox.Value = double.Parse(DataIni.KeyExists("Height", "Main") ? DataIni.Read("Height", "Main") : "150");
            AlwaysTopCheckBox.IsChecked = bool.Parse(DataIni.KeyExists("AlwaysTop", "Main") ? DataIni.Read("AlwaysTop", "Main") : "false");
            UnclickableCheckBox.IsChecked = bool.Parse(DataIni.KeyExists("Unclickable", "Main") ? DataIni.Read("Unclickable", "Main") : "false");

            // Preferences
            SeparatorComboBox.Text = DataIni.KeyExists("Separator", "Preferences") ? DataIni.Read("Separator", "Preferences") : ":";
            // The save handlers write bool? with ToString, which gives "True" or "False";
            // bool.Parse reads either back.
            TwelveHourFormatCheckBox.IsChecked = bool.Parse(DataIni.KeyExists("12hFormat", "Preferences") ? DataIni.Read("12hFormat", "Preferences") : "false");
            ShowSecondsCheckBox.IsChecked = bool.Parse(DataIni.KeyExists("ShowSeconds", "Preferences") ? DataIni.Read("ShowSeconds", "Preferences") : "false");
            TextAlignComboBox.Text = DataIni.KeyExists("TextAlign", "Preferences") ? DataIni.Read("TextAlign", "Preferences") : "Center";
            RemoveZeroCheckBox.IsChecked = bool.Parse(DataIni.KeyExists("RemoveZero", "Preferences") ? DataIni.Read("RemoveZero", "Preferences") : "false");

            // Appearance
            TimeFontSizeNumberBox.Value = double.Parse(DataIni.KeyExists("TimeFontSize", "Appearance") ? DataIni.Read("TimeFontSize", "Appearance") : "48");
            // ColorConverter reads the "#AARRGGBB" text that Color.ToString writes in the save
            // handlers. The default is black at alpha 60, which is mostly transparent.
            BackgroundColorPicker.SelectedColor = (System.Windows.Media.Color)(DataIni.KeyExists("Background", "Appearance") ? System.Windows.Media.ColorConverter.ConvertFromString(DataIni.Read("Background", "Appearance")) : System.Windows.Media.Color.FromArgb(60, 0, 0, 0));
            TimeForegroundColorPicker.SelectedColor = (System.Windows.Media.Color)(DataIni.KeyExists("TimeForeground", "Appearance") ? System.Windows.Media.ColorConverter.ConvertFromString(DataIni.Read("TimeForeground", "Appearance")) : System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
            // CornerRadius is saved in the Appearance section, while width and height are saved in
            // Main.
            BgCornerRadiusNumberBox.Value = double.Parse(DataIni.KeyExists("CornerRadius", "Appearance") ? DataIni.Read("CornerRadius", "Appearance") : "25");
            TimeFontStyleComboBox.Text = DataIni.KeyExists("TimeFontStyle", "Appearance") ? DataIni.Read("TimeFontStyle", "Appearance") : "Normal";
            TimeFontWeightComboBox.Text = DataIni.KeyExists("TimeFontWeight", "Appearance") ? DataIni.Read("TimeFontWeight", "Appearance") : "Normal";

            // Font family
            TimeFontFamilyComboBox.Items.Clear();
            using InstalledFontCollection installedFonts = new InstalledFontCollection();
            // Fonts are listed through System.Drawing's installed-font collection. Each GDI family
            // name is turned into a WPF FontFamily, and the using declaration disposes the
            // collection when the method ends.
            foreach (var fontFamily in installedFonts.Families)
            {
                System.Windows.Media.FontFamily family = new System.Windows.Media.FontFamily(fontFamily.Name);

                // Create new ComboBoxItem
                ComboBoxItem item = new ComboBoxItem();
                item.FontFamily = family;
                // The item is drawn in its own font, and its Content is the FontFamily itself. The
                // selection handler saves Content.ToString(), which is the family name.
                item.Content = family;

                TimeFontFamilyComboBox.Items.Add(item);
            }
            // Setting Text selects the item whose text matches. The list has to be filled first,
            // or there would be nothing to match.
            TimeFontFamilyComboBox.Text = DataIni.KeyExists("TimeFont", "Appearance") ? DataIni.Read("TimeFont", "Appearance") : "Segoe UI Variable Display";

            // Only from here on do the change handlers write to the ini file. While the loads
            // above set each control, the handlers fire but skip the write, so loading never
            // writes the values straight back.
            CanSetValues = true;
        }
        /// <summary>
        /// Calls InitializeWidget on every open TimeWidget window whose ID matches this one. Each
        /// handler writes its key first and then calls this, so the widget rebuilds from a file
        /// that is already updated. If no such window is open, nothing happens.
        /// </summary>
        private void RefreshWidget()
        {
            // ToList takes a snapshot of the open windows before looping.
            List<TimeWidget> WindowsContainer = Application.Current.Windows.OfType<TimeWidget>().ToList();
            foreach (var win in WindowsContainer)
            {
                if (win.ID == ID)
                    win.InitializeWidget();
            }
        }
        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on the UI thread because the tick touches controls and bound properties.
            // BeginInvoke queues the work without blocking the timer thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A forward slash is used in this path, which Windows accepts as a separator just
                // like a backslash.
                IniFile MainIni = new IniFile(AppDataURL + @"FenleZa/settings.ini");
                BetterTouchSupport = bool.Parse(MainIni.KeyExists("BetterTouchSupport", "Preferences") ? MainIni.Read("BetterTouchSupport", "Preferences") : "false");

                var theme = ThemeManager.Current;
                // Restyles only on a change. Without this check, every 50 ms tick would rebuild
                // the brushes and the window chrome.
                if (theme.ActualApplicationTheme != LastAppTheme)
                {
                    if (theme.ActualApplicationTheme == ApplicationTheme.Dark)
                    {
                        BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                        ShadowOpacity = 0.7f;
                        // A dark gray (30,30,30) for the color picker popups, so they match the
                        // dark window. The light branch below sets them to white with black text.
                        BackgroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderForeground = System.Windows.Media.Brushes.White;
                        BackgroundColorPicker.TabForeground = System.Windows.Media.Brushes.White;

                        TimeForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TimeForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TimeForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        TimeForegroundColorPicker.HeaderForeground = System.Windows.Media.Brushes.White;
                        TimeForegroundColorPicker.TabForeground = System.Windows.Media.Brushes.White;

                        MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                    }
                    else
                    {
                        BlackWhiteBackground = System.Windows.Media.Brushes.White;
                        ShadowOpacity = 0.3f;
                        BackgroundColorPicker.DropDownBackground = System.Windows.Media.Brushes.White;
                        BackgroundColorPicker.TabBackground = System.Windows.Media.Brushes.White;
                        BackgroundColorPicker.HeaderBackground = System.Windows.Media.Brushes.White;
                        BackgroundColorPicker.HeaderForeground = System.Windows.Media.Brushes.Black;
                        BackgroundColorPicker.TabForeground = System.Windows.Media.Brushes.Black;

                        TimeForegroundColorPicker.DropDownBackground = System.Windows.Media.Brushes.White;
                        TimeForegroundColorPicker.TabBackground = System.Windows.Media.Brushes.White;
                        TimeForegroundColorPicker.HeaderBackground = System.Windows.Media.Brushes.White;
                        TimeForegroundColorPicker.HeaderForeground = System.Windows.Media.Brushes.Black;
                        TimeForegroundColorPicker.TabForeground = System.Windows.Media.Brushes.Black;

                        MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
                    }

                    // Recorded before the number boxes are restyled, so the next tick sees no
                    // change and skips this block.
                    LastAppTheme = theme.ActualApplicationTheme;
                    // Colors for better visibility
                    MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
                    MoreUtilities.SetEleTheme(TimeFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
                    MoreUtilities.SetEleTheme(WidgetWidthNumberBox);

                    // Set the window color for better visibility
                    WindowChrome.SetWindowChrome(this, new WindowChrome { CaptionHeight = 20, ResizeBorderThickness = new Thickness(5), CornerRadius = new CornerRadius(0), GlassFrameThickness = new Thickness(-1), UseAeroCaptionButtons = true });
                }

                // Runs on every tick whatever the theme, and defaults to true. While it is on, the
                // app accent color is reset to the system accent every 50 ms.
                if (bool.Parse(MainIni.KeyExists("UseSystemAccentColor", "Appearance") ? MainIni.Read("UseSystemAccentColor", "Appearance") : "true"))
                {
                    ThemeManager.Current.AccentColor = MoreUtilities.GetSystemAccentColor();
                }
            }));
        }

        // Events
        private void Window_Closed(object sender, EventArgs e)
        {
            // Setting canconfig to Widget class to true
            for (int i = 0; i < ParentMainWindow.AllWidgets.Count; i++)
            {
                // Looks for the list entry whose ID matches this window and sets CanConfig to true
                // on it. The entry is then removed and put back at the same index, so the list
                // keeps the same count and order.
                Widget widget = ParentMainWindow.AllWidgets[i];
                if (widget.ID == ID)
                {
                    widget.Name = ParentMainWindow.AllWidgets[i].Name;
                    widget.CanConfig = true;
                    ParentMainWindow.AllWidgets.RemoveAt(i);
                    ParentMainWindow.AllWidgets.Insert(i, widget);
                }
            }
            // Stops the ticks so that nothing more is queued for this window after it closes.
            CheckAppTheme.Stop();
        }
        /// <summary>
        /// This and the handlers below all follow the same pattern: they skip while CanSetValues is
        /// false, otherwise they open the widget's ini, write one key in its section, and refresh
        /// the widget.
        /// </summary>
        private void CanMoveToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                // Save CanMove
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("CanMove", CanMoveToggleSwitch.IsOn.ToString(), "Main");

                RefreshWidget();
            }
        }
        private void WidgetCustomizeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging needs the left button to be down, because DragMove throws otherwise. It is
            // also turned off while touch support is on.
            if (Mouse.LeftButton == MouseButtonState.Pressed && BetterTouchSupport == false)
            {
                DragMove();
            }
            // Clears keyboard focus on any mouse-down, even when no drag starts.
            Keyboard.ClearFocus();
        }
        private void VisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                // Save Visible
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("Visible", VisibleToggleSwitch.IsOn.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Saves the clock font size to Appearance after cleaning the box's value.
        /// </summary>
        private void TimeFontSizeNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                // A value below Minimum, or NaN, is replaced by Minimum before it is saved.
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                    sender.Value = sender.Minimum;

                // When the value's text contains a comma, only the part before the first comma is
                // kept. For example, 12,5 becomes 12.
                if (sender.Value.ToString().Contains(','))
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                // This reads the named box, which is the same control as sender, so the cleaned
                // value is the one written.
                DataIni.Write("TimeFontSize", TimeFontSizeNumberBox.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same cleaning as the font-size handler; saves the widget width in Main.
        /// </summary>
        private void WidgetWidthNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                    sender.Value = sender.Minimum;

                if (sender.Value.ToString().Contains(','))
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("Width", WidgetWidthNumberBox.Value.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same cleaning as the font-size handler; saves the widget height in Main.
        /// </summary>
        private void WidgetHeightNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                    sender.Value = sender.Minimum;

                if (sender.Value.ToString().Contains(','))
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("Height", WidgetHeightNumberBox.Value.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// SelectedColor is a Color?, and its ToString gives "#AARRGGBB", which
        /// InitializeCustomization reads back with ColorConverter.
        /// </summary>
        private void BackgroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("Background", BackgroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        private void TimeForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("TimeForeground", TimeForegroundColorPicker.SelectedColor.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Saves only part of the selected item's text, as traced on the next line.
        /// </summary>
        private void SeparatorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");

                // ComboBoxItem.ToString gives "System.Windows.Controls.ComboBoxItem: " followed by
                // its content, so index 1 after splitting on spaces is the first word of the
                // content. For example, "System.Windows.Controls.ComboBoxItem: :" gives ":".
                string write = SeparatorComboBox.SelectedValue.ToString().Split(' ')[1];
                DataIni.Write("Separator", write, "Preferences");

                RefreshWidget();
            }
        }
        private void TimeFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                // The selected item is one built in InitializeCustomization, and its Content is a
                // FontFamily.
                ComboBoxItem item = TimeFontFamilyComboBox.SelectedValue as ComboBoxItem;
                DataIni.Write("TimeFont", item.Content.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same cleaning as the other number boxes; saves the background corner radius.
        /// </summary>
        private void BgCornerRadiusNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum || double.IsNaN(sender.Value))
                    sender.Value = sender.Minimum;

                if (sender.Value.ToString().Contains(','))
                    sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("CornerRadius", BgCornerRadiusNumberBox.Value.ToString(), "Appearance");

                RefreshWidget();
            }
        }
        private void TimeFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                // Removing the ComboBoxItem type prefix leaves only the content text. For example,
                // "System.Windows.Controls.ComboBoxItem: Italic" becomes "Italic".
                DataIni.Write("TimeFontStyle", TimeFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Same prefix removal as the font-style handler; saves the font weight.
        /// </summary>
        private void TimeFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("TimeFontWeight", TimeFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Handles both Checked and Unchecked and saves the 12-hour flag to Preferences.
        /// </summary>
        private void TwelveHourFormatCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("12hFormat", TwelveHourFormatCheckBox.IsChecked.ToString(), "Preferences");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Saves the always-on-top flag to Main.
        /// </summary>
        private void AlwaysTopCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("AlwaysTop", AlwaysTopCheckBox.IsChecked.ToString(), "Main");

                RefreshWidget();
            }
        }
        private void SetPositionButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes this widget's ID to a new SetPositionWindow.
            SetPositionWindow setPosWin = new SetPositionWindow(ID);
        }

        /// <summary>
        /// Moves the matching widget so it is centered vertically in its working area and keeps its
        /// left edge. This handler does not check CanSetValues.
        /// </summary>
        private void CenterPositionY_Click(object sender, RoutedEventArgs e)
        {
            List<TimeWidget> WindowsContainer = Application.Current.Windows.OfType<TimeWidget>().ToList();
            foreach (var win in WindowsContainer)
            {
                if (win.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(win);
                    // Top = area top + half the area height − half the widget height. For example,
                    // 0 + 1040/2 − 150/2 = 445.
                    win.SetPosition((int)win.Left, WorkingArea.Y + (WorkingArea.Height / 2) - ((int)win.Height / 2));
                }
            }
        }

        /// <summary>
        /// Moves the matching widget so it is centered horizontally in its working area and keeps
        /// its top edge.
        /// </summary>
        private void CenterPositionX_Click(object sender, RoutedEventArgs e)
        {
            List<TimeWidget> WindowsContainer = Application.Current.Windows.OfType<TimeWidget>().ToList();
            foreach (var win in WindowsContainer)
            {
                if (win.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(win);
                    // Left = area left + half the area width − half the widget width. For example,
                    // 0 + 1920/2 − 300/2 = 810.
                    win.SetPosition(WorkingArea.X + (WorkingArea.Width / 2) - ((int)win.Width / 2), (int)win.Top);
                }
            }
        }

        /// <summary>
        /// Saves the unclickable flag to Main.
        /// </summary>
        private void UnclickableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("Unclickable", UnclickableCheckBox.IsChecked.ToString(), "Main");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Saves the selected item's Content text, such as "Center", the default used when loading.
        /// </summary>
        private void TextAlignComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                ComboBoxItem item = TextAlignComboBox.SelectedValue as ComboBoxItem;
                DataIni.Write("TextAlign", item.Content.ToString(), "Preferences");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Handles both Checked and Unchecked and saves the RemoveZero flag to Preferences.
        /// </summary>
        private void RemoveZeroCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("RemoveZero", RemoveZeroCheckBox.IsChecked.ToString(), "Preferences");

                RefreshWidget();
            }
        }
        /// <summary>
        /// Saves the show-seconds flag to Preferences.
        /// </summary>
        private void ShowSecondsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile DataIni = new IniFile($@"{AppDataURL}FenleZa\Widgets\widget_" + ID + ".ini");
                DataIni.Write("ShowSeconds", ShowSecondsCheckBox.IsChecked.ToString(), "Preferences");

                RefreshWidget();
            }
        }
    }
}
