using Newtonsoft.Json;
using System;
using System.Numerics;
using DRADELIN.Base.Common.Utils.DateTimes;

namespace DRADELIN.Services.Gelios.Dto
{
    /// <summary>
    /// Request period for the feed. Only the from and to values in Unix seconds are serialized,
    /// because the DateTime fields behind them carry JsonIgnore.
    /// </summary>
    public class GeliosPeriodDto
    {
        /// <summary>
        /// Начало запрашиваемого периода в формате UNIX-TIME (секунды)
        /// </summary>
        [JsonProperty("from")]
        public long FromSeconds => Convert.ToInt64(DateFrom.ToUnixTime().TotalSeconds);

        /// <summary>
        /// Конец запрашиваемого периода в формате UNIX-TIME (секунды)
        /// </summary>
        [JsonProperty("to")]
        public long ToSeconds => Convert.ToInt64(DateTo.ToUnixTime().TotalSeconds);

        [JsonIgnore]
        private DateTime DateFrom { get; set; }

        [JsonIgnore]
        private DateTime DateTo { get; set; }
        
        /// <summary>
        /// The dates are stored as given. No check is made that from comes before to, and the
        /// DateTime kind is passed on unchanged to ToUnixTime.
        /// </summary>
        public GeliosPeriodDto(DateTime from, DateTime to)
        {
            DateFrom = from;
            DateTo = to;
        }

    }
}
