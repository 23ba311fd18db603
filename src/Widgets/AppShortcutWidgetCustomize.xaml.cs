/*
 * Provides the customize window for one app-shortcut widget, identified by ID. It loads that
 * widget's saved settings from its own INI file into the controls. Each later control change is
 * written back under a single key, and any open AppShortcutWidget with the same ID is asked to
 * reinitialize. CanSetValues stays false while the controls are filled, so the change handlers do
 * not write during loading. A 50 ms timer polls the application theme and restyles the window when
 * it changes, and closing the window marks the matching AllWidgets entry configurable and stops
 * the timer.
 */
using FenleZa.Utility.Windows;
using FenleZa.Widgets;
using MicaWPF.Controls;
using Microsoft.Win32;
using ModernWpf;
using ModernWpf.Controls;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing.Text;
using System.Linq;
using System.Security.Policy;
using System.Security.Principal;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using Point = System.Drawing.Point;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;
using FenleZa.Utility;

namespace FenleZa.Widgets
{
	/// <summary>
	/// AppShortcutWidgetCustomize.xaml 的交互逻辑
	/// </summary>
	public partial class AppShortcutWidgetCustomize : MicaWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Guards every change handler and stays false until InitializeCustomization has filled all
        /// controls. Assigning control values raises Toggled, ValueChanged, TextChanged and
        /// SelectionChanged, which would otherwise rewrite the INI with partial values and refresh
        /// the widget while loading.
        /// </summary>
        bool CanSetValues = false;
        /// <summary>
        /// Identifies the widget being customized; it forms the INI file name and is matched
        /// against AppShortcutWidget.ID and AllWidgets entries.
        /// </summary>
        public string ID { get; set; }
        private MainWindow ParentMainWindow { get; set; }

		/// <summary>
		/// Reused across clicks; its FileOk handler copies the chosen path into AppURL. No Filter
		/// is set, so any file can be picked.
		/// </summary>
		OpenFileDialog ApplicationOpenFileDialog = new OpenFileDialog();
        OpenFileDialog AppIconOpenFileDialog = new OpenFileDialog();
        /// <summary>
        /// Read from settings.ini; when true, dragging the window with the mouse is turned off.
        /// </summary>
        bool BetterTouchSupport = false;
        /// <summary>
        /// Roaming application data folder with a trailing backslash, prefixed to every INI path
        /// below.
        /// </summary>
        string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        public AppShortcutWidgetCustomize(MainWindow ParentMainWindow, string ID)
        {
            // Theme colours are applied only once the window has rendered. Until then LastAppTheme
            // holds the enum's default value, so an earlier timer tick may restyle the window on
            // its own.
            ContentRendered += (sender, e) =>
            {
                InitializeTheme();
            };
            // Makes BlackWhiteBackground and ShadowOpacity available to XAML bindings on this
            // window.
            DataContext = this;

            this.ID = ID;
            this.ParentMainWindow = ParentMainWindow;
            // Controls must exist before InitializeCustomization assigns their values, so this
            // order is required.
            InitializeComponent();
            InitializeCustomization();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler moves its
            // work onto the dispatcher. The timer is stopped in Window_Closed.
            CheckAppTheme = new System.Timers.Timer();
            CheckAppTheme.Interval = 50;
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();

            ApplicationOpenFileDialog.FileOk += OpenFileDialog_FileOk;
            ApplicationOpenFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            AppIconOpenFileDialog.FileOk += AppIconOpenFileDialog_FileOk;
            AppIconOpenFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            AppIconOpenFileDialog.Filter = "Image files (*.png;*.jpg;*.jpeg;*.ico)|*.png;*.jpg;*.jpeg;*.ico";
        }

