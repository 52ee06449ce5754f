/*
 * Reads an INI file once into a case-insensitive map keyed "section.key", then answers typed
 * lookups from that map. A missing key throws instead of returning a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace REDLib
{
    /// <summary>An INI file: [SECTION] lines, then Key=Value lines; ';' and '#' start comments.</summary>
    public class Config
    {
        private readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Config(string path)
        {
            // Lines before the first section header are stored under an empty section name.
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                // eq > 0 skips lines with no '=' or with nothing before it; a repeated key keeps
                // the last value, e.g. A=1 then A=2 gives 2.
                if (eq > 0)
                    Values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string GetString(string section, string key)
        {
            if (!Values.TryGetValue(section + "." + key, out var value))
                throw new KeyNotFoundException($"The config has no {key} in [{section}]");
            return value;
        }

        /// <summary>
        /// Parsing uses the invariant culture; non-numeric or out-of-range text throws, e.g. 300
        /// for a byte.
        /// </summary>
        public byte GetByte(string section, string key) => byte.Parse(GetString(section, key), CultureInfo.InvariantCulture);

        public int GetInt32(string section, string key) => int.Parse(GetString(section, key), CultureInfo.InvariantCulture);
    }
}
