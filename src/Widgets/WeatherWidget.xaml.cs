using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using BeSharp.Localization;
using BeSharp.Localization.Classes;
using BeSharp.Localization.Enums;
using BeSharp.Logging;
using BeSharp.Security;
using FenleZa.Data;
using FenleZa.JSON;
using ModernWpf.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenleZa.Localization;

namespace FenleZa.Widgets
{
    public partial class WeatherWidget : Window, INotifyPropertyChanged, IComponentConnector
    {
        private Visibility WidgetVisibility;
        private int TempUnit;
        private object data;
        private bool UnitVisible;
        private Visibility WeatherIconVisible;
        private Visibility DescriptionVisible;
        private Visibility CityVisible;
        private string _TemperatureNow;
        internal WeatherWidget DateWidgetWindow;
        internal System.Windows.Controls.Border BackgroundBorder;
        internal System.Windows.Controls.DockPanel CurrentWeatherDockPanel;
        internal System.Windows.Controls.DockPanel CurrentWeatherLeftDockPanel;
        internal System.Windows.Controls.Image CurrentWeatherImage;
        internal System.Windows.Controls.TextBlock CurrentWeatherDescriptionTextBlock;
        internal System.Windows.Controls.DockPanel CurrentWeatherRightDockPanel;
        internal System.Windows.Controls.TextBlock CurrentTemperatureTextBlock;
        internal System.Windows.Controls.TextBlock CurrentWeatherLocationTextBlock;
        internal System.Windows.Controls.DockPanel Hours24WeatherDockPanel;
        internal System.Windows.Controls.TextBlock Hours24WeatherLocationTextBlock;
        internal System.Windows.Controls.ScrollViewer Hours24WeatherScrollViewer;
        /// <summary>
        /// Eight hourly slots, each made of a time, an icon and a temperature.
        /// </summary>
        internal System.Windows.Controls.TextBlock Hours24Hour1TextBlock;
        internal System.Windows.Controls.Image Hours24Hour1WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour1TemperatureTextBlock;
        internal System.Windows.Controls.TextBlock Hours24Hour2TextBlock;
        internal System.Windows.Controls.Image Hours24Hour2WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour2TemperatureTextBlock;
        internal System.Windows.Controls.TextBlock Hours24Hour3TextBlock;
        internal System.Windows.Controls.Image Hours24Hour3WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour3TemperatureTextBlock;
        internal System.Windows.Controls.TextBlock Hours24Hour4TextBlock;
        internal System.Windows.Controls.Image Hours24Hour4WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour4TemperatureTextBlock;
        internal System.Windows.Controls.TextBlock Hours24Hour5TextBlock;
        internal System.Windows.Controls.Image Hours24Hour5WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour5TemperatureTextBlock;
        internal System.Windows.Controls.TextBlock Hours24Hour6TextBlock;
        internal System.Windows.Controls.Image Hours24Hour6WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour6TemperatureTextBlock;
        internal System.Windows.Controls.TextBlock Hours24Hour7TextBlock;
        internal System.Windows.Controls.Image Hours24Hour7WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour7TemperatureTextBlock;
        internal System.Windows.Controls.TextBlock Hours24Hour8TextBlock;
        internal System.Windows.Controls.Image Hours24Hour8WeatherImage;
        internal System.Windows.Controls.TextBlock Hours24Hour8TemperatureTextBlock;
        public string ID { get; set; }
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern nint GetWindowLong(nint hWnd, int nIndex);
        /// <summary>
        /// SetWindowLongPtr is only exported by 64-bit user32, so 32-bit processes need the
        /// SetWindowLong import below.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern nint IntSetWindowLongPtr(nint hWnd, int nIndex, nint dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(nint hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// Clear the error code before a set call. The return value is the previous long, which can
        /// legitimately be zero, so only GetLastWin32Error tells a failure apart.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);
        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";
        private System.Timers.Timer UpdateWeather = new System.Timers.Timer();
        private bool CanMove = true;
        private string APIKey = "YOUR_WEATHER_API_KEY";
        private string City = "Ostrava";
        private WeatherType CurrentWeatherType = WeatherType.Null;
        private string Separator = ":";

        public WeatherWidget(string ID)
        {
            // Set before InitializeComponent so bindings in the XAML resolve against this window
            // from the start.
            base.DataContext = this;
            this.ID = ID;
            // The named element fields are only assigned while InitializeComponent connects the
            // XAML, so the calls below must come after it.
            this.InitializeComponent();
            InitializeWidget();
            // Loads data once right away, because the timer's first Elapsed only comes after a
            // full interval and the widget would otherwise stay empty for fifteen minutes.
            UpdateWeatherData();

            // 15 minutes = 900,000 ms. Elapsed is raised on a thread-pool thread, not the UI
            // thread, and it repeats because AutoReset defaults to true.
            UpdateWeather.Interval = TimeSpan.FromMinutes(15).TotalMilliseconds;
            UpdateWeather.Elapsed += UpdateWeather_Elapsed;
            UpdateWeather.Start();
        }
    }
}
