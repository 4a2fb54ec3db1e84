
/*
 * Carries the shared CommonMetadata fields under a Mandarin type, adding none.
 */
namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring
{
    public class MandarinMetadata : CommonMetadata
    {
    }
}
