/*
 * Undefined is -1, and the rest number upward implicitly from PenyPercentsBase = 0, so inserting a
 * member shifts every later value.
 */
namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Тип расчета по равным субаннуитетам.
    /// </summary>
    public enum PaymentAccountingTypes
    {
        Undefined = -1,
        PenyPercentsBase = 0,
        PercentsPenyBase,
        PercentsBasePeny,
        OnlyPeny,
        OnlyPercents,
        OnlyBody,
        BasePercentsPeny,
        PenyPrevPercentBasePeny
    }
}
