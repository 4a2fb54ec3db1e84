namespace BaseKassaInteraction.Model.Positions
{
    /// <summary>
    /// Информация о позиции справочника товаров.
    /// </summary>
    public class PositionsCatalogEntity
    {
        /// <summary>
        /// Код (штрих кода).
        /// </summary>
        public byte[] Code { get; set; }

        /// <summary>
        /// Тип агента.
        /// </summary>
        public AgentTypes? AgentType { get; set; }

        /// <summary>
        /// Информация о представителе.
        /// </summary>
        public ManagerLegal Manager { get; set; }

        /// <summary>
        /// Информация о поставщике.
        /// </summary>
        public Supplier Supplier { get; set; }

        /// <summary>
        /// Обозначение единицы измерения.
        /// </summary>
        public string MoneyUnit { get; set; }

        /// <summary>
        /// Справичник предметов расчетов.
        /// </summary>
        public int? PaymentObjectType { get; set; }

        /// <summary>
        /// Способ расчета предметом расчетов.
        /// </summary>
        public int? MoneyType { get; set; }

        /// <summary>
        /// Код страны происхождения товара.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Регистрационный номер декларации на товары или номер таможенной декларации.
        /// </summary>
        public string BillOfEntryNumber { get; set; }

        /// <summary>
        /// Цифровой код товара.
        /// </summary>
        public string Excise { get; set; }
    }
}
