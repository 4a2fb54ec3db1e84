using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LANBEREX.Shared;
using Xunit;
using ActsApi = LANBEREX.InterOp.Api;

namespace Back.Tests.LanberexInterOp
{
    /// <summary>
    /// The inspection-acts client of 006 reading replies that an HttpListener serves on 127.0.0.1.
    /// </summary>
    public class ActsClientTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        private string _reply = "";
        private string _lastQuery = "";

        public ActsClientTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            ActsApi.Init("http://127.0.0.1:" + port + "/acts", _url, "key");
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                _lastQuery = ctx.Request.Url.PathAndQuery;
                byte[] body = Encoding.UTF8.GetBytes(_reply);
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        [Fact]
        public void GetActReadsActAndItsStepsInOrder()
        {
            Guid docKey = Guid.NewGuid();
            _reply = "{\"state\":1,\"data\":{\"DocKey\":\"" + docKey + "\",\"Vin\":\"XTA21099012345678\",\"CreationTime\":\"05.03.2021 14:30\",\"MaxStepNumber\":3,"
                + "\"steps\":["
                + "{\"StepNumber\":3,\"OtherSteps\":{\"Step_Body\":{\"StepNumber\":1,\"Parts\":[]}}},"
                + "{\"StepNumber\":1,\"Parts\":[{\"Code\":\"hood\",\"DetailCost\":1500,\"Damages\":[{\"RepairType\":\"Замена\"}]}]},"
                + "{\"StepNumber\":0,\"VIN\":\"XTA21099012345678\",\"Brand\":{\"id\":\"b\",\"title\":\"Lada\"},\"Year\":2012},"
                + "{\"StepNumber\":7}]}}";

            string error;
            var act = ActsApi.InspectionActFactory.GetAct(Guid.Empty, "42", out error);

            Assert.Equal("", error);
            Assert.Contains("idoc.ashx?token=" + Guid.Empty + "&operation=get&key=42", _lastQuery);
            Assert.Equal(docKey, act.DocKey);
            Assert.Equal(new DateTime(2021, 3, 5, 14, 30, 0), act.CreationTime);
            Assert.Equal(3, act.Steps.Count);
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
    }
}
