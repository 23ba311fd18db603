/*
 * Shows the current date in a desktop widget window whose settings come from a per-ID ini file
 * under the user's APPDATA folder. The constructor builds the XAML and then calls
 * InitializeWidget. That method closes the window when the file is missing, or hands off to
 * another widget class when the stored Type is not 1, and the constructor then stops early.
 * Otherwise a 100 ms timer rebuilds the Date string in the configured order and separator, and
 * Date raises PropertyChanged so the bound text updates. Dragging and SetPosition write Left and
 * Top back to the same file, and Loaded adds the tool-window extended style.
 */
using BeSharp;
using FenleZa.Utility;
using ModernWpf;
using ModernWpf.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using GridLength = System.Windows.GridLength;
using GridUnitType = System.Windows.GridUnitType;
using Image = System.Drawing.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;

namespace FenleZa.Widgets {
    public partial class DateWidget : Window, INotifyPropertyChanged {
        /// <summary>
        /// Roaming application data folder with a trailing backslash; every ini path here is this
        /// plus FenleZa\Widgets\widget_{ID}.ini.
        /// </summary>
        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";
        /// <summary>
        /// One of the four order strings matched in UpdateDate_Elapsed; any other value leaves Date
        /// unchanged on each tick.
        /// </summary>
        private string DateFormat;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer UpdateDate = new();
        /// <summary>
        /// Set when the window starts closing, which InitializeWidget can do inside the
        /// constructor.
        /// </summary>
        private bool WidgetClosed;
        /// <summary>
        /// Holds the default value, Visible, until InitializeWidget assigns it from the ini file.
        /// </summary>
        private System.Windows.Visibility WidgetVisibility;
        /// <summary>
        /// Text placed between the three date parts; it can be empty.
        /// </summary>
        private string Separator;
        public string ID { get; set; }
        private string _Date;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When false, the left-button drag in DateWidgetWindow_MouseDown is ignored and no
        /// position is saved.
        /// </summary>
        private bool CanMove = true;

        #region Window Style

        /// <summary>
        /// Flags lets these values be OR-ed into an existing extended style word.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
          WS_EX_TOOLWINDOW = 0x00000080,
        }

        public enum GetWindowLongFields
        {
          /// <summary>
          /// Index passed to Get/SetWindowLong that selects the extended window style rather than
          /// another window field.
          /// </summary>
          GWL_EXSTYLE = (-20),
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Writes a window field and returns its previous value, choosing the native entry point by
        /// pointer size.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
          int error = 0;
          IntPtr result = IntPtr.Zero;
      // Win32 SetWindowLong doesn't clear error on success
          SetLastError(0);

          // A 32-bit process calls SetWindowLong with the value narrowed to an int. A 64-bit
          // process calls SetWindowLongPtr, which takes the full pointer-sized value.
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

          // A zero result can be a legitimate previous value, so it counts as failure only when
          // the cleared last-error code has been set.
          if ((result == IntPtr.Zero) && (error != 0))
          {
              throw new System.ComponentModel.Win32Exception(error);
          }

          return result;
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private static int IntPtrToInt32(IntPtr intPtr)
        {
          // Keeps only the low 32 bits; for example 0x1_0000_0080 becomes 0x80 with no overflow
          // exception.
          return unchecked((int)intPtr.ToInt64());
        }

        [DllImport("kernel32.dll")]
        public static extern void SetLastError(int dwErrorCode);

        #endregion

