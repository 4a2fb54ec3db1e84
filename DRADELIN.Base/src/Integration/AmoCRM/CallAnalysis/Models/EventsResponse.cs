/*
 * JSON shape of the amoCRM events list, with the events under the _embedded key. Each event has a
 * type, the entity it concerns, the id of the user who created it, a creation time in Unix
 * seconds, and value_after entries whose note id points at the call note. Processor reads only the
 * first value_after entry.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    public class EventsResponse
    {
        [Newtonsoft.Json.JsonProperty("_embedded")]
        public EventsResponseEmbedded Data { get; set; }

    }

    public class EventsResponseEmbedded
    {
        public List<Event> events { get; set; }
    }

    public class Event
    {
        public string id { get; set; }

        public string type { get; set; }

        public int entity_id { get; set; }

        public string entity_type { get; set; }

        public int created_by { get; set; }

        /// <summary>
        /// Дата и время создания события в формате unix timestamp
        /// </summary>
        public int created_at { get; set; }
        
        public List<ValueAfter> value_after { get; set; }
    }

    public class ValueAfter
    {
        public Note note { get; set; }
    }

    public class Note
    {
        public int id { get; set; }
    }
}
