/*
 * Provides one shared Json.NET settings object, built on first access, for invariant-culture
 * serialization.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace RennoLio
{
  public class Formats
  {
    protected static JsonSerializerSettings _jsonSettings = null;
    public static JsonSerializerSettings JSONSettings
    {
      get 
      {
        if (_jsonSettings == null)
        {
          // Auto type handling writes $type only where a value's runtime type differs from its
          // declared type.
          _jsonSettings = new JsonSerializerSettings
          {
            Culture = CultureInfo.InvariantCulture,
            DateFormatString = "dd.MM.yyyy HH:mm:ss",
            TypeNameHandling = TypeNameHandling.Auto
          };
        }
        return _jsonSettings;
      }
    }  
  }
}