        public DateWidget(string ID) {
            // Bindings in the XAML resolve against this window, so the Date property is their
            // source.
            this.DataContext = this;
            this.ID = ID;

            // Must run before InitializeWidget, which sets properties on DateStackPanel,
            // DateTextBlock and BackgroundBorder.
            InitializeComponent();
            InitializeWidget();
            // A window that InitializeWidget closed starts no timer.
            if (WidgetClosed) return;

            #region UpdateDateWidget

            // Seeds the text before the first tick, always as zero-padded day, month and year. For
            // example, day 5 and month 3 with separator "." give "05.03." followed by the year.
            Date = (DateTime.Now.Day.ToString().Length == 1 ? "0" + DateTime.Now.Day.ToString() : DateTime.Now.Day.ToString()) + Separator + (DateTime.Now.Month.ToString().Length == 1 ? "0" + DateTime.Now.Month.ToString() : DateTime.Now.Month.ToString()) + Separator + DateTime.Now.Year.ToString();
            // The text is rebuilt ten times a second, so a new day shows within about 100 ms of
            // midnight.
            UpdateDate.Interval = 100;
            UpdateDate.Elapsed += UpdateDate_Elapsed;
            UpdateDate.Start();

            #endregion
        }

        public void InitializeWidget() {
            // With no settings file the window closes at once, and the Closing handler sets
            // WidgetClosed so the constructor skips the timer.
            if (!System.IO.File.Exists(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini")) {
                Close();
                return;
            }
            IniFile IniFile = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
            // A file whose Type is not 1 belongs to another widget kind. That widget is created
            // with the same ID at the saved position, and this window then closes.
            if (Convert.ToInt32(IniFile.Read("Type", "Main")) != 1) {
                switch (Convert.ToInt32(IniFile.Read("Type", "Main"))) {
                    case 0: {
                        TimeWidget Widget = new(ID) {
                            Left = Convert.ToDouble(IniFile.Read("Left", "Main")), 
                            Top = Convert.ToDouble(IniFile.Read("Top", "Main"))
                        };
                        Widget.Show();
                        break;
                    }
                    case 1: {
                        DateWidget Widget = new(ID) {
                            Left = Convert.ToDouble(IniFile.Read("Left", "Main")), 
                            Top = Convert.ToDouble(IniFile.Read("Top", "Main"))
                        };
                        Widget.Show();
                        break;
                    }
                    case 2: {
                        PhotosWidget Widget = new(ID) {
                            Left = Convert.ToDouble(IniFile.Read("Left", "Main")), 
                            Top = Convert.ToDouble(IniFile.Read("Top", "Main"))
                        };
                        Widget.Show();
                        break;
                    }
                    case 3: {
                        AppShortcutWidget Widget = new(ID) {
                            Left = Convert.ToDouble(IniFile.Read("Left", "Main")), 
                            Top = Convert.ToDouble(IniFile.Read("Top", "Main"))
                        };
                        Widget.Show();
                        break;
                    }
                    case 4: {
                        FinancesWidget Widget = new(ID) {
                            Left = Convert.ToDouble(IniFile.Read("Left", "Main")), 
                            Top = Convert.ToDouble(IniFile.Read("Top", "Main"))
                        };
                        Widget.Show();
                        break;
                    }
                    case 5: {
                        WeatherWidget Widget = new(ID) {
                            Left = Convert.ToDouble(IniFile.Read("Left", "Main")), 
                            Top = Convert.ToDouble(IniFile.Read("Top", "Main"))
                        };
                        Widget.Show();
                        break;
                    }
                }
                Close();
                return;
            }
            #region Advanced Preferences
            // Main
            CanMove = bool.Parse(IniFile.KeyExists("CanMove", "Main") ? IniFile.Read("CanMove", "Main") : "true");
            // Maps the Visible key to Visibility numbers (0 Visible, 1 Hidden) and compares the
            // result with the current WidgetVisibility value. When they differ, the window is
            // hidden and shown once.
            if ((IniFile.KeyExists("Visible", "Main") ? IniFile.Read("Visible", "Main") == "True" ? 0 : 1 : 0) != (int)WidgetVisibility) {
                Visibility = System.Windows.Visibility.Hidden;
                Visibility = System.Windows.Visibility.Visible;
            }
            // A missing Visible key means Visible; "false" means Hidden.
            WidgetVisibility = IniFile.KeyExists("Visible", "Main") ? bool.Parse(IniFile.Read("Visible", "Main")) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            Visibility = WidgetVisibility;
            int Width = Utility.MoreUtilities.GetNumberFromIni("Width", "Main", 300, IniFile);
            // GetNumberFromIni may return 0, which is replaced by 300 here and by 150 for the
            // height.
            this.Width = Width == 0 ? 300 : Width;
            int Height = Utility.MoreUtilities.GetNumberFromIni("Height", "Main", 150, IniFile);
            this.Height = Height == 0 ? 150 : Height;
            Topmost = bool.Parse(IniFile.KeyExists("AlwaysTop", "Main") ? IniFile.Read("AlwaysTop", "Main") : "false");
            // Preferences
            if (bool.Parse(IniFile.KeyExists("Unclickable", "Main") ? IniFile.Read("Unclickable", "Main") : "false")) {
                // Queued on the dispatcher, so it runs after the constructor returns, when
                // WindowInteropHelper can report a real handle.
                Dispatcher.BeginInvoke(new Action(() => {
                    IntPtr windowHandle = new WindowInteropHelper(this).Handle;
                    Win32.MakeTransparent(windowHandle);
                }));
            } else {
                Dispatcher.BeginInvoke(new Action(() => {
                    IntPtr windowHandle = new WindowInteropHelper(this).Handle;
                    Win32.MakeNormal(windowHandle);
                }));
            }
            // Separator values NONE and SPACE are keywords for "" and " ". Any other text is used
            // as written, and a missing key gives ".".
            Separator = IniFile.KeyExists("Separator", "Preferences") ? IniFile.Read("Separator", "Preferences") == "NONE" ? "" : IniFile.Read("Separator", "Preferences") == "SPACE" ? " " : IniFile.Read("Separator", "Preferences") : ".";
            DateFormat = IniFile.KeyExists("DateFormat", "Preferences") ? IniFile.Read("DateFormat", "Preferences") : "DD/MM/YYYY";
            // An unknown TextAlign value matches no case, so DateStackPanel keeps the alignment
            // set in the XAML.
            switch (IniFile.KeyExists("TextAlign", "Preferences") ? IniFile.Read("TextAlign", "Preferences") : "Center") {
                case "Left": {
                    DateStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                }
                case "Right": {
                    DateStackPanel.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                }
                case "Center": {
                    DateStackPanel.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                }
            }
            // Converts an old MMDDFormat=true entry into DateFormat=MM/DD/YYYY in the file and
            // deletes the old key. This runs after DateFormat is read so that it overrides it.
            if (bool.Parse(IniFile.KeyExists("MMDDFormat", "Preferences") ? IniFile.Read("MMDDFormat", "Preferences") : "false")) {
                IniFile.DeleteKey("MMDDFormat", "Preferences");
                IniFile.Write("DateFormat", "MM/DD/YYYY", "Preferences");
                DateFormat = "MM/DD/YYYY";
            }
            // Appearance
            int DateFontSize = Utility.MoreUtilities.GetNumberFromIni("DateFontSize", "Appearance", 48, IniFile);
            // The default read from the file is 48, but a returned 0 falls back to 45.
            DateTextBlock.FontSize = DateFontSize == 0 ? 45 : DateFontSize;
            // ColorConverter accepts names or hex strings such as #AARRGGBB; without a key the
            // background is black at alpha 120 of 255.
            BackgroundBorder.Background = IniFile.KeyExists("Background", "Appearance") ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(IniFile.Read("Background", "Appearance"))) : new SolidColorBrush(Color.FromArgb(120, 0, 0, 0));
            DateTextBlock.Foreground = IniFile.KeyExists("DateForeground", "Appearance") ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(IniFile.Read("DateForeground", "Appearance"))) : new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            DateTextBlock.FontFamily = new FontFamily(IniFile.KeyExists("DateFont", "Appearance") ? IniFile.Read("DateFont", "Appearance") : "Segoe UI Variable Display");
            // This overload passes 0 as an extra argument beside the default radius of 25.
            BackgroundBorder.CornerRadius = new CornerRadius(Utility.MoreUtilities.GetNumberFromIni("CornerRadius", "Appearance", 25, 0, IniFile));
            DateTextBlock.FontStyle = Utility.MoreUtilities.GetFontStyle(IniFile.KeyExists("DateFontStyle", "Appearance") ? IniFile.Read("DateFontStyle", "Appearance") : "Normal");
            DateTextBlock.FontWeight = Utility.MoreUtilities.GetFontWeight(IniFile.KeyExists("DateFontWeight", "Appearance") ? IniFile.Read("DateFontWeight", "Appearance") : "Normal");
            #endregion
        }

