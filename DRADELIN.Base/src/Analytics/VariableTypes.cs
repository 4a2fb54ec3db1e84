/*
 * Kinds of analytics variables, from untyped values to separators.
 */
namespace DRADELIN.Base.Analytics
{
    public enum VariableTypes
    {
        Untyped,
        Value,
        Category,
        Formula,
        Aggregate,
        Metrica,
        Group,
        Separator
    }
}
