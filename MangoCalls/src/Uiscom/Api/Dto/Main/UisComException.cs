/*
 * Exception that requires a non-null CommonError; its Message is built from the error's code and
 * message on each read.
 */
namespace MangoCalls.Uiscom.Api.Dto.Main
{
    using System;

    public class UisComException : Exception
    {
        private CommonError Error { get; }

        public UisComException(CommonError error)
        {
            Error = error ?? throw new ArgumentNullException();
        }

        public override string Message => $"UISCom error: Code: {Error.Code}, Message: {Error.Message}";
    }
}
