/*
 * Renders one tracker event as a table row and checks that the vehicle name and the contract name
 * land in the cells of their own columns. Columns are found by their sort property and cells by
 * column id, so if two column ids were swapped the test would fail.
 */
using System.Linq;
using DRADELIN.Base.Modules.DtoFactory.TpsEvents;
using DRADELIN.Base.TpsEvents;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// A tracker event's row in the list: each column shows its own field.
    /// </summary>
    public class TpsEventDtoFactoryTests
    {
        [Fact]
        public void RowShowsTheVehicleAndTheContractInTheirOwnColumns()
        {
            var factory = new TpsEventDtoFactory();
            var columns = factory.GetColumns();
            var item = new TpsEvent { VehicleName = "Car A 123", ContractName = "Contract 7" };

            var row = factory.RenderTableRow(null, CommonPermitionLevels.Extended, item, out _);

            string Cell(string field) => row.Cells.Single(c => c.ColumnId == columns.Single(x => x.SortProperty == field).Id).Value;
            Assert.Equal("Car A 123", Cell("VehicleName"));
            Assert.Equal("Contract 7", Cell("ContractName"));
        }
    }
}
