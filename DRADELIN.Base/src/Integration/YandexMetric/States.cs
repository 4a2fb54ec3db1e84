/*
 * Four implicit states, where IN_PROGRESS is 0 and so is the default.
 */
namespace DRADELIN.Base.Integration.YandexMetric
{
    public enum States
    {
        IN_PROGRESS,
        PAID,
        CANCELLED,
        SPAM
    }
}
