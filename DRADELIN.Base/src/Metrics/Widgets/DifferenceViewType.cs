/*
 * Three view modes numbered from 1, so the default 0 matches none.
 */
namespace DRADELIN.Base.Metrics.Widgets
{
    public enum DifferenceViewType
    {
        SimpleValue = 1,
        DifferenceValue = 2,
        DifferencePercent = 3,
    }
}
