/*
 * Shows one desktop widget window with the latest price of a stock or crypto symbol, configured
 * from the INI file widget_<ID>.ini under the roaming app data folder. InitializeWidget reads that
 * file first: if its Type is not 4, it opens the matching widget class at the saved position and
 * closes this window; otherwise it applies the layout, colours, fonts and Symbol. The constructor
 * then starts a thread running UpdateFinances and a timer that replaces that thread on each tick.
 * UpdateFinances posts the HTTP fetch to the UI dispatcher and publishes the results through
 * Finances and FinancesDifference, which raise PropertyChanged. Dragging or SetPosition writes the
 * new Left and Top back to the same INI file.
 */
using BeSharp;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using System.Drawing;
using System.Windows.Media.Imaging;
using ModernWpf.Controls;
using System.Runtime.Remoting;
using System.Windows.Interop;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Timer = System.Timers.Timer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Size = System.Drawing.Size;

namespace FenleZa.Widgets
{
    /// <summary>
    /// Interaction logic for FinancesWidget.xaml
    /// </summary>
    public partial class FinancesWidget : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads a window attribute. Loaded uses it to fetch the current extended style before
        /// adding a bit to it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// 64-bit entry point, picked by the SetWindowLong wrapper when IntPtr.Size is not 4.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// 32-bit entry point, picked by the SetWindowLong wrapper when IntPtr.Size is 4.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Picks the settings file widget_&lt;ID&gt;.ini and is passed on to a replacement widget
        /// when the stored Type is not this one.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// The fetch thread; UpdateFinancesValue_Elapsed aborts it and puts a new one in its place
        /// on each tick.
        /// </summary>
        private Thread UpdateFinancesThread;
        /// <summary>
        /// Roaming app data path with a trailing backslash, so the widget file path can be appended
        /// directly.
        /// </summary>
        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";
        /// <summary>
        /// Poll timer; System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// UpdateFinances hands its work to the dispatcher.
        /// </summary>
        private System.Timers.Timer UpdateFinancesValue = new System.Timers.Timer();
        /// <summary>
        /// Set when the window starts closing, which InitializeWidget can do inside the
        /// constructor.
        /// </summary>
        private bool WidgetClosed;
        /// <summary>
        /// Visibility applied by the last InitializeWidget call. It starts as Visible, the enum's
        /// default, so on the first call only a stored hidden state counts as a change.
        /// </summary>
        private Visibility WidgetVisibility;
        /// <summary>
        /// Checked by the MouseDown handler before DragMove; overwritten from the CanMove key.
        /// </summary>
        private bool CanMove = true;
        /// <summary>
        /// First space-separated token of the Symbol preference; containing a '/' switches
        /// UpdateFinances to the crypto endpoint.
        /// </summary>
        private string Symbol;

