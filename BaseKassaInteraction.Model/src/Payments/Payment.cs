namespace BaseKassaInteraction.Model.Payments
{
    /// <summary>
    /// Информация об оплате чека (наличной, бестоналичной, предоплатой и тд.).
    /// </summary>
    public class Payment
    {
        /// <summary>
        /// Оплата.
        /// </summary>
        public PaymentTypes PaymentType { get; set; }

        /// <summary>
        /// Сумма оплаты.
        /// </summary>
        public decimal Summ { get; set; }
    }
}
