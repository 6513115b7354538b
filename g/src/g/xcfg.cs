/*
 * Reads the key=value settings once, in the constructor, into a case-insensitive dictionary with
 * no sections. Default builds the instance for the program folder's file on first use and keeps
 * it. Unlike OptionCarry, a later line with the same key overwrites an earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace g
{
    /// <summary>
    /// Settings of the program: key=value lines of the file x.cfg in the program folder ('#'
    /// starts a comment). No file, or no key, gives the default.
    /// </summary>
    public class xcfg
    {
        static xcfg _default = null;
        readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static xcfg Default
        {
            get
            {
                if (_default == null) _default = new xcfg(Path.Combine(xapi.application_path, "x.cfg"));
                return _default;
            }
        }

        public xcfg(string filename)
        {
            if (!File.Exists(filename)) return;
            foreach (var line in File.ReadAllLines(filename))
            {
                var text = line.Trim();
                int n = text.IndexOf('=');
                // An '=' at position 0 means an empty key, so such a line is skipped like one with
                // no '='.
                if (text.StartsWith("#") || n <= 0) continue;
                values[text.Substring(0, n).Trim()] = text.Substring(n + 1).Trim();
            }
        }

        public string GetString(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public int GetInt32(string key)
        {
            return GetInt32(key, 0);
        }

        public int GetInt32(string key, int defaultValue)
        {
            int value;
            // A value that is missing or not an integer, such as "12a" or one beyond int range,
            // gives defaultValue.
            return int.TryParse(GetString(key), out value) ? value : defaultValue;
        }
    }
}
