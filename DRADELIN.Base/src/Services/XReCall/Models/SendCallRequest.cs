/*
 * JSON contracts, serialized with Newtonsoft.Json, for sending a call and reading back its
 * processed task. SendCallRequest goes out with a call URL, query key and tag, and
 * SendCallResponse returns a status, task id and message. TaskData carries the call's identifiers
 * plus its report fields. Property names often differ from the wire keys, so the JsonProperty
 * attribute on each member decides the JSON shape.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DRADELIN.Base.Services.XReCall.Models
{
    public class SendCallResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("task_id")]
        public string TaskId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
    /// <summary>
    /// PromptID is written under the key query_key, not under a key taken from its own name, so
    /// renaming the property leaves the JSON unchanged.
    /// </summary>
    public class SendCallRequest
    {
        [JsonProperty("call_url")]
        public string CallUrl { get; set; }

        [JsonProperty("query_key")]
        public string PromptID { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; }
    }
    /// <summary>
    /// Mixes snake_case keys with Russian-labelled report keys at the same level. The int fields
    /// stay 0 when their key is absent, and Newtonsoft throws if a value is present but can't
    /// convert to an int, for example a text score.
    /// </summary>
    public class TaskData
    {
        [JsonProperty("task_id")]
        public string TaskId { get; set; }

        [JsonProperty("call_url")]
        public string CallUrl { get; set; }

        [JsonProperty("query_key")]
        public string PromptID { get; set; }

        [JsonProperty("report_status")]
        public int ReportStatus { get; set; }

        [JsonProperty("transcript")]
        public string Transcript { get; set; }

        /// <summary>
        /// Because the values are typed as object, nested JSON objects and arrays arrive as
        /// Newtonsoft JToken instances, which callers must cast or query.
        /// </summary>
        [JsonProperty("call_report")]
        public Dictionary<string, object> CallReport { get; set; }

        /// <summary>
        /// From here down, the C# property name is only a local label. The Russian JsonProperty
        /// string is the key actually matched during deserialization, and Newtonsoft falls back to
        /// a case-insensitive match by default.
        /// </summary>
        [JsonProperty("Итог разговора")]
        public string call_result { get; set; }

        [JsonProperty("Подробное резюме разговора")]
        public string call_resume { get; set; }

        [JsonProperty("Следующий шаг")]
        public string next_step { get; set; }

        [JsonProperty("Вероятность продажи")]
        public int sale_probability_percent { get; set; }

        [JsonProperty("Объяснение оценки")]
        public string sale_probability_summary { get; set; }

        [JsonProperty("Как продать?")]
        public string how_to_sell { get; set; }

        [JsonProperty("ЛПР?")]
        public string LPR { get; set; }

        [JsonProperty("Факты")]
        public string facts { get; set; }

        [JsonProperty("Потребности")]
        public string needs { get; set; }

        [JsonProperty("Боли")]
        public string pains { get; set; }

        [JsonProperty("Возражения")]
        public string objections { get; set; }

        [JsonProperty("Предложение соответствует потребностям")]
        public string correct { get; set; }

        [JsonProperty("Потребности закрыли")]
        public string needs_closed { get; set; }

        [JsonProperty("Потребности НЕ закрыли")]
        public string needs_not_closed { get; set; }

        [JsonProperty("Как улучшить")]
        public string how_to_improve { get; set; }

        [JsonProperty("Установление контакта")]
        public int contact_establishment_percent { get; set; }

        [JsonProperty("Объяснение (Установление контакта)")]
        public string contact_establishment_summary { get; set; }

        [JsonProperty("Выявление потребностей")]
        public int needs_identification_percent { get; set; }

        [JsonProperty("Объяснение (Выявление потребностей)")]
        public string needs_identification_summary { get; set; }

        [JsonProperty("Усиление боли")]
        public int pain_amplification_percent { get; set; }

        [JsonProperty("Объяснение (Усиление болей)")]
        public string pain_amplification_summary { get; set; }

        [JsonProperty("Отработка возражений")]
        public int objection_handling_percent { get; set; }

        [JsonProperty("Объяснение (Отработка возражений)")]
        public string objection_handling_summary { get; set; }

        [JsonProperty("Наличие конфликта")]
        public string has_conflict { get; set; }

        [JsonProperty("Вероятность конфликта")]
        public int conflict_probability_percent { get; set; }

        [JsonProperty("Объяснение вероятности конфликта")]
        public string conflict_probability_summary { get; set; }

        [JsonProperty("Презентация %")]
        public int presentation_percent { get; set; }

        [JsonProperty("Объяснение оценки (Презентация)")]
        public string presentation_summary { get; set; }

        [JsonProperty("Кто лидер?")]
        public string who_is_leader { get; set; }

        [JsonProperty("Лидер, почему")]
        public string why_leader { get; set; }
        /// <summary>
        /// A plain string read from the error key. It is separate from GetTaskResponse.Message and
        /// from the numeric status.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
    }
    /// <summary>
    /// Gives the facts and analyse sections as untyped dictionaries. TaskData.CallReport binds
    /// call_report to a bare dictionary instead of this class, so in that case the two keys appear
    /// only as dictionary entries.
    /// </summary>
    public class CallReport
    {
        [JsonProperty("facts")]
        public Dictionary<string, object> Facts { get; set; }

        [JsonProperty("analyse")]
        public Dictionary<string, object> Analyse { get; set; }
    }
}
