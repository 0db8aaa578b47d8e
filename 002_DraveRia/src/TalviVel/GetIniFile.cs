using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace TalviVel
{
    /// <summary>
    /// Reads an ini file the way GetPrivateProfileString does: section and key names are
    /// case-insensitive, a missing file, section or key gives the caller's default, and a line
    /// starting with ';' is a comment. The file is read once, when the reader is constructed.
    /// </summary>
    public class GetIniFile : IDisposable
    {
        private Dictionary<string, List<KeyValuePair<string, string>>> m_Sections = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);

        public GetIniFile(string sFileName)
        {
            if (!File.Exists(sFileName))
                return;

            // ReadAllLines takes UTF-8 and also honours a UTF-16 byte order mark.
            List<KeyValuePair<string, string>> section = null;
            foreach (string sRawLine in File.ReadAllLines(sFileName))
            {
                string sLine = sRawLine.Trim();
                if (sLine.Length == 0 || sLine.StartsWith(";"))
                    continue;

                if (sLine.StartsWith("[") && sLine.IndexOf(']') > 0)
                {
                    string sName = sLine.Substring(1, sLine.IndexOf(']') - 1).Trim();
                    if (!m_Sections.TryGetValue(sName, out section))
                    {
                        section = new List<KeyValuePair<string, string>>();
                        m_Sections.Add(sName, section);
                    }
                    continue;
                }

                int nEqual = sLine.IndexOf('=');
                if (section == null || nEqual <= 0)
                    continue;

                string sValue = sLine.Substring(nEqual + 1).Trim();
                // Like the Win32 reader, one pair of enclosing double quotes is dropped.
                if (sValue.Length >= 2 && sValue.StartsWith("\"") && sValue.EndsWith("\""))
                    sValue = sValue.Substring(1, sValue.Length - 2);
                section.Add(new KeyValuePair<string, string>(sLine.Substring(0, nEqual).Trim(), sValue));
            }
        }

        public string GetStrValue(string sSection, string sKey, string sDefault)
        {
            List<KeyValuePair<string, string>> section;
            if (sSection == null || sKey == null || !m_Sections.TryGetValue(sSection, out section))
                return sDefault;

            // The first line with the key wins.
            foreach (KeyValuePair<string, string> pair in section)
            {
                if (String.Equals(pair.Key, sKey, StringComparison.OrdinalIgnoreCase))
                    return pair.Value;
            }
            return sDefault;
        }

        /// <summary>
        /// Like GetPrivateProfileInt, the leading digits of the value are read, so "12px" gives 12
        /// and a value without digits gives 0. Only a missing key gives the default.
        /// </summary>
        public int GetIntValue(string sSection, string sKey, int nDefault)
        {
            string sValue = GetStrValue(sSection, sKey, null);
            if (sValue == null)
                return nDefault;

            int nLength = 0;
            while (nLength < sValue.Length && (Char.IsDigit(sValue[nLength]) || (nLength == 0 && sValue[0] == '-')))
                nLength++;

            int nValue = 0;
            Int32.TryParse(sValue.Substring(0, nLength), out nValue);
            return nValue;
        }

        /// <summary>
        /// Adds every key of the section, in file order, with its value.
        /// </summary>
        public void GetAllValue(string sSection, ref NameValueCollection coll)
        {
            List<KeyValuePair<string, string>> section;
            if (sSection == null || !m_Sections.TryGetValue(sSection, out section))
                return;

            foreach (KeyValuePair<string, string> pair in section)
                coll.Add(pair.Key, pair.Value);
        }

        public void Dispose()
        {
            m_Sections.Clear();
        }
    }
}
