/*
 * Body of one note sent to amoCRM: a note type plus a params object, serialized under the key
 * params, that holds a service name and the text.
 */
namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    public class NoteRequest
    {
        public string note_type { get; set; }

        [Newtonsoft.Json.JsonProperty("params")]
        public NoteRequestParams NoteRequestParams { get; set; }
    }

    public class NoteRequestParams
    {
        public string service { get; set; }

        public string text { get; set; }
    }
}
