using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace DraveRia.Tests
{
    // ConfigSetting.LoadConfig decrypts Config.dat only when Encryption.VerifyFile passes: the
    // first 32 characters must be the MD5 (hex) of the rest. The code holds no encoder, so only
    // that check is tested.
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

        // A body that passes the hash but does not decrypt gives nothing, not the error text.
        [Fact]
        public void DamagedConfigDecryptsToNothing()
        {
            string body = "not*base64";

            Assert.Null(Encryption.DecryptFile(Md5Hex(body) + body));
        }
    }
}
