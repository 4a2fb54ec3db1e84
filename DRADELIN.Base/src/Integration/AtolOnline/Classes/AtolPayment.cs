namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    /// <summary>
    /// A single payment line. AtolReceipt.payments always builds exactly one of these, covering the
    /// whole receipt total.
    /// </summary>
    public class AtolPayment
    {
        /// <summary>
        /// Тип оплаты:
        /// 0 - наличными;
        /// 1 - электронным платежом;
        /// 3 - предварительная оплата (без товаров);
        /// 14 - другие                           
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// Сумма платежа
        /// </summary>
        public double sum { get; set; }
    }
}
