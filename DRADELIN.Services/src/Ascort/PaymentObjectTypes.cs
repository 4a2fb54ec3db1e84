/*
 * Payment kinds with fixed integer values, so stored numbers keep their meaning.
 */
namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Вид платежа
    /// </summary>
    public enum PaymentObjectTypes
    {
        StandartPayemnt = 0,
        FullPayment = 1,
        EarlyFullPayment = 2
    }
}
