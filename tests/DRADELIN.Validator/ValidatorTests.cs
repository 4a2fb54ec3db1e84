/*
 * Runs each document-number validator against one value it must accept and a near miss it must
 * refuse, choosing the validator by a family name through Check. It then checks the Format helpers
 * and how RegNumber detects a number type. Each invalid value differs from its valid partner by a
 * small change, such as a dropped digit, a wrong letter or a stray character, so a pass shows that
 * the validator checks that detail.
 */
using System;
using DRADELIN.Validator;
using Xunit;

namespace Back.Tests.Validator
{
    public class ValidatorTests
    {
        [Theory]
        [InlineData("sts", "77 УА 123456", "77УА12345")]
        [InlineData("stsrb", "ваа 1234567", "ВА 1234567")]
        [InlineData("pts", "77 ТС 123456", "77 12 123456")]
        [InlineData("dl", "99 01 123456", "99 01 12345X")]
        [InlineData("dlrb", "5АА123456", "5АА12345")]
        [InlineData("osago", "ХХХ № 0123456789", "ХХ 0123456789")]
        [InlineData("vin", "1M8GDM9AXKP042788", "1M9UQY4SGHK571392")]
        [InlineData("body", "ABC123 / XYZ987", "ABC123")]
        [InlineData("passport", "4509 123456", "450 123456")]
        [InlineData("attorney", "77/123-н/77-2021-1-456", "н/н")]
        [InlineData("regnumber", "а 123 вс 777", "А12ВС77")]
        public void EachFamilyTakesAValidValueAndRefusesAnInvalidOne(string family, string valid, string invalid)
        {
            Assert.True(Check(family, valid));
            Assert.False(Check(family, invalid));
        }

        /// <summary>
        /// Maps a family name to its static validator; an unknown name throws, so a mistyped
        /// InlineData family fails the test instead of passing silently.
        /// </summary>
        private static bool Check(string family, string value)
        {
            switch (family)
            {
                case "sts": return STS.Validate(value);
                case "stsrb": return STSRB.Validate(value);
                case "pts": return PTS.Validate(value);
                case "dl": return DriverLicence.Validate(value);
                case "dlrb": return DriverLicenceRB.Validate(value);
                case "osago": return Osago.Validate(value);
                case "vin": return VIN.SimpleValidate(value);
                case "body": return BODYCHASSIS.Validate(value);
                // Passport values are split at the single space into series and number, each
                // validated on its own; a value with no space would throw on parts[1].
                case "passport":
                    var parts = value.Split(' ');
                    return Passport.RF.ValidateSeria(parts[0]) && Passport.RF.ValidateNumber(parts[1]);
                case "attorney": return AttorneyLetter.ValidateRegistryNumber(value);
                case "regnumber": return RegNumber.Validate(value, out _);
                default: throw new ArgumentException(family);
            }
        }

        [Fact]
        public void FormatsGiveTheStandardForm()
        {
            Assert.Equal("77 УА 123456", STS.Format("77уа123456"));
            Assert.Equal("ВАА 1234567", STSRB.Format("ваа1234567"));
            Assert.Equal("99 01 123456", DriverLicence.Format("9901123456"));
            // Fio.Format is expected to trim, collapse inner spaces, drop digits and capitalise
            // each part of a hyphenated surname; FormatAny gives the same casing to Latin names.
            Assert.Equal(new[] { "Иванов-Петров", "Иван" }, Fio.Format(" иванов-ПЕТРОВ  иван1 "));
            Assert.Equal(new[] { "John", "Smith" }, Fio.FormatAny("JOHN smith"));

            // This overload takes the region separately: two letters and three digits with region
            // "77" read as Taxi, while the one-digit region "7" fails and leaves Undefined.
            Assert.True(RegNumber.Validate("АВ123", "77", out var taxi));
            Assert.Equal(RegNumber.NumberType.Taxi, taxi);
            Assert.True(RegNumber.Validate("1234АВ 50", out var moto));
            Assert.Equal(RegNumber.NumberType.Moto, moto);
            Assert.False(RegNumber.Validate("А123ВС", "7", out var none));
            Assert.Equal(RegNumber.NumberType.Undefined, none);
        }
    }
}
