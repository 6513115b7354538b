using System;
using System.Collections.Generic;
using System.IO;

namespace Jalmevik.Forest
{
    /// <summary>
    /// Reads an ini file: [section] and key=value lines, names in any case, ';' comment lines; the
    /// first of two equal keys wins; a value is kept as written, enclosing quotes included. A
    /// missing file or key gives the default.
    /// </summary>
    public class OptionCarry
    {
        readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public OptionCarry(string iniFile)
        {
            if (!File.Exists(iniFile)) return;
            Dictionary<string, string> section = null;
            foreach (var line in File.ReadAllLines(iniFile, System.Text.Encoding.Default))
            {
                var text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    var name = text.Substring(1, text.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out section))
                        sections.Add(name, section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
                    continue;
                }
                int n = text.IndexOf('=');
                if (section == null || text.StartsWith(";") || n <= 0) continue;
                var key = text.Substring(0, n).Trim();
                if (!section.ContainsKey(key)) section.Add(key, text.Substring(n + 1).Trim());
            }
        }

        public string GetString(string section, string key)
        {
            return GetString(section, key, string.Empty);
        }

        public string GetString(string section, string key, string defaultValue)
        {
            Dictionary<string, string> keys;
            string value;
            if (sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value)) return value;
            return defaultValue;
        }
    }
}
