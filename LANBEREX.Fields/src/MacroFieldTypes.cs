/*
 * Kinds of macro field, with Unknown set apart as -1 below the others.
 */
namespace LANBEREX.Fields
{
    public enum MacroFieldTypes
    {
        Unknown = -1,
        Usual = 0,
        Dict = 1,
        EndDict = 2,
        MultiDict = 3,
        Complex = 4
    }
}
