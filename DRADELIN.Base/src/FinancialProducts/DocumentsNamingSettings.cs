/*
 * Six strings, paired as main and additional variants of opening, continuation and closing, each
 * serialized under its property name.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.FinancialProducts
{
    public class DocumentsNamingSettings
    {
        /// <summary>
        /// Every value starts as string.Empty, so a key missing from the JSON leaves it empty
        /// rather than null.
        /// </summary>
        [JsonProperty(nameof(MainDocumentOpening))]
        public string MainDocumentOpening { get; set; } = string.Empty;

        [JsonProperty(nameof(AdditionalDocumentOpening))]
        public string AdditionalDocumentOpening { get; set; } = string.Empty;

        [JsonProperty(nameof(MainDocumentContinuation))]
        public string MainDocumentContinuation { get; set; } = string.Empty;

        [JsonProperty(nameof(AdditionalDocumentContinuation))]
        public string AdditionalDocumentContinuation { get; set; } = string.Empty;

        [JsonProperty(nameof(MainDocumentClosing))]
        public string MainDocumentClosing { get; set; } = string.Empty;

        [JsonProperty(nameof(AdditionalDocumentClosing))]
        public string AdditionalDocumentClosing { get; set; } = string.Empty;
    }
}
