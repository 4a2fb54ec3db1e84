/*
 * Converts TBank payment statuses to the text the bank sends and to the shared PaymentOrderStates.
 * ProcessPostback compares incoming status strings against ToStringRepresentation, so those
 * strings must match the bank's values exactly.
 */
namespace DRADELIN.Base.Integration.PaymentOrders.TBank
{
    public static class Extensions
    {
        public static string ToStringRepresentation(this TBankPaymentStatuses instance)
        {
            // ERROR has no case here, so it returns the empty string.
            var result = "";

            switch (instance)
            {
                case TBankPaymentStatuses.IN_PROGRESS:
                    result = "IN_PROGRESS";
                    break;
                case TBankPaymentStatuses.EXECUTED:
                    result = "EXECUTED";
                    break;
                case TBankPaymentStatuses.CANCELLED:
                    result = "CANCELLED";
                    break;
                case TBankPaymentStatuses.FAILED:
                    result = "FAILED";
                    break;
            }

            return result;
        }

        public static PaymentOrderStates ToPaymentOrderStatus(this TBankPaymentStatuses instance)
        {
            // Values without a case keep the Success default. ERROR, unlike in
            // ToStringRepresentation, is mapped explicitly, to Error.
            var result = PaymentOrderStates.Success;

            switch (instance)
            {
                case TBankPaymentStatuses.IN_PROGRESS:
                    result = PaymentOrderStates.InProgress;
                    break;
                case TBankPaymentStatuses.EXECUTED:
                    result = PaymentOrderStates.Success;
                    break;
                case TBankPaymentStatuses.CANCELLED:
                    result = PaymentOrderStates.Cancelled;
                    break;
                case TBankPaymentStatuses.FAILED:
                    result = PaymentOrderStates.Failed;
                    break;
                case TBankPaymentStatuses.ERROR:
                    result = PaymentOrderStates.Error;
                    break;
            }

            return result;
        }
    }
}
