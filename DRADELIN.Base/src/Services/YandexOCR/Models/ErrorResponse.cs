/*
 * Describes an error reply: the wrapper holds one error with gRPC and HTTP codes, a message, a
 * status and details. The lower-case properties have no JsonProperty attributes.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class ErrorResponse
    {
        public Error error { get; set; }
    }

    public class Error
    {
        public int grpcCode { get; set; }
        public int httpCode { get; set; }
        public string message { get; set; }
        public string httpStatus { get; set; }
        public List<string> details { get; set; }
    }
}
