using DRADELIN.Base.ModuleFilter;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// A saved filter preset as the module's filter panel gets it.
    /// </summary>
    public class ModuleFilterTests
    {
        [Fact]
        public void PresetWithNoValuesGivesAnEmptyValueList()
        {
            var dto = new ModuleFilter { FilterName = "Mine" }.ToDto();

            Assert.NotNull(dto.FilterValues);
            Assert.Empty(dto.FilterValues);
        }
    }
}
