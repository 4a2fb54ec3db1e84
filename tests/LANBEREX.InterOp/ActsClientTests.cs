/*
 * Points the inspection-act API at a LocalServer whose reply body each test sets in _reply. It
 * then checks the query strings the client sends and how the client reads the JSON envelope. A
 * state of 1 carries data; a state of 0 carries an error text, which comes back through the out
 * parameter while the result is null. xUnit makes a new instance for each test, so each test gets
 * its own server and Init call, and Dispose stops the listener.
 */
using System;
using Back.Tests.Libs;
using LANBEREX.Shared;
using Xunit;
using ActsApi = LANBEREX.InterOp.Api;

namespace Back.Tests.LanberexInterOp
{
    /// <summary>
    /// The inspection-acts client of LANBEREX.InterOp reading replies served on 127.0.0.1.
    /// </summary>
    public class ActsClientTests : IDisposable
    {
        private readonly LocalServer _server;
        /// <summary>
        /// The handler reads this field when a request arrives, so a test may change it between
        /// calls, as the GetActObjects test does.
        /// </summary>
        private string _reply = "";

        public ActsClientTests()
        {
            _server = new LocalServer(r => LocalServer.Reply(200, _reply, "application/json"));
            ActsApi.Init(_server.BaseUrl + "acts", _server.BaseUrl, "key");
        }

        /// <summary>
        /// The most recent recorded request; this throws if no request has been made yet.
        /// </summary>
        private string LastQuery => _server.Requests[_server.Requests.Count - 1].PathAndQuery;

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void GetActReadsActAndItsStepsInOrder()
        {
            Guid docKey = Guid.NewGuid();
            // The steps arrive out of order, and one has StepNumber 7. The assertions expect
            // exactly three steps ordered 0, 1, 3 as Step_Base, Step_Body and Step_Result, so step
            // 7 is expected to be left out. The Step_Result holds a nested Step_Body under
            // OtherSteps.
            _reply = "{\"state\":1,\"data\":{\"DocKey\":\"" + docKey + "\",\"Vin\":\"XTA21099012345678\",\"CreationTime\":\"05.03.2021 14:30\",\"MaxStepNumber\":3,"
                + "\"steps\":["
                + "{\"StepNumber\":3,\"OtherSteps\":{\"Step_Body\":{\"StepNumber\":1,\"Parts\":[]}}},"
                + "{\"StepNumber\":1,\"Parts\":[{\"Code\":\"hood\",\"DetailCost\":1500,\"Damages\":[{\"RepairType\":\"Замена\"}]}]},"
                + "{\"StepNumber\":0,\"VIN\":\"XTA21099012345678\",\"Brand\":{\"id\":\"b\",\"title\":\"Lada\"},\"Year\":2012},"
                + "{\"StepNumber\":7}]}}";

            string error;
            var act = ActsApi.InspectionActFactory.GetAct(Guid.Empty, "42", out error);

            Assert.Equal("", error);
            Assert.Contains("idoc.ashx?token=" + Guid.Empty + "&operation=get&key=42", LastQuery);
            Assert.Equal(docKey, act.DocKey);
            // CreationTime is written day-first with hours and minutes, and must be read that way.
            Assert.Equal(new DateTime(2021, 3, 5, 14, 30, 0), act.CreationTime);
            Assert.Equal(3, act.Steps.Count);
            // AutoString is expected to join brand title and year, "Lada" and 2012 giving "Lada
            // 2012"; the single hood part replaced at DetailCost 1500 gives a replacement total of
            // 1500.
            Assert.Equal("Lada 2012", Assert.IsType<Step_Base>(act.Steps[0]).AutoString);
            Assert.Equal(1500, Assert.IsType<Step_Body>(act.Steps[1]).TotalReplacementSumm);
            Assert.IsType<Step_Body>(Assert.IsType<Step_Result>(act.Steps[2]).OtherSteps["Step_Body"]);
        }

        [Fact]
        public void GetActObjectsReadsListAndServiceRefusalGivesItsError()
        {
            _reply = "{\"state\":1,\"data\":[{\"DocKey\":\"k1\",\"Vin\":\"V1\"},{\"DocKey\":\"k2\",\"GosNumber\":\"А001АА77\"}]}";
            string error;
            var list = ActsApi.InspectionActFactory.GetActObjects(Guid.Empty, "vin", out error);
            Assert.Equal(2, list.Count);
            Assert.Equal("А001АА77", list[1].GosNumber);

            _reply = "{\"state\":0,\"error\":\"token expired\"}";
            Assert.Null(ActsApi.InspectionActFactory.GetActObjects(Guid.NewGuid(), "vin", out error));
            Assert.Equal("token expired", error);
        }

        [Fact]
        public void CreateTokenSendsTheUserNameWhole()
        {
            Guid token = Guid.NewGuid();
            _reply = "{\"state\":1,\"data\":\"" + token + "\"}";
            string error;

            // The user name holds a space, an ampersand and Cyrillic letters; parsing the recorded
            // query back shows it was encoded so the & did not split it into a second parameter.
            Assert.Equal(token, ActsApi.Auth.CreateToken("7", "Петров & сын", out error));
            var query = System.Web.HttpUtility.ParseQueryString(new Uri("http://h" + LastQuery).Query);
            Assert.Equal("Петров & сын", query["userName"]);
            Assert.Equal("7", query["userId"]);
        }
    }
}
