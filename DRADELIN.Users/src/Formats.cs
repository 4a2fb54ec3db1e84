/*
 * Supplies the JSON settings for stored client details: invariant culture, dates written as
 * day.month.year with time to the second, and .NET type names recorded for every object.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace DRADELIN.Users
{
    public class Formats
    {
        static public JsonSerializerSettings GetJSONSettings()
        { 
            JsonSerializerSettings ret = new JsonSerializerSettings();
            ret.Culture = CultureInfo.InvariantCulture;
            ret.DateFormatString = "dd.MM.yyyy HH:mm:ss";
            ret.TypeNameHandling = TypeNameHandling.Objects;
            return ret;
        }

    }
}
