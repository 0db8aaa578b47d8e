/*
 * Generates and checks alphanumeric license keys built from a customer ID, a product ID and a
 * serial number over a 36-symbol alphabet (A–Z as 0–25, 0–9 as 26–35). GenerateLicenseKey picks
 * two random bases, stores them as the first two letters, shifts each ID with EncryptString and
 * groups the result in fives with dashes. The Get methods read the bases back from those letters
 * and undo the shift with DecryptString, which returns null when a segment's trailing check
 * character does not match. Each segment is its token length plus one check character, so callers
 * must pass the customer and product ID lengths.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace com.talvivel.licensekey
{
    public class KeyTransform
    {
        public static int NUMGROUP = 5;///< group every 5 chracter, 가장 이상적인 것은 소수를 선정하는 것이 좋음.


        /// <summary>
        /// Additive coefficients indexed by hashidx; the index advances once per character and
        /// wraps to 0 after the last entry.
        /// </summary>
        private static byte[] COES = { 0x35, 0x4f, 0x7d, 0x11, 0x3b, 0x4f, 0x53, 0xe7, 0xb3, 0xdb, 0x2f, 0x5b, 0x7b, 0x6f, 0x71, 0x57, 0x3d, 0x0b, 0x07, 0x05, 0x25, 0x2b, 0xc1, 0xf1, 0x4d, 0x25, 0x59, 0xAB, 0xE9, 0x8d, 0x53, 0xc1, 0x43, 0x57, 0x47, 0x1f, 0x35, 0x3D, 0x8F, 0xC5, 0xD9, 0xEF, 0xf7, 0xfb, 0x0d, 0x11, 0x07, 0x7b };

        private static Random rand = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Maps 0–25 to 'A'–'Z' and 26–35 to '0'–'9', so 27 becomes '1'; any value of 36 or more
        /// gives 'n', which KeyCharacterToDigit does not accept.
        /// </summary>
        public static char DigitToKeyCharacter(byte digit)
        {
            if (digit >= 36)
                return 'n';

            if (digit < 26)
                return (char)(digit + 65);
            else
                return (char)(digit - 26 + 48);
        }

        /// <summary>
        /// Inverse of DigitToKeyCharacter; any other character, including lowercase letters and
        /// '-', yields 0xff.
        /// </summary>
        public static byte KeyCharacterToDigit(char keychar)
        {
            if (keychar >= 'A' && keychar <= 'Z')
                return  (byte)(keychar - 65);
            else if (keychar >= '0' && keychar <= '9')
                return (byte)(keychar - 48 + 26);

            return 0xff;
        }

        /// <summary>
        /// base1 (0–11) and base2 (0–7) are written as 'A'–'L' and 'A'–'H'. base1*4 gives a
        /// starting coefficient index of 0–44, and base2 is passed as the repeat count. Each
        /// segment restarts at that same index, as the Get methods expect.
        /// </summary>
        public static string GenerateLicenseKey(string CustomerID, string ProductID, string serialno)
        {
            StringBuilder sb = new StringBuilder();;
            StringBuilder sb2 = new StringBuilder();
            int base1 = rand.Next(12);
            int base2 = rand.Next(8);

            sb.Append((char)(base1 + 65));
            sb.Append((char)(base2 + 65));

            int scalefactor = base1 * 4;

            sb.Append( EncryptString(CustomerID, base1, base2, scalefactor));
            sb.Append( EncryptString(ProductID, base1, base2, scalefactor));
            sb.Append(EncryptString(serialno, base1, base2, scalefactor));


            string licensekey = sb.ToString();
   
            // index counts the dashes already appended, so sb2.Length - index is the number of key
            // characters; a dash follows every fifth one, and a dash left at the end is removed,
            // so 12 characters give XXXXX-XXXXX-XX.
            int index = 0;
            foreach (Char character in licensekey)
            {
                sb2.Append(character);
                if (sb2.Length > 0 && (sb2.Length - index) % NUMGROUP == 0)
                {
                    sb2.Append('-');
                    ++index;
                }
            }// foreach      

            if (sb2[sb2.Length - 1] == '-')
                sb2.Remove(sb2.Length - 1, 1);
     

            return sb2.ToString();
        }

        /// <summary>
        /// Keeps only A–Z and 0–9; the Get methods index the key as one continuous string of
        /// segments without dashes.
        /// </summary>
        public static string RemoveUnusedChar(string source)
        {
            StringBuilder sb2 = new StringBuilder();
            foreach (Char character in source)
                if ((character >= 'A' && character <= 'Z') || (character >= '0' && character <= '9'))
                    sb2.Append(character);
            return sb2.ToString();
        }

        /// <summary>
        /// True only when all three segments decrypt with matching check characters; the lengths
        /// are those of the plain IDs.
        /// </summary>
        public static bool VerifyLicenseKey(string licensekey, int cidLength, int pidLength)
        {
                if (GetCustomerID(licensekey, cidLength) == null ||
                    GetProductID(licensekey, cidLength, pidLength) == null ||
                    GetSerialNumber(licensekey, cidLength, pidLength) == null)
                return false;

            return true;
        }

        /// <summary>
        /// The customer segment is cidLength characters plus its check character, directly after
        /// the two base letters.
        /// </summary>
        public static string GetCustomerID(string licensekey, int cidLength)
        {
            if (licensekey == null || licensekey.Length < (2 + cidLength + 1))
                return null;

            int base1 = (byte)(licensekey[0] - 'A');
            int base2 = (byte)(licensekey[1] - 'A');
            int scalefactor = base1 * 4;

            return DecryptString(licensekey.Substring(2, cidLength + 1), base1, base2, scalefactor);
        }

        /// <summary>
        /// Starts after the two base letters and the customer segment with its check character.
        /// </summary>
        public static string GetProductID(string licensekey, int cidLength, int pidLength)
        {
            if (licensekey == null || licensekey.Length < (2 + cidLength + pidLength + 2))
                return null;

            int base1 = (byte)(licensekey[0] - 'A');
            int base2 = (byte)(licensekey[1] - 'A');
            int scalefactor = base1 * 4;

            return DecryptString(licensekey.Substring(2 + cidLength + 1, pidLength + 1), base1, base2, scalefactor);
        }
        /// <summary>
        /// Takes everything after the product segment; if nothing remains, DecryptString returns
        /// null.
        /// </summary>
        public static string GetSerialNumber(string licensekey, int cidLength, int pidLength)
        {
            if (licensekey == null || licensekey.Length < (2 + cidLength + pidLength + 2))
                return null;

            int base1 = (byte)(licensekey[0] - 'A');
            int base2 = (byte)(licensekey[1] - 'A');
            int scalefactor = base1 * 4;

            return DecryptString(licensekey.Substring(2 + cidLength + pidLength + 2, (licensekey.Length - 4 - cidLength - pidLength)), base1, base2, scalefactor);
        }


        /// <summary>
        /// COES[hashidx] is added to each digit scaleFactor+1 times modulo 36, and the index then
        /// moves on, so scaleFactor 2 at index 12 adds COES[12] three times to the first digit and
        /// COES[13] three times to the second. A check character, the sum of the plain digits plus
        /// the coefficient at the index after the last character, is appended, making the output
        /// one character longer than token.
        /// </summary>
        public static string EncryptString(string token, int baseFactor, int scaleFactor, int hashidx)
        {
            StringBuilder sb = new StringBuilder();

            byte hCheckSum = 0;

            StringBuilder testMsg = new StringBuilder();
            testMsg.Append("Encrypt:");
            testMsg.Append(token);

            foreach (char ch in token)
            {
                byte digit = KeyCharacterToDigit(ch);

                testMsg.Append(":[");
                testMsg.Append(digit);
                testMsg.Append(' ');


                hCheckSum = (byte)((hCheckSum + digit) % 36);

                for (int irun = 0; irun <= scaleFactor; ++irun)
                {
                    digit = (byte)((digit + COES[hashidx])% 36);

                    testMsg.Append(digit);
                    testMsg.Append(":hashidx=");
                    testMsg.Append(hashidx);
                    testMsg.Append(":irun=");
                    testMsg.Append(irun);
                    testMsg.Append(' ');
                }

                hashidx++;
                hashidx = (hashidx < COES.Length ? hashidx : 0);

                testMsg.Append("] ");
                sb.Append(DigitToKeyCharacter(digit));
            }//foreach 

            testMsg.Append("checksum: ");
            testMsg.Append(hCheckSum);
            System.Console.WriteLine(testMsg.ToString());

            sb.Append(DigitToKeyCharacter((byte)((hCheckSum + COES[hashidx]) % 36)));

            return sb.ToString();
        }
    



        /// <summary>
        /// Reverses EncryptString over all but the last character by subtracting the same
        /// coefficients the same number of times, and rebuilds the checksum from the recovered
        /// digits. Returns null for null or empty input, or when the last character is not the
        /// expected check.
        /// </summary>
        public static string DecryptString(string entoken, int baseFactor, int scaleFactor, int hashidx)
        {
            if (entoken == null || entoken.Length == 0) return null;

            StringBuilder sb = new StringBuilder();

            StringBuilder testMsg = new StringBuilder("Decrypt:");
            testMsg.Append(entoken);

            int hCheckSum = 0;
            for (int irun = 0; irun < entoken.Length - 1; ++irun)
            {
                testMsg.Append(":[");
                char c = entoken[irun];

                int digit = KeyCharacterToDigit(c);
                testMsg.Append(digit);
                testMsg.Append(' ');


                for (int orun = 0; orun <= scaleFactor; ++orun)
                {
                    digit -= COES[hashidx];
                    if (digit < 0)
                        digit = (36 - (Math.Abs(digit) % 36)) % 36;

                    testMsg.Append(digit);
                    testMsg.Append(":hashid=");
                    testMsg.Append(hashidx);
                    testMsg.Append(":scaleFactor - irun=");
                    testMsg.Append(scaleFactor - orun);
                    testMsg.Append(' ');
                }

                hashidx++;
                hashidx = (hashidx < COES.Length ? hashidx : 0);



                testMsg.Append("] ");

                hCheckSum += digit;
                hCheckSum = hCheckSum % 36;

                sb.Append(DigitToKeyCharacter((byte)digit));
            }

            testMsg.Append("checksume: " + hCheckSum);
            System.Console.WriteLine(testMsg.ToString());

            // hashidx now points past the last data character, the same index EncryptString used
            // for its check character.
            if (KeyCharacterToDigit(entoken[entoken.Length - 1]) != (hCheckSum + COES[hashidx]) % 36)
                return null;


            return sb.ToString();
        }

 
    }
}
