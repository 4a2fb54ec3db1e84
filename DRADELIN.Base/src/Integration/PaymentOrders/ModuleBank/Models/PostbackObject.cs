/*
 * Shape of the callback the bank posts to ProcessPostback: the company's INN and KPP and one
 * operation. ProcessPostback reads only Operation.Id, to find the order by external id, and
 * Operation.Status, compared with the state names.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class PostbackObject
    {
        [JsonProperty("companyInn")]
        public string CompanyInn { get; set; }

        [JsonProperty("companyKpp")]
        public string CompanyKpp { get; set; }

        [JsonProperty("operation")]
        public Operation Operation { get; set; }
    }

    public class Operation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("companyId")]
        public string CompanyId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
