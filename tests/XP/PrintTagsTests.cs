using System;
using Xunit;

namespace Back.Tests.XP
{
    /// <summary>
    /// The cash order tags of the global Print.
    /// </summary>
    public class PrintTagsTests
    {
        [Fact]
        public void KO1InnerWithoutPaymentOrderGivesEmptyContractAndUserTags()
        {
            var tags = global::Print.GetTagsForKO1_Inner(0, -1, new DateTime(2026, 2, 1), 0, "", "50.01:КАССА", 1500, "Взнос", "", "ООО Пример", "Пример", "Касса",
                "", "", "", "123", new DateTime(2026, 2, 1));

            Assert.Equal("", tags["contractNumber"]);
            Assert.Equal("50.01", tags["ka"]);
            Assert.Equal("", tags["puFIO"]);
            Assert.Equal("", tags["suFIO"]);
        }

        [Fact]
        public void KO2InnerWithoutPaymentOrderGivesAnEmptyContractNumber()
        {
            var tags = global::Print.GetTagsForKO2_Inner(0, -1, new DateTime(2026, 2, 1), 0, "", "50.01:КАССА", 1500, "Выдача", "ООО Пример", "Пример", "Касса",
                "", "", "", "123", new DateTime(2026, 2, 1));

            Assert.Equal("", tags["contractNumber"]);
        }
    }
}
