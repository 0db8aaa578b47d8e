using System;
using System.IO;
using System.Runtime.Serialization;
using Xunit;

namespace DraveRia.Tests
{
    // GuiService.GetLanuageString reads the language file LanguageIniPath names. The GuiService
    // constructor asks WPF for the input languages, so the instance is made without it, and
    // LanguageIniPath is pointed at the shipped English.lng as the constructor would.
    public class LanguageStringTests : IDisposable
    {
        readonly string m_SavedPath = GuiService.LanguageIniPath;
        readonly GuiService m_Service = (GuiService)FormatterServices.GetUninitializedObject(typeof(GuiService));

        public LanguageStringTests()
        {
            GuiService.LanguageIniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "English.lng");
        }

        public void Dispose()
        {
            GuiService.LanguageIniPath = m_SavedPath;
        }

        [Fact]
        public void ShippedStringIsServedWithItsLineBreaks()
        {
            Assert.Equal("Serial Number", m_Service.GetLanuageString("SERIALNUMBER", "InitWindow", "x"));
            Assert.Equal("Key is invalid!!\nCan't find compatible MAC address in this system, please check your network settings or re-enter product serial number.",
                m_Service.GetLanuageString("MACADDRESS_COMPATIBLE_WARNING", "InitWindow", "x"));
        }

        [Fact]
        public void MissingKeyOrFileGivesTheCallersText()
        {
            Assert.Equal("Trial Version", m_Service.GetLanuageString("KEY_TEXTBOX", "SettingWindow", "Trial Version"));

            GuiService.LanguageIniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "Klingon.lng");
            Assert.Equal("Serial No.", m_Service.GetLanuageString("SERIALNUMBER", "InitWindow", "Serial No."));
        }
    }
}
