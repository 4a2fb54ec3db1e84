namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    /// <summary>
    /// Seller block of the receipt. payment_address is overwritten by AtolReceipt with the payment
    /// place passed to its constructor.
    /// </summary>
    public class AtolCompany
    {
        /// <summary>
        /// e-mail для отправки чеков
        /// </summary>
        public string email { get; set; } = "";

        /// <summary>
        /// система налогообложения
        /// </summary>
        public string sno { get; set; } = "";
        /// <summary>
        /// ИНН продавца
        /// </summary>
        public string inn { get; set; } = "";


        /// <summary>
        /// Место осуществления расчетов
        /// </summary>
        public string payment_address { get; set; } = "";
    }
}
