/*
 * Holds the date format and the Json.NET settings built from it, which the field classes use for
 * every conversion.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LANBEREX.Fields
{
    public class Config
    {
        public static string DefaultTimeFormat = "dd.MM.yyyy HH:mm:ss";
        public static JsonSerializerSettings JsonDateFormatSettings = new JsonSerializerSettings()
        {
            DateFormatString = DefaultTimeFormat
        };
    }
}
