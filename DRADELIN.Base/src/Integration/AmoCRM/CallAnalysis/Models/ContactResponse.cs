/*
 * JSON shape of an amoCRM contact: id, name and custom field values. Newtonsoft maps
 * custom_fields_values onto values, and each field carries a code and a list of string values.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    public class ContactResponse
    {
        public int id { get; set; }

        public string name { get; set; }

        [Newtonsoft.Json.JsonProperty("custom_fields_values")]
        public List<ContactInfo> values { get; set; }
    }

    public class ContactInfo
    {
        public string field_code { get; set; }

        public List<ContactInfoValue> values { get; set; }
    }

    public class ContactInfoValue
    {
        public string value { get; set; }
    }
}
