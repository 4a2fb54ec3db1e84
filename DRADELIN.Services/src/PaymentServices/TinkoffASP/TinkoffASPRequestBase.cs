
namespace DRADELIN.Services.PaymentServices.TinkoffASP
{
    /// <summary>
    /// Base of the requests to the Tinkoff acquiring API (ChargeRequest, InitSessionRequest ...).
    /// </summary>
    public class TinkoffASPRequest
    {
    }

    /// <summary>
    /// The receipt attached to an initialised or cancelled payment.
    /// </summary>
    public class ReceiptObject
    {
    }
}
