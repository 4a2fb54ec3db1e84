using DRADELIN.Base.Utils;
using Xunit;

namespace Back.Tests.Base.Utils
{
    /// <summary>
    /// The hundredths of a rate, printed in words in the documents, are taken whole from the fraction.
    /// </summary>
    public class CommonToolsTests
    {
        [Fact]
        public void HundredthsOfARateAreKeptWhole()
        {
            Assert.Equal(29, CommonTools.GetFloorPart(12.29));
        }
    }
}
