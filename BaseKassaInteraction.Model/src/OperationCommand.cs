namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Команды выполнения операций.
    /// </summary>
    public enum OperationCommand
    {
        /// <summary>
        /// Прервать операцию.
        /// </summary>
        Abort,

        /// <summary>
        /// Повторить запрос операции.
        /// </summary>
        Retry,

        /// <summary>
        /// Отменить операцию.
        /// </summary>
        Cancel,

        /// <summary>
        /// Продолжить операцию.
        /// </summary>   
        Continue
    }
}
