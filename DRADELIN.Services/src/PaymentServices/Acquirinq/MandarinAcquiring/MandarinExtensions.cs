/*
 * Converts Mandarin enum values to the strings that appear in notifications: object types
 * "transaction" and "card_binding", and statuses "success", "payout-only" and "failed".
 */
using DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring
{
    public static class MandarinExtensions
    {
        public static string ToStringRepresentation(this ResponseObjectType responseObjectType)
        {
            // Any ResponseObjectType without a case below yields an empty string.
            string exit = "";
            switch (responseObjectType)
            {
                case ResponseObjectType.Transaction:
                    {
                        exit = "transaction";
                        break;
                    }
                case ResponseObjectType.CardBinding:
                    {
                        exit = "card_binding";
                        break;
                    }
            }
            return exit;
        }

        public static string ToStringRepresentation(this ResponseStatus responseStatus)
        {
            // Any ResponseStatus without a case below yields an empty string.
            string exit = "";
            switch (responseStatus)
            {
                case ResponseStatus.Success:
                    {
                        exit = "success";
                        break;
                    }
                case ResponseStatus.PayoutOnly:
                    {
                        exit = "payout-only";
                        break;
                    }
                case ResponseStatus.Failed:
                    {
                        exit = "failed";
                        break;
                    }
            }
            return exit;
        }
    }
}
