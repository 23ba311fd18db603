/*
 * Tests two MoreUtilities helpers, starting with GetNumberFromIni. It reads a key from an IniFile
 * and returns the whole part of the value, truncated toward zero. When the key is missing or not a
 * number it returns the given default, and an overload also takes a minimum. GenerateID must give
 * non-empty IDs without certain characters, all distinct over 1000 calls. Each test instance
 * writes to its own temporary .ini path, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FenleZa.Utility;
using Xunit;

namespace FenleZa.Tests
{
    public class MoreUtilitiesTests : IDisposable
    {
        private readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FenleZa.Tests." + Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            File.Delete(Path);
        }

        /// <summary>
        /// Writes each pair into the Main section of the temporary file and returns that IniFile
        /// for reading.
        /// </summary>
        private IniFile IniWith(params (string Key, string Value)[] values)
        {
            IniFile ini = new(Path);
            foreach ((string Key, string Value) in values)
            {
                ini.Write(Key, Value, "Main");
            }
            return ini;
        }

        [Fact]
        public void GetNumberFromIniGivesTheWholePartOrTheDefault()
        {
            IniFile ini = IniWith(("Width", "300"), ("Left", "12.5"), ("Top", "-30.7"), ("Height", "0"), ("Name", "New Widget"));

            Assert.Equal(300, MoreUtilities.GetNumberFromIni("Width", "Main", 1, ini));
            Assert.Equal(12, MoreUtilities.GetNumberFromIni("Left", "Main", 5, ini));
            // -30.7 gives -30, not -31, so the fraction is dropped toward zero rather than
            // floored.
            Assert.Equal(-30, MoreUtilities.GetNumberFromIni("Top", "Main", 5, ini));
            // A stored 0 is returned as 0; the callers map it to their own default.
            Assert.Equal(0, MoreUtilities.GetNumberFromIni("Height", "Main", 150, ini));
            Assert.Equal(150, MoreUtilities.GetNumberFromIni("Missing", "Main", 150, ini));
            // "New Widget" is not a number, so the default 24 comes back.
            Assert.Equal(24, MoreUtilities.GetNumberFromIni("Name", "Main", 24, ini));
        }

        [Fact]
        public void GetNumberFromIniReadsTheCultureTheNumberBoxesWriteIn()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            try
            {
                // cs-CZ uses a comma as decimal separator, so 12.5 is stored as "12,5"; both it
                // and "7.25" must read as their whole parts.
                CultureInfo.CurrentCulture = new CultureInfo("cs-CZ");
                IniFile ini = IniWith(("Left", (12.5).ToString()), ("Top", "7.25"));

                Assert.Equal(12, MoreUtilities.GetNumberFromIni("Left", "Main", 5, ini));
                Assert.Equal(7, MoreUtilities.GetNumberFromIni("Top", "Main", 5, ini));
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void GetNumberFromIniWithAMinimumNeverReturnsLess()
        {
            IniFile ini = IniWith(("CornerRadius", "-4"), ("Left", "-500"), ("IconSize", "63"));

            // Arguments are key, section, default, minimum, ini; -4 is below the minimum 0, so 0
            // is returned.
            Assert.Equal(0, MoreUtilities.GetNumberFromIni("CornerRadius", "Main", 25, 0, ini));
            Assert.Equal(-500, MoreUtilities.GetNumberFromIni("Left", "Main", 5, -30000, ini));
            Assert.Equal(63, MoreUtilities.GetNumberFromIni("IconSize", "Main", 25, 1, ini));
            // The default -3 is below the minimum 1, so the minimum applies to the default as
            // well.
            Assert.Equal(1, MoreUtilities.GetNumberFromIni("Missing", "Main", -3, 1, ini));
        }

        [Fact]
        public void GenerateIDGivesNewIDsThatFileNamesAndLayoutFoldersCanHold()
        {
            HashSet<string> ids = new();
            for (int i = 0; i < 1000; i++)
            {
                string id = MoreUtilities.GenerateID();
                Assert.True(id.Length > 0);
                Assert.DoesNotContain('_', id);
                Assert.DoesNotContain('$', id);
                // IndexOfAny returns -1 only when none of these characters, which Windows file
                // names reject, occurs in the ID.
                Assert.Equal(-1, id.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }));
                // HashSet.Add returns false for a value already present, so any repeat among the
                // 1000 IDs fails the test.
                Assert.True(ids.Add(id));
            }
        }
    }
}
