/*
 * Plain data holder pairing an arbitrary object with a message, a timestamp, an optional boolean
 * result and elapsed seconds.
 */
using System;

namespace DRADELIN.Base.Telephony
{
    public class CacheLog
    {
        public object OriginalObject { get; set; }

        public DateTime AddTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        public string Message { get; set; } = "";

        public bool? MethodResult { get; set; }

        public double TotalSeconds { get; set; }
    }
}
