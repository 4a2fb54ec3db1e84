namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Результат выполнения операции.
    /// </summary>
    public enum OperationResult
    {
        /// <summary>
        /// Операция не выполнялась.
        /// </summary>
        None,

        /// <summary>
        /// Операция прервана.
        /// </summary>
        Aborted,

        /// <summary>
        /// Операция отменена.
        /// </summary>
        Cancelled,

        /// <summary>
        /// Данные документа не напечатаны, документ не создан.
        /// </summary>
        NotPrinted,

        /// <summary>
        /// Операция выполнена успешно.
        /// </summary>
        Done
    }
}
