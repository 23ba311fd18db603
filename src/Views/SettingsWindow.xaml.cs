/*
 * Shows and edits the settings in settings.ini. Each toggle's Tag names its "Section/Key", so one
 * loop loads every switch and one handler saves any of them. A toggle change writes its value,
 * updates which controls are enabled, applies the theme and accent colour, and syncs the Run key
 * with RunOnStartup. A 50 ms timer reads BetterTouchSupport again on the UI thread and repaints
 * when the application theme changes. Closing the window stops the timer.
 */
using System;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using FenleZa.Utility;
using MicaWPF.Controls;
using Microsoft.Win32;
using ModernWpf;
using ModernWpf.Controls;

namespace FenleZa.Views
{
    /// <summary>
    /// The program's settings, kept in %APPDATA%\FenleZa\settings.ini. Each control shows the stored
    /// value or its default and writes "True"/"False" (or the colour) on change. MainWindow creates
    /// this window before it creates the FenleZa folder, so nothing is written until a control
    /// changes.
    /// </summary>
    public partial class SettingsWindow : MicaWindow
    {
        /// <summary>
        /// Stays false while the constructor loads stored values; setting IsOn and SelectedColor
        /// raises Toggled and SelectedColorChanged, and this flag keeps those handlers from writing
        /// the values straight back.
        /// </summary>
        private bool CanSetValues = false;
        private bool BetterTouchSupport;
        private ApplicationTheme LastAppTheme;
        private Timer CheckAppTheme = new Timer();
        private string SettingsURL = Environment.GetEnvironmentVariable("appdata") + "\\FenleZa\\settings.ini";

        public SettingsWindow()
        {
            ContentRendered += (sender, e) => InitializeTheme();
            InitializeComponent();

            IniFile SettingsConfig = new(SettingsURL);
            foreach (ToggleSwitch toggle in new[] { HideOnStartupToggleSwitch, RunOnStartupToggleSwitch, SystemTrayNotifyToggleSwitch, BetterTouchSupportToggleSwitch, UseSystemThemeToggleSwitch, UseDarkThemeToggleSwitch, UseSystemAccentColorToggleSwitch })
            {
                // A Tag of "Preferences/BetterTouchSupport" gives place[0] = "Preferences" (the
                // section) and place[1] = "BetterTouchSupport" (the key).
                string[] place = toggle.Tag.ToString().Split('/');
                // The defaults of the keys as the rest of the program reads them.
                string fallback = place[1] == "HideOnStartup" || place[1] == "BetterTouchSupport" ? "false" : "true";
                toggle.IsOn = bool.Parse(SettingsConfig.KeyExists(place[1], place[0]) ? SettingsConfig.Read(place[1], place[0]) : fallback);
            }
            // The colour is stored with Color.ToString, as "#AARRGGBB", which ColorConverter reads
            // back. With no stored colour, the picker starts from ModernWpf's current accent.
            AccentColorPicker.SelectedColor = SettingsConfig.KeyExists("AccentColor", "Appearance") ? (Color)ColorConverter.ConvertFromString(SettingsConfig.Read("AccentColor", "Appearance")) : ThemeManager.Current.ActualAccentColor;
            UseDarkThemeToggleSwitch.IsEnabled = !UseSystemThemeToggleSwitch.IsOn;
            AccentColorPicker.IsEnabled = !UseSystemAccentColorToggleSwitch.IsOn;
            // Run here as well, so the Run key matches the stored setting even when no toggle ever
            // changes.
            SetRunOnStartup();
            CanSetValues = true;

            CheckAppTheme.Interval = 50;
            CheckAppTheme.Elapsed += CheckAppTheme_Elapsed;
            CheckAppTheme.Start();
        }

        private void SettingToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (CanSetValues)
            {
                ToggleSwitch toggle = (ToggleSwitch)sender;
                string[] place = toggle.Tag.ToString().Split('/');
                // IsOn.ToString() writes "True" or "False", which the constructor's bool.Parse
                // reads back.
                new IniFile(SettingsURL).Write(place[1], toggle.IsOn.ToString(), place[0]);

                UseDarkThemeToggleSwitch.IsEnabled = !UseSystemThemeToggleSwitch.IsOn;
                AccentColorPicker.IsEnabled = !UseSystemAccentColorToggleSwitch.IsOn;
                // A null theme follows the Windows app theme.
                ThemeManager.Current.ApplicationTheme = UseSystemThemeToggleSwitch.IsOn ? null : UseDarkThemeToggleSwitch.IsOn ? ApplicationTheme.Dark : ApplicationTheme.Light;
                // Every toggle applies the theme and accent again, so the same handler can serve
                // all seven switches.
                ApplyAccentColor();
                SetRunOnStartup();
            }
        }

        private void AccentColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (CanSetValues && AccentColorPicker.SelectedColor != null)
            {
                new IniFile(SettingsURL).Write("AccentColor", AccentColorPicker.SelectedColor.ToString(), "Appearance");
                ApplyAccentColor();
            }
        }

        private void ApplyAccentColor()
        {
            // With the system accent on, the colour is read from the registry on each call;
            // otherwise the picker's colour is used, or the current accent when the picker holds
            // none.
            ThemeManager.Current.AccentColor = UseSystemAccentColorToggleSwitch.IsOn ? MoreUtilities.GetSystemAccentColor() : AccentColorPicker.SelectedColor ?? ThemeManager.Current.ActualAccentColor;
        }

        /// <summary>
        /// Adds the program to the current user's Run key while RunOnStartup is on, and removes it
        /// while it is off.
        /// </summary>
        private void SetRunOnStartup()
        {
            // CreateSubKey opens the key for writing, and creates it if it is absent.
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                if (RunOnStartupToggleSwitch.IsOn)
                {
                    // The path is quoted so that a path with spaces is still read as one command.
                    run.SetValue("FenleZa", "\"" + Process.GetCurrentProcess().MainModule.FileName + "\"");
                }
                else
                {
                    // With false as the second argument, a missing value throws no exception.
                    run.DeleteValue("FenleZa", false);
                }
            }
        }

        private void CheckAppTheme_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                IniFile SettingsConfig = new(SettingsURL);
                BetterTouchSupport = bool.Parse(SettingsConfig.KeyExists("BetterTouchSupport", "Preferences") ? SettingsConfig.Read("BetterTouchSupport", "Preferences") : "false");
                if (LastAppTheme != ThemeManager.Current.ActualApplicationTheme)
                {
                    InitializeTheme();
                }
            }));
        }

        private void InitializeTheme()
        {
            // Recording the theme before painting lets the timer stop repainting until the theme
            // changes again.
            LastAppTheme = ThemeManager.Current.ActualApplicationTheme;
            this.SetWindowColors(LastAppTheme == ApplicationTheme.Dark ? MicaWPF.WindowsTheme.Dark : MicaWPF.WindowsTheme.Light, MainScrollViewer);
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 20,
                ResizeBorderThickness = new Thickness(5),
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(-1),
                UseAeroCaptionButtons = true
            });
        }

        private void AppSettingsWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && !BetterTouchSupport)
            {
                DragMove();
            }
            Keyboard.ClearFocus();
        }

        private void AppSettingsWindow_Closed(object sender, EventArgs e)
        {
            // Stops the settings reads and theme checks once the window is closed.
            CheckAppTheme.Stop();
        }
    }
}
