using System.Web;
using Newtonsoft.Json;

namespace DRADELIN.Users
{
    /// <summary>
    /// Роли пользователей системы
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UserRoles
    {
        /// <summary>
        /// Не указана
        /// </summary>
        None,
        /// <summary>
        /// Администратор системы
        /// </summary>
        Admin,
        /// <summary>
        /// Менеджер системы
        /// </summary>
        Manager,
        /// <summary>
        /// Сотрудник безопасности
        /// </summary>
        Security

    }
}
