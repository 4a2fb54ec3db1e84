/*
 * Comparison signs: LargerEqual is zero, then Less and Equal.
 */
namespace MangoCalls
{
    public enum SearchSigns
    {
        LargerEqual,
        Less,
        Equal,
    }
}
