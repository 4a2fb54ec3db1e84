/*
 * Kinds of analytics reports, plain or by users.
 */
namespace DRADELIN.Base.Analytics
{
    public enum ReportTypes
    {
        Plain,
        Users
    }
}
