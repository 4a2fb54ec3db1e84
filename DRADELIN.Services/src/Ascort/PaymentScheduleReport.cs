using System.Collections.Generic;

namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// График погашения
    /// </summary>
    public class PaymentGraphInfo
    {
        /// <summary>
        /// Код буфера данных графика рассчета
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Дата графика
        /// </summary>
        public string Date { get; set; } = "";

        /// <summary>
        /// Номер графика
        /// </summary>
        public int scheduleNumber { get; set; }

        /// <summary>
        /// Код организации
        /// </summary>
        public string Dept { get; set; } = "";

        /// <summary>
        /// Код контрагента (клиента)
        /// </summary>
        public string Client { get; set; } = "";

        /// <summary>
        /// Код договора
        /// </summary>
        public string Loan { get; set; } = "";
        
        /// <summary>
        /// Коллекция платежей по графику
        /// </summary>
        public List<PyamentGraphItem> PaymentTable { get; set; } = new List<PyamentGraphItem>();
        
        /// <summary>
        /// Первичный график?
        /// </summary>
        public bool IsPrimary { get; set; }
        
        /// <summary>
        /// Стоимость займа, %
        /// </summary>
        public double TrueInterestCost { get; set; }
        
    }

    /// <summary>
    /// Командный объект сообщения "PaymentSchedule"
    /// </summary>
    public class PaymentScheduleMsg : BasicMsg<PaymentGraphInfo>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PaymentScheduleMsg() => MsgType = "PaymentSchedule";

        /// <summary>
        /// Формат сообщения для записи в csv
        /// </summary>
        /// <returns>Формат сообщения для записи в csv</returns>
        public override string ToCsvFormat()
        {
            // When MsgData is null only "PaymentSchedule;" is returned.
            var res = MsgType + ";";
            if (MsgData != null)
            {
                res += "ID: " + MsgData.ID + ";";
                res += "Date: " + MsgData.Date + ";";
                // scheduleNumber is an int and prints as plain digits with no culture-dependent
                // separator.
                res += "scheduleNumber: " + MsgData.scheduleNumber + ";";
                res += "Dept: " + MsgData.Dept + ";";
                res += "Client: " + MsgData.Client + ";";
                res += "Loan: " + MsgData.Loan + ";";
                res += "IsPrimary: " + MsgData.IsPrimary + ";";
                res += "TrueInterestCost: " + MsgData.TrueInterestCost + ";";
                // PaymentTable starts as an empty list; an empty list still writes "PaymentTable;"
                // with no rows, and only a null list leaves the header out.
                if (MsgData.PaymentTable != null)
                {
                    res += "PaymentTable;";
                    var i = 0;
                    foreach (var item in MsgData.PaymentTable)
                    {
                        // Rows are numbered from 1 in list order, so three rows print "#: 1;", "#:
                        // 2;" and "#: 3;".
                        i++;
                        res += "#: " + i + ";";
                        // Row fields are printed in this fixed order, which differs from the
                        // property order of PyamentGraphItem, since PaymentType comes second.
                        res += "date: " + item.date + ";";
                        res += "PaymentType: " + item.PaymentType + ";";
                        res += "beginDate: " + item.beginDate + ";";
                        res += "endDate: " + item.endDate + ";";
                        res += "accBegin: " + item.accBegin + ";";
                        res += "accEnd: " + item.accEnd + ";";
                        // sum is a double and uses the current culture's decimal separator.
                        res += "sum: " + item.sum + ";";
                    }
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Информация о содержании строки в графике погашения
    /// </summary>
    public class PyamentGraphItem
    {
        /// <summary>
        /// Дата платежа;
        /// </summary>
        public string date { get; set; } = "";

        /// <summary>
        /// Начало периода;
        /// </summary>
        public string beginDate { get; set; } = "";

        /// <summary>
        /// Конец периода;
        /// </summary>
        public string endDate { get; set; } = "";

        /// <summary>
        /// Начисление с даты;
        /// </summary>
        public string accBegin { get; set; } = "";

        /// <summary>
        /// Начисление по дату;
        /// </summary>
        public string accEnd { get; set; } = "";

        /// <summary>
        /// Итоговая сумма платежа
        /// </summary>
        public double sum { get; set; }

        /// <summary>
        /// Тип платежа
        /// </summary>
        public string PaymentType { get; set; } = "";
    }
}
