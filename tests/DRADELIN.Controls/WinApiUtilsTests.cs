using System.Drawing;
using DRADELIN.Controls.Utils;
using Xunit;

namespace Back.Tests.Controls
{
    /// <summary>
    /// Mouse coordinates unpacked from a window message's parameter.
    /// </summary>
    public class WinApiUtilsTests
    {
        [Fact]
        public void GetPoint_LeftOfAndAboveThePrimaryMonitor_GivesNegativeCoordinates()
        {
            // x = -10 and y = -20, packed as the message packs them: y in the high 16 bits, x in the low
            nint lParam = (-20 << 16) | (-10 & 0xFFFF);

            Assert.Equal(new Point(-10, -20), lParam.GetPoint());
        }
    }
}
