/*
 * Period units for payments, numbered implicitly from Day = 0 up to Interval = 5.
 */
namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>Типы устанавливаемого периода</summary>
    public enum PayPeriodType
    {
        Day,
        Month,
        Hour,
        TwoWeek,
        Week,
        Interval
    }
}
