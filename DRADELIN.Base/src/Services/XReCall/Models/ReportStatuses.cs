/*
 * Unknown is -1, so the zero default here is Created. These numbers differ from the RechkaAI
 * ReportStatuses enum of the same name.
 */
namespace DRADELIN.Base.Services.XReCall.Models
{
    public enum ReportStatuses
    {
        Unknown = -1,
        Created = 0,
        InProgress = 1,
        Failed = 2,
        Success = 3
    }
}
