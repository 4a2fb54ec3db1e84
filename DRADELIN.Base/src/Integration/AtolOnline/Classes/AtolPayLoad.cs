using System;

namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    /// <summary>
    /// Result data of a registered receipt. Every string defaults to empty and the date to the
    /// system minimum, so an unfilled payload never holds nulls.
    /// </summary>
    public class AtolPayLoad
    {
        /// <summary>
        /// Итоговая сумма расчета в рублях
        /// </summary>
        public double total { get; set; }

        /// <summary>
        /// ИНН организации - оператора фискальных данных
        /// </summary>
        public string ofd_inn { get; set; } = "";

        /// <summary>
        /// Сайт ФНС
        /// </summary>
        public string fns_site { get; set; } = "";

        /// <summary>
        /// Номер фискального накопителя
        /// </summary>
        public string fn_number { get; set; } = "";

        /// <summary>
        /// Номер смены
        /// </summary>
        public string shift_number { get; set; } = "";

        /// <summary>
        /// Порядковый номер фискального документа в смене
        /// </summary>
        public long fiscal_receipt_number { get; set; }

        /// <summary>
        /// Дата и время формирования расчета (время указано местное, к какой временной зоне относится настраивается в параметрах кассового аппарата). Передается в формате ISO 8601
        /// </summary>
        public DateTime receipt_datetime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Регистрационный номер ККТ 
        /// </summary>
        public string ecr_registration_number { get; set; } = "";

        /// <summary>
        /// Номер фискального документа
        /// </summary>
        public long fiscal_document_number { get; set; }

        /// <summary>
        /// Фискальный признак документа
        /// </summary>
        public long fiscal_document_attribute { get; set; }

        /// <summary>
        /// Ссылка на онлайн чека
        /// </summary>
        public string ofd_receipt_url { get; set; } = "";

    }
}
