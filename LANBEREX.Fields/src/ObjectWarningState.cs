/*
 * Three warning levels for an object, from Normal at 0 to Danger at 2.
 */
namespace LANBEREX.Fields
{
    public enum ObjectWarningState
    {
        Normal = 0,
        Warning = 1,
        Danger = 2
    }
}
