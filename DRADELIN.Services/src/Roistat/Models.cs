using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Services.Roistat
{
    // The records sent to Roistat; the names are the service's own (snake_case).

    /// <summary>
    /// A deal status of the project: its id, title and kind (progress, paid, canceled).
    /// </summary>
    public class StatusInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// An order (deal): the visit it came from (roistat), its client, status, sums and extra
    /// fields.
    /// </summary>
    public class OrderInfo
    {
        public string id { get; set; }
        public string name { get; set; }

        [JsonProperty("date_create")]
        public DateTime date_create_value { get; set; }

        public string status { get; set; }
        public string price { get; set; }
        public string cost { get; set; }
        public string roistat { get; set; }
        public string client_id { get; set; }
        public Dictionary<string, string> fields { get; set; }
    }

    public class ClientInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string company { get; set; }
        public string birth_date { get; set; }
    }
}
