namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Признак агента.
    /// </summary>
    public enum AgentTypes
    {
        /// <summary>
        /// Не используется.
        /// </summary>
        None,

        /// <summary>
        /// Банковский платежный агент.
        /// </summary>
        BankPayingAgent,

        /// <summary>
        /// Банковский платежный субагент.
        /// </summary>
        BankPayingSubAgent,

        /// <summary>
        /// Платежный агент.
        /// </summary>
        PayingAgent,

        /// <summary>
        /// Платежный субагент.
        /// </summary>
        PayingSubAgent,

        /// <summary>
        /// Поверенный.
        /// </summary>
        Attorney,

        /// <summary>
        /// Комиссионер.
        /// </summary>
        ComissionAgent,

        /// <summary>
        /// Другое.
        /// </summary>  
        Another
    }
}
