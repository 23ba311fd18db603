/*
 * Backs the settings window for one photos widget, whose settings live in an INI file named by the
 * widget's ID under the roaming AppData folder. On construction it loads every key into the
 * controls, falling back to a default for each missing key, and only then enables writing, so the
 * load does not echo values back to disk. After that, each control handler writes its one key and
 * asks every open PhotosWidget with the same ID to reload itself. A 50 ms timer polls the app
 * theme and the global settings file to restyle the window. Closing the window marks the widget as
 * configurable again in the main window's list and stops that timer.
 */
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using MicaWPF.Controls;
using System;
using System.ComponentModel;
using System.Drawing.Text;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using Application = System.Windows.Application;
using ApplicationTheme = ModernWpf.ApplicationTheme;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Point = System.Drawing.Point;
using ThemeManager = ModernWpf.ThemeManager;
using Timer = System.Timers.Timer;
using WindowsTheme = MicaWPF.WindowsTheme;

namespace FenleZa.Widgets
{
    public partial class PhotosWidgetCustomize : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the two bindable properties below, so XAML bindings on this window, which is
        /// its own DataContext, pick up theme changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        /// <summary>
        /// Order matters here. ID must be set before InitializeCustomization, which builds the INI
        /// path from it, and DataContext is assigned before InitializeComponent so bindings resolve
        /// against this instance from the start. Theme styling waits for ContentRendered. The
        /// polling timer starts only after the controls exist, because its callback touches them.
        /// </summary>
        public PhotosWidgetCustomize(MainWindow ParentMainWindow, string ID)
        {
            ContentRendered += (sender, e) => { InitializeTheme(); };
            DataContext = this;
            this.ID = ID;
            this.ParentMainWindow = ParentMainWindow;
            InitializeComponent();
            InitializeCustomization();
            // With no synchronizing object, Elapsed fires on a thread-pool thread every 50 ms; the
            // handler posts its work to the UI dispatcher.
            CheckAppTheme = new Timer { Interval = 50 };
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
            PhotosFolderBrowserDialog.ShowNewFolderButton = false;
        }

        public string ID { get; set; }
        private MainWindow ParentMainWindow { get; set; }
        /// <summary>
        /// Gate for every write handler. It is false while InitializeCustomization fills the
        /// controls, because assigning their values raises Toggled, ValueChanged, SelectionChanged
        /// and TextChanged events that would otherwise rewrite the INI file and refresh the widget
        /// mid-load. It becomes true only at the end of a load that did not throw.
        /// </summary>
        private bool CanSetValues = false;
        /// <summary>
        /// Copied on every timer tick from the Preferences section of the shared settings.ini; when
        /// true, a mouse-down no longer starts a window drag.
        /// </summary>
        private bool BetterTouchSupport = false;
        /// <summary>
        /// Theme applied at the last restyle; the timer compares against it so restyling happens
        /// only when the theme changes.
        /// </summary>
        private ApplicationTheme LastAppTheme;
        private Timer CheckAppTheme;
        /// <summary>
        /// Kept as a field so the same dialog instance is reused for every folder pick.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog PhotosFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
        /// <summary>
        /// Bound from XAML; set to translucent grey for the dark theme and to white for the light
        /// theme.
        /// </summary>
        public Brush BlackWhiteBackground
        {
            get { return _BlackWhiteBackground; }
            set { _BlackWhiteBackground = value; OnPropertyChanged(nameof(BlackWhiteBackground)); }
        }
        /// <summary>
        /// Bound shadow opacity: 0.7 for the dark theme, 0.3 for the light theme.
        /// </summary>
        public float ShadowOpacity
        {
            get { return _ShadowOpacity; }
            set { _ShadowOpacity = value; OnPropertyChanged(nameof(ShadowOpacity)); }
        }
        private Brush _BlackWhiteBackground;
        private float _ShadowOpacity;
        /// <summary>
        /// Roaming AppData path taken from the appdata environment variable, with a trailing
        /// backslash so file names can be appended directly.
        /// </summary>
        private string AppDataURL = $"{Environment.GetEnvironmentVariable("appdata")}\\";

