using System;
using System.Globalization;
using System.IO;

namespace FenleZa.Utility
{
    /// <summary>
    /// Helpers shared by the windows and widgets. The members in this file use no WPF, so the tests
    /// compile them too; the theme and image helpers are in MoreUtilities.Wpf.cs.
    /// </summary>
    public static partial class MoreUtilities
    {
        /// <summary>
        /// A new widget or layout ID: 32 hex digits, safe in file names, with no '_' (layout
        /// folders are named "&lt;n&gt;_&lt;ID&gt;") and no '$' (SelectLayout's dialog tag), and
        /// never the ID of an existing widget file.
        /// </summary>
        public static string GenerateID()
        {
            string WidgetsFolder = Environment.GetEnvironmentVariable("appdata") + "\\FenleZa\\Widgets\\widget_";
            string ID;
            do
            {
                ID = Guid.NewGuid().ToString("N");
            }
            while (File.Exists(WidgetsFolder + ID + ".ini"));
            return ID;
        }

        /// <summary>
        /// The stored number without its fraction ("12.5" gives 12, "-3.5" gives -3), read in the
        /// current culture or else the invariant one, or Default when the key is missing or holds
        /// no number. A stored 0 comes back as 0.
        /// </summary>
        public static int GetNumberFromIni(string Key, string Section, int Default, IniFile Ini)
        {
            string Text = Ini.Read(Key, Section).Trim();
            if ((double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double Number) ||
                double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out Number)) && !double.IsNaN(Number))
            {
                return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Truncate(Number)));
            }
            return Default;
        }

        /// <summary>
        /// As the 4-argument form, but never less than Minimum.
        /// </summary>
        public static int GetNumberFromIni(string Key, string Section, int Default, int Minimum, IniFile Ini)
        {
            return Math.Max(Minimum, GetNumberFromIni(Key, Section, Default, Ini));
        }
    }
}
