namespace MangoCalls
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;

    using MangoCalls.Mirerel.Api;
    using MangoCalls.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using OBBELOR.Libs.SimpleHttp;

    /// <summary>
    /// Calls to the cloud PBX APIs made from the app: download links of recordings and the
    /// rerouting of a ringing call. Settings must be set before use.
    /// </summary>
    public static class IPClient
    {
        public static IPClientSettings Settings { get; set; }

        /// <summary>
        /// How long a recording link built for Mango stays valid.
        /// </summary>
        private static readonly TimeSpan LinkLifetime = TimeSpan.FromHours(3);

        /// <summary>
        /// Mango signs a request with the SHA-256 of key + data + salt, written as lower-case hex.
        /// </summary>
        private static string Sign(string data)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Settings.MangoKey + data + Settings.MangoSign));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// A signed Mango link to the recording, valid for LinkLifetime; nothing is requested here.
        /// </summary>
        public static string GetUrlForDownload(string recordingId, RecordingAction action = RecordingAction.Download)
        {
            if (string.IsNullOrEmpty(recordingId))
                throw new ArgumentNullException(nameof(recordingId));

            var timestamp = DateTimeOffset.UtcNow.Add(LinkLifetime).ToUnixTimeSeconds().ToString();
            var sign = Sign(timestamp + recordingId);
            var verb = action == RecordingAction.Play ? "play" : "download";

            return $"{Settings.MangoUrl}queries/recording/link/{recordingId}/{verb}/{Settings.MangoKey}/{timestamp}/{sign}";
        }

        /// <summary>
        /// Resolves a Mirerel recording path to its download URL; throws when the PBX refuses.
        /// </summary>
        public static string GetMirerelRecordGlobalLink(string linkPart)
        {
            return new MirerelApiManager(new MirerelSettings { BaseUrl = Settings.MirerelUrl, Token = Settings.MirerelToken })
                .GetRecordGlobalLink(linkPart);
        }

        /// <summary>
        /// Asks Mango to route the ringing call to another number or group. True when Mango
        /// accepted the command (result 1000); otherwise error tells what went wrong.
        /// </summary>
        public static bool RedirectCallMango(CallRecord record, string toNumber, out string error)
        {
            error = "";
            if (record == null)
                throw new ArgumentNullException(nameof(record));

            var json = JsonConvert.SerializeObject(new
            {
                command_id = Guid.NewGuid().ToString("N"),
                call_id = record.CallIdString,
                to_number = toNumber
            });

            var form = "vpbx_api_key=" + Uri.EscapeDataString(Settings.MangoKey ?? "")
                       + "&sign=" + Sign(json)
                       + "&json=" + Uri.EscapeDataString(json);

            var request = new SimpleRequest(Settings.MangoUrl + "commands/route", HttpMetod.POST, null, 10000,
                "application/x-www-form-urlencoded");
            var response = request.Execute(form);

            if (response?.Response == null || response.Response.StatusCode != HttpStatusCode.OK)
            {
                error = request.OriginalError + " " + request.OriginalResponse;
                return false;
            }

            var result = (JsonConvert.DeserializeObject(response.ResultHtml) as JObject)?.GetValue("result")?.ToString();
            if (result != "1000")
            {
                error = response.ResultHtml;
                return false;
            }

            return true;
        }
    }
}
