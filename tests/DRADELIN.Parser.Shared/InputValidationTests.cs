/*
 * Table-driven checks of Validator.ValidateInputData, where each function name gets an accepted
 * and a refused set of semicolon-separated key=value pairs. A further test checks that a valid VIN
 * is stored back without spaces.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ParserValidator = DRADELIN.Parser.Shared.Validator;

namespace Back.Tests.ParserShared
{
    public class InputValidationTests
    {
        /// <summary>
        /// Each row gives a function name, an input that must pass and an input that must fail.
        /// </summary>
        [Theory]
        [InlineData("ins", "clientPhone=8 916 123 45 67", "clientPhone=12345")]
        [InlineData("vin.gibdd.ru", "vin=1M8GDM9AXKP042788", "vin=1M8GDM9AXKP04278")]
        [InlineData("vin.gibdd.ru", "vin=ABC123 / XYZ987", "vin=ABC123")]
        [InlineData("vin.avtokod.mos.ru", "vin=1M8GDM9AXKP042788;sts=77УА123456", "vin=1M8GDM9AXKP042788;sts=77УА")]
        [InlineData("fines.gibdd.ru", "sts=77 УА 123456;number=А123ВС;region=77", "sts=77 УА 123456;number=А123ВС;region=7")]
        [InlineData("driver.gibdd.ru", "driverLicence=9901123456;driverLicenceDate=05.03.2019", "driverLicence=9901123456;driverLicenceDate=5.3.2019")]
        [InlineData("ind.fssp.ru", "firstName=Иван;lastName=Иванов;birthDay=01.02.1980", "firstName=Иван;birthDay=01.02.1980")]
        [InlineData("person.reestr-zalogov.ru", "firstName=Иван;lastName=Иванов;birthDay=01.02.1980;passSeria=4509;passNumber=123456", "firstName=Иван;lastName=Иванов;birthDay=1980-02-01;passSeria=4509;passNumber=123456")]
        [InlineData("fms.gov.ru", "passSeria=4509;passNumber=123456", "passSeria=45;passNumber=123456")]
        [InlineData("inn.nalog.ru", "firstName=Иван;lastName=Иванов;passSeria=4509;passNumber=123456;birthDay=01.02.1980;passIssueDate=03.04.2005", "firstName=Иван;lastName=Иванов;passSeria=4509;passNumber=123456;birthDay=01.02.1980")]
        [InlineData("dover.reestr-dover.ru", "doverNumber=77АА1234567;doverDate=01.02.2020", "doverNumber=77АА1234567;doverDate=2020")]
        [InlineData("osago.rsa.ru", "polisNumber=ХХХ 0123456789", "polisNumber=ХХХ 01234")]
        [InlineData("notary.notariat.ru", "notariusFirstName=Петр", "notariusLastName=Петров")]
        public void EachCheckFamilyTakesGoodInputAndRefusesBadInput(string function, string good, string bad)
        {
            Assert.True(ParserValidator.ValidateInputData(Values(good), function));
            Assert.False(ParserValidator.ValidateInputData(Values(bad), function));
        }

        [Fact]
        public void AValidVinIsStoredWithoutSpaces()
        {
            var values = Values("vin=1M8 GDM9AXKP042788");

            Assert.True(ParserValidator.ValidateInputData(values, "vin.auto.ru"));
            // Validation rewrites the vin value inside the list, so GetVal then reads it without
            // spaces.
            Assert.Equal("1M8GDM9AXKP042788", ParserValidator.GetVal(values, "vin"));
        }

        /// <summary>
        /// Splits on ";" and then on the first "=" only, so a value may itself contain "=", while a
        /// pair with no "=" throws.
        /// </summary>
        private static List<KeyValuePair<string, string>> Values(string text)
        {
            return text.Split(';')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(p[0], p[1]))
                .ToList();
        }
    }
}
