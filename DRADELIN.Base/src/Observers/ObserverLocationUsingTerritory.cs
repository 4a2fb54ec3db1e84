namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// The underlying type is long, so casts to and from the stored value must use long.
    /// </summary>
    public enum ObserverLocationUsingTerritory : long
    {
        /// <summary>
        /// Неуместно
        /// </summary>
        Inappropriate = 0,

        /// <summary>
        /// Вне зоны, но здесь был
        /// </summary>
        LastTimeOutside = 1,

        /// <summary>
        /// Был здесь
        /// </summary>
        LastTimeInside = 2,

        /// <summary>
        /// Вне зоны
        /// </summary>
        Outside = 3,

        /// <summary>
        /// В зоне
        /// </summary>
        Inside = 4,

        /// <summary>
        /// Тревога маяка
        /// </summary>
        SigmaAlert = 5,

        /// <summary>
        /// Повторные тревоги маяка
        /// </summary>
        MultySigmaAlert = 6,

        /// <summary>
        /// Повторные выезды за зону
        /// </summary>
        MultyOutsideUsingTerritory = 7
    }
}
