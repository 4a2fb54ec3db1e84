/*
 * Converts the service's status text to PaymentStatuses and decides which statuses end the polling
 * in both ProcessPayment loops.
 */
using DRADELIN.Services.PaymentServices.TinkoffE2C;

namespace DRADELIN.Services.PaymentServices.TinkoffE2C
{
    public class Utils
    {
        /// <summary>
        /// Matches exact, case-sensitive status strings; anything else, including null or lower
        /// case, yields UNKNOWN. "3DS_CHECKING" and "3DS_CHECKED" map to CHECKING_3DS and
        /// CHECKED_3DS because an enum name cannot begin with a digit.
        /// </summary>
        public static PaymentStatuses GetPaymentSatus(string statusString)
        {
            switch (statusString)
            {

                case "NEW":
                    return PaymentStatuses.NEW;
                case "CHECKING":
                    return PaymentStatuses.CHECKING;
                case "CHECKED":
                    return PaymentStatuses.CHECKED;
                case "COMPLETING":
                    return PaymentStatuses.COMPLETING;
                case "COMPLETED":
                    return PaymentStatuses.COMPLETED;
                case "REJECTED":
                    return PaymentStatuses.REJECTED;
                case "PROCESSING":
                    return PaymentStatuses.PROCESSING;
                case "UNKNOWN":
                    return PaymentStatuses.UNKNOWN;

                case "CANCELED":
                    return PaymentStatuses.CANCELED;
                case "PREAUTHORIZING":
                    return PaymentStatuses.PREAUTHORIZING;
                case "FORMSHOWED":
                    return PaymentStatuses.FORMSHOWED;
                case "AUTHORIZING":
                    return PaymentStatuses.AUTHORIZING;
                case "3DS_CHECKING":
                    return PaymentStatuses.CHECKING_3DS;
                case "3DS_CHECKED":
                    return PaymentStatuses.CHECKED_3DS;
                case "AUTH_FAIL":
                    return PaymentStatuses.AUTH_FAIL;
                case "AUTHORIZED":
                    return PaymentStatuses.AUTHORIZED;
                case "REVERSING":
                    return PaymentStatuses.REVERSING;
                case "REVERSED":
                    return PaymentStatuses.REVERSED;
                case "CONFIRMING":
                    return PaymentStatuses.CONFIRMING;
                case "CONFIRMED":
                    return PaymentStatuses.CONFIRMED;
                case "REFUNDING":
                    return PaymentStatuses.REFUNDING;
                case "PARTIAL_REFUNDED":
                    return PaymentStatuses.PARTIAL_REFUNDED;
                case "REFUNDED":
                    return PaymentStatuses.REFUNDED;

                // Unrecognised text is reported as UNKNOWN, the same value on which the polling
                // loops switch to 60-second waits.
                default:
                    return PaymentStatuses.UNKNOWN;
            }
        }

        /// <summary>
        /// Only REJECTED, COMPLETED and CONFIRMED count as finished. Any other status, CANCELED,
        /// AUTH_FAIL and REFUNDED included, keeps ProcessPayment polling until its waiting budget
        /// is used up, so adding a status here changes when those loops stop.
        /// </summary>
        public static bool IsPaymentProcessFinishedState(PaymentStatuses state)
        {
            if ((state == PaymentStatuses.REJECTED) || (state == PaymentStatuses.COMPLETED) || (state == PaymentStatuses.CONFIRMED))
            {
                return true;
            }
            return false;
        }
    }
}
