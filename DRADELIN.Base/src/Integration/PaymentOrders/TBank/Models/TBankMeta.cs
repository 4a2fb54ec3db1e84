/*
 * Adds nothing to PaymentOrderMeta; it gives the status callback's meta field a type of its own.
 */
namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class TBankMeta: PaymentOrderMeta
    {
    }
}
