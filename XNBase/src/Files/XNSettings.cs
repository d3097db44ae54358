using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace XNBase.Files
{
    /// <summary>
    /// Settings file of "[Section]" lines followed by "Key = Value" lines; '#' starts a comment
    /// line. A value reads as bool (true/false), else as int, else as the plain string.
    /// </summary>
    public class XNSettings
    {
        private Dictionary<string, Dictionary<string, object>> mSections = new Dictionary<string, Dictionary<string, object>>();

        public XNSettings()
        {
        }

        /// <summary>
        /// Adds to what is loaded; a line outside any section or without '=' throws.
        /// </summary>
        public void Load(string path)
        {
            Dictionary<string, object> section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line == "" || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!mSections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, object>();
                        mSections.Add(name, section);
                    }
                    continue;
                }

                int split = line.IndexOf('=');
                if (section == null || split < 1)
                    throw new FormatException(path + ": not a setting: " + line);

                section[line.Substring(0, split).Trim()] = ToValue(line.Substring(split + 1).Trim());
            }
        }

        /// <summary>
        /// The section's values by key; an unknown section throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, object> this[string section]
        {
            get { return mSections[section]; }
        }

        private static object ToValue(string text)
        {
            bool flag;
            if (bool.TryParse(text, out flag))
                return flag;

            int number;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;

            return text;
        }
    }
}
