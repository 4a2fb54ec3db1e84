/*
 * Turns ProjectType.EProkat or XLombard into matching text; any other value gives an empty string.
 */
namespace DRADELIN.Base.Strategy
{
    public static class StrategyExt
    {
        public static string ToBaseViewRepresentation(this ProjectType ints)
            => ints == ProjectType.EProkat ? "EProkat" :
            ints == ProjectType.XLombard ? "XLombard" : "";
    }

}
