
/*
 * Carries the shared CommonMetadata fields under a CloudPayments type, adding none.
 */
namespace DRADELIN.Services.PaymentServices.Acquirinq.CloudpaymentAcquirinq
{
    public class CloudpaymentMetadata : CommonMetadata
    {
    }
}
