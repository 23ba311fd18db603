/*
 * A desktop clock window that takes its position, size, colours, font and time format from a
 * per-widget INI file chosen by ID. The constructor reads that file through InitializeWidget, then
 * starts a 100 ms timer whose ticks rebuild the Time string that the XAML binds to. If the file
 * names a different widget type, InitializeWidget opens that widget at the stored position and
 * closes this one before any timer starts. Dragging, the centring menu items and SetPosition write
 * the new Left/Top back to the same file. Once the window is loaded, it gets the tool-window
 * extended style through the SetWindowLong wrapper.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ModernWpf.Controls;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using System.IO;
using System.Windows.Media;

using System.Diagnostics;
using System.CodeDom;
using WF = System.Windows.Forms;
using Point = System.Drawing.Point;

namespace FenleZa.Widgets
{
    /// <summary>
    /// The data user32's SetWindowCompositionAttribute takes: which attribute to set, and a
    /// pointer to its value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WindowCompositionAttributeData
    {
        /// <summary>
        /// Which composition attribute Data points at; EnableBlur only ever uses WCA_ACCENT_POLICY.
        /// </summary>
        public WindowCompositionAttribute Attribute;
        public IntPtr Data;
        /// <summary>
        /// Byte size of the block at Data, which EnableBlur takes from
        /// Marshal.SizeOf(AccentPolicy).
        /// </summary>
        public int SizeOfData;
    }

    internal enum WindowCompositionAttribute
    {
        WCA_ACCENT_POLICY = 19
    }

    internal enum AccentState
    {
        ACCENT_ENABLE_BLURBEHIND = 3
    }

    /// <summary>
    /// The value of WCA_ACCENT_POLICY, laid out as user32 reads it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AccentPolicy
    {
        /// <summary>
        /// EnableBlur sets only this field, so AccentFlags, GradientColor and AnimationId are
        /// passed as zero.
        /// </summary>
        public AccentState AccentState;
        public int AccentFlags;
        public int GradientColor;
        public int AnimationId;
    }

    /// <summary>
    /// Interactielogica voor TimeWidget.xaml
    /// </summary>
    public partial class TimeWidget : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Roaming application data folder with a trailing backslash. Each widget's settings live
        /// in FenleZa\Widgets\widget_&lt;ID&gt;.ini below it.
        /// </summary>
        private string AppDataURL =
            $"{Environment.GetEnvironmentVariable("appdata")}\\";
        /// <summary>
        /// Raised by the Time setter so the bound text in the XAML refreshes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so UpdateTime runs off the
        /// UI thread and only touches fields and the Time property.
        /// </summary>
        private Timer UpdateClock = new Timer();
        /// <summary>
        /// Set when the window starts closing, which InitializeWidget can do inside the
        /// constructor.
        /// </summary>
        private bool WidgetClosed;
        /// <summary>
        /// These four are filled from the Preferences section by InitializeWidget and read on every
        /// tick by UpdateTime.
        /// </summary>
        private bool TwelveHourFormat;
        private bool ShowSeconds;
        private bool RemoveZero;
        /// <summary>
        /// Defaults to true when the INI has no CanMove key; when false, left-clicks no longer drag
        /// the window.
        /// </summary>
        private bool CanMove = true;
        private Visibility WidgetVisibility;
        /// <summary>
        /// Text placed between hours, minutes and seconds; an empty string joins them directly.
        /// </summary>
        private string Separator;
        private string _Time;
        /// <summary>
        /// Key of this widget's INI file; every read and write builds the path
        /// widget_&lt;ID&gt;.ini from it.
        /// </summary>
        public string ID { get; set; }
        public TimeWidget(string ID)
        {
            // Set before InitializeComponent so bindings created from the XAML, such as the one to
            // Time, resolve against this window.
            DataContext = this;
            this.ID = ID;
            InitializeComponent();
            InitializeWidget();
            // A window that InitializeWidget closed starts no clock.
            if (WidgetClosed) return;
            // Fills Time once right away so the text is not blank until the first tick 100 ms
            // later.
            UpdateTime();
            UpdateClock.Interval = 100;
            UpdateClock.Elapsed += new ElapsedEventHandler(UpdateClock_Elapsed);
            UpdateClock.Start();
        }

        // Blur

        [DllImport("user32.dll")]
        internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);


        /// <summary>
        /// Switches on blur-behind by passing an AccentPolicy through unmanaged memory. The block
        /// is allocated, filled, passed by pointer and freed after the call returns.
        /// </summary>
        internal void EnableBlur()
        {
            var windowHelper = new WindowInteropHelper(this);

            var accent = new AccentPolicy();
            var accentStructSize = Marshal.SizeOf(accent);

            accent.AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND;

            var accentPtr = Marshal.AllocHGlobal(accentStructSize);
            Marshal.StructureToPtr(accent, accentPtr, false);

            var data = new WindowCompositionAttributeData();
            data.Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY;
            data.SizeOfData = accentStructSize;
            data.Data = accentPtr;

            // The handle is zero until the window has been shown, so this has effect only when
            // called after that.
            SetWindowCompositionAttribute(windowHelper.Handle, ref data);

            Marshal.FreeHGlobal(accentPtr);
        }

        public void InitializeWidget()
        {
            if(!File.Exists(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini")) { Close(); return; }

            IniFile WidgetIni = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");

            // Type selects the widget class: 0 keeps this TimeWidget, and 1 to 5 map to the other
            // widget windows below.
            int Type = Convert.ToInt32(WidgetIni.Read("Type", "Main"));

            // For any non-zero Type, opens the matching widget with the same ID at the stored
            // Left/Top and then closes this window. An unknown number only closes it.
            if (Type != 0)
            {
                switch (Type)
                {
                    case 0: new TimeWidget(ID)
                    { Left = Convert.ToDouble(WidgetIni.Read("Left", "Main")), Top = Convert.ToDouble(WidgetIni.Read("Top", "Main")) }.Show();
                        break;
                    case 1: new DateWidget(ID)
                    { Left = Convert.ToDouble(WidgetIni.Read("Left", "Main")), Top = Convert.ToDouble(WidgetIni.Read("Top", "Main")) }.Show();
                        break;
                    case 2: new PhotosWidget(ID)
                    { Left = Convert.ToDouble(WidgetIni.Read("Left", "Main")), Top = Convert.ToDouble(WidgetIni.Read("Top", "Main")) }.Show();
                        break;
                    case 3: new AppShortcutWidget(ID)
                    { Left = Convert.ToDouble(WidgetIni.Read("Left", "Main")), Top = Convert.ToDouble(WidgetIni.Read("Top", "Main")) }.Show();
                        break;
                    case 4: new FinancesWidget(ID)
                    { Left = Convert.ToDouble(WidgetIni.Read("Left", "Main")), Top = Convert.ToDouble(WidgetIni.Read("Top", "Main")) }.Show();
                        break;
                    case 5: new WeatherWidget(ID)
                    { Left = Convert.ToDouble(WidgetIni.Read("Left", "Main")), Top = Convert.ToDouble(WidgetIni.Read("Top", "Main")) }.Show();
                        break;
                    default: break;
                }
                Close();
            }
            else
            {
                // bool.Parse accepts only "true" or "false" in any letter case; any other stored
                // text throws FormatException.
                CanMove = bool.Parse(WidgetIni.KeyExists("CanMove", "Main") ? WidgetIni.Read("CanMove", "Main") : "true");
                Left = Convert.ToDouble(WidgetIni.Read("Left", "Main"));
                Top = Convert.ToDouble(WidgetIni.Read("Top", "Main"));

                // Maps the stored Visible key to 0 for "True" or absent and 1 otherwise, and
                // compares it with the current WidgetVisibility as a byte. On a mismatch it sets
                // Hidden then Visible once before the final value below is applied.
                if ((WidgetIni.KeyExists("Visible", "Main") ? (WidgetIni.Read("Visible", "Main") == "True" ? 0 : 1) : 0) != (byte)WidgetVisibility)
                {
                    Visibility = Visibility.Hidden;
                    Visibility = Visibility.Visible;
                }

                // Absent key means visible; "false" hides the window without closing it, so the
                // timer keeps running.
                WidgetVisibility = WidgetIni.KeyExists("Visible", "Main") ? (bool.Parse(WidgetIni.Read("Visible", "Main")) ? Visibility.Visible : Visibility.Hidden) : Visibility.Visible;

                Visibility = WidgetVisibility;

                int _Width = MoreUtilities.GetNumberFromIni("Width", "Main", 300, WidgetIni);
                // A zero result falls back to 300; Height below does the same with 150.
                Width = _Width == 0 ? 300 : _Width;
                int _Height = MoreUtilities.GetNumberFromIni("Height", "Main", 150, WidgetIni);
                Height = _Height == 0 ? 150 : _Height;

                Topmost = bool.Parse(WidgetIni.KeyExists("AlwaysTop", "Main") ? WidgetIni.Read("AlwaysTop", "Main") : "false");

                // Deferred through the dispatcher because WindowInteropHelper.Handle is zero until
                // the window exists. The queued action runs after the current work, such as a Show
                // call that follows the constructor.
                if (bool.Parse(WidgetIni.KeyExists("Unclickable", "Main") ? WidgetIni.Read("Unclickable", "Main") : "false")) Dispatcher.BeginInvoke(new Action(() => BeSharp.Win32.MakeTransparent(new WindowInteropHelper(this).Handle)));
                else Dispatcher.BeginInvoke(new Action(() => BeSharp.Win32.MakeNormal(new WindowInteropHelper(this).Handle)));

                // "NONE" maps to no separator and "SPACE" to a single space. Any other stored text
                // is used verbatim, and a missing key gives ":".
                Separator = WidgetIni.KeyExists("Separator", "Preferences") ? WidgetIni.Read("Separator", "Preferences") == "NONE" ? "" : WidgetIni.Read("Separator", "Preferences") == "SPACE" ? " " : WidgetIni.Read("Separator", "Preferences") : ":";
                TwelveHourFormat = bool.Parse(WidgetIni.KeyExists("12hFormat", "Preferences") ? WidgetIni.Read("12hFormat", "Preferences") : "false");
                ShowSeconds = bool.Parse(WidgetIni.KeyExists("ShowSeconds", "Preferences") ? WidgetIni.Read("ShowSeconds", "Preferences") : "false");
                RemoveZero = bool.Parse(WidgetIni.KeyExists("RemoveZero", "Preferences") ? WidgetIni.Read("RemoveZero", "Preferences") : "false");
                string TextAlign = WidgetIni.KeyExists("TextAlign", "Preferences") ? WidgetIni.Read("TextAlign", "Preferences") : "Center";

                // Unrecognised TextAlign values leave the alignment from the XAML unchanged.
                switch (TextAlign)
                {
                    case "Left":
                        TimeStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    case "Right":
                        TimeStackPanel.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                    case "Center":
                        TimeStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    default:
                        break;
                }

                int TimeFontSize = MoreUtilities.GetNumberFromIni("TimeFontSize", "Appearance", 48, WidgetIni);
                // A zero result falls back to 45.
                TimeTextBlock.FontSize = TimeFontSize == 0 ? 45 : TimeFontSize;

                // Stored colours go through ColorConverter, so names such as "Red" or hex such as
                // "#80000000" both work. The default is black at alpha 120 of 255, about half
                // transparent.
                BackgroundBorder.Background = WidgetIni.KeyExists("Background", "Appearance") ?
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString(WidgetIni.Read("Background", "Appearance"))) :
                    new SolidColorBrush(Color.FromArgb(120, 0, 0, 0));

                // The default foreground is opaque white.
                TimeTextBlock.Foreground = WidgetIni.KeyExists("TimeForeground", "Appearance") ?
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString(WidgetIni.Read("TimeForeground", "Appearance"))) :
                    new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));

                TimeTextBlock.FontFamily = new FontFamily(WidgetIni.KeyExists("TimeFont", "Appearance") ? WidgetIni.Read("TimeFont", "Appearance") : "Segoe UI Variable Display");
                BackgroundBorder.CornerRadius = new CornerRadius(MoreUtilities.GetNumberFromIni("CornerRadius", "Appearance", 25, 0, WidgetIni));

                TimeTextBlock.FontStyle = MoreUtilities.GetFontStyle(WidgetIni.KeyExists("TimeFontStyle", "Appearance") ? WidgetIni.Read("TimeFontStyle", "Appearance") : "Normal");
                TimeTextBlock.FontWeight = MoreUtilities.GetFontWeight(WidgetIni.KeyExists("TimeFontWeight", "Appearance") ? WidgetIni.Read("TimeFontWeight", "Appearance") : "Normal");
            }
        }


        /// <summary>
        /// Runs ten times a second. Because the Time setter ignores unchanged strings, the binding
        /// updates at most once per second with seconds shown and once per minute without.
        /// </summary>
        private void UpdateClock_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateTime();
        }

        /// <summary>
        /// Builds the display string from the flags and Separator. At 09:05:07 in the morning with
        /// ":" and seconds shown, 12-hour gives "09:05:07 AM", or "9:05:07 AM" with RemoveZero. At
        /// 21:05 in 24-hour mode with a space separator it gives "21 05". The AM/PM text of "tt"
        /// comes from the current culture.
        /// </summary>
        private void UpdateTime()
        {
            // One reading for every part, so the hour and the minutes come from the same instant.
            DateTime Now = DateTime.Now;
            if (TwelveHourFormat)
            {
                // "%h" is the single-character form of the "h" custom specifier, so hours 1 to 9
                // get no leading zero; "%H" below does the same for 0 to 23.
                if (RemoveZero) Time = Now.ToString("%h") + Separator + Now.ToString("mm") + (ShowSeconds ? Separator + Now.ToString("ss") : "") + " " + Now.ToString("tt");
                else Time = Now.ToString("hh") + Separator + Now.ToString("mm") + (ShowSeconds ? Separator + Now.ToString("ss") : "") + " " + Now.ToString("tt");
            }
            else
            {
                if (RemoveZero) Time = Now.ToString("%H") + Separator + Now.ToString("mm") + (ShowSeconds ? Separator + Now.ToString("ss") : "");
                else Time = Now.ToString("HH") + Separator + Now.ToString("mm") + (ShowSeconds ? Separator + Now.ToString("ss") : "");
            }
        }

        private void TimeWidgetWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Holding left Ctrl while pressing suppresses the drag, and so does CanMove being
            // false.
            if (Mouse.LeftButton == MouseButtonState.Pressed && CanMove && !Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // DragMove returns only when the button is released, so the Left/Top written next
                // are the final drop position.
                DragMove();
                IniFile WidgetIni = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
                WidgetIni.Write("Left", TimeWidgetWindow.Left.ToString(), "Main");
                WidgetIni.Write("Top", TimeWidgetWindow.Top.ToString(), "Main");
            }
        }

        public string Time
        {
            get { return _Time; }
            set
            {
                // Equal strings raise nothing, which keeps the 100 ms ticks from refreshing the
                // binding needlessly.
                if (_Time != value)
                {
                    _Time = value;
                    OnPropertyChanged("Time");
                }
            }
        }
        /// <summary>
        /// With no subscribers the null-conditional call does nothing; the Time setter passes its
        /// name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stops further ticks and sets the flag the constructor checks after InitializeWidget.
        /// </summary>
        private void TimeWidgetWindow_Closing(object sender, CancelEventArgs e)
        {
            UpdateClock.Stop();
            WidgetClosed = true;
        }

        private void OpenTimeAndDateSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens the Windows Settings date and time page through its ms-settings URI.
            Process.Start("ms-settings:dateandtime");
        }


        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = -20
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080
        }


        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(
            IntPtr hWnd,
            int nIndex,
            IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(
            IntPtr hWnd,
            int nIndex,
            int dwNewLong);

        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);


        /// <summary>
        /// Adds WS_EX_TOOLWINDOW to the existing extended style bits, read first so they are kept.
        /// Tool windows stay out of the taskbar and the Alt+Tab list.
        /// </summary>
        private void TimeWidgetWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var windowHelper = new WindowInteropHelper(this);

            int extendedStyle = (int)GetWindowLong(windowHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);
            extendedStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(windowHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)extendedStyle);
        }

        /// <summary>
        /// Calls SetWindowLong in a 32-bit process and SetWindowLongPtr in a 64-bit one, since
        /// user32 exports SetWindowLongPtr only for 64-bit. Returns the previous value and throws
        /// Win32Exception on failure.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;

            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // IntPtr.Size is 4 only in a 32-bit process.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            // A zero result is also a valid previous value, so it counts as failure only when the
            // last error, cleared beforehand, is now non-zero.
            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// unchecked keeps only the low 32 bits instead of throwing; 0x1_0000_0080 becomes 0x80.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }

        private void TimeWidgetWindow_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void CenterXMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var WorkingArea = MoreUtilities.GetWorkingArea(this);
            // Centres horizontally within the working area. With X 0, Width 1920 and a 300-wide
            // window, Left becomes 960 − 150 = 810, which is then saved.
            Left = WorkingArea.X + WorkingArea.Width / 2 - (this.Width / 2);
            IniFile WidgetIni = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
            WidgetIni.Write("Left", TimeWidgetWindow.Left.ToString(), "Main");
        }

        private void CenterYMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var WorkingArea = MoreUtilities.GetWorkingArea(this);
            // Same centring on the vertical axis, saving only Top.
            Top = WorkingArea.Y + WorkingArea.Height / 2 - (this.Height / 2);
            IniFile WidgetIni = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
            WidgetIni.Write("Top", TimeWidgetWindow.Top.ToString(), "Main");
        }

        private void SetPositionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new SetPositionWindow(ID);
        }

        /// <summary>
        /// Moves the window to screen coordinates x, y and saves both to the INI file, so the
        /// position holds on the next load.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            Left = x;
            Top = y;
            IniFile WidgetIni = new IniFile(AppDataURL + "FenleZa\\Widgets\\widget_" + ID + ".ini");
            WidgetIni.Write("Left", TimeWidgetWindow.Left.ToString(), "Main");
            WidgetIni.Write("Top", TimeWidgetWindow.Top.ToString(), "Main");
        }
    }
}
