/*
 * Checks that AppSetting.SaveSetting writes its options to an existing key under the current
 * user's registry and returns false when that key is absent. Each test builds its own state, and
 * Dispose removes the whole test tree afterwards. The "Registry" collection stops xUnit from
 * running these tests at the same time as other tests in that collection that use the same tree.
 */
using System;
using Microsoft.Win32;
using NSSModel;
using Xunit;

namespace DraveRia.Tests
{
    // The settings windows apply the user's options and save them with AppSetting.SaveSetting;
    // LoadSetting reads them back at the next start only while AutoSave is stored as true. Each
    // test uses a setting whose own RegistryKey is a throwaway key.
    [Collection("Registry")]
    public class AppSettingSaveTests : IDisposable
    {
        const string TestKey = @"Software\DraveRia.Tests\nScreenShareRx";

        public void Dispose()
        {
            // Passing false means no exception when the tree is already gone, as after
            // MissingKeyIsNotCreated, which never creates it.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\DraveRia.Tests", false);
        }

        static AppSetting SavedWithAutoSave()
        {
            // The key must exist first, because SaveSetting returns false on a missing key rather
            // than creating it.
            Registry.CurrentUser.CreateSubKey(TestKey);
            AppSetting setting = new AppSetting(TestKey);
            setting.AutoSave = true;
            setting.m_iFPSConstraint = 20;
            setting.m_serverName = "Room 4";
            setting.m_codeSwitch = 0;
            Assert.True(AppSetting.SaveSetting(setting));
            return setting;
        }

        [Fact]
        public void AutoSaveOnWritesTheOptionsLoadSettingReads()
        {
            SavedWithAutoSave();

            RegistryKey key = Registry.CurrentUser.OpenSubKey(TestKey);
            Assert.True(Convert.ToBoolean(key.GetValue("AutoSave")));
            Assert.Equal(20, Convert.ToInt32(key.GetValue("FPSConstraint")));
            Assert.Equal("Room 4", Convert.ToString(key.GetValue("ServerName")));
            // The field m_codeSwitch is expected under the value name "LoginSwitch", not under a
            // name taken from the field.
            Assert.Equal(0, Convert.ToInt32(key.GetValue("LoginSwitch")));
        }

        [Fact]
        public void AutoSaveOffClearsTheSavedOptions()
        {
            AppSetting setting = SavedWithAutoSave();
            setting.AutoSave = false;
            Assert.True(AppSetting.SaveSetting(setting));

            RegistryKey key = Registry.CurrentUser.OpenSubKey(TestKey);
            Assert.False(Convert.ToBoolean(key.GetValue("AutoSave")));
            // Null means each value was removed from the key, not just emptied.
            Assert.Null(key.GetValue("FPSConstraint"));
            Assert.Null(key.GetValue("ServerName"));
            Assert.Null(key.GetValue("LoginSwitch"));
        }

        [Fact]
        public void MissingKeyIsNotCreated()
        {
            // The fresh setting points at TestKey, which no earlier step has created here.
            Assert.False(AppSetting.SaveSetting(new AppSetting(TestKey)));
            Assert.Null(Registry.CurrentUser.OpenSubKey(TestKey));
        }
    }
}
