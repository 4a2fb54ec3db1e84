/*
 * Scales for manager agreement and supervisor rating; None means unset.
 */
namespace DRADELIN.Base.CallAnalysis.Estimation
{
    public enum EstimationManager
    {
        None = -1,
        Agree = 0,
        Disagree = 1
    }

    public enum EstimationRop
    {
        None = -1,
        Bad = 0,
        Normal = 1,
        Great = 2,
    }
}
