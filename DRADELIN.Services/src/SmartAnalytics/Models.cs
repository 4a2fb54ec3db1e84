using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Services.SmartAnalytics
{
    // The records exchanged with SmartAnalytics; the JSON names are the service's (snake_case).

    /// <summary>
    /// A deal of the account: the request it stands for (OuterId), its client and contact, its
    /// pipeline and status, the visit marks (utm, Metrika client id), sum, products and custom
    /// fields. Lead and Deal are its two kinds.
    /// </summary>
    public class Contract : IContract
    {
        [JsonProperty("outer_id")]
        public string OuterId { get; set; }

        [JsonIgnore]
        public long ClientId { get; set; }

        [JsonProperty("contact_id")]
        public string ContactId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pipeline_id")]
        public string PipelineId { get; set; }

        [JsonProperty("status_id")]
        public string StatusId { get; set; }

        [JsonProperty("manager_id")]
        public string ManagerId { get; set; }

        [JsonProperty("utm_campaign")]
        public string UtmCampaign { get; set; }

        [JsonProperty("utm_content")]
        public string UtmContent { get; set; }

        [JsonProperty("utm_medium")]
        public string UtmMedium { get; set; }

        [JsonProperty("utm_source")]
        public string UtmSource { get; set; }

        [JsonProperty("utm_term")]
        public string UtmTerm { get; set; }

        [JsonProperty("metrika_cid")]
        public string MetrikaCID { get; set; }

        [JsonProperty("smart_visitor_id")]
        public string SmartVisitorId { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("products")]
        public List<Product> Products { get; set; }

        [JsonProperty("custom_fields")]
        public List<CustomFieldRequest> CustomFields { get; set; }

        /// <summary>Unix time, seconds.</summary>
        [JsonProperty("created")]
        public long Created { get; set; }

        /// <summary>Unix time, seconds.</summary>
        [JsonProperty("last_modified")]
        public long LastModified { get; set; }

        [JsonProperty("customer_email")]
        public string CustomerEmail { get; set; }

        [JsonProperty("customer_phone")]
        public string CustomerPhone { get; set; }
    }

    /// <summary>A lead (a deal not yet closed), kept under "leads".</summary>
    public class Lead : Contract
    {
    }

    /// <summary>A deal, kept under "deals".</summary>
    public class Deal : Contract
    {
    }

    /// <summary>
    /// A contact (the client) deals point to; ClientId is the program's own client id, used only
    /// to match contacts to deals.
    /// </summary>
    public class Contact
    {
        [JsonProperty("id")]
        public string ContactId { get; set; }

        [JsonIgnore]
        public long ClientId { get; set; }

        [JsonProperty("full_name")]
        public string FullName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
    }

    /// <summary>A product line of a deal.</summary>
    public class Product
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("custom_field_1")]
        public string CustomField1 { get; set; }

        [JsonProperty("custom_field_2")]
        public string CustomField2 { get; set; }

        [JsonProperty("custom_field_3")]
        public string CustomField3 { get; set; }

        [JsonProperty("custom_field_4")]
        public string CustomField4 { get; set; }

        [JsonProperty("custom_field_5")]
        public string CustomField5 { get; set; }
    }

    /// <summary>The sales pipeline deals are put in.</summary>
    public class Pipeline
    {
        [JsonProperty("id")]
        public string PipelineId { get; set; }
    }

    /// <summary>
    /// A deal status of the pipeline: its title, marker (the kind of outcome, see StatusMarker)
    /// and place in the pipeline.
    /// </summary>
    public class Status
    {
        [JsonProperty("id")]
        public string StatusId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("marker")]
        public string Marker { get; set; }

        [JsonProperty("position")]
        public int Position { get; set; }
    }

    /// <summary>A custom field of the deals: its id, name and value type ("str", ...).</summary>
    public class CustomFieldCreation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("field_type")]
        public string FieldType { get; set; }
    }
}
