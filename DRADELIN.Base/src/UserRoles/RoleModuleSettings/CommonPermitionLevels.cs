namespace DRADELIN.Base.UserRoles.RoleModuleSettings
{
    /// <summary>
    /// Класс для описания уровней доступа для различных агрегаций действия пользователей
    /// </summary>
    public enum CommonPermitionLevels
    {
        //Нету доступа на агрегации действия
        None = 0,
        /// <summary>
        /// Wide gaps between values leave room for new levels in between while keeping the order.
        /// </summary>
        Minimal = 100,
        Limited = 5000,
        /// <summary>
        /// The name Basiс ends in a Cyrillic letter, so type it by copying the name.
        /// </summary>
        Basiс = 10000,
        Extended = 20000,
        Full = 30000,
        Super = 40000
    }
}
