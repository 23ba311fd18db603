/*
 * Runs the main window of a desktop widget app: it keeps one running instance, follows the system
 * light or dark theme and accent color, and manages widget windows whose settings live in
 * per-widget INI files under %APPDATA%\FenleZa\Widgets. The constructor creates the folders, turns
 * each widget file into a widget window plus an entry in AllWidgets, and starts a 50 ms timer that
 * keeps theme colors in step; InitializeApplication applies the first theme once content has
 * rendered. Handlers find their entry by reading the sender's Tag as an index into AllWidgets,
 * then edit the matching widget_<ID>.ini and the open window with that ID. Closing hides the
 * window to the tray, and settings.ini also stores preferences, shown-dialog flags and an
 * interaction counter that triggers one-off dialogs.
 */
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using FenleZa.Views;
using FenleZa.Widgets;
using Hardcodet.Wpf.TaskbarNotification;
using MicaWPF.Controls;
using ModernWpf.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ModernWpf.Controls.Primitives;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using ModernWpf;
using Microsoft.Win32;
using Timer = System.Timers.Timer;
using System.Windows.Input;
using System.Windows.Shell;
using System.Threading;
using WindowsTheme = MicaWPF.WindowsTheme;

namespace FenleZa
{
	public partial class MainWindow : MicaWindow, INotifyPropertyChanged
	{
		#region Private Variables
		/// <summary>
		/// Count of user interactions, loaded from the Statistics section at startup and raised by
		/// one in StatisticsAddInteration, which also decides from it which dialog to show.
		/// </summary>
		private int InteractionStatistics;
		#endregion

		/// <summary>
		/// Flags mirroring the Discord, Donate and Socials keys of the Dialog section; they are
		/// read once in InitializeApplication, and only the Socials flag affects which dialog is
		/// shown.
		/// </summary>
		private bool DiscordDialogShowed;
		private bool DonateDialogShowed;
		private bool SocialsDialogShowed;
		private Timer GetOtherFenleZaAppsTimer;
		/// <summary>
		/// Last text read from settings.ini by the theme timer, compared each tick to spot a
		/// changed file.
		/// </summary>
		private string LastConfig;
		private bool BackgroundBlur;
		/// <summary>
		/// When true, dragging the window by mouse is turned off; it is re-read from Preferences on
		/// every theme timer tick.
		/// </summary>
		private bool BetterTouchSupport;
		private IntPtr hWnd;
		/// <summary>
		/// Theme the colors were last applied for; the theme timer recolors only when the actual
		/// theme no longer matches it.
		/// </summary>
		private ApplicationTheme LastAppTheme;
		Brush _BlackWhiteBackground;
		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Copying the handler to a local before the null check keeps a subscriber that leaves
		/// between the check and the call from causing a null invocation.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Panel background shared by the window and every widget entry: white in light theme, a
		/// translucent gray in dark theme; setting it raises PropertyChanged so bindings pick up
		/// the new brush.
		/// </summary>
		public Brush BlackWhiteBackground
		{
			get { return _BlackWhiteBackground; }
			set { _BlackWhiteBackground = value; OnPropertyChanged("BlackWhiteBackground"); }
		}

