/*
 * Wraps a WebException and keeps its status so that the exception message reports it next to any
 * supplied text.
 */
using System;
using System.Net;

namespace DRADELIN.Services.StelsTps
{
    public class StelsServiceException : Exception
    {
        private WebExceptionStatus? Code { get; }
        private string AdditionalText { get; }

        public StelsServiceException(WebException innerException)
            : base("", innerException)
        {
            this.Code = innerException?.Status;
            this.AdditionalText = "";
        }
        public StelsServiceException(string message, WebException innerException)
            : base(message, innerException)
        {
            this.Code = innerException?.Status;
            this.AdditionalText = (message ?? "");
        }

        /// <summary>
        /// Formats as the status, a dash, then the text. With a null inner exception the status
        /// part is empty, so the message starts with " - ".
        /// </summary>
        public override string Message => $"{Code} - {AdditionalText}";

    }
}
