/*
 * Keeps the settings as named sections of key/value pairs, both looked up without regard to case.
 * The Sections property loads them from the file the first time it is touched. ReadString and
 * WriteString both go through Sections, so a value written before any read is merged into the
 * file's contents rather than replacing them. Write rebuilds the whole file from memory, so lines
 * that were skipped on loading are not kept. Only a successful write clears IsDirty.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dBadge2_Upgrade_Utility.IniFileModel
{
    /// <summary>
    /// The program's settings, in a plain INI file beside the program. The file is read on first
    /// use; changes stay in memory until Write is called.
    /// </summary>
    public static class IniFile
    {
        /// <summary>
        /// Null until Sections first runs; GetSection uses this field directly, so it may only be
        /// called after Sections has been read.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> sections;

        public static bool IsDirty { get; private set; }

        private static string FileName
        {
            get { return (Path.ChangeExtension(typeof(IniFile).Assembly.Location, ".ini")); }
        }

        private static Dictionary<string, Dictionary<string, string>> Sections
        {
            get
            {
                if (sections == null)
                {
                    // Case-insensitive names, so "[General]" and "[general]" fill the same
                    // section.
                    sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                    if (File.Exists(FileName))
                    {
                        Dictionary<string, string> section = null;
                        foreach (string rawLine in File.ReadAllLines(FileName))
                        {
                            string line = rawLine.Trim();
                            // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c"; a
                            // line such as "=x" has the '=' at index 0, has no key and is skipped.
                            int equals = line.IndexOf('=');
                            if (line.StartsWith("[") && line.EndsWith("]"))
                            {
                                // A section header seen a second time reuses the existing
                                // dictionary, so the keys of both headers merge.
                                section = GetSection(line.Substring(1, line.Length - 2).Trim());
                            }
                            // Lines before the first section, and lines that are no "key=value",
                            // are passed over.
                            else if ((section != null) && (equals > 0))
                            {
                                // "  Port = COM3 " stores key "Port" with value "COM3"; a later
                                // line with the same key overwrites the earlier one.
                                section[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                            }
                        }
                    }
                }
                return (sections);
            }
        }

        private static Dictionary<string, string> GetSection(string name)
        {
            Dictionary<string, string> section;
            if (!sections.TryGetValue(name, out section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                sections[name] = section;
            }
            return (section);
        }

        public static string ReadString(string section, string key, string defaultValue)
        {
            Dictionary<string, string> keys;
            string value;
            if (Sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
            {
                return (value);
            }
            return (defaultValue);
        }

        /// <summary>
        /// Only a value that differs from the stored one makes the file dirty.
        /// </summary>
        public static void WriteString(string section, string key, string value)
        {
            Dictionary<string, string> keys;
            string oldValue;
            // The values are compared by ordinal equality, so a change in letter case alone still
            // counts as a change and marks the file dirty.
            if (Sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out oldValue) && (oldValue == value))
            {
                return;
            }
            // Creates the section if it is missing, so writing to a new section needs no separate
            // step.
            GetSection(section)[key] = value;
            IsDirty = true;
        }

        /// <summary>
        /// Writes every section; false when the file could not be written, and it stays dirty.
        /// </summary>
        public static bool Write()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in Sections)
            {
                lines.Add("[" + section.Key + "]");
                foreach (KeyValuePair<string, string> pair in section.Value)
                {
                    lines.Add(pair.Key + "=" + pair.Value);
                }
            }
            try
            {
                File.WriteAllLines(FileName, lines);
            }
            catch (Exception)
            {
                return (false);
            }
            IsDirty = false;
            return (true);
        }
    }
}
