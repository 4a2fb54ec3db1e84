namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Командный объект сообщения "InterestCalculation"
    /// Дт счетов 91.02.2 «Прочие доходы - НДС не облагается» - (НАЧИСЛЕНИЯ)
    /// Кт 62.04.01.4 «Задолженность по залоговашасу – начисл.%» (НАЧИСЛЕНИЯ)
    ////                                                              Дт 62.04.01.4 - (НАЧИсЛЕНИЯ)
    //                                                              Кт 51 расчетный счет или 50 Касса - (ПОГАШЕНИЕ)
    //                                                              
    /// Дт 91.02.2 «Прочие доходы - НДС не облагается» - (Нач списание)
    /// Кт 62.04.01.6 «Задолженность по залоговашасу– начисл списание» (Нач списание)
    ///                                                                          ДТ 62.04.01.6 - (Нач списание)
    //                                                                           Кт 91.02.2 «Прочие доходы - НДС не облагается» - (Нач списание)
    /// Содержимое:
    /// Код записи, Код основной торговой точки, Дата Основания, Контрагент,
    /// Код обязательства по договору займа, Начисления, Сумма, Дата платежа
    /// </summary>
    public class InterestCalculationMsg : BasicMsg<InterestCalculationObject>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public InterestCalculationMsg() => MsgType = "InterestCalculation";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // When MsgData is null only "InterestCalculation;" is returned.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Date: " + MsgData.Date + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                res += "Accrual: " + MsgData.Accrual + ";";
                res += "Amount: " + MsgData.Amount + ";";
                res += "PayDate: " + MsgData.PayDate + ";";
                // ByCD prints as "True" or "False" and marks an accrual made by the sale date.
                res += "ByCD: " + MsgData.ByCD + ";";
            }
            return res;
        }
    }

    /// <summary>
    /// ОстаткиНачислений
    /// </summary>
    public class InterestOpeningBalanceObject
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
        /// Код контрагента
        /// </summary>
        public string Client { get; set; } = "";//Код контрагента

        /// <summary>
        /// Код обязательства по договору займа
        /// </summary>
        public string Loan { get; set; } = "";//Код обязательства по договору займа

        /// <summary>
        /// Начисления
        /// "Interest” — проценты
        /// "Penalty” — пени
        /// "Forfeit” — аморт. часть ОД по доп. процентам
        /// "Additional” — допначисление по доп. процентам
        /// "Introduced” — Вводимый остаток
        /// </summary>
        public string Accrual { get; set; } = "";//Начисления

        /// <summary>
        /// Сумма начисления
        /// </summary>
        public double Amount { get; set; }//Сумма начисления

        /// <summary>
        /// Дата платежа
        /// </summary>
        public string PayDate { get; set; } = "";//Дата платежа

        /// <summary>
        /// Дата
        /// </summary>
        public string Date { get; set; } = "";//Дата
    }

    /// <summary>
    /// Информация о начислениях
    /// </summary>
    public class InterestCalculationObject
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
        /// Код обязательства по договору
        /// </summary>
        public string Loan { get; set; } = "";//Код обязательства по договору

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
        /// Дата платежа
        /// </summary>
        public string PayDate { get; set; } = "";//Дата платежа

        /// <summary>
        /// Начисление по дате реализации
        /// </summary>
        public bool ByCD { get; set; }
    }
}
