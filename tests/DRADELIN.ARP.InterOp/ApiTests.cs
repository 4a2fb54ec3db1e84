/*
 * Calls the catalogue Api against a local listener that returns canned JSON. Each test checks how
 * the reply's state sets the error out parameter and whether the ref catalogue version is
 * replaced. Api.ApiUrl and Api.ApiToken are static settings set before each call.
 */
using Back.Tests.Libs;
using DRADELIN.ARP.InterOp;
using Xunit;

namespace Back.Tests.ArpInterOp
{
    public class ApiTests
    {
        [Fact]
        public void GetBrandsReadsTheListAndTheNewCatalogueVersion()
        {
            // State 1 marks success; the second brand has no shortTitle, and dbVersion v2 is the
            // version that should replace the caller's.
            const string reply = "{\"state\":1,\"data\":[{\"id\":\"1\",\"title\":\"LADA\",\"shortTitle\":\"ВАЗ\"},{\"id\":\"2\",\"title\":\"KIA\"}],\"error\":null,\"dbVersion\":\"v2\"}";
            using (var server = new LocalServer(r => LocalServer.Reply(200, reply, "application/json")))
            {
                Api.ApiUrl = server.BaseUrl + "catalog";
                Api.ApiToken = "t1";
                var dbVersion = "v1";

                var brands = Api.GetBrands(ref dbVersion, out var error);

                Assert.Equal("", error);
                Assert.Equal("v2", dbVersion);
                Assert.Equal(2, brands.Count);
                Assert.Equal("LADA", brands[0].title);
                Assert.Equal("ВАЗ", brands[0].shortTitle);
                // The query sends the version the caller held, v1, not the v2 from the reply, so
                // the ref value is only replaced after the reply is read.
                Assert.Equal("/catalog?token=t1&dbVersion=v1&operation=getBrands", server.Requests[0].PathAndQuery);
            }
        }

        [Fact]
        public void AFailedStateGivesItsErrorAndKeepsTheVersion()
        {
            // State 0 with an error text and null data is a refused request.
            using (var server = new LocalServer(r => LocalServer.Reply(200, "{\"state\":0,\"data\":null,\"error\":\"bad token\"}", "application/json")))
            {
                Api.ApiUrl = server.BaseUrl + "catalog";
                var dbVersion = "v1";

                var models = Api.GetModels("1", ref dbVersion, out var error);

                Assert.Equal("bad token", error);
                Assert.Equal("v1", dbVersion);
                // On failure the result is an empty list, not null, and the caller's version stays
                // v1.
                Assert.Empty(models);
            }
        }
    }
}
