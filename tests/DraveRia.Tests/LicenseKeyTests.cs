/*
 * Tests KeyTransform's handling of typed keys: the cleanup of typed text, and the refusal of short
 * keys and of badly formed keys, using part sizes 4 and 3.
 */
using com.talvivel.licensekey;
using Xunit;

namespace DraveRia.Tests
{
    // InitWindow.CheckSerialNo refuses a key when any of these three parts comes back null.
    public class LicenseKeyTests
    {
        static bool Refused(string typed)
        {
            string key = KeyTransform.RemoveUnusedChar(typed);
            return KeyTransform.GetCustomerID(key, 4) == null
                || KeyTransform.GetProductID(key, 4, 3) == null
                || KeyTransform.GetSerialNumber(key, 4, 3) == null;
        }

        [Fact]
        public void SeparatorsAndLowerCaseAreDroppedBeforeTheCheck()
        {
            // Dashes, the space and the lower-case letters are all removed, leaving "AB12CD".
            Assert.Equal("AB12CD", KeyTransform.RemoveUnusedChar("ab-AB 12-cd-CD"));
        }

        [Fact]
        public void KeyTooShortIsRefused()
        {
            Assert.Null(KeyTransform.GetCustomerID("ABCDEF", 4));
            Assert.Null(KeyTransform.GetProductID("ABCDEFGHIJ", 4, 3));
            // "ABCDE-FGHIJ" cleans to ten characters, which GetProductID refuses above, so Refused
            // returns true.
            Assert.True(Refused("ABCDE-FGHIJ"));
        }

        [Fact]
        public void KeyWithWrongCheckCharacterIsRefused()
        {
            Assert.True(Refused("AAAAA-AAAAA-AAAAA-AAAAA"));
        }
    }
}