        /// <summary>
        /// Uses two-digit day and month, so day 7, month 9 with separator "-" in DD/MM/YYYY gives
        /// "07-09-" plus the four-digit year.
        /// </summary>
        private void UpdateDate_Elapsed(object sender, ElapsedEventArgs e) {
            switch (DateFormat) {
                case "DD/MM/YYYY":
                    Date = DateTime.Now.ToString("dd") + Separator + DateTime.Now.ToString("MM") + Separator + DateTime.Now.ToString("yyyy");
                    break;
                case "MM/DD/YYYY":
                    Date = DateTime.Now.ToString("MM") + Separator + DateTime.Now.ToString("dd") + Separator + DateTime.Now.ToString("yyyy");
                    break;
                case "YYYY/MM/DD":
                    Date = DateTime.Now.ToString("yyyy") + Separator + DateTime.Now.ToString("MM") + Separator + DateTime.Now.ToString("dd");
                    break;
                case "YYYY/DD/MM":
                    Date = DateTime.Now.ToString("yyyy") + Separator + DateTime.Now.ToString("dd") + Separator + DateTime.Now.ToString("MM");
                    break;
            }
        }

        /// <summary>
        /// DragMove returns only when the button is released, so the position written afterwards is
        /// the final drop point.
        /// </summary>
        private void DateWidgetWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && CanMove) {
                this.DragMove();
                IniFile Position = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                Position.Write("Left", DateWidgetWindow.Left.ToString(), "Main");
                Position.Write("Top", DateWidgetWindow.Top.ToString(), "Main");
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the text actually changes, so the ten ticks a second
        /// cause one UI update per day.
        /// </summary>
        public string Date {
            get {
                return _Date;
            }
            set {
                if (_Date != value) {
                    _Date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        /// <summary>
        /// PropertyChanged?.Invoke skips raising the event when no handler is attached.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void DateWidgetWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Stops further ticks and marks the window closed so a constructor still running can
            // return early.
            UpdateDate.Stop();
            WidgetClosed = true;
        }

        private void OpenTimeAndDateSettings_Click(object sender, RoutedEventArgs e) {
            // Opens the Windows Settings page for date and time through its ms-settings URI.
            Process.Start("ms-settings:dateandtime");
        }

        /// <summary>
        /// Moves the window and saves the coordinates to the same Main keys that InitializeWidget
        /// reads on the next start.
        /// </summary>
        public void SetPosition(int x, int y) {
            this.Left = x;
            this.Top = y;
            IniFile Position = new(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
            Position.Write("Left", DateWidgetWindow.Left.ToString(), "Main");
            Position.Write("Top", DateWidgetWindow.Top.ToString(), "Main");
        }

        /// <summary>
        /// Runs once the native window exists, so the handle is valid here.
        /// </summary>
        private void DateWidgetWindow_Loaded(object sender, RoutedEventArgs e) {
            var interopHelper = new WindowInteropHelper(this);
            var exStyle = (int)GetWindowLong(interopHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);
            // WS_EX_TOOLWINDOW is OR-ed into the existing extended styles, keeping the others. It
            // keeps the window off the taskbar and out of Alt+Tab.
            exStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(interopHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
        }
    }
}
