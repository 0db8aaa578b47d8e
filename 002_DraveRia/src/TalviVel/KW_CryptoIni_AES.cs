using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TalviVel
{
    /// <summary>
    /// AES (CBC, PKCS7) for short texts kept in settings, such as the serial number. The key is
    /// fixed; each Encrypt uses a fresh IV, which leads the Base64 result.
    /// </summary>
    public class KW_CryptoIni_AES
    {
        private static readonly byte[] m_Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("TalviVel.KW_CryptoIni_AES"));

        public KW_CryptoIni_AES()
        {
        }

        public string Encrypt(string sPlain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = m_Key;
                aes.GenerateIV();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                byte[] plain = Encoding.UTF8.GetBytes(sPlain);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    stream.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Throws when the text is not one that Encrypt made.
        /// </summary>
        public string Decrypt(string sCipher)
        {
            byte[] data = Convert.FromBase64String(sCipher);
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.Key = m_Key;
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
