namespace DRADELIN.Base.Acts
{
    /// <summary>
    /// Статугы автоматической проверки необходимости очистки данных в акте
    /// </summary>
    public enum AutoCleanStatus
    {
        /// <summary>
        /// Неопределено
        /// </summary>
        Unknown = -1,
        
        /// <summary>
        /// Очищен
        /// </summary>
        Clean = 0,

        /// <summary>
        /// Грязный
        /// </summary>
        Dirty = 1,
    }
}
