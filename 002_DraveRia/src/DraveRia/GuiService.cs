/*
 * Picks a UI language from the current UI culture and the installed input languages, builds the
 * path of the matching language file, and looks up localized strings in it by section and key.
 * Construction fills a static map from culture to code, resolves the code and language name,
 * extends the static file path, and registers the instance as the shared one that
 * GetDefaultGuiService returns. Callers such as the About window fetch that shared instance and
 * call GetLanuageString, which falls back to the caller's default text whenever the file or entry
 * is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using NSSModel;
using TalviVel;

namespace DraveRia
{
    partial class GuiService
    {
        public string sLanguageName;
        /// <summary>
        /// The four-digit code defaults to 0409 and is replaced only when the UI culture maps to a
        /// known code.
        /// </summary>
        public string sLanguageCode = "0409";

        /// <summary>
        /// The path starts as the Language folder under the startup directory, and the constructor
        /// appends the language name and .lng to make it a file path.
        /// </summary>
        public static string LanguageIniPath = Application.StartupPath + "\\Language\\";

        private static GuiService g_GuiService = null;
        private static AppSetting m_Setting = null;

        /// <summary>
        /// Maps culture names such as ja-JP to language codes, and only Japanese, French and
        /// Chinese cultures are ever added.
        /// </summary>
        private static Dictionary<string, string> mInputLanguages = new Dictionary<string, string>();

        //-----------------------------------------------------------------------------
        // GuiService Constructor
        //-----------------------------------------------------------------------------
        public GuiService()
        {
            GetAvailableInputLanguages();
            // Null means the UI culture has no entry in the map; for example, a UI culture of
            // fr-FR with no French input language installed keeps the 0409 default.
            string LanguageCode = GetCurrentInputLanguageCode();
            if(LanguageCode != null)
            {
                sLanguageCode = LanguageCode;
            }

            sLanguageName = GetLanuageName(sLanguageCode, "English");
            // When the name resolves to English, the code is reset to 0409 so that the code and
            // the name agree.
            if (sLanguageName == "English")
            {
                sLanguageCode = "0409";
            }

            // For example, a name of French gives a path ending in Language\French.lng.
            LanguageIniPath = LanguageIniPath + sLanguageName + ".lng";

            // The most recently constructed instance becomes the one GetDefaultGuiService returns.
            g_GuiService = this;
        }

        //-----------------------------------------------------------------------------
        // This function gets the GuiService object.  Here we use singleton
        // design pattern.  A GuiService should ONLY be created once per 
        // process.
        //-----------------------------------------------------------------------------
        public static GuiService GetDefaultGuiService()
        {
            // Returns null before any instance is constructed or after ReleaseDefaultGuiService.
            return g_GuiService;
        }

        //-----------------------------------------------------------------------------
        // This function is used to destroy the singleton.
        //-----------------------------------------------------------------------------
        public static void ReleaseDefaultGuiService()
        {
            g_GuiService = null;
        }

        //-----------------------------------------------------------------------------
        // GetLanuageString Function
        //-----------------------------------------------------------------------------
        public string GetLanuageString(string Key, string Session, string DefaultString)
        {
            // A missing language file makes every lookup return the caller's default.
            if (File.Exists(LanguageIniPath))
            {
                GetIniFile IniFile = new GetIniFile(LanguageIniPath);
                string sResult = Convert.ToString(IniFile.GetStrValue(Session, Key, string.Empty));
                // Each backslash followed by n in the stored text becomes a real newline, so an
                // entry written as one line with that pair in the middle displays on two lines.
                sResult = sResult.Replace("\\n", "\n");

                // Empty entries count as missing and yield DefaultString.
                if (sResult == string.Empty)
                {
                    sResult = DefaultString;
                }
                IniFile.Dispose();
                return sResult;
            }
            else
            {
                return DefaultString;
            }
        }


        //-----------------------------------------------------------------------------
        // GetCurrentInputLanguageCode
        //-----------------------------------------------------------------------------
        private static string GetCurrentInputLanguageCode()
        {
            string sCurrentInputLanguage = null;
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentUICulture;
            sCurrentInputLanguage = ci.Name;

            string sResult = null;
            // The lookup succeeds only when the UI culture exactly matches an installed input
            // language; a ja-JP UI with a ja-JP input language gives 0411, but a ja-JP UI with
            // only en-US input gives null.
            if(sCurrentInputLanguage != null && mInputLanguages.Count > 0)
            {
                if(mInputLanguages.ContainsKey(sCurrentInputLanguage) == true)
                {
                    sResult = mInputLanguages[sCurrentInputLanguage];
                }
            }

            PMSystem.OutputDebugMessage("20190701 - GUIService - GetCurrentInputLanguageCode is called - LanguageCode = " + sResult);

            return sResult;
        }

        //-----------------------------------------------------------------------------
        // GetAvailableInputLanguages
        //-----------------------------------------------------------------------------
        private static void GetAvailableInputLanguages()
        {
            // Each item's ToString gives a culture name such as fr-FR, which is then matched by
            // prefix.
            IEnumerable languages = System.Windows.Input.InputLanguageManager.Current.AvailableInputLanguages;
            if(languages != null)
            {
                IEnumerator iter = languages.GetEnumerator();
                if(iter != null)
                {
                    while(iter.MoveNext() == true)
                    {
                        string languageCode = iter.Current.ToString();
                        PMSystem.OutputDebugMessage("20190701 - GUIService - GetAvailableInputLanguages is called - language = " + languageCode);

                        // Prefix matching groups every regional variant, so fr-FR and fr-CA both
                        // map to 040C, zh-TW and zh-CN both map to 0404, and other languages are
                        // skipped and fall back to English.
                        if(languageCode.StartsWith("ja-") == true)// Japan...
                        {
                            // The ContainsKey check skips a culture that is already present, so a
                            // repeated culture or a later call does not reach Add, which throws on
                            // an existing key.
                            if(mInputLanguages.ContainsKey(languageCode) == false)
                            {
                                mInputLanguages.Add(languageCode, "0411");
                            }

                            continue;
                        }

                        if (languageCode.StartsWith("fr-") == true)// France...
                        {
                            if (mInputLanguages.ContainsKey(languageCode) == false)
                            {
                                mInputLanguages.Add(languageCode, "040C");
                            }

                            continue;
                        }

                        if (languageCode.StartsWith("zh-") == true)// Taiwan/China...
                        {
                            if (mInputLanguages.ContainsKey(languageCode) == false)
                            {
                                mInputLanguages.Add(languageCode, "0404");
                            }

                            continue;
                        }
                    }
                }
            }
        }
    }
}
