using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using DRADELIN.Base.ConfigurationManagment;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Back.Tests.Base.Api
{
    /// <summary>
    /// The JSON-RPC endpoint's helper, set up as the web program's start does: the methods InitWebApi registers,
    /// their validations, and the integration key the requests carry.
    /// </summary>
    public class JsonRpcTests
    {
        static JsonRpcTests()
        {
            StrategyHelper.Instance.InitCustomWebApi = DefaultStrategy.InitCustomWebApi;
            StrategyHelper.Instance.InitCustomValidationProcessors = DefaultStrategy.InitCustomValidationProcessors;
            Helper.InitWebApi();
            Helper.InitValidationProcessors();
            ConfigurationManager.DbInfoKeys["AZ_IntegrationApiKey"] = "test-key";
        }

        private static JObject Post(string body, string query = "")
        {
            var request = new HttpRequest("", "http://127.0.0.1/handlers/IntegrationApi/JsonRpc.ashx", query);
            return JObject.Parse(Helper.GetResultString(new MemoryStream(Encoding.UTF8.GetBytes(body)), request));
        }

        [Fact]
        public void EveryRegisteredMethodHasItsValidationRegistered()
        {
            CommonApi.Instance.CheckTotalRegistration();
        }

        [Fact]
        public void RequestWithTheKeyReachesTheRegisteredMethod()
        {
            var answer = Post("{\"ApiKey\":\"test-key\",\"ApiVersion\":\"500\",\"Method\":\"GetDictionaries\",\"Parameters\":{}}");

            Assert.Equal("GetDictionaries", (string)answer["Method"]);
            var codes = answer["Result"]["Values"].Select(v => (string)v["Code"]).ToList();
            Assert.Contains("filials", codes);
            Assert.Contains("paymentCategories", codes);
        }

        [Fact]
        public void RequestFromTheQueryStringIsDecodedOnlyOnce()
        {
            // A body-less request carries its JSON in inputData; the text "100%22" in a value must stay as it is.
            var json = "{\"ApiKey\":\"test-key\",\"ApiVersion\":\"500\",\"Method\":\"GetDictionaries\",\"Parameters\":{},\"Comment\":\"100%22\"}";

            var answer = Post("", "inputData=" + HttpUtility.UrlEncode(json));

            Assert.Equal("GetDictionaries", (string)answer["Method"]);
        }

        [Fact]
        public void UnknownMethodAndVersionAreRefusedWithTheirCodes()
        {
            var request = JObject.Parse("{\"Parameters\":{}}");

            var method = Assert.Throws<InteractionApiException>(() => CommonApi.Instance.ProcessRequest(request, "100", "NoSuchApi.Method", null, null));
            var version = Assert.Throws<InteractionApiException>(() => CommonApi.Instance.ProcessRequest(request, "7", "GetDictionaries", null, null));

            Assert.Equal(ErrorCodes.InvalidMethod, method.Code);
            Assert.Equal(ErrorCodes.UnsupportedApiVersion, version.Code);
        }

        [Fact]
        public void MalformedRequestIsAnsweredWithAnErrorNotAnException()
        {
            // The refusal is written to the user log first, which needs SQL Server: here that write fails too,
            // and the endpoint's last guard still answers with an error in JSON.
            var answer = Post("{\"ApiKey\":");

            Assert.NotEmpty(answer["Errors"]);
            Assert.Null(answer["Result"]?.ToObject<object>());
        }
    }
}
