namespace BaseKassaInteraction.Model.Payments
{
    /// <summary>
    /// Типы розничных оплат чека.
    /// </summary>
    public enum PaymentTypes
    {
        /// <summary>
        /// Оплата наличными.
        /// </summary>
        Cash,

        /// <summary>
        /// Безналичная электронная оплата.
        /// </summary>
        Electronic,

        /// <summary>
        /// Предоплата (зачетом аванса и/или предыдущих платежей).
        /// </summary>
        Prepaid,

        /// <summary>
        /// Постоплата (кредит).
        /// </summary>
        Credit,

        /// <summary>
        /// Иная форма оплаты.
        /// </summary>
        Other,

        /// <summary>
        /// № 6.
        /// </summary>
        No6,

        /// <summary>
        /// № 7.
        /// </summary>
        No7,

        /// <summary>
        /// № 8.
        /// </summary>
        No8,

        /// <summary>
        /// № 9.
        /// </summary>
        No9,

        /// <summary>
        /// № 10.
        /// </summary>
        No10
    }
}
