/*
 * Newtonsoft.Json date converter whose format string can be set at construction, otherwise keeping
 * IsoDateTimeConverter's default ISO 8601 output.
 */
using Newtonsoft.Json.Converters;

namespace DRADELIN.Base.Common.Utils.Json
{
    /// <example>
    /// JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { Converters = new List<Newtonsoft.Json.JsonConverter>() { new Utils.Json.CustomDateTimeConverter() } })
    /// </example>
    public class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter() : base()
        {
        }

        public CustomDateTimeConverter(string dateTimeFormat) : base()
        {
            // Assigned after the base constructor runs, so this format replaces the ISO default
            // when dates are written and read.
            base.DateTimeFormat = dateTimeFormat;
        }
    }
}
