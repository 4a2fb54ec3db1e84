namespace DRADELIN.Base.Classes
{
	/// <summary>
	/// Пол
	/// </summary>
    public enum Gender
    {
        /// <summary>
        /// Неизвестный
        /// </summary>
        Unknown,

        /// <summary>
        /// Мужской
        /// </summary>
        Male,

        /// <summary>
        /// Женский
        /// </summary>
        Female
    }
}
