using System;
using System.Collections.Generic;
using System.IO;

namespace FenleZa.Utility
{
    /// <summary>
    /// Reads and writes a plain INI text file ([Section] lines followed by key=value lines).
    /// Every call opens the file again, so several IniFile objects on one path always see the
    /// latest text. Section and key names match without regard to case.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// The section used when a caller names none (LayoutConfig.ini).
        /// </summary>
        public const string DefaultSection = "Main";

        private readonly string Path;

        public IniFile(string IniPath)
        {
            Path = IniPath;
        }

        /// <summary>
        /// The stored value exactly as written, or "" when the file, the section or the key is
        /// missing.
        /// </summary>
        public string Read(string Key, string Section = DefaultSection)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, Key, Section);
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1);
        }

        /// <summary>
        /// Replaces the key's value, or adds the key at the end of its section (and the section at
        /// the end of the file). Every other line stays as it was; a missing file is created.
        /// </summary>
        public void Write(string Key, string Value, string Section = DefaultSection)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, Key, Section);
            if (index >= 0)
            {
                lines[index] = Key + "=" + Value;
            }
            else
            {
                int start = FindSection(lines, Section);
                if (start < 0)
                {
                    lines.Add("[" + Section + "]");
                    lines.Add(Key + "=" + Value);
                }
                else
                {
                    // After the last non-blank line of the section, before the next section.
                    int insertAt = start + 1;
                    for (int i = start + 1; i < lines.Count && !IsSection(lines[i]); i++)
                    {
                        if (lines[i].Trim() != "")
                        {
                            insertAt = i + 1;
                        }
                    }
                    lines.Insert(insertAt, Key + "=" + Value);
                }
            }
            File.WriteAllLines(Path, lines);
        }

        public void DeleteKey(string Key, string Section = DefaultSection)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, Key, Section);
            if (index >= 0)
            {
                lines.RemoveAt(index);
                File.WriteAllLines(Path, lines);
            }
        }

        /// <summary>
        /// True only for a key that is present with a non-empty value, so callers can parse what
        /// Read returns.
        /// </summary>
        public bool KeyExists(string Key, string Section = DefaultSection)
        {
            return Read(Key, Section).Length > 0;
        }

        private List<string> ReadLines()
        {
            return File.Exists(Path) ? new List<string>(File.ReadAllLines(Path)) : new List<string>();
        }

        private static bool IsSection(string line)
        {
            string trimmed = line.Trim();
            return trimmed.StartsWith("[") && trimmed.EndsWith("]");
        }

        private static int FindSection(List<string> lines, string Section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (IsSection(lines[i]) && string.Equals(lines[i].Trim().Trim('[', ']').Trim(), Section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int FindKey(List<string> lines, string Key, string Section)
        {
            int start = FindSection(lines, Section);
            if (start < 0)
            {
                return -1;
            }
            for (int i = start + 1; i < lines.Count && !IsSection(lines[i]); i++)
            {
                int equals = lines[i].IndexOf('=');
                if (equals > 0 && string.Equals(lines[i].Substring(0, equals).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
