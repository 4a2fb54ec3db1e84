/*
 * Serves a fixed car catalogue over HTTP. Start opens the HttpListener on the prefix given to the
 * constructor and runs Serve on a background thread. Serve takes one request at a time, reads the
 * operation and brandId query parameters, and writes back, as UTF-8 JSON, the object that Answer
 * builds. Answer wraps the data of a known operation as state 1 with an empty error, and answers
 * an unknown or missing operation with state 0 and an error text. Stop closes the listener, which
 * ends the serving loop once GetContext fails or IsListening turns false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using DRADELIN.ARP.InterOp;
using Newtonsoft.Json;

namespace SpecExample
{
    /// <summary>
    /// A small catalogue service on 127.0.0.1 answering the operations of DRADELIN.ARP.InterOp.Api
    /// in its JSON form ({state, data, error, dbVersion}), for running the example without the
    /// real catalogue.
    /// </summary>
    internal class SampleCatalogue
    {
        /// <summary>
        /// Sent as dbVersion in every successful answer, and listed last by getAvailableDbVersions.
        /// </summary>
        private const string DbVersion = "2024.1";
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Shared by every getModificationsByYear answer, whatever brand, model or year was asked,
        /// since Answer never sees the model or year; a change to these mutable fields shows in all
        /// later responses.
        /// </summary>
        public static readonly XModification Camry25 = new XModification
        {
            id = "211",
            title = "Toyota Camry 2.5 AT (181 л.с.)",
            shortTitle = "2.5 AT (181 л.с.)",
            EngineType = "бензин",
            V3 = "2.5",
            PowerLS = "181л.с.",
            Transmission = "АКПП",
            Privod = "передний",
            BodyType = "седан",
            Generation = "XV70",
            comlectations = new List<string> { "Комфорт", "Престиж", "Люкс" }
        };

        public static readonly XModification Camry20 = new XModification
        {
            id = "212",
            title = "Toyota Camry 2.0 AT (150 л.с.)",
            shortTitle = "2.0 AT (150 л.с.)",
            EngineType = "бензин",
            V3 = "2.0",
            PowerLS = "150л.с.",
            Transmission = "АКПП",
            Privod = "передний",
            BodyType = "седан",
            Generation = "XV70",
            comlectations = new List<string> { "Стандарт", "Классик" }
        };

        public SampleCatalogue(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            // The listener must be started before the thread, or IsListening is still false and
            // Serve returns at once; IsBackground keeps the thread from holding the process open
            // after Main ends.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    // Blocks until a request arrives, so requests are answered one after another
                    // on this single thread.
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Any failure to get a request, including the one caused by Stop closing the
                    // listener, ends serving for good.
                    return;
                }
                // A missing parameter reads as null: with no operation the switch falls to default
                // and the error is just "unknown operation ".
                var q = ctx.Request.QueryString;
                Console.WriteLine("catalogue: " + q["operation"]);
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Answer(q["operation"], q["brandId"])));
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response sends it to the client; without it the client would wait
                // for the body to end.
                ctx.Response.Close();
            }
        }

        private static object Answer(string operation, string brandId)
        {
            object data;
            switch (operation)
            {
                case "getAvailableDbVersions":
                    data = new[] { "2023.4", DbVersion };
                    break;
                case "getBrands":
                    data = new[] { new XMarka { id = "1", title = "Lada" }, new XMarka { id = "2", title = "Toyota" } };
                    break;
                case "getModels":
                    // Only brandId "2" gives Camry and RAV4; every other value, a missing one
                    // included, gives Vesta.
                    data = brandId == "2"
                        ? new[] { new XModel { id = "21", title = "Camry" }, new XModel { id = "22", title = "RAV4" } }
                        : new[] { new XModel { id = "11", title = "Vesta" } };
                    break;
                case "getYears":
                    // Same years for any brand or model.
                    data = new[] { 2018, 2019, 2020 };
                    break;
                case "getModificationsByYear":
                    data = new[] { Camry25, Camry20 };
                    break;
                case "getModFilter":
                    data = new XModFilter
                    {
                        Engines = new List<string> { "бензин" },
                        Transmissions = new List<string> { "АКПП" },
                        V3s = new List<string> { "2.0", "2.5" },
                        PowerLSs = new List<string> { "150л.с.", "181л.с." }
                    };
                    break;
                default:
                    // Failures carry an empty dbVersion, unlike successes.
                    return new { state = 0, data = (object)null, error = "unknown operation " + operation, dbVersion = "" };
            }
            // Json.NET serializes the anonymous type under its property names as written, so the
            // reply is {"state":1,"data":…,"error":"","dbVersion":"2024.1"}.
            return new { state = 1, data, error = "", dbVersion = DbVersion };
        }
    }
}
