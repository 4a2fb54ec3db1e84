using System.Linq;
using System.Text.RegularExpressions;
using DRADELIN.Base.UserLogs;
using Xunit;

namespace Back.Tests.Base.UserLogs
{
    /// <summary>
    /// The user log's text search: terms split by "||" are searched with OR over the log's text columns.
    /// </summary>
    public class UserLogSearchTests
    {
        [Fact]
        public void RepeatedTermLeavesNoTrailingOr()
        {
            var filter = new UserLogItemsFactory().GetItemsFilter("ivanov||petrov||ivanov", null, null, null, null, null, null, false);

            var term = "(" + string.Join(" OR ", new[] { "ownername", "title", "resultcomment", "beforevalue", "aftervalue", "ip", "StackTrace" }
                .Select(c => c + " LIKE @p")) + ")";
            Assert.Equal("(" + term + " OR " + term + " OR " + term + ")", Regex.Replace(filter.AdditionalFilter, "@smartText[0-9a-f]{32}", "@p"));
        }
    }
}
