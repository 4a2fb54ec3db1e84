using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Base.Services.RegionBelvoRo
{
    /// <summary>
    /// The regions directory: subjects of the federation, their regions (code, name, time zone)
    /// and the cities of each region.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// The subjects with their regions and cities that match the given subject, region and
        /// city names (an empty name does not filter). Null when the service gives no answer; the
        /// reason is then in error.
        /// </summary>
        public static FullData GetFullData(out string error, string subject, string region, string city)
        {
            error = "";
            var url = Config.ApiUrl.TrimEnd('/') + "/fulldata?subject=" + Uri.EscapeDataString(subject ?? "")
                + "&region=" + Uri.EscapeDataString(region ?? "") + "&city=" + Uri.EscapeDataString(city ?? "");
            var request = new SimpleRequest(url, HttpMetod.GET, null, 30000, "", null, "", "application/json");
            var response = request.Execute();
            if (response == null)
            {
                error = request.OriginalError + (string.IsNullOrEmpty(request.OriginalResponse) ? "" : " " + request.OriginalResponse);
                return null;
            }
            try
            {
                return new FullData { Subjects = JsonConvert.DeserializeObject<List<SubjectInfo>>(response.ResultHtml) ?? new List<SubjectInfo>() };
            }
            catch (JsonException e)
            {
                error = "ответ сервиса не распознан: " + e.Message;
                return null;
            }
        }
    }

    public class FullData
    {
        public List<SubjectInfo> Subjects { get; set; } = new List<SubjectInfo>();

        /// <summary>
        /// Finds the city by name (case ignored); the city found knows its region and the
        /// region its subject.
        /// </summary>
        public bool TryGetCity(string name, out CityInfo city)
        {
            city = null;
            foreach (var subject in Subjects)
                foreach (var region in subject.regions ?? new List<RegionInfo>())
                {
                    var found = (region.cities ?? new List<CityInfo>())
                        .FirstOrDefault(x => string.Equals(x.CityName?.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (found != null)
                    {
                        region.Subject = subject;
                        found.Region = region;
                        city = found;
                        return true;
                    }
                }
            return false;
        }
    }

    public class SubjectInfo
    {
        public string subjectName { get; set; }
        public int? subjectCode { get; set; }
        public List<RegionInfo> regions { get; set; }
    }

    public class RegionInfo
    {
        public string regionName { get; set; }
        public int? regionCode { get; set; }
        /// <summary>Time zone of the region, hours from UTC.</summary>
        public int? regionTz { get; set; }
        public List<CityInfo> cities { get; set; }

        [JsonIgnore]
        public SubjectInfo Subject { get; set; }
    }

    public class CityInfo
    {
        [JsonProperty("cityName")]
        public string CityName { get; set; }

        [JsonIgnore]
        public RegionInfo Region { get; set; }
    }
}
