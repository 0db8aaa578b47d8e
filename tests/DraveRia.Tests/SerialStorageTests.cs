using System;
using Microsoft.Win32;
using Xunit;

namespace DraveRia.Tests
{
    // InitWindow.SetRegistryKey stores the adapter address followed by the key, encrypted, as
    // "SerialNumber"; the InitWindow constructor reads it back and takes the last 20 characters as
    // the key. InitWindow itself needs WPF, so these tests take the same steps on a throwaway key.
    [Collection("Registry")]
    public class SerialStorageTests : IDisposable
    {
        const string TestKey = @"Software\DraveRia.Tests";

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
        }

        [Fact]
        public void StoredSerialReadsBackAsAddressAndKey()
        {
            string sMacAddress = "00155D0A1B2C";
            string key = com.talvivel.licensekey.KeyTransform.RemoveUnusedChar("ABCDE-FGHIJ-KLMNO-PQRST");
            Registry.CurrentUser.CreateSubKey(TestKey)
                .SetValue("SerialNumber", new TalviVel.KW_CryptoIni_AES().Encrypt(sMacAddress + key));

            string stored = Convert.ToString(Registry.CurrentUser.OpenSubKey(TestKey).GetValue("SerialNumber", ""));
            string serial = new TalviVel.KW_CryptoIni_AES().Decrypt(stored);

            Assert.NotEqual(sMacAddress + key, stored);
            Assert.Equal(sMacAddress, serial.Substring(0, serial.Length - 20));
            Assert.Equal("ABCDEFGHIJKLMNOPQRST", serial.Substring(serial.Length - 20, 20));
        }

        // A serial stored in plain text (as before the 20190321 encryption) must throw, so the
        // constructor ends in the invalid-key message and asks for the key again.
        [Fact]
        public void PlainStoredSerialIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => new TalviVel.KW_CryptoIni_AES().Decrypt("00155D0A1B2CABCDEFGHIJKLMNOPQRST"));
        }
    }
}
