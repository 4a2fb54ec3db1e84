/*
 * Plain record pairing a record id with a metric scalar and a timestamp. It performs no
 * validation, so Value may be null.
 */
using System;

namespace DRADELIN.Base.Metrics.Common
{
    using DRADELIN.Base.Metrics.Contracts;

    public class SingleMetricDataItem
    {
        /// <summary>
        /// Id записи
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Значение
        /// </summary>
        public IScalar Value { get; set; }
        /// <summary>
        /// Время среза
        /// </summary>
        public DateTime ItemTime { get; set; }
    }
}
