namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Командный объект сообщения "Payment" (Платеже)
    /// Дт счета 62 «Расчеты с покупателями и заказчиками»
    /// Кт счета 51 «Расчетные счета» 
    /// Содержимое:
    /// Код записи, Код основной торговой точки, Дата Основания, Контрагент,
    /// Код обязательства по договору займа, Начисления, Сумма, Форма оплаты, Код валюты
    /// </summary>
    public class PaymentMsg : BasicMsg<PaymentObject>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PaymentMsg() => MsgType = "Payment";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // When MsgData is null only "Payment;" is returned; otherwise each field follows in a
            // fixed order, with PayDate last.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Date: " + MsgData.Date + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                // Accrual is free text; the documented values are "Interest", "Penalty" and
                // "Forfeit", but nothing here checks them.
                res += "Accrual: " + MsgData.Accrual + ";";
                res += "Amount: " + MsgData.Amount + ";";
                res += "paymentForm: " + MsgData.paymentForm + ";";
                // Currency falls back to the default "643" from PaymentObject unless it is
                // overwritten.
                res += "Currency: " + MsgData.Currency + ";";
                res += "PayDate: " + MsgData.PayDate + ";";
            }
            return res;
        }
    }

    /// <summary>
    /// Информация о погашении обязательств по займу по дате реализации
    /// </summary>
    public class FullPaymentObject : PaymentObject
    {
    }

    /// <summary>
    /// Информация о погашении обязательств по займу
    /// </summary>
    public class PaymentObject
    {
        /// <summary>
        /// Код записи
        /// </summary>
        public string ID { get; set; } = "";//Код записи

        /// <summary>
        /// Код торговой точки
        /// </summary>
        public string Dept { get; set; } = "";//Код торговой точки;

        /// <summary>
        /// Дата основания
        /// </summary>
        public string Date { get; set; } = "";//Дата основания

        /// <summary>
        /// Код контрагента
        /// </summary>
        public string Client { get; set; } = "";//Код контрагента

        /// <summary>
        /// Код договора займа
        /// </summary>
        public string Loan { get; set; } = "";//Код договора займа

        /// <summary>
        /// Вид начислений "Interest” — проценты
        /// "Penalty” — пени
        /// "Forfeit” — штраф
        /// </summary>
        public string Accrual { get; set; } = "";//Вид начислений "Interest” — проценты "Penalty” — пени "Forfeit” — штраф

        /// <summary>
        /// Сумма операции
        /// </summary>
        public double Amount { get; set; }//Сумма операции

        /// <summary>
        /// Форма оплаты (0-наличные, 1-безнал)
        /// </summary>
        public string paymentForm { get; set; } = "";//Форма оплаты (0-наличные, 1-безнал)

        /// <summary>
        /// Код валюты
        /// </summary>
        public string Currency { get; set; } = "643";//Код валюты

        /// <summary>
        /// Дата платежа
        /// </summary>
        public string PayDate { get; set; } = "";//Дата платежа
    }
}