        /// <summary>
        /// Previous price rounded to 3 decimals. It starts at 0, so the first poll's difference
        /// equals the whole price.
        /// </summary>
        private float LastFinancesValue;
        /// <summary>
        /// Unrounded difference from the previous poll; its sign picks the arrow image and the "+"
        /// prefix.
        /// </summary>
        private float FinancesDifferenceFloat;

        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to address the extended style.
        /// </summary>
        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = (-20)
        }

        /// <summary>
        /// Bit OR-ed into the extended style in the Loaded handler.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        /// <summary>
        /// ID must be set before InitializeWidget, which builds the file path from it, and polling
        /// starts only once the window has a Symbol.
        /// </summary>
        public FinancesWidget(string ID)
        {
            // Lets bindings resolve against this window's own properties, such as Finances and
            // FinancesDifference.
            DataContext = this;
            this.ID = ID;
            InitializeComponent();
            InitializeWidget();
            // A window that InitializeWidget closed has no Symbol and polls nothing.
            if (WidgetClosed) return;

            // The first fetch runs right away rather than one timer interval later.
            UpdateFinancesThread = new Thread(UpdateFinances);
            UpdateFinancesThread.Start();

            // System.Timers.Timer takes its interval in milliseconds.
            UpdateFinancesValue.Interval = ClientConfig.Instance.PollFrequency;

            UpdateFinancesValue.Elapsed += UpdateFinancesValue_Elapsed;

            UpdateFinancesValue.Start();
        }

        /// <summary>
        /// Public, so it can run again after construction; the visibility comparison below then
        /// checks against the state the previous call applied.
        /// </summary>
        public void InitializeWidget()
        {
            // The widget file is missing, close the widget
            if (!File.Exists(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini"))
            {
                // Closing from inside the constructor raises Closing, which sets WidgetClosed so
                // the constructor skips polling.
                Close();
            }
            else
            {
                IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

                // Type 4 is this widget, as case 4 shows. For any other value, a matching window
                // is opened at the stored Left and Top and this one closes; an unlisted value
                // opens nothing but still closes.
                if (Convert.ToInt32(WidgetFile.Read("Type", "Main")) != 4)
                {
                    switch (Convert.ToInt32(WidgetFile.Read("Type", "Main")))
                    {
                        case 0:
                            new TimeWidget(ID) { Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")), Top = Convert.ToDouble(WidgetFile.Read("Top", "Main")) }.Show();
                            break;
                        case 1:
                            new DateWidget(ID) { Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")), Top = Convert.ToDouble(WidgetFile.Read("Top", "Main")) }.Show();
                            break;
                        case 2:
                            new PhotosWidget(ID) { Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")), Top = Convert.ToDouble(WidgetFile.Read("Top", "Main")) }.Show();
                            break;
                        case 3:
                            new AppShortcutWidget(ID) { Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")), Top = Convert.ToDouble(WidgetFile.Read("Top", "Main")) }.Show();
                            break;
                        case 4:
                            new FinancesWidget(ID) { Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")), Top = Convert.ToDouble(WidgetFile.Read("Top", "Main")) }.Show();
                            break;
                        case 5:
                            new WeatherWidget(ID) { Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")), Top = Convert.ToDouble(WidgetFile.Read("Top", "Main")) }.Show();
                            break;
                    }
                    Close();
                }
                else
                {
                    // A missing key means movable. bool.Parse accepts only true or false in any
                    // letter case and throws on anything else.
                    CanMove = bool.Parse(WidgetFile.KeyExists("CanMove", "Main") ? WidgetFile.Read("CanMove", "Main") : "true");

                    // Needed to reload blurring
                    if ((WidgetFile.KeyExists("Visible", "Main") ? WidgetFile.Read("Visible", "Main") == "True" ? Visibility.Visible : Visibility.Hidden : Visibility.Visible) != WidgetVisibility)
                    {
                        // Hiding and re-showing is done only when the stored visibility differs
                        // from the last applied one.
                        this.Visibility = Visibility.Hidden;
                        this.Visibility = Visibility.Visible;
                    }

                    // A missing Visible key means visible. The value is kept for the next call's
                    // comparison.
                    WidgetVisibility = WidgetFile.KeyExists("Visible", "Main") ? bool.Parse(WidgetFile.Read("Visible", "Main")) ? Visibility.Visible : Visibility.Hidden : Visibility.Visible;

                    this.Visibility = WidgetVisibility;

                    // A stored 0 is treated as unset: Width=0 gives 300 and Height=0 gives 150,
                    // the same values used as defaults.
                    this.Width = MoreUtilities.GetNumberFromIni("Width", "Main", 300, WidgetFile) == 0 ? 300 : MoreUtilities.GetNumberFromIni("Width", "Main", 300, WidgetFile);
                    this.Height = MoreUtilities.GetNumberFromIni("Height", "Main", 150, WidgetFile) == 0 ? 150 : MoreUtilities.GetNumberFromIni("Height", "Main", 150, WidgetFile);

                    // A missing AlwaysTop key leaves the window in normal z-order.
                    Topmost = bool.Parse(WidgetFile.KeyExists("AlwaysTop", "Main") ? WidgetFile.Read("AlwaysTop", "Main") : "false");

                    // Either branch queues its handle call on the dispatcher, so it runs after the
                    // current call returns rather than during construction.
                    if (bool.Parse(WidgetFile.KeyExists("Unclickable", "Main") ? WidgetFile.Read("Unclickable", "Main") : "false"))
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Win32.MakeTransparent(new WindowInteropHelper(this).Handle);
                        }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Win32.MakeNormal(new WindowInteropHelper(this).Handle);
                        }));
                    }


                    // With "BTC/USDT extra" stored, Symbol becomes "BTC/USDT". With no key it is
                    // "AAPL".
                    Symbol = WidgetFile.KeyExists("Symbol", "Preferences") ? WidgetFile.Read("Symbol", "Preferences").Split(' ')[0] : "AAPL";


                    // The colour string goes through the WPF ColorConverter. The default is black
                    // at alpha 120, a translucent backdrop.
                    BackgroundBorder.Background = WidgetFile.KeyExists("Background", "Appearance") ? new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(WidgetFile.Read("Background", "Appearance"))) : new SolidColorBrush(System.Windows.Media.Color.FromArgb(120, 0, 0, 0));
                    BackgroundBorder.CornerRadius = new CornerRadius(MoreUtilities.GetNumberFromIni("CornerRadius", "Appearance", 25, 0, WidgetFile));



                    // The four text blocks follow one pattern: colour, font family, style, weight,
                    // and a size where 0 falls back to the default. Defaults: price white, bold,
                    // 24; difference and name grey, light, 18; short name white, bold, 24.
                    ValueTextBlock.Foreground = WidgetFile.KeyExists("FinancesValueForeground", "Appearance") ? new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(WidgetFile.Read("FinancesValueForeground", "Appearance"))) : new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                    ValueTextBlock.FontFamily = new System.Windows.Media.FontFamily(WidgetFile.KeyExists("FinancesValueFont", "Appearance") ? WidgetFile.Read("FinancesValueFont", "Appearance") : "Segoe UI Variable Display");
                    ValueTextBlock.FontStyle = MoreUtilities.GetFontStyle(WidgetFile.KeyExists("FinancesValueFontStyle", "Appearance") ? WidgetFile.Read("FinancesValueFontStyle", "Appearance") : "Normal");
                    ValueTextBlock.FontWeight = MoreUtilities.GetFontWeight(WidgetFile.KeyExists("FinancesValueFontWeight", "Appearance") ? WidgetFile.Read("FinancesValueFontWeight", "Appearance") : "Bold");
                    ValueTextBlock.FontSize = MoreUtilities.GetNumberFromIni("FinancesValueFontSize", "Appearance", 24, WidgetFile) == 0 ? 24 : MoreUtilities.GetNumberFromIni("FinancesValueFontSize", "Appearance", 24, WidgetFile);


                    DifferenceTextBlock.Foreground = WidgetFile.KeyExists("FinancesDifferenceForeground", "Appearance") ? new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(WidgetFile.Read("FinancesDifferenceForeground", "Appearance"))) : new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 195, 195, 195));
                    DifferenceTextBlock.FontFamily = new System.Windows.Media.FontFamily(WidgetFile.KeyExists("FinancesDifferenceFont", "Appearance") ? WidgetFile.Read("FinancesDifferenceFont", "Appearance") : "Segoe UI Variable Display");
                    DifferenceTextBlock.FontStyle = MoreUtilities.GetFontStyle(WidgetFile.KeyExists("FinancesDifferenceFontStyle", "Appearance") ? WidgetFile.Read("FinancesDifferenceFontStyle", "Appearance") : "Normal");
                    DifferenceTextBlock.FontWeight = MoreUtilities.GetFontWeight(WidgetFile.KeyExists("FinancesDifferenceFontWeight", "Appearance") ? WidgetFile.Read("FinancesDifferenceFontWeight", "Appearance") : "Light");
                    DifferenceTextBlock.FontSize = MoreUtilities.GetNumberFromIni("FinancesDifferenceFontSize", "Appearance", 18, WidgetFile) == 0 ? 18 : MoreUtilities.GetNumberFromIni("FinancesDifferenceFontSize", "Appearance", 18, WidgetFile);


                    NameTextBlock.Foreground = WidgetFile.KeyExists("FinancesNameForeground", "Appearance") ? new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(WidgetFile.Read("FinancesNameForeground", "Appearance"))) : new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 195, 195, 195));
                    NameTextBlock.FontFamily = new System.Windows.Media.FontFamily(WidgetFile.KeyExists("FinancesNameFont", "Appearance") ? WidgetFile.Read("FinancesNameFont", "Appearance") : "Segoe UI Variable Display");
                    NameTextBlock.FontStyle = MoreUtilities.GetFontStyle(WidgetFile.KeyExists("FinancesNameFontStyle", "Appearance") ? WidgetFile.Read("FinancesNameFontStyle", "Appearance") : "Normal");
                    NameTextBlock.FontWeight = MoreUtilities.GetFontWeight(WidgetFile.KeyExists("FinancesNameFontWeight", "Appearance") ? WidgetFile.Read("FinancesNameFontWeight", "Appearance") : "Light");
                    NameTextBlock.FontSize = MoreUtilities.GetNumberFromIni("FinancesNameFontSize", "Appearance", 18, WidgetFile) == 0 ? 18 : MoreUtilities.GetNumberFromIni("FinancesNameFontSize", "Appearance", 18, WidgetFile);

                    ShortNameTextBlock.Foreground = WidgetFile.KeyExists("FinancesShortNameForeground", "Appearance") ? new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(WidgetFile.Read("FinancesShortNameForeground", "Appearance"))) : new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                    ShortNameTextBlock.FontFamily = new System.Windows.Media.FontFamily(WidgetFile.KeyExists("FinancesShortNameFont", "Appearance") ? WidgetFile.Read("FinancesShortNameFont", "Appearance") : "Segoe UI Variable Display");
                    ShortNameTextBlock.FontStyle = MoreUtilities.GetFontStyle(WidgetFile.KeyExists("FinancesShortNameFontStyle", "Appearance") ? WidgetFile.Read("FinancesShortNameFontStyle", "Appearance") : "Normal");
                    ShortNameTextBlock.FontWeight = MoreUtilities.GetFontWeight(WidgetFile.KeyExists("FinancesShortNameFontWeight", "Appearance") ? WidgetFile.Read("FinancesShortNameFontWeight", "Appearance") : "Bold");
                    ShortNameTextBlock.FontSize = MoreUtilities.GetNumberFromIni("FinancesShortNameFontSize", "Appearance", 24, WidgetFile) == 0 ? 24 : MoreUtilities.GetNumberFromIni("FinancesShortNameFontSize", "Appearance", 24, WidgetFile);
                }

            }
        }

        /// <summary>
        /// Each tick discards the running fetch thread and starts a new one. Exceptions from the
        /// abort or the start are swallowed, so one failed tick leaves the next tick to try again.
        /// </summary>
        private void UpdateFinancesValue_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                UpdateFinancesThread.Abort();
                UpdateFinancesThread = new Thread(UpdateFinances);
                UpdateFinancesThread.Start();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The thread only posts work: the HTTP request, JSON parsing and every control and
        /// property update run inside the dispatcher callback on the UI thread.
        /// </summary>
        public async void UpdateFinances()
        {
            await Dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    // A fresh client for each poll, disposed when the callback ends.
                    using var client = new HttpClient();
                    // A plain symbol queries the stock endpoint for that symbol. A pair with '/'
                    // fetches the whole Binance price list and searches it.
                    if (!Symbol.Contains('/'))
                    {
                        // When data is null, nothing on screen changes for this poll.
                        dynamic stock = JObject.Parse(await client.GetStringAsync(new Uri(ClientConfig.Instance.FinancesApiUrl + "/stock?symbol=" + Symbol)));

                        if (stock.data != null)
                        {
                            // Worked case: LastFinancesValue 100.5 and marketPrice "101.25" give a
                            // difference of 0.75 and the text "0.75", which later becomes "+0.75 "
                            // followed by the currency.
                            Finances = Convert.ToString(stock.data["marketPrice"]);
                            FinancesDifferenceFloat = float.Parse(Finances) - LastFinancesValue;
                            FinancesDifference = Math.Round(FinancesDifferenceFloat, 3).ToString();

                            // The rounded price becomes the baseline for the next poll's
                            // difference.
                            LastFinancesValue = (float)Math.Round(float.Parse(Finances), 3);

                            // Commas are removed from the full name before display.
                            NameTextBlock.Text = Convert.ToString(stock.data["fullName"]).Replace(",", "");

                            ShortNameTextBlock.Text = Symbol;

                            // Zero shows the flat-line image. Positive shows the up image and adds
                            // "+". Negative shows the down image; its minus sign already comes
                            // from ToString.
                            if (FinancesDifferenceFloat == 0)
                            {
                                FinancesStateImage.Source = new BitmapImage(new Uri(@"/FenleZa;component/Images/Fluent/horizontal_line_127px.png", UriKind.Relative));
                                FinancesDifference = FinancesDifference + " " + Convert.ToString(stock.data["currency"]);
                            }
                            else if (FinancesDifferenceFloat > 0)
                            {
                                FinancesStateImage.Source = new BitmapImage(new Uri(@"/FenleZa;component/Images/Fluent/up_127px.png", UriKind.Relative));
                                FinancesDifference = "+" + FinancesDifference + " " + Convert.ToString(stock.data["currency"]);
                            }
                            else
                            {
                                FinancesStateImage.Source = new BitmapImage(new Uri(@"/FenleZa;component/Images/Fluent/down_127px.png", UriKind.Relative));
                                FinancesDifference = FinancesDifference + " " + Convert.ToString(stock.data["currency"]);
                            }

                            // The currency is appended only after the price has been parsed twice
                            // above; with the suffix attached, float.Parse would fail.
                            Finances += " " + Convert.ToString(stock.data["currency"]);
                        }
                    }
                    else
                    {
                        // Every listed pair is checked; a match needs the symbol without its
                        // slash, so "BTC/USDT" matches "BTCUSDT". With no match, nothing updates.
                        // This branch appends no currency.
                        dynamic crypto = JObject.Parse(await client.GetStringAsync(new Uri(ClientConfig.Instance.FinancesApiUrl + "/crypto?exchange=Binance")));
                        if (crypto.data != null)
                        {
                            foreach (var price in crypto.data)
                            {
                                if ((string)price["symbol"] == Symbol.Replace("/", ""))
                                {
                                    Finances = Convert.ToString(price["price"]);
                                    FinancesDifferenceFloat = float.Parse(Finances) - LastFinancesValue;
                                    FinancesDifference = Math.Round(FinancesDifferenceFloat, 3).ToString();

                                    LastFinancesValue = (float)Math.Round(float.Parse(Finances), 3);

                                    // Both name text blocks show the slashless pair symbol.
                                    string tempName = Convert.ToString(price["symbol"]);

                                    NameTextBlock.Text = tempName;
                                    ShortNameTextBlock.Text = tempName;

                                    // Same sign rule as the stock branch: zero gives the flat
                                    // image, positive gives the up image and "+", negative gives
                                    // the down image.
                                    if (FinancesDifferenceFloat == 0)
                                    {
                                        FinancesStateImage.Source = new BitmapImage(new Uri(@"/FenleZa;component/Images/Fluent/horizontal_line_127px.png", UriKind.Relative));
                                        FinancesDifference = FinancesDifference;
                                    }
                                    else if (FinancesDifferenceFloat > 0)
                                    {
                                        FinancesStateImage.Source = new BitmapImage(new Uri(@"/FenleZa;component/Images/Fluent/up_127px.png", UriKind.Relative));
                                        FinancesDifference = "+" + FinancesDifference;
                                    }
                                    else
                                    {
                                        FinancesStateImage.Source = new BitmapImage(new Uri(@"/FenleZa;component/Images/Fluent/down_127px.png", UriKind.Relative));
                                        FinancesDifference = FinancesDifference;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (HttpRequestException exception)
                {
                    // Request, JSON and parse failures each open an error window with the full
                    // exception text, one per failed poll.
                    ModernErrorWindow errorWindow = new ModernErrorWindow();

                    errorWindow.ShowErrorWindow(exception.ToString());
                }
                catch (Exception exception)
                {
                    ModernErrorWindow errorWindow = new ModernErrorWindow();

                    errorWindow.ShowErrorWindow(exception.ToString());

                }
            }));
        }

        /// <summary>
        /// DragMove returns only once the mouse button is released, so the position written
        /// afterwards is where the drag ended.
        /// </summary>
        private void FinancesWidgetWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && CanMove)
            {
                DragMove();
                IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetFile.Write("Left", FinancesWidgetWindow.Left.ToString(), "Main");
                WidgetFile.Write("Top", FinancesWidgetWindow.Top.ToString(), "Main");
            }
        }

        /// <summary>
        /// Backing value for Finances: the price text plus, on the stock path, the currency.
        /// </summary>
        private string _Finances;
        /// <summary>
        /// PropertyChanged is raised only when the text actually changes, so a repeated price makes
        /// no notification.
        /// </summary>
        public string Finances
        {
            get
            {
                return _Finances;
            }
            set
            {
                if (_Finances != value)
                {
                    _Finances = value;
                    OnPropertyChanged(nameof(Finances));
                }
            }
        }

        /// <summary>
        /// Backing value for FinancesDifference: the signed difference text.
        /// </summary>
        private string _FinancesDifference;

        /// <summary>
        /// PropertyChanged is raised only when the text actually changes.
        /// </summary>
        public string FinancesDifference
        {
            get { return _FinancesDifference; }
            set
            {
                if (_FinancesDifference != value)
                {
                    _FinancesDifference = value;
                    OnPropertyChanged(nameof(FinancesDifference));
                }
            }
        }

        /// <summary>
        /// Raised by OnPropertyChanged whenever Finances or FinancesDifference changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both callers pass nameof explicitly, so CallerMemberName only applies if a name is left
        /// out.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stopping the timer prevents new fetch threads. WidgetClosed is what the constructor
        /// reads after InitializeWidget.
        /// </summary>
        private void FinancesWidgetWindow_Closing(object sender, CancelEventArgs e)
        {
            UpdateFinancesValue.Stop();
            WidgetClosed = true;
        }

        /// <summary>
        /// Opens the Windows date and time settings page through the ms-settings URI scheme.
        /// </summary>
        private void OpenFinancesAndDateSettings_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("ms-settings:dateandtime");
        }

        /// <summary>
        /// Moves the window, then writes FinancesWidgetWindow's Left and Top into the widget file
        /// in the same way a drag does.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            Left = x;
            Top = y;

            IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");

            WidgetFile.Write("Left", FinancesWidgetWindow.Left.ToString(), "Main");
            WidgetFile.Write("Top", FinancesWidgetWindow.Top.ToString(), "Main");
        }

        /// <summary>
        /// The native handle exists by Loaded. OR-ing in WS_EX_TOOLWINDOW keeps the other extended
        /// style bits; tool windows stay out of the taskbar and Alt+Tab.
        /// </summary>
        private void FinancesWidgetWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            var extendedStyle = (int)GetWindowLong(hwnd, (int)GetWindowLongFields.GWL_EXSTYLE);
            extendedStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(hwnd, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)extendedStyle);
        }

        /// <summary>
        /// Returns the previous value. Zero can be a valid previous value, so an error is raised
        /// only when the result is zero and the last error, cleared to 0 beforehand, is nonzero.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            if (IntPtr.Size == 4)
            {
                // On a 32-bit process the new value is cut to 32 bits before the call.
                int tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// Keeps only the low 32 bits; unchecked stops an overflow exception for wider values.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }

        /// <summary>
        /// Used only to reset the last error to 0 before SetWindowLong, so a leftover code is not
        /// mistaken for a failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);
    }
}
