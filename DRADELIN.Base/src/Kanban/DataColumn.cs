using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Kanban
{
    /// <summary>
    /// Данные для столбца
    /// </summary>
    public class DataColumn
    {
        /// <summary>
        /// Название
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Цвет
        /// </summary>
        public string Color { get; set; } = "";

        /// <summary>
        /// Вторая строка
        /// </summary>
        public string SubTitle
        {
            // Both the count and the sum come from DataItems, so it must not be null when this is
            // read. Example: two deals of 1000 and 2500 give "2 сделок: " followed by the
            // formatted 3500 and the rouble sign.
            get { return DataItems.Count.ToString() + " сделок: " + CommonTools.FormatSumm(DataItems.Sum(x => x.Sum)) + "\u20bd"; }
        }

        /// <summary>
        /// Данные в столбце
        /// </summary>
        public List<DataItem> DataItems { get; set; }
        /// <summary>
        /// Конструктор без параметров
        /// </summary>
        public DataColumn()
        {
        }
    }

    /// <summary>
    /// Данные в ячейке
    /// </summary>
    public class DataItem
    {
        /// <summary>
        /// Название
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Id обьекта сделки в аквилоне
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Id клиента
        /// </summary>
        public long ClientId { get; set; }

        /// <summary>
        /// ФИО клиента
        /// </summary>
        public string ClientFio { get; set; } = "";

        /// <summary>
        /// ФИО исполнителя
        /// </summary>
        public string ExecutorFio { get; set; } = "";

        /// <summary>
        /// Заголовок суммы
        /// </summary>
        public string SumTitle { get; set; } = "Сумма сделки";

        /// <summary>
        /// Сумма
        /// </summary>
        public decimal Sum { get; set; }

        /// <summary>
        /// Сумма в виде строки
        /// </summary>
        public string SumStr
        {
            get
            {
                // Uses the same formatting as the column total in DataColumn.SubTitle, so the card
                // and column figures match.
                return CommonTools.FormatSumm(Sum);
            }
        }

        /// <summary>
        /// Статус работы над сделкой
        /// </summary>
        public string InWork { get; set; } = "";

        /// <summary>
        /// Дата создания
        /// </summary>
        public string Created { get; set; } = "";

        /// <summary>
        /// Дата обновления
        /// </summary>
        public string LastChanged { get; set; } = "";

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment { get; set; } = "";

        /// <summary>
        /// Статус обратной связи из звонка
        /// </summary>
        public string FeedbackClass { get; set; } = "";

        /// <summary>
        /// Дата обратной связи звонка
        /// </summary>
        public string FeedbackTime { get; set; } = "";

        /// <summary>
        /// Пользователь обратной связи звонка
        /// </summary>
        public string FeedbackUser { get; set; } = "";

        /// <summary>
        /// Комментарий обратной связи звонка
        /// </summary>
        public string FeedbackComment { get; set; } = "";

        /// <summary>
        /// Филиал клиента
        /// </summary>
        public string Filial { get; set; } = "";
    }
}
