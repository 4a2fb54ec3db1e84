
/*
 * Turns a regular payment-request period into its display text.
 */
namespace DRADELIN.Base.PaymentRequests
{
    public static class PaymentRequestExtension
    {
        public static string ToBaseViewRepresentation(this PaymentRequestRegularType requestType)
        {
            switch(requestType)
            {
                case PaymentRequestRegularType.None: return "Неизвестно";
                case PaymentRequestRegularType.Month: return "Ежемесячно";
                case PaymentRequestRegularType.Week: return "Еженедельно";
                case PaymentRequestRegularType.Day: return "Ежедневно";
                // A value with no case above, such as an undefined cast integer, gives an empty
                // string instead of an exception.
                default: return string.Empty;
            }
        }
    }
}
