/*
 * Provides a settings window for one date widget, identified by ID. The constructor loads that
 * widget's INI file into the controls, then starts a 50 ms timer that follows the app theme and
 * the touch and accent preferences. Each user change writes one key back to the same INI file. It
 * then calls RefreshWidget so every open DateWidget with this ID re-reads its settings.
 * CanSetValues stays false until loading ends, so the change handlers fired by filling the
 * controls do not write anything back.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ModernWpf;
using MicaWPF.Controls;
using System.Windows.Media;
using ModernWpf.Controls;
using System;
using System.Timers;
using FenleZa.Utility;
using System.Windows.Shell;
using System.Drawing.Text;
using System.Windows.Controls;
using System.Windows.Forms;
using WindowsTheme = MicaWPF.WindowsTheme;

namespace FenleZa.Widgets
{
    public partial class DateWidgetCustomize : MicaWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Picks both the file widget_&lt;ID&gt;.ini and the DateWidget windows this window
        /// refreshes and repositions.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Used only on close, to find this widget's entry in AllWidgets and mark it configurable
        /// again.
        /// </summary>
        private MainWindow ParentMainWindow { get; set; }

        /// <summary>
        /// The roaming application-data folder with a trailing backslash, so the relative paths
        /// below can be appended directly.
        /// </summary>
        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + @"\";

        public DateWidgetCustomize(MainWindow ParentMainWindow, string ID)
        {
            // Theme colours are applied only after the first render, since SetWindowColors and the
            // chrome change act on an already-built window.
            this.ContentRendered += (sender, e) => { InitializeTheme(); };

            // Binding to this window lets the XAML read BlackWhiteBackground and ShadowOpacity,
            // which raise PropertyChanged when set.
            DataContext = this;
            this.ID = ID;
            this.ParentMainWindow = ParentMainWindow;
            // The named controls exist only after InitializeComponent, so InitializeCustomization
            // must come after it.
            InitializeComponent();

            InitializeCustomization();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
            // marshals its work onto the dispatcher.
            CheckAppTheme = new();
            CheckAppTheme.Interval = 50;
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
        }

        /// <summary>
        /// Guards every change handler; it stays false while InitializeCustomization fills the
        /// controls, so loading values does not rewrite the INI or refresh the widget.
        /// </summary>
        private bool CanSetValues = false;
        /// <summary>
        /// Refreshed from settings.ini on every timer tick; when true, pressing the mouse on the
        /// window no longer drags it.
        /// </summary>
        private bool BetterTouchSupport;

        private void InitializeTheme()
        {
            ThemeManager ThemeManager = ThemeManager.Current;
            // Dark theme uses a grey at alpha 30 of 255, which is barely visible, plus a stronger
            // shadow; light theme uses plain white and a shadow of 0.3.
            if (ThemeManager.ActualApplicationTheme == ApplicationTheme.Dark)
            {
                BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                ShadowOpacity = 0.7f;
                MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
            }
            else
            {
                BlackWhiteBackground = Brushes.White;
                ShadowOpacity = 0.3f;
                MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
            }
            // Recording the theme here means the timer only repaints when the theme actually
            // changes later.
            LastAppTheme = ThemeManager.ActualApplicationTheme;

            MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
            MoreUtilities.SetEleTheme(DateFontSizeNumberBox);
            MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
            MoreUtilities.SetEleTheme(WidgetWidthNumberBox);
            // A glass thickness of -1 extends the frame over the whole client area, and the
            // 20-pixel caption band at the top stays draggable with the system caption buttons.
            WindowChrome.SetWindowChrome(this,
                        new WindowChrome()
                        {
                            CaptionHeight = 20,
                            ResizeBorderThickness = new Thickness(5),
                            CornerRadius = new CornerRadius(0),
                            GlassFrameThickness = new Thickness(-1),
                            UseAeroCaptionButtons = true
                        });
        }

        private void InitializeCustomization()
        {
            // The file is %APPDATA%\FenleZa\Widgets\widget_<ID>.ini. Each missing key falls back
            // to the default shown on its line.
            IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

            // bool.Parse accepts "True" or "true" in any casing but throws on anything else;
            // double.Parse uses the current culture. A malformed INI value therefore makes the
            // constructor throw.
            TitleTextBlock.Text = WidgetIni.Read("Name", "Main") + " - Customize";
            CanMoveToggleSwitch.IsOn = bool.Parse(WidgetIni.KeyExists("CanMove", "Main") ? WidgetIni.Read("CanMove", "Main") : "true");
            VisibleToggleSwitch.IsOn = bool.Parse(WidgetIni.KeyExists("Visible", "Main") ? WidgetIni.Read("Visible", "Main") : "true");
            WidgetWidthNumberBox.Value = double.Parse(WidgetIni.KeyExists("Width", "Main") ? WidgetIni.Read("Width", "Main") : "300");
            WidgetHeightNumberBox.Value = double.Parse(WidgetIni.KeyExists("Height", "Main") ? WidgetIni.Read("Height", "Main") : "150");
            AlwaysTopCheckBox.IsChecked = bool.Parse(WidgetIni.KeyExists("AlwaysTop", "Main") ? WidgetIni.Read("AlwaysTop", "Main") : "false");
            UnclickableCheckBox.IsChecked = bool.Parse(WidgetIni.KeyExists("Unclickable", "Main") ? WidgetIni.Read("Unclickable", "Main") : "false");
            SeparatorComboBox.Text = WidgetIni.KeyExists("Separator", "Preferences") ? WidgetIni.Read("Separator", "Preferences") : ".";
            MMDDFormatCheckBox.IsChecked = bool.Parse(WidgetIni.KeyExists("MMDDFormat", "Preferences") ? WidgetIni.Read("MMDDFormat", "Preferences") : "false");
            DateFormatComboBox.Text = WidgetIni.KeyExists("DateFormat", "Preferences") ? WidgetIni.Read("DateFormat", "Preferences") : "DD/MM/YYYY";
            TextAlignComboBox.Text = WidgetIni.KeyExists("TextAlign", "Preferences") ? WidgetIni.Read("TextAlign", "Preferences") : "Center";
            DateFontSizeNumberBox.Value = double.Parse(WidgetIni.KeyExists("DateFontSize", "Appearance") ? WidgetIni.Read("DateFontSize", "Appearance") : "48");
            // A missing Background key gives black at alpha 60, which is #3C000000 in the form
            // Color.ToString later writes. ConvertFromString reads that form back.
            BackgroundColorPicker.SelectedColor = WidgetIni.KeyExists("Background", "Appearance") ? (Color)ColorConverter.ConvertFromString(WidgetIni.Read("Background", "Appearance")) : Color.FromArgb(60, 0, 0, 0);
            DateForegroundColorPicker.SelectedColor = WidgetIni.KeyExists("DateForeground", "Appearance") ? (Color)ColorConverter.ConvertFromString(WidgetIni.Read("DateForeground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);
            BgCornerRadiusNumberBox.Value = double.Parse(WidgetIni.KeyExists("CornerRadius", "Appearance") ? WidgetIni.Read("CornerRadius", "Appearance") : "25");
            DateFontStyleComboBox.Text = WidgetIni.KeyExists("DateFontStyle", "Appearance") ? WidgetIni.Read("DateFontStyle", "Appearance") : "Normal";
            DateFontWeightComboBox.Text = WidgetIni.KeyExists("DateFontWeight", "Appearance") ? WidgetIni.Read("DateFontWeight", "Appearance") : "Normal";

            // Any items declared in XAML are cleared, so the list holds only the fonts installed
            // on the machine.
            DateFontFamilyComboBox.Items.Clear();

            using InstalledFontCollection installedFonts = new();
            foreach (System.Drawing.FontFamily font in installedFonts.Families)
            {
                // Each item shows its own name rendered in that font. Its Content is a WPF
                // FontFamily, whose ToString gives the family name that
                // DateFontFamilyComboBox_SelectionChanged saves.
                System.Windows.Media.FontFamily fontFamily = new(font.Name);
                ComboBoxItem comboBoxItem = new();
                comboBoxItem.FontFamily = fontFamily;
                comboBoxItem.Content = fontFamily;

                DateFontFamilyComboBox.Items.Add(comboBoxItem);
            }

            // Text is set only after the items exist, so it can match one of the font entries.
            DateFontFamilyComboBox.Text = WidgetIni.KeyExists("DateFont", "Appearance") ? WidgetIni.Read("DateFont", "Appearance") : "Segoe UI Variable Display";

            // From here on, control changes come from the user and are saved.
            CanSetValues = true;
        }

        private void RefreshWidget()
        {
            // ToList takes a snapshot of the open windows before iterating. If several DateWidget
            // windows share this ID, each is re-initialised from the INI file just written.
            foreach (DateWidget dateWindow in System.Windows.Application.Current.Windows.OfType<DateWidget>().ToList())
            {
                if (dateWindow.ID == ID)
                {
                    dateWindow.InitializeWidget();
                }
            }
        }

        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            // BeginInvoke queues the work on the UI thread without blocking the timer thread. The
            // controls and ThemeManager may only be touched there.
            Dispatcher.BeginInvoke(() =>
            {
                ThemeManager ThemeManager = ThemeManager.Current;

                // settings.ini is re-read every 50 ms, so changes to touch support or accent
                // colour made elsewhere show up here almost at once.
                IniFile IniSettings = new(AppDataURL + @"FenleZa/settings.ini");
                BetterTouchSupport = bool.Parse(IniSettings.KeyExists("BetterTouchSupport", "Preferences") ? IniSettings.Read("BetterTouchSupport", "Preferences") : "false");

                // The colour pickers and window colours are repainted only when the theme differs
                // from the one last applied. Ticks with no change skip this block.
                if (ThemeManager.ActualApplicationTheme != LastAppTheme)
                {
                    if (ThemeManager.ActualApplicationTheme == ApplicationTheme.Dark)
                    {
                        BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                        ShadowOpacity = 0.7f;

                        // Both pickers get their dropdown, tab and header surfaces set to
                        // near-black RGB 30,30,30 with white text, matching the dark window.
                        BackgroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderForeground = Brushes.White;
                        BackgroundColorPicker.TabForeground = Brushes.White;

                        DateForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        DateForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        DateForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        DateForegroundColorPicker.HeaderForeground = Brushes.White;
                        DateForegroundColorPicker.TabForeground = Brushes.White;

                        MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                    }
                    else
                    {
                        BlackWhiteBackground = Brushes.White;
                        ShadowOpacity = 0.3f;

                        BackgroundColorPicker.DropDownBackground = Brushes.White;
                        BackgroundColorPicker.TabBackground = Brushes.White;
                        BackgroundColorPicker.HeaderBackground = Brushes.White;
                        BackgroundColorPicker.HeaderForeground = Brushes.Black;
                        BackgroundColorPicker.TabForeground = Brushes.Black;

                        DateForegroundColorPicker.DropDownBackground = Brushes.White;
                        DateForegroundColorPicker.TabBackground = Brushes.White;
                        DateForegroundColorPicker.HeaderBackground = Brushes.White;
                        DateForegroundColorPicker.HeaderForeground = Brushes.Black;
                        DateForegroundColorPicker.TabForeground = Brushes.Black;

                        MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
                    }
                    // Storing the new theme stops the same repaint from running again on the next
                    // tick.
                    LastAppTheme = ThemeManager.ActualApplicationTheme;

                    MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
                    MoreUtilities.SetEleTheme(DateFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
                    MoreUtilities.SetEleTheme(WidgetWidthNumberBox);
                    WindowChrome.SetWindowChrome(this,
                        new WindowChrome()
                        {
                            CaptionHeight = 20,
                            ResizeBorderThickness = new Thickness(5),
                            CornerRadius = new CornerRadius(0),
                            GlassFrameThickness = new Thickness(-1),
                            UseAeroCaptionButtons = true
                        });
                }

                // The accent is re-applied on every tick, not only when the theme changes. A
                // missing UseSystemAccentColor key counts as true.
                if (bool.Parse(IniSettings.KeyExists("UseSystemAccentColor", "Appearance") ? IniSettings.Read("UseSystemAccentColor", "Appearance") : "true"))
                {
                    ThemeManager.AccentColor = MoreUtilities.GetSystemAccentColor();
                }
            });
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private Brush _BlackWhiteBackground;
        public Brush BlackWhiteBackground
        {
            get { return _BlackWhiteBackground; }
            // Setting either property notifies the bindings set up through DataContext = this, so
            // the XAML picks up theme changes without reloading.
            set { _BlackWhiteBackground = value; OnPropertyChanged("BlackWhiteBackground"); }
        }
        private float _ShadowOpacity;
        public float ShadowOpacity
        {
            get { return _ShadowOpacity; }
            set { _ShadowOpacity = value; OnPropertyChanged("ShadowOpacity"); }
        }

        private ApplicationTheme LastAppTheme;
        private System.Timers.Timer CheckAppTheme;

        private void Window_Closed(object sender, EventArgs e)
        {
            // Every entry with this ID gets CanConfig = true, and the changed widget is written
            // back at the same index. Its position in AllWidgets is kept.
            for (int i = 0; i < ParentMainWindow.AllWidgets.Count; i++)
            {
                Widget widget = ParentMainWindow.AllWidgets[i];
                if (widget.ID == ID)
                {
                    widget.Name = ParentMainWindow.AllWidgets[i].Name;
                    widget.CanConfig = true;
                    ParentMainWindow.AllWidgets.RemoveAt(i);
                    ParentMainWindow.AllWidgets.Insert(i, widget);
                }
            }
            // Stopping the timer ends the 50 ms ticks that would otherwise keep queueing work for
            // this closed window.
            CheckAppTheme.Stop();
        }

        private void CanMoveToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetIni.Write("CanMove", CanMoveToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
            }
        }

        private void WidgetCustomizeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, hence the check. Touch-friendly
            // mode turns window dragging off entirely.
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport)
            {
                DragMove();
            }
            // Clicking the window background takes focus away from whichever box was being edited.
            Keyboard.ClearFocus();
        }

        private void VisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetIni.Write("Visible", VisibleToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Each NumberBox handler follows the same pattern: clamp, strip the fraction in
        /// comma-decimal cultures, save one key, refresh the widget.
        /// </summary>
        private void DateFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs e)
        {
            if (CanSetValues)
            {
                // A cleared NumberBox reports NaN, and a typed value may be below Minimum. Both
                // are reset to Minimum. Assigning Value raises ValueChanged again, and that nested
                // call saves the corrected value.
                if (DateFontSizeNumberBox.Value < sender.Minimum || double.IsNaN(DateFontSizeNumberBox.Value)) { DateFontSizeNumberBox.Value = sender.Minimum; }
                // This only triggers where the current culture writes a comma decimal separator.
                // For example, 48.5 prints as "48,5", splits to "48", and the box becomes 48. In
                // cultures that use a period, fractions are kept.
                if (DateFontSizeNumberBox.Value.ToString().Contains(',')) { DateFontSizeNumberBox.Value = double.Parse(DateFontSizeNumberBox.Value.ToString().Split(',')[0]); }

                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // Value.ToString uses the current culture, the same culture double.Parse uses when
                // loading.
                WidgetIni.Write("DateFontSize", DateFontSizeNumberBox.Value.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        private void WidgetWidthNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs e)
        {
            if (CanSetValues)
            {
                // Same clamp as the font size: empty or too-small widths become the box's Minimum
                // before saving.
                if (WidgetWidthNumberBox.Value < sender.Minimum || double.IsNaN(WidgetWidthNumberBox.Value)) { WidgetWidthNumberBox.Value = sender.Minimum; }
                if (WidgetWidthNumberBox.Value.ToString().Contains(',')) { WidgetWidthNumberBox.Value = double.Parse(WidgetWidthNumberBox.Value.ToString().Split(',')[0]); }

                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // Width and Height go into the Main section, while font size and corner radius go
                // into Appearance. The load code reads them from those same sections.
                WidgetIni.Write("Width", WidgetWidthNumberBox.Value.ToString(), "Main");
                RefreshWidget();
            }
        }

        private void WidgetHeightNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs e)
        {
            if (CanSetValues)
            {
                // Same clamp and comma truncation as the width box, applied to the height.
                if (WidgetHeightNumberBox.Value < sender.Minimum || double.IsNaN(WidgetHeightNumberBox.Value)) { WidgetHeightNumberBox.Value = sender.Minimum; }
                if (WidgetHeightNumberBox.Value.ToString().Contains(',')) { WidgetHeightNumberBox.Value = double.Parse(WidgetHeightNumberBox.Value.ToString().Split(',')[0]); }

                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetIni.Write("Height", WidgetHeightNumberBox.Value.ToString(), "Main");
                RefreshWidget();
            }
        }

        private void BackgroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // SelectedColor is a Color?, and its text is #AARRGGBB. For example, the default
                // background saves as #3C000000, which InitializeCustomization parses back with
                // ColorConverter.
                WidgetIni.Write("Background", BackgroundColorPicker.SelectedColor.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        private void DateForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // Saved in the same #AARRGGBB form as the background; the default white is
                // #FFFFFFFF.
                WidgetIni.Write("DateForeground", DateForegroundColorPicker.SelectedColor.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        private void SeparatorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // SelectedValue is a ComboBoxItem whose ToString is
                // "System.Windows.Controls.ComboBoxItem: " followed by its content. Index 1 of the
                // space split is the first word after that prefix. Content "/" would save "/".
                WidgetIni.Write("Separator", SeparatorComboBox.SelectedValue.ToString().Split(' ')[1], "Preferences");
                RefreshWidget();
            }
        }

        private void DateFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // Here the item's Content is the FontFamily built when the list was filled, so
                // ToString yields the family name.
                ComboBoxItem comboBoxItem = DateFontFamilyComboBox.SelectedValue as ComboBoxItem;
                WidgetIni.Write("DateFont", comboBoxItem.Content.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        private void MMDDFormatCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // IsChecked is a bool?, and ToString writes "True" or "False", which bool.Parse
                // reads back case-insensitively.
                WidgetIni.Write("MMDDFormat", MMDDFormatCheckBox.IsChecked.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        private void BgCornerRadiusNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs e)
        {
            if (CanSetValues)
            {
                // Same clamp and comma truncation as the other number boxes; the saved radius
                // defaults to 25 when absent on load.
                if (BgCornerRadiusNumberBox.Value < sender.Minimum || double.IsNaN(BgCornerRadiusNumberBox.Value)) { BgCornerRadiusNumberBox.Value = sender.Minimum; }
                if (BgCornerRadiusNumberBox.Value.ToString().Contains(',')) { BgCornerRadiusNumberBox.Value = double.Parse(BgCornerRadiusNumberBox.Value.ToString().Split(',')[0]); }

                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetIni.Write("CornerRadius", BgCornerRadiusNumberBox.Value.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        private void DateFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // Removing the type-name prefix leaves the item's full content, such as "Bold",
                // which is also what the load code assigns to the box's Text.
                WidgetIni.Write("DateFontWeight", DateFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        private void DateFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // Same prefix removal as the weight box, so the full style text is saved.
                WidgetIni.Write("DateFontStyle", DateFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        private void CenterPositionX_Click(object sender, RoutedEventArgs e)
        {
            foreach (DateWidget dateWindow in System.Windows.Application.Current.Windows.OfType<DateWidget>().ToList())
            {
                if (dateWindow.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(dateWindow);
                    // Centres horizontally within the working area of the widget's screen and
                    // keeps Top. For example, X 0, width 1920 and a widget 300 wide give 960 - 150
                    // = 810. The cast before the division means a width of 301 also subtracts 150.
                    dateWindow.SetPosition((WorkingArea.X + (WorkingArea.Width / 2)) - ((int)dateWindow.Width / 2), (int)dateWindow.Top);
                }
            }
        }

        private void CenterPositionY_Click(object sender, RoutedEventArgs e)
        {
            foreach (DateWidget dateWindow in System.Windows.Application.Current.Windows.OfType<DateWidget>().ToList())
            {
                if (dateWindow.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(dateWindow);
                    // Vertical counterpart: Y plus half the working-area height, minus half the
                    // widget height, with Left unchanged.
                    dateWindow.SetPosition((int)dateWindow.Left, (WorkingArea.Y + (WorkingArea.Height / 2)) - ((int)dateWindow.Height / 2));
                }
            }
        }

        private void SetPositionButton_Click(object sender, RoutedEventArgs e)
        {
            // Only this widget's ID is passed; this window keeps no reference to the new one.
            new FenleZa.Utility.Windows.SetPositionWindow(ID);
        }

        /// <summary>
        /// Click fires only on user interaction, not when IsChecked is set during loading; the
        /// CanSetValues check still applies.
        /// </summary>
        private void AlwaysTopCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetIni.Write("AlwaysTop", AlwaysTopCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
            }
        }

        private void UnclickableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // Stored in Main next to AlwaysTop; a missing key loads as false.
                WidgetIni.Write("Unclickable", UnclickableCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
            }
        }

        private void TextAlignComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // The item's Content text, such as the default "Center", is saved directly,
                // without the ToString prefix the separator handler has to strip.
                ComboBoxItem comboBoxItem = TextAlignComboBox.SelectedValue as ComboBoxItem;
                WidgetIni.Write("TextAlign", comboBoxItem.Content.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        private void DateFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
                IniFile WidgetIni = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                ComboBoxItem comboBoxItem = DateFormatComboBox.SelectedValue as ComboBoxItem;
                // Saved the same way as TextAlign; the load default is "DD/MM/YYYY".
                WidgetIni.Write("DateFormat", comboBoxItem.Content.ToString(), "Preferences");
                RefreshWidget();
            }
        }
    }
}
