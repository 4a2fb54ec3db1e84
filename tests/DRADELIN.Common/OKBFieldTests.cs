using DRADELIN.Common.Services.OKB;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// The fixed-width number fields of the credit bureau's records.
    /// </summary>
    public class OKBFieldTests
    {
        [Fact]
        public void NegativeAmounts_KeepTheMinusSignBeforeTheZeroPadding()
        {
            Assert.Equal("-00012.50", new OKBField(OKBFieldType.Decimal, "-12.5", 6, 2).Value);
            Assert.Equal("-0012", new OKBField(OKBFieldType.Numeric, -12, 5).Value);
        }
    }
}
