/*
 * Checks the phone extension methods and the validator's IsValid. Three spellings of one Russian
 * mobile number should parse to the same value and format alike, malformed input should give null
 * or empty results, and an international number should keep its own country code when
 * CreatePhoneNumber gets true.
 */
using DRADELIN.Phone;
using Xunit;

namespace Back.Tests.Validator
{
    public class PhoneTests
    {
        [Theory]
        [InlineData("+7 (916) 123-45-67")]
        [InlineData("8 916 123 45 67")]
        [InlineData("9161234567")]
        public void ParsesRussianNumbersWrittenInSeveralWays(string input)
        {
            var phone = input.CreatePhoneNumber(false);

            Assert.NotNull(phone);
            Assert.Equal("79161234567", phone.Value.ToString("p"));
            Assert.Equal("(916) 123-4567", phone.Value.ToString("sl"));
            Assert.Equal("7 (916) 123-4567", phone.Value.ToString("si"));
            // The "ml" format is expected to keep the area code, the first subscriber digit and
            // the last two digits, masking the rest: 1234567 becomes 1**-**67.
            Assert.Equal("(916) 1**-**67", phone.Value.ToString("ml"));
        }

        [Theory]
        [InlineData("12345")]
        [InlineData("5 916 123 45 67")]
        public void RejectsMalformedNumbers(string input)
        {
            Assert.Null(input.CreatePhoneNumber(false));
            Assert.Equal("", input.MaskPhone(false));
            Assert.False(DRADELIN.Validator.Phone.IsValid(input, "7"));
        }

        [Fact]
        public void InternationalNumbersKeepTheirCountryCode()
        {
            var phone = "+375 29 123-45-67".CreatePhoneNumber(true);

            Assert.Equal("375291234567", phone.Value.ToString("p"));
            // With country "7", a number written with a leading 8 is expected to pass, while the
            // leading 5 in the other test is refused.
            Assert.True(DRADELIN.Validator.Phone.IsValid("8 (916) 123-45-67", "7"));
        }
    }
}
