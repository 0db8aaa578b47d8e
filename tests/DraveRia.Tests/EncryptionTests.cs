using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace DraveRia.Tests
{
    // ConfigSetting.LoadConfig decrypts Config.dat only when Encryption.VerifyFile passes: the
    // first 32 characters must be the MD5 (hex) of the rest. The settings windows decrypt the
    // trial tag with Encryption.DecryptFile. The code holds no encoder, so only the checks and
    // refusals are tested.
    public class EncryptionTests
    {
        static string Md5Hex(string text)
        {
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            return BitConverter.ToString(hash).Replace("-", "");
        }

        [Fact]
        public void ConfigPassesOnlyWithTheHashOfItsBody()
        {
            string body = "U2FsdGVkX1+config+body+AAAAAAAA==";

            Assert.True(Encryption.VerifyFile(Md5Hex(body) + body));
            Assert.False(Encryption.VerifyFile(Md5Hex(body) + body.Replace('+', '/')));
            Assert.False(Encryption.VerifyFile(Md5Hex(body).Substring(0, 31)));
            Assert.False(Encryption.VerifyFile(null));
        }

        // LoadTrialVersionInfo passes "No Data" when the Tag value is missing. It must not come
        // back as a date the trial period would be counted from.
        [Fact]
        public void TagThatIsNotEncryptedGivesNoDate()
        {
            string decrypted = Encryption.DecryptFile("No Data");

            Assert.NotNull(decrypted);
            Assert.False(DateTime.TryParse(decrypted, out DateTime _));
        }
    }
}
