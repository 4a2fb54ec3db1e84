using System.Linq;
using DRADELIN.Common.Modules.Contracts;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// The showroom contracts list's columns.
    /// </summary>
    public class SalonContractsDtoFactoryTests
    {
        [Fact]
        public void SaleSumCell_HasItsColumn()
        {
            // RenderTableRow writes the sale sum under this id; a user's columns pick cells by id
            Assert.Contains(new SalonContractsDtoFactory().GetColumns(), c => c.Id == "8CF6A197-2656-489D-AFDF-A8B6D39577F1");
        }
    }
}
