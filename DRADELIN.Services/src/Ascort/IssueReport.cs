namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Командный объект сообщения "Issue"
    /// Обороты между счетом 51Ю «Договоры займа» и 50 «Касса»
    /// </summary>
    public class IssueObjectMsg : BasicMsg<IssueObject>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public IssueObjectMsg() => MsgType = "Issue";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // When MsgData is null only "Issue;" is returned.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                res += "Date: " + MsgData.Date + ";";
                res += "Amount: " + MsgData.Amount + ";";
                res += "Currency: " + MsgData.Currency + ";";
                res += "PaymentForm: " + MsgData.PaymentForm + ";";
                res += "PaymentNumber: " + MsgData.PaymentNumber + ";";
                // PaymentComment exists on IssueObject but is not written to this line;
                // PaymentDate is the last field.
                res += "PaymentDate: " + MsgData.PaymentDate + ";";
            }

            return res;
        }
    }

    /// <summary>
    /// Информация о зачислении средств по договору займа
    /// </summary>
    public class IssueObject
    {
        /// <summary>
        /// Код записи
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Код торговой точки
        /// </summary>
        public string Dept { get; set; } = "";

        /// <summary>
        /// Код контрагента
        /// </summary>
        public string Client { get; set; } = "";

        /// <summary>
        /// Код договора займа
        /// </summary>
        public string Loan { get; set; } = "";

        /// <summary>
        /// Дата основания
        /// </summary>
        public string Date { get; set; } = "";

        /// <summary>
        /// Сумма операции
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// Код валюты (По умолчанию 643)
        /// </summary>
        public string Currency { get; set; } = "643";

        /// <summary>
        /// Форма оплаты (0-наличные, 1-безнал)
        /// </summary>
        public string PaymentForm { get; set; } = "";

        /// <summary>
        /// Номер документа оплаты
        /// </summary>
        public string PaymentNumber { get; set; } = "";

        /// <summary>
        /// Дата документа оплаты
        /// </summary>
        public string PaymentDate { get; set; } = "";

        /// <summary>
        /// Комментарий к документу оплаты
        /// </summary>
        public string PaymentComment { get; set; } = "";
    }
}
