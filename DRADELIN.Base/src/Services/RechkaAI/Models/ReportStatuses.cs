/*
 * Unknown is -1, so the zero default of this enum is InProgress and not Unknown.
 */
namespace DRADELIN.Base.Services.RechkaAI.Models
{
    public enum ReportStatuses
    {
        Unknown = -1,
        InProgress = 0,
        Done = 1,
        Failed = 2
    }
}