        /// <summary>
        /// Runs once after the first render and styles the window for the current ModernWpf theme.
        /// It records that theme in LastAppTheme so the timer does not repeat the same work on its
        /// next tick. Unlike the timer path, it leaves the colour picker's brushes untouched.
        /// </summary>
        private void InitializeTheme()
        {
            ThemeManager CurrentThemeManager = ThemeManager.Current;
            if (CurrentThemeManager.ActualApplicationTheme == ApplicationTheme.Dark)
            {
                MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                ShadowOpacity = 0.7f;
            }
            else
            {
                MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
                BlackWhiteBackground = System.Windows.Media.Brushes.White;
                ShadowOpacity = 0.3f;
            }
            LastAppTheme = CurrentThemeManager.ActualApplicationTheme;

            MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
            MoreUtilities.SetEleTheme(PhotoTextFontSizeNumberBox);
            MoreUtilities.SetEleTheme(TransitionDelayNumberBox);
            MoreUtilities.SetEleTheme(TransitionDurationNumberBox);
            MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
            MoreUtilities.SetEleTheme(WidgetWidthNumberBox);

            // A glass frame thickness of -1 extends the frame over the whole client area, with a
            // 20-pixel caption strip for dragging and a 5-pixel border for resizing.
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
        /// Reads the widget's INI file into the controls. Each setting follows one pattern: read
        /// the key if it exists in its section (Main, Preferences or Appearance), otherwise use a
        /// hard-coded default, then parse. A value that is present but malformed makes bool.Parse,
        /// double.Parse or Convert.ToInt32 throw, which aborts the constructor with CanSetValues
        /// still false.
        /// </summary>
        private void InitializeCustomization()
        {
            // For example, ID 3 opens <AppData>\FenleZa\Widgets\widget_3.ini; every handler below
            // rebuilds this same path.
            IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
            TitleTextBlock.Text = $"{PhotosWidgetFile.Read("Name", "Main")} - Customize";
            CanMoveToggleSwitch.IsOn = bool.Parse(PhotosWidgetFile.KeyExists("CanMove", "Main") ? PhotosWidgetFile.Read("CanMove", "Main") : "true");
            VisibleToggleSwitch.IsOn = bool.Parse(PhotosWidgetFile.KeyExists("Visible", "Main") ? PhotosWidgetFile.Read("Visible", "Main") : "true");
            WidgetWidthNumberBox.Value = double.Parse(PhotosWidgetFile.KeyExists("Width", "Main") ? PhotosWidgetFile.Read("Width", "Main") : "300");
            WidgetHeightNumberBox.Value = double.Parse(PhotosWidgetFile.KeyExists("Height", "Main") ? PhotosWidgetFile.Read("Height", "Main") : "150");
            AlwaysTopCheckBox.IsChecked = bool.Parse(PhotosWidgetFile.KeyExists("AlwaysTop", "Main") ? PhotosWidgetFile.Read("AlwaysTop", "Main") : "false");
            UnclickableCheckBox.IsChecked = bool.Parse(PhotosWidgetFile.KeyExists("Unclickable", "Main") ? PhotosWidgetFile.Read("Unclickable", "Main") : "false");

            // The text box and colour panel are made to follow the visibility switch here because
            // the switch's Toggled handler is gated off during load and would not do it.
            PhotoTextVisibleToggleSwitch.IsOn = bool.Parse(PhotosWidgetFile.KeyExists("PhotoTextVisible", "Preferences") ? PhotosWidgetFile.Read("PhotoTextVisible", "Preferences") : "true");
            PhotoTextTextBox.IsEnabled = PhotoTextVisibleToggleSwitch.IsOn;
            PhotoTextForegroundStackPanel.IsEnabled = PhotoTextVisibleToggleSwitch.IsOn;
            // Stretch is stored as the combo box index rather than a name, so the order of the
            // items defines what each stored number means.
            StretchComboBox.SelectedIndex = Convert.ToInt32(PhotosWidgetFile.KeyExists("Stretch", "Preferences") ? PhotosWidgetFile.Read("Stretch", "Preferences") : "0");
            PhotoTextTextBox.Text = PhotosWidgetFile.KeyExists("PhotoText", "Preferences") ? PhotosWidgetFile.Read("PhotoText", "Preferences") : "My Photos ";
            TransitionDurationNumberBox.Value = double.Parse(PhotosWidgetFile.KeyExists("TransitionDuration", "Preferences") ? PhotosWidgetFile.Read("TransitionDuration", "Preferences") : "5");
            PhotosFolderTextBox.Text = PhotosWidgetFile.KeyExists("PhotosFolder", "Preferences") ? PhotosWidgetFile.Read("PhotosFolder", "Preferences") : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            TransitionDelayNumberBox.Value = double.Parse(PhotosWidgetFile.KeyExists("TransitionDelay", "Preferences") ? PhotosWidgetFile.Read("TransitionDelay", "Preferences") : "10");
            // Assigning Text selects the combo box item whose text matches the stored name; the
            // Cut check below reads the selection this produces.
            TransitionTypeComboBox.Text = PhotosWidgetFile.KeyExists("TransitionType", "Preferences") ? PhotosWidgetFile.Read("TransitionType", "Preferences") : "Fade";
            RandomSortingToggleSwitch.IsOn = bool.Parse(PhotosWidgetFile.KeyExists("RandomSorting", "Preferences") ? PhotosWidgetFile.Read("RandomSorting", "Preferences") : "false");
            // ComboBoxItem.ToString() gives "System.Windows.Controls.ComboBoxItem: " followed by
            // the content, so removing that prefix leaves the item's text, e.g.
            // "System.Windows.Controls.ComboBoxItem: Cut" becomes "Cut". A Cut transition has no
            // duration, so the duration box is disabled; the selection handler applies the same
            // rule later.
            if (TransitionTypeComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "") == "Cut")
            { TransitionDurationNumberBox.IsEnabled = false; }
            else
            { TransitionDurationNumberBox.IsEnabled = true; }

            // The font list is rebuilt from the installed system fonts before the stored font name
            // is assigned, so the Text assignment below has items to match against. Each item
            // shows the family's name drawn in that family.
            PhotoTextFontFamilyComboBox.Items.Clear();
            using InstalledFontCollection UserFonts = new InstalledFontCollection();
            foreach (System.Drawing.FontFamily UserFont in UserFonts.Families)
            {
                System.Windows.Media.FontFamily FontFamilyMedia = new System.Windows.Media.FontFamily(UserFont.Name);
                ComboBoxItem ItemToAdd = new ComboBoxItem();
                ItemToAdd.FontFamily = FontFamilyMedia;
                ItemToAdd.Content = FontFamilyMedia;
                PhotoTextFontFamilyComboBox.Items.Add(ItemToAdd);
            }
            PhotoTextFontFamilyComboBox.Text = PhotosWidgetFile.KeyExists("PhotoTextFont", "Appearance") ? PhotosWidgetFile.Read("PhotoTextFont", "Appearance") : "Segoe UI Variable Display";
            // Stored colours use the Color's string form, for example #FFFFFFFF, which
            // ColorConverter parses back; the default is opaque white.
            PhotoTextForegroundColorPicker.SelectedColor = PhotosWidgetFile.KeyExists("PhotoTextForeground", "Appearance") ? (Color)ColorConverter.ConvertFromString(PhotosWidgetFile.Read("PhotoTextForeground", "Appearance")) : System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
            BgCornerRadiusNumberBox.Value = double.Parse(PhotosWidgetFile.KeyExists("CornerRadius", "Appearance") ? PhotosWidgetFile.Read("CornerRadius", "Appearance") : "25");
            PhotoTextFontSizeNumberBox.Value = double.Parse(PhotosWidgetFile.KeyExists("PhotoTextFontSize", "Appearance") ? PhotosWidgetFile.Read("PhotoTextFontSize", "Appearance") : "48");
            TextFontStyleComboBox.Text = PhotosWidgetFile.KeyExists("TextFontStyle", "Appearance") ? PhotosWidgetFile.Read("TextFontStyle", "Appearance") : "Normal";
            TextFontWeightComboBox.Text = PhotosWidgetFile.KeyExists("TextFontWeight", "Appearance") ? PhotosWidgetFile.Read("TextFontWeight", "Appearance") : "Normal";

            // Set last so the handlers fired by all the assignments above write nothing.
            CanSetValues = true;
        }