        /// <summary>
        /// Applies the current light or dark theme once: the bound background brush and shadow
        /// opacity, window colours, number box styling and the window chrome. It then records the
        /// theme in LastAppTheme so the polling timer reacts only to later changes.
        /// </summary>
        private void InitializeTheme()
        {
            var CurrentTheme = ThemeManager.Current;
            if (CurrentTheme.ActualApplicationTheme == ApplicationTheme.Dark)
            {
                BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                ShadowOpacity = 0.7f;
                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
			}
            else
            {
                BlackWhiteBackground = Brushes.White;
                ShadowOpacity = 0.3f;
                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
            }
            LastAppTheme = CurrentTheme.ActualApplicationTheme;

            MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
            MoreUtilities.SetEleTheme(IconCornerRadiusNumberBox);
            MoreUtilities.SetEleTheme(AppShortcutFontSizeNumberBox);
            MoreUtilities.SetEleTheme(AppIconSizeNumberBox);
            MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
            MoreUtilities.SetEleTheme(WidgetWidthNumberBox);

            // A GlassFrameThickness of -1 extends the frame over the whole window. CaptionHeight
            // 20 keeps a 20-pixel band at the top as the caption, and ResizeBorderThickness 5
            // gives the resize edges.
            WindowChrome.SetWindowChrome(this, new WindowChrome { CaptionHeight = 20, ResizeBorderThickness = new Thickness(5), CornerRadius = new CornerRadius(0), GlassFrameThickness = new Thickness(-1), UseAeroCaptionButtons = true });
        }

