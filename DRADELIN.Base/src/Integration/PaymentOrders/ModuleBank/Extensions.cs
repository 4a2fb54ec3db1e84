/*
 * Maps ModuleBankPaymentStates two ways: to its member name as text, and to the application's
 * PaymentOrderStates. ProcessPostback compares incoming callback statuses against the text form.
 * It then writes the PaymentOrderStates form onto the stored payment order.
 */
using System;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank
{
    public static class Extensions
    {
        /// <summary>
        /// Each listed state returns exactly its member name, so the result equals nameof of that
        /// state and matches the strings used in the request and callback models. A state without a
        /// case, such as Error, returns an empty string.
        /// </summary>
        public static String ToStringRepresentation(this ModuleBankPaymentStates instance)
        {
            String value = "";
            switch (instance)
            {
                case ModuleBankPaymentStates.SendToBank:
                    value = "SendToBank";
                    break;
                case ModuleBankPaymentStates.Executed:
                    value = "Executed";
                    break;
                case ModuleBankPaymentStates.RejectByBank:
                    value = "RejectByBank";
                    break;
                case ModuleBankPaymentStates.Canceled:
                    value = "Canceled";
                    break;
                case ModuleBankPaymentStates.Received:
                    value = "Received";
                    break;
                case ModuleBankPaymentStates.PayReceived:
                    value = "PayReceived";
                    break;
                case ModuleBankPaymentStates.ClarifyRequiredOutcome:
                    value = "ClarifyRequiredOutcome";
                    break;
            }
            return value;
        }

        public static PaymentOrderStates ToPaymentOrderStatus(this ModuleBankPaymentStates instance)
        {
            // Starts at Success, so any state without a case, such as Executed or Received, maps
            // to Success; PayReceived sets the same value explicitly.
            PaymentOrderStates value = PaymentOrderStates.Success;
            switch (instance)
            {
                case ModuleBankPaymentStates.SendToBank:
                    value = PaymentOrderStates.InProgress;
                    break;
                case ModuleBankPaymentStates.PayReceived:
                    value = PaymentOrderStates.Success;
                    break;
                case ModuleBankPaymentStates.Canceled:
                    value = PaymentOrderStates.Cancelled;
                    break;
                case ModuleBankPaymentStates.RejectByBank:
                    value = PaymentOrderStates.Failed;
                    break;
                case ModuleBankPaymentStates.ClarifyRequiredOutcome:
                    value = PaymentOrderStates.ClarifyRequired;
                    break;
                case ModuleBankPaymentStates.Error:
                    value = PaymentOrderStates.Error;
                    break;
            }
            return value;
        }
    }
}
