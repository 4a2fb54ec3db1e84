/*
 * All is 0 and therefore the default, with In as 1 and Out as 2.
 */
namespace DRADELIN.Base.Sources
{
    public enum SourceDirection
    {
        All = 0,
        In = 1,
        Out = 2,
    }
}