        /// <summary>
        /// Takes a ToList snapshot of the open photos widget windows before looping, then has each
        /// one whose ID matches reload from the INI file that was just written. It does nothing if
        /// no matching widget is open.
        /// </summary>
        private void RefreshWidget() { foreach (PhotosWidget TargetWidget in Application.Current.Windows.OfType<PhotosWidget>().ToList()) { if (TargetWidget.ID == ID) { TargetWidget.InitializeWidget(); } } }

        /// <summary>
        /// Marks this widget's entry in the main window's list as configurable again. It also stops
        /// the theme poll, which would otherwise keep firing after the window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Every entry with a matching ID is updated. The entry is removed and reinserted at
            // the same index, so its position in the list stays the same.
            for (int _Index = 0; _Index < ParentMainWindow.AllWidgets.Count; _Index++)
            {
                FenleZa.Utility.Widget _Widget = ParentMainWindow.AllWidgets[_Index];
                if (_Widget.ID == ID)
                {
                    _Widget.Name = ParentMainWindow.AllWidgets[_Index].Name;
                    _Widget.CanConfig = true;
                    ParentMainWindow.AllWidgets.RemoveAt(_Index);
                    ParentMainWindow.AllWidgets.Insert(_Index, _Widget);
                }
            }
            CheckAppTheme.Stop();
        }

        private void CanMoveToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("CanMove", CanMoveToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// A left-button press anywhere on the window drags it unless touch support is turned on in
        /// settings. Every click clears keyboard focus, taking it away from the text and number
        /// inputs.
        /// </summary>
        private void WidgetCustomizeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && BetterTouchSupport == false)
            { DragMove(); }
            Keyboard.ClearFocus();
        }

        private void VisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("Visible", VisibleToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Each number-box handler follows the same steps. It raises a value below the box's
        /// Minimum, or a cleared (NaN) value, to Minimum. It drops the fractional part when the
        /// value's text uses a comma separator, then stores the value. Example: in a culture that
        /// prints 12.5 as "12,5", the split leaves "12" and 12 is stored; in a culture that prints
        /// "12.5" the value is stored unchanged.
        /// </summary>
        private void PhotoTextFontSizeNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                // Comparisons with NaN are always false, so the IsNaN test is what catches an
                // emptied box.
                if (sender.Value < sender.Minimum | double.IsNaN(sender.Value)) { sender.Value = sender.Minimum; }
                if (sender.Value.ToString().Contains(',')) { sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); }
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                // Written with the current culture's ToString, the same form double.Parse reads at
                // load.
                PhotosWidgetFile.Write("PhotoTextFontSize", sender.Value.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Writes Main/Width after the same clamp and truncation. WidgetWidthNumberBox is the
        /// sender, so reading it by name gives the corrected value.
        /// </summary>
        private void WidgetWidthNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum | double.IsNaN(sender.Value)) { sender.Value = sender.Minimum; }
                if (sender.Value.ToString().Contains(',')) { sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); }
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("Width", WidgetWidthNumberBox.Value.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Writes Main/Height after the same clamp and truncation; the box read by name is the
        /// sender.
        /// </summary>
        private void WidgetHeightNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum | double.IsNaN(sender.Value)) { sender.Value = sender.Minimum; }
                if (sender.Value.ToString().Contains(',')) { sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); }
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("Height", WidgetHeightNumberBox.Value.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stores the picked colour in #AARRGGBB form, which InitializeCustomization converts back
        /// with ColorConverter.
        /// </summary>
        private void PhotoTextForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Nullable<Color>> e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("PhotoTextForeground", PhotoTextForegroundColorPicker.SelectedColor.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Each item's Content is a FontFamily whose string form is the family name; that name is
        /// stored here and matched by the Text assignment at load.
        /// </summary>
        private void PhotoTextFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                ComboBoxItem SelectedItem = PhotoTextFontFamilyComboBox.SelectedValue as ComboBoxItem;
                PhotosWidgetFile.Write("PhotoTextFont", SelectedItem.Content.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stores the delay under Preferences; at load a missing key falls back to 10.
        /// </summary>
        private void TransitionDelayNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum | double.IsNaN(sender.Value)) { sender.Value = sender.Minimum; }
                if (sender.Value.ToString().Contains(',')) { sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); }
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("TransitionDelay", sender.Value.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stores the corner radius under Appearance; at load a missing key falls back to 25.
        /// </summary>
        private void BgCornerRadiusNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum | double.IsNaN(sender.Value)) { sender.Value = sender.Minimum; }
                if (sender.Value.ToString().Contains(',')) { sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); }
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("CornerRadius", BgCornerRadiusNumberBox.Value.ToString(), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// The stored duration only matters when the transition type is not Cut, because that type
        /// disables this box.
        /// </summary>
        private void TransitionDurationNumberBox_ValueChanged(ModernWpf.Controls.NumberBox sender, ModernWpf.Controls.NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues == true)
            {
                if (sender.Value < sender.Minimum | double.IsNaN(sender.Value)) { sender.Value = sender.Minimum; }
                if (sender.Value.ToString().Contains(',')) { sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]); }
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("TransitionDuration", sender.Value.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Writes on every text change, so each keystroke rewrites the file and reloads the widget.
        /// </summary>
        private void PhotoTextTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("PhotoText", PhotoTextTextBox.Text, "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Also writes on every keystroke; the path is stored as typed, with no check that the
        /// folder exists.
        /// </summary>
        private void PhotosFolderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("PhotosFolder", PhotosFolderTextBox.Text, "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Removes the ComboBoxItem prefix from the selection's string and stores the bare item
        /// text; at load that text is assigned back to the combo box.
        /// </summary>
        private void TextFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("TextFontWeight", TextFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        private void TextFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("TextFontStyle", TextFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Applies the Cut rule to the duration box before storing the type, matching what the load
        /// does for the stored value.
        /// </summary>
        private void TransitionTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                if (TransitionTypeComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", "") == "Cut")
                { TransitionDurationNumberBox.IsEnabled = false; }
                else
                { TransitionDurationNumberBox.IsEnabled = true; }
                PhotosWidgetFile.Write("TransitionType", TransitionTypeComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Preferences");
                RefreshWidget();
            }
        }

        private void RandomSortingToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("RandomSorting", RandomSortingToggleSwitch.IsOn.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Writes only if the dialog returns OK with a non-blank path; cancelling leaves the
        /// setting unchanged.
        /// </summary>
        private void SelectPhotosFolder_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                if (PhotosFolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK & !string.IsNullOrWhiteSpace(PhotosFolderBrowserDialog.SelectedPath))
                {
                    IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                    // Assigning the text box raises its TextChanged handler, which already stores
                    // this path and refreshes the widget; the write below stores the same value
                    // again.
                    PhotosFolderTextBox.Text = PhotosFolderBrowserDialog.SelectedPath;
                    PhotosWidgetFile.Write("PhotosFolder", PhotosFolderBrowserDialog.SelectedPath, "Preferences");
                    RefreshWidget();
                }
            }
        }

        /// <summary>
        /// Enables or disables the text and colour inputs along with the switch, as the load does,
        /// then stores the flag.
        /// </summary>
        private void PhotoTextVisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                PhotoTextTextBox.IsEnabled = PhotoTextVisibleToggleSwitch.IsOn;
                PhotoTextForegroundStackPanel.IsEnabled = PhotoTextVisibleToggleSwitch.IsOn;
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("PhotoTextVisible", PhotoTextVisibleToggleSwitch.IsOn.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Moves the matching widget to the horizontal centre of its working area and keeps its top
        /// edge. The widget's width is cast to int before halving. Example: a working area starting
        /// at X 0 and 1920 wide, with a 300-wide widget, gives 0 + 960 - 150 = 810. Unlike the
        /// settings handlers, this moves the window directly and is not gated by CanSetValues.
        /// </summary>
        private void CenterPositionX_Click(object sender, RoutedEventArgs e)
        {
            foreach (var _Window in Application.Current.Windows.OfType<PhotosWidget>().ToList()) 
            { 
                if (_Window.ID == ID) 
                { 
                    var WorkingArea = MoreUtilities.GetWorkingArea(_Window);
                    _Window.SetPosition(WorkingArea.X + WorkingArea.Width / 2 - (int)_Window.Width / 2, (int)_Window.Top); 
                } 
            }
        }

        /// <summary>
        /// Moves the matching widget to the vertical centre of its working area and keeps its left
        /// edge. Example: a working area starting at Y 0 and 1040 tall, with a 150-tall widget,
        /// gives 0 + 520 - 75 = 445.
        /// </summary>
        private void CenterPositionY_Click(object sender, RoutedEventArgs e)
        {
            foreach (var _Window in Application.Current.Windows.OfType<PhotosWidget>().ToList())
            {
                if (_Window.ID == ID)
                {
                    var WorkingArea = MoreUtilities.GetWorkingArea(_Window);
                    _Window.SetPosition((int)_Window.Left, WorkingArea.Y + WorkingArea.Height / 2 - (int)_Window.Height / 2);
                }
            }
        }

        /// <summary>
        /// Constructs the position window for this widget's ID; no reference to it is kept here.
        /// </summary>
        private void SetPositionButton_Click(object sender, RoutedEventArgs e)
        {
            new SetPositionWindow(ID);
        }

        /// <summary>
        /// Nullable&lt;bool&gt;.ToString gives True or False for a checked or unchecked box, which
        /// bool.Parse reads back at load.
        /// </summary>
        private void AlwaysTopCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("AlwaysTop", AlwaysTopCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stored in the same True/False form as AlwaysTop, with a default of false at load.
        /// </summary>
        private void UnclickableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("Unclickable", UnclickableCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Stores the index, matching the Convert.ToInt32 read at load.
        /// </summary>
        private void StretchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues == true)
            {
                IniFile PhotosWidgetFile = new IniFile($"{AppDataURL}FenleZa\\Widgets\\widget_{ID}.ini");
                PhotosWidgetFile.Write("Stretch", StretchComboBox.SelectedIndex.ToString(), "Preferences");
                RefreshWidget();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 50 ms, so all work is posted to the window's
        /// dispatcher because it touches WPF elements. Each tick re-reads the global settings.ini
        /// for the touch-support and accent-colour options. It restyles the window only when the
        /// ModernWpf theme differs from LastAppTheme.
        /// </summary>
        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Shared application settings, separate from this widget's INI file.
                IniFile WidgetFile = new IniFile($"{AppDataURL}FenleZa/settings.ini");
                BetterTouchSupport = bool.Parse(WidgetFile.KeyExists("BetterTouchSupport", "Preferences") ? WidgetFile.Read("BetterTouchSupport", "Preferences") : "false");

                ThemeManager CurrentThemeManager = ThemeManager.Current;
                // Besides repeating what InitializeTheme does, this path sets the colour picker's
                // drop-down, tab and header brushes, so those are only set once a theme change is
                // seen here.
                if (CurrentThemeManager.ActualApplicationTheme != LastAppTheme)
                {
                    if (CurrentThemeManager.ActualApplicationTheme == ApplicationTheme.Dark)
                    {
                        MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                        BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                        ShadowOpacity = 0.7f;

                        PhotoTextForegroundColorPicker.DropDownBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        PhotoTextForegroundColorPicker.TabBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        PhotoTextForegroundColorPicker.HeaderBackground = new SolidColorBrush(Color.FromRgb(30, 30, 30));
                        PhotoTextForegroundColorPicker.HeaderForeground = System.Windows.Media.Brushes.White;
                        PhotoTextForegroundColorPicker.TabForeground = System.Windows.Media.Brushes.White;
                    }
                    else
                    {
                        MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
                        BlackWhiteBackground = System.Windows.Media.Brushes.White;
                        ShadowOpacity = 0.3f;

                        PhotoTextForegroundColorPicker.DropDownBackground = System.Windows.Media.Brushes.White;
                        PhotoTextForegroundColorPicker.TabBackground = System.Windows.Media.Brushes.White;
                        PhotoTextForegroundColorPicker.HeaderBackground = System.Windows.Media.Brushes.White;
                        PhotoTextForegroundColorPicker.HeaderForeground = System.Windows.Media.Brushes.Black;
                        PhotoTextForegroundColorPicker.TabForeground = System.Windows.Media.Brushes.Black;
                    }
                    LastAppTheme = CurrentThemeManager.ActualApplicationTheme;

                    MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
                    MoreUtilities.SetEleTheme(PhotoTextFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(TransitionDelayNumberBox);
                    MoreUtilities.SetEleTheme(TransitionDurationNumberBox);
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

                // A missing key counts as true, so unless the option is turned off the accent
                // colour is reset to the system accent on every tick.
                if (bool.Parse(WidgetFile.KeyExists("UseSystemAccentColor", "Appearance") ? WidgetFile.Read("UseSystemAccentColor", "Appearance") : "true")) { ModernWpf.ThemeManager.Current.AccentColor = MoreUtilities.GetSystemAccentColor(); }
            }), Array.Empty<object>());
        }
    }
}
