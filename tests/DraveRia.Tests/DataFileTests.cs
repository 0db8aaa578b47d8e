using System;
using System.Collections.Generic;
using System.IO;
using TalviVel;
using Xunit;

namespace DraveRia.Tests
{
    // The data files shipped beside the exe, read by the program's own readers.
    public class DataFileTests
    {
        static string Shipped(params string[] parts)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string part in parts)
                path = Path.Combine(path, part);
            return path;
        }

        // InitWindow.GetSwitches reads these two switches; the licence checks must stay on.
        [Fact]
        public void ShippedFunctionsKeepTheLicenceChecksOn()
        {
            GetIniFile ini = new GetIniFile(Shipped("UI", "Default", "Functions.ini"));

            Assert.Equal(1, ini.GetIntValue("LicenseKeyCheck", "Enable", 0));
            Assert.Equal(1, ini.GetIntValue("Functions", "SerialNumber", 0));
        }

        // DongleControl builds the profile it joins the dongle's Wi-Fi with from this template.
        [Fact]
        public void WifiProfileTemplateHoldsThePlaceholdersDongleControlReplaces()
        {
            string profile = DraveRia.Properties.Resources.Wifi_Profile;

            foreach (string placeholder in new[] { "{SSID}", "{SSIDHEX}", "{KEY}", "{AUTH}", "{CIPHER}", "{KEYTYPE}" })
                Assert.Contains(placeholder, profile);
        }

        // The windows start without Position.ini, Info.ini or a language entry on the defaults
        // they pass.
        [Fact]
        public void MissingFileSectionOrKeyGivesTheDefault()
        {
            GetIniFile missing = new GetIniFile(Shipped("UI", "Default", "NoSuch.ini"));
            GetIniFile info = new GetIniFile(Shipped("Info.ini"));

            Assert.Equal(20, missing.GetIntValue("Functions", "WaitingDiscoveryTime", 20));
            Assert.Equal("", info.GetStrValue("NoSuchSection", "Company", ""));
            Assert.Null(info.GetStrValue("Information", "FontFamily", null));
            Assert.Equal("Renmelio", info.GetStrValue("Information", "Company", ""));
        }

        // PassCodeWindow and WarningWindow style their controls section by section and stop at
        // the first section GetSession does not find, so each shipped layout needs all of them.
        [Theory]
        [InlineData("TxPairing", "PassCode_Window_Position.dat", "PassCodePanel")]
        [InlineData("TxPairing", "Activated_Window_Position.dat", "PassCodePanel")]
        [InlineData("Warning", "Setting_Warning_Position.dat", "WarningPanel")]
        [InlineData("Warning", "Pairing_Warning_Position.dat", "WarningPanel")]
        [InlineData("Warning", "Pairing_Warning_Button_Position.dat", "WarningPanel")]
        public void ShippedLayoutHasEverySectionItsWindowApplies(string folder, string file, string panel)
        {
            string[] controls = panel == "PassCodePanel"
                ? new[] { "", "_lbProductName", "_WindowClose", "_Separator", "_lbContent", "_tbPassCode", "_lbTimerTitle", "_lbTimerCount", "_btnCancel", "_btnOK" }
                : new[] { "", "_lbProductName", "_WindowClose", "_tbPassCode", "_btnCancel", "_btnOK", "_tbk" };
            CTCConfigReader reader = new CTCConfigReader();

            Assert.True(reader.ParseConfig(Shipped("UI", "Default", "Layout", folder, file)));
            Assert.NotEqual("", reader.stringValueForAttribute("_Value_", "GridCoordinate", ""));
            foreach (string control in controls)
            {
                Dictionary<string, object> session = new Dictionary<string, object>();
                Assert.True(reader.GetSession(panel + control, session), panel + control);
                Assert.NotEmpty(session);
            }
        }

        [Fact]
        public void MissingLayoutOrSectionIsReported()
        {
            CTCConfigReader reader = new CTCConfigReader();
            Dictionary<string, object> session = new Dictionary<string, object>();

            Assert.False(reader.ParseConfig(Shipped("UI", "Default", "Layout", "NoSuch.dat")));
            Assert.True(reader.ParseConfig(Shipped("UI", "Default", "Layout", "TxPairing", "PassCode_Window_Position.dat")));
            Assert.False(reader.GetSession("WarningPanel", session));
            Assert.Empty(session);
        }
    }
}
