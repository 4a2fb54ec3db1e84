/*
 * Values are explicit and non-contiguous: None is 0, MoreIsGood is 2 and MoreIsBad is -1.
 */
namespace DRADELIN.Base.Metrics.Widgets
{
    public enum DifferenceDetailedType
    {
        None = 0,
        MoreIsGood = 2,
        MoreIsBad = -1
    }
}