		/// <summary>
		/// One entry per widget file, in load order; an entry's position here is the index that the
		/// handlers read back from a control's Tag.
		/// </summary>
		public ObservableCollection<Widget> AllWidgets { get; } = new();
		/// <summary>
		/// Created up front; its Closed handler sets this field to null, and SettingsButton_Click
		/// builds a new one when it finds null.
		/// </summary>
		public SettingsWindow AppSettingsWindow = new();
		/// <summary>
		/// Base path is the %APPDATA% environment value with a trailing backslash; every settings
		/// and widget path below is built on it.
		/// </summary>
		private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";
		private Storyboard SmoothScrollStoryboard = new();
		/// <summary>
		/// Theme polling timer; its Elapsed runs on a worker thread, so its handler marshals all
		/// work to the dispatcher.
		/// </summary>
		private Timer CheckWindow = new();
		/// <summary>
		/// While true, AddWidgetToAllWidgets skips its scroll animation, so entries loaded during
		/// construction do not scroll the list.
		/// </summary>
		private bool FirstSetup = true;
		public MainWindow()
		{
			// Theme and accent setup waits until the window has rendered, since it sets shadow
			// opacity and recolors the list, which exist only after InitializeComponent.
			ContentRendered += async (obj, args) =>
			{
				InitializeApplication();
				
			};

			IniFile SettingsConfig = new(AppDataURL + "FenleZa/settings.ini");
			// The timer runs only in the first instance, which then ends every later one.
			GetOtherFenleZaAppsTimer = new()
			{
				Interval = 10,
				Enabled = false
			};
			GetOtherFenleZaAppsTimer.Elapsed += GetOtherFenleZaAppsTimer_Elapsed;
			// The count includes this process, so exactly one match means no other instance was
			// running when this one started.
			if (Process.GetProcessesByName("FenleZa").Length == 1)
			{
				GetOtherFenleZaAppsTimer.Start();
			}
			// Adds a global HTTPS certificate check that accepts a server certificate only when
			// validation reported no SSL policy errors.
			System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

			InitializeComponent();

			// The window starts hidden in the tray only when both HideOnStartup and RunOnStartup
			// are true; missing keys default to false and true, so with no settings the window
			// stays visible.
			if (bool.Parse(SettingsConfig.KeyExists("HideOnStartup", "Preferences") ? SettingsConfig.Read("HideOnStartup", "Preferences") : "false") == true)
			{
				if (bool.Parse(SettingsConfig.KeyExists("RunOnStartup", "Preferences") ? SettingsConfig.Read("RunOnStartup", "Preferences") : "true") == true)
				{
					NotifyIcon.Visibility = Visibility.Visible;
					if (bool.Parse(SettingsConfig.KeyExists("SystemTrayNotify", "Preferences") ? SettingsConfig.Read("SystemTrayNotify", "Preferences") : "true") == true)
					{
						NotifyIcon.ShowBalloonTip("Still here!", "Application is now running in system tray.", BalloonIcon.Info);
					}
					Hide();
				}
			}

			// Folders and settings.ini must exist before InitializeWidgets lists the Widgets
			// folder, which would throw if it were missing.
			InitializeFoldersAndFiles();
			InitializeWidgets();

			WindowHelper.SetUseModernWindowStyle(this, false);
			// Any entry that InitializeWidgets adds after its await resumes later than this line
			// finds FirstSetup already false and so plays the scroll animation.
			FirstSetup = false;
			MainScrollViewer.ScrollToVerticalOffset(0);
			// Bindings in the window's markup resolve against this object, which is where
			// BlackWhiteBackground and AllWidgets live.
			this.DataContext = this;
			CheckWindow.Interval = 50;
			CheckWindow.Elapsed += CheckWindow_Elapsed;
			CheckWindow.Start();
			// Light colors are applied up front; InitializeApplication replaces them with the real
			// theme after content renders.
			MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer);
			NotifyIcon.TrayBalloonTipClicked += NotifyIcon_TrayBalloonTipClicked;
			NotifyIcon.TrayLeftMouseUp += NotifyIcon_TrayLeftMouseUp;
			// Clearing the field on close lets SettingsButton_Click tell that the window must be
			// rebuilt, since a closed WPF window cannot be shown again.
			AppSettingsWindow.Closed += (o, e) => 
			{
				AppSettingsWindow = null;
			};
			ShowNewsContentDialogs(SettingsConfig);
		}
		private async void ShowNewsContentDialogs(IniFile SettingsConfig)
		{
			// The Dialog key is written before the dialog is shown, so the announcement appears
			// once even if the app exits while it is open.
			if (!SettingsConfig.KeyExists("FinancesWidgetUpdate_1", "Dialog"))
			{
				SettingsConfig.Write("FinancesWidgetUpdate_1", "True", "Dialog");
				ContentDialog cd = new()
				{
					Background = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? Brushes.White : new SolidColorBrush(Color.FromRgb(40, 40, 40)),
					Title = "Important Finances widget update!",
					Content = new TextBlock()
					{
						Text = "If you have the Finances widget and use cryptocurrencies, please read this announcement!\n\nWe have switched from FTX to Binance - that means that you will have to change crypto symbols to make them work with Binance.\n\nHave a great day, Jordan.",
					},
					CloseButtonText = "OK",
					PrimaryButtonText = "Visit Binance",
					DefaultButton = ContentDialogButton.Primary,
					CornerRadius = new CornerRadius(20),
					Owner = this
				};

				// Primary hides the dialog before starting the page address through Process.Start.
				cd.PrimaryButtonClick += (sender, args) =>
				{
					cd.Hide();
					Process.Start(new ProcessStartInfo("https://www.binance.com/en/markets/overview"));
				};
				await cd.ShowAsync();
			}
		}
		private void ShowNewYearDialog()
		{
			IniFile SettingsConfig = new(AppDataURL + "FenleZa/settings.ini");
			// The flag defaults to false, so the window is shown once and the key written first
			// keeps it from showing again; ShowDialog blocks until it closes.
			if (bool.Parse(SettingsConfig.KeyExists("NewYear2021", "Dialog") ? SettingsConfig.Read("NewYear2021", "Dialog") : "false") == false)
			{
				SettingsConfig.Write("NewYear2021", "True", "Dialog");
				NewYearWindow dialog = new();
				dialog.ShowDialog();
			}
		}
		/// <summary>
		/// Runs on the UI thread at each 10 ms tick. Whenever more than one process named FenleZa
		/// exists, every other one is killed and this window is brought back from the tray. A
		/// failed Kill is ignored and the window is still shown.
		/// </summary>
		private void GetOtherFenleZaAppsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				try
				{
					if (Process.GetProcessesByName("FenleZa").Length > 1)
					{
						foreach (Process AllFenleZaApps in Process.GetProcessesByName("FenleZa"))
						{
							// Show, Activate and tray collapse run once for each other process
							// found, whether or not its Kill succeeded.
							if (Process.GetCurrentProcess().Id != AllFenleZaApps.Id)
							{
								try
								{
									AllFenleZaApps.Kill();
								}
								catch { }
								Show();
								Activate();
								NotifyIcon.Visibility = Visibility.Collapsed;
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Errors from listing processes go to the error window instead of escaping the
					// timer callback.
					ModernErrorWindow Window = new();
					Window.ShowErrorWindow(ex.ToString());
				}
			}));
		}
		/// <summary>
		/// Called every 50 ms; the dispatcher hop is needed because System.Timers.Timer raises
		/// Elapsed on a thread-pool thread, while the theme, registry-driven colors and widget list
		/// are touched on the UI thread.
		/// </summary>
		private void CheckWindow_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Settings are re-read on each tick, so changes written by other windows take
				// effect within one interval.
				IniFile SettingsConfig = new(AppDataURL + "FenleZa/settings.ini");
				// AppsUseLightTheme is "1" for light apps; when the value is absent, GetValue
				// returns the default 1, which is treated as light.
				string WinTheme = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", 1).ToString();
				BetterTouchSupport = bool.Parse(SettingsConfig.KeyExists("BetterTouchSupport", "Preferences") ? SettingsConfig.Read("BetterTouchSupport", "Preferences") : "false");
				ThemeManager tm = ThemeManager.Current;

				// Changes the theme only when the system's light flag and the app's actual theme
				// disagree, and only if UseSystemTheme is on (default true); the change is queued
				// on the application dispatcher.
				if ((WinTheme == "1") != (tm.ActualApplicationTheme == ApplicationTheme.Light))
				{
					if (bool.Parse(SettingsConfig.KeyExists("UseSystemTheme", "Appearance") ? SettingsConfig.Read("UseSystemTheme", "Appearance") : "true") == true)
					{
						ClearValue(ThemeManager.RequestedThemeProperty);
						Application.Current.Dispatcher.BeginInvoke(new Action(() =>
						{
							if (WinTheme == "1")
							{
								tm.ApplicationTheme = ApplicationTheme.Light;
							}
							else
							{
								tm.ApplicationTheme = ApplicationTheme.Dark;
							}
						}));
					}
				}
				// Recoloring runs once per theme change rather than every tick; for example
				// switching to dark sets the gray brush, panel shadow 0.50 and widget shadows 0.7.
				if (LastAppTheme != ThemeManager.Current.ActualApplicationTheme)
				{
					if (tm.ActualApplicationTheme == ApplicationTheme.Light)
					{
						BlackWhiteBackground = Brushes.White;
						LastAppTheme = ApplicationTheme.Light;
						MainPanelShadowEffect.Opacity = 0.20;
						MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer);
						foreach (var widget in AllWidgets)
						{
							widget.WidgetBackgroundColor = BlackWhiteBackground;
							widget.WidgetShadowOpacity = 0.3f;
						}
						// Items.Refresh redraws list items whose properties were changed in place.
						AllWidgetsListView.Items.Refresh();
					}
					else
					{
						BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
						LastAppTheme = ApplicationTheme.Dark;
						MainPanelShadowEffect.Opacity = 0.50;
						MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer);
						foreach (var widget in AllWidgets)
						{
							widget.WidgetBackgroundColor = BlackWhiteBackground;
							widget.WidgetShadowOpacity = 0.7f;
						}
						AllWidgetsListView.Items.Refresh();
					}
					// Chrome is set again after recoloring: a 20-pixel caption, 5-pixel resize
					// border, square corners and a glass frame of -1, which extends the frame over
					// the whole window.
					WindowChrome.SetWindowChrome(this, new WindowChrome
					{
						CaptionHeight = 20,
						ResizeBorderThickness = new Thickness(5, 5, 5, 5),
						CornerRadius = new CornerRadius(0, 0, 0, 0),
						GlassFrameThickness = new Thickness(-1),
						UseAeroCaptionButtons = true
					});
				}
				// With UseSystemAccentColor on (default true) the accent follows the system on
				// every tick, so a changed system accent shows up within 50 ms.
				if (bool.Parse(SettingsConfig.KeyExists("UseSystemAccentColor", "Appearance") ? SettingsConfig.Read("UseSystemAccentColor", "Appearance") : "true") == true)
				{
					ThemeManager.Current.AccentColor = MoreUtilities.GetSystemAccentColor();
				}
				// The file is read up to twice per tick; LastConfig starts null, so the first tick
				// always takes this branch and caches the text.
				if (LastConfig != File.ReadAllText(AppDataURL + "FenleZa/settings.ini"))
				{
					LastConfig = File.ReadAllText(AppDataURL + "FenleZa/settings.ini");
					IniFile SettingsConfigIni = new(AppDataURL + "FenleZa/settings.ini");
				}
			}));
		}
		/// <summary>
		/// Runs once after first render: it picks the accent color, loads the touch, dialog and
		/// statistics values, then picks light or dark either from the registry or from
		/// UseDarkTheme, and applies the matching colors.
		/// </summary>
		private void InitializeApplication()
		{
			IniFile SettingsConfig = new(AppDataURL + "FenleZa/settings.ini");
			ClearValue(ThemeManager.AccentColorProperty);
			// Accent is chosen in this order: if UseSystemAccentColor exists, True takes the
			// system accent and False takes AccentColor parsed by ColorConverter (e.g. "#FF0000"),
			// or the current accent if AccentColor is absent; if UseSystemAccentColor is absent,
			// AccentColor is used when present, else the system accent.
			ThemeManager.Current.AccentColor = SettingsConfig.KeyExists("UseSystemAccentColor", "Appearance") ? (bool.Parse(SettingsConfig.Read("UseSystemAccentColor", "Appearance")) ? MoreUtilities.GetSystemAccentColor() : SettingsConfig.KeyExists("AccentColor", "Appearance") ? (Color)ColorConverter.ConvertFromString(SettingsConfig.Read("AccentColor", "Appearance")) : ThemeManager.Current.ActualAccentColor) : SettingsConfig.KeyExists("AccentColor", "Appearance") ? (Color)ColorConverter.ConvertFromString(SettingsConfig.Read("AccentColor", "Appearance")) : MoreUtilities.GetSystemAccentColor();
			BetterTouchSupport = bool.Parse(SettingsConfig.KeyExists("BetterTouchSupport", "Preferences") ? SettingsConfig.Read("BetterTouchSupport", "Preferences") : "false");
			DiscordDialogShowed = bool.Parse(SettingsConfig.KeyExists("Discord", "Dialog") ? SettingsConfig.Read("Discord", "Dialog") : "false");
			DonateDialogShowed = bool.Parse(SettingsConfig.KeyExists("Donate", "Dialog") ? SettingsConfig.Read("Donate", "Dialog") : "false");
			SocialsDialogShowed = bool.Parse(SettingsConfig.KeyExists("Socials", "Dialog") ? SettingsConfig.Read("Socials", "Dialog") : "false");
			// A missing Interaction key counts as 0; a value that is not an integer makes
			// Convert.ToInt32 throw.
			InteractionStatistics = Convert.ToInt32(SettingsConfig.KeyExists("Interaction", "Statistics") ? SettingsConfig.Read("Interaction", "Statistics") : "0");
			// With UseSystemTheme on or missing, the registry flag picks the theme; otherwise
			// UseDarkTheme does, defaulting to dark when absent.
			if (bool.Parse(SettingsConfig.KeyExists("UseSystemTheme", "Appearance") ? SettingsConfig.Read("UseSystemTheme", "Appearance") : "true") == true)
			{
				object UseDarkMode = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", 1);
				ClearValue(ThemeManager.RequestedThemeProperty);
				ThemeManager tm = ThemeManager.Current;
				// The registry value "1" selects the light theme here, the same test the timer
				// uses.
				if (UseDarkMode.ToString() == "1")
				{
					tm.ApplicationTheme = ApplicationTheme.Light;
					BlackWhiteBackground = Brushes.White;
					MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer);
					LastAppTheme = ApplicationTheme.Light;
					MainPanelShadowEffect.Opacity = 0.20;
					// Entries built before this point still carry the old brush, so each one is
					// updated and the list redrawn.
					foreach (var widget in AllWidgets)
					{
						widget.WidgetBackgroundColor = BlackWhiteBackground;
						widget.WidgetShadowOpacity = 0.3f;
					}
					AllWidgetsListView.Items.Refresh();
				}
				else
				{
					tm.ApplicationTheme = ApplicationTheme.Dark;
					BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
					MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer);
					LastAppTheme = ApplicationTheme.Dark;
					MainPanelShadowEffect.Opacity = 0.6;
					foreach (var widget in AllWidgets)
					{
						widget.WidgetBackgroundColor = BlackWhiteBackground;
						widget.WidgetShadowOpacity = 0.7f;
					}
					AllWidgetsListView.Items.Refresh();
				}
			}
			else
			{
				ClearValue(ThemeManager.RequestedThemeProperty);
				ThemeManager tm = ThemeManager.Current;
				// Only an explicit False in UseDarkTheme gives light; a missing key reads as
				// "true" and gives dark.
				if (bool.Parse(SettingsConfig.KeyExists("UseDarkTheme", "Appearance") ? SettingsConfig.Read("UseDarkTheme", "Appearance") : "true") == false)
				{
					tm.ApplicationTheme = ApplicationTheme.Light;
					BlackWhiteBackground = Brushes.White;
					MoreUtilities.SetWindowColors(this, WindowsTheme.Light, MainScrollViewer);
					LastAppTheme = ApplicationTheme.Light;
					MainPanelShadowEffect.Opacity = 0.20;
					foreach (var widget in AllWidgets)
					{
						widget.WidgetBackgroundColor = BlackWhiteBackground;
						widget.WidgetShadowOpacity = 0.3f;
					}
					AllWidgetsListView.Items.Refresh();
				}
				else
				{
					tm.ApplicationTheme = ApplicationTheme.Dark;
					MoreUtilities.SetWindowColors(this, WindowsTheme.Dark, MainScrollViewer);
					BlackWhiteBackground = new SolidColorBrush(Color.FromArgb(30, 145, 145, 145));
					LastAppTheme = ApplicationTheme.Dark;
					MainPanelShadowEffect.Opacity = 0.6;
					foreach (var widget in AllWidgets)
					{
						widget.WidgetBackgroundColor = BlackWhiteBackground;
						widget.WidgetShadowOpacity = 0.7f;
					}
					AllWidgetsListView.Items.Refresh();
				}
			}
			WindowChrome.SetWindowChrome(this, new WindowChrome
			{
				CaptionHeight = 20,
				ResizeBorderThickness = new Thickness(5, 5, 5, 5),
				CornerRadius = new CornerRadius(0, 0, 0, 0),
				GlassFrameThickness = new Thickness(-1),
				UseAeroCaptionButtons = true
			});
		}
		/// <summary>
		/// Tray click and balloon click both bring the window back and hide the tray icon,
		/// mirroring what Closing does in reverse.
		/// </summary>
		private void NotifyIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
		{
			Show();
			Activate();
			NotifyIcon.Visibility = Visibility.Collapsed;
		}
		private void NotifyIcon_TrayBalloonTipClicked(object sender, RoutedEventArgs e)
		{
			Show();
			Activate();
			NotifyIcon.Visibility = Visibility.Collapsed;
		}
		/// <summary>
		/// Creates the app folder, its Widgets, Layouts and CustomWidgets subfolders, and an empty
		/// settings.ini when any are missing; File.Create is closed at once so later INI reads and
		/// writes can open the file.
		/// </summary>
		private void InitializeFoldersAndFiles()
		{
			try
			{
				if (!Directory.Exists(AppDataURL + "FenleZa"))
				{
					Directory.CreateDirectory(AppDataURL + "FenleZa");
				}
				if (!Directory.Exists(AppDataURL + "FenleZa\\Widgets"))
				{
					Directory.CreateDirectory(AppDataURL + "FenleZa\\Widgets");
				}
				if (!Directory.Exists(AppDataURL + "FenleZa\\Layouts"))
				{
					Directory.CreateDirectory(AppDataURL + "FenleZa\\Layouts");
				}
				if (!Directory.Exists(AppDataURL + @"FenleZa\CustomWidgets"))
				{
					Directory.CreateDirectory(AppDataURL + @"FenleZa\CustomWidgets");
				}
				if (!File.Exists(AppDataURL + "FenleZa\\settings.ini"))
				{
					File.Create(AppDataURL + "FenleZa\\settings.ini").Close();
				}
			}
			catch (Exception ex)
			{
				ModernErrorWindow Window = new();
				Window.ShowErrorWindow(ex.ToString());
			}
		}
		/// <summary>
		/// Loads the client configuration, then rebuilds AllWidgets from every file in the Widgets
		/// folder; as an async void method the constructor does not wait for it, so the list fills
		/// after the await completes.
		/// </summary>
		public async void InitializeWidgets()
		{
			try
			{
				await ClientConfig.Instance.LoadClientConfigAsync();
			}
			catch (Exception)
			{
				// A failed download keeps the settings ClientConfig already has, and the widgets
				// still load.
			}
			// Cleared first so a repeated call does not duplicate entries.
			AllWidgets.Clear();
			foreach (string WidgetURL in Directory.GetFiles(AppDataURL + "FenleZa\\Widgets"))
			{
				try
				{
					IniFile WidgetConfig = new(WidgetURL);
					string widgetID = WidgetConfig.Read("ID", "Main");
					// A file with no Type value is deleted and gets no window or entry.
					if (String.IsNullOrEmpty(WidgetConfig.Read("Type", "Main")))
					{
						File.Delete(WidgetURL);
						continue;
					}
					else
					{
						// Types outside 0 to 5 open no window but are still added to the list.
						// Types 0 to 3 show themselves from their constructors as their Visible
						// key says; 4 and 5 are shown here. Left and Top are applied after.
						switch (Convert.ToInt64(WidgetConfig.Read("Type", "Main")))
						{
							case 0:
								TimeWidget widget1 = new(widgetID);
								widget1.Left = Convert.ToDouble(WidgetConfig.Read("Left", "Main"));
								widget1.Top = Convert.ToDouble(WidgetConfig.Read("Top", "Main"));
								break;

							case 1:
								DateWidget widget2 = new(widgetID);
								widget2.Left = Convert.ToDouble(WidgetConfig.Read("Left", "Main"));
								widget2.Top = Convert.ToDouble(WidgetConfig.Read("Top", "Main"));
								break;
							case 2:
								PhotosWidget widget3 = new(widgetID);
								widget3.Left = Convert.ToDouble(WidgetConfig.Read("Left", "Main"));
								widget3.Top = Convert.ToDouble(WidgetConfig.Read("Top", "Main"));
								break;
							case 3:
								AppShortcutWidget widget4 = new(widgetID);
								widget4.Left = Convert.ToDouble(WidgetConfig.Read("Left", "Main"));
								widget4.Top = Convert.ToDouble(WidgetConfig.Read("Top", "Main"));
								break;
							case 4:
								FinancesWidget widget5 = new(widgetID);
								widget5.Show();
								widget5.Left = Convert.ToDouble(WidgetConfig.Read("Left", "Main"));
								widget5.Top = Convert.ToDouble(WidgetConfig.Read("Top", "Main"));
								break;
							case 5:
								WeatherWidget widget6 = new(widgetID);
								widget6.Show();
								widget6.Left = Convert.ToDouble(WidgetConfig.Read("Left", "Main"));
								widget6.Top = Convert.ToDouble(WidgetConfig.Read("Top", "Main"));
								break;
						}
					}
					// The entry is added after the window; an exception anywhere above skips this
					// line for that file only, and the loop moves on.
					AddWidgetToAllWidgets(widgetID, WidgetConfig);
				}
				catch (Exception ex)
				{
					ModernErrorWindow Window = new();
					Window.ShowErrorWindow(ex.ToString());
				}
			}
		}
		/// <summary>
		/// Builds a list entry from the widget file: its index is the collection count before
		/// adding, so it equals its position, and the icon follows Type 0 to 5; other types get no
		/// icon.
		/// </summary>
		private void AddWidgetToAllWidgets(string ID, IniFile _WidgetConfig)
		{
			IniFile WidgetConfig = _WidgetConfig;
			Widget widget = new();
			widget.CanConfig = true;
			widget.WidgetIndex = AllWidgets.Count;
			widget.ID = ID;
			widget.TypeINT = Convert.ToInt32(WidgetConfig.Read("Type", "Main"));
			widget.Name = WidgetConfig.Read("Name", "Main");
			widget.WidgetBackgroundColor = BlackWhiteBackground;
			// Shadow opacity follows the current theme, 0.3 in light and 0.7 in dark, the same
			// values the theme code uses.
			widget.WidgetShadowOpacity = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? 0.3f : 0.7f;
			switch (Convert.ToInt32(WidgetConfig.Read("Type", "Main")))
			{
				case 0:
					widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/clock_127px.png";
					break;

				case 1:
					widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/calendar_127px.png";
					break;
				case 2:
					widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/photo_gallery_127px.png";
					break;
				case 3:
					widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/shortcut_127px.png";
					break;
				case 4:
					widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/stocks_growth_127px.png";
					break;
				case 5:
					widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/weather_127px.png";
					break;
			}
			AllWidgets.Add(widget);
			if (FirstSetup == false)
			{
				// Children are cleared first so only the newest scroll animation is in the
				// storyboard when it begins.
				SmoothScrollStoryboard.Children.Clear();
				// Scrolls from the current offset to the panel's full height in 0.35 s, bringing
				// the new entry at the bottom into view.
				DoubleAnimation verticalAnimation = new()
				{
					From = MainScrollViewer.VerticalOffset,
					To = MainStackPanel.ActualHeight,
					AccelerationRatio = 0.5,
					Duration = new Duration(TimeSpan.FromSeconds(0.35))
				};
				SmoothScrollStoryboard.Children.Add(verticalAnimation);
				Storyboard.SetTarget(verticalAnimation, MainScrollViewer);
				// ScrollViewer.VerticalOffset is read-only and cannot be animated, so the
				// animation targets this attached property on the scroll viewer instead.
				Storyboard.SetTargetProperty(verticalAnimation, new PropertyPath(ScrollAnimationBehavior.VerticalOffsetProperty));
				SmoothScrollStoryboard.Begin();
			}
		}
		/// <summary>
		/// Replaces each entry with a copy whose WidgetIndex equals its position, e.g. after
		/// removing index 1 of three, the old index 2 becomes 1; only the listed properties are
		/// copied.
		/// </summary>
		private void RefreshWidgetIndexes()
		{
			for (int i = 0; i < AllWidgets.Count; i++)
			{
				Widget widget = new()
				{
					WidgetIndex = i,
					ID = AllWidgets[i].ID,
					Name = AllWidgets[i].Name,
					TypeINT = AllWidgets[i].TypeINT,
					CanConfig = AllWidgets[i].CanConfig,
					WidgetImageSource = AllWidgets[i].WidgetImageSource,
					WidgetShadowOpacity = AllWidgets[i].WidgetShadowOpacity,
					WidgetBackgroundColor = AllWidgets[i].WidgetBackgroundColor
				};
				// Remove plus Insert at the same index makes the collection raise change
				// notifications, so the list redraws that row.
				AllWidgets.RemoveAt(i);
				AllWidgets.Insert(i, widget);
			}
			AllWidgetsListView.Items.Refresh();
		}
		private void FenleZaWindow_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Dragging by mouse is skipped while BetterTouchSupport is on; keyboard focus is
			// cleared either way.
			if (Mouse.LeftButton == MouseButtonState.Pressed && BetterTouchSupport == false)
			{
				DragMove();
			}
			Keyboard.ClearFocus();
		}
		/// <summary>
		/// Creates widget_&lt;ID&gt;.ini with Time type defaults (position 10,10, size 300 by 150,
		/// name New Widget), then opens a TimeWidget for that ID and adds its entry; the file is
		/// filled in before the window is built from the ID.
		/// </summary>
		private void NewWidgetButton_Click(object sender, RoutedEventArgs e)
		{
			StatisticsAddInteration();
			string widgetID = MoreUtilities.GenerateID();
			File.Create(AppDataURL + "FenleZa\\Widgets\\widget_" + widgetID + ".ini").Close();
			IniFile WidgetConfig = new(AppDataURL + "FenleZa\\Widgets\\widget_" + widgetID + ".ini");
			WidgetConfig.Write("ID", widgetID, "Main");
			WidgetConfig.Write("Left", "10", "Main");
			WidgetConfig.Write("Top", "10", "Main");
			WidgetConfig.Write("Name", "New Widget", "Main");
			WidgetConfig.Write("Width", "300", "Main");
			WidgetConfig.Write("Height", "150", "Main");
			WidgetConfig.Write("Type", "0", "Main");
			TimeWidget timeWidget = new(widgetID);
			timeWidget.Show();
			AddWidgetToAllWidgets(widgetID, WidgetConfig);
		}
		private async void DeleteWidgetButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Button button = sender as Button;
				// Set only by the dialog's Yes button; if showing the dialog throws, it stays
				// false and nothing is deleted, though the interaction is still counted.
				bool DeleteWidget = false;
				try
				{
					ContentDialog dialog = new()
					{
						Background = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? Brushes.White : new SolidColorBrush(Color.FromRgb(40, 40, 40)),
						Title = "Are you sure you want to delete this widget?",
						CloseButtonText = "No",
						PrimaryButtonText = "Yes",
						DefaultButton = ContentDialogButton.Primary,
						CornerRadius = new CornerRadius(20)
					};
					dialog.PrimaryButtonClick += (sender, args) => {
						DeleteWidget = true;
					};
					await dialog.ShowAsync();
				}
				catch (Exception) { }
				StatisticsAddInteration();
				if (DeleteWidget == true)
				{
					// The button's Tag is read as the entry's index in AllWidgets.
					Widget widget = AllWidgets[Convert.ToInt32(button.Tag)];
					if (File.Exists(AppDataURL + "FenleZa\\Widgets\\widget_" + widget.ID + ".ini"))
					{
						// The file is removed before InitializeWidget is called on the matching
						// window, so that call runs with the file already gone.
						File.Delete(AppDataURL + "FenleZa\\Widgets\\widget_" + widget.ID + ".ini");
					}
					switch (widget.Type)
					{
						case Widget.WidgetType.Time:
							// ToList takes a snapshot, so the window collection is not enumerated
							// live while widget windows are being changed.
							foreach (TimeWidget foundWidgetObject in Application.Current.Windows.OfType<TimeWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;

						case Widget.WidgetType.Date:
							foreach (DateWidget foundWidgetObject in Application.Current.Windows.OfType<DateWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.Photos:
							foreach (PhotosWidget foundWidgetObject in Application.Current.Windows.OfType<PhotosWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									// Photos windows are stopped before being reinitialized.
									foundWidgetObject.StopPhotosWidget();
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.AppShortcut:
							foreach (AppShortcutWidget foundWidgetObject in Application.Current.Windows.OfType<AppShortcutWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.Finances:
							foreach (FinancesWidget foundWidgetObject in Application.Current.Windows.OfType<FinancesWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.Weather:
							foreach (WeatherWidget foundWidgetObject in Application.Current.Windows.OfType<WeatherWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
					}
					// After removal the later entries have shifted down by one, so
					// RefreshWidgetIndexes realigns their WidgetIndex with their new positions.
					AllWidgets.Remove(widget);
					RefreshWidgetIndexes();
				}
			}
			catch (Exception ex)
			{
				ModernErrorWindow Window = new();
				Window.ShowErrorWindow(ex.ToString());
			}
		}
		/// <summary>
		/// Opens the customize window matching the entry's type, passing this window and the widget
		/// ID, then marks that entry as no longer configurable.
		/// </summary>
		private void CustomizeWidgetButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				StatisticsAddInteration();
				Button button = sender as Button;
				Widget widget = AllWidgets[Convert.ToInt32(button.Tag)];
				switch (widget.Type)
				{
					case Widget.WidgetType.Time:
						TimeWidgetCustomize TimeCustomizeWindow = new(this, widget.ID);
						TimeCustomizeWindow.Show();
						break;

					case Widget.WidgetType.Date:
						DateWidgetCustomize DateCustomizeWindow = new(this, widget.ID);
						DateCustomizeWindow.Show();
						break;
					case Widget.WidgetType.Photos:
						PhotosWidgetCustomize PhotosCustomizeWindow = new(this, widget.ID);
						PhotosCustomizeWindow.Show();
						break;
					case Widget.WidgetType.AppShortcut:
						AppShortcutWidgetCustomize AppShortcutCustomizeWindow = new(this, widget.ID);
						AppShortcutCustomizeWindow.Show();
						break;
					case Widget.WidgetType.Finances:
						FinancesWidgetCustomize FinancesCustomizeWindow = new(this, widget.ID);
						FinancesCustomizeWindow.Show();
						break;
					case Widget.WidgetType.Weather:
						WeatherWidgetCustomize WeatherCustomizeWindow = new(this, widget.ID);
						WeatherCustomizeWindow.Show();
						break;
				}
				// _widget is the same object as AllWidgets[i], so the Name and Type assignments
				// change nothing; the remove and insert at i is what makes the list redraw the
				// entry with CanConfig false.
				for (int i = 0; i < AllWidgets.Count; i++)
				{
					Widget _widget = AllWidgets[i];
					if (_widget.ID == widget.ID)
					{
						_widget.Name = AllWidgets[i].Name;
						_widget.CanConfig = false;
						_widget.Type = AllWidgets[i].Type;
						AllWidgets.RemoveAt(i);
						AllWidgets.Insert(i, _widget);
					}
				}
			}
			catch (Exception ex)
			{
				ModernErrorWindow Window = new();
				Window.ShowErrorWindow(ex.ToString());
			}
		}
		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			// Each keystroke writes the whole text to the Name key of that widget's file.
			Widget widget = AllWidgets[Convert.ToInt32(textBox.Tag)];
			IniFile WidgetConfig = new(AppDataURL + "FenleZa\\Widgets\\widget_" + widget.ID + ".ini");
			WidgetConfig.Write("Name", textBox.Text, "Main");
		}
		/// <summary>
		/// Acts only when the entry's Type differs from the Type stored in the file: it writes the
		/// combo box index as the new Type, reinitializes the open window of the old type with that
		/// ID, then sets the icon for the new type.
		/// </summary>
		private void WidgetTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				ComboBox comboBox = sender as ComboBox;
				Widget widget = AllWidgets[Convert.ToInt32(comboBox.Tag)];
				IniFile WidgetConfig = new(AppDataURL + "FenleZa\\Widgets\\widget_" + widget.ID + ".ini");
				if (widget.Type != (Widget.WidgetType)Convert.ToInt32(WidgetConfig.Read("Type", "Main")))
				{
					// The first switch reads the old type to find which window class to
					// reinitialize; the Type write happens inside each case, so an old type
					// outside the six values leaves the file unchanged.
					switch ((Widget.WidgetType)Convert.ToInt32(WidgetConfig.Read("Type", "Main")))
					{
						case Widget.WidgetType.Time:
							WidgetConfig.Write("Type", comboBox.SelectedIndex.ToString(), "Main");
							foreach (TimeWidget foundWidgetObject in Application.Current.Windows.OfType<TimeWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;

						case Widget.WidgetType.Date:
							WidgetConfig.Write("Type", comboBox.SelectedIndex.ToString(), "Main");
							foreach (DateWidget foundWidgetObject in Application.Current.Windows.OfType<DateWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.Photos:
							WidgetConfig.Write("Type", comboBox.SelectedIndex.ToString(), "Main");
							foreach (PhotosWidget foundWidgetObject in Application.Current.Windows.OfType<PhotosWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.AppShortcut:
							WidgetConfig.Write("Type", comboBox.SelectedIndex.ToString(), "Main");
							foreach (AppShortcutWidget foundWidgetObject in Application.Current.Windows.OfType<AppShortcutWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.Finances:
							WidgetConfig.Write("Type", comboBox.SelectedIndex.ToString(), "Main");
							foreach (FinancesWidget foundWidgetObject in Application.Current.Windows.OfType<FinancesWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
						case Widget.WidgetType.Weather:
							WidgetConfig.Write("Type", comboBox.SelectedIndex.ToString(), "Main");
							foreach (WeatherWidget foundWidgetObject in Application.Current.Windows.OfType<WeatherWidget>().ToList())
							{
								if (foundWidgetObject.ID == widget.ID)
								{
									foundWidgetObject.InitializeWidget();
								}
							}
							break;
					}
					// The second switch reads the file again, now holding the new type, to choose
					// the icon; RefreshWidgetIndexes replaces the rows so the new icon appears.
					switch ((Widget.WidgetType)Convert.ToInt32(WidgetConfig.Read("Type", "Main")))
					{
						case Widget.WidgetType.Time:
							widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/clock_127px.png";
							RefreshWidgetIndexes();
							break;

						case Widget.WidgetType.Date:
							widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/calendar_127px.png";
							RefreshWidgetIndexes();
							break;
						case Widget.WidgetType.Photos:
							widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/photo_gallery_127px.png";
							RefreshWidgetIndexes();
							break;
						case Widget.WidgetType.AppShortcut:
							widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/shortcut_127px.png";
							RefreshWidgetIndexes();
							break;
						case Widget.WidgetType.Finances:
							widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/stocks_growth_127px.png";
							RefreshWidgetIndexes();
							break;
						case Widget.WidgetType.Weather:
							widget.WidgetImageSource = "/FenleZa;component/Images/Fluent/weather_127px.png";
							RefreshWidgetIndexes();
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ModernErrorWindow Window = new();
				Window.ShowErrorWindow(ex.ToString());
			}
		}
		private void FenleZaWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			IniFile SettingsConfig = new(AppDataURL + "FenleZa/settings.ini");
			// Close is cancelled so the window only hides to the tray; the balloon appears only
			// when SystemTrayNotify is on (default true).
			e.Cancel = true;
			NotifyIcon.Visibility = Visibility.Visible;
			if (bool.Parse(SettingsConfig.KeyExists("SystemTrayNotify", "Preferences") ? SettingsConfig.Read("SystemTrayNotify", "Preferences") : "true") == true)
			{
				NotifyIcon.ShowBalloonTip("Still here!", "Application is now running in system tray.", BalloonIcon.Info);
			}
			Hide();
		}
		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			// A closed settings window has set this field to null, so it is rebuilt and given the
			// same Closed handler.
			if (AppSettingsWindow == null)
			{
				AppSettingsWindow = new();
				AppSettingsWindow.Closed += (o, _e) =>
				{
					AppSettingsWindow = null;
				};
			}
			if (AppSettingsWindow.IsVisible == false)
			{
				AppSettingsWindow.Show();
				AppSettingsWindow.Activate();
			}
			else
			{
				AppSettingsWindow.Activate();
			}
		}
		private void LayoutsButton_Click(object sender, RoutedEventArgs e)
		{
			SelectLayout SelectLayoutWindow = new(this);
			SelectLayoutWindow.ShowDialog();
		}
		/// <summary>
		/// Adds one to the counter and saves it, then may show one dialog. With &amp;&amp; binding
		/// tighter than ||, the socials dialog appears at exactly 7, or at any count above 22 while
		/// its flag is still false; the donate dialog appears at exactly 14. For example, going
		/// from 22 to 23 with the flag false shows the socials dialog and sets the flag.
		/// </summary>
		private async void StatisticsAddInteration()
		{

			IniFile SettingsConfig = new(AppDataURL + "FenleZa/settings.ini");
			InteractionStatistics += 1;
			SettingsConfig.Write("Interaction", InteractionStatistics.ToString(), "Statistics");
			if (InteractionStatistics > 22 && SocialsDialogShowed == false || InteractionStatistics == 7)
			{
				// The flag is saved and set before the dialog is shown, so the above-22 branch
				// cannot show it again.
				SettingsConfig.Write("Socials", "True", "Dialog");
				SocialsDialogShowed = true;
				ContentDialog socialsContentDialog = new()
				{
					Background = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? Brushes.White : new SolidColorBrush(Color.FromRgb(40, 40, 40)),
					Title = "Follow our socials!",
					Content = new SocialsUserControl(),
					CloseButtonText = "Close",
					CornerRadius = new CornerRadius(20)
				};

				// This dialog has no primary button text, so this handler has no button to fire
				// it.
				socialsContentDialog.PrimaryButtonClick += (sender, args) =>
				{
					socialsContentDialog.Hide();
				};
				await socialsContentDialog.ShowAsync();
			}
			else if (InteractionStatistics == 14)
			{
				SettingsConfig.Write("Donate", "True", "Dialog");
				DonateDialogShowed = true;

				ContentDialog DonateContentDialog = new()
				{
					Background = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? Brushes.White : new SolidColorBrush(Color.FromRgb(40, 40, 40)),
					Title = "Support FenleZa development",
					Content = "We want to keep this application free for everyone, but we need to pay for some server features. Please consider giving us a donation. Every donate will only go to development! :)",
					CloseButtonText = "Close",
					PrimaryButtonText = "Donate - PayPal",
					DefaultButton = ContentDialogButton.Primary,
					CornerRadius = new CornerRadius(20)
				};

				DonateContentDialog.PrimaryButtonClick += (sender, args) =>
				{
					DonateContentDialog.Hide();
					Process.Start(new ProcessStartInfo("https://donate.example/support"));
				};
				await DonateContentDialog.ShowAsync();
			}
		}
		/// <summary>
		/// Shutdown ends the app, unlike the window's close button, which only hides the window.
		/// </summary>
		private void ExitMenuItemTaskbar_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}
		private void OpenMenuItemTaskbar_Click(object sender, RoutedEventArgs e)
		{
			Show();
			Activate();
			NotifyIcon.Visibility = Visibility.Collapsed;
		}
		/// <summary>
		/// Copies the selected widget's file under a new ID, keeping every key but ID and moving
		/// the copy 100 pixels right and down, then opens its window and adds its entry; nothing
		/// happens if the source file is missing.
		/// </summary>
		private void DuplicateWidgetMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MenuItem btn = sender as MenuItem;
				Widget _widget = AllWidgets[Convert.ToInt32(btn.Tag)];
				IniFile WidgetConfig = new(AppDataURL + "FenleZa\\Widgets\\widget_" + _widget.ID + ".ini");
				if (File.Exists(AppDataURL + "FenleZa\\Widgets\\widget_" + _widget.ID + ".ini"))
				{
					string widgetID = MoreUtilities.GenerateID();
					File.Copy(AppDataURL + "FenleZa\\Widgets\\widget_" + _widget.ID + ".ini", AppDataURL + "FenleZa\\Widgets\\widget_" + widgetID + ".ini");
					IniFile WidgetConfigNew = new(AppDataURL + "FenleZa\\Widgets\\widget_" + widgetID + ".ini");
					WidgetConfigNew.Write("ID", widgetID, "Main");
					// Example: Left "10" becomes "110". Left and Top are parsed with
					// Convert.ToInt32 here, so a value with a fraction throws and the error window
					// is shown after the copied file already exists.
					WidgetConfigNew.Write("Left", (100 + (Convert.ToInt32(WidgetConfigNew.Read("Left", "Main")))).ToString(), "Main");
					WidgetConfigNew.Write("Top", (100 + (Convert.ToInt32(WidgetConfigNew.Read("Top", "Main")))).ToString(), "Main");
					switch (Convert.ToInt64(WidgetConfigNew.Read("Type", "Main")))
					{
						// Unlike startup loading, every type is shown here explicitly before Left
						// and Top are applied.
						case 0:
							TimeWidget timeWidget = new(widgetID);
							timeWidget.Show();
							timeWidget.Left = Convert.ToDouble(WidgetConfigNew.Read("Left", "Main"));
							timeWidget.Top = Convert.ToDouble(WidgetConfigNew.Read("Top", "Main"));
							break;

						case 1:
							DateWidget dateWidget = new(widgetID);
							dateWidget.Show();
							dateWidget.Left = Convert.ToDouble(WidgetConfigNew.Read("Left", "Main"));
							dateWidget.Top = Convert.ToDouble(WidgetConfigNew.Read("Top", "Main"));
							break;
						case 2:
							PhotosWidget photosWidget = new(widgetID);
							photosWidget.Show();
							photosWidget.Left = Convert.ToDouble(WidgetConfigNew.Read("Left", "Main"));
							photosWidget.Top = Convert.ToDouble(WidgetConfigNew.Read("Top", "Main"));
							break;
						case 3:
							AppShortcutWidget appShortcutWidget = new(widgetID);
							appShortcutWidget.Show();
							appShortcutWidget.Left = Convert.ToDouble(WidgetConfigNew.Read("Left", "Main"));
							appShortcutWidget.Top = Convert.ToDouble(WidgetConfigNew.Read("Top", "Main"));
							break;
						case 4:
							FinancesWidget financesWidget = new(widgetID);
							financesWidget.Show();
							financesWidget.Left = Convert.ToDouble(WidgetConfigNew.Read("Left", "Main"));
							financesWidget.Top = Convert.ToDouble(WidgetConfigNew.Read("Top", "Main"));
							break;
						case 5:
							WeatherWidget weatherwidget = new(widgetID);
							weatherwidget.Show();
							weatherwidget.Left = Convert.ToDouble(WidgetConfigNew.Read("Left", "Main"));
							weatherwidget.Top = Convert.ToDouble(WidgetConfigNew.Read("Top", "Main"));
							break;
					}
					AddWidgetToAllWidgets(widgetID, WidgetConfigNew);
				}
			}
			catch (Exception ex)
			{
				ModernErrorWindow Window = new();
				Window.ShowErrorWindow(ex.ToString());
			}
		}
	}
}
