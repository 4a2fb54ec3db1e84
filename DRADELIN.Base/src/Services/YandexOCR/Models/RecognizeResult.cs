/*
 * Defines the request and response shapes for text recognition, with JSON keys bound through
 * Newtonsoft attributes. A request carries a MIME type, language codes, a model name and the
 * content. The response nests Result, then TextAnnotation, then Blocks of Lines, whose
 * Alternatives hold Words, and each level has its own BoundingBox. Entities give named fields next
 * to FullText, and Passport reads only Entities.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class Block
    {
        [JsonProperty("bounding_box")]
        public BoundingBox BoundingBox { get; set; }

        [JsonProperty("lines")]
        public List<Line> Lines { get; set; }

        [JsonProperty("languages")]
        public List<LanguageObject> Languages { get; set; }
    }

    public class LanguageObject
    {
        [JsonProperty("language_code")]
        public string LanguageCode { get; set; }
    }

    public class Line
    {
        [JsonProperty("bounding_box")]
        public BoundingBox BoundingBox { get; set; }

        [JsonProperty("alternatives")]
        public List<AlternativeResult> Alternatives { get; set; }
    }

    public class RecognizeRequest
    {
        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("languageCodes")]
        public List<string> LanguageCodes { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        /// <summary>
        /// Content is a string, so the caller has to turn binary file data into text before
        /// assigning it.
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }
    }

    public class RecognizeResponse
    {
        [JsonProperty("result")]
        public Result Result { get; set; }
    }

    public class Result
    {
        /// <summary>
        /// Error sits beside TextAnnotation in the same Result, so one result can be read for
        /// either outcome.
        /// </summary>
        [JsonProperty("error")]
        public ResultError Error { get; set; }

        [JsonProperty("textAnnotation")]
        public TextAnnotation TextAnnotation { get; set; }

        /// <summary>
        /// Page is a plain int, so a reply without this key gives 0.
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; }
    }

    public class ResultError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class TextAnnotation
    {
        /// <summary>
        /// Width and Height are nullable, so a missing key deserializes as null rather than as
        /// zero.
        /// </summary>
        [JsonProperty("width")]
        public long? Width { get; set; }

        [JsonProperty("height")]
        public long? Height { get; set; }

        [JsonProperty("blocks")]
        public List<Block> Blocks { get; set; }

        /// <summary>
        /// Passport.FillFromResponse searches this list by Name. That method handles a null or
        /// empty list by setting no fields.
        /// </summary>
        [JsonProperty("entities")]
        public List<Entity> Entities { get; set; }

        [JsonProperty("fullText")]
        public string FullText { get; set; }
    }
}
