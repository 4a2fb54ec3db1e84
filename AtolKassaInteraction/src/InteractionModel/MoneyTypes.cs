using BaseKassaInteraction.Model;

namespace AtolKassaInteraction.InteractionModel
{
    /// <summary>
    /// Settlement kinds; numbering starts at 1, so default(MoneyTypes) is zero and matches no named
    /// value.
    /// </summary>
    public enum MoneyTypes
    {
        /// <summary>
        /// Полная предоплата(сумма позиции)
        /// </summary>
        FullPrePaid = 1,

        /// <summary>
        /// Частичная предоплата(сумма позиции)
        /// </summary>
        PartitionalPrePaid,

        /// <summary>
        /// Аванс (уже оплачено. не относится к сумме позиции)
        /// </summary>
        PrePaid,

        /// <summary>
        /// Полный расчет (сумма позиции)
        /// </summary>
        FullPaid,

        /// <summary>
        /// Частичный расчет(сумма позиции)
        /// </summary>
        PartPaid,

        /// <summary>
        /// Кредит(сумма позиции)
        /// </summary>
        CreditSell,

        /// <summary>
        /// Выплата по кредиту.  (не относится к сумме позиции)
        /// </summary>
        CreditPayment
    }
}
