using DRADELIN.Base.Classes;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using Xunit;

namespace Back.Tests.Base.Clients
{
    /// <summary>
    /// A client's bank card as the client card shows it: below the full permission level the number is masked.
    /// </summary>
    public class BankCardTests
    {
        [Fact]
        public void MaskedNumberShowsOnlyTheLastFourDigits()
        {
            var card = new BankCard { ClearingNumber = "1234567812345678" };

            Assert.Equal("**** **** **** 5678", card.ToDto(CommonPermitionLevels.Extended).DisplayNumber);
        }
    }
}
