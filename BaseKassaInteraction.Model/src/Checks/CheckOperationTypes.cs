namespace BaseKassaInteraction.Model.Checks
{
    /// <summary>
    /// Тип операции чека.
    /// </summary>
    public enum CheckOperationTypes
    {
        /// <summary>
        /// Приход.
        /// </summary>
        Sell,

        /// <summary>
        /// Возврат прихода.
        /// </summary>
        SellReturn,

        /// <summary>
        /// Коррекция прихода.
        /// </summary>
        SellCorrection,

        /// <summary>
        /// Возврат коррекции прихода.
        /// </summary>
        SellCorrectionReturn,

        /// <summary>
        /// Расход.
        /// </summary>
        Buy,

        /// <summary>
        /// Возврат расхода.
        /// </summary>
        BuyReturn,

        /// <summary>
        /// Коррекция расхода.
        /// </summary>
        BuyCorrection,

        /// <summary>
        /// Возврат коррекции расхода.
        /// </summary>
        BuyCorrectionReturn
    }
}
