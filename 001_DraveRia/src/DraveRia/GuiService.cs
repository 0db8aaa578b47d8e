/*
 * Chooses a user-interface language when constructed and then serves localized strings from that
 * language's .lng file. The constructor collects the system's available input languages with ja-,
 * fr- or zh- prefixes and looks up the current UI culture among them. It maps the resulting code
 * to a language name through the [Language] section of Lang.ini, falling back to English and
 * "0409". It then points the static LanguageIniPath at that name's .lng file and registers itself
 * as the shared default instance. GetLanuageString reads keys from that file, while GetLanuageCode
 * and GetSection read Lang.ini directly.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using TalviVel;
using NSSModel;

namespace DraveRia
{
    class GuiService
    {
        /// <summary>
        /// Base name of the chosen .lng file, set by the constructor; it is "English" whenever no
        /// usable match is found.
        /// </summary>
        public string sLanguageName;
        public string sLanguageCode = "0409";

        // Detect the input language code
        public GuiService()
        {
            GetAvailableInputLanguages();

            string inputLanguageCode = GetCurrentInputLanguageCode();
            if (inputLanguageCode != null)
                sLanguageCode = inputLanguageCode;

            // If Lang.ini has no key for the code, or the matching .lng file is missing, the name
            // comes back as "English". Resetting the code below keeps the name and code
            // consistent: for example, "fr-FR" maps to "040C", but without that language's .lng
            // file the name becomes "English" and the code goes back to "0409".
            sLanguageName = GetLanuageName(sLanguageCode, "English");

            if (sLanguageName == "English")
                sLanguageCode = "0409";

            // LanguageIniPath holds the Language folder or a file inside it, so the file name is
            // set within that folder, for example "...\Language\English.lng".
            LanguageIniPath = Path.Combine(Path.GetDirectoryName(LanguageIniPath), sLanguageName + ".lng");
            // Registered last, so GetDefaultGuiService returns null until a constructor finishes,
            // and a later construction replaces the earlier instance.
            g_GuiService = this;
        }

        public static GuiService GetDefaultGuiService()
        {
            return g_GuiService;
        }

        public static void ReleaseDefaultGuiService()
        {
            g_GuiService = null;
        }

        public string GetLanuageString(string Key, string Section, string DefaultString)
        {
            if (File.Exists(LanguageIniPath))
            {
                // A fresh GetIniFile is opened on every call, so edits to the .lng file are picked
                // up without restarting.
                GetIniFile LangIni = new GetIniFile(LanguageIniPath);
                string KeyValue = LangIni.GetStrValue(Section, Key, string.Empty);
                // The two-character sequence backslash-n in the file becomes a real newline, so
                // "Line1\nLine2" is returned as two lines.
                KeyValue = KeyValue.Replace("\\n", "\n");    // newline fix
                // A missing key and an empty value both fall back to DefaultString.
                if (KeyValue == string.Empty)
                {
                    KeyValue = DefaultString;
                }
                return KeyValue;
            }
            else
                return DefaultString;
        }

        /// <summary>
        /// The parameter hides the field of the same name. The first key in [Language] whose value
        /// equals the code exactly, case included, wins. sDefaultString is returned only when the
        /// chosen name's .lng file is missing, so an unmatched code still yields "English" if
        /// English.lng exists.
        /// </summary>
        public string GetLanuageName(string sLanguageCode, string sDefaultString)
        {
            GetIniFile LangList = new GetIniFile(Application.StartupPath + @"\Language\Lang.ini");
            string sLanguageName = "English";
            NameValueCollection LanguageColl = new NameValueCollection();
            LangList.GetAllValue("Language", ref LanguageColl);
            foreach (string key in LanguageColl)
            {
                string value = LanguageColl[key];
                if (value == sLanguageCode)
                {
                    sLanguageName = key;
                    break;
                }
            }
            if (File.Exists(Application.StartupPath + @"\Language\" + sLanguageName + ".lng"))
                return sLanguageName;
            else
                return sDefaultString;
        }

        /// <summary>
        /// Reverse lookup with a case-sensitive key comparison; returns "0409" when no key matches.
        /// </summary>
        public string GetLanuageCode(string sLanguageName)
        {
            GetIniFile LangList = new GetIniFile(Application.StartupPath + @"\Language\Lang.ini");
            string sLanguageCode = "0409";
            NameValueCollection LanguageColl = new NameValueCollection();
            LangList.GetAllValue("Language", ref LanguageColl);

            foreach (string key in LanguageColl)
            {
                if (key == sLanguageName)
                {
                    sLanguageCode = LanguageColl[key];
                    break;
                }
            }
            return sLanguageCode;
        }

        /// <summary>
        /// Returns a new collection of every entry in the named Lang.ini section, filled by
        /// GetAllValue.
        /// </summary>
        public NameValueCollection GetSection(string SectionName)
        {
            GetIniFile LangList = new GetIniFile(Application.StartupPath + @"\Language\Lang.ini");
            NameValueCollection LanguageColl = new NameValueCollection();

            LangList.GetAllValue(SectionName, ref LanguageColl);

            return LanguageColl;
        }

        /// <summary>
        /// Static, so it is shared by all instances; it starts as the Language folder with a
        /// trailing separator, and the constructor replaces it with a file path.
        /// </summary>
        public static string LanguageIniPath = Application.StartupPath + @"\Language\";

        private static GuiService g_GuiService = null;
        private static AppSetting m_Setting = null;

        // Get current input language
        private static string GetCurrentInputLanguageCode()
        {
            string currentCultureName = null;

            // IETF language tag, e.g. "en-US".
            var cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
            currentCultureName = cultureInfo.Name;

            string LanguageCode = null;
            // Uses the UI culture name rather than the active keyboard layout. The result is null
            // for any culture GetAvailableInputLanguages did not record, such as "en-US" or
            // "de-DE", which leaves the constructor's default in place.
            if ((currentCultureName != null) && (mInputLanguages.Count > 0) && (mInputLanguages.ContainsKey(currentCultureName)))
            {
                LanguageCode = mInputLanguages[currentCultureName];
            }

            NSSModel.PMSystem.OutputDebugMessage("20190701 - GUIService - GetCurrentInputLanguageCode is called - LanguageCode = " + LanguageCode);

            return LanguageCode;
        }

        // Uses the Windows input language manager to collect the available input languages.
        private static void GetAvailableInputLanguages()
        {
            // Each entry's ToString is matched by prefix, and all zh- variants share "0404".
            var languages = System.Windows.Input.InputLanguageManager.Current.AvailableInputLanguages;
            if (languages != null)
            {
                var enumerator = languages.GetEnumerator();
                if (enumerator != null)
                {
                    while (enumerator.MoveNext())
                    {
                        string language = enumerator.Current.ToString();

                        NSSModel.PMSystem.OutputDebugMessage("20190701 - GUIService - GetAvailableInputLanguages is called - language = " + language);

                        if (language.StartsWith("ja-"))
                        {
                            // The dictionary is static and outlives each construction, so this
                            // check stops Dictionary.Add from throwing when a second GuiService
                            // sees the same culture name.
                            bool keyExists = mInputLanguages.ContainsKey(language);
                            if (!keyExists)
                            {
                                mInputLanguages.Add(language, "0411");
                            }
                        }
                        else if (language.StartsWith("fr-"))
                        {
                            bool keyExists = mInputLanguages.ContainsKey(language);
                            if (!keyExists)
                            {
                                mInputLanguages.Add(language, "040C");
                            }
                        }
                        else if (language.StartsWith("zh-"))
                        {
                            bool keyExists = mInputLanguages.ContainsKey(language);
                            if (!keyExists)
                            {
                                mInputLanguages.Add(language, "0404");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a culture name such as "ja-JP" to the code looked up in Lang.ini.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> mInputLanguages = new System.Collections.Generic.Dictionary<string, string>();

    }
}
