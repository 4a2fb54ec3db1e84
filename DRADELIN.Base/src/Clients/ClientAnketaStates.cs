namespace DRADELIN.Base.Clients
{
    /// <summary>
    /// Состояние Анкеты
    /// </summary>
    public enum ClientAnketaStates
    {
        /// <summary>
        /// Анкета не заполнена
        /// </summary>
        NotFilled = 0,

        /// <summary>
        /// Анкета заполнена полностью
        /// </summary>
        Filled = 1,

        /// <summary>
        /// Анкета заполнена частично
        /// </summary>
        PartiallyFilled = 2
    }
}
