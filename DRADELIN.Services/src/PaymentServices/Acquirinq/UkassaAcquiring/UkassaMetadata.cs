
namespace DRADELIN.Services.PaymentServices.Acquirinq.UkassaAcquiring
{
    /// <summary>
    /// Ukassa-specific type over the shared payment metadata.
    /// </summary>
    public class UkassaMetadata : CommonMetadata
    {
    }
}
