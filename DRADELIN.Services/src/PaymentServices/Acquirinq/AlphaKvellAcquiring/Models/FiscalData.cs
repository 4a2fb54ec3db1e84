/*
 * Describes the fiscal receipt that the Kvell checkout serializes into fiscal_data: the items, the
 * buyer's contacts and the seller's email and tax system. Defaults fill whatever the caller leaves
 * unset: group "Main", quantity 1, full payment for a service, no VAT, and tax system "osn". The
 * VAT rate is set through NDS, which is never serialized itself but rewrites the vat_type value
 * that is sent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring.Models
{
    public class FiscalData
    {
        /// <summary>
        /// Только Main
        /// </summary>
        [JsonProperty("group")]
        public string Group { get; set; } = "Main";

        [JsonProperty("items")]
        public List<FiscalItem> Items { get; set; }

        [JsonProperty("client")]
        public Client Client { get; set; }

        [JsonProperty("company")]
        public Company Company { get; set; }
    }

    public class FiscalItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        
        /// <summary>
        /// Цена товара/услуги (в копейках)
        /// </summary>
        [JsonProperty("price")]
        public long Price { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; } = 1;

        [JsonProperty("sum")]
        public long Sum { get; set; }

        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; } = "full_payment";

        [JsonProperty("payment_object")]
        public string PaymentObject { get; set; } = "service";

        [JsonProperty("vat_type")]
        public string VatType { get; set; } = "none";

        /// <summary>
        /// Holds the rate last given to NDS. Only VatType reaches the JSON.
        /// </summary>
        private int _nds;
        [JsonIgnore]
        public int NDS
        {
            get { return _nds; }
            // Maps 5, 7, 10 and 20 to "vat5", "vat7", "vat10" and "vat20". Any other value, such
            // as 0 or 18, leaves VatType as it was, which is "none" on a new item.
            set
            {
                _nds = value;

                switch (_nds)
                {
                    case 10:
                        VatType = "vat10";
                        break;
                    case 20:
                        VatType = "vat20";
                        break;
                    case 5:
                        VatType = "vat5";
                        break;
                    case 7:
                        VatType = "vat7";
                        break;
                }
            }
        }
    }

    public class Client
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
    }

    public class Company
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Tax system code sent with the company. It defaults to "osn" unless a caller overrides
        /// it.
        /// </summary>
        [JsonProperty("sno")]
        public string sno { get; set; } = "osn";

        [JsonProperty("payment_address")]
        public string PaymentAddress { get; set; }
    }
}
