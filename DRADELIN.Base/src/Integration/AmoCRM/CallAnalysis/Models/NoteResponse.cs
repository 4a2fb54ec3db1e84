namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models
{
    /// <summary>
    /// A single note; for call notes params carries the recording details.
    /// </summary>
    public class NoteResponse
    {
        public int id { get; set; }

        public int responsible_user_id { get; set; }

        /// <summary>
        /// The JSON key "params" is mapped onto this property.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("params")]
        public NoteResponseParams parameters { get; set; }
    }

    /// <summary>
    /// Call details of a note; a missing or empty link means no recording and the call is skipped.
    /// </summary>
    public class NoteResponseParams
    {
        /// <summary>
        /// Длительность звонка в секундах
        /// </summary>
        public int duration { get; set; }

        public string source { get; set; }

        /// <summary>
        /// Ссылка на файл записи разговора
        /// </summary>
        public string link { get; set; }

        /// <summary>
        /// Phone number as returned by amoCRM, normalised before client lookup.
        /// </summary>
        public string phone { get; set; }

        public string call_result { get; set; }

        /// <summary>
        /// Код статуса звонка
        /// </summary>
        public int call_status { get; set; }
    }
}
