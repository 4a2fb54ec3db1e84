/*
 * JSON shape of a lead's links under _embedded; each link gives the target entity's type and id,
 * and Processor uses it to reach a linked contact.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    public class LeadLinksResponse
    {
        [Newtonsoft.Json.JsonProperty("_embedded")]
        public LeadLinksData data { get; set; }
    }

    public class LeadLinksData
    {
        public List<Link> links { get; set; }
    }

    public class Link
    {
        public int to_entity_id { get; set; }

        public string to_entity_type { get; set; }
    }
}
