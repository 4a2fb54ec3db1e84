/*
 * Holds the shapes of the JSON replies from the Avtoteka service, which Service reads with
 * Json.NET. Response wraps either a result (a preview or a report) or an error, and TokenResponse
 * holds the token reply.
 */
using System.Collections.Generic;

namespace DRADELIN.Services.Avtoteka.Models
{
    public class ErrorResult
    {
        public string error { get; set; }
        public string error_description { get; set; }
        public long code { get; set; }
        /// <summary>
        /// Per-field error details; Service adds each key and value to the exception text.
        /// </summary>
        public Dictionary<string, string> fields { get; set; }
        public string message { get; set; }
    }

    public class PreviewResult
    {
        public PreviewData data { get; set; }
        /// <summary>
        /// Service treats a value above zero as a usable preview and polls the service by it.
        /// </summary>
        public long previewId { get; set; }
        public string regNumber { get; set; }
        public string status { get; set; }
        public string vin { get; set; }
    }
    public class PreviewData
    {
        public string brand { get; set; }
        public string model { get; set; }
        public bool sellByProSeller { get; set; }
        /// <summary>
        /// Nullable, so a reply without a year leaves null instead of 0.
        /// </summary>
        public long? year { get; set; }
    }
    public class ReportResult
    {
        public long reportId { get; set; }
        public string pdfLink { get; set; }
        public string status { get; set; }
        public string webLink { get; set; }
    }
    public class ReportResultData
    {

    }
    public class TokenResponse
    {
        public string access_token { get; set; }
        public long expires_in { get; set; }
        public string token_type { get; set; }
    }

    public class Response
    {
        public ResponseResult result { get; set; }
        public ErrorResult error { get; set; }
    }
    public class ResponseResult
    {
        public PreviewResult preview { get; set; }
        public ReportResult report { get; set; }
    }

}
