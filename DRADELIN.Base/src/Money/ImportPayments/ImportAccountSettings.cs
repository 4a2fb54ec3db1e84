namespace DRADELIN.Base.Money.ImportPayments
{

    /// <summary>
    /// Настройки счета в банке для автоматической загрузки выписки
    /// </summary>
    public class ImportAccountSettings
    {
        /// <summary>
        /// Код филиала для создаваемых документов
        /// </summary>
        public long FilialId { get; set; }

        /// <summary>
        /// Код компании для создаваемых документов
        /// </summary>
        public long CompanyId { get; set; }

        /// <summary>
        /// Код источника для создаваемых документов
        /// </summary>
        public long SourceCode { get; set; }

        /// <summary>
        /// Идентификатор записи
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// Наименование счета
        /// </summary>
        public string AccountName { get; set; } = "";

        /// <summary>
        /// Номер счета
        /// </summary>
        public string AccountNumber { get; set; } = "";
    }
}