        /// <summary>
        /// Loads each stored setting into its control, using a built-in default when a key is
        /// missing; for example, Width falls back to "300" and Height to "150". bool.Parse accepts
        /// only "True" or "False" in any case, and double.Parse uses the current culture, so a
        /// malformed stored value throws here.
        /// </summary>
        private void InitializeCustomization()
        {
            // Per-widget settings live in %appdata%\FenleZa\Widgets\widget_<ID>.ini. Every
            // handler below opens this same file and writes one key.
            var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
            TitleTextBlock.Text = Ini.Read("Name", "Main") + " - Customize";

            var SettingsIni = new IniFile(AppDataURL + "FenleZa/settings.ini");
            // settings.ini is the application-wide file; a missing BetterTouchSupport key counts
            // as false.
            BetterTouchSupport = bool.Parse(SettingsIni.KeyExists("BetterTouchSupport", "Preferences") ? SettingsIni.Read("BetterTouchSupport", "Preferences") : "false");
            CanMoveToggleSwitch.IsOn = bool.Parse(Ini.KeyExists("CanMove", "Main") ? Ini.Read("CanMove", "Main") : "true");
            VisibleToggleSwitch.IsOn = bool.Parse(Ini.KeyExists("Visible", "Main") ? Ini.Read("Visible", "Main") : "true");
            WidgetWidthNumberBox.Value = double.Parse(Ini.KeyExists("Width", "Main") ? Ini.Read("Width", "Main") : "300");
            WidgetHeightNumberBox.Value = double.Parse(Ini.KeyExists("Height", "Main") ? Ini.Read("Height", "Main") : "150");
            AlwaysTopCheckBox.IsChecked = bool.Parse(Ini.KeyExists("AlwaysTop", "Main") ? Ini.Read("AlwaysTop", "Main") : "false");
            UnclickableCheckBox.IsChecked = bool.Parse(Ini.KeyExists("Unclickable", "Main") ? Ini.Read("Unclickable", "Main") : "false");

            AppShortcutNameTextBox.Text = Ini.KeyExists("AppName", "Preferences") ? Ini.Read("AppName", "Preferences") : "Application";
            AppIconSizeNumberBox.Value = double.Parse(Ini.KeyExists("AppIconSize", "Preferences") ? Ini.Read("AppIconSize", "Preferences") : "70");
            AppURLTextBox.Text = Ini.KeyExists("AppURL", "Preferences") ? Ini.Read("AppURL", "Preferences") : "";
            ShortcutNameVisibleToggleSwitch.IsOn = bool.Parse(Ini.KeyExists("ShortcutNameVisible", "Preferences") ? Ini.Read("ShortcutNameVisible", "Preferences") : "true");
            // Enabled states are set to match the toggles here because the toggle handlers, which
            // normally keep them in sync, skip their work while CanSetValues is false.
            AppShortcutNameTextBox.IsEnabled = ShortcutNameVisibleToggleSwitch.IsOn;
            CustomAppIconToggleSwitch.IsOn = bool.Parse(Ini.KeyExists("CustomAppIcon", "Preferences") ? Ini.Read("CustomAppIcon", "Preferences") : "false");
            CustomAppIconURLTextBox.Text = Ini.KeyExists("CustomAppIconURL", "Preferences") ? Ini.Read("CustomAppIconURL", "Preferences") : "";
            CustomAppIconURLTextBox.IsEnabled = CustomAppIconToggleSwitch.IsOn;
            SelectAppIconButton.IsEnabled = CustomAppIconToggleSwitch.IsOn;
            AppIconVisibleToggleSwitch.IsOn = bool.Parse(Ini.KeyExists("AppIconVisible", "Preferences") ? Ini.Read("AppIconVisible", "Preferences") : "true");
            CustomAppIconToggleSwitch.IsEnabled = AppIconVisibleToggleSwitch.IsOn;
            // These override the two assignments above: the icon path box and picker button are
            // enabled only when the icon is visible and a custom icon is chosen.
            CustomAppIconURLTextBox.IsEnabled = AppIconVisibleToggleSwitch.IsOn && CustomAppIconToggleSwitch.IsOn;
            SelectAppIconButton.IsEnabled = AppIconVisibleToggleSwitch.IsOn && CustomAppIconToggleSwitch.IsOn;
            AppIconSizeNumberBox.IsEnabled = AppIconVisibleToggleSwitch.IsOn;

            AppShortcutFontSizeNumberBox.Value = double.Parse(Ini.KeyExists("AppShortcutNameFontSize", "Appearance") ? Ini.Read("AppShortcutNameFontSize", "Appearance") : "48");
            // Colours are stored as strings ColorConverter can parse, such as the "#AARRGGBB" form
            // Color.ToString produces; the default Color.FromArgb(60, 0, 0, 0) would be written as
            // "#3C000000".
            BackgroundColorPicker.SelectedColor = Ini.KeyExists("Background", "Appearance") ? (Color)ColorConverter.ConvertFromString(Ini.Read("Background", "Appearance")) : Color.FromArgb(60, 0, 0, 0);
            AppShortcutForegroundColorPicker.SelectedColor = Ini.KeyExists("AppShortcutNameForeground", "Appearance") ? (Color)ColorConverter.ConvertFromString(Ini.Read("AppShortcutNameForeground", "Appearance")) : Color.FromArgb(255, 255, 255, 255);
            BgCornerRadiusNumberBox.Value = double.Parse(Ini.KeyExists("CornerRadius", "Appearance") ? Ini.Read("CornerRadius", "Appearance") : "25");
            IconCornerRadiusNumberBox.Value = double.Parse(Ini.KeyExists("IconCornerRadius", "Appearance") ? Ini.Read("IconCornerRadius", "Appearance") : "0");
            AppShortcutNameFontStyleComboBox.Text = Ini.KeyExists("AppShortcutNameFontStyle", "Appearance") ? Ini.Read("AppShortcutNameFontStyle", "Appearance") : "Normal";
            AppShortcutNameFontWeightComboBox.Text = Ini.KeyExists("AppShortcutNameFontWeight", "Appearance") ? Ini.Read("AppShortcutNameFontWeight", "Appearance") : "Normal";
            // After clearing Items, one ComboBoxItem per installed font is added. Each item is
            // rendered in its own family and holds a WPF FontFamily as content, so the stored name
            // can be matched against the item text.
            AppShortcutFontFamilyComboBox.Items.Clear();
            using InstalledFontCollection installedFontCollection = new InstalledFontCollection();
            var fontFamilies = installedFontCollection.Families;
            foreach (System.Drawing.FontFamily ff in fontFamilies)
            {
                var Font = new System.Windows.Media.FontFamily(ff.Name);
                var Item = new ComboBoxItem();
                Item.FontFamily = Font;
                Item.Content = Font;
                AppShortcutFontFamilyComboBox.Items.Add(Item);
            }
            AppShortcutFontFamilyComboBox.Text = Ini.KeyExists("AppShortcutNameFont", "Appearance") ? Ini.Read("AppShortcutNameFont", "Appearance") : "Segoe UI Variable Display";

            // From here on every control change is persisted.
            CanSetValues = true;
        }

        /// <summary>
        /// Calls InitializeWidget on each open AppShortcutWidget whose ID matches this one. ToList
        /// takes a snapshot of the application's window list before iterating, and if no such
        /// widget is open nothing happens.
        /// </summary>
        private void RefreshWidget()
        {
            foreach (var Win in Application.Current.Windows.OfType<AppShortcutWidget>().ToList())
            {
                if (Win.ID == ID)
                {
                    Win.InitializeWidget();
                }
            }
        }

        #region Theme

