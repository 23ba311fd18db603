/*
 * Exercises IniFile against real files in a fresh temporary folder for each test. xUnit builds a
 * new instance per test, so the constructor creates the folder and Dispose deletes it with its
 * contents. The tests cover reading, writing, overwriting and deleting keys by section, and
 * checking whether keys exist. They also cover how missing files, sections and keys read, and
 * expect values to come back unchanged through a second IniFile on the same path.
 */
using System;
using System.IO;
using FenleZa.Utility;
using Xunit;

namespace FenleZa.Tests
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, keeping the folder name unique per
        /// test instance.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "FenleZa.Tests." + Guid.NewGuid().ToString("N"));

        public IniFileTests()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void MissingFileSectionOrKeyReadsEmptyAndDoesNotExist()
        {
            IniFile missingFile = new(Path.Combine(Folder, "missing.ini"));
            // A file that doesn't exist reads as an empty string, and reading must not create it.
            Assert.Equal("", missingFile.Read("Type", "Main"));
            Assert.False(missingFile.KeyExists("Type", "Main"));
            Assert.False(File.Exists(Path.Combine(Folder, "missing.ini")));

            IniFile ini = new(Path.Combine(Folder, "widget.ini"));
            ini.Write("Type", "0", "Main");
            // Type was written only under Main, so the same key in Preferences reads empty, as
            // does an unwritten key in Main.
            Assert.Equal("", ini.Read("Type", "Preferences"));
            Assert.Equal("", ini.Read("Left", "Main"));
        }

        [Fact]
        public void WriteCreatesTheFileAndKeepsEveryOtherKey()
        {
            // The path goes through a "sub" folder that is never created, and the writes below
            // must still succeed.
            string path = Path.Combine(Folder, "sub", "..", "widget.ini");
            IniFile ini = new(path);
            ini.Write("ID", "abc", "Main");
            ini.Write("Symbol", "AAPL (Apple Inc.)", "Preferences");
            ini.Write("Left", "10", "Main");
            // The second write replaces the first, so Left must appear exactly once in the file.
            ini.Write("Left", "110", "Main");

            // A second object on the same path sees what the first wrote.
            IniFile again = new(path);
            Assert.Equal("abc", again.Read("ID", "Main"));
            Assert.Equal("110", again.Read("Left", "Main"));
            Assert.Equal("AAPL (Apple Inc.)", again.Read("Symbol", "Preferences"));
            // Assert.Single with a predicate passes only when exactly one line starts with
            // "Left=".
            Assert.Single(File.ReadAllLines(path), line => line.StartsWith("Left="));
        }

        [Fact]
        public void ValuesComeBackExactlyAsWritten()
        {
            IniFile ini = new(Path.Combine(Folder, "settings.ini"));
            // The value is 5000 characters followed by characters that INI syntax uses, and it
            // must read back unchanged.
            string longValue = new string('x', 5000) + "=|;#[]";
            ini.Write("HideOnStartup", "True", "Preferences");
            ini.Write("Symbols", longValue, "Preferences");
            // Leading and trailing spaces must survive the round trip.
            ini.Write("Name", "  New Widget ", "Main");

            Assert.Equal("True", ini.Read("HideOnStartup", "Preferences"));
            Assert.Equal(longValue, ini.Read("Symbols", "Preferences"));
            Assert.Equal("  New Widget ", ini.Read("Name", "Main"));
        }

        [Fact]
        public void KeyExistsOnlyForANonEmptyValue()
        {
            IniFile ini = new(Path.Combine(Folder, "widget.ini"));
            ini.Write("PhotoText", "", "Preferences");
            ini.Write("Visible", "False", "Main");

            // A key written with an empty value counts as not existing.
            Assert.False(ini.KeyExists("PhotoText", "Preferences"));
            Assert.True(ini.KeyExists("Visible", "Main"));
            Assert.False(ini.KeyExists("Visible", "Preferences"));
        }

        [Fact]
        public void CallsWithoutASectionShareOneDefaultSection()
        {
            IniFile layout = new(Path.Combine(Folder, "LayoutConfig.ini"));
            // Calls without a section all use one default section, so a new IniFile on the same
            // file reads Name back.
            layout.Write("ID", "k3j2");
            layout.Write("Name", "NewLayout0");

            Assert.True(layout.KeyExists("ID"));
            Assert.Equal("NewLayout0", new IniFile(Path.Combine(Folder, "LayoutConfig.ini")).Read("Name"));
        }

        [Fact]
        public void DeleteKeyRemovesOnlyThatKey()
        {
            IniFile ini = new(Path.Combine(Folder, "widget.ini"));
            ini.Write("MMDDFormat", "True", "Preferences");
            ini.Write("DateFormat", "DD/MM/YYYY", "Preferences");

            // Only MMDDFormat goes; DateFormat in the same section must remain.
            ini.DeleteKey("MMDDFormat", "Preferences");

            Assert.False(ini.KeyExists("MMDDFormat", "Preferences"));
            Assert.Equal("DD/MM/YYYY", ini.Read("DateFormat", "Preferences"));
        }
    }
}
