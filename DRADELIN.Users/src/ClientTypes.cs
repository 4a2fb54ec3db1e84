using System.Web;
using Newtonsoft.Json;

namespace DRADELIN.Users
{
    /// <summary>
    /// Типы клиентов
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ClientTypes
    {
        /// <summary>
        /// Не указано
        /// </summary>
        None,
        /// <summary>
        /// Юридическое лицо
        /// </summary>
        Legal,
        /// <summary>
        /// Физическое лицо
        /// </summary>
        Person

    }
}