        /// <summary>
        /// Theme seen at the last check; each tick compares against it so restyling runs only when
        /// the theme actually changes.
        /// </summary>
        ApplicationTheme LastAppTheme;
        System.Timers.Timer CheckAppTheme;
        /// <summary>
        /// Runs every 50 ms, and BeginInvoke queues the body on the UI thread because the timer
        /// thread may not touch WPF objects. On a theme change this also recolours the two colour
        /// pickers' drop-down, tab and header brushes, which InitializeTheme does not. The
        /// settings.ini accent check after that runs on every tick, whether or not the theme
        /// changed.
        /// </summary>
        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var CurrentTheme = ThemeManager.Current;
                if (CurrentTheme.ActualApplicationTheme != LastAppTheme)
                {
                    if (CurrentTheme.ActualApplicationTheme == ApplicationTheme.Dark)
                    {
                        MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Dark, MainScrollViewer, TitleTextBlock);
                        BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
                        ShadowOpacity = 0.7f;
                        BackgroundColorPicker.DropDownBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.TabBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        BackgroundColorPicker.HeaderForeground = Brushes.White;
                        BackgroundColorPicker.TabForeground = Brushes.White;
                        AppShortcutForegroundColorPicker.DropDownBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        AppShortcutForegroundColorPicker.TabBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        AppShortcutForegroundColorPicker.HeaderBackground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        AppShortcutForegroundColorPicker.HeaderForeground = Brushes.White;
                        AppShortcutForegroundColorPicker.TabForeground = Brushes.White;
                    }
                    else
                    {
                        MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Light, MainScrollViewer, TitleTextBlock);
						BlackWhiteBackground = Brushes.White;
                        ShadowOpacity = 0.3f;
                        BackgroundColorPicker.DropDownBackground = Brushes.White;
                        BackgroundColorPicker.TabBackground = Brushes.White;
                        BackgroundColorPicker.HeaderBackground = Brushes.White;
                        BackgroundColorPicker.HeaderForeground = Brushes.Black;
                        BackgroundColorPicker.TabForeground = Brushes.Black;
                        AppShortcutForegroundColorPicker.DropDownBackground = Brushes.White;
                        AppShortcutForegroundColorPicker.TabBackground = Brushes.White;
                        AppShortcutForegroundColorPicker.HeaderBackground = Brushes.White;
                        AppShortcutForegroundColorPicker.HeaderForeground = Brushes.Black;
                        AppShortcutForegroundColorPicker.TabForeground = Brushes.Black;
                    }
                    LastAppTheme = CurrentTheme.ActualApplicationTheme;

                    MoreUtilities.SetEleTheme(BgCornerRadiusNumberBox);
                    MoreUtilities.SetEleTheme(IconCornerRadiusNumberBox);
                    MoreUtilities.SetEleTheme(AppShortcutFontSizeNumberBox);
                    MoreUtilities.SetEleTheme(AppIconSizeNumberBox);
                    MoreUtilities.SetEleTheme(WidgetHeightNumberBox);
                    MoreUtilities.SetEleTheme(WidgetWidthNumberBox);

                    WindowChrome.SetWindowChrome(this, new WindowChrome { CaptionHeight = 20, ResizeBorderThickness = new Thickness(5), CornerRadius = new CornerRadius(0), GlassFrameThickness = new Thickness(-1), UseAeroCaptionButtons = true });
                }
                var Ini = new IniFile(AppDataURL + "FenleZa/settings.ini");
                // A missing UseSystemAccentColor key counts as true, so the accent follows the
                // system by default.
                if (bool.Parse(Ini.KeyExists("UseSystemAccentColor", "Appearance") ? Ini.Read("UseSystemAccentColor", "Appearance") : "true"))
                {
                    ThemeManager.Current.AccentColor = MoreUtilities.GetSystemAccentColor();
                }
            }));
        }
		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so a subscriber removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Bound background brush: semi-transparent grey with alpha 30 in the dark theme, white in
        /// the light theme.
        /// </summary>
        private Brush _BlackWhiteBackground;
        public Brush BlackWhiteBackground
        {
            get => _BlackWhiteBackground;
            set
            {
                _BlackWhiteBackground = value;
                OnPropertyChanged("BlackWhiteBackground");
            }
        }
        /// <summary>
        /// Bound shadow opacity: 0.7 in the dark theme, 0.3 in the light theme.
        /// </summary>
        private float _ShadowOpacity;
        public float ShadowOpacity
        {
            get => _ShadowOpacity;
            set
            {
                _ShadowOpacity = value;
                OnPropertyChanged("ShadowOpacity");
            }
        }
		#endregion

		/// <summary>
		/// Every AllWidgets entry with this ID gets CanConfig set to true. Removing and reinserting
		/// it at index i stores the modified entry back in the same position, so the loop's
		/// indexing is unchanged. The timer is stopped last so no further theme ticks run.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
        {
            for (int i = 0; i < ParentMainWindow.AllWidgets.Count; i++)
            {
                if (ParentMainWindow.AllWidgets[i].ID == ID)
                {
                    var Widget = ParentMainWindow.AllWidgets[i];
                    Widget.Name = ParentMainWindow.AllWidgets[i].Name;
                    Widget.CanConfig = true;
                    ParentMainWindow.AllWidgets.RemoveAt(i);
                    ParentMainWindow.AllWidgets.Insert(i, Widget);
                }
            }
            CheckAppTheme.Stop();
		}

        /// <summary>
        /// Pattern shared by the handlers below: when CanSetValues is true, open this widget's INI
        /// file, write one key, then call RefreshWidget so any open widget with this ID
        /// reinitializes. bool values are written as "True" or "False", which bool.Parse reads back
        /// on load.
        /// </summary>
        private void CanMoveToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                Ini.Write("CanMove", CanMoveToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
            }
        }

        /// <summary>
        /// A left-button press anywhere on the window starts a drag unless BetterTouchSupport is
        /// on. Focus is cleared in either case, so clicking the background leaves any edited text
        /// box.
        /// </summary>
        private void WidgetCustomizeWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				if (!BetterTouchSupport)
				{
					DragMove();
				}
			}
			Keyboard.ClearFocus();
		}

        private void VisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("Visible", VisibleToggleSwitch.IsOn.ToString(), "Main");
                RefreshWidget();
			}
        }

        /// <summary>
        /// Same number cleanup used by every NumberBox handler: an empty box (NaN) or a value below
        /// Minimum is set to Minimum. If the value's text in the current culture contains a comma,
        /// e.g. 12.5 formatted as "12,5", only the part before it, "12", is kept. Assigning
        /// sender.Value can raise ValueChanged again, so the key may be written more than once per
        /// edit.
        /// </summary>
        private void AppShortcutNameFontSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
				if (sender.Value < sender.Minimum || double.IsNaN(sender.Value)) sender.Value = sender.Minimum;
				if (sender.Value.ToString().Contains(',')) sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AppShortcutNameFontSize", sender.Value.ToString(), "Appearance");
                RefreshWidget();
			}
        }

        private void WidgetWidthNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
				if (sender.Value < sender.Minimum || double.IsNaN(sender.Value)) sender.Value = sender.Minimum;
				if (sender.Value.ToString().Contains(',')) sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				// WidgetWidthNumberBox is the sender here, so this writes the cleaned-up value.
				Ini.Write("Width", WidgetWidthNumberBox.Value.ToString(), "Main");
                RefreshWidget();
			}
        }

        private void WidgetHeightNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
				if (sender.Value < sender.Minimum || double.IsNaN(sender.Value)) sender.Value = sender.Minimum;
				if (sender.Value.ToString().Contains(',')) sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("Height", WidgetHeightNumberBox.Value.ToString(), "Main");
                RefreshWidget();
			}
        }

        private void BackgroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				// SelectedColor is nullable; its string is the "#AARRGGBB" form that
				// InitializeCustomization reads back through ColorConverter.
				Ini.Write("Background", BackgroundColorPicker.SelectedColor.ToString(), "Appearance");
                RefreshWidget();
			}
        }

        private void AppShortcutNameForegroundColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues)
            {
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AppShortcutNameForeground", AppShortcutForegroundColorPicker.SelectedColor.ToString(), "Appearance");
                RefreshWidget();
			}
        }

        private void AppShortcutNameFontFamilyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				// Each item's Content is the FontFamily added in InitializeCustomization, so its
				// ToString yields the family name stored as AppShortcutNameFont.
				var SelectedItem = AppShortcutFontFamilyComboBox.SelectedValue as ComboBoxItem;
				Ini.Write("AppShortcutNameFont", SelectedItem.Content.ToString(), "Appearance");
                RefreshWidget();
			}
        }

        private void BgCornerRadiusNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
				if (sender.Value < sender.Minimum || double.IsNaN(sender.Value)) sender.Value = sender.Minimum;
				if (sender.Value.ToString().Contains(',')) sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("CornerRadius", BgCornerRadiusNumberBox.Value.ToString(), "Appearance");
                RefreshWidget();
			}
        }

        private void AppShortcutNameFontStyleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				// SelectedValue is a ComboBoxItem whose ToString is its type name, a colon and its
				// content, e.g. "System.Windows.Controls.ComboBoxItem: Italic". Removing the
				// prefix stores just "Italic", which the loader assigns back through
				// ComboBox.Text.
				Ini.Write("AppShortcutNameFontStyle", AppShortcutNameFontStyleComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
			}
        }

        private void AppShortcutNameFontWeightComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CanSetValues)
            {
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AppShortcutNameFontWeight", AppShortcutNameFontWeightComboBox.SelectedValue.ToString().Replace("System.Windows.Controls.ComboBoxItem: ", ""), "Appearance");
                RefreshWidget();
			}
        }

		/// <summary>
		/// Writes on every text change, so the widget reinitializes once per character typed.
		/// </summary>
		private void AppShortcutNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (CanSetValues)
			{
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AppName", AppShortcutNameTextBox.Text, "Preferences");
                RefreshWidget();
			}
		}

		private void AppIconSizeNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
				if (sender.Value < sender.Minimum || double.IsNaN(sender.Value)) sender.Value = sender.Minimum;
				if (sender.Value.ToString().Contains(',')) sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AppIconSize", sender.Value.ToString(), "Preferences");
                RefreshWidget();
			}
        }

		private void AppURLTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (CanSetValues)
			{
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AppURL", AppURLTextBox.Text, "Preferences");
                RefreshWidget();
			}
		}


		/// <summary>
		/// Also disables the name box while the name is hidden; hiding does not clear the stored
		/// AppName.
		/// </summary>
		private void ShortcutNameVisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
		{
			if (CanSetValues)
			{
				AppShortcutNameTextBox.IsEnabled = ShortcutNameVisibleToggleSwitch.IsOn;
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("ShortcutNameVisible", ShortcutNameVisibleToggleSwitch.IsOn.ToString(), "Preferences");
                RefreshWidget();
			}
		}

		/// <summary>
		/// The path box and picker button follow this toggle only; AppIconVisibleToggleSwitch also
		/// disables them when the icon is hidden.
		/// </summary>
		private void CustomAppIconToggleSwitch_Toggled(object sender, RoutedEventArgs e)
		{
			if (CanSetValues)
			{
				CustomAppIconURLTextBox.IsEnabled = CustomAppIconToggleSwitch.IsOn;
				SelectAppIconButton.IsEnabled = CustomAppIconToggleSwitch.IsOn;
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("CustomAppIcon", CustomAppIconToggleSwitch.IsOn.ToString(), "Preferences");
                RefreshWidget();
			}
		}

		private void CustomAppIconURLTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (CanSetValues)
			{
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("CustomAppIconURL", CustomAppIconURLTextBox.Text, "Preferences");
                RefreshWidget();
			}
		}

		private void IconCornerRadiusNumberBox_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        {
            if (CanSetValues)
            {
				if (sender.Value < sender.Minimum || double.IsNaN(sender.Value)) sender.Value = sender.Minimum;
				if (sender.Value.ToString().Contains(',')) sender.Value = double.Parse(sender.Value.ToString().Split(',')[0]);

				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("IconCornerRadius", sender.Value.ToString(), "Appearance");
                RefreshWidget();
			}
        }

        /// <summary>
        /// FileOk fires only when a file is accepted, so cancelling the dialog writes nothing.
        /// </summary>
        private void SelectApplicationButton_Click(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
				ApplicationOpenFileDialog.ShowDialog();
			}
        }
		/// <summary>
		/// Setting AppURLTextBox.Text raises AppURLTextBox_TextChanged, which already writes AppURL
		/// and refreshes; the write below then stores the same path again.
		/// </summary>
		private void OpenFileDialog_FileOk(object sender, CancelEventArgs e)
		{
            if (CanSetValues)
            {
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                AppURLTextBox.Text = ApplicationOpenFileDialog.FileName;

				Ini.Write("AppURL", ApplicationOpenFileDialog.FileName, "Preferences");
                RefreshWidget();
			}
		}

		private void SelectAppIconButton_Click(object sender, RoutedEventArgs e)
		{
			if (CanSetValues)
			{
                AppIconOpenFileDialog.ShowDialog();
			}
		}

		/// <summary>
		/// Same flow as OpenFileDialog_FileOk but for CustomAppIconURL; the dialog's filter limits
		/// choices to png, jpg, jpeg and ico files.
		/// </summary>
		private void AppIconOpenFileDialog_FileOk(object sender, CancelEventArgs e)
		{
			if (CanSetValues)
			{
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				CustomAppIconURLTextBox.Text = AppIconOpenFileDialog.FileName;

				Ini.Write("CustomAppIconURL", AppIconOpenFileDialog.FileName, "Preferences");
                RefreshWidget();
			}
		}

		/// <summary>
		/// Centres the widget horizontally in its screen's working area while keeping its top. With
		/// a working area at X 0 and width 1920 and a widget 300 wide, the new left is 0 + 960 -
		/// 150 = 810; the widget width is truncated to int before halving.
		/// </summary>
		private void CenterPositionX_Click(object sender, RoutedEventArgs e)
		{
            foreach (var Win in Application.Current.Windows.OfType<AppShortcutWidget>().ToList())
            {
                if (Win.ID == ID)
                {
					var WorkingArea = MoreUtilities.GetWorkingArea(Win);
					Win.SetPosition(WorkingArea.X + WorkingArea.Width / 2 - (int)Win.Width / 2, (int)Win.Top);
				}
			}
		}

        /// <summary>
        /// Vertical counterpart: keeps the left edge and sets top to WorkingArea.Y +
        /// WorkingArea.Height / 2 - height / 2. For example, 0 + 1040 / 2 - 150 / 2 = 520 - 75 =
        /// 445.
        /// </summary>
        private void CenterPositionY_Click(object sender, RoutedEventArgs e)
        {
			foreach (var Win in Application.Current.Windows.OfType<AppShortcutWidget>().ToList())
			{
				if (Win.ID == ID)
				{
					var WorkingArea = MoreUtilities.GetWorkingArea(Win);
					Win.SetPosition((int)Win.Left, WorkingArea.Y + WorkingArea.Height / 2 - (int)Win.Height / 2);
				}
			}
		}

        /// <summary>
        /// Only constructs a SetPositionWindow for this ID; nothing is called on it here afterward.
        /// </summary>
        private void SetPositionButton_Click(object sender, RoutedEventArgs e)
        {
			var WindowToMove = new SetPositionWindow(ID);
		}

		/// <summary>
		/// IsChecked is a nullable bool, so ToString gives "True" or "False" for a two-state box,
		/// matching what bool.Parse expects on load.
		/// </summary>
		private void AlwaysTopCheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (CanSetValues)
			{
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AlwaysTop", AlwaysTopCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
			}
		}

		private void UnclickableCheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (CanSetValues)
			{
				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("Unclickable", UnclickableCheckBox.IsChecked.ToString(), "Main");
                RefreshWidget();
			}
		}

		/// <summary>
		/// Icon size and the custom-icon toggle follow this switch directly. The path box and
		/// picker button need both this switch and the custom-icon toggle on, the same rule
		/// InitializeCustomization applies at load.
		/// </summary>
		private void AppIconVisibleToggleSwitch_Toggled(object sender, RoutedEventArgs e)
		{
			if (CanSetValues)
			{
				AppIconSizeNumberBox.IsEnabled = AppIconVisibleToggleSwitch.IsOn;
				CustomAppIconToggleSwitch.IsEnabled = AppIconVisibleToggleSwitch.IsOn;
				CustomAppIconURLTextBox.IsEnabled = AppIconVisibleToggleSwitch.IsOn && CustomAppIconToggleSwitch.IsOn;
				SelectAppIconButton.IsEnabled = AppIconVisibleToggleSwitch.IsOn && CustomAppIconToggleSwitch.IsOn;

				var Ini = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
				Ini.Write("AppIconVisible", AppIconVisibleToggleSwitch.IsOn.ToString(), "Preferences");
                RefreshWidget();
			}
		}
	}
}
