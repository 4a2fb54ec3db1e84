/*
 * Undefined is 0 and the default, and the other statuses are numbered 1 to 4 with their names kept
 * as spelled.
 */
namespace DRADELIN.Base.Telephony
{
    public enum MissedCallStatuses
    {
        Undefined = 0,
        WithotRecall = 1,
        CientRecall = 2,
        FastManagerRecall = 3,
        LongestManagerRecall = 4
    }
}
