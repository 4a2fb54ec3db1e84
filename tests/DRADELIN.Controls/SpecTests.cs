/*
 * Tests two parts of DRADELIN.Spec. The first is how ModificationInfo builds its title and engine
 * line, copies itself and goes to and from JSON. The second is how Config.GetCurrentBaseDocsToken
 * gets, checks and keeps a token from an acts service. For that, BaseDocsTokenTests runs an
 * HttpListener on a free loopback port. It answers create_token with a fixed Guid and check_token
 * according to a flag, and records every operation it is asked for in order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DRADELIN.ARP.InterOp;
using DRADELIN.Spec;
using DRADELIN.Spec.Classes;
using Xunit;

namespace Back.Tests.Spec
{
    /// <summary>
    /// How a car specification of DRADELIN.Spec presents itself: title, engine line, copies and JSON.
    /// </summary>
    public class ModificationInfoTests
    {
        [Fact]
        public void Title_JoinsBrandModelAndYear_UnlessAFriendlyNameIsSet()
        {
            var mod = new ModificationInfo
            {
                Marka = new XMarka { id = "2", title = "Toyota" },
                Model = new XModel { id = "21", title = "Camry" },
                Year = 2019
            };
            // Without FrendlyName, Title joins the brand title, model title and year as "Marka
            // Model, Year".
            Assert.Equal("Toyota Camry, 2019", mod.Title);

            // Once FrendlyName is set, it replaces the joined title.
            mod.FrendlyName = "Служебная Camry";
            Assert.Equal("Служебная Camry", mod.Title);
        }

        [Fact]
        public void EngineString_WithoutCatalogueModification_ComesFromTheFilterValues()
        {
            var mod = new ModificationInfo
            {
                Modification = new XModification { id = "", EngineType = "бензин", V3 = "2.5" },
                ModificationFilterValue = new ModificationFilterValues { Engine = "дизель", V3 = "2.0", PowerLS = "150л.с." }
            };

            Assert.Equal("дизель, 2.0, 150л.с.", mod.EngineString);
            // PowerLsValue reads the number 150 out of the text "150л.с.".
            Assert.Equal(150, mod.ModificationFilterValue.PowerLsValue);
        }

        [Fact]
        public void Clone_IsADeepCopy()
        {
            var mod = new ModificationInfo { Marka = new XMarka { id = "1", title = "Lada" }, Year = 2020, Color = "белый" };

            var copy = mod.Clone;
            // Renaming the copy's Marka must leave the original as it was, so Marka is copied and
            // not shared.
            copy.Marka.title = "Toyota";

            Assert.Equal("Lada", mod.Marka.title);
            Assert.Equal(2020, copy.Year);
            Assert.Equal("белый", copy.Color);
        }

        [Fact]
        public void GetObject_OfBrokenJson_IsNull()
        {
            // Unclosed JSON gives null instead of an exception, while a GetJSON then GetObject
            // round trip keeps the Year.
            Assert.Null(ModificationInfo.GetObject("{\"Year\": \"не год\""));
            Assert.Equal(2018, ModificationInfo.GetObject(ModificationInfo.GetJSON(new ModificationInfo { Year = 2018 })).Year);
        }
    }

    /// <summary>
    /// Config.GetCurrentBaseDocsToken of DRADELIN.Spec against an acts service on 127.0.0.1.
    /// </summary>
    public class BaseDocsTokenTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Operations the server was asked for, in order; Serve adds to it under a lock because it
        /// runs on its own thread.
        /// </summary>
        private readonly List<string> _operations = new List<string>();
        /// <summary>
        /// The token that create_token hands out, compared with what Config returns.
        /// </summary>
        private readonly Guid _token = Guid.NewGuid();
        /// <summary>
        /// Marked volatile because the test thread sets it while the Serve thread reads it.
        /// </summary>
        private volatile bool _accept;

        public BaseDocsTokenTests()
        {
            // Binding to port 0 lets the system pick a free port, and the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            LANBEREX.InterOp.Api.Init(url, url, "key");
            Config.Init("http://127.0.0.1:1/", "", true, "Оператор", "7");
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, and returning here ends the
                // serve thread.
                try { ctx = _listener.GetContext(); } catch { return; }
                var op = ctx.Request.QueryString["operation"];
                lock (_operations) _operations.Add(op);
                // create_token always succeeds, while check_token succeeds only while _accept is
                // set and otherwise answers with state 0 and "token expired".
                string json = op == "create_token"
                    ? "{\"state\":1,\"data\":\"" + _token + "\",\"error\":\"\"}"
                    : _accept ? "{\"state\":1,\"data\":null,\"error\":\"\"}" : "{\"state\":0,\"data\":null,\"error\":\"token expired\"}";
                var body = Encoding.UTF8.GetBytes(json);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which stops the Serve loop.
            _listener.Close();
        }

        [Fact]
        public void Token_IsRetriedThreeTimes_ThenKeptOnceTheServiceAcceptsIt()
        {
            var token = Config.GetCurrentBaseDocsToken(out var error);
            // While every check is refused, the call makes three create and check rounds, then
            // returns Guid.Empty along with the service's error.
            Assert.Equal(Guid.Empty, token);
            Assert.Equal("token expired", error);
            Assert.Equal(new[] { "create_token", "check_token", "create_token", "check_token", "create_token", "check_token" }, _operations);

            _accept = true;
            _operations.Clear();
            // Once checks pass, a single create followed by a single check yields the token.
            Assert.Equal(_token, Config.GetCurrentBaseDocsToken(out error));
            Assert.Equal(_token, Config.GetCurrentBaseDocsToken(out error));
            // The accepted token is kept: the second call only checks it.
            Assert.Equal(new[] { "create_token", "check_token", "check_token" }, _operations);
        }
    }
}
