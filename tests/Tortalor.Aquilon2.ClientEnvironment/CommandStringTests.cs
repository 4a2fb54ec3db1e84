/*
 * Checks how CommandString reads group and item ids for each control from the query string, and
 * how CombineUrl builds a link. Each parameter name carries the control number, as in gid_7 and
 * iid_7.
 */
using System.IO;
using System.Web;
using System.Web.UI;
using Tortalor.Aquilon2.ClientEnvironment;
using Xunit;

namespace Back.Tests.ClientEnvironment
{
    public class CommandStringTests
    {
        [Fact]
        public void ReadsEachControlsIdsFromTheQueryString()
        {
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/catalog.aspx", "gid_7=12&iid_7=x1&iid_8=40"), new HttpResponse(new StringWriter()));
            var cs = new CommandString(context);

            Assert.Equal(12, cs.GetGroupId(7));
            // iid_7=x1 is not a number and yields 0, as does an id absent for a control, such as
            // gid_8.
            Assert.Equal(0, cs.GetItemId(7));
            Assert.Equal(40, cs.GetItemId(8));
            Assert.Equal(0, cs.GetGroupId(8));
        }

        [Fact]
        public void CombinesParametersIntoAnAddressWithoutQuery()
        {
            var values = new[] { new Pair(CommandString.GetGroupParamName(7), 12), new Pair(CommandString.GetItemParamName(7), 5) };

            Assert.Equal("catalog.aspx?gid_7=12&iid_7=5", CommandString.CombineUrl("catalog.aspx", values));
            // An address that already has a query is returned unchanged, and the values are not
            // appended.
            Assert.Equal("catalog.aspx?page=2", CommandString.CombineUrl("catalog.aspx?page=2", values));
        }
    }
}
