/*
 * Plain settings for one aggregation: the aggregator type, the key aggregated on, and a free-form
 * SQL function string.
 */
namespace DRADELIN.Base.Metrics.Common
{
    public class ScalarData
    {
        /// <summary>
        /// Тип агригатора
        /// </summary>
        public AggregatorTypes AggregatorType { get; set; }
        /// <summary>
        /// Ключ агригации
        /// </summary>
        public string AggregationKey { get; set; }
        public string SqlFunction { get; set; }
    }
}
