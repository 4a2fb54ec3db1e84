namespace DRADELIN.Base.Invoices
{
    /// <summary>
    /// None is the default value when no numbering rule is configured.
    /// </summary>
    public enum InvoiceNumberGeneratorType
    {
        /// <summary>Не указано</summary>
        None,
        /// <summary>Уникальные номера на весь год</summary>
        ByYear,
        /// <summary>Плюсуются к уже существующим в текущем месяце</summary>
        ByMonth,
        /// <summary>Плюсуются к уже существующим в текущий день</summary>
        ByDay
    }
}
