using Newtonsoft.Json;

namespace DRADELIN.Users
{
    /// <summary>
    /// Состояния пользователей
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UserStates
    {
        /// <summary>
        /// Активный
        /// </summary>
        Active,
        /// <summary>
        /// Отключен
        /// </summary>
        Disabled
    }
}
