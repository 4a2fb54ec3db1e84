/*
 * Groups events into four coarse kinds, numbered explicitly from 0 to 3.
 */
namespace DRADELIN.Base.Events
{
    /// <summary>Обобщённый тип события</summary>
    public enum AggregatedEventType
    {
        Message = 0,
        Call = 1,
        Warning = 2,
        Change = 3
    }
}
