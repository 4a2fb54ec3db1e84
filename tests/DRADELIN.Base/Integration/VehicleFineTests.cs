using System;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.VehicleFines;
using Xunit;

namespace Back.Tests.Base.Integration
{
    /// <summary>
    /// A fine's discounted sum comes from the service's discount flag, date and size.
    /// </summary>
    public class VehicleFineTests
    {
        [Fact]
        public void ADiscountWithoutASizeGivesNoDiscountedSum()
        {
            var fine = new VehicleFine
            {
                FineData = new VehicleFineData
                {
                    FineAmount = 500,
                    IsDiscount = true,
                    DiscountDateTimeString = DateTime.Now.AddDays(10).ToString("yyyy-MM-dd")
                }
            };

            Assert.Equal(0d, fine.FineDiscountSum);
        }
    }
}
