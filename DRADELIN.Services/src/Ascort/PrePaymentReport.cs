namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Командный объект сообщения "PrePayment" (Досрочное погашение займа)
    /// Дт 60Д «Расчеты с ЗАЙМООДАТЕЛЯМИ»
    /// Кт 51Ю «Договоры займа»
    /// Содержимое: Код записи, Код организации, Дата, Контрагент, Код договора займа, Сумма, Форма оплаты (0-наличные, 1-безнал)
    /// </summary>
    public class PrePaymentMsg : BasicMsg<PrePaymentObject>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PrePaymentMsg() => MsgType = "PrePayment";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // Starts with the message type and a separator; when MsgData is null the result is
            // just "PrePayment;".
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Date: " + MsgData.Date + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                // Amount is a double concatenated with the current culture, so 1500.5 may print as
                // "1500,5" under a Russian culture.
                res += "Amount: " + MsgData.Amount + ";";
                // The label keeps the property's lower-case spelling "paymentForm", which differs
                // from "PaymentForm" in the other messages.
                res += "paymentForm: " + MsgData.paymentForm + ";";
                // Currency defaults to "643" in PrePaymentObject, so it prints even when the
                // caller never sets it.
                res += "Currency: " + MsgData.Currency + ";";
            }
            return res;
        }
    }

    /// <summary>
    /// Информация о досрочном погашении займа
    /// </summary>
    public class PrePaymentObject
    {
        /// <summary>
        /// Код записи
        /// </summary>
        public string ID { get; set; } = "";
        
        /// <summary>
        /// Код организации
        /// </summary>
		public string Dept { get; set; } = "";

        /// <summary>
        /// Дата погашения
        /// </summary>
		public string Date { get; set; } = "";

        /// <summary>
        /// Код контрагента
        /// </summary>
		public string Client { get; set; } = "";

        /// <summary>
        /// Код договора займа
        /// </summary>
		public string Loan { get; set; } = "";

        /// <summary>
        /// Сумма платежа
        /// </summary>
		public double Amount { get; set; }

        /// <summary>
        /// Форма оплаты (0-наличные, 1-безнал)
        /// </summary>
		public string paymentForm { get; set; } = "";

        /// <summary>
        /// Код валюты (По умолчанию 643)
        /// </summary>
		public string Currency { get; set; } = "643";
    }
}
