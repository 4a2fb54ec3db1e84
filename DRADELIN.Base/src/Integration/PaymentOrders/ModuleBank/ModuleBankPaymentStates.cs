/*
 * Numbered explicitly from Error = -1 to 6. SendToBank is 0, so an unset field defaults to it.
 */
namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank
{
    public enum ModuleBankPaymentStates
    {
        Error = -1,
        SendToBank = 0,
        Executed = 1,
        RejectByBank = 2,
        Canceled = 3,
        Received = 4,
        PayReceived = 5,
        ClarifyRequiredOutcome = 6
    }
}
