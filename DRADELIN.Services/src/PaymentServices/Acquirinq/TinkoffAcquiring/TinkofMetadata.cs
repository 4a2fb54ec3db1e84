
namespace DRADELIN.Services.PaymentServices.Acquirinq.TinkoffAcquiring
{
    /// <summary>
    /// Tinkoff-specific type over the shared payment metadata.
    /// </summary>
    public class TinkofMetadata : CommonMetadata
    {
    }
}
