/*
 * Exception carrying an ErrorCodes value and optional text; the base gets an empty message, so
 * Message is rebuilt on each read from code, text and inner exception.
 */
using System;
using Newtonsoft.Json.Linq;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public class InteractionApiException : Exception
    {
        public ErrorCodes Code { get; }
        
        public string InnerMessage { get; }
        
        public InteractionApiException(ErrorCodes code, Exception innerException = null) : this(code, null, innerException) {}

        public InteractionApiException(ErrorCodes code, string innerMessage, Exception innerException = null) : base("", innerException)
        {
            Code = code;
            InnerMessage = innerMessage;
        }

        /// <summary>
        /// A null InnerMessage or InnerException prints as empty text here.
        /// </summary>
        public override string Message => $"Code: {Code}, Message: {InnerMessage}, Exception: {InnerException}";
    }
}
