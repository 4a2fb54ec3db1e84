
/*
 * Carries the shared CommonMetadata fields under a Moneta type, adding none.
 */
namespace DRADELIN.Services.PaymentServices.Acquirinq.MonetaAcquiring
{
    public class MonetaMetadata : CommonMetadata
    {
    }
}
