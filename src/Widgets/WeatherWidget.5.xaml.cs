using System;
using System.Windows;

namespace FenleZa.Widgets
{
    /// <summary>
    /// Weather Widget class
    /// </summary>
    public partial class WeatherWidget : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Weather event
        /// <summary>
        /// Weather type: use to fetch weather informations
        /// </summary>
        enum WeatherType
        {
            Current,
            Hours24,
            Days4,
            Days7,
            Days16,
            Null,
        }
        #endregion

        #region Win32

        #region Minimizable

        public enum GetWindowLongFields : int
        {
            /// <summary>
            /// Win32 index selecting the extended window style.
            /// </summary>
            GWL_EXSTYLE = (-20),
        }
        #endregion

        #region Floating App (Not anymore in the taskbar)
        /// <summary>
        /// Flags: OR this into the existing extended style bits.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            /// <summary>
            /// Tool-window style keeps the widget off the taskbar and Alt+Tab.
            /// </summary>
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        #endregion
        #endregion
    }
}
