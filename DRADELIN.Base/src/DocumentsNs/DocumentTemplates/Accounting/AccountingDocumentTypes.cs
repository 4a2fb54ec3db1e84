namespace DRADELIN.Base.DocumentsNs.DocumentTemplates.Accounting
{
    /// <summary>Типы шаблонов бухгалтерских документов</summary>
    public enum AccountingDocumentTypes
    {
        /// <summary>Расходный кассовый ордер</summary>
        Rko,

        /// <summary>Приходный кассовый ордер</summary>
        Pko,

        /// <summary>Заявка на оплату расхода</summary>
        PayRequest 
    }

}
