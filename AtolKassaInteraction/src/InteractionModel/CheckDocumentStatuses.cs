using BaseKassaInteraction.Model;

namespace AtolKassaInteraction.InteractionModel
{
    /// <summary>
    /// Status of a receipt document after an attempt to process it; ToOperationResult turns it into
    /// a generic result, and Retried has no mapping there and throws.
    /// </summary>
    public enum CheckDocumentStatuses
    {
        /// <summary>
        /// Default value, so an unset status maps to OperationResult.None.
        /// </summary>
        None,

        /// <summary>
        /// Было отменено
        /// </summary>
        Cancelled,

        /// <summary>
        /// Было прервано
        /// </summary>
        Aborted,

        /// <summary>
        /// Было завершено
        /// </summary>
        Completed,

        /// <summary>
        /// Было перезапущено
        /// </summary>
        Retried,

        /// <summary>
        /// Печать была прервана
        /// </summary>
        PrintAborted,

        /// <summary>
        /// Действий не было
        /// </summary>
        NoAction
    }
}
