using System;
using System.Collections.Generic;
using System.IO;

namespace DraveRia
{
    /// <summary>
    /// Reads a layout file (.dat): "[Section]" lines start a section, "Key=Value" lines fill it,
    /// and blank lines and lines starting with ';' are skipped. Values stay strings, taken
    /// whole after the first '=' and trimmed, so a value may hold XAML. Names are case-sensitive.
    /// The section "_Value_" holds GridCoordinate, the XAML of the grid the controls go into;
    /// every other section styles one control, keys in file order.
    /// </summary>
    public class CTCConfigReader : IDisposable
    {
        private Dictionary<string, Dictionary<string, object>> m_Sections = new Dictionary<string, Dictionary<string, object>>();

        public CTCConfigReader()
        {
        }

        /// <summary>
        /// Returns false when the file does not exist.
        /// </summary>
        public bool ParseConfig(string path)
        {
            if (!File.Exists(path))
                return false;

            Dictionary<string, object> section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!m_Sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, object>();
                        m_Sections.Add(name, section);
                    }
                    continue;
                }

                int equal = line.IndexOf('=');
                if (section == null || equal <= 0)
                    continue;

                section[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
            }
            return true;
        }

        /// <summary>
        /// Copies the section's keys and values into the dictionary. Returns false, and adds
        /// nothing, when the section is missing.
        /// </summary>
        public bool GetSession(string section, Dictionary<string, object> session)
        {
            Dictionary<string, object> found;
            if (!m_Sections.TryGetValue(section, out found))
                return false;

            foreach (KeyValuePair<string, object> pair in found)
                session[pair.Key] = pair.Value;
            return true;
        }

        public bool isAttributeExist(string section, string key)
        {
            Dictionary<string, object> found;
            return m_Sections.TryGetValue(section, out found) && found.ContainsKey(key);
        }

        public string stringValueForAttribute(string section, string key, string defaultValue)
        {
            if (!isAttributeExist(section, key))
                return defaultValue;
            return (string)m_Sections[section][key];
        }

        public void Dispose()
        {
            m_Sections.Clear();
        }
    }
}
