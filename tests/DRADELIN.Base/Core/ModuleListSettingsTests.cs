using DRADELIN.Base.Modules.ModuleListSettngs;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// A list's stored layout as the module gets it.
    /// </summary>
    public class ModuleListSettingsTests
    {
        [Fact]
        public void LayoutWithNoStoredColumnsGivesAnEmptyColumnList()
        {
            var dto = new ModuleListSettings { ListId = "requests" }.ToDto();

            Assert.Empty(dto.Columns);
            Assert.Equal("", dto.DefaultSortColumn);
        }
    }
}
