/*
 * Validates and decrypts the settings file format: a 32-character hexadecimal MD5 digest followed
 * by Base64 AES-CBC ciphertext, whose decrypted text is wrapped in fixed start and end markers.
 * VerifyFile hashes everything after the digest and compares it with the digest. DecryptFile
 * decodes and decrypts that same remainder and strips the markers. The two private helpers do the
 * hashing and the comparison. Callers run VerifyFile before DecryptFile, as
 * ConfigSetting.LoadConfig does.
 */
using System.Security.Cryptography;
using System.Text;
using System;

namespace DraveRia
{
    class Encryption
    {
        // 파일 유효성 검사
        public static bool VerifyFile(string cipherData)
        {
            // Strings shorter than 32 characters cannot hold the digest. A string of exactly 32
            // characters passes this check and is compared against the hash of an empty body.
            if (cipherData == null || cipherData.Length < 32)
            {
                return false;
            }
            char[] cipherDataSplit = cipherData.ToCharArray();
            StringBuilder HashData = new StringBuilder();
            using (MD5 md5Hash = MD5.Create())
            {
                StringBuilder Hash = new StringBuilder();
                for (int i = 0; i < 32; i++)
                {
                    Hash.Append(cipherDataSplit[i]);
                }
                for (int i = 32; i < cipherDataSplit.Length; i++)
                {
                    HashData.Append(cipherDataSplit[i]);
                }
                if (!VerifyMd5Hash(md5Hash, HashData.ToString(), Hash.ToString()))
                {
                    return false;
                }
            }
            return true;
        }

        // 파일 복호화
        public static string DecryptFile(string encryptData)
        {
            byte[] Key = new byte[22];
            byte[] IV = new byte[12];
            byte[] startByte = new byte[] { 0xd8, 0x87, 0x3d, 0x17 };
            byte[] endByte = new byte[] { 0x9d, 0x64, 0x03, 0x5f };
            // The key and IV lengths follow from the Base64 text length. 22 bytes encode to 32
            // characters, giving a 32-byte AES key, and 12 bytes encode to 16 characters, giving
            // the 16-byte IV that AES requires.
            string Keys = Convert.ToBase64String(Key);
            string IVs = Convert.ToBase64String(IV);
            string plainText = null;
            StringBuilder cipherData = new StringBuilder();
            // 해시(32자) 이후 데이터 읽기
            for (int i = 32; i < encryptData.Length; i++)
            {
                cipherData.Append(encryptData[i]);
            }
            try
            {
                byte[] cipherText = Convert.FromBase64String(cipherData.ToString());
                Aes aes = Aes.Create();
                aes.Key = Encoding.UTF8.GetBytes(Keys);
                aes.IV = Encoding.UTF8.GetBytes(IVs);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // 파일 복호화
                ICryptoTransform decrypt = aes.CreateDecryptor();
                string DecryptData = Encoding.UTF8.GetString(decrypt.TransformFinalBlock(cipherText, 0, cipherText.Length));
                string SatartBase64 = Convert.ToBase64String(startByte);
                char[] StartBase64 = SatartBase64.ToCharArray();
                string EndBase64Str = Convert.ToBase64String(endByte);
                char[] EndBase64 = EndBase64Str.ToCharArray();
                StringBuilder plainBuilder = new StringBuilder();
                // Each 4-byte marker encodes to 8 Base64 characters, so 8 characters are dropped
                // from each end. Decrypted text of 16 characters or fewer produces an empty string
                // rather than an error.
                for (int i = StartBase64.Length; i < DecryptData.Length - EndBase64.Length; i++)
                {
                    plainBuilder.Append(DecryptData[i]);
                }
                plainText = plainBuilder.ToString();
            }
            catch (Exception)
            {
                // Malformed Base64, a ciphertext that is not a whole number of blocks, or bad
                // padding all end here, so the method returns null instead of throwing.
                plainText = null;
            }
            return plainText;
        }

        //md5 파일 유효성을 검사하기 위해 정의한 함수들
        static string GetMd5Hash(MD5 md5Hash, string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // Each of the 16 digest bytes becomes two lowercase hex digits, giving the
                // 32-character form stored at the start of the file.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        static bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(md5Hash, input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // The comparison ignores case, so a digest written in uppercase hex in the file is
            // also accepted.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
