namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Командный объект сообщения "InterestOpeningBalance"
    /// Субконто счета аналитического учета 51Ю – ЗАЙМЫ, Начисления – Остатки начислений ; ВводимыйОстаток - Вводимые остатки.
    /// </summary>
    public class InterestOpeningBalanceMsg : BasicMsg<InterestOpeningBalanceObject>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public InterestOpeningBalanceMsg() => MsgType = "InterestOpeningBalance";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // When MsgData is null only "InterestOpeningBalance;" is returned.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                res += "Accrual: " + MsgData.Accrual + ";";
                res += "Amount: " + MsgData.Amount + ";";
                res += "PayDate: " + MsgData.PayDate + ";";
                // Date is written after PayDate, matching the property order of
                // InterestOpeningBalanceObject.
                res += "Date: " + MsgData.Date + ";";
            }
            return res;
        }
    }
}
