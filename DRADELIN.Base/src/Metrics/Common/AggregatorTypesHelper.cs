/*
 * Maps each aggregator type to its Russian label for the base view, so that Avg, for example,
 * gives "Среднее значение".
 */
namespace DRADELIN.Base.Metrics.Common
{
    public static class AggregatorTypesHelper
    {
        public static string ToBaseViewRepresentation(this AggregatorTypes aType)
        {
            switch (aType)
            {
                case AggregatorTypes.Count:
                    return "Количество";
                case AggregatorTypes.Sum:
                    return "Сумма";
                case AggregatorTypes.Avg:
                    return "Среднее значение";
                case AggregatorTypes.Min:
                    return "Минимальное значение";
                case AggregatorTypes.Max:
                    return "Максимальное значение";
                case AggregatorTypes.SQL:
                    return "Произвольное выражение";
                // Any value not listed, such as an integer cast to the enum, yields an empty
                // string instead of throwing.
                default:
                    return string.Empty;
            }
        }
    }
}
