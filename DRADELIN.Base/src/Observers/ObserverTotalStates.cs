namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// Обобщенное состояние видимости
    /// </summary>
    public enum ObserverTotalStates
    {
        /// <summary>
        /// None is 0, so the summary states start at AllOn = 1.
        /// </summary>
        None,
        /// <summary>
        /// Все видны
        /// </summary>
        AllOn,
        /// <summary>
        /// Все выключены
        /// </summary>
        AllOff,
        /// <summary>
        /// Все не определены
        /// </summary>
        AllUnknown,
        /// <summary>
        /// По разному
        /// </summary>
        Different,
        /// <summary>
        /// Не выходят на связь более восьми часов
        /// </summary>
        OffMoreThan8H,
        /// <summary>
        /// Не выходят на связь более суток
        /// </summary>
        OffMoreThan24H
    }
}
